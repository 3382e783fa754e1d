/*
 * Drives the Title and Menu scenes through the Game helpers and checks what they print, the
 * objects they build and the progress they save. Levels and stages are counted through BillBoarder
 * and Minituare objects.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void Title_Z_plays_select_sets_the_flag_and_loads_Menu()
	{
		Game.Start( "Title" );
		bool flag = false;
		// Set after Start, so it replaces the real Menu builder and records Common.noNeedEffect
		// when Title loads Menu.
		Engine.Scenes["Menu"] = () => flag = Common.noNeedEffect;
		Game.Run( 10 );
		Game.Press( KeyCode.Z );
		Assert.Contains( "[bgm] 5rhythm_ambient\n[se] select\n[scene] Menu\n", Game.Output );
		Assert.True( flag );
	}

	[Fact]
	public void Menu_opens_a_level_built_from_its_stage_files_and_a_decided_stage_fades_out_to_Main()
	{
		Saves.Reset();
		// Set beforehand, so the false read after two frames shows that Menu cleared it.
		Common.noNeedEffect = true;
		Game.Start( "Menu" );
		Game.Run( 2 );
		Assert.False( Common.noNeedEffect );
		Assert.Empty( Object.FindObjectsOfType<DarkCurtain2>() );

		Game.Press( KeyCode.Z );
		Mesh mesh = Assert.Single( Object.FindObjectsOfType<Minituare>() ).GetComponent<MeshFilter>().mesh;
		Assert.Equal( 0f, mesh.uv[0].x );                   // Cave/00: a hole in the corner
		// Rows are 11 cells wide and each cell has four uv entries, so row 2, column 2 starts at
		// (2 * 11 + 2) * 4 = 96.
		Assert.Equal( 1f, mesh.uv[( 2 * 11 + 2 ) * 4].x );  // the start is floor

		Game.Press( KeyCode.Z );
		Game.Run( 2 );
		Assert.Single( Object.FindObjectsOfType<DarkCurtain>() );
		Game.Run( 70 );
		Assert.Contains( "[se] decide\n[se] decide\n[stop] 5rhythm_ambient\n[scene] Main\n", Game.Output );
	}

	[Fact]
	public void Progress_opens_levels_and_stages_Left_and_Right_wrap_and_X_goes_back()
	{
		PlayerPrefs.SetInt( "Prog", 12 );
		Game.Start( "Menu" );
		Game.Run( 2 );
		Assert.Equal( 2, Object.FindObjectsOfType<BillBoarder>().Length );

		// With two levels open, Left from level 0 wraps round to level 1.
		Game.Press( KeyCode.LeftArrow );
		Assert.Equal( 1, MenuSystem.selectedAreaNum );
		Game.Press( KeyCode.DownArrow );
		Assert.Equal( 2, Object.FindObjectsOfType<Minituare>().Length );
		Game.Press( KeyCode.RightArrow );
		Game.Press( KeyCode.RightArrow );
		// Level 1 has two stages, so two presses of Right come back to stage 0.
		Assert.Equal( 0, MenuSystem.selectedStageNum );
		Assert.Contains( "[text] StageText: Stage-2\n", Game.Output );

		Game.Press( KeyCode.X );
		Assert.Contains( "[se] back\n", Game.Output );
		Assert.Empty( Object.FindObjectsOfType<Minituare>() );
		Game.Press( KeyCode.RightArrow );
		Game.Press( KeyCode.Z );
		Assert.Equal( 10, Object.FindObjectsOfType<Minituare>().Length );
	}

	[Fact]
	public void Saved_progress_never_goes_down_and_R_with_T_resets_it()
	{
		Saves.Reset();
		Saves.nowOpenNum = 5;
		// The lower value is ignored.
		Saves.nowOpenNum = 3;
		Assert.Equal( 5, Saves.nowOpenNum );

		Game.Start( "Menu" );
		// R and T are held in the same frame.
		Game.Run( 1, KeyCode.R, KeyCode.T );
		Assert.Equal( 1, Saves.nowOpenNum );
	}

	[Fact]
	public void The_level_objects_face_the_main_camera()
	{
		Saves.Reset();
		Game.Start( "Menu" );
		Game.Run( 2 );
		Camera.main.transform.rotation = Quaternion.AngleAxis( 30, Vector3.up );
		Game.Run( 1 );
		Quaternion faced = Assert.Single( Object.FindObjectsOfType<BillBoarder>() ).transform.rotation;
		// AngleAxis(30, up) sets only y and w (about 0.2588 and 0.9659), so those two are compared
		// to four places.
		Assert.Equal( Camera.main.transform.rotation.y, faced.y, 4 );
		Assert.Equal( Camera.main.transform.rotation.w, faced.w, 4 );
	}
}
