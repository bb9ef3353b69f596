/*
 * Shows one page of up to 25 level buttons for the current group in a grid, and turns pages or
 * flows into the neighbouring group when paging runs past either end. Activate(true) instantiates
 * the screen prefab, fills the page and sets the title, then a coroutine hooks the back, next,
 * previous, options and swipe handlers; Activate(false) undoes all of it. s_curPage is shared
 * state: -1 means "derive the page from GameGlobals.CurrentLevel on the next fill". Clear resets
 * it, so a fresh activation starts from the current level unless the caller restores it.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Swatches.Menu
{
	public static class GroupMenu
	{
		/// <summary>
		/// Loaded once from Resources and reused; Clear drops it so the next activation loads it
		/// again.
		/// </summary>
		private static GameObject s_prefab;
		/// <summary>
		/// Unity's overloaded null check reports a destroyed object as null, so after Clear the
		/// next InstacePrefab instantiates a fresh copy.
		/// </summary>
		private static GameObject s_instance;
		private static GameObject s_levelButtonPrefab;
		private static GameObject s_levelTrophyPrefab;
		private static GameObject s_levelPerfectBadgePrefab;
		public static void Deactivate()
		{
			Activate(false);
		}
		
		private static string s_prefabString = "GUI/Levels";
		/// <summary>
		/// Columns per page; together with s_maxHeight this gives 5 x 5 = 25 buttons per page.
		/// </summary>
		private static int s_width = 5;
		private static int s_maxHeight = 5;
		/// <summary>
		/// Local-space gap between button centres; the negative y spacing puts each new row below
		/// the previous one.
		/// </summary>
		private static float s_xSpacing = 110;
		private static float s_ySpacing = -110; 
		
		private static string s_levelButtonPrefabString = "GUI/LevelButtonGroup";
		private static string s_levelTrophyPrefabString = "GUI/Trophy";
		private static string s_levelPerfectBadgePrefabString = "GUI/PerfectBadge";
		
		public static void Activate(bool p_value)
		{
			if (p_value)
			{
				// Removing before adding keeps a single Update subscription across repeated
				// activation.
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;
				InstacePrefab();
			
				SwatchesGame.CurrentState = SwatchesGame.State.LEVELS;
				
				// The coroutine waits for the end of the frame before it looks up buttons by key,
				// after the prefab above has been instantiated.
				CoroutineManager.StartCoroutine( RegisterButtons() );
				Flurry.LogEvent("Group " + GameGlobals.s_curGroupID);
				FillLevelButtons();
				UpdateTitle();
				
				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else 
			{
				SwatchesGame.Updating -= Update;
				UnregisterButtons();
				// Teardown removes handlers first, then destroys the page's buttons and material
				// copies, then Clear destroys the screen and resets s_curPage to -1.
				ClearLevelButtons();
				Clear();
				
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			
			Back.Activate(p_value);
		}
		
		/// <summary>
		/// Page shown, counted from 0; -1 means not chosen yet, and FillLevelButtons then picks the
		/// page holding GameGlobals.CurrentLevel.
		/// </summary>
		private static int s_curPage = -1;
		/// <summary>
		/// GroupsMenu calls this before activation, so a newly chosen group opens on its current
		/// level's page.
		/// </summary>
		public static void ResetPages()
		{
			s_curPage = -1;
		}
		
		/// <summary>
		/// Returns early when no screen exists, and in that case s_curPage is left unchanged.
		/// </summary>
		private static void Clear()
		{
			if (s_instance == null) return;
			
			s_prefab = null;
			s_levelButtonPrefab = null;
			s_levelTrophyPrefab = null;
			s_curPage = -1;
			
			GameObject.DestroyImmediate(s_instance);
		}
		
		private static void InstacePrefab()
		{
			if (s_prefab == null)
			{
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			}
			
			if (s_instance == null)
				s_instance = GameObject.Instantiate(s_prefab) as GameObject;
		}
		
		private static void Update()
		{
		}
		
		/// <summary>
		/// Each subscription here has a matching removal in UnregisterButtons. The swipe is
		/// optional: a right swipe goes back a page and a left swipe goes forward.
		/// </summary>
		private static System.Collections.IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();
			
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger += TriggerBack;
			
			GUIHit nextButton = ObjectRegister.Get<GUIHit>("levels.next");
			nextButton.Trigger += TriggerNext;
			
			GUIHit prevButton = ObjectRegister.Get<GUIHit>("levels.prev");
			prevButton.Trigger += TriggerPrevious;
			
			GUIHit optionsButton = ObjectRegister.Get<GUIHit>("levels.optionsButton");
			optionsButton.Trigger += TriggerOptions;
			
			GUISwipe guiSwipe = ObjectRegister.Get<GUISwipe>("levels.swipe");
			if (guiSwipe != null)
			{
				guiSwipe.TriggerRight += TriggerPrevious;
				guiSwipe.TriggerLeft += TriggerNext;
			}
		}
		
		private static void TriggerNext()
		{
			// NOTE: Now Supports Flow over to the next group.
			int attempted_index = s_curPage + 1;
		    // With 27 levels and 25 per page there are ceil(27/25) = 2 pages, so from page 1 the
		    // attempt 2 clamps back to 1 and the mismatch moves to the next group.
		    s_curPage = ClampPageIndex (attempted_index);
			
			if (s_curPage != attempted_index)
			{
				GameGlobals.Level.SetNextGroup();
				// Level 0, together with s_curPage reset to -1 by Activate(false), makes the
				// reactivated menu open on the new group's first page.
				GameGlobals.CurrentLevel = 0;
				
				SwatchesGame.PlayFailedSound();
				Activate(false);
				
				// If the group switch leaves no valid level, the groups overview opens instead of
				// this menu.
				if (GameGlobals.Level.IsCurrentLevelValid())
				{ 
					Activate (true);
				}
				else
				{
					GroupsMenu.Activate(true);
				}	
			}
			else
			{
				// Within the same group, the old page's buttons are destroyed and the new page is
				// built from the updated s_curPage.
				ClearLevelButtons();
				FillLevelButtons();
				
				SwatchesGame.PlayForwardSound();
			}
			
		}
		
		private static void TriggerPrevious()
		{
			// NOTE: Now Supports Flow over to the previous group.
			int attempted_index = s_curPage - 1;
		    s_curPage = ClampPageIndex (attempted_index);
			
			if (s_curPage != attempted_index)
			{
				GameGlobals.Level.SetPreviousGroup();
				// Pointing at the last level makes the reactivated menu open on the previous
				// group's last page, e.g. level 26 of 27 gives page floor(26/25) = 1.
				GameGlobals.CurrentLevel = (GameGlobals.CurrentLevelCount - 1);
				
				SwatchesGame.PlayFailedSound();
				
				Activate(false);
				
				if (GameGlobals.Level.IsCurrentLevelValid())
				{
					Activate (true);
				}
				else
				{
					GroupsMenu.Activate(true);
				}
			}
			else
			{
				SwatchesGame.PlayForwardSound();
				
				ClearLevelButtons();
				FillLevelButtons();
			}
		}
		
		private static void TriggerBack()
		{
			Activate(false);
			
			GroupsMenu.Activate(true);
		}
		
		/// <summary>
		/// CurrentLevel is set before teardown so that LevelMenu reads the chosen level.
		/// </summary>
		private static void TriggerLevelLoad(int p_levelIndex)
		{
			GameGlobals.CurrentLevel = p_levelIndex;
			Activate(false);
			
			LevelMenu.Activate(true);
			
			SwatchesGame.PlayForwardSound();
		}
		
		private static void TriggerOptions()
		{
			// Activate(false) resets s_curPage through Clear, so the page is saved here and
			// written back afterwards, keeping it for the next activation.
			int curPage = s_curPage;
			SwatchesGame.PlayForwardSound();
			Activate(false);
			
			OptionsMenu.Activate(true);
			
			s_curPage = curPage;
		}
		
		private static void TriggerStore()
		{
			Flurry.LogEvent("pressed for more levels");
			GroupsMenu.Activate(false);
			StoreMenu.Activate(true);
		}
		
		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger -= TriggerBack;
			
			GUIHit nextButton = ObjectRegister.Get<GUIHit>("levels.next");
			nextButton.Trigger -= TriggerNext;
			
			GUIHit prevButton = ObjectRegister.Get<GUIHit>("levels.prev");
			prevButton.Trigger -= TriggerPrevious;
			
			GUIHit optionsButton = ObjectRegister.Get<GUIHit>("levels.optionsButton");
			optionsButton.Trigger -= TriggerOptions;
			
			GUISwipe guiSwipe = ObjectRegister.Get<GUISwipe>("levels.swipe");
			if (guiSwipe != null)
			{
				guiSwipe.TriggerRight -= TriggerPrevious;
				guiSwipe.TriggerLeft -= TriggerNext;
			}
		}
		
		private static List<GameObject> s_levelButtonInstances = null;
		private static List<Material> s_levelButtonMaterials = null;
		private static List<Vector3> s_levelButtonPositions = null;
		 		
		/// <summary>
		/// Destroys every button and every material copy gathered by FillLevelButtons, then nulls
		/// the lists so the next fill makes new ones.
		/// </summary>
		private static void ClearLevelButtons() 
		{ 
			if (s_levelButtonInstances != null) 
			{ 
				foreach(GameObject obj in s_levelButtonInstances) 
					GameObject.Destroy(obj); 
				
				s_levelButtonInstances.Clear(); 
				s_levelButtonInstances = null; 
			}
			
			if (s_levelButtonMaterials != null)
			{
				foreach(Material mat in s_levelButtonMaterials)
					GameObject.Destroy (mat);
				
				s_levelButtonMaterials.Clear();
				s_levelButtonMaterials = null;
			}
			
			if (s_levelButtonPositions != null)
			{
				s_levelButtonPositions.Clear();
				s_levelButtonPositions = null;
			}
		}
		
		private static void UpdateTitle()
		{
			TextMesh titleText = ObjectRegister.Get<TextMesh>("levels.title");
			if (titleText != null)
			{
				// The title is the group id followed by " levels", with "negative " put in front
				// in negative mode.
				titleText.text = GameGlobals.s_curGroupID +" levels";
				
				if (GameGlobals.NegativeMode)
				{
					titleText.text = "negative " + titleText.text;
				}
			}
		}
		
		/// <summary>
		/// Maps a wanted page to one that exists: below 0 gives 0, past the end gives the last
		/// page. With no levels numPages is 0, so any non-negative index returns -1.
		/// </summary>
		private static int ClampPageIndex(int attempted_index)
		{
			if (attempted_index < 0)
				return 0;
			
			List<GameGlobals.Level> levels = GameGlobals.LevelGroups[GameGlobals.CurrentGroup].m_levels;
			int levelCount = levels.Count;
			int levelCountPerPage = s_width * s_maxHeight;
			int numPages = Mathf.CeilToInt( (float)levelCount / (float)levelCountPerPage );
			
			if (attempted_index >= numPages)
				return numPages - 1;
			else
				return attempted_index;
		}
		
		/// <summary>
		/// Builds the buttons for s_curPage: it places each one in the grid, colors it by the
		/// player's progress and wires it to load its level.
		/// </summary>
		private static void FillLevelButtons()
		{
			List<GameGlobals.Level> levels = GameGlobals.LevelGroups[GameGlobals.CurrentGroup].m_levels;
			int levelCount = levels.Count;
			
			if (s_levelButtonPrefab == null) 
				s_levelButtonPrefab = Resources.Load(s_levelButtonPrefabString) as GameObject; 
			
			if (s_levelTrophyPrefab == null)
				s_levelTrophyPrefab = Resources.Load(s_levelTrophyPrefabString) as GameObject; 
			
			if (s_levelPerfectBadgePrefab == null)
				s_levelPerfectBadgePrefab = Resources.Load(s_levelPerfectBadgePrefabString) as GameObject;
			
			// initialize lists
			if (s_levelButtonInstances == null) s_levelButtonInstances = new List<GameObject>();
			if (s_levelButtonMaterials == null) s_levelButtonMaterials = new List<Material>();
			if (s_levelButtonPositions == null) s_levelButtonPositions = new List<Vector3>();

			int levelCountPerPage = s_width * s_maxHeight;

			// Keeps an out-of-range CurrentLevel inside the group, e.g. 40 in a 27-level group
			// becomes 26.
			int initialItemIndex = Mathf.Clamp(GameGlobals.CurrentLevel, 0, levelCount - 1);
			int fillStart = 0;
			
			if (s_curPage < 0)
			{
				// Use GameGlobals.CurrentLevel as default
				s_curPage = Mathf.FloorToInt( (float)initialItemIndex / (float)levelCountPerPage );
				// On this first fill the start is the page boundary, e.g. level 30 gives page 1
				// and start 25, so the last page may hold fewer than 25 buttons.
				fillStart = s_curPage * levelCountPerPage;
			}
			else
			{
				// Later fills pull the start back so the last page still shows a full 25 where the
				// group has that many, e.g. 27 levels on page 1 start at min(25, 2) = 2. The max
				// with 0 covers groups of fewer than 25 levels.
				fillStart = Mathf.Max(0, Mathf.Min(s_curPage * levelCountPerPage, levelCount - levelCountPerPage));
			}
			
			int fillEnd = Mathf.Min (fillStart + levelCountPerPage, levelCount);
			
			int heightStep = 0;
			
			for (int i = fillStart; i < fillEnd; i++) 
			{
            	// The column counts from the page's first level, so a start of 2 still fills
            	// five rows of five.
            	float w = Mathf.Round ((float)(i - fillStart) % s_width);
		
				// A new row starts each time the column wraps to 0, except for the very first
				// button.
				if (i > fillStart && w == 0) 
					heightStep++;

				float fillOffsetX = s_xSpacing * w;
				float fillOffsetY = s_ySpacing * heightStep;

            	Vector3 fillOffset = new Vector3(fillOffsetX, fillOffsetY, 0);
				
				GameObject levelButton = GameObject.Instantiate(s_levelButtonPrefab) as GameObject;
				levelButton.name = string.Format ("LevelButton_{0:00}", i);
				s_levelButtonInstances.Add(levelButton);
				
				// The offset is added to the prefab's own local position, so the grid is anchored
				// where the prefab sits.
				levelButton.transform.localPosition += fillOffset;
				s_levelButtonPositions.Add(levelButton.transform.localPosition);
				
				GUIHit guiHit = levelButton.GetComponentInChildren<GUIHit>();
				string levelName = UserData.GetFinalLevelName(levels[i].m_name);
		        Color color = SwatchesColorManager.GetNextRandomColor();
				
		        float levelBestTime = UserData.GetLevelBestTime(levelName);
		        float worldAverageTime = UserData.GetWorldAverageLevelTime(levelName);
				
		        // A best time of 0 or less means the level is unplayed, and it is shown gray
		        // instead of in the random color.
		        if (levelBestTime <= 0)
			       color = new Color(0.4f,0.4f,0.4f,1);
				
				// The trophy appears only when the player's best time beats the world average.
				if (levelBestTime > 0 && levelBestTime < worldAverageTime)
				{
					GameObject levelTrophy = GameObject.Instantiate(s_levelTrophyPrefab) as GameObject;
					levelTrophy.transform.parent = guiHit.transform;
					levelTrophy.transform.localPosition = s_levelTrophyPrefab.transform.localPosition;
				}
				
				// The perfect badge also requires a recorded best time.
				bool perfect = levelBestTime > 0 && UserData.GetLevelPerfect( levelName );
				
				if (perfect)
				{
					GameObject levelPerfectBadge = GameObject.Instantiate(s_levelPerfectBadgePrefab) as GameObject;
					levelPerfectBadge.transform.parent = guiHit.transform;
					levelPerfectBadge.transform.localPosition = s_levelPerfectBadgePrefab.transform.localPosition;
				}
				
		        // Reading renderer.materials gives this renderer its own material copies, which is
		        // why they are kept for ClearLevelButtons to destroy.
		        Material[] materials = guiHit.renderer.materials;
				s_levelButtonMaterials.AddRange(materials);
				
		        foreach(Material mat in materials)
		        {
		          mat.color = color;
		        }
				// Copied on each iteration, because the lambda would otherwise capture the single
				// loop variable and every button would load level fillEnd.
				int levelIndex = i;
				guiHit.Trigger += delegate() { TriggerLevelLoad(levelIndex); };

				TextMesh levelText = levelButton.GetComponentInChildren<TextMesh>();
				if (levelText != null)
				{
					// Labels are 1-based, so index 0 shows "1".
					levelText.text = string.Format ("{0:0}", i + 1);
				}
			}
			
			SwatchesColorManager.SwitchHue();
		}
	}
}
