// The example host: does the Unity player's part and no more. It builds the Title scene, then runs one frame
// for each line of standard input: the names of the KeyCodes held in that frame, space-separated (an empty
// line holds none), or a number N, which runs N frames with no key. At the end of input it stops.
using System;
using System.Collections.Generic;
using UnityEngine;

Scenes.Register();
Engine.LoadScene( "Title" );
string line;
while( ( line = Console.ReadLine() ) != null )
{
	int frames;
	if( int.TryParse( line.Trim(), out frames ) )
	{
		for( int i = 0 ; i < frames ; i++ ) Engine.Frame();
		continue;
	}
	List<KeyCode> keys = new List<KeyCode>();
	foreach( string name in line.Split( ' ', StringSplitOptions.RemoveEmptyEntries ) )
	{
		KeyCode key;
		if( Enum.TryParse( name, true, out key ) ) keys.Add( key );
		else Console.WriteLine( "[error] no such key: " + name );
	}
	Engine.Frame( keys.ToArray() );
}
