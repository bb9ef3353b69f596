// Stand-in for the game server: serves the /GameServer/ pages the game calls, on loopback only,
// with everything kept in memory. Run: dotnet run --project stubs/GameServer -- PORT (default 8765).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public class GameServer
{
	// Must match DataSecurity.BuildKeyPrefix() in src/DataSecurity.cs.
	private const string s_keyPrefix = "swatches_build_7c1e";
	private const string s_codeChars = "0123456789abcxyz";
	private const string s_bestTimeKey = "2000_";
	private const string s_perfectKey = "2002_";

	private HttpListener m_listener;
	private Thread m_thread;
	private readonly Random m_random = new Random();
	private readonly Dictionary<string, string> m_syncIDByCode = new Dictionary<string, string>();
	private readonly Dictionary<string, Dictionary<string, string>> m_syncData = new Dictionary<string, Dictionary<string, string>>();
	private readonly Dictionary<string, List<float>> m_levelTimes = new Dictionary<string, List<float>>();
	private readonly Dictionary<string, string> m_logs = new Dictionary<string, string>();

	public void Start(int p_port)
	{
		m_listener = new HttpListener();
		m_listener.Prefixes.Add("http://127.0.0.1:" + p_port + "/");
		m_listener.Start();
		m_thread = new Thread(Serve);
		m_thread.IsBackground = true;
		m_thread.Start();
	}

	public void Stop()
	{
		m_listener.Stop();
		m_listener.Close();
		m_thread.Join();
	}

	private void Serve()
	{
		while (true)
		{
			HttpListenerContext context;
			try { context = m_listener.GetContext(); }
			catch (Exception) { return; }

			HttpListenerRequest request = context.Request;
			Dictionary<string, string> form = ParseForm(request.Url.Query.TrimStart('?'));
			using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
			{
				foreach (KeyValuePair<string, string> kv in ParseForm(reader.ReadToEnd()))
					form[kv.Key] = kv.Value;
			}

			int status = 200;
			string answer = Answer(request.Url.AbsolutePath, form, ref status);
			Console.Error.WriteLine("game server: {0} {1} -> {2} {3}", request.HttpMethod, request.Url.AbsolutePath, status,
				answer.Length > 40 ? answer.Substring(0, 40) + "..." : answer);

			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			context.Response.StatusCode = status;
			context.Response.ContentType = "text/plain; charset=utf-8";
			context.Response.ContentLength64 = bytes.Length;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	private string Answer(string p_path, Dictionary<string, string> p_form, ref int p_status)
	{
		switch (p_path)
		{
			case "/GameServer/dateTimeStamp.php":
				return DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			case "/GameServer/queryGlobals.php":
				return "x;1";
			case "/GameServer/syncSaveData.php":
				return SyncSaveData(p_form, ref p_status);
			case "/GameServer/sendLevelTime.php":
			{
				string levelID = Field(p_form, "levelID").ToLowerInvariant();
				float score;
				if (float.TryParse(Field(p_form, "score"), NumberStyles.Float, CultureInfo.InvariantCulture, out score))
				{
					if (!m_levelTimes.ContainsKey(levelID))
						m_levelTimes[levelID] = new List<float>();
					m_levelTimes[levelID].Add(score);
				}
				return "1";
			}
			case "/GameServer/requestMultipleAverageLevelTime.php":
			{
				List<string> averages = new List<string>();
				foreach (string levelID in Field(p_form, "levelIDs").Split(','))
				{
					List<float> times;
					float average = 0f;
					if (m_levelTimes.TryGetValue(levelID.ToLowerInvariant(), out times) && times.Count > 0)
					{
						foreach (float time in times)
							average += time;
						average /= times.Count;
					}
					averages.Add(average.ToString(CultureInfo.InvariantCulture));
				}
				return string.Join(",", averages);
			}
			case "/GameServer/sendErrorLog.php":
				return StoreLog(Field(p_form, "ID") + "\n" + Field(p_form, "logData"));
			case "/GameServer/sendDebugLog.php":
				// The options menu shows this answer as "code = ..." when there is no error.
				return StoreLog(Field(p_form, "blendoku_UID") + "\n" + Field(p_form, "blendoku_SID") + "\n" + Field(p_form, "blendoku_Data"));
		}
		p_status = 404;
		return "not found";
	}

	private string SyncSaveData(Dictionary<string, string> p_form, ref int p_status)
	{
		string syncID = Field(p_form, "syncID").ToLowerInvariant();
		if (p_form.ContainsKey("new"))
			return Guid.NewGuid().ToString("N");
		if (p_form.ContainsKey("gen"))
		{
			// A device that has no sync id yet sends its device id: it gets a new one with its code.
			if (syncID == Field(p_form, "ID").ToLowerInvariant())
				syncID = Guid.NewGuid().ToString("N");
			string code = MakeCode();
			m_syncIDByCode[code] = syncID;
			return code + ";" + syncID;
		}
		if (p_form.ContainsKey("code"))
		{
			string found;
			if (m_syncIDByCode.TryGetValue(Field(p_form, "code").ToLowerInvariant(), out found))
				return found;
			// Longer than a sync id and an HTTP error: the game reads either as failure.
			p_status = 404;
			return "error: no sync id is known for this code";
		}

		Dictionary<string, string> stored;
		if (!m_syncData.TryGetValue(syncID, out stored))
			m_syncData[syncID] = stored = new Dictionary<string, string>();
		foreach (string line in Field(p_form, "data").Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
		{
			string[] parts = line.Split('\t');
			if (parts.Length < 2)
				continue;
			string old;
			if (!stored.TryGetValue(parts[0], out old))
				stored[parts[0]] = parts[1];
			else if (parts[0].StartsWith(s_bestTimeKey))
			{
				// the smaller positive time wins
				float oldTime = ParseTime(old);
				float newTime = ParseTime(parts[1]);
				if (newTime > 0f && (oldTime <= 0f || newTime < oldTime))
					stored[parts[0]] = parts[1];
			}
			else if (parts[0].StartsWith(s_perfectKey))
			{
				if (parts[1] == "1")
					stored[parts[0]] = "1";
			}
			else
				stored[parts[0]] = parts[1];
		}

		StringBuilder lines = new StringBuilder();
		foreach (KeyValuePair<string, string> kv in stored)
			lines.Append(kv.Key).Append('\t').Append(kv.Value).Append('\n');
		return Encrypt(lines.ToString());
	}

	private string StoreLog(string p_log)
	{
		string code = MakeCode();
		m_logs[code] = p_log;
		return code;
	}

	private string MakeCode()
	{
		string code;
		do
		{
			char[] chars = new char[6];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = s_codeChars[m_random.Next(s_codeChars.Length)];
			code = new string(chars);
		}
		while (m_syncIDByCode.ContainsKey(code) || m_logs.ContainsKey(code));
		return code;
	}

	// The reverse of the game's DataSecurity.Decrypt: UTF-8 bytes XOR-ed with the key prefix (cycled), Base64.
	private static string Encrypt(string p_text)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(p_text);
		byte[] key = Encoding.UTF8.GetBytes(s_keyPrefix);
		for (int i = 0; i < bytes.Length; i++)
			bytes[i] ^= key[i % key.Length];
		return Convert.ToBase64String(bytes);
	}

	private static float ParseTime(string p_value)
	{
		float time;
		if (!float.TryParse(p_value, NumberStyles.Float, CultureInfo.InvariantCulture, out time))
			return 0f;
		return time;
	}

	private static string Field(Dictionary<string, string> p_form, string p_name)
	{
		string value;
		return p_form.TryGetValue(p_name, out value) ? value : string.Empty;
	}

	// application/x-www-form-urlencoded (also used for the query string)
	private static Dictionary<string, string> ParseForm(string p_body)
	{
		Dictionary<string, string> form = new Dictionary<string, string>();
		foreach (string pair in p_body.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int equals = pair.IndexOf('=');
			string name = equals < 0 ? pair : pair.Substring(0, equals);
			string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
			form[Unescape(name)] = Unescape(value);
		}
		return form;
	}

	private static string Unescape(string p_text)
	{
		return Uri.UnescapeDataString(p_text.Replace('+', ' '));
	}
}

static class Program
{
	public static void Main(string[] p_args)
	{
		int port = p_args.Length > 0 ? int.Parse(p_args[0], CultureInfo.InvariantCulture) : 8765;
		new GameServer().Start(port);
		Console.Error.WriteLine("game server: listening on http://127.0.0.1:{0}/GameServer/", port);
		Thread.Sleep(Timeout.Infinite);
	}
}
