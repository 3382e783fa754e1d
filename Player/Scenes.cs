// The example host's scenes: builds each scene of the game from code, with the objects and [SerializeField]
// references that the scripts use, set as Unity's scene loading would, and the FadeOuter prefab.
using System;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
	public static void Register()
	{
		// LoadScene looks a name up here and runs its builder with the loading flag set. Nothing
		// added in a builder wakes before the builder returns, so every field filled in by Set is
		// in place for Awake.
		Engine.Scenes["Title"] = TitleScene;
		Engine.Scenes["Menu"] = MenuScene;
		Engine.Scenes["Main"] = MainScene;
		Engine.Scenes["AreaClear"] = AreaClearScene;

		// prefabs are kept under an inactive root: they never wake, their clones do
		GameObject resources = new GameObject( "Resources" );
		resources.SetActive( false );
		// LoadScene destroys only root objects that lack this mark, so the prefab root outlives
		// every scene change.
		UnityEngine.Object.DontDestroyOnLoad( resources );
		GameObject fadeOuter = Make( "FadeOuter", resources.transform );
		Curtain<DarkCurtain>( fadeOuter.transform );
		// Resources.Load checks this table before it looks for a file, so loading FadeOuter
		// returns this object.
		Engine.Assets["FadeOuter"] = fadeOuter;
	}

	private static void TitleScene()
	{
		Set( Make( "Title" ).AddComponent<Title>(), "back", Back() );
	}

	private static void MenuScene()
	{
		MenuSystem menu = Make( "MenuSystem" ).AddComponent<MenuSystem>();
		Transform areaMaster = Make( "AreaMaster" ).transform;
		Set( menu, "areaCamera", Make( "Main Camera" ).AddComponent<Camera>() );
		Set( menu, "areaText", Make( "AreaText" ).AddComponent<TextMesh>() );
		Set( menu, "stageText", Make( "StageText" ).AddComponent<TextMesh>() );
		Set( menu, "areaMaster", areaMaster );
		Set( menu, "staselectaster", Make( "StageSelectMaster" ).transform );
		Set( menu, "areaPrefab", Make( "Area", areaMaster ).AddComponent<BillBoarder>().gameObject );
		Set( menu, "stagePrefab", Piece( "Stage", areaMaster, typeof( Minituare ) ) );
		Set( menu, "back", Back() );
		Curtain<DarkCurtain2>( Make( "Curtain" ).transform );
	}

	private static void MainScene()
	{
		Make( "Rez" ).AddComponent<Rez>();
		GameObject main = Make( "MainSystem" );
		MainSystem system = main.AddComponent<MainSystem>();
		DarkCurtain2 curtain = Curtain<DarkCurtain2>( Make( "Curtain" ).transform );
		curtain.isLock = true;
		Set( system, "mist", new Texture { name = "Mist" } );
		Set( system, "curtain", curtain );
		Set( system, "ABM", main.AddComponent<AssetBundleManager>() );
		Set( system, "stager", Make( "Stager" ).AddComponent<TextMesh>() );
		Set( system, "caller", Make( "Caller" ).AddComponent<TextMesh>() );
		Set( system, "back", Back() );

		Transform fieldRoot = Make( "FieldRoot" ).transform;
		GameObject prefabs = Make( "Prefabs" );
		// Its children never wake. A clone copies each object's own active flag but gets no
		// parent, so a clone of Chip, Shade, Note or Thunder is active and wakes at once outside
		// scene loading.
		prefabs.SetActive( false );
		GameObject chip = Make( "Chip", prefabs.transform );
		Set( chip.AddComponent<MapChip>(), "myRenderer", Renderer( chip ) );
		Field field = Make( "Field", fieldRoot ).AddComponent<Field>();
		// Inactive by itself, so it stays asleep under the active FieldRoot, and its clones copy
		// this flag and start inactive.
		field.gameObject.SetActive( false );
		Set( field, "chipOrg", chip );
		Set( field, "mats", new Material[] { new Material { name = "None" }, new Material { name = "Normal" }, new Material { name = "Glass" } } );
		Set( field, "leftText", Make( "LeftText" ).AddComponent<TextMesh>() );
		Set( field, "timeText", Make( "TimeText" ).AddComponent<TextMesh>() );
		Set( field, "shadePrefab", Piece( "Shade", prefabs.transform, typeof( ShadeObj ) ) );
		Set( field, "notePrefab", Piece( "Note", prefabs.transform, typeof( NoteObj ) ) );
		Set( field, "thunderPrefab", Piece( "Thunder", prefabs.transform, typeof( Thunder ) ) );
		// Instantiating this component clones Field's object tree and returns the clone's Field.
		// References outside that tree, such as chipOrg and both TextMesh objects, still point to
		// these originals, so any clone shares them.
		Set( system, "fieldPrefab", field );

		Stigma stigma = Make( "Stigma", fieldRoot ).AddComponent<Stigma>();
		Set( stigma, "targeter", Renderer( Make( "Targeter", stigma.transform ) ) );
		Set( system, "stigma", stigma );
	}

	private static void AreaClearScene()
	{
		Make( "AreaClear" ).AddComponent<AreaClear>();
	}

	private static GameObject Make( string name, Transform parent = null )
	{
		GameObject obj = new GameObject( name );
		obj.transform.SetParent( parent );
		return obj;
	}

	private static MeshRenderer Renderer( GameObject obj )
	{
		MeshRenderer mr = obj.AddComponent<MeshRenderer>();
		// Each renderer gets a new material named after its object. The first read of
		// Renderer.material swaps in a copy named with " (Instance)" added.
		mr.sharedMaterial = new Material { name = obj.name };
		return mr;
	}

	private static MeshRenderer Back()
	{
		// A new root object on each call, so every scene has its own Back, destroyed along with
		// that scene.
		return Renderer( Make( "Back" ) );
	}

	// an object drawn with its own mesh, and the script that makes it
	private static GameObject Piece( string name, Transform parent, Type script )
	{
		GameObject obj = Make( name, parent );
		obj.AddComponent<MeshFilter>();
		Renderer( obj );
		obj.AddComponent( script );
		return obj;
	}

	// a curtain object whose child holds the curtain script, as DarkCurtain2 destroys its parent when done
	private static T Curtain<T>( Transform root ) where T : Component
	{
		GameObject obj = Make( "DarkCurtain", root );
		obj.AddComponent<MeshFilter>();
		Renderer( obj );
		return obj.AddComponent<T>();
	}

	private static void Set( object target, string field, object value )
	{
		// Looks the field up by exact name on the target's runtime type. A private field declared
		// in a base class is not found this way, and a name that matches nothing gives null, so
		// SetValue throws NullReferenceException.
		target.GetType().GetField( field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic ).SetValue( target, value );
	}
}
