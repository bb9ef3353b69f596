/*
 * Drives the game through text commands and checks the returned screen dumps, and separately runs
 * the engine clock to see when a loader replaces itself with the game.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void PlayerShowsSplashThenTutorialLevel()
	{
		Game.Start();
		string splash = Game.Do("show");
		Assert.Contains("state: SPLASH", splash);
		Assert.Contains("[splash.playButton] play", splash);

		string level = Game.Do("tap splash.playButton");
		Assert.Contains("state: TUTORIAL", level);
		Assert.Contains("g_1_2 board empty", level);
	}

	[Fact]
	public void LoaderTestLoadsStartAfterTenSeconds()
	{
		Game.Start();
		Engine.Reset();
		new GameObject("loader").AddComponent<LoaderTest>();
		// Checks at 9.5 and then 10.5 seconds bracket the moment of the load.
		Engine.Run(9.5f);
		Assert.Empty(Object.FindSceneObjectsOfType(typeof(SwatchesGame)));
		Engine.Run(1f);
		Assert.Single(Object.FindSceneObjectsOfType(typeof(SwatchesGame)));
		Assert.Empty(Object.FindSceneObjectsOfType(typeof(LoaderTest)));
	}
}
