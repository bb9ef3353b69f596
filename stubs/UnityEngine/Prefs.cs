// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, Application and SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	// Kept in playerprefs.json under Application.persistentDataPath (reloaded when that path changes).
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_values;
		static string s_file;

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (s_values == null || s_file != file)
				{
					s_file = file;
					s_values = File.Exists(file)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file))
						: new Dictionary<string, JsonElement>();
				}
				return s_values;
			}
		}

		static void Set(string p_key, object p_value) { Values[p_key] = JsonSerializer.SerializeToElement(p_value); }

		public static string GetString(string p_key) { return GetString(p_key, ""); }
		public static string GetString(string p_key, string p_default)
		{
			JsonElement v;
			return Values.TryGetValue(p_key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : p_default;
		}
		public static int GetInt(string p_key) { return GetInt(p_key, 0); }
		public static int GetInt(string p_key, int p_default)
		{
			JsonElement v;
			int i;
			return Values.TryGetValue(p_key, out v) && v.ValueKind == JsonValueKind.Number && v.TryGetInt32(out i) ? i : p_default;
		}
		public static float GetFloat(string p_key) { return GetFloat(p_key, 0); }
		public static float GetFloat(string p_key, float p_default)
		{
			JsonElement v;
			return Values.TryGetValue(p_key, out v) && v.ValueKind == JsonValueKind.Number ? v.GetSingle() : p_default;
		}
		public static void SetString(string p_key, string p_value) { Set(p_key, p_value); }
		public static void SetInt(string p_key, int p_value) { Set(p_key, p_value); }
		public static void SetFloat(string p_key, float p_value) { Set(p_key, p_value); }
		public static bool HasKey(string p_key) { return Values.ContainsKey(p_key); }
		public static void DeleteKey(string p_key) { Values.Remove(p_key); }
		public static void DeleteAll() { Values.Clear(); }
		public static void Save() { File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(Values)); }
	}

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	public static class Application
	{
		public static List<string> OpenedURLs = new List<string>();
		public static bool QuitCalled;

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string dataPath { get { return AppContext.BaseDirectory; } }

		// UNITY_PERSISTENT_DATA_PATH when set, else ~/.swatches; created on use.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".swatches");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string temporaryCachePath
		{
			get
			{
				string path = Path.Combine(persistentDataPath, "cache");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void OpenURL(string p_url)
		{
			Console.Error.WriteLine("open url: " + p_url);
			OpenedURLs.Add(p_url);
		}

		public static void Quit()
		{
			Console.Error.WriteLine("quit");
			QuitCalled = true;
			Engine.CallAll("OnApplicationQuit");
		}

		public static void LoadLevel(string p_name)
		{
			Engine.LoadScene(p_name);
		}
	}

	public static class SystemInfo
	{
		// UNITY_DEVICE_ID when set, else the md5 of the machine name.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = Environment.GetEnvironmentVariable("UNITY_DEVICE_ID");
				if (!string.IsNullOrEmpty(id)) return id;
				StringBuilder sb = new StringBuilder();
				foreach (byte b in MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))) sb.Append(b.ToString("x2"));
				return sb.ToString();
			}
		}
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "Stand-in device"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
	}
}
