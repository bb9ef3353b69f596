// Test helper: runs the game in this process through the player's own start and commands, each
// case with a save folder of its own.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Swatches.Menu;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
	/// <summary>
	/// Starts the game on a new empty save folder, or on the given one (a restart).
	/// </summary>
	public static string Start(string p_dataPath = null)
	{
		if (p_dataPath == null)
			p_dataPath = Path.Combine(Path.GetTempPath(), "swatches-test-" + Guid.NewGuid().ToString("N"));
		// Menus of the previous case close as the game closes them, saving in its folder, then the
		// scene goes.
		CloseAll();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", p_dataPath);
		typeof(GUIHit).GetField("TriggerMissedAll", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		// What a new process starts afresh: the server manager's timers and queue, the quit flag.
		Type manager = typeof(SwatchesServerManager);
		manager.GetField("s_lastSync", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -240f);
		manager.GetField("s_lastTimeSync", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -60f);
		manager.GetField("connectionTimeBuffer", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 0f);
		manager.GetField("queueForURL", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		GameGlobals.Quitting = false;
		// A new process sets billing up again on its first store visit.
		typeof(StoreMenu).GetField("s_initialized", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		Engine.Reset();
		Program.Start();
		return p_dataPath;
	}

	/// <summary>
	/// Raises the game's close-all: every open menu closes.
	/// </summary>
	public static void CloseAll()
	{
		Delegate closeAll = typeof(SwatchesGame).GetField("TriggerCloseAll", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) as Delegate;
		if (closeAll != null)
			closeAll.DynamicInvoke();
	}

	/// <summary>
	/// Starts on a save folder set up by p_setup (then saved), as a restart of the game.
	/// </summary>
	public static string StartWith(Action p_setup)
	{
		string dataPath = Start();
		p_setup();
		UserData.Save();
		return Start(dataPath);
	}

	/// <summary>
	/// Solves the open level by taps: each palette swatch onto the empty tile whose goal it is.
	/// </summary>
	public static string Solve(string p_screen)
	{
		while (true)
		{
			Match palette = Regex.Match(p_screen, @"(g_\d+_\d+) palette (#\w{6})");
			if (!palette.Success) return p_screen;
			Match board = Regex.Match(p_screen, @"(g_\d+_\d+) board empty goal " + palette.Groups[2].Value);
			if (!board.Success) return p_screen;
			p_screen = Do("tap " + palette.Groups[1].Value, "tap " + board.Groups[1].Value);
		}
	}

	/// <summary>
	/// Runs player commands; gives the screen printed after the last.
	/// </summary>
	public static string Do(params string[] p_commands)
	{
		string screen = string.Empty;
		foreach (string command in p_commands)
			screen = Program.Command(command);
		return screen;
	}
}
