/*
 * Shared plain types: tag/file string pairs, four directions plus none, note colours, a note's
 * number, colour and noise flag, eleven stage names, and phase settings.
 */
using UnityEngine;

public struct RezSE
{
	public string tag;
	public string file;
}

public enum BYMDir
{ 
	None,
	Left,
	Right,
	Up,
	Down
}

public enum NColor
{
	Red,
	Green,
	Blue,
	Black,
	Max
}

public struct BYMObj
{
	public int num;
	public NColor col;
	public bool noiz;
}

public enum StageCode
{
	Cave,
	Graveyard,
	Furnace,
	Sewer,
	Palace,
	Alpine,
	Maze,
	Sanctuary,
	Waste,
	Forest,
	Piano
}

public struct RezPhase
{
	public int firstSeq;
	public int secondSeq;
	public string firstStr;
	public string secondStr;
	public string changeStr;
	public bool autoPhase;
}
