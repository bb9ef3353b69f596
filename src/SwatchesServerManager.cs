using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Globalization;

public class SwatchesServerManager : MonoBehaviour
{
	/* URL Constants */
	#region URL_Constants
	private const string m_baseUrl = "https://www.puzzle-server.example/GameServer/";
	private const bool URLImmediate = true;
	#endregion

	/* WWW functional methods */
	#region WWW_Methods
	private static int _connectionCount;
	private static int ConnectionCount
	{
		get { return _connectionCount; }
		set { _connectionCount = value; }
	}
	/// <summary>
	/// Dot-joins a fixed prefix, the platform, the device model and the game version; every request
	/// sends it as "requestor" and GetDataKey hashes it too.
	/// </summary>
	public static string UserAgent
	{
		get
		{
			string userAgent = "blendoku.";
			userAgent += "android";
			userAgent += "." + SystemInfo.deviceModel;
			userAgent += "." + GameGlobals.Version;
			return userAgent;
		}
	}	
	#endregion

	/* Sync Constants */
	#region SYNC_Constants
	private const float s_syncInterval = 300.0f;
	private const float s_timeSyncInterval = 60.0f;
	/// <summary>
	/// Starting at -240 means Update's check (now - s_lastSync &gt; 300) first passes about 60
	/// seconds after startup, not 300.
	/// </summary>
	private static float s_lastSync = -240.0f;
	/// <summary>
	/// Starting one interval in the past lets Update refresh the timestamp from the first minute
	/// on; Awake also requests one directly.
	/// </summary>
	private static float s_lastTimeSync = -s_timeSyncInterval;
	public static string dateTimeStamp = string.Empty;
	#endregion

	/* Singleton Implementation */
	#region SINGLETON_IMPLEMENTATION
	private static SwatchesServerManager _instance;
	public static SwatchesServerManager Instance
	{
		get { return _instance; }
	}
	#endregion

    public int monoCountReadout;

	/* Authentication Methods */
	#region AUTHENTICATION_METHODS

	private static void UpdateLevelAverages()
	{
		List<string> completedLevelIDs = UserData.GetCompletedLevelIDs();
		UpdateMultipleAverageLevelTime(completedLevelIDs.ToArray());
	}
	/// <summary>
	/// Hashes the key prefix, device ID, user agent, payload and the first ten characters of
	/// dateTimeStamp. In the yyyyMMddHHmmss layout those are year, month, day and hour, so the same
	/// payload gives a new key each hour. This needs dateTimeStamp to hold at least ten characters;
	/// Awake and Update refill it whenever it is empty.
	/// </summary>
	private static string GetDataKey(string p_data)
	{
		string keyData = string.Format("{0}{1}{2}{3}{4}",
			DataSecurity.BuildKeyPrefix(),
			DataSecurity.DeviceID,
			UserAgent,
			p_data,
			dateTimeStamp.Substring(0, 10));

		return DataSecurity.Md5Sum(keyData);
	}
	#endregion

	/* Public Methods */
    #region PUBLIC_METHODS

	public static void UpdateDateTimeStamp()
	{
		// Recorded before sending, so a failed or rejected reply still waits a full interval
		// before Update asks again.
		s_lastTimeSync = Time.realtimeSinceStartup;
		string url = m_baseUrl + "dateTimeStamp.php";
		OpenURL(url, UpdateDateTimeStampResult, URLImmediate);
	}
	public static void UpdateGlobals()
	{
		string url = m_baseUrl + "queryGlobals.php";
		OpenURL(url, UpdateGlobalsResult);
	}
	/// <summary>
	/// Builds a local UTC fallback in the 14-digit layout GetDataKey slices, used until a server
	/// stamp is accepted.
	/// </summary>
	private static void ResetDateTimeStamp()
	{
		System.DateTime now = DateTime.UtcNow;
		dateTimeStamp = string.Format("{0:0000}{1:00}{2:00}{3:00}{4:00}{5:00}",
			now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second);
	}
	/// <summary>
	/// Keeps the current stamp unless the reply has at least 14 characters and every one is a
	/// decimal digit.
	/// </summary>
	private static void UpdateDateTimeStampResult(WWW p_www)
	{
		if (p_www.error != null)
			return;
		string dateTime = p_www.text;
		if (dateTime == null || dateTime.Length < 14)
			return;
		List<char> digits = new List<char>("0123456789".ToCharArray());
		foreach (char c in dateTime)
		{
			if (!digits.Contains(c))
				return;
		}
		dateTimeStamp = dateTime;
	}
	/// <summary>
	/// Expects semicolon-separated fields and reads only the second: "1" turns ShowPodium on, any
	/// other value turns it off, and fewer than two fields change nothing.
	/// </summary>
	private static void UpdateGlobalsResult(WWW p_www)
	{
		if (p_www.error != null)
			return;
		string data = p_www.text;
		if (string.IsNullOrEmpty(data))
			return;
		string[] splitData = data.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		if (splitData == null || splitData.Length == 0)
			return;

		if (splitData.Length >= 2) {
			UserData.ShowPodium = splitData[1] == "1";
		}
	}

	public static void SendLevelTime(string p_levelID, float p_score)
    {
		string url = m_baseUrl + "sendLevelTime.php";
		WWWForm form = new WWWForm();
		// The key is computed over the lowercased ID plus the score. Invariant formatting keeps a
		// decimal point whatever the locale, so 12.5 is sent as "12.5".
		string levelID = p_levelID.ToLowerInvariant();
		string score = p_score.ToString(CultureInfo.InvariantCulture);
		form.AddField("levelID", p_levelID);
		form.AddField("score", score);
		form.AddField("requestor", UserAgent);
		form.AddField("ID", DataSecurity.DeviceID);
		form.AddField("key", GetDataKey(levelID + score));
		OpenURL(url, form, null);
    }

	public static void SendErrorLog(string logData)
	{
		string url = m_baseUrl + "sendErrorLog.php";
		WWWForm form = new WWWForm();

		form.AddField("logData", logData);
		form.AddField("requestor", UserAgent);
		form.AddField("ID", DataSecurity.DeviceID);
		form.AddField("key", GetDataKey(logData));

		OpenURL(url, form, null);
	}

    public static void SyncData()
    {
		/* ~~~~~~~~~~~~~~
		 * Syncs player's data with server.
		 */

		if(Time.realtimeSinceStartup - s_lastSync < s_syncInterval)
			return;
		s_lastSync = Time.realtimeSinceStartup;

		if(Application.internetReachability == NetworkReachability.NotReachable)
			return;

		// A sync ID equal to the device ID or to the fixed value below is treated as unusable; a
		// new one is requested and syncing resumes from GetSyncIDResult.
		if(DataSecurity.SyncID.Equals(DataSecurity.DeviceID, StringComparison.OrdinalIgnoreCase))
		{
			GetNewSyncID();
			return;
		}

		const string BadID = "0f607264fc6318a92b9e13c65db7cd3c";
		if(DataSecurity.SyncID.Equals(BadID, StringComparison.OrdinalIgnoreCase)) // something weird happened
		{
			GetNewSyncID();
			return;
		}

		UpdateGlobals();

		string url = m_baseUrl + "syncSaveData.php";
		WWWForm form = new WWWForm();
		string data = UserData.GetSyncData();
		form.AddField ("requestor", UserAgent);
		form.AddField("ID", DataSecurity.DeviceID);
		form.AddField("data", data);
		form.AddField("syncID", DataSecurity.SyncID);
        form.AddField("key", GetDataKey(DataSecurity.SyncID + data));

        OpenURL(url, form, UpdateSyncDataResult);
    }

	public static void UpdateSharedCount()
	{
	}
	/// <summary>
	/// Asks the server to generate a shareable code for the current sync ID and skips the queue, so
	/// the menu waiting on GetSyncCodeResult gets its answer without delay.
	/// </summary>
	public static void GetSyncCode()
	{
		string url = m_baseUrl + "syncSaveData.php";
		WWWForm form = new WWWForm();

		form.AddField("gen", "1");
		form.AddField("requestor", UserAgent);
		form.AddField("ID", DataSecurity.DeviceID);
		form.AddField("syncID", DataSecurity.SyncID);
		form.AddField("key", GetDataKey(DataSecurity.SyncID));

		OpenURL(url, form, GetSyncCodeResult, URLImmediate);
	}
	public static void GetNewSyncID()
	{
		
		string url = m_baseUrl + "syncSaveData.php";
		WWWForm form = new WWWForm();

		form.AddField("new", "1");
		form.AddField("requestor", UserAgent);
		form.AddField("ID", DataSecurity.DeviceID);
		form.AddField("syncID", DataSecurity.SyncID);
		form.AddField("key", GetDataKey(DataSecurity.SyncID));

		OpenURL(url, form, GetSyncIDResult, URLImmediate);
	}
	/// <summary>
	/// Exchanges a code from another device for that device's sync ID; the reply goes through the
	/// same handler as GetNewSyncID.
	/// </summary>
	public static void GetSyncIDFromCode(string code)
	{
		string url = m_baseUrl + "syncSaveData.php";
		WWWForm form = new WWWForm();

		form.AddField("code", code);
		form.AddField("requestor", UserAgent);
		form.AddField("ID", DataSecurity.DeviceID);
        form.AddField("key", GetDataKey(code));

		OpenURL(url, form, GetSyncIDResult, URLImmediate);
	}

	public static void UpdateMultipleAverageLevelTime(string[] p_levelIDs)
	{
		if(p_levelIDs == null || p_levelIDs.Length <= 0)
			return;
		string url = m_baseUrl + "requestMultipleAverageLevelTime.php";
		WWWForm form = new WWWForm();
		string levelIDs = string.Empty;
		// Comma-joins the IDs, so { "a", "b" } becomes "a,b", and the key covers that joined
		// string.
		for(int i = 0; i < p_levelIDs.Length; i++)
		{
			levelIDs += p_levelIDs[i];
			if(i != p_levelIDs.Length - 1)
				levelIDs += ",";
		}
		levelIDs += string.Empty;
		form.AddField("levelIDs", levelIDs);
		form.AddField("requestor", UserAgent);
		form.AddField("ID", DataSecurity.DeviceID);
		form.AddField("key", GetDataKey(levelIDs));
		// The lambda captures the requested ID array so the reply can be matched to it by
		// position.
		OpenURL(url, form, (WWW p_www) => { MultipleAverageLevelTimeResult(p_levelIDs, p_www); });
	}
	private static void DebugResult(WWW p_www, Dictionary<string, string> p_formData)
	{

	}
	private static void MultipleAverageLevelTimeResult(string[] p_levelIDs, WWW p_www)
	{
		if(p_www.error != null)
			return;
		float time = 0.0f;
		
		// Empty entries are dropped before the count check, and the whole reply is ignored unless
		// the counts match. A value that fails to parse leaves that level's stored average
		// unchanged.
		string [] times = p_www.text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		if(times == null || times.Length != p_levelIDs.Length)
			return;
		for(int i = 0; i < times.Length; i++)
		{
			time = 0;
			if(!float.TryParse(times[i], NumberStyles.Float, CultureInfo.InvariantCulture, out time))
				continue;
			
			UserData.SetWorldAverageLevelTime(p_levelIDs[i], time);
		}
	}
	private static void UpdateSyncDataResult(WWW p_www)
    {
		/* ~~~~~~~~~~~~~~
		 * Receives player's sync data from server and processes any important data it has sent.
		 */

		if(p_www.error != null)
			return;
		// Level averages are requested only after the server's data has been merged, so the
		// completed-level list reflects the synced state.
		UserData.DigestSyncData(p_www.text);
		UpdateLevelAverages();
    }
    private static void GetSyncCodeResult(WWW p_www)
    {
		/* ~~~~~~~~~~~~~~
		 * Receives sync code from the server
		 */

		if(p_www.error != null) {
			Swatches.Menu.GetSyncCode.ResultFailure("(1)error connecting to server");
			return;
		}
		if(p_www.text == null) {
			Swatches.Menu.GetSyncCode.ResultFailure("(3)error connecting to server");
			return;
		}
		// A valid reply is lowercased and must split on ';' into exactly two parts: the code to
		// display and the sync ID to store. The numbers in the messages tell the failure cases
		// apart.
		if(p_www.text.Length < 6) {
			Swatches.Menu.GetSyncCode.ResultFailure("(4)error connecting to server");
			return;
		}
		string[] response = p_www.text.ToLowerInvariant().Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		if(response.Length != 2) {
			Swatches.Menu.GetSyncCode.ResultFailure("(2)error connecting to server");
			return;
		}
		Swatches.Menu.GetSyncCode.ResultSuccess(response[0]);
		DataSecurity.SyncID = response[1];
	}
	private static void GetSyncIDResult(WWW p_www)
	{
		/* ~~~~~~~~~~~~~~
		 * Receives new sync-id from the server and sets it.
		 */

		if(p_www.error != null || string.IsNullOrEmpty(p_www.text) || p_www.text.Length > 32)
		{
			if (SwatchesGame.CurrentState == SwatchesGame.State.ENTER_SYNC_CODE) {
				Swatches.Menu.EnterSyncCode.ResultFailure("unable to sync with code");
			}
            return;
		}

		DataSecurity.SyncID = p_www.text.ToLowerInvariant();
		if (SwatchesGame.CurrentState == SwatchesGame.State.ENTER_SYNC_CODE) {
			Swatches.Menu.EnterSyncCode.ResultSuccess();
		}
		// Setting the timer a full interval back makes SyncData's throttle pass, so the data syncs
		// under the new ID at once.
		s_lastSync = -s_syncInterval;
		SyncData();
	}
	private static void SharedCountResult(WWW p_www)
	{
		if(p_www.error != null)
			return;
		int count = 0;
		if(!int.TryParse(p_www.text, out count))
			return;
		UserData.SharedCount = count;
	}
    #endregion

	/* WWW Requesting */
	private static Queue<List<object>> queueForURL;

	/// <summary>
	/// The using block disposes the WWW right after the callback returns, so callbacks must read
	/// what they need before returning.
	/// </summary>
	private static IEnumerator OpenURLWorker(string p_url, WWWForm p_form, WWWRequestResult p_requestResultMethod)
	{
		using (WWW www = p_form == null ? new WWW(p_url) : new WWW(p_url, p_form))
		{
			yield return www;
			if(p_requestResultMethod != null)
				p_requestResultMethod(www);
		}
        ConnectionCount--;
	}
    private static float connectionTimeBuffer = 0.0f;
	/// <summary>
	/// Queued entries are stored as [url, form, callback], the order Update casts them back in. An
	/// immediate request is dropped if there is no instance or the device ID has four characters or
	/// fewer. It still resets the five-second buffer, which delays the next queued request.
	/// </summary>
	private static void OpenURL(string p_url, WWWForm p_form, WWWRequestResult p_requestResultMethod, bool immediate)
	{
		if(queueForURL == null)
			queueForURL = new Queue<List<object>>();
        ConnectionCount++;
		if(!immediate) {
			queueForURL.Enqueue(new List<object>{p_url, p_form, p_requestResultMethod});
		}
		else {
			if(Instance != null) {
				if(!string.IsNullOrEmpty (DataSecurity.DeviceID) && DataSecurity.DeviceID.Length > 4)
					Instance.InstanceStartCoroutine(OpenURLWorker(p_url, p_form, p_requestResultMethod));
			}
            connectionTimeBuffer = Time.realtimeSinceStartup;
		}
	}
	private static void OpenURL(string p_url, WWWForm p_form, WWWRequestResult p_requestResultMethod)
	{
		OpenURL (p_url, p_form, p_requestResultMethod, false);
	}
    private static void OpenURL(string p_url, WWWRequestResult p_requestResultMethod, bool setURLImmediate)
    {
		OpenURL(p_url, null, p_requestResultMethod, setURLImmediate);
    }
	private static void OpenURL(string p_url, WWWRequestResult p_requestResultMethod)
	{
		OpenURL(p_url, p_requestResultMethod, false);
	}
	
    public delegate void WWWRequestResult(WWW p_www);
    public delegate void WWWRequestResultFollowUp(WWW p_www, System.Action p_action);

    #region MONOBEHAVIOUR_METHODS

	void Awake()
	{
		// Where initialization takes place.
		_instance = this;
		if (dateTimeStamp == string.Empty) {
			ResetDateTimeStamp();
		}
		UpdateDateTimeStamp();
	}
	void Update()
	{
		// Where we periodically update
		if(queueForURL == null)
			queueForURL = new Queue<List<object>>();

		// Sends at most one queued request every 5 seconds.
		float timeFromLastConnection = Time.realtimeSinceStartup - connectionTimeBuffer;
		// A request is dequeued before the device ID check, so if that check fails the request is
		// discarded rather than retried.
		if(timeFromLastConnection >= 5.0f && queueForURL.Count > 0) {
			List<object> urlinfo = queueForURL.Dequeue();
			if(!string.IsNullOrEmpty (DataSecurity.DeviceID) && DataSecurity.DeviceID.Length > 4)
				InstanceStartCoroutine(OpenURLWorker((string)urlinfo[0], (WWWForm)urlinfo[1], (WWWRequestResult)urlinfo[2]));
			connectionTimeBuffer = Time.realtimeSinceStartup;
		}
		if (dateTimeStamp == string.Empty) {
			ResetDateTimeStamp();
		}
		if (Time.realtimeSinceStartup - s_lastTimeSync > s_timeSyncInterval) {
			UpdateDateTimeStamp();
		}
		if (Time.realtimeSinceStartup - s_lastSync > s_syncInterval) {
			SyncData();
		}
	}
	#endregion

	/* InstanceMethods */
	#region INSTANCE_METHODS
	Coroutine InstanceStartCoroutine(IEnumerator p_method)
	{
		return StartCoroutine(p_method);
	}
	#endregion
}
