/*
 * Keeps the player's settings, purchases and per-level results in one static dictionary of string
 * keys and string values, and persists it to PlayerPrefs as a text block. Keys are the numeric ID
 * values, optionally joined by underscores to a level name, so every typed property reads and
 * writes through the same GetData/SetData helpers. Load reads the PlayerPrefs save (or its backup,
 * or decrypted files), applies the entries in random order, and drops purchase entries unless the
 * device key line and a verification line over them are present. Save keeps a backup of the
 * previous text first, and Update triggers it every AutoSaveInterval seconds. Only best-time and
 * perfect-level entries are exported and merged as sync data; merges keep the better result.
 */
using UnityEngine;
using System;
using System.IO;  
using System.Text;
using System.Collections.Generic;


/// <summary>
/// Handles setting and retrieving user data accross multiple sessions.
/// </summary>
public static class UserData 
{
	/// <summary>
	/// Numeric values become the text of the keys, so renumbering a member makes values already
	/// saved under the old number unreachable; the StoreItems list repeats some of these numbers as
	/// literals.
	/// </summary>
	private enum ID
	{
		RemoveAds = 0,
		FirstSolve = 1,
		SoundEffects = 2,
		HasFinishedALevel = 3,
		RateThisAppCount = 4,
		RateThisAppVersion = 5,
		ShownRateThisApp = 6,
		RemoveAdsCount = 7,
		ShownRemoveAds = 8,
		
		CompletedAGroup = 9,
		UnlockedNegative = 10,
		ColorBlindMode = 11,
		EnablePortrait = 12,
		EnableLandscape = 13,
		
		ShownNewLevels = 15,
		
		FirstRun = 16,
		
		BendokuAdCount = 17,
		ShownBendokuAd = 18,
		

		// solves
		Bought5SolvesPerDay					= 202,
		Bought15SolvesPerDay				= 203,
		Bought20SolvesPerDay				= 204,
		SolvesCollected						= 205,
		HasWatchedTutorial					= 206,
				
		BoughtSimple2						= 207,
		BoughtHard2							= 208,
		BoughtMedium2						= 209,
		BoughtMaster2						= 210,
		BoughtLost							= 211,
		
		Bought30SolvesPerDay				= 212,
		Bought45SolvesPerDay				= 213,
		Bought50SolvesPerDay				= 214,
		BoughtEncore1						= 215,
		BoughtEncore2						= 216,
		
		// extra data
		SharedCount							= 300,
		ShowPodium							= 301,
		
		// level data
		Solves								= 1000,
		/// <summary>
		/// These three take a level sub-ID, giving keys such as "2000_level1" or "2002_level1_n".
		/// </summary>
		BestTime							= 2000,
		WorldAverageTime					= 2001,
		PerfectLevel						= 2002		// level solved perfectly - no hints
	}

	/// <summary>
	/// The text stored here is copied to this key plus "_BAK" before each overwrite, and
	/// GetPrefSave falls back to that copy.
	/// </summary>
	private const	string				PlayerPrefKey	= "userData";
	/// <summary>
	/// Relative path appended to both Android storage roots; it is read only when no PlayerPrefs
	/// save exists.
	/// </summary>
	private const	string				DataPath		= "data/saveGame.dat";
	/// <summary>
	/// Seconds of real time between automatic saves done by Update.
	/// </summary>
	private const	float				AutoSaveInterval= 20f;

	/// <summary>
	/// Null until Load or a setter creates it; every getter returns its default while it is null.
	/// </summary>
	private static	Dictionary<string, string>		_sData				= null;
	/// <summary>
	/// Starts at float.MaxValue so the first Update clamps it to the current time and the first
	/// autosave comes one interval later, not at once.
	/// </summary>
	private static	float							_sLastSaveTime		= float.MaxValue;
	/// <summary>
	/// Set for the duration of DigestSyncData; a call made while it is true returns without doing
	/// anything.
	/// </summary>
	private static	bool							_sIsDigestingSyncData = false;
				
	/// <summary>
	/// Base key IDs of purchase entries; in the save their key and value text is folded into a
	/// verification line, and Load drops them when that line or the device line is not matched.
	/// </summary>
	private static 	List<string>					StoreItems			= null;
	/// <summary>
	/// Base key IDs exported by GetSyncData; they match the two prefixes DigestLevelKeyValue acts
	/// on.
	/// </summary>
	private static 	List<string>					SyncItems			= null;

	/// <summary>
	/// True only while Save runs; a Save called during that time returns at once.
	/// </summary>
	public static bool IsSaving { get; private set; }
	private static string NewLine { get { return Environment.NewLine; } }

	/// <summary>
	/// Both lists hold base IDs as decimal strings so they can be compared with GetBaseKeyID
	/// results; 205 and 206 are not store items, so they load unverified.
	/// </summary>
	static UserData()
	{
		StoreItems = new List<string>();
		StoreItems.Add(0.ToString());		// remove ads
		
		// solves --> In App Purchases
		StoreItems.Add(202.ToString());		// bought 5 solves per day
		StoreItems.Add(203.ToString());		// bought 15 solves per day
		StoreItems.Add(204.ToString());		// bought 20 solves per day
		
		StoreItems.Add(207.ToString());	// bought simple 2 level pack
		StoreItems.Add(208.ToString());	// bought hard 2 level pack
		StoreItems.Add(209.ToString());	// bought medium 2 level pack
		StoreItems.Add(210.ToString());	// bought master 2 level pack
		StoreItems.Add(211.ToString());	// bought lost level pack
		
		StoreItems.Add(212.ToString());	// bought 30 solves per day
		StoreItems.Add(213.ToString());	// bought 45 solves per day
		StoreItems.Add(214.ToString());	// bought 50 solves per day
		StoreItems.Add(215.ToString());	// bought encore 1 level pack
		StoreItems.Add(216.ToString());	// bought encore 2 level pack

		SyncItems = new List<string>();
		SyncItems.Add(((int)ID.BestTime).ToString());	// best time
		SyncItems.Add(((int)ID.PerfectLevel).ToString());	// perfect solve
	}

	// ================================ SETUP / CLEANUP ===============================
	public static void Initialize()
	{
		// LoadClean replaces memory with the stored data; reading FirstRun afterwards records the
		// current time when none was stored, kept in memory until the next Save.
		LoadClean();
		DateTime DontCare = FirstRun;
	}

	/// <summary>
	/// Returns the text before the first underscore, so "2000_level1_n" gives "2000"; a key with no
	/// underscore is returned whole and null or empty gives an empty string.
	/// </summary>
	private static string GetBaseKeyID(string key)
	{
		if (!string.IsNullOrEmpty(key))
		{
			int IDIndex = key.IndexOf('_');
			if (IDIndex < 0) return key;
			else return key.Substring(0, IDIndex);
		}
		return string.Empty;
	}

	/// <summary>
	/// Builds "{", the device key line, one "key&lt;TAB&gt;value" line per entry, an optional
	/// verification line and "}"; an empty store yields an empty string.
	/// </summary>
	private static string GetSaveString()
	{
		if ((_sData == null) || (_sData.Count == 0))
			return string.Empty;

		string SecureData = string.Empty;
		var returnString = new StringBuilder();
		returnString.AppendLine("{");
		// Load compares its own device key with this line to set validDeviceID.
		returnString.AppendLine(DataSecurity.GetDataKey(DataSecurity.DeviceID));
		foreach (KeyValuePair<string, string> kv in _sData)
		{
			returnString.AppendLine(string.Format("{0}\t{1}", kv.Key, kv.Value));
			
			// Store entries are concatenated in enumeration order, e.g. "0"/"1" then "202"/"1"
			// gives "012021"; Load rebuilds the same text in file order, which is the same order.
			if (StoreItems.Contains(GetBaseKeyID(kv.Key)))
				SecureData += kv.Key + kv.Value;
		}
		// Written only when at least one purchase entry exists, after all entries, so Load sees it
		// after the last store line.
		if (!string.IsNullOrEmpty(SecureData)) returnString.AppendLine(DataSecurity.GetDataKey(SecureData));
		// No newline after the closing brace; GetPrefSave treats text not ending in "}" as
		// incomplete.
		returnString.Append("}");
		return returnString.ToString();
	}

	/// <summary>
	/// Exports only best-time and perfect entries as "key&lt;TAB&gt;value" lines in shuffled order,
	/// with no braces, device line or verification line; empty store gives an empty string.
	/// </summary>
	public static string GetSyncData()
	{
		if ((_sData == null) || (_sData.Count == 0))
			return string.Empty;

		// grab preshuffled content
		var dataEntries = new List<string>();
		int estimatedSize = 0;
		foreach (KeyValuePair<string, string> kv in _sData)
		{
			string baseKeyID = GetBaseKeyID(kv.Key);
			if (!SyncItems.Contains(baseKeyID)) continue;
			// Two extra characters per line for the tab and a newline; it only sizes the builder,
			// so a two-character NewLine just causes growth.
			estimatedSize += kv.Key.Length + kv.Value.Length + 2;
			dataEntries.Add(kv.Key + "\t" + kv.Value);
		}

		dataEntries.Shuffle();
		var returnString = new StringBuilder(estimatedSize);
		foreach (string entry in dataEntries)
			returnString.AppendLine(entry);

		return returnString.ToString();
	}

	/// <summary>
	/// Returns without writing when the store is empty, so an existing save is never replaced by
	/// empty text.
	/// </summary>
	public static void Save()
	{
		if (IsSaving) return;
		if ((_sData == null) || (_sData.Count == 0)) return;
		
		IsSaving = true;
		// Manual saves also restart the autosave interval.
		_sLastSaveTime = Time.realtimeSinceStartup;

		// backup save
		if (PlayerPrefs.HasKey(PlayerPrefKey))
			PlayerPrefs.SetString(PlayerPrefKey + "_BAK", PlayerPrefs.GetString(PlayerPrefKey));

		// save - do not encrypt, because we encrypt each value
		PlayerPrefs.SetString(PlayerPrefKey, GetSaveString());
		// Flushes PlayerPrefs so both the backup and the new text reach storage.
		PlayerPrefs.Save();

		IsSaving = false;
	}

	/// <summary>
	/// A missing file gives an empty string, which Load then treats as no data from that path.
	/// </summary>
	private static string ReadTextFile(string path)
	{
		if (!File.Exists(path)) return string.Empty;

		var returnString = string.Empty;
		using (var sr = new StreamReader(path))
		    returnString = sr.ReadToEnd();
		return returnString;
	}

	/// <summary>
	/// Because memory is cleared first, each stored key is added fresh instead of being merged
	/// through DigestLevelKeyValue.
	/// </summary>
	public static void LoadClean()
	{
		// first clear stored data - so we can track backup status
		if (_sData == null) _sData = new Dictionary<string, string>();
		else _sData.Clear();

		// now load - get data from internal and external storage path
		Load						(AndroidTools.GetExternalStoragePath	(),
									 AndroidTools.GetInternalStoragePath	());
	}

	/// <summary>
	/// Returns the main save if it ends with "}", otherwise the backup (whose ending is not
	/// checked); null when neither key exists or the chosen text is empty.
	/// </summary>
	public static string GetPrefSave()
	{
		// check if a preference save exists
		if (!PlayerPrefs.HasKey(PlayerPrefKey) &&
			!PlayerPrefs.HasKey(PlayerPrefKey + "_BAK"))
			return null;

		var loadData = PlayerPrefs.GetString(PlayerPrefKey, string.Empty);
		if (!loadData.EndsWith("}", StringComparison.InvariantCultureIgnoreCase))
			loadData = PlayerPrefs.GetString(PlayerPrefKey + "_BAK", string.Empty);

		if (string.IsNullOrEmpty(loadData)) return null;
		return loadData;
	}
	
	/// <summary>
	/// Merges stored data into _sData: new keys are added, keys already present only go through
	/// DigestLevelKeyValue.
	/// </summary>
	public static void Load(string baseLoadPath, string altLoadPath)
	{
		if (_sData == null) _sData = new Dictionary<string, string>();

		// get data from PlayerPrefs, falling back on data file if not
		// PlayerPrefs do not require any decryption
		bool hasLoadException = false;
		// Computed once so the synthetic block below and the line comparison use the same text.
		string deviceIdKey = DataSecurity.GetDataKey(DataSecurity.DeviceID);
		string loadData = GetPrefSave();
		if (loadData == null)
		{
			// Marks a file-based load; it later makes the purchase check pass without the device
			// and verification lines.
			hasLoadException = true;
			
			// get data from file
			string baseData = DataSecurity.Decrypt (ReadTextFile(baseLoadPath + "/" + DataPath));
			string altData = DataSecurity.Decrypt	(ReadTextFile(altLoadPath + "/" + DataPath));
			
			// Wraps the decrypted file contents in braces and a device line so they go through the
			// same parser as a PlayerPrefs save.
			loadData = "{" + NewLine +
							 deviceIdKey + NewLine +
						(string.IsNullOrEmpty(baseData) ? string.Empty : baseData + NewLine) +
						(string.IsNullOrEmpty(altData) ? string.Empty : altData + NewLine) +
					NewLine + "}";
		}

		if (string.IsNullOrEmpty(loadData)) return;

		var keyArr = new List<string>();
		var valueArr = new List<string>();
		// Each NewLine character is a separator on its own, so "\r\n" makes empty pieces that
		// RemoveEmptyEntries discards.
		var lines = loadData.Split(NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		if (lines.Length == 0) return;

		bool validDeviceID = false;
		bool foundSecureString = false;
		string secureData = string.Empty;
		string secureString = null;
		foreach (string line in lines)
		{
			if (line.Equals("{", StringComparison.InvariantCultureIgnoreCase) ||
				line.Equals("}", StringComparison.InvariantCultureIgnoreCase))
				continue;
			
			// The device line has no tab, so after setting the flag it is skipped as an entry
			// below.
			if		(line.Equals(deviceIdKey, StringComparison.CurrentCultureIgnoreCase))
					 validDeviceID = true;
			
			// Matches only against the value for the store entries read so far; a later store
			// entry clears the flag, so the verification line must come after the last one.
			if ((!string.IsNullOrEmpty(secureString)) && line.Equals(secureString, StringComparison.CurrentCultureIgnoreCase))
				foundSecureString = true;

			string[] parts = line.Split("\t".ToCharArray());
			// Braces, the device line and the verification line have no tab and are not stored as
			// entries.
			if (parts.Length < 2) continue;

			// Integer Range excludes its maximum but returns 0 when the count is 0, so each entry
			// lands at a random earlier position and the application order below is random.
			int insertIndex = UnityEngine.Random.Range(0, keyArr.Count);
			string key = parts[0];
			string value = parts[1];
			
			if (StoreItems.Contains(GetBaseKeyID(key)))
			{
				// A new purchase entry invalidates any earlier match until the recomputed line is
				// seen again.
				foundSecureString = false;
				
				secureData += key + value;
				secureString = DataSecurity.GetDataKey(secureData);
			}

			// Strips one doubled suffix, e.g. "2000_level1_n_n" becomes "2000_level1_n".
			if (key.EndsWith("_n_n", StringComparison.InvariantCultureIgnoreCase))
				key = key.Substring(0, key.Length - 2);

			keyArr.Insert(insertIndex, key);
			valueArr.Insert(insertIndex, value);
		}
		
		// when load fails then either we are loading data without an encryption key, which is ok
		foundSecureString = (hasLoadException || (foundSecureString && validDeviceID));
		
		// set data
		for (int i = 0; i < keyArr.Count; ++i)
		{
			// A key already in memory, including one added earlier in this loop, is not
			// overwritten: best times keep the faster value, perfect flags can only be set, and
			// other duplicates are ignored.
			if (_sData.ContainsKey(keyArr[i]))
				DigestLevelKeyValue(keyArr[i], valueArr[i]);
			else
			{
				// without a valid device id we can't accept data that should be stored on device
				if		(!foundSecureString && StoreItems.Contains(GetBaseKeyID(keyArr[i])))
						 continue;
					
				_sData.Add(keyArr[i], valueArr[i]);
			}
		}
	}

	/// <summary>
	/// Decrypts and merges sync text, saving only when DigestData reports that there were lines to
	/// process.
	/// </summary>
	public static void DigestSyncData(string data)
	{
		if (_sIsDigestingSyncData) return;
		_sIsDigestingSyncData = true;

		if (_sData == null) _sData = new Dictionary<string, string>();
		if (DigestData(DataSecurity.Decrypt(data))) Save();
		
		_sIsDigestingSyncData = false;
	}

	/// <summary>
	/// Returns false for empty text or no lines and true otherwise, even when no line changed
	/// anything; every write goes through DigestLevelKeyValue, so keys other than best time and
	/// perfect are ignored.
	/// </summary>
	private static bool DigestData(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			_sIsDigestingSyncData = false;
			return false;
		}
		
		if (string.IsNullOrEmpty(data))
		{
			_sIsDigestingSyncData = false;
			return false;
		}

		var lines = data.Split(NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		if (lines.Length <= 0)
		{
			_sIsDigestingSyncData = false;
			return false;
		}

		// for now we don't store shuffled sync data locally
		foreach (string line in lines)
		{
			string[] parts = line.Split("\t".ToCharArray());
			if (parts.Length < 2) continue;
			string key = parts[0];
			string value = parts[1];
			
			DigestLevelKeyValue(key, value);
		}
		
		return true;
	}

	/// <summary>
	/// Acts on keys starting with the BestTime or PerfectLevel number and takes the level ID after
	/// that prefix and one separator; e.g. "2000_level1" with "12.5" calls
	/// UpdateLevelBestTime("level1", 12.5, false). It never saves.
	/// </summary>
	public static void DigestLevelKeyValue(string key, string keyValue)
	{
		if (string.IsNullOrEmpty(key)) return;
		if (string.IsNullOrEmpty(keyValue)) return;
	
		string bestTime = ((int)ID.BestTime).ToString();
		string perfectLevel = ((int)ID.PerfectLevel).ToString();
		bool bestTimeData = key.StartsWith(bestTime, StringComparison.InvariantCultureIgnoreCase);
		bool perfectLevelData = key.StartsWith(perfectLevel, StringComparison.InvariantCultureIgnoreCase);
	
		if (bestTimeData)
		{
			float time = 0f;
			if (!float.TryParse(keyValue, out time)) return;
			UpdateLevelBestTime(key.Substring(bestTime.Length + 1), time, false);
		}
		else if (perfectLevelData)
		{
			int perfect = 0;
			if (!int.TryParse(keyValue, out perfect)) return;
			// Only a stored "1" is applied, so merged data can set a perfect flag but never clear
			// one.
			if (perfect != 1) return;
			SetLevelPerfect(key.Substring(perfectLevel.Length + 1), true, false);
		}
	}

	/// <summary>
	/// Autosave happens only when a caller invokes this regularly.
	/// </summary>
	public static void Update()
	{
		// clock reset: just invalidate autosave interval
		if (_sLastSaveTime > Time.realtimeSinceStartup) _sLastSaveTime = Time.realtimeSinceStartup;

		// Example: last save at 100 s, now 115 s gives 15 < 20 so nothing happens; at 120 s it
		// saves.
		if (Time.realtimeSinceStartup - _sLastSaveTime < AutoSaveInterval) return;
		Save();
	}

	// ================================ PRIVATE ===============================
	private static string MakeKey(string[] p_ids)
	{
		if (p_ids == null || p_ids.Length == 0) return string.Empty;

		string key = string.Empty;
		foreach (var id in p_ids)
		{
			if (key != string.Empty) key += "_";
			key += id.ToLowerInvariant();
		}

		return key;
	}

	/// <summary>
	/// Creates the store when needed, so setters work before Load has been called.
	/// </summary>
	private static void SetData(string[] p_ids, string p_value)
	{
		if (_sData == null) _sData = new Dictionary<string, string>();

		var key = MakeKey(p_ids);
		if (!_sData.ContainsKey(key)) _sData.Add(key, string.Empty);
		_sData[key] = p_value;
	}

	private static string GetData(string[] p_ids, string p_default)
	{
		if (_sData == null) return p_default;
		
		var key = MakeKey(p_ids);
		var returnValue = p_default;
		// TryGetValue overwrites returnValue on a miss, so the ternary supplies the default in
		// that case.
		return (_sData.TryGetValue(key, out returnValue) ? returnValue : p_default);
	}

	private static void SetData(ID p_id, string p_value)
	{
		SetData(new string[] { ((int)p_id).ToString() }, p_value);
	}

	private static string GetData(ID p_id, string p_default)
	{
		return GetData(new string[] { ((int)p_id).ToString() }, p_default);
	}

	private static void SetData(ID p_id, bool p_value)
	{
		SetData(p_id, p_value ? "1" : "0");
	}

	private static bool GetData(ID p_id, bool p_default)
	{
		// Only a stored "1" reads as true; the default matters only when the key is missing.
		return GetData(p_id, p_default ? "1" : "0") == "1";
	}

	private static void SetData(ID p_id, int p_value)
	{
		SetData(p_id, p_value.ToString());
	}

	private static int GetData(ID p_id, int p_default)
	{
		var result = p_default;
		// A missing or non-numeric value gives the default.
		if (!int.TryParse(GetData(p_id, string.Empty), out result))
			return p_default;

		return result;
	}

	private static float GetData(string[] p_ids, float p_default)
	{
		var result = p_default;
		// Parsing and the ToString calls used when storing floats both use the current culture, so
		// a value read back on the same culture parses; failure gives the default.
		if (!float.TryParse(GetData(p_ids, string.Empty), out result))
			return p_default;

		return result;
	}

	private static void SetData(ID p_id, string p_subID, string p_value)
	{
		SetData(new string[] { ((int)p_id).ToString(), p_subID }, p_value);
	}

	private static void SetData(ID p_id, ID p_subID, string p_value)
	{
		SetData(new string[] { ((int)p_id).ToString(), ((int)p_subID).ToString() }, p_value);
	}

	private static void SetData(ID[] p_ids, string p_value)
	{
		// A null or empty array writes nothing.
		if (p_ids == null || p_ids.Length == 0) return;
		var stringIDs = new string[p_ids.Length];
		for (int i = 0; i < stringIDs.Length; ++i) stringIDs[i] = ((int)p_ids[i]).ToString();
		SetData(stringIDs, p_value);
	}

	private static string GetData(ID p_id, string p_subID, string p_default)
	{
		return GetData(new string[] { ((int)p_id).ToString(), p_subID }, p_default);
	}

	private static string GetData(ID p_id, ID p_subID, string p_default)
	{
		return GetData(new string[] { ((int)p_id).ToString(), ((int)p_subID).ToString() }, p_default);
	}
	
	private static float GetData(ID p_id, string p_subID, float p_default)
	{
		return GetData(new string[] { ((int)p_id).ToString(), p_subID }, p_default);
	}

	private static float GetData(ID p_id, ID p_subID, float p_default)
	{
		return GetData(new string[] { ((int)p_id).ToString(), ((int)p_subID).ToString() }, p_default);
	}

	//********************************* PUBLIC DATA

	public static string GetFinalLevelName(string p_levelID)
	{
		if (!GameGlobals.NegativeMode) return p_levelID.ToLowerInvariant();
		return p_levelID.ToLowerInvariant() + "_n";
	}

	public static void SetLevelBestTime(string p_levelID, float p_value)
	{
		SetLevelBestTime(p_levelID, p_value, true);
	}

	/// <summary>
	/// Stores the value unconditionally, even if larger or zero; UpdateLevelBestTime is the
	/// comparing path.
	/// </summary>
	public static void SetLevelBestTime(string p_levelID, float p_value, bool p_save)
	{
		SetData(ID.BestTime, p_levelID, p_value.ToString());

		if (p_save) Save();
	}

	public static float GetLevelBestTime(string p_levelID)
	{
		return GetData(ID.BestTime, p_levelID, 0f);
	}

	public static void SetLevelPerfect(string p_levelID, bool p_value)
	{
		SetLevelPerfect(p_levelID, p_value, true);
	}
	
	/// <summary>
	/// Stored as "1" or "0"; GetLevelPerfect reads any other value as false.
	/// </summary>
	public static void SetLevelPerfect(string p_levelID, bool p_value, bool p_save)
	{
		SetData(ID.PerfectLevel, p_levelID, p_value ? "1" : "0");
		
		if (p_save) Save();
	}
	
	public static bool GetLevelPerfect(string p_levelID)
	{
		return GetData(ID.PerfectLevel, p_levelID, "0") == "1";
	}

	public static void SetWorldAverageLevelTime(string p_levelID, float p_value)
	{
		// Non-positive averages are ignored, and the value is kept in memory until the next save.
		if (p_value <= 0f) return;
		SetData(ID.WorldAverageTime, p_levelID, p_value.ToString());
	}

	public static float GetWorldAverageLevelTime(string p_levelID)
	{
		return GetData(ID.WorldAverageTime, p_levelID, 0f);
	}

	public static void UpdateLevelBestTime(string p_levelID, float p_value)
	{
		UpdateLevelBestTime(p_levelID, p_value, true);
	}

	/// <summary>
	/// Ignores non-positive times and replaces the stored time when none exists (0) or it is
	/// slower, e.g. stored 30 and new 25 is written, new 40 is not.
	/// </summary>
	public static void UpdateLevelBestTime(string p_levelID, float p_value, bool p_save)
	{
		if (p_value <= 0f) return;
		var oldTime = GetLevelBestTime(p_levelID);

		if (oldTime <= 0f || oldTime > p_value)
			SetLevelBestTime(p_levelID, p_value, p_save);
	}


	// ************************************ SOLVES
	public static DateTime SolvesCollected
	{
		// A missing or unparsable value reads as DateTime.MinValue; that value is then written
		// back and saved, so each such read triggers a Save.
		get
		{
			var solvesStr = GetData(ID.SolvesCollected, string.Empty);
			var solves = DateTime.MinValue;
			if (!DateTime.TryParse(solvesStr, out solves))
				solves = DateTime.MinValue;
			
			// upgrade
			if (solves.Date == DateTime.MinValue.Date)
			{
				SetData(ID.SolvesCollected, solves.ToString());
				Save();
			}
			
			return solves;
		}
		set
		{
			// Only the date part is stored, so the time of day is dropped.
			SetData(ID.SolvesCollected, value.Date.ToString());
			Save();
		}
	}

	public static DateTime FirstRun
	{
		// A missing or unparsable value is replaced by the current time, a value in the future by
		// now minus two hours; both are stored in memory only.
		get
		{
			var firstRun = DateTime.Now;
			string data = GetData(ID.FirstRun, string.Empty);
			if (string.IsNullOrEmpty(data) || !DateTime.TryParse(data, out firstRun))
			{
				firstRun = DateTime.Now;
				SetData(ID.FirstRun, firstRun.ToString());
			}
			
			// a first run in the future is moved to 2 hours before now
			if (firstRun > DateTime.Now)
			{
				firstRun = DateTime.Now - TimeSpan.FromHours(2);
				SetData(ID.FirstRun, firstRun.ToString());
			}

			return firstRun;
		}
		set
		{
			SetData(ID.FirstRun, value.ToString());
			Save();
		}
	}

	/// <summary>
	/// Starts at one and adds each bought tier; with all six bought the result is
	/// 1+5+15+20+30+45+50 = 166.
	/// </summary>
	public static int GetSolvesPerDay()
	{
		int solvesPerDay = 1;
		
		// in app purchases
		if (Bought5SolvesPerDay) 	solvesPerDay += 5;
		if (Bought15SolvesPerDay) 	solvesPerDay += 15;
		if (Bought20SolvesPerDay) 	solvesPerDay += 20;
		if (Bought30SolvesPerDay) 	solvesPerDay += 30;
		if (Bought45SolvesPerDay) 	solvesPerDay += 45;
		if (Bought50SolvesPerDay) 	solvesPerDay += 50;
		
		return solvesPerDay;
	}

	/// <summary>
	/// Setting the current value again does nothing; otherwise an event is logged only when set to
	/// true, then the flag is stored and saved; the other Bought properties below work the same
	/// way.
	/// </summary>
	public static bool Bought5SolvesPerDay
	{
		get { return GetData(ID.Bought5SolvesPerDay, false); }
		set 
		{
			if (value == Bought5SolvesPerDay) return;
			if (value) Flurry.LogEvent("bought 5 solves");
			SetData(ID.Bought5SolvesPerDay, value); 
			Save();
		}
	}

	public static bool Bought15SolvesPerDay
	{
		get { return GetData(ID.Bought15SolvesPerDay, false); }
		set 
		{
			if (value == Bought15SolvesPerDay) return;
			if (value) Flurry.LogEvent("bought 15 solves");
			SetData(ID.Bought15SolvesPerDay, value); 
			Save();
		}
	}

	public static bool Bought20SolvesPerDay
	{
		get { return GetData(ID.Bought20SolvesPerDay, false); }
		set 
		{
			if (value == Bought20SolvesPerDay) return;
			if (value) Flurry.LogEvent("bought 20 solves");
			SetData(ID.Bought20SolvesPerDay, value); 
			Save();
		}
	}
	
	public static bool Bought30SolvesPerDay
	{
		get { return GetData(ID.Bought30SolvesPerDay, false); }
		set 
		{
			if (value == Bought30SolvesPerDay) return;
			if (value) Flurry.LogEvent("bought 30 solves");
			SetData(ID.Bought30SolvesPerDay, value); 
			Save();
		}
	}
	
	public static bool Bought45SolvesPerDay
	{
		get { return GetData(ID.Bought45SolvesPerDay, false); }
		set 
		{
			if (value == Bought45SolvesPerDay) return;
			if (value) Flurry.LogEvent("bought 45 solves");
			SetData(ID.Bought45SolvesPerDay, value); 
			Save();
		}
	}
	
	public static bool Bought50SolvesPerDay
	{
		get { return GetData(ID.Bought50SolvesPerDay, false); }
		set 
		{
			if (value == Bought50SolvesPerDay) return;
			if (value) Flurry.LogEvent("bought 50 solves");
			SetData(ID.Bought50SolvesPerDay, value); 
			Save();
		}
	}

	
	/// <summary>
	/// Stores and saves on every set, even without a change.
	/// </summary>
	public static bool FirstSolve
	{
		get { return GetData(ID.FirstSolve, false);}
		set 
		{ 
			SetData(ID.FirstSolve, value); 
			Save();
		}
	}
	
	// level packs
	public static bool BoughtSimple2
	{
		get { return GetData(ID.BoughtSimple2, false); }
		set 
		{ 
			if (value == BoughtSimple2) return;
			if (value) Flurry.LogEvent("bought simple 2 level pack");
			SetData(ID.BoughtSimple2, value); 
			Save();
		}
	}
	
	public static bool BoughtMedium2
	{
		get { return GetData(ID.BoughtMedium2, false); }
		set 
		{ 
			if (value == BoughtMedium2) return;
			if (value) Flurry.LogEvent("bought medium 2 level pack");
			SetData(ID.BoughtMedium2, value); 
			Save();
		}
	}
	
	public static bool BoughtHard2
	{
		get { return GetData(ID.BoughtHard2, false); }
		set 
		{ 
			if (value == BoughtHard2) return;
			if (value) Flurry.LogEvent("bought hard 2 level pack");
			SetData(ID.BoughtHard2, value); 
			Save();
		}
	}
	
	public static bool BoughtMaster2
	{
		get { return GetData(ID.BoughtMaster2, false); }
		set 
		{ 
			if (value == BoughtMaster2) return;
			if (value) Flurry.LogEvent("bought master 2 level pack");
			SetData(ID.BoughtMaster2, value); 
			Save();
		}
	}
	
	public static bool BoughtLost
	{
		get { return GetData(ID.BoughtLost, false); }
		set 
		{ 
			if (value == BoughtLost) return;
			if (value) Flurry.LogEvent("bought lost level pack");
			SetData(ID.BoughtLost, value); 
			Save();
		}
	}
	
	public static bool BoughtEncore1
	{
		get { return GetData(ID.BoughtEncore1, false); }
		set 
		{ 
			if (value == BoughtEncore1) return;
			if (value) Flurry.LogEvent("bought encore 1 level pack");
			SetData(ID.BoughtEncore1, value); 
			Save();
		}
	}
	
	public static bool BoughtEncore2
	{
		get { return GetData(ID.BoughtEncore2, false); }
		set 
		{ 
			if (value == BoughtEncore2) return;
			if (value) Flurry.LogEvent("bought encore 2 level pack");
			SetData(ID.BoughtEncore2, value); 
			Save();
		}
	}
	
	// extra data
	public static int SharedCount
	{
		get { return GetData(ID.SharedCount, 0); }
		set 
		{ 
			SetData(ID.SharedCount, value); 
			Save();
		}
	}
	
	/// <summary>
	/// Kept in memory only; it reaches storage with the next Save or autosave.
	/// </summary>
	public static bool ShowPodium
	{
		get { return GetData(ID.ShowPodium, false); }
		set 
		{ 
			Debug.Log("Setting ShowPodium = " + value);
			SetData(ID.ShowPodium, value); 
			// do not save
		}
	}


	// *********************************** SETTINGS
	public static bool RemovedAds
	{
		// Stored under ID 0, a store item, so Load drops it from an unverified PlayerPrefs save.
		get 
		{ 
			return GetData(ID.RemoveAds, false);
		}
		set
		{
			SetData(ID.RemoveAds, value);
			Save();
		}
	}
	
	public static bool CompletedAGroup
	{
		get 
		{ 
			return GetData(ID.CompletedAGroup, false);
		}
		// Logs the event on every set, including false, and then saves.
		set
		{
			Flurry.LogEvent("completed a group");
			SetData(ID.CompletedAGroup, value);
			Save();
		}
	}
	
	public static bool UnlockedNegative
	{
		get 
		{ 
			return GetData(ID.UnlockedNegative, false);
		}
		set
		{
			Flurry.LogEvent("unlocked negative");
			SetData(ID.UnlockedNegative, value);
			Save();
		}
	}

	public static bool ShownNewLevels
	{
		get 
		{ 
			return GetData(ID.ShownNewLevels, false);
		}
		set
		{
			if (value == ShownNewLevels) return;
			if (value) Flurry.LogEvent("shown new levels");
			SetData(ID.ShownNewLevels, value);
			Save();
		}
	}
	
	/// <summary>
	/// Logs only when turned on; not saved here, so it persists with the next Save.
	/// </summary>
	public static bool ColorBlindMode
	{
		get { return GetData(ID.ColorBlindMode, false); }
		set 
		{ 
			if (value) Flurry.LogEvent("turned on colorblind support");
			SetData(ID.ColorBlindMode, value); 
			// do not save here
		}
	}
	
	/// <summary>
	/// Defaults to true; the setter also pushes the value to ScreenOrientationManager, but reading
	/// does not, so the manager changes only on assignment.
	/// </summary>
	public static bool EnablePortrait
	{
		get { return GetData(ID.EnablePortrait, true); }
		set 
		{ 
			ScreenOrientationManager.s_allowPortrait = value;
			SetData(ID.EnablePortrait, value); 
			// do not save here
		}
	}
	
	public static bool EnableLandscape
	{
		get { return GetData(ID.EnableLandscape, true); }
		set 
		{ 
			ScreenOrientationManager.s_allowLandscape = value;
			SetData(ID.EnableLandscape, value); 
			// do not save here
		}
	}

	public static bool HasFinishedALevel
	{
		get { return GetData(ID.HasFinishedALevel, false); }
		// These flags reach storage only through a later Save or autosave.
		set { SetData(ID.HasFinishedALevel, value); /* do not save here */ }
	}

	public static bool HasWatchedTutorial
	{
		get { return GetData(ID.HasWatchedTutorial, false); }
		set { SetData(ID.HasWatchedTutorial, value); /* do not save here */ }
	}

	public static int Solves
	{
		get 
		{ 
			// The stored count is capped at the current daily allowance on read, e.g. stored 10
			// with an allowance of 6 returns 6; the stored value itself is unchanged.
			return Mathf.Min(GetSolvesPerDay(), GetData(ID.Solves, 0)); 
		}
		set 
		{
			SetData(ID.Solves, value);
			Save();
		}
	}

	public static bool SoundEffects
	{
		get { return GetData(ID.SoundEffects, true); }
		set { SetData(ID.SoundEffects, value); /* do not save here */ }
	}

	public static int RateThisAppCount
	{
		get { return GetData(ID.RateThisAppCount, 0); }
		// Values above GameGlobals.RateThisAppCountMax are stored as that maximum.
		set { SetData(ID.RateThisAppCount, Mathf.Min(GameGlobals.RateThisAppCountMax, value)); /* do not save here */ } 
	}
	
	public static int RateThisAppVersion
	{
		get { return GetData(ID.RateThisAppVersion, 0); }
		set { SetData(ID.RateThisAppVersion, value); /* do not save here */ } 
	}
	
	public static bool ShownRateThisApp
	{
		get { return GetData(ID.ShownRateThisApp, false); }
		set { SetData(ID.ShownRateThisApp, value); /* do not save here */ } 
	}
	
	public static int RemoveAdsCount
	{
		get { return GetData(ID.RemoveAdsCount, 0); }
		// Values above GameGlobals.RemoveAdsCountMax are stored as that maximum.
		set { SetData(ID.RemoveAdsCount, Mathf.Min(GameGlobals.RemoveAdsCountMax, value)); /* do not save here */ } 
	}
	
	public static bool ShownRemoveAds
	{
		get { return GetData(ID.ShownRemoveAds, false); }
		set { SetData(ID.ShownRemoveAds, value); /* do not save here */ } 
	}

	/// <summary>
	/// Gives two lowercase IDs per level, the normal one and the "_n" one, in group order; unlike
	/// GetCompletedLevelIDs it does not skip null groups, levels or names.
	/// </summary>
	public static List<string> GetAllLevelIDs()
	{
		var allLevelIDs = new List<string>();
		foreach (var group in GameGlobals.LevelGroups)
		{
			foreach (var levelDef in group.m_levels)
			{
				string id = levelDef.m_name.ToLowerInvariant();
				allLevelIDs.Add(id);
				allLevelIDs.Add(id + "_n");
			}
		}
		
		return allLevelIDs;
	}

	/// <summary>
	/// A level counts as completed in a mode when its stored best time is nonzero; each mode is
	/// checked separately, so a level may appear once, twice or not at all.
	/// </summary>
	public static List<string> GetCompletedLevelIDs()
	{
		var completedLevelIDs = new List<string>();

		if (GameGlobals.LevelGroups == null || GameGlobals.LevelGroups.Count == 0)
			return completedLevelIDs;

		foreach (var group in GameGlobals.LevelGroups)
		{
			if (group.m_levels == null || group.m_levels.Count == 0) continue;
			foreach (var levelDef in group.m_levels)
			{
				if (levelDef == null) continue;
				if (string.IsNullOrEmpty(levelDef.m_name)) continue;

				string id = levelDef.m_name.ToLowerInvariant();
				
				var time = GetLevelBestTime(id);
				if (time != 0f) completedLevelIDs.Add(id);

				var timeN = GetLevelBestTime(id + "_n");
				if (timeN != 0f) completedLevelIDs.Add(id + "_n");
			}
		}

		return completedLevelIDs;
	}
}
