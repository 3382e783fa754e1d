/*
 * Title screen: plays the ambient music, flickers the background noise, and on Z sets
 * Common.noNeedEffect and loads the Menu scene.
 */
using UnityEngine;

public class Title : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer back;

	private void Start()
	{
		Sound2.PlayBGM( "5rhythm_ambient", 0f);
	}

	// Update is called once per frame
	private void Update()
	{
		back.material.SetFloat( "_Noiz", Random.Range( 0f,1f ) );
		if( Input.GetKeyDown( KeyCode.Z ) )
		{
			Sound2.PlaySE( "select", true );
			Common.noNeedEffect = true;
			Application.LoadLevel( "Menu" );
		}
	}
}
