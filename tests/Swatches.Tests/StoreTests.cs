// Store tests: where the store opens from, its status, the purchase rules of its buttons, buying
// through the billing stand-in (unpaid unless a test marks a product owned) and restoring.
using System;
using System.Reflection;
using Swatches.Menu;
using Xunit;

public class StoreTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test and disposes it afterwards, so products marked
	/// owned in one test never carry into the next.
	/// </summary>
	public void Dispose()
	{
		GoogleIAB.ClearOwnedForTest();
	}

	/// <summary>
	/// Leaving for the splash and entering again rebuilds the store, so its buttons and status
	/// reflect UserData flags the test set directly since the last visit.
	/// </summary>
	private static string Reopen()
	{
		return Game.Do("tap back.button", "tap splash.storeButton");
	}

	[Fact]
	public void OpensFromSplashAndBackReturns()
	{
		Game.Start();
		string store = Game.Do("tap splash.storeButton");
		Assert.Contains("state: STORE", store);
		Assert.Contains("[store.buy5Solves] extra 5 solves", store);
		Assert.Contains("[back.button] back", store);
		Assert.DoesNotContain("splash.playButton", store);
		string splash = Game.Do("tap back.button");
		Assert.Contains("state: SPLASH", splash);
		Assert.DoesNotContain("store.", splash);
		Assert.DoesNotContain("back.button", splash);
	}

	[Fact]
	public void OpensFromGroups()
	{
		// With a finished level recorded, play leads to the groups screen rather than to the
		// tutorial level a fresh start shows.
		Game.StartWith(() => UserData.HasFinishedALevel = true);
		Assert.Contains("state: GROUPS", Game.Do("tap splash.playButton"));
		string store = Game.Do("tap groups.storeButton");
		Assert.Contains("state: STORE", store);
		Assert.DoesNotContain("groups.", store);
	}

	[Fact]
	public void OpensFromNoMoreSolves()
	{
		// With these flags and no solves left, tapping the wand opens the no-more-solves screen
		// instead of solving.
		Game.StartWith(() => { UserData.HasFinishedALevel = true; UserData.FirstSolve = true; UserData.Solves = 0; });
		Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01");
		Assert.Contains("state: NO_MORE_SOLVES", Game.Do("tap level.wand"));
		string store = Game.Do("tap noMoreSolves.getMore");
		Assert.Contains("state: STORE", store);
		Assert.DoesNotContain("level.wand", store);
		Assert.DoesNotContain("board", store);
	}

	[Fact]
	public void OpensFromNewLevelsPrompt()
	{
		// A completed group whose negative mode is already unlocked offers the new levels at start.
		Game.StartWith(() => { UserData.CompletedAGroup = true; UserData.UnlockedNegative = true; });
		Assert.Contains("[newLevels.goButton] go", Game.Do("show"));
		Assert.Contains("state: STORE", Game.Do("tap newLevels.goButton"));
	}

	[Fact]
	public void OpensFromRemoveAdsPrompt()
	{
		// A remove-ads count at its maximum makes opening a level show the remove-ads prompt
		// first.
		Game.StartWith(() => { UserData.HasFinishedALevel = true; UserData.RemoveAdsCount = GameGlobals.RemoveAdsCountMax; });
		string prompt = Game.Do("tap splash.playButton", "tap groups.easyButton", "tap LevelButton_01");
		Assert.Contains("[removeAds.removeButton] remove ads", prompt);
		Assert.Contains("state: STORE", Game.Do("tap removeAds.removeButton"));
	}

	[Fact]
	public void StatusReadsReadyForPurchase()
	{
		Game.Start();
		// The status line shows the billing state.
		Assert.Contains("[store.status] [ready for purchase]", Game.Do("tap splash.storeButton"));
		// A later visit in the same run finds billing already set up.
		Assert.Contains("[store.status] [ready for purchase]", Reopen());
	}

	[Fact]
	public void ButtonsFollowPurchaseRules()
	{
		Game.Start();
		// The offered solves tiers step with what is bought: fresh shows 5, 20 and 50; after 5 it
		// is 15 and 45; after 15 only 30; after 30 none.
		AssertSolveButtons(Game.Do("tap splash.storeButton"), 5, 20, 50);
		UserData.Bought5SolvesPerDay = true;
		AssertSolveButtons(Reopen(), 15, 45);
		UserData.Bought15SolvesPerDay = true;
		AssertSolveButtons(Reopen(), 30);
		UserData.Bought30SolvesPerDay = true;
		string store = Reopen();
		AssertSolveButtons(store);
		// Level packs are listed apart from the solves tiers and stay on offer once those run out.
		Assert.Contains("[store.buySimple2]", store);
		UserData.BoughtSimple2 = true;
		UserData.BoughtMedium2 = true;
		UserData.BoughtHard2 = true;
		UserData.BoughtMaster2 = true;
		UserData.BoughtLost = true;
		UserData.BoughtEncore1 = true;
		store = Reopen();
		Assert.DoesNotContain("[store.buySimple2]", store);
		// Encore2 is still on offer after all these packs are bought, so the store is not yet out
		// of stock.
		Assert.Contains("[store.buyEncore2]", store);
		Assert.DoesNotContain("out of stock", store);
		UserData.BoughtEncore2 = true;
		store = Reopen();
		// The out-of-stock line replaces every buy button once the last pack is bought too.
		Assert.Contains("[store.outOfStock] out of stock", store);
		Assert.DoesNotContain("[store.buy", store);
	}

	[Fact]
	public void ButtonRulesAfterTwentyFortyFiveOrFifty()
	{
		Game.Start();
		Game.Do("tap splash.storeButton");
		UserData.Bought20SolvesPerDay = true;
		// Buying 20 alone skips straight to the 30 tier.
		AssertSolveButtons(Reopen(), 30);
		// With both 5 and 20 bought the 30 wins over the 15 and 45.
		UserData.Bought5SolvesPerDay = true;
		AssertSolveButtons(Reopen(), 30);
		UserData.Bought45SolvesPerDay = true;
		string store = Reopen();
		AssertSolveButtons(store);
		// Solves bought out is not out of stock while packs are left.
		Assert.DoesNotContain("out of stock", store);
		// Clearing the other flags isolates the 50 tier, which hides every solves button on its
		// own.
		UserData.Bought5SolvesPerDay = false;
		UserData.Bought20SolvesPerDay = false;
		UserData.Bought45SolvesPerDay = false;
		UserData.Bought50SolvesPerDay = true;
		AssertSolveButtons(Reopen());
	}

	[Fact]
	public void BuyingUnpaidFailsAndButtonsTakeTapsAgain()
	{
		Game.Start();
		Game.Do("tap splash.storeButton");
		string store = Game.Do("tap store.buy5Solves");
		Assert.Contains("[store.status] [purchase failed]", store);
		Assert.DoesNotContain("sound: success", store);
		Assert.Contains("[store.status] [purchase failed]", Game.Do("tap store.buySimple2"));
		Assert.False(UserData.Bought5SolvesPerDay);
		Assert.False(UserData.BoughtSimple2);
		Assert.False(UserData.RemovedAds);
		// A failed purchase leaves the starting single solve untouched.
		Assert.Equal(1, UserData.Solves);
		Assert.Contains("state: SPLASH", Game.Do("tap back.button"));
	}

	[Fact]
	public void ProductMarkedOwnedIsBought()
	{
		string path = Game.Start();
		UserData.Solves = 0;
		Game.Do("tap splash.storeButton");
		// Marking the product owned before the tap is what lets this purchase succeed.
		GoogleIAB.MarkOwnedForTest("extra_5_solves");
		string store = Game.Do("tap store.buy5Solves");
		Assert.Contains("[store.status] [purchase successful - extra 5 solves!]", store);
		Assert.Contains("sound: success", store);
		AssertSolveButtons(store, 15, 45);
		Assert.True(UserData.Bought5SolvesPerDay);
		// A successful purchase also sets RemovedAds, as the restore test below shows again.
		Assert.True(UserData.RemovedAds);
		Assert.Equal(6, UserData.Solves);
		// Saved: a restart with no product marked keeps it.
		GoogleIAB.ClearOwnedForTest();
		// Restarting from the path the first start returned reloads the same saved data, and with
		// the mark cleared the flags can only come from that save.
		Game.Start(path);
		Assert.True(UserData.Bought5SolvesPerDay);
		Assert.True(UserData.RemovedAds);
	}

	[Fact]
	public void MarkedProductIsRestoredWhenInventoryIsQueried()
	{
		// The mark is set before start, yet the flag stays false until the store opens and queries
		// the inventory.
		GoogleIAB.MarkOwnedForTest("lost_levelpack");
		Game.Start();
		Assert.False(UserData.BoughtLost);
		string store = Game.Do("tap splash.storeButton");
		Assert.Contains("[store.status] [restore successful]", store);
		Assert.DoesNotContain("[store.buyLost]", store);
		Assert.True(UserData.BoughtLost);
		Assert.True(UserData.RemovedAds);
	}

	[Fact]
	public void RestoreOfWhatIsAlreadyBoughtReadsReady()
	{
		GoogleIAB.MarkOwnedForTest("lost_levelpack");
		// The product is already flagged as bought, so the restore adds nothing and the status
		// stays at ready.
		Game.StartWith(() => UserData.BoughtLost = true);
		Assert.Contains("[store.status] [ready for purchase]", Game.Do("tap splash.storeButton"));
	}

	[Fact]
	public void BoughtLevelPackAppearsOnGroups()
	{
		Game.StartWith(() => UserData.HasFinishedALevel = true);
		string groups = Game.Do("tap splash.playButton");
		Assert.Contains("[groups.easyButton] simple", groups);
		Assert.DoesNotContain("groups.lostButton", groups);
		Game.Do("tap groups.storeButton");
		GoogleIAB.MarkOwnedForTest("simple2_levelpack");
		GoogleIAB.MarkOwnedForTest("lost_levelpack");
		// Owning simple2 splits the single simple button into two on the groups screen.
		Game.Do("tap store.buySimple2");
		Assert.Contains("[purchase successful - lost level pack!]", Game.Do("tap store.buyLost"));
		groups = Game.Do("tap back.button", "tap splash.playButton");
		Assert.Contains("[groups.easyButtonSplit1] simple", groups);
		Assert.Contains("[groups.easyButtonSplit2] simple 2", groups);
		Assert.DoesNotContain("[groups.easyButton]", groups);
		Assert.Contains("[groups.lostButton] lost", groups);
		// The second split button opens the simple2 level list.
		Assert.Contains("[levels.title] simple2 levels", Game.Do("tap groups.easyButtonSplit2"));
	}

	// The solves buttons shown are exactly the given ones.
	private static void AssertSolveButtons(string p_store, params int[] p_shown)
	{
		// All six solves tiers are checked, so any tier not listed in p_shown must be absent.
		foreach (int solves in new int[] { 5, 15, 20, 30, 45, 50 })
		{
			string button = "[store.buy" + solves + "Solves]";
			if (Array.IndexOf(p_shown, solves) >= 0)
				Assert.Contains(button, p_store);
			else
				Assert.DoesNotContain(button, p_store);
		}
	}
}
