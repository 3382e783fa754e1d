// Starts the game's scenes through the example host's builders, runs frames and reads what the game printed.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior( DisableTestParallelization = true )]

public static class Game
{
	/// <summary>
	/// Console.SetOut and this writer are process-wide, which is why the assembly turns off
	/// parallel tests.
	/// </summary>
	private static StringWriter output = new StringWriter();

	static Game()
	{
		string dir = AppContext.BaseDirectory;
		while( !Directory.Exists( Path.Combine( dir, "src", "Assets" ) ) ) dir = Path.GetDirectoryName( dir );
		Directory.SetCurrentDirectory( dir );
		Environment.SetEnvironmentVariable( "UNITY_PREFS", Path.GetTempFileName() );
	}

	public static string Output
	{
		// Drops \r so the tests' \n-only expected text also matches Windows line endings.
		get { return output.ToString().Replace( "\r", "" ); }
	}

	// the scene as the game reaches it, with the stage chosen in the menu
	public static void Start( string scene, int area = 0, int stage = 0 )
	{
		// A fresh writer per Start, so Output holds only what was printed since this scene began.
		output = new StringWriter();
		Console.SetOut( output );
		Engine.Reset();
		Scenes.Register();
		MenuSystem.selectedAreaNum = area;
		MenuSystem.selectedStageNum = stage;
		// Throws NullReferenceException if MenuSystem has no private static field of this name.
		typeof( MenuSystem ).GetField( "ns", BindingFlags.NonPublic | BindingFlags.Static ).SetValue( null, false );
		Engine.LoadScene( scene );
	}

	public static void Run( int frames, params KeyCode[] keys )
	{
		for( int i = 0 ; i < frames ; i++ ) Engine.Frame( keys );
	}

	public static void Press( KeyCode key )
	{
		Engine.Frame( key );
		// The empty frame lets the key go, so two Press calls in a row count as two presses.
		Engine.Frame();
	}

	// the stages' layout: walk right beside the noise note, hold Z, let go to push it into its match
	public static void Solve()
	{
		Run( 90 );
		Press( KeyCode.RightArrow );
		Run( 20 );
		Run( 3, KeyCode.Z );
		Run( 600 );
	}

	public static NoteObj NoteAt( int x )
	{
		// Throws unless exactly one note sits at this x.
		return UnityEngine.Object.FindObjectsOfType<NoteObj>().Single( n => n.x == x );
	}

	public static string[] Sounds()
	{
		// Substring(5) drops the "[se] " prefix.
		return Output.Split( '\n' ).Where( l => l.StartsWith( "[se] " ) ).Select( l => l.Substring( 5 ) ).ToArray();
	}
}
