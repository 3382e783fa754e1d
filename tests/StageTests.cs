/*
 * Plays the Main, AreaClear and Menu scenes frame by frame through Game and checks the printed
 * text and sounds, the Field's grid, note counts and saved progress. Most stage tests wait 90
 * frames before acting, as Game.Solve does. Some call NoteObj.Push, Field.AddPlasma or EightWork
 * directly to reach one rule without playing up to it. The Rez and Sound2 tests need only a
 * running scene, and AreaClear is used for that.
 */
using UnityEngine;
using Xunit;

public class StageTests
{
	[Fact]
	public void A_stage_is_cleared_by_pushing_a_note_into_its_match_and_Z_goes_on_to_the_next()
	{
		Saves.Reset();
		Game.Start( "Main" );
		Game.Solve();
		Assert.Contains( "[text] Stager: St.1-1\n[text] Caller: Get Ready....\n", Game.Output );
		// Beat, snare and kick play all through the stage, so they are filtered out, leaving the
		// clear's own sounds in order.
		Assert.Equal( new[] { "glow", "overdrive", "bomber", "thunder" }, System.Array.FindAll( Game.Sounds(), s => s != "beat" && s != "snare" && s != "kick" ) );
		Assert.Equal( 0, Field.LeftNoiz );
		Assert.Contains( "[text] Caller: Stage Clear\n", Game.Output );

		// Z after the clear and then 130 frames start stage 1-2, and reaching it raises the saved
		// progress to 2.
		Game.Press( KeyCode.Z );
		Game.Run( 130 );
		Assert.Contains( "[text] Stager: St.1-2\n", Game.Output );
		Assert.Equal( 2, Saves.nowOpenNum );
		Game.Press( KeyCode.Escape );
		Assert.Contains( "[scene] Menu\n", Game.Output );
	}

	[Fact]
	public void Clearing_the_tenth_stage_leads_through_AreaClear_to_the_next_level()
	{
		// Stage index 9 of area 0 is the tenth stage, the last before AreaClear.
		Game.Start( "Main", 0, 9 );
		Game.Solve();
		Game.Press( KeyCode.Z );
		Assert.EndsWith( "[scene] AreaClear\n", Game.Output );
		Game.Press( KeyCode.Z );
		Game.Run( 2 );
		Assert.Contains( "[scene] AreaClear\n[se] select\n[scene] Main\n[log] 11\n[text] Stager: St.2-1\n", Game.Output );
	}

	[Fact]
	public void Without_a_move_shades_turn_into_notes_and_the_time_runs_out_then_Z_retries()
	{
		Game.Start( "Main" );
		// 90 frames to start, then 8 runs of 60 frames with no key, which gives the shades time to
		// turn into notes.
		Game.Run( 90 + 60 * 8 );
		Assert.True( Object.FindObjectsOfType<NoteObj>().Length > 2 );
		Game.Run( 60 * 25 );
		Assert.Contains( "[text] TimeText: 000\n[text] Caller: Failed....\n", Game.Output );
		Game.Press( KeyCode.Z );
		Game.Run( 130 );
		// Splitting on the text and subtracting one counts its occurrences, so 2 means one retry.
		Assert.Equal( 2, Game.Output.Split( "Get Ready" ).Length - 1 );
		Assert.Equal( 2, Object.FindObjectsOfType<NoteObj>().Length );
	}

	[Fact]
	public void A_stage_file_with_rows_wider_than_the_field_builds_its_minimap_and_field_from_the_first_eleven_columns()
	{
		// Each row is 12 characters against a field 11 wide, so the twelfth character of every row
		// lies outside it.
		string wide = "{\"grids\":[\"000000000000\",\"01S1Aa11111b\",\"000000000000\"],\"time\":30,\"life\":1,\"interval\":600,\"rank\":0}";
		Saves.Reset();
		Game.Start( "Menu" );
		// Set after Start and before any frame runs, so the menu reads this text in place of the
		// stage file.
		Engine.Assets["StageData/Cave/json/00"] = new TextAsset { text = wide };
		Game.Run( 2 );
		Game.Press( KeyCode.Z );
		// (1 * 11 + 10) * 4 = 84 is the first uv of row 1, column 10, the last column kept, which
		// holds floor.
		Assert.Equal( 1f, Assert.Single( Object.FindObjectsOfType<Minituare>() ).GetComponent<MeshFilter>().mesh.uv[( 1 * 11 + 10 ) * 4].x );

		Game.Start( "Main" );
		Engine.Assets["StageData/Cave/json/00"] = new TextAsset { text = wide };
		Game.Run( 90 );
		Assert.Equal( MapChip.Chip.NORMAL, Field.Grid[10, 1].Kind );
		Assert.Equal( 2, Object.FindObjectsOfType<NoteObj>().Length );
	}

	[Fact]
	public void A_super_push_slides_to_the_edge_and_two_noise_notes_do_not_match()
	{
		Game.Start( "Main" );
		Game.Run( 90 );
		NoteObj noise = Game.NoteAt( 4 ), other = Game.NoteAt( 5 );
		// From column 5 the super push slides the note to 9, the field's last column.
		other.Push( BYMDir.Right, true, false );
		Game.Run( 30 );
		Assert.Equal( 9, other.x );

		other.datail.noiz = true;
		// The noise note at 4 stops at 8, against the note now marked as noise. It stays Normal
		// and LeftNoiz stays 1, so the two do not match.
		noise.Push( BYMDir.Right, true, false );
		Game.Run( 30 );
		Assert.Equal( 8, noise.x );
		Assert.Equal( NoteObj.NoteState.Normal, noise.state );
		Assert.Equal( 1, Field.LeftNoiz );
	}

	[Fact]
	public void A_bomb_sends_thunder_that_chains_into_a_note_of_its_colour_and_counts_its_noise()
	{
		Game.Start( "Main" );
		Game.Run( 90 );
		NoteObj note = Game.NoteAt( 5 );
		note.datail.noiz = true;
		// The plasma goes in column 6, beside the note at 5. EightWork is then called at once, so
		// no frame passes before the checks.
		Field.AddPlasma( 6, note.y, 0, note.datail );
		Assert.Single( Object.FindObjectsOfType<Field>() ).EightWork();
		Assert.Equal( new[] { "thunder", "chain" }, Game.Sounds() );
		Assert.Null( Field.Grid[5, note.y].haveNote );
		Assert.Equal( 0, Field.LeftNoiz );
	}

	[Fact]
	public void Rez_plays_its_phases_on_the_beat_and_a_task_on_its_pulse()
	{
		Game.Start( "AreaClear" );
		new GameObject( "Rez" ).AddComponent<Rez>();
		Rez.LoadJsonFromAssetBundle( WWW.LoadFromCacheOrDownload( "http://localhost/graveyard", 1 ).assetBundle );
		Rez.Run();
		Rez.SetTask( "Kick", 16, 1 );
		Game.Run( 245 );
		Assert.Equal( new[] { "kick", "beat" }, Game.Sounds() );
		// The next phase is asked for here. It is not yet presented after one more run, but it is
		// after the second.
		Rez.Next = true;
		Game.Run( 245 );
		Assert.False( Rez.PresentNext() );
		Game.Run( 245 );
		Assert.Equal( new[] { "kick", "beat", "fill", "snare" }, Game.Sounds() );
		Assert.True( Rez.PresentNext() );
	}

	[Fact]
	public void Sound_fades_the_BGM_in_and_out_plays_SE_once_and_reports_a_missing_clip()
	{
		Game.Start( "AreaClear" );
		Sound2.PlayBGM( "none" );
		Assert.Contains( "[log] cannot find BGM:none\n", Game.Output );
		Sound2.PlayBGM( "5rhythm_ambient", 1f );
		Sound2 sound = Assert.Single( Object.FindObjectsOfType<Sound2>() );
		AudioSource bgm = sound.GetComponent<AudioSource>();
		// A BGM started with a 1-second fade begins at volume 0 and reaches 1 within 61 frames.
		Assert.Equal( 0f, bgm.volume );
		Game.Run( 61 );
		Assert.Equal( 1f, bgm.volume );

		int sources = Object.FindObjectsOfType<OneShotSrc2>().Length;
		Sound2.PlaySE( "select" );
		// PlaySE adds one OneShotSrc2, and it is gone again 13 frames later.
		Assert.Equal( sources + 1, Object.FindObjectsOfType<OneShotSrc2>().Length );
		Game.Run( 13 );
		Assert.Equal( sources, Object.FindObjectsOfType<OneShotSrc2>().Length );

		sound.StartCoroutine( Sound2.FadeOutBGM( 1f ) );
		Game.Run( 30 );
		// Halfway through a one-second fade-out, the volume lies near 0.5.
		Assert.InRange( bgm.volume, 0.4f, 0.6f );
		Game.Run( 31 );
		// The ending shows that select played only once and that the stop came last.
		Assert.EndsWith( "[bgm] 5rhythm_ambient\n[se] select\n[stop] 5rhythm_ambient\n", Game.Output );
	}
}
