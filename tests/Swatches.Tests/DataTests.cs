// Tests of save data, device security, the server stand-in and sync.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class DataTests : IDisposable
{
	private const string DeviceA = "device-aaaa-0001";
	private const string DeviceB = "device-bbbb-0002";

	private readonly string m_oldHost = Environment.GetEnvironmentVariable("UNITY_WWW_HOST");
	private readonly string m_oldDevice = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
	private readonly int m_port = FreePort();
	private GameServer m_server;

	public DataTests()
	{
		// Nothing listens here until Serve starts the server stand-in.
		Environment.SetEnvironmentVariable("UNITY_WWW_HOST", Host);
	}

	public void Dispose()
	{
		if (m_server != null)
			m_server.Stop();
		Environment.SetEnvironmentVariable("UNITY_WWW_HOST", m_oldHost);
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", m_oldDevice);
	}

	[Fact]
	public void ProgressSurvivesRestart()
	{
		string path = Start(DeviceA);
		SolveTutorial(0f);
		float best = UserData.GetLevelBestTime("simple_01");
		Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.soundEffectsButton", "tap options.colorBlindButton");
		UserData.BoughtSimple2 = true;
		// no quit: the autosave keeps the settings
		Game.Do("wait 25");

		Start(DeviceA, path);
		Assert.True(best > 0f);
		Assert.Equal(best, UserData.GetLevelBestTime("simple_01"));
		Assert.True(UserData.GetLevelPerfect("simple_01"));
		Assert.True(UserData.BoughtSimple2);
		string options = Game.Do("tap splash.playButton", "tap groups.optionsButton");
		Assert.DoesNotContain("[options.soundEffectsX]", options);
		Assert.Contains("[options.colorBlindX]", options);
	}

	[Fact]
	public void BackupIsUsedWhenSaveIsCutShort()
	{
		string path = Start(DeviceA);
		SolveTutorial(0f);
		float best = UserData.GetLevelBestTime("simple_01");
		Quit();
		string save = PlayerPrefs.GetString("userData");
		PlayerPrefs.SetString("userData", save.Substring(0, save.Length / 3));
		PlayerPrefs.Save();

		Start(DeviceA, path);
		Assert.Equal(best, UserData.GetLevelBestTime("simple_01"));
		Assert.True(UserData.GetLevelPerfect("simple_01"));
	}

	[Fact]
	public void LegacyDataFileIsReadWhenThereIsNoSave()
	{
		string path = Path.Combine(Path.GetTempPath(), "swatches-test-" + Guid.NewGuid().ToString("N"));
		WriteLegacy(Path.Combine(path, "data"), "2000_simple_01\t4.5\n2002_simple_01\t1\n206\t1\n3\t1");
		WriteLegacy(Path.Combine(path, "cache", "data"), "2000_simple_01\t3.5\n2000_simple_02\t7.25");

		Start(DeviceA, path);
		Assert.Equal(3.5f, UserData.GetLevelBestTime("simple_01"));
		Assert.Equal(7.25f, UserData.GetLevelBestTime("simple_02"));
		Assert.True(UserData.GetLevelPerfect("simple_01"));
		Assert.Contains("state: GROUPS", Game.Do("tap splash.playButton"));

		// once there is a save, the data file is no longer read
		WriteLegacy(Path.Combine(path, "data"), "2000_simple_01\t1");
		Start(DeviceA, path);
		Assert.Equal(3.5f, UserData.GetLevelBestTime("simple_01"));
	}

	[Fact]
	public void BoughtFlagsAreRefusedWithoutThisDevicesKeyLine()
	{
		string path = Start(DeviceA);
		UserData.SetLevelBestTime("simple_01", 9f);
		UserData.BoughtSimple2 = true;
		Quit();
		string save = PlayerPrefs.GetString("userData");
		string backup = PlayerPrefs.GetString("userData_BAK");

		// another device
		Start(DeviceB, path);
		Assert.False(UserData.BoughtSimple2);
		Assert.Equal(9f, UserData.GetLevelBestTime("simple_01"));

		// this device, the line keying the bought flags taken out
		List<string> lines = save.Split('\n').ToList();
		lines.RemoveAt(lines.Count - 2);
		PlayerPrefs.SetString("userData", string.Join("\n", lines));
		PlayerPrefs.SetString("userData_BAK", backup);
		PlayerPrefs.Save();
		Start(DeviceA, path);
		Assert.False(UserData.BoughtSimple2);
		Assert.Equal(9f, UserData.GetLevelBestTime("simple_01"));
	}

	[Fact]
	public void BackgroundSyncGetsSyncIDSendsDataAndFetchesAverages()
	{
		Serve();
		Post("sendLevelTime.php", "levelID=simple_01&score=100");
		Start(DeviceA);
		SolveTutorial(0f);
		float best = UserData.GetLevelBestTime("simple_01");
		Assert.Equal(0f, UserData.GetWorldAverageLevelTime("simple_01"));
		Assert.False(UserData.ShowPodium);
		Game.Do("tap back.button");
		Assert.Equal(0, Trophies());

		Game.Do("wait 90");
		string syncID = DataSecurity.SyncID;
		Assert.Matches("^[0-9a-f]{32}$", syncID);
		string stored = DataSecurity.Decrypt(Post("syncSaveData.php", "syncID=" + syncID));
		Assert.Contains("2000_simple_01\t" + best, stored);
		Assert.Contains("2002_simple_01\t1", stored);
		Assert.True(UserData.ShowPodium);
		Assert.True(UserData.GetWorldAverageLevelTime("simple_01") > best);
		Game.Do("tap back.button", "tap groups.easyButton");
		Assert.Equal(1, Trophies());

		// a better time from another device with this sync id comes in with the next sync
		Post("syncSaveData.php", "syncID=" + syncID + "&data=2000_simple_01%090.5");
		Game.Do("wait 300");
		Assert.Equal(0.5f, UserData.GetLevelBestTime("simple_01"));
	}

	[Fact]
	public void SolvedLevelSendsItsTime()
	{
		Serve();
		Start(DeviceA);
		// On a device whose numbers take a decimal comma the times still cross with a dot.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
		comma.NumberFormat.NumberDecimalSeparator = ",";
		comma.NumberFormat.NumberGroupSeparator = ".";
		CultureInfo.CurrentCulture = comma;
		try
		{
			SolveTutorial(2f);
			Game.Do("wait 6");
			float sent = float.Parse(Post("requestMultipleAverageLevelTime.php", "levelIDs=simple_01"), CultureInfo.InvariantCulture);
			Assert.Equal(UserData.GetLevelBestTime("simple_01"), sent, 3);
			// the background sync brings the world average back
			Game.Do("wait 90");
			Assert.Equal(sent, UserData.GetWorldAverageLevelTime("simple_01"), 3);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void GetSyncCodeShowsTheCode()
	{
		Serve();
		Start(DeviceA);
		SolveTutorial(0f);
		string screen = Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.syncCodeButton", "wait 1");
		Assert.Contains("[sync.statusText] [this is your sync code]", screen);
		Assert.Matches(@"\[sync\.codeText\] [0-9abcxyz]{3} [0-9abcxyz]{3}\n", screen);
		Assert.DoesNotContain("[sync.retry]", screen);
	}

	[Fact]
	public void GetSyncCodeFailureShowsRetry()
	{
		Start(DeviceA);
		SolveTutorial(0f);
		string screen = Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.syncCodeButton", "wait 1");
		Assert.Contains("[sync.statusText] [(1)error connecting to server]", screen);
		Assert.Contains("[sync.retry] retry", screen);

		Serve();
		screen = Game.Do("tap sync.retry", "wait 1");
		Assert.Contains("[sync.statusText] [this is your sync code]", screen);
	}

	[Fact]
	public void EnterSyncCodeBringsTheOtherDevicesTimes()
	{
		Serve();
		Start(DeviceA);
		SolveTutorial(0f);
		float bestA = UserData.GetLevelBestTime("simple_01");
		string screen = Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.syncCodeButton", "wait 1");
		string code = Regex.Match(screen, @"\[sync\.codeText\] (\w{3}) (\w{3})").Result("$1$2");
		Assert.NotEqual(DeviceA, DataSecurity.SyncID);
		Game.Do("wait 90");
		Quit();

		Start(DeviceB);
		SolveTutorial(3f);
		Assert.True(UserData.GetLevelBestTime("simple_01") > bestA);
		Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.syncButton");
		foreach (char c in code.Substring(0, 5))
			Game.Do("tap sync." + c);
		screen = Game.Do("tap sync.syncDevicesButton");
		Assert.Contains("sound: failed", screen);
		Assert.Contains("[sync.statusText] [enter the code from your other device]", screen);
		screen = Game.Do("tap sync.z", "tap sync.del", "tap sync." + code[5], "tap sync.x");
		Assert.Contains("[sync.codeText] " + code.Insert(3, " ") + "\n", screen);

		screen = Game.Do("tap sync.syncDevicesButton", "wait 1");
		Assert.Contains("[sync.statusText] [sync succeeded!]", screen);
		Game.Do("wait 15");
		Assert.Equal(bestA, UserData.GetLevelBestTime("simple_01"));
	}

	[Fact]
	public void EnterSyncCodeUnknownCodeFails()
	{
		Serve();
		Start(DeviceA);
		SolveTutorial(0f);
		Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.syncButton");
		string screen = Game.Do("tap sync.1", "tap sync.2", "tap sync.3", "tap sync.a", "tap sync.b", "tap sync.c", "tap sync.syncDevicesButton", "wait 1");
		Assert.Contains("[sync.statusText] [unable to sync with code]", screen);
		Assert.Equal(DeviceA, DataSecurity.SyncID);
	}

	[Fact]
	public void DebugButtonSendsTheDiagnosticLog()
	{
		Serve();
		Start(DeviceA);
		SolveTutorial(0f);
		string screen = Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.debugButton", "wait 1");
		Assert.Contains("[options.UDIDText] debug info sent", screen);
		string code = Regex.Match(screen, @"\[options\.SyncIDText\] code = (\w{6})\n").Groups[1].Value;
		Assert.Contains("[options.UDIDText] already sent", Game.Do("tap options.debugButton", "wait 1"));

		// the log the server stored: ids, device, storage listing and packages
		Dictionary<string, string> logs = (Dictionary<string, string>)typeof(GameServer)
			.GetField("m_logs", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_server);
		Assert.Single(logs);
		string log = logs[code];
		Assert.StartsWith(DeviceA + "\n" + DeviceA + "\n", log);
		Assert.Contains("SystemInfo.deviceModel\t", log);
		Assert.Contains("[DIR] ", log);
		string package = Regex.Match(log, "\nInternal \"([^\"]*)\"").Groups[1].Value;
		using (BinaryReader reader = new BinaryReader(new MemoryStream(Lzf(Convert.FromBase64String(package)))))
		{
			Assert.Equal(0, reader.ReadInt32());
			Assert.True(Directory.Exists(reader.ReadString()));
			Assert.Equal(1, reader.ReadInt32());
			Assert.Equal("playerprefs.json", reader.ReadString());
			long length = reader.ReadInt64();
			byte[] file = reader.ReadBytes((int)length);
			Assert.Equal(length, file.Length);
			Assert.Contains("\"userData\"", Encoding.UTF8.GetString(file));
		}
	}

	[Fact]
	public void DebugButtonShowsTheErrorWhenServerIsUnreachable()
	{
		Start(DeviceA);
		SolveTutorial(0f);
		string screen = Game.Do("tap back.button", "tap back.button", "tap groups.optionsButton", "tap options.debugButton", "wait 1");
		Assert.Contains("[options.UDIDText] error sending info", screen);
		Assert.Contains("[options.SyncIDText] Connection refused", screen);

		// a failed send may be tried again
		Serve();
		Assert.Contains("[options.UDIDText] debug info sent", Game.Do("tap options.debugButton", "wait 1"));
	}

	// ---------------------------------------------------------------- helpers

	private string Host
	{
		get { return "http://127.0.0.1:" + m_port; }
	}

	private static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	private void Serve()
	{
		m_server = new GameServer();
		m_server.Start(m_port);
	}

	private string Post(string p_page, string p_form)
	{
		using (HttpClient client = new HttpClient())
		{
			StringContent body = new StringContent(p_form, Encoding.UTF8, "application/x-www-form-urlencoded");
			return client.PostAsync(Host + "/GameServer/" + p_page, body).Result.Content.ReadAsStringAsync().Result;
		}
	}

	// A device is a process of its own.
	private static string Start(string p_device, string p_path = null)
	{
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", p_device);
		return Game.Start(p_path);
	}

	// The player's quit: the game saves.
	private static void Quit()
	{
		Application.Quit();
		Engine.Step();
	}

	// Plays the tutorial level to its end, waiting p_seconds before the last swatch.
	private static string SolveTutorial(float p_seconds)
	{
		Game.Do("tap splash.playButton");
		string screen = Game.Do("tap tutorial.goalBoardText");
		Game.Do("tap " + Regex.Match(screen, @"(g_\d+_\d+) palette #ff5500").Groups[1].Value, "tap g_1_2", "tap tutorial.thatsItText");
		screen = Game.Do("wait " + p_seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
		screen = Game.Do("drag " + Regex.Match(screen, @"(g_\d+_\d+) palette #ffaa00").Groups[1].Value + " g_2_2", "wait 1");
		Assert.Contains("state: SUCCESS", screen);
		return screen;
	}

	private static int Trophies()
	{
		return (UnityEngine.Object.FindSceneObjectsOfType(typeof(Transform)) as Transform[])
			.Count(t => t.gameObject.active && t.gameObject.name.StartsWith("Trophy"));
	}

	// Encrypted as DataSecurity.Decrypt expects: UTF-8 XOR-ed with the key prefix, Base64.
	private static void WriteLegacy(string p_folder, string p_text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(p_text);
		byte[] key = Encoding.UTF8.GetBytes(DataSecurity.BuildKeyPrefix());
		for (int i = 0; i < bytes.Length; i++)
			bytes[i] ^= key[i % key.Length];
		Directory.CreateDirectory(p_folder);
		File.WriteAllText(Path.Combine(p_folder, "saveGame.dat"), Convert.ToBase64String(bytes));
	}

	// LZF decoder: a control byte below 32 is a literal run, else a back reference.
	private static byte[] Lzf(byte[] p_input)
	{
		List<byte> output = new List<byte>();
		int ip = 0;
		while (ip < p_input.Length)
		{
			int ctrl = p_input[ip++];
			if (ctrl < 32)
			{
				for (int i = 0; i <= ctrl; i++)
					output.Add(p_input[ip++]);
				continue;
			}
			int length = ctrl >> 5;
			if (length == 7)
				length += p_input[ip++];
			int reference = output.Count - ((ctrl & 31) << 8) - p_input[ip++] - 1;
			for (int i = 0; i < length + 2; i++)
				output.Add(output[reference + i]);
		}
		return output.ToArray();
	}
}
