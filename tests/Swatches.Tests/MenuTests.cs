/*
 * Drives the menu screens and the input components through Game's helpers: splash, groups, level
 * pages, options, credits, help, tutorial, and the one-time prompts for negative mode, new levels,
 * rating and ad removal. Most cases call Game.StartWith with Finished so the save already holds a
 * finished level. They then assert on the state lines and labelled texts that commands print and
 * on UserData flags. LevelButtons reads the visible level buttons from the scene, while Hit, Mouse
 * and Tap build hit boxes and feed raw mouse positions frame by frame to test touch and swipe
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Swatches.Menu;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Passed to Game.StartWith as the setup, so the flag is saved and read back on restart.
	/// </summary>
	private static void Finished()
	{
		UserData.HasFinishedALevel = true;
	}

	// Solves the open level as a player does: each palette swatch onto the board tile of its goal.
	private static List<GameObject> LevelButtons()
	{
		// Returns the active objects named LevelButton_… in name order. The names carry two-digit
		// indices, so name order matches level order, e.g. LevelButton_02 before LevelButton_26.
		return (UnityEngine.Object.FindSceneObjectsOfType(typeof(Transform)) as Transform[])
			.Select(t => t.gameObject).Where(g => g.active && g.name.StartsWith("LevelButton_"))
			.OrderBy(g => g.name).ToList();
	}

	[Fact]
	public void SplashPlaysNegativeOnlyOnceUnlocked()
	{
		Game.StartWith(Finished);
		// Without UnlockedNegative the splash has no negative button.
		Assert.DoesNotContain("splash.playNegativeButton", Game.Do("show"));

		Game.StartWith(() => { Finished(); UserData.UnlockedNegative = true; });
		Assert.Contains("[splash.playNegativeButton] play negative", Game.Do("show"));
		string groups = Game.Do("tap splash.playNegativeButton");
		Assert.Contains("state: GROUPS", groups);
		Assert.Contains("[groups.title] negative mode", groups);
		Assert.Contains("[levels.title] negative simple levels", Game.Do("tap groups.easyButton"));
		// The negative button opens groups titled for negative mode, its levels screens carry
		// negative titles, and the global mode flag is set.
		Assert.True(GameGlobals.NegativeMode);
	}

	[Fact]
	public void SplashShareAndQuit()
	{
		string dataPath = Game.Start();
		Assert.Contains("url: " + GameGlobals.TwitterShareURL, Game.Do("tap splash.shareButton"));

		UserData.SoundEffects = false;
		Game.Do("tap splash.quitButton");
		// The quit button reaches the engine's quit call, and the restart on the same folder still
		// has sounds off, so quitting saved the change.
		Assert.True(Application.QuitCalled);
		Game.Start(dataPath);
		Assert.False(UserData.SoundEffects);
	}

	[Fact]
	public void GroupsShowBarsAndColoursFromBestTimes()
	{
		Game.StartWith(() =>
		{
			Finished();
			// medium_01 is one of the medium group's two levels. Every level of LevelGroups[2],
			// the hard group, is beaten.
			UserData.SetLevelBestTime("medium_01", 10f);
			foreach (GameGlobals.Level level in GameGlobals.LevelGroups[2].m_levels)
				UserData.SetLevelBestTime(level.m_name, 10f);
		});
		string groups = Game.Do("tap splash.playButton");
		Assert.Contains("[groups.easyButtonCompleteBar]", groups);
		Assert.DoesNotContain("groups.hardButtonCompleteBar", groups);
		Assert.DoesNotContain("groups.lostButton", groups);

		GameObject easyBar = ObjectRegister.Get<GameObject>("groups.easyButtonCompleteBar");
		GameObject medBar = ObjectRegister.Get<GameObject>("groups.medButtonCompleteBar");
		Assert.Equal(0f, easyBar.transform.localScale.y);
		// Bar height is 1.25 × beaten / total: easy has none beaten (0), medium 1 of 2 (0.625).
		// The fully beaten hard group shows no bar but takes its own button colour.
		Assert.Equal(1.25f * 1 / 2, medBar.transform.localScale.y, 3);
		Assert.Equal(new Color(224 / 255f, 11 / 255f, 0), medBar.renderer.material.color);
		Assert.Equal(new Color(11 / 255f, 148 / 255f, 228 / 255f), ObjectRegister.Get<GameObject>("groups.hardButton").renderer.material.color);
		// The completed group is seen here; the next screen unlocks negative mode.
		Assert.True(UserData.CompletedAGroup);
		// Seeing a completed group sets CompletedAGroup, but negative mode is unlocked only by the
		// NEGATIVE_INFO screen shown on leaving.
		Assert.False(UserData.UnlockedNegative);
		Assert.Contains("state: NEGATIVE_INFO", Game.Do("tap back.button"));
	}

	[Fact]
	public void LevelsPagesOfTwentyFiveGreyUntilBeaten()
	{
		Game.StartWith(() => { Finished(); UserData.SetLevelBestTime("hard_02", 10f); });
		// The hard group gets 27 levels, two real ones and copies of the second.
		List<GameGlobals.Level> hard = GameGlobals.LevelGroups[2].m_levels;
		for (int i = 3; i <= 27; i++)
			hard.Add(new GameGlobals.Level { m_name = "hard_x" + i, m_levelSource = hard[1].m_levelSource });

		Assert.Contains("[levels.title] hard levels", Game.Do("tap splash.playButton", "tap groups.hardButton"));
		List<GameObject> page = LevelButtons();
		Assert.Equal(25, page.Count);
		Assert.Equal("LevelButton_00", page[0].name);
		// Level 00 was never beaten and shows grey (0.4); level 01, hard_02, has a best time and
		// does not.
		Assert.Equal(new Color(0.4f, 0.4f, 0.4f), page[0].renderer.material.color);
		Assert.NotEqual(new Color(0.4f, 0.4f, 0.4f), page[1].renderer.material.color);

		// The last page is pulled back to hold a full 25: levels 3 to 27, in the same five rows.
		Vector3[] corners = { page[0].transform.position, page[24].transform.position };
		Game.Do("tap levels.next");
		page = LevelButtons();
		// With 27 levels the second page would hold only 2. It starts at index 2 instead and fills
		// the same 25 positions.
		Assert.Equal(new[] { "LevelButton_02", "LevelButton_26" }, new[] { page[0].name, page[24].name });
		Assert.Equal(corners, new[] { page[0].transform.position, page[24].transform.position });
		// Next from the last page moves to the following group's levels; prev from there returns
		// to that group's last page.
		Assert.Contains("[levels.title] master levels", Game.Do("tap levels.next"));
		Assert.Contains("[levels.title] hard levels", Game.Do("tap levels.prev"));
		Assert.Equal("LevelButton_26", LevelButtons().Last().name);
		Game.Do("tap levels.prev");
		Assert.Equal("LevelButton_00", LevelButtons()[0].name);
		Assert.Contains("[levels.title] medium levels", Game.Do("tap levels.prev"));

		// A swipe over the level buttons turns the page and opens no level.
		Assert.Contains("[levels.title] hard levels", Game.Do("drag LevelButton_01 LevelButton_00"));
		Assert.Contains("[levels.title] medium levels", Game.Do("swipe right"));
		string level = Game.Do("tap LevelButton_01");
		Assert.Contains("state: LEVEL", level);
		Assert.Contains("[level.title] medium level 2", level);
	}

	[Fact]
	public void LevelsOptionsAndBack()
	{
		Game.StartWith(Finished);
		Game.Do("tap splash.playButton", "tap groups.easyButton");
		Assert.Contains("state: OPTIONS", Game.Do("tap levels.optionsButton"));
		string levels = Game.Do("tap back.button");
		Assert.Contains("state: LEVELS", levels);
		Assert.Contains("[back.button] back", levels);
		// The easy group lists three level buttons.
		Assert.Equal(3, LevelButtons().Count);
		Assert.Contains("state: GROUPS", Game.Do("tap back.button"));
	}

	[Fact]
	public void OptionsSettingsAndLinks()
	{
		string dataPath = Game.StartWith(Finished);
		string options = Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_00", "tap extras.options");
		Assert.Contains("state: OPTIONS", options);
		// An "X" label shows when the option is on; the sound effects tap removes it.
		Assert.Contains("[options.soundEffectsX] x", options);

		options = Game.Do("tap options.soundEffectsButton", "tap options.colorBlindButton");
		Assert.DoesNotContain("options.soundEffectsX", options);
		Assert.Contains("[options.colorBlindX] x", options);
		// Sounds are off before the colour-blind tap, so that tap prints no sound line.
		Assert.DoesNotContain("sound:", options);
		Assert.False(UserData.SoundEffects);
		Assert.True(UserData.ColorBlindMode);

		// Portrait off, then landscape off: one of the two always stays on.
		options = Game.Do("tap options.portraitButton", "tap options.landscapeButton");
		Assert.Contains("[options.portraitX] x", options);
		Assert.DoesNotContain("options.landscapeX", options);
		Assert.True(ScreenOrientationManager.s_allowPortrait);
		Assert.False(ScreenOrientationManager.s_allowLandscape);

		// Each link button prints the address it opens.
		Assert.Contains("url: http://www.facebook.com/examplegame", Game.Do("tap options.facebookButton"));
		Assert.Contains("url: " + GameGlobals.TwitterShareURL, Game.Do("tap options.twitterButton"));
		string level = Game.Do("tap back.button");
		Assert.Contains("state: LEVEL", level);
		Assert.Contains("g_1_0 palette", level);

		// Kept by the next autosave.
		Game.Do("wait 21");
		Game.Start(dataPath);
		Assert.True(UserData.ColorBlindMode);
		Assert.False(UserData.EnableLandscape);
	}

	[Fact]
	public void CreditsCloseOnBackOrAnyTap()
	{
		Game.StartWith(Finished);
		Game.Do("tap splash.playButton");
		Assert.Contains("state: CREDITS", Game.Do("tap groups.optionsButton", "tap options.creditsButton"));
		Assert.Contains("state: OPTIONS", Game.Do("tap back.button"));
		Game.Do("tap options.creditsButton");
		// A tap on a point no button covers.
		Assert.Contains("state: OPTIONS", Game.Do("tap 512 100"));
		Assert.Contains("state: GROUPS", Game.Do("tap back.button"));
	}

	[Fact]
	public void HelpOptionsFromALevel()
	{
		Game.StartWith(Finished);
		Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01");
		Assert.Contains("[helpOptions.colorWheelButton] color wheel", Game.Do("tap extras.help"));
		// The colour wheel returns to the help options, and back from there returns to the level
		// with its palette shown.
		Assert.Contains("state: COLOR_WHEEL", Game.Do("tap helpOptions.colorWheelButton"));
		Assert.Contains("state: HELP_OPTIONS", Game.Do("tap back.button"));
		Assert.Contains("url: " + GameGlobals.TwitterHelpURL, Game.Do("tap helpOptions.helpOnlineButton"));
		string level = Game.Do("tap back.button");
		Assert.Contains("state: LEVEL", level);
		Assert.Contains("g_1_0 palette", level);
		// The tutorial button restarts the tutorial's first step on top of the level.
		Assert.Contains("[tutorial.goalBoardText]", Game.Do("tap extras.help", "tap helpOptions.tutorialButton"));
	}

	[Fact]
	public void TutorialStepsOnTheFirstLevel()
	{
		Game.Start();
		Game.Do("tap splash.playButton");
		string step = Game.Do("tap tutorial.goalBoardText");
		Assert.Contains("[tutorial.selectPaletteText]", step);
		// At this step no board tile is printed as empty.
		Assert.DoesNotContain("board empty", step);
		// Takes the first palette swatch, then the empty board tile whose goal is that swatch's
		// colour.
		Match palette = Regex.Match(step, @"(g_\d+_\d+) palette (#\w{6})");
		step = Game.Do("tap " + palette.Groups[1].Value);
		Assert.Contains("[tutorial.placeBoardText]", step);
		Match board = Regex.Match(step, @"(g_\d+_\d+) board empty goal " + palette.Groups[2].Value);
		step = Game.Do("tap " + board.Groups[1].Value);
		Assert.Contains("[tutorial.thatsItText]", step);
		Assert.Contains(board.Groups[1].Value + " board " + palette.Groups[2].Value, step);
		step = Game.Do("tap tutorial.thatsItText");
		Assert.Contains("state: LEVEL", step);
		// The tutorial level offers no back button; solving it reaches SUCCESS and marks a level
		// finished.
		Assert.DoesNotContain("back.button", step);
		Assert.Contains("state: SUCCESS", Game.Solve(step));
		Assert.True(UserData.HasFinishedALevel);
	}

	[Fact]
	public void CompletedGroupUnlocksNegativeThenOffersNewLevelsOnce()
	{
		Game.StartWith(() => { Finished(); UserData.CompletedAGroup = true; });
		// A saved completed group opens NEGATIVE_INFO at start and unlocks negative mode.
		Assert.Contains("state: NEGATIVE_INFO", Game.Do("show"));
		Assert.True(UserData.UnlockedNegative);
		string offer = Game.Do("tap back.button");
		// Leaving it offers new levels once, which sets ShownNewLevels. The store then returns to
		// the splash, not to the offer.
		Assert.Contains("state: NEW_LEVELS", offer);
		Assert.True(UserData.ShownNewLevels);
		Assert.Contains("state: STORE", Game.Do("tap newLevels.goButton"));
		string splash = Game.Do("tap back.button");
		Assert.Contains("state: SPLASH", splash);
		Assert.Contains("[splash.playNegativeButton]", splash);
		Assert.Contains("state: GROUPS", Game.Do("tap splash.playButton"));
	}

	[Fact]
	public void NewLevelsOfferOnTheGroupsScreenReturnsThere()
	{
		Game.StartWith(() => { Finished(); UserData.UnlockedNegative = true; });
		// Best times set after the restart, in memory only, so the groups screen opened next is
		// the first to see the completed group.
		foreach (GameGlobals.Level level in GameGlobals.LevelGroups[0].m_levels)
			UserData.SetLevelBestTime(level.m_name, 10f);
		// The groups screen that sees the completed group sets the flag; the next one offers.
		Assert.Contains("state: GROUPS", Game.Do("tap splash.playButton"));
		Assert.True(UserData.CompletedAGroup);
		// Negative mode is already unlocked, so the next groups screen goes straight to the
		// new-levels offer, recorded as coming from GROUPS. "No" returns there.
		Assert.Contains("[newLevels.noButton] no", Game.Do("tap groups.easyButton", "tap back.button"));
		Assert.Equal(SwatchesGame.State.GROUPS, NewLevelsMenu.previousState);
		Assert.Contains("state: GROUPS", Game.Do("tap newLevels.noButton"));
		Assert.Contains("state: SPLASH", Game.Do("tap back.button"));
	}

	[Fact]
	public void RatePromptReplacesALevelOnce()
	{
		Game.StartWith(() => { Finished(); UserData.RateThisAppCount = GameGlobals.RateThisAppCountMax; });
		// With the count at its maximum, opening a level shows the rate prompt in its place.
		string prompt = Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_00");
		Assert.Contains("state: RATE_THIS_APP", prompt);
		Assert.Contains("[rateThisApp.rateButton] rate", prompt);
		string level = Game.Do("tap rateThisApp.rateButton");
		// Rating prints a market address and goes on to the level. Once ShownRateThisApp is set,
		// the next level opens directly.
		Assert.Contains("url: market://", level);
		Assert.Contains("state: LEVEL", level);
		Assert.True(UserData.ShownRateThisApp);
		Assert.Contains("state: LEVEL", Game.Do("tap back.button", "tap LevelButton_00"));
	}

	[Fact]
	public void RemoveAdsPromptOnceAndNeverAfterAdsRemoved()
	{
		Game.StartWith(() => { Finished(); UserData.RemoveAdsCount = GameGlobals.RemoveAdsCountMax; });
		// The prompt shows once; back leads into the level, and the next open skips it.
		Assert.Contains("[removeAds.removeButton] remove ads", Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_00"));
		Assert.Contains("state: LEVEL", Game.Do("tap back.button"));
		Assert.True(UserData.ShownRemoveAds);
		Assert.Contains("state: LEVEL", Game.Do("tap back.button", "tap LevelButton_00"));

		// RemovedAds suppresses the prompt even at the maximum count.
		Game.StartWith(() => { Finished(); UserData.RemoveAdsCount = GameGlobals.RemoveAdsCountMax; UserData.RemovedAds = true; });
		Assert.Contains("state: LEVEL", Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_00"));

		Game.StartWith(() => { Finished(); UserData.RemoveAdsCount = GameGlobals.RemoveAdsCountMax; });
		// The prompt's remove button leads to the store.
		Assert.Contains("state: STORE", Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_00", "tap removeAds.removeButton"));
	}

	[Fact]
	public void ScreensActivatedTwiceCloseOnce()
	{
		// Each screen is opened as the game opens it, then activated once more while open: one
		// press closes it once, and a later close-all finds nothing of it left.
		var cases = new (Action open, Action again, string press, string expected)[]
		{
			(() => Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01", "tap extras.help"),
				() => HelpOptions.Activate(true), "tap back.button", "state: LEVEL"),
			(() => Game.Do("tap splash.playButton"), () => GroupsMenu.Activate(true), "tap groups.easyButton", "[levels.title] simple levels"),
			(() => { UserData.RateThisAppCount = GameGlobals.RateThisAppCountMax; Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_00"); },
				() => RateThisAppMenu.Activate(true), "tap rateThisApp.noButton", "state: LEVEL"),
			(() => Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01", "tap g_1_0", "tap g_1_2", "double g_1_2", "tap level.reset"),
				() => ResetLockedNodesMenu.Activate(true), "tap resetLockedNodes.yesButton", "state: LEVEL"),
			(() => { UserData.CompletedAGroup = true; Game.Do("tap splash.playButton"); },
				() => NegativeInfoMenu.Activate(true), "tap back.button", "state: NEW_LEVELS"),
			(() => { Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01"); OverlayMenu.Activate(true); },
				() => OverlayMenu.Activate(true), "tap overlay.shadowButton", "[level.title] simple level 2"),
		};
		// Each case runs on a fresh save with Finished. Game.CloseAll at the end raises close-all
		// so a second close of the screen would surface before the next case.
		foreach (var c in cases)
		{
			Game.StartWith(Finished);
			c.open();
			c.again();
			string screen = Game.Do(c.press);
			Assert.Contains(c.expected, screen);
			Assert.DoesNotContain("[overlay.", screen);
			Game.CloseAll();
		}
	}

	// A hit box at a world point, logging its events.
	private static GUIHit Hit(string p_name, float p_x, float p_z, float p_size, List<string> p_log)
	{
		// Placed at (x, 0, z) and scaled to p_size in both hit dimensions, so a box of size 200 at
		// 350 covers 250 to 450.
		GameObject obj = new GameObject(p_name);
		obj.transform.position = new Vector3(p_x, 0, p_z);
		obj.transform.localScale = new Vector3(p_size, p_size, 1);
		GUIHit hit = obj.AddComponent<GUIHit>();
		hit.Trigger += () => p_log.Add(p_name);
		hit.TriggerDouble += () => p_log.Add(p_name + " double");
		hit.TriggerHeld += () => p_log.Add(p_name + " held");
		return hit;
	}

	// Mouse at a world point (the camera maps world 0,0 to the screen centre).
	private static void Mouse(bool p_down, float p_x, float p_y = 0, float p_seconds = 0)
	{
		// 512, 384 is the centre of a 1024×768 screen, which the camera maps to world 0,0. One
		// Step lets the press or release be seen; p_seconds then holds it.
		Engine.SetMouse(p_down, new Vector3(p_x + 512, p_y + 384, 0));
		Engine.Step();
		if (p_seconds > 0) Engine.Run(p_seconds);
	}

	private static void Tap(float p_x, float p_y = 0)
	{
		// Press and release on two consecutive frames.
		Mouse(true, p_x, p_y);
		Mouse(false, p_x, p_y);
	}

	[Fact]
	public void TouchRules()
	{
		Game.Start();
		List<string> log = new List<string>();
		// Game.Start nulls this static event, so only this case's handler is attached.
		GUIHit.TriggerMissedAll += () => log.Add("missed");
		GUIHit big = Hit("big", 350, 0, 200, log);
		GUIHit near = Hit("near", 380, -10, 40, log);
		GUIHit side = Hit("side", 320, 0, 40, log);

		// Nearest the camera wins, then the centre nearest the point; disabled or inactive never.
		Tap(385); Tap(325, 60); Tap(330); Tap(470, 300);
		near.enabled = false;
		side.gameObject.active = false;
		// Run(1) between taps keeps them from pairing as doubles. With near disabled and side
		// inactive, both taps fall to big.
		Engine.Run(1); Tap(385); Engine.Run(1); Tap(330);
		Assert.Equal(new[] { "near", "big", "side", "missed", "big", "big" }, log);

		// A second release within 0.3 s is a double; a third starts over.
		log.Clear();
		// Three quick taps give tap, double, tap. After 0.4 s the fourth is a plain tap again.
		Engine.Run(1); Tap(350); Tap(350); Tap(350); Engine.Run(0.4f); Tap(350);
		Assert.Equal(new[] { "big", "big double", "big", "big" }, log);

		// Held 1 s still: held once, its release fires nothing; a moved press is no hold.
		log.Clear();
		Engine.Run(1);
		// A still press for 2.2 s fires held once, and its release adds nothing.
		Mouse(true, 350, 0, 2.2f);
		Mouse(false, 350);
		Assert.Equal(new[] { "big held" }, log);
		Engine.Run(1);
		Mouse(true, 350);
		// The press moves 50 left and 20 up before being held 1.5 s, so it counts as a drag, not a
		// hold. Its release fires a plain trigger and resets the drag offset and start time to
		// zero.
		Mouse(true, 300, 20, 1.5f);
		Assert.Equal(new Vector3(-50, 20, 0), big.m_dragOffset);
		Assert.True(big.m_downStartTime > 0);
		Mouse(false, 300, 20);
		Assert.Equal(new[] { "big held", "big" }, log);
		Assert.Equal(Vector3.zero, big.m_dragOffset);
		Assert.Equal(0f, big.m_downStartTime);

		// An ignored hit fires nothing on release, not even missed-all.
		big.m_ignoreTrigger = true;
		Engine.Run(1); Tap(350);
		// The log still holds only its two earlier entries.
		Assert.Equal(2, log.Count);
	}

	[Fact]
	public void SwipeRules()
	{
		Game.Start();
		List<string> log = new List<string>();
		GUISwipe swipe = new GameObject("swipe").AddComponent<GUISwipe>();
		swipe.TriggerLeft += () => log.Add("left");
		swipe.TriggerRight += () => log.Add("right");
		// 120 px right gives "right"; 120 px left with 60 up is still mostly horizontal and gives
		// "left".
		Mouse(true, 300); Mouse(true, 420); Mouse(false, 420);
		Mouse(true, 300); Mouse(false, 180, 60);
		// Short, or mostly vertical: no swipe.
		Mouse(true, 300); Mouse(false, 390);
		Mouse(true, 300); Mouse(false, 400, 150);
		Assert.Equal(new[] { "right", "left" }, log);
	}
}
