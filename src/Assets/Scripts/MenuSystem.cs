/*
 * Keeps unlocked stage progress in PlayerPrefs and runs the level and stage select screen.
 * MainLoop runs OpPhase, which builds one area object per ten unlocked stages. It then runs
 * SelectPhase, which picks an area and then a stage from the arrow keys and Z/X, creating stage
 * miniatures in OpenArea and removing them in CloseArea. Update turns both rings, moves the camera
 * and colours the labels from the static selection fields. Afterwards the screen and music fade
 * and the Main scene loads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// The unlocked stage count lives under the "Prog" key, and the setter only raises it, so assigning
/// 5 when 12 is stored changes nothing.
/// </summary>
public static class Saves
{
	public static void Reset()
	{
		PlayerPrefs.SetInt("Prog",1);
		PlayerPrefs.Save();
	}

	public static int nowOpenNum
	{
		get{ return PlayerPrefs.GetInt("Prog"); }
		set
		{
			if( PlayerPrefs.GetInt("Prog") > value ) return;
			PlayerPrefs.SetInt("Prog",value);
			PlayerPrefs.Save();
		}
	}
}

public class MenuSystem : MonoBehaviour
{
	private enum MenuPhase
	{
		Op,
		Area,
		Stage,
		Ep
	}
	
	[SerializeField]
	private int openedMax { get { return Saves.nowOpenNum; } }
	[SerializeField]
	private Camera areaCamera;
	[SerializeField]
	private TextMesh areaText;
	[SerializeField]
	private TextMesh stageText;
	[SerializeField]
	private Transform areaMaster;
	[SerializeField]
	private Transform staselectaster;
	[SerializeField]
	private GameObject areaPrefab;
	[SerializeField]
	private GameObject stagePrefab;
	[SerializeField]
	private MeshRenderer back;
	
	public static int selectedAreaNum = 0;
	private static Quaternion anQua;
	private static Quaternion snQua;
	private List<GameObject> areaRing = new List<GameObject>();
	private List<GameObject> stageRing = new List<GameObject>();
	public static int selectedStageNum;
	private float ratio;
	
	private static bool ns;
	
	private void Start()
	{
		// Because the setter only raises the value, this lifts an unset key (read as 0) to 1 and
		// leaves existing progress alone.
		Saves.nowOpenNum = 1;
		Resources.UnloadUnusedAssets();
		Sound2.PlayBGM( "5rhythm_ambient", 0f);
		areaPrefab.SetActive( false );
		stagePrefab.SetActive( false );
		StartCoroutine( "MainLoop" );
	}
	
	private void Update()
	{
		if( Input.GetKey(KeyCode.R) && Input.GetKey(KeyCode.T) )
		{
			Sound2.PlaySE( "decide", true );
			Saves.Reset();
		}
		
		if( Input.GetKeyDown(KeyCode.C) )
		{
			Sound2.PlaySE( "decide", true );
			Caching.CleanCache();
		}
		
		back.material.SetFloat( "_Noiz", Random.Range( 0f,1f ) );
		
		areaText.text = "Level-" + ( selectedAreaNum + 1 );
		stageText.text = "Stage-" + ( 1 + selectedStageNum );
		// ns marks which ring has focus: false highlights the level label, true highlights the
		// stage label and pulls the camera closer.
		areaText.color = !ns ? Color.red : Color.white;
		stageText.color = ns ? Color.red : Color.white;
		
		int num = areaRing.Count;
		
		if( ns )
		{
			areaCamera.transform.position = Vector3.Lerp(
					areaCamera.transform.position
				,	new Vector3( 0, -0.1155f,-1f ) + new Vector3(0,2f,-2f)*0.35f
				, Time.deltaTime*10
			);
		}
		else
		{
			areaCamera.transform.position = Vector3.Lerp(
					areaCamera.transform.position
				,	new Vector3( 0, -0.33f,0 ) + new Vector3(0,2f,-2f)*0.85f
				, Time.deltaTime*10
			);
		}
		

		// Integer division picks the ring angle: with 3 areas and selection 1, 360*1/3 gives 120
		// degrees, and Slerp eases toward it.
		if( num > 0 ) anQua = Quaternion.Slerp( anQua, Quaternion.AngleAxis( 360 * selectedAreaNum / num, Vector3.up ), Time.deltaTime*15 );
		
		num = stageRing.Count;
		if( num > 0 ) snQua = Quaternion.Slerp( snQua, Quaternion.AngleAxis( 360 * selectedStageNum / num, Vector3.up ), Time.deltaTime*15 );
		
		SetRings();
	}
	
	private void SetRings()
	{
		int num = areaRing.Count;
		for( int i = 0 ; i < num ; i++ )
		{
			// Items sit evenly on a unit circle starting at 180 degrees and rotated by the eased
			// ring rotation; stage items are also scaled by ratio.
			float nowAng = 180-360*i/num;
			areaRing[i].transform.localPosition = ( anQua*Quaternion.AngleAxis( nowAng, Vector3.up ) ) * Vector3.forward;
		}
		num = stageRing.Count;
		for( int i = 0 ; i < num ; i++ )
		{
			float nowAng = 180-360*i/num;
			stageRing[i].transform.localPosition = ( snQua * Quaternion.AngleAxis( nowAng, Vector3.up ) ) * Vector3.forward * ratio;
		}
		
		// ratio grows toward 1 over about 0.2 seconds, so a freshly opened stage ring spreads out
		// from its centre.
		ratio = Mathf.Clamp01( ratio + Time.deltaTime*5 );
	}
	
	
	private IEnumerator OpPhase()
	{
		// The area count is the ceiling of unlocked stages over ten: 23 unlocked gives (23+9)/10 =
		// 3 areas.
		int num = ( openedMax + 9 ) / 10;
		for( int i = 0 ; i < num ; i++ )
		{
			GameObject areaObj = GameObject.Instantiate( areaPrefab );
			areaObj.transform.SetParent( areaMaster );
			areaObj.transform.localScale = new Vector3( 1, 1, 1 ) * 0.4f;
			areaObj.SetActive( true );
			areaRing.Add( areaObj );
		}

		yield break;
	}
	
	
	private void CloseArea()
	{
		foreach( GameObject obj in stageRing )
		{
			GameObject.Destroy( obj ) ;
		}
		
		stageRing.Clear();
	}
	
	private void OpenArea()
	{
		ratio = 0;
		// Every area but the last holds ten stages and the last holds the remainder, e.g. 23
		// unlocked gives (32%10)+1 = 3, while 20 gives 10.
		int gamenum = ( openedMax + 9 ) / 10;
		int num = 10;
		if( selectedAreaNum == gamenum - 1 )
		{
			num = ( openedMax + 9 ) % 10;
			num++;
		}
		selectedStageNum = Mathf.Min( selectedStageNum, num - 1 );
		
		for( int i = 0 ; i < num ; i++ )
		{
			GameObject stageObj = GameObject.Instantiate( stagePrefab );
			stageObj.transform.SetParent( areaRing[selectedAreaNum].transform );
			stageObj.transform.localScale = new Vector3( 1, 0.1f, 1 ) * 0.4f;
			stageObj.transform.localPosition = Vector3.zero;
		
			// The area index is cast to StageCode, so area 0 reads Cave data; the file name is the
			// stage index as two digits, e.g. 03.
			StageCode code = (StageCode)selectedAreaNum;
		
			string areaDir = "StageData/"
				+ code.ToString()
				+ "/json/"
				+ i.ToString( "D2" )
				;
				
			TextAsset textAsset = Resources.Load( areaDir ) as TextAsset;
			
			MapJson map = LitJson.JsonMapper.ToObject<MapJson>( textAsset.text );
			
			// The prefab needs a Minituare component, which builds the map miniature from the
			// loaded JSON.
			stageObj.GetComponent<Minituare>().MakeMesh( map );
			
			stageObj.SetActive( true );
			stageRing.Add( stageObj );
			
		}
	}
	
	private IEnumerator SelectPhase()
	{
		int gamenum = ( openedMax + 9 ) / 10;
		// ns is static, so if the stage ring had focus last time, the menu opens straight into
		// stage selection.
		bool skipArea = ns;
		// The loop ends only when Z confirms a stage while ns stays true; backing out clears ns
		// and repeats area selection.
		while( skipArea || !ns )
		{
			if( !skipArea )
			{
				CloseArea();
				while( true )
				{
					if( Input.GetKeyDown( KeyCode.LeftArrow ) )
					{
						Sound2.PlaySE( "select", true );
						// Adding gamenum before the step keeps the value non-negative so the
						// modulo wraps: from 0 with 3 areas, left gives 2.
						selectedAreaNum = ( selectedAreaNum + gamenum - 1 ) % gamenum;
					}
					if( Input.GetKeyDown( KeyCode.RightArrow ) )
					{
						Sound2.PlaySE( "select", true );
						selectedAreaNum = ( selectedAreaNum + gamenum + 1 ) % gamenum;
					}
					if( Input.GetKeyDown( KeyCode.Z ) || Input.GetKeyDown( KeyCode.DownArrow ) )
					{
						Sound2.PlaySE( "decide", true );
						ns = true;
						break;
					}
					yield return null;
				}
			}
			skipArea = false;
			OpenArea();
			yield return null;
			ratio = 0;
			
			int num = 10;
			if( selectedAreaNum == gamenum - 1 )
			{
				num = ( openedMax + 9 ) % 10;
				num++;
			}
			
			while( true )
			{
				if( Input.GetKeyDown( KeyCode.LeftArrow ) )
				{
					Sound2.PlaySE( "select", true );
					selectedStageNum = ( selectedStageNum + num - 1 ) % num;
				}
				if( Input.GetKeyDown( KeyCode.RightArrow ) )
				{
					Sound2.PlaySE( "select", true );
					selectedStageNum = ( selectedStageNum + num + 1 ) % num;
				}
				if( Input.GetKeyDown( KeyCode.Z ) )
				{
					Sound2.PlaySE( "decide", true );
					break;
				}
				if( Input.GetKeyDown( KeyCode.X ) || Input.GetKeyDown( KeyCode.UpArrow ) )
				{
					Sound2.PlaySE( "back", true );
					ns = false;
					break;
				}
				yield return null;
			}
		}
	}
	
	private IEnumerator StagePhase()
	{
		while( true )
		{
			yield return null;
		}
	}
	
	private IEnumerator EpPhase()
	{
		yield break;
	}
	
	private IEnumerator MainLoop()
	{
		yield return StartCoroutine( "OpPhase" );
		yield return StartCoroutine( "SelectPhase" );
		yield return StartCoroutine( "EpPhase" );
		
		GameObject dark = DarkCurtain.FadeOut();
		StartCoroutine( dark.GetComponentInChildren<DarkCurtain>().MyLife() );
		yield return StartCoroutine( Sound2.FadeOutBGM( 1f ) );
		Application.LoadLevel( "Main" );
		yield break;
	}
	
}
