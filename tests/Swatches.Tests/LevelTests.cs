/*
 * Exercises level play, saved level state, the grid editor and two screen helpers through Game's
 * start and command helpers, reading results from the printed screen text. Board parses a screen's
 * tile lines into a dictionary keyed by tile name, and PaletteFor and Place build on it to move
 * the matching palette swatch onto a board tile. Most cases begin with Open, which restarts on a
 * save that already has a finished level and then taps through splash, group and level buttons.
 * Tests also read and set static game state (UserData, PlayerPrefs, EditorSwatchGrid.Instance)
 * directly and step frames with Engine to watch animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class LevelTests
{
	// Restarts on a save where a level is finished (no tutorial), then opens a level of a group.
	private static string Open(string p_group, int p_level)
	{
		// StartWith sets the flag on a fresh folder, saves it, then restarts on that folder, so
		// the game reads it at start. On a fresh save the play button leads into the tutorial
		// instead, as TutorialHidesToolsUntilFinished shows.
		Game.StartWith(() => UserData.HasFinishedALevel = true);
		// The button name is "LevelButton_0" plus the digit, so only indices 0 to 9 work here. The
		// index is zero-based: p_level 1 opens "simple level 2", whose save key is save_simple_02.
		return Game.Do("tap splash.playButton", "tap groups." + p_group, "tap LevelButton_0" + p_level);
	}

	// Board lines of a screen: tile -> kind, colour, goal, " locked".
	private static Dictionary<string, string[]> Board(string p_screen)
	{
		// Each entry is { kind, colour or "empty", goal, " locked" }. A goal or lock group that
		// did not match gives "". A repeated tile name overwrites the earlier entry, so the last
		// line wins.
		var board = new Dictionary<string, string[]>();
		// Example: "  g_1_3 board #cccccc goal #cccccc locked" gives key g_1_3 with { "board",
		// "#cccccc", "#cccccc", " locked" }. Only lines indented with spaces count, so labelled
		// "[...]" lines and state lines are skipped.
		foreach (Match m in Regex.Matches(p_screen, @"^ +(g_\d+_\d+) (\w+) (\S+)(?: goal (\S+))?( locked)?", RegexOptions.Multiline))
			board[m.Groups[1].Value] = new string[] { m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value, m.Groups[5].Value };
		return board;
	}

	// The palette tile holding the goal colour of a board tile.
	private static string PaletteFor(string p_screen, string p_tile)
	{
		Dictionary<string, string[]> board = Board(p_screen);
		// First throws if no palette tile holds the goal colour, so this works only while that
		// swatch is still in the palette. If two palette tiles share the colour, the first in
		// dictionary order is taken.
		return board.First(kv => kv.Value[0] == "palette" && kv.Value[1] == board[p_tile][2]).Key;
	}

	private static string Place(string p_screen, string p_tile)
	{
		// Returns the screen printed after the board tap, so calls chain as Place(Place(screen,
		// a), b).
		return Game.Do("tap " + PaletteFor(p_screen, p_tile), "tap " + p_tile);
	}

	[Fact]
	public void SelectedSwatchGoesOnTheTappedTile()
	{
		string screen = Open("easyButton", 1);
		// A tile hidden for a while takes taps again once it shows.
		EditorSwatchGridNode tile = EditorSwatchGrid.Instance.m_editorNodes.Single(n => n.m_x == 1 && n.m_y == 2);
		tile.m_hidden = true;
		Game.Do("wait 0.1");
		tile.m_hidden = false;
		string palette = PaletteFor(screen, "g_1_2");
		// A "sound: cardUp" line marks a swatch being picked up, which is how these tests detect a
		// selection.
		Assert.Contains("sound: cardUp", Game.Do("tap " + palette));
		screen = Game.Do("tap g_1_2");
		// The tile's colour now equals its goal, and the palette tile it came from is left empty.
		Assert.Equal(Board(screen)["g_1_2"][2], Board(screen)["g_1_2"][1]);
		Assert.Equal("empty", Board(screen)[palette][1]);
	}

	[Fact]
	public void TwoBoardTilesSwap()
	{
		// Both tiles now hold their own goals. Tapping one and then the other exchanges them, so
		// each ends holding the other's goal.
		string screen = Place(Place(Open("easyButton", 1), "g_1_2"), "g_2_2");
		screen = Game.Do("tap g_1_2", "tap g_2_2");
		Assert.Equal(Board(screen)["g_2_2"][2], Board(screen)["g_1_2"][1]);
		Assert.Equal(Board(screen)["g_1_2"][2], Board(screen)["g_2_2"][1]);
	}

	[Fact]
	public void DraggedTileLandsOnTheOther()
	{
		string screen = Open("easyButton", 1);
		string palette = PaletteFor(screen, "g_3_2");
		screen = Game.Do("drag " + palette + " g_3_2");
		Assert.Equal(Board(screen)["g_3_2"][2], Board(screen)["g_3_2"][1]);
		// g_1_2 is still empty here, so the drag moves the swatch and leaves g_3_2 empty.
		screen = Game.Do("drag g_3_2 g_1_2");
		Assert.Equal("empty", Board(screen)["g_3_2"][1]);
		Assert.Equal(Board(screen)["g_3_2"][2], Board(screen)["g_1_2"][1]);
	}

	[Fact]
	public void DoubleTapAndHoldToggleTheLock()
	{
		string screen = Place(Open("easyButton", 1), "g_1_2");
		Assert.Equal(" locked", Board(Game.Do("double g_1_2"))["g_1_2"][3]);
		// The lock is written at once into the level's saved JSON under a key built from the level
		// name.
		Assert.Contains("\"lock\":1", PlayerPrefs.GetString("save_simple_02"));
		// A locked tile neither selects nor drags.
		Assert.Equal("empty", Board(Game.Do("drag g_1_2 g_2_2"))["g_2_2"][1]);
		Assert.DoesNotContain("sound: cardUp", Game.Do("tap g_1_2"));
		// A second double tap unlocks; hold toggles the lock the same way, on then off.
		Assert.Equal("", Board(Game.Do("double g_1_2"))["g_1_2"][3]);
		Assert.Equal(" locked", Board(Game.Do("hold g_1_2"))["g_1_2"][3]);
		Assert.Equal("", Board(Game.Do("hold g_1_2"))["g_1_2"][3]);
	}

	[Fact]
	public void ClockCountsAgainstTheBestTimeAndStopsInMenus()
	{
		Open("easyButton", 1);
		Assert.Contains("[level.clockText] +00:05", Game.Do("wait 5"));
		Game.Do("tap extras.options", "wait 20", "tap back.button");
		// The clock reads 5 to 7 seconds, so the 20 s spent in options did not count; the range
		// allows two seconds of slack.
		Assert.Matches(@"\[level.clockText\] \+00:0[5-7]", Game.Do("show"));

		// Against a best of 60 s the clock counts up from -01:00.
		Open("easyButton", 0);
		// The best time is set after simple_01 is open and before level.next opens simple_02, so
		// the new level reads it.
		UserData.SetLevelBestTime("simple_02", 60f);
		// The clock shows the best time minus the time played: 60 − 2 = 58 s, printed as -00:58.
		Assert.Contains("[level.clockText] -00:5", Game.Do("tap level.next", "wait 2"));
	}

	[Fact]
	public void SuccessScreenShowsTimesTrophyPerfectAndPodium()
	{
		Open("easyButton", 1);
		UserData.ShowPodium = true;
		// The shown world time is 00:05:00, so a value a few millionths under five seconds is
		// rounded, not cut to 00:04:99.
		UserData.SetWorldAverageLevelTime("simple_02", 4.9999966f);
		string screen = Game.Solve(Game.Do("wait 1.04")); // a time whose hundredths round up
		string time = Regex.Match(screen, @"\[success.currentTime\] (\d\d:\d\d:\d\d) nice!").Groups[1].Value;
		Assert.StartsWith("00:0", time);
		Assert.Contains("[success.personalTime] " + time, screen);
		Assert.Contains("[success.personalLabel] new personal best!", screen);
		Assert.Contains("[success.worldTime] 00:05:00", screen);
		Assert.Contains("[success.trophy]", screen);
		Assert.Contains("[success.perfectText] perfect", screen);
		// The query carries the escaped device ID, dif=0 and lID=1, matching the first group and
		// the level index that was opened.
		Assert.Contains("url: http://scores.example/checkWorldScores.php?id=" + WWW.EscapeURL(DataSecurity.DeviceID) + "&dif=0&lID=1",
			Game.Do("tap success.podium"));
	}

	[Fact]
	public void SolvedTilesRippleAroundTheNodeSize()
	{
		// After the solve, each frame for one second the tile's world scale stays between 0.79 and
		// 1.01 of NodeSize and dips below 0.9 at least once. Two seconds later it is back at
		// NodeSize to three places.
		Game.Solve(Open("easyButton", 1));
		EditorSwatchGridNode tile = EditorSwatchGrid.Instance.m_editorNodes.First(n => !n.m_hidden);
		float least = float.MaxValue;
		// Engine.FrameStep is the fixed time of one Step, so the loop covers one second of game
		// time.
		for (float t = 0; t < 1f; t += Engine.FrameStep)
		{
			Engine.Step();
			float ratio = tile.transform.lossyScale.x / EditorSwatchGrid.NodeSize;
			Assert.InRange(ratio, 0.79f, 1.01f);
			least = Mathf.Min(least, ratio);
		}
		Assert.True(least < 0.9f);
		Engine.Run(2f);
		Assert.Equal(EditorSwatchGrid.NodeSize, tile.transform.lossyScale.x, 3);
	}

	[Theory]
	[InlineData("tap success.next", "[level.title] simple level 3")]
	[InlineData("tap level.next", "[level.title] simple level 3")]
	[InlineData("tap 512 700", "[level.title] simple level 3")]
	[InlineData("tap level.reset", "[level.title] simple level 2 °")]
	[InlineData("tap level.previous", "[level.title] simple level 1")]
	[InlineData("tap back.button", "state: LEVELS")]
	public void SuccessScreenLeadsOn(string p_command, string p_expected)
	{
		// Each exit from the success screen is checked on its own row. A bare screen point also
		// counts as "next", and reset replays level 2. In every row no "[success." text remains.
		Game.Solve(Open("easyButton", 1));
		string screen = Game.Do(p_command);
		Assert.Contains(p_expected, screen);
		Assert.DoesNotContain("[success.", screen);
	}

	[Fact]
	public void BestTimeAndPerfectAreKept()
	{
		string screen = Game.Solve(Open("easyButton", 1));
		string best = Regex.Match(screen, @"\[success.currentTime\] (\S+)").Groups[1].Value;
		// A slower, roundabout solve keeps both.
		screen = Place(Game.Do("tap level.reset", "wait 5"), "g_1_2");
		// Moving the placed swatch back onto an empty palette tile adds a move, so the solve is no
		// longer perfect.
		screen = Game.Solve(Game.Do("tap g_1_2", "tap " + Board(screen).First(kv => kv.Value[0] == "palette" && kv.Value[1] == "empty").Key));
		Assert.DoesNotContain("new personal", screen);
		Assert.Contains("[success.personalTime] " + best, screen);
		Assert.DoesNotContain("[success.perfect", screen);
		// The perfect flag from the first solve stays, and the stored best time still formats to
		// the first run's text.
		Assert.True(UserData.GetLevelPerfect("simple_02"));
		Assert.Equal(best, Swatches.Menu.LevelMenu.FormatTime(UserData.GetLevelBestTime("simple_02"), true, true));
	}

	[Fact]
	public void WandFirstShowsTheNoticeThenSolvesATile()
	{
		Open("easyButton", 1);
		// The first wand use opens the FIRST_SOLVE notice before any tile is solved.
		string screen = Game.Do("tap level.wand");
		Assert.Contains("state: FIRST_SOLVE", screen);
		Assert.Contains("state: LEVEL", Game.Do("tap firstSolve.okButton"));
		screen = Game.Do("tap g_1_2");
		string goal = Board(screen)["g_1_2"][2];
		// The solved tile becomes a locked "key" holding its goal colour. The solves count stays
		// at 0 and FirstSolve is now set.
		Assert.Contains("g_1_2 key " + goal + " goal " + goal + " locked", screen);
		Assert.Contains("[level.solvesText] 00", screen);
		Assert.Equal(0, UserData.Solves);
		Assert.True(UserData.FirstSolve);
	}

	[Fact]
	public void WandWithoutSolvesShowsTheCountdown()
	{
		Open("easyButton", 1);
		// FirstSolve true skips the notice and 0 solves forces the out-of-solves screen with its
		// recharge countdown.
		UserData.FirstSolve = true;
		UserData.Solves = 0;
		string screen = Game.Do("tap level.wand");
		Assert.Contains("state: NO_MORE_SOLVES", screen);
		Assert.Matches(@"\[noMoreSolves.rechargeTimeText\] \d+ hours \d+ mins and \d+ secs", screen);
		screen = Game.Do("tap noMoreSolves.okButton");
		Assert.Contains("[level.wand]", screen);
		// The wand is off again: a tile tap selects.
		Assert.Contains("sound: cardUp", Game.Do("tap " + PaletteFor(screen, "g_1_2")));
		// Its getMore button leads to the store.
		Assert.Contains("state: STORE", Game.Do("tap level.wand", "tap noMoreSolves.getMore"));
	}

	[Fact]
	public void ResetWithoutLocksStartsOver()
	{
		Open("easyButton", 1);
		string screen = Place(Game.Do("wait 4"), "g_1_2");
		// Placing a swatch wrote the level's save.
		Assert.True(PlayerPrefs.HasKey("save_simple_02"));
		screen = Game.Do("tap level.reset");
		Assert.Contains("[level.clockText] +00:00", screen);
		// After reset the clock is back at zero, all three board tiles are empty, and the save key
		// is removed.
		Assert.Equal(3, Board(screen).Count(kv => kv.Value[0] == "board" && kv.Value[1] == "empty"));
		Assert.False(PlayerPrefs.HasKey("save_simple_02"));
	}

	[Fact]
	public void ResetWithLocksAsksWhetherToKeepThem()
	{
		string screen = Place(Place(Open("easyButton", 1), "g_1_2"), "g_2_2");
		// kept is the colour placed on g_1_2, which is then locked by the double tap.
		string kept = Board(screen)["g_1_2"][1];
		screen = Game.Do("double g_1_2", "tap level.reset");
		Assert.Contains("state: RESET_LOCKED_NODES", screen);
		screen = Game.Do("tap resetLockedNodes.yesButton");
		// "Yes" keeps the locked tile in place. The unlocked g_2_2 goes back to the palette,
		// leaving two palette swatches.
		Assert.Contains("g_1_2 board " + kept + " goal " + kept + " locked", screen);
		Assert.Contains("g_2_2 board empty", screen);
		Assert.Equal(2, Board(screen).Count(kv => kv.Value[0] == "palette" && kv.Value[1] != "empty"));

		// "No" clears every tile, locked ones included.
		screen = Game.Do("tap level.reset", "tap resetLockedNodes.noButton");
		Assert.Contains("state: LEVEL", screen);
		Assert.Contains("g_1_2 board empty", screen);
		Assert.DoesNotContain("locked", screen);
	}

	[Fact]
	public void UnfinishedLevelIsRestoredOnReturnAndRestart()
	{
		// Snapshot of every field of every tile, in dictionary order, for comparison after
		// returning and after restarting.
		string board = string.Join(" ", Board(Place(Open("easyButton", 1), "g_1_2")).Values.SelectMany(v => v));
		Game.Do("wait 5", "tap back.button");
		string screen = Game.Do("tap LevelButton_01");
		Assert.Equal(board, string.Join(" ", Board(screen).Values.SelectMany(v => v)));
		Assert.Matches(@"\[level.clockText\] \+00:0[5-7]", screen);

		// Game.Start set this variable to the case's folder, so this restart reads the same save.
		Game.Start(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"));
		screen = Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01");
		Assert.Equal(board, string.Join(" ", Board(screen).Values.SelectMany(v => v)));
	}

	[Fact]
	public void NextAndPreviousCrossGroups()
	{
		// Level index 2 is "simple level 3", the last of its group, so next crosses into the
		// medium group.
		Open("easyButton", 2);
		Assert.Contains("[level.title] medium level 1", Game.Do("tap level.next"));
		Assert.Contains("[level.title] simple level 3", Game.Do("tap level.previous"));
		// From simple level 3, three presses of previous reach level 2, then level 1, then leave
		// for the groups screen.
		Assert.Contains("state: GROUPS", Game.Do("tap level.previous", "tap level.previous", "tap level.previous"));
		// Past the last free group the next group is a pack not bought.
		Open("insaneButton", 1);
		// Here next leaves the level for the groups screen, with no level title shown.
		Assert.Contains("state: GROUPS", Game.Do("tap level.next"));
	}

	// Steps frames; true when a visible tile pulses: its world scale, read where the frame is drawn
	// (after the updates, before the end-of-frame coroutines), swells above the node size.
	private static bool Pulses(float p_seconds)
	{
		bool pulsed = false;
		// The lambda writes the local pulsed that the loop condition reads, so stepping stops on
		// the first frame the check passes.
		CoroutineManager.StartCoroutine(UntilDrawn(() => pulsed = EditorSwatchGrid.Instance.m_editorNodes.Any(n => !n.m_hidden && n.transform.lossyScale.x > EditorSwatchGrid.NodeSize + 1f)));
		for (float t = 0; t < p_seconds && !pulsed; t += Engine.FrameStep)
			Engine.Step();
		return pulsed;
	}

	private static IEnumerator UntilDrawn(Func<bool> p_check)
	{
		while (!p_check())
			yield return null;
	}

	[Fact]
	public void HintPulsesAfterIdlingOnlyInGroupZero()
	{
		Open("easyButton", 1);
		// No pulse in the first 20 s of idling, then one within the next 27 s: the first pulse
		// comes between 20 and 47 s after opening.
		Assert.False(Pulses(20f));
		Assert.True(Pulses(27f));
		// The pulse ends back at the node size.
		Engine.Run(1.5f);
		Assert.All(EditorSwatchGrid.Instance.m_editorNodes, n => Assert.Equal(EditorSwatchGrid.NodeSize, n.transform.lossyScale.x, 3));
		// A level of the medium group shows no pulse in 50 s.
		Open("medButton", 0);
		Assert.False(Pulses(50f));
	}

	[Fact]
	public void ColorBlindCycleSwitchesBoardAndGoals()
	{
		string screen = Open("easyButton", 2);
		// The cycle button appears only after colour-blind mode is turned on in options.
		Assert.DoesNotContain("[level.cycleColors]", screen);
		screen = Place(Game.Do("tap extras.options", "tap options.colorBlindButton", "tap back.button"), "g_1_3");
		screen = Game.Do("tap level.cycleColors");
		// Each tap moves both key and placed tiles to the next colour set, with their goals
		// following.
		Assert.Contains("g_0_3 key #ffffff goal #ffffff", screen);
		Assert.Contains("g_1_3 board #cccccc goal #cccccc", screen);
		Assert.Contains("g_0_3 key #ffff00 goal #ffff00", Game.Do("tap level.cycleColors"));
	}

	[Fact]
	public void TutorialHidesToolsUntilFinished()
	{
		Game.Start();
		string screen = Game.Do("tap splash.playButton", "tap tutorial.goalBoardText");
		// Taps the swatch the tutorial asks for and its tile, then dismisses the last tutorial
		// text.
		screen = Game.Do("tap " + Board(screen).First(kv => kv.Value[1] == "#ff5500").Key, "tap g_1_2", "tap tutorial.thatsItText");
		Assert.DoesNotContain("[level.wand]", screen);
		Game.Solve(screen);
		// Finishing the tutorial level sets the flag and stores a best time for simple_01. The
		// next level then shows the wand.
		Assert.True(UserData.HasFinishedALevel);
		Assert.True(UserData.GetLevelBestTime("simple_01") > 0f);
		screen = Game.Do("tap success.next");
		Assert.Contains("[level.title] simple level 2", screen);
		Assert.Contains("[level.wand] wand", screen);
	}

	[Fact]
	public void EmptyTilesDoNotSelectAndPaletteShufflesAreNoMoves()
	{
		Open("easyButton", 1);
		// A tap on an empty board tile plays no sound, so nothing is selected.
		Assert.DoesNotContain("sound:", Game.Do("tap g_1_2"));
		// Two palette tiles are swapped, yet the solve that follows is still perfect, so palette
		// swaps are not counted as moves.
		string screen = Game.Do("tap g_1_0", "tap g_2_0");
		Assert.Contains("[success.perfectText] perfect", Game.Solve(screen));
	}

	[Fact]
	public void WandOnAWrongTileSendsItsColourBackToThePalette()
	{
		string screen = Open("easyButton", 1);
		string wrong = Board(screen)["g_2_2"][2];
		// Puts g_2_2's swatch onto g_1_2, a wrong tile.
		screen = Game.Do("tap " + PaletteFor(screen, "g_2_2"), "tap g_1_2");
		// Set so the wand acts at once instead of opening the first-use notice.
		UserData.FirstSolve = true;
		screen = Game.Do("tap level.wand", "tap g_1_2");
		string goal = Board(screen)["g_1_2"][2];
		Assert.Contains("g_1_2 key " + goal + " goal " + goal + " locked", screen);
		// The wrong colour is back in the palette exactly once, and exactly one palette tile is
		// left empty.
		Assert.Single(Board(screen), kv => kv.Value[0] == "palette" && kv.Value[1] == wrong);
		Assert.Single(Board(screen), kv => kv.Value[0] == "palette" && kv.Value[1] == "empty");
	}

	[Theory]
	[InlineData("{\"ver\":35,\"levelTime\":3,\"movesMade\":2,\"colorBlindIndex\":0,\"nodes\":[{\"idx\":99}]}")]
	[InlineData("{\"ver\":34,\"levelTime\":3,\"movesMade\":2,\"colorBlindIndex\":0,\"nodes\":[]}")]
	[InlineData("{\"ver\":35,\"levelTime\":3,\"movesMade\":0,\"colorBlindIndex\":0,\"nodes\":[]}")]
	public void UnusableSaveGivesAFreshLevel(string p_save)
	{
		Game.Start();
		UserData.HasFinishedALevel = true;
		PlayerPrefs.SetString("save_simple_02", p_save);
		string screen = Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01");
		Assert.Contains("[level.clockText] +00:00", screen);
		Assert.Equal(3, Board(screen).Count(kv => kv.Value[0] == "board" && kv.Value[1] == "empty"));
		// Each button still fires once.
		Assert.Contains("[level.title] simple level 3", Game.Do("tap level.next"));
		Assert.False(PlayerPrefs.HasKey("save_simple_02"));
	}

	/// <summary>
	/// A 3×2 grid with four nodes: two keys at 0,1 and 2,1 (the second with bp 3), a mixed node at
	/// 1,1 taking ratio 1 from list nodes 0 and 1, and a node at 1,0.
	/// </summary>
	private const string Edit = "{\"ID\":\"edit\",\"width\":3,\"height\":2,\"nodes\":["
		+ "{\"x\":0,\"y\":1,\"k\":1,\"h\":0,\"cbc\":[[1,0,0]],\"cbci\":[[0,1,1]]},"
		+ "{\"x\":2,\"y\":1,\"k\":1,\"h\":0,\"bp\":3,\"cbc\":[[0,0,1]],\"cbci\":[[1,1,0]]},"
		+ "{\"x\":1,\"y\":1,\"h\":0,\"co\":0,\"mc\":[{\"i\":0,\"r\":1},{\"i\":1,\"r\":1}]},"
		+ "{\"x\":1,\"y\":0,\"p\":1}]}";

	// The grid's size and cells, e.g. "3x2: 1,0 0,1".
	private static string Cells()
	{
		EditorSwatchGrid grid = EditorSwatchGrid.Instance;
		// Sorted by row, then column, so the text is independent of list order.
		return grid.m_dimensions.X + "x" + grid.m_dimensions.Y + ":" + string.Concat(grid.m_editorNodes
			.OrderBy(n => n.m_y).ThenBy(n => n.m_x).Select(n => " " + n.m_x + "," + n.m_y));
	}

	[Fact]
	public void RowsColumnsNodesAndCropReshapeTheGrid()
	{
		Game.Start();
		EditorSwatchGrid.Load(Edit);
		Assert.Equal("3x2: 1,0 0,1 1,1 2,1", Cells());
		EditorSwatchGrid.AddRow(true);
		// AddRow(true) adds a full row at y 0 and moves every old node down one. AddCol(false)
		// adds a full column at the right edge, x 3.
		Assert.Equal("3x3: 0,0 1,0 2,0 1,1 0,2 1,2 2,2", Cells());
		EditorSwatchGrid.AddCol(false);
		Assert.Equal("4x3: 0,0 1,0 2,0 3,0 1,1 3,1 0,2 1,2 2,2 3,2", Cells());
		EditorSwatchGrid.RemoveRow(true);
		// The matching removals undo both, returning exactly the loaded cells. The next four calls
		// do the same on the other sides.
		EditorSwatchGrid.RemoveCol(false);
		Assert.Equal("3x2: 1,0 0,1 1,1 2,1", Cells());
		EditorSwatchGrid.AddCol(true);
		EditorSwatchGrid.AddRow(false);
		EditorSwatchGrid.RemoveCol(true);
		EditorSwatchGrid.RemoveRow(false);
		Assert.Equal("3x2: 1,0 0,1 1,1 2,1", Cells());
		// The key flag of the node at 0,1 survives the shifts.
		Assert.True(EditorSwatchGrid.Instance.m_editorNodes.Single(n => n.m_x == 0 && n.m_y == 1).m_key);

		// CreateNode on an occupied cell leaves one node there (the next count is unchanged) with
		// no key flag. With false as the third argument it returns the existing node.
		Assert.False(EditorSwatchGrid.CreateNode(0, 1).m_key);
		Assert.Same(EditorSwatchGrid.Instance.m_editorNodes.Single(n => n.m_x == 1 && n.m_y == 1), EditorSwatchGrid.CreateNode(1, 1, false));
		EditorSwatchGrid.DeleteNode(1, 0);
		Assert.Equal("3x2: 0,1 1,1 2,1", Cells());
		// Crop(1, 1, 2, 1) keeps x 1 to 2 of row 1 and moves them to the origin: 1,1 and 2,1
		// become 0,0 and 1,0 of a 2×1 grid.
		EditorSwatchGrid.Crop(1, 1, 2, 1);
		Assert.Equal("2x1: 0,0 1,0", Cells());
	}

	[Fact]
	public void NodeJSONLoadsBackWithItsMixAndColoursFlattenAndOffset()
	{
		Game.Start();
		EditorSwatchGrid.Load(Edit);
		List<EditorSwatchGridNode> nodes = EditorSwatchGrid.Instance.m_editorNodes;
		// Ratios 1 and 1 at blend powers 1 and 3.
		Assert.Equal(new Color(0.25f, 0, 0.75f), nodes[2].GetColor());
		JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
		nodes.ForEach(n => list.Add(n.GetJSON()));
		string saved = list.print();
		Assert.Contains("\"mc\":[{\"i\":0,\"r\":1},{\"i\":1,\"r\":1}]", saved);
		EditorSwatchGrid.Load("{\"ID\":\"edit\",\"width\":3,\"height\":2,\"nodes\":" + saved + "}");
		nodes = EditorSwatchGrid.Instance.m_editorNodes;
		// Loading the saved list and saving it again gives the same text, and the mix still gives
		// the same colour.
		Assert.Equal(saved, "[" + string.Join(",", nodes.Select(n => n.GetJSON().print())) + "]");
		Assert.Equal(new Color(0.25f, 0, 0.75f), nodes[2].GetColor());

		// Two nodes that mix from each other, asked through a third: the loop ends at the first
		// node met again, which keeps its own colour.
		nodes[0].m_colorOverride = false;
		nodes[0].m_colors = new List<EditorSwatchGridNode.MixedColor> { new EditorSwatchGridNode.MixedColor { m_colorSource = nodes[2], m_ratio = 1 } };
		nodes[3].m_colorOverride = false;
		nodes[3].m_colors = new List<EditorSwatchGridNode.MixedColor> { new EditorSwatchGridNode.MixedColor { m_colorSource = nodes[2], m_ratio = 1 } };
		nodes[3].GetColor();
		// Node 3 asks 2, 2 asks 0, and 0 asks 2 again. The loop is cut by turning node 2's colour
		// override on.
		Assert.True(nodes[2].m_colorOverride);

		EditorSwatchGrid.FlattenColors();
		// After flattening, node 2 reads Color.clear.
		Assert.Equal(Color.clear, nodes[2].GetColor());
		EditorSwatchGrid.OffsetColors(0.5f);
		// 0.5 is added to red, green and blue with no clamp above 1, so node 0 ends at 1.5, 0.5,
		// 0.5.
		Assert.Equal(new Color(1.5f, 0.5f, 0.5f), nodes[0].m_color);
	}

	[Fact]
	public void ScreenLocatorKeepsItsGapToThePinnedEdges()
	{
		Game.Start();
		GameObject topLeft = new GameObject("topLeft");
		topLeft.transform.localPosition = new Vector3(-500, 300, 0);
		ScreenLocator locator = topLeft.AddComponent<ScreenLocator>();
		locator.m_pinLeft = locator.m_pinTop = true;
		GameObject bottomRight = new GameObject("bottomRight");
		bottomRight.transform.localPosition = new Vector3(450, -350, 0);
		locator = bottomRight.AddComponent<ScreenLocator>();
		locator.m_pinRight = locator.m_pinBottom = true;
		Screen.width = 1280;
		// At 1280 wide, the extra 256 pixels over 1024 split 128 per side. The left-pinned object
		// goes from x -500 to -628, the right-pinned one from 450 to 578, and y values stay.
		SwatchesGame.UpdateCameraHeight(true);
		// Set back to the 1024 width that the mouse helpers' centre of 512 assumes. The positions
		// were already moved by the call above.
		Screen.width = 1024;
		Assert.Equal(new Vector3(-628, 300, 0), topLeft.transform.localPosition);
		Assert.Equal(new Vector3(578, -350, 0), bottomRight.transform.localPosition);
	}

	[Fact]
	public void OffsetGUIMeshMovesItsOwnCopyOfTheMesh()
	{
		Game.Start();
		GameObject template = new GameObject("label");
		template.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		template.GetComponent<MeshFilter>().sharedMesh.vertices = new Vector3[] { Vector3.zero, Vector3.right };
		template.AddComponent<OffsetGUIMesh>().m_amount = new Vector3(0, 5, 0);
		Mesh shared = template.GetComponent<MeshFilter>().sharedMesh;
		GameObject label = (GameObject)UnityEngine.Object.Instantiate(template);
		Mesh own = label.GetComponent<MeshFilter>().sharedMesh;
		// The clone's mesh is moved by m_amount while the template's shared mesh keeps its
		// vertices, so each copy offsets a mesh of its own.
		Assert.Equal(new Vector3[] { new Vector3(0, 5, 0), new Vector3(1, 5, 0) }, own.vertices);
		Assert.Equal(new Vector3[] { Vector3.zero, Vector3.right }, shared.vertices);
		UnityEngine.Object.Destroy(label);
		Engine.Step();
		// After one frame, Unity's == null reports the destroyed clone's mesh as gone.
		Assert.True(own == null);
	}
}
