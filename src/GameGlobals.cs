using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Game-wide settings and the current position in the level groups.
/// </summary>
public static class GameGlobals
{
	public const string Version = "1.0";
	public const string TwitterShareURL = "http://twitter.com/intent/tweet?text=Blending+colours+one+swatch+at+a+time";
	public const string TwitterHelpURL = "http://twitter.com/examplegame";

	// Successes before the rate prompt and the remove-ads prompt.
	public const int RateThisAppCountMax = 5;
	public const int RemoveAdsCountMax = 8;

	public static bool NegativeMode;
	public static bool Quitting;
	public static int CurrentGroup;
	public static int CurrentLevel;
	public static List<Group> LevelGroups;

	public static Camera MainCamera;
	public static Mesh GridNodeMesh;
	public static Mesh SlotMesh;
	public static Mesh PaletteMesh;
	public static Material GridNodeMaterial;

	// The current group's id, the word shown in titles.
	public static string s_curGroupID
	{
		get { return LevelGroups[CurrentGroup].m_id; }
	}

	// The stored name of the current level (the negative mode one in negative mode).
	public static string CurrentLevelID
	{
		get { return Level.GetLevelID(CurrentGroup, CurrentLevel); }
	}

	// 0 when the current group is out of range.
	public static int CurrentLevelCount
	{
		get { return CurrentGroup >= 0 && CurrentGroup < LevelGroups.Count ? LevelGroups[CurrentGroup].m_levels.Count : 0; }
	}

	[Serializable]
	public class Group
	{
		public string m_id;
		public List<Level> m_levels = new List<Level>();

		/// <summary>
		/// Fills an empty level list from Resources/Levels/&lt;m_id&gt;/ in name order.
		/// </summary>
		public void Update()
		{
			if (m_levels != null && m_levels.Count > 0) return;
			TextAsset[] assets = Resources.LoadAll<TextAsset>("Levels/" + m_id);
			Array.Sort(assets, (a, b) => string.CompareOrdinal(a.name, b.name));
			m_levels = new List<Level>();
			foreach (TextAsset asset in assets)
			{
				Level level = new Level();
				level.m_name = asset.name;
				level.m_levelSource = asset;
				m_levels.Add(level);
			}
		}
	}

	[Serializable]
	public class Level
	{
		public string m_name;
		public TextAsset m_levelSource;

		public static void SetNextLevel() { CurrentLevel++; }
		public static void SetPreviousLevel() { CurrentLevel--; }
		public static void SetNextGroup() { CurrentGroup++; }
		public static void SetPreviousGroup() { CurrentGroup--; }

		/// <summary>
		/// The current group and level exist and the group is free or bought.
		/// </summary>
		public static bool IsCurrentLevelValid()
		{
			return CurrentGroup >= 0 && CurrentGroup < LevelGroups.Count && IsGroupOpen(CurrentGroup) &&
				CurrentLevel >= 0 && CurrentLevel < LevelGroups[CurrentGroup].m_levels.Count;
		}

		public static string GetLevelID(int p_group, int p_level)
		{
			return UserData.GetFinalLevelName(LevelGroups[p_group].m_levels[p_level].m_name);
		}

		// Groups 4 to 7 and 9 to 11 are bought packs.
		private static bool IsGroupOpen(int p_group)
		{
			switch (p_group)
			{
				case 4: return UserData.BoughtSimple2;
				case 5: return UserData.BoughtMedium2;
				case 6: return UserData.BoughtHard2;
				case 7: return UserData.BoughtMaster2;
				case 9: return UserData.BoughtLost;
				case 10: return UserData.BoughtEncore1;
				case 11: return UserData.BoughtEncore2;
				default: return true;
			}
		}
	}
}
