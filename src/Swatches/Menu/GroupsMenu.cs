/*
 * Shows the group selection screen, with one button per level group. A group whose second volume
 * was bought appears as two half buttons. Each button, or its progress bar, is tinted by how many
 * of its levels have a recorded best time. Activate(true) may hand off to group rewards first;
 * otherwise it instantiates the screen, colors or hides buttons through Fill, and defers handler
 * wiring to the end of the frame. Choosing a group stores its index in GameGlobals.CurrentGroup
 * and opens GroupMenu.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Swatches.Menu
{
	public static class GroupsMenu
	{
		private static GameObject s_prefab;
		private static GameObject s_instance;
		
		public static void Deactivate()
		{
			Activate(false);
		}
		
		private static string s_prefabString = "GUI/Groups";
		
		public static void Activate(bool p_value)
		{
			if (p_value)
			{
				// When ShowGroupRewards returns true the method returns at once, leaving state,
				// handlers and the back button as they are.
				if (SwatchesGame.ShowGroupRewards(SwatchesGame.State.GROUPS)) return;
				SwatchesGame.CurrentState = SwatchesGame.State.GROUPS;
				
				Flurry.LogEvent("Groups");
				
				// Removing before adding keeps one subscription of Update, and below of
				// Deactivate, across repeated activation.
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;
				
				InstacePrefab();
				
				// Fill runs right after instantiation, while handler wiring waits in the coroutine
				// until the end of the frame.
				Fill ();
				
				CoroutineManager.StartCoroutine( RegisterButtons() );
				
				SwatchesGame.TriggerCloseAll -= Deactivate;
				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else 
			{
				SwatchesGame.Updating -= Update;
				UnregisterButtons();
				Clear();
				
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			
			Back.Activate(p_value);
		}
		
		/// <summary>
		/// Only the screen is destroyed and the loaded prefab is kept; Unity's null check then
		/// reports s_instance as null, so InstacePrefab makes a new screen.
		/// </summary>
		private static void Clear()
		{
			if (s_instance == null) return;
			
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
		
		// TriggerLevels(p_groupIndex) loads levels in group at index p_groupIndex
		private static void TriggerLevels(int p_groupIndex)
		{
			// Set before GroupMenu.Activate, whose fill reads LevelGroups[CurrentGroup].
			GameGlobals.CurrentGroup = p_groupIndex;
			
			Activate(false);
			
			// Resetting to -1 makes GroupMenu open on the page that holds
			// GameGlobals.CurrentLevel.
			GroupMenu.ResetPages();
			GroupMenu.Activate(true);
			
			SwatchesGame.PlayForwardSound();
		}
		
		private static void TriggerBack()
		{
			Activate(false);
			SplashMenu.Activate(true);
		}
		
		private static void SetMaterialsColors(Material[] materials, Color color)
		{
			// A null or empty array is a no-op.
			if (materials == null || materials.Length == 0) return;
			
			foreach(Material mat in materials)
		        {
		          mat.color = color;
		        }
		}

		/// <summary>
		/// Tints one group's button: the two halves when split is true, otherwise the single
		/// button. The prefix builds its ObjectRegister keys, and the indexes pick the LevelGroups
		/// entries and hues.
		/// </summary>
		private static void FillGroupButton(string prefix, int primaryIndex, int secondaryIndex, int hueIndex1, int hueIndex2, bool split)
		{
		    // Built fresh on each call, so the negative-mode inversion below never stacks across
		    // buttons.
		    Color[] hues = new Color[]
		    {
		      new Color(254/255f, 210/255f, 53/255f), 	// 0 yellow 254,210,53
		      new Color(224/255f, 11/255f, 0/255f),		// 1 red 224,11,0
		      new Color(11/255f, 148/255f, 228/255f),	// 2 blue 11,148,228
		      new Color(176/255f, 224/255f, 90/255f),	// 3 green 176,224,90
		      new Color(31/255f, 176/255f, 133/255f),	// 4 tealish 31,176,133				
		      new Color(105/255f, 85/255f, 209/255f),	// 5 purple 105,85,209				
		      new Color(55/255f, 57/255f, 208/255f),	// 6 navy 55,57,208				
		      new Color(193/255f, 74/255f, 125/255f),	// 7 fuchsia 193,74,125				
		      new Color(190/255f, 217/255f, 255/255f),	// 8 white 190,217,255				
		      new Color(109/255f, 0f, 131/255f),		// 9 deep purple 109,0,131				
		      new Color(0f, 77/255f, 69/255f),			// 10 dark teal 0,77,69				
		      new Color(68/255f, 56/255f, 36/255f)		// 11 dark brown 68,56,36
			};
			
			if (GameGlobals.NegativeMode)
			{
				for (int i = 0; i < hues.Length; i++)
				{
					// Each channel becomes 1 minus itself, e.g. yellow (254,210,53)/255 turns into
					// (1,45,202)/255.
					hues[i].r = 1 - hues[i].r;
					hues[i].g = 1 - hues[i].g;
					hues[i].b = 1 - hues[i].b;
				}
			}
			
			GUIHit primaryButton = ObjectRegister.Get<GameObject>("groups."+ prefix +"Button").GetComponent<GUIHit>();
			
			GameObject primarySplitObject = ObjectRegister.Get<GameObject>("groups."+ prefix +"ButtonSplit1");
			GameObject secondarySplitObject = ObjectRegister.Get<GameObject>("groups."+ prefix +"ButtonSplit2");
			
			GUIHit primarySplitButton = null;
			GUIHit secondarySplitButton = null;
			// The split halves may be absent for single groups, hence the null checks; the main
			// button is looked up without one.
			if (primarySplitObject != null)
			   primarySplitButton = primarySplitObject.GetComponent<GUIHit>();

			if (secondarySplitObject != null)
			   secondarySplitButton = secondarySplitObject.GetComponent<GUIHit>();
			
			if (GameGlobals.LevelGroups == null)
			{
				Debug.LogError("Fail! - LevelGroups is NULL");
			}
			else if (GameGlobals.LevelGroups.Count <= primaryIndex)
			{
				Debug.LogError("Fail! - LevelGroups Index missing");
			}
			else if (GameGlobals.LevelGroups[primaryIndex] == null)
			{
				Debug.LogError("Fail! - LevelGroups index is NULL");
			}
			
			List<GameGlobals.Level> primaryLevels = GameGlobals.LevelGroups[primaryIndex].m_levels;
			int primaryCount = primaryLevels.Count;
			
			if (split)
			{
				if (GameGlobals.LevelGroups.Count <= secondaryIndex)
				{
					Debug.LogError("Fail! - LevelGroups Second Index missing");
				}
				else if (GameGlobals.LevelGroups[secondaryIndex] == null)
				{
					Debug.LogError("Fail! - LevelGroups Second Index is NULL");
				}
				List<GameGlobals.Level> secondaryLevels = GameGlobals.LevelGroups[secondaryIndex].m_levels;
				int secondaryCount = secondaryLevels.Count;
				
				// Split mode hides the whole-group button, so only the two halves show.
				primaryButton.gameObject.SetActiveRecursively(false);
				
				GameObject primaryBar = ObjectRegister.Get<GameObject>("groups."+ prefix +"ButtonSplit1CompleteBar");
				GameObject secondaryBar = ObjectRegister.Get<GameObject>("groups."+ prefix +"ButtonSplit2CompleteBar");
				
				float primaryPercent = 1;
				float secondaryPercent = 1;
				
				int curLevelCount = 0;
				// A level counts as done when its best time is above 0.
				for (int i = 0; i < primaryCount; i++)
				{
					if (UserData.GetLevelBestTime( UserData.GetFinalLevelName(primaryLevels[i].m_name)) <= 0)
						continue;
					
					curLevelCount++;
				}
				int curLevelCount2 = 0;
				for (int i = 0; i < secondaryCount; i++)
				{
					if (UserData.GetLevelBestTime( UserData.GetFinalLevelName(secondaryLevels[i].m_name)) <= 0)
						continue;
					
					curLevelCount2++;
				}
				
				// Fraction done, e.g. 10 of 20 levels gives 0.5; with zero levels, 0/0 is NaN,
				// which fails the >= 1 test below.
				primaryPercent = (float)curLevelCount / primaryCount;
				secondaryPercent = (float)curLevelCount2 / secondaryCount;
				
				Vector3 barSize = primaryBar.transform.localScale;
				Vector3 barSize2 = secondaryBar.transform.localScale;
				
				// A full bar is 1.25 high in y, so 0.5 done gives 0.625.
				barSize.y = 1.25f * primaryPercent;
				barSize2.y = 1.25f * secondaryPercent;
				
				primaryBar.transform.localScale = barSize;
				secondaryBar.transform.localScale = barSize2;
				
				Color primaryColor = hues[hueIndex1];
				Color secondaryColor = hues[hueIndex2];
				
				// A finished group sets CompletedAGroup, tints the half button itself and hides
				// its bar; an unfinished one tints only the bar.
				if (primaryPercent >= 1)
				{
					if (!UserData.CompletedAGroup)
					{
						UserData.CompletedAGroup = true;
					}
					
					Material[] materials = primarySplitButton.renderer.materials;
					AssetCleaner.LinkAssets(s_instance, materials);
					SetMaterialsColors(materials, primaryColor);
					
					primaryBar.SetActiveRecursively(false);
				}
				else
				{
					Material[] materials = primaryBar.renderer.materials;
					AssetCleaner.LinkAssets(s_instance, materials);
					SetMaterialsColors(materials, primaryColor);
				}
				
				if (secondaryPercent >= 1)
				{
					if (!UserData.CompletedAGroup)
					{
						UserData.CompletedAGroup = true;
					}
					
					Material[] materials = secondarySplitButton.renderer.materials;
					AssetCleaner.LinkAssets(s_instance, materials);
					SetMaterialsColors(materials, secondaryColor);
					
					secondaryBar.SetActiveRecursively(false);
				}
				else
				{
					Material[] materials = secondaryBar.renderer.materials;
					AssetCleaner.LinkAssets(s_instance, materials);
					SetMaterialsColors(materials, secondaryColor);
				}
			}
			else
			{
				// Single mode hides any split halves the screen has for this prefix.
				if (primarySplitButton != null)
				   primarySplitButton.gameObject.SetActiveRecursively(false);

				if (secondarySplitButton != null)
				   secondarySplitButton.gameObject.SetActiveRecursively(false);
				
				// Single buttons use the "ButtonCompleteBar" key rather than the Split1 or Split2
				// bars.
				GameObject primaryBar = ObjectRegister.Get<GameObject>("groups."+ prefix +"ButtonCompleteBar");
				
				float primaryPercent = 1;
				
				int curLevelCount = 0;
				for (int i = 0; i < primaryCount; i++)
				{
					if (UserData.GetLevelBestTime( UserData.GetFinalLevelName(primaryLevels[i].m_name)) <= 0)
						continue;
					
					curLevelCount++;
				}
				
				primaryPercent = (float)curLevelCount / primaryCount;
				
				Vector3 barSize = primaryBar.transform.localScale;
				barSize.y = 1.25f * primaryPercent;
				primaryBar.transform.localScale = barSize;
				
				Color primaryColor = hues[hueIndex1];
				
				// Same completion rule as for the split halves, applied to the whole button.
				if (primaryPercent >= 1)
				{
					if (!UserData.CompletedAGroup)
					{
						UserData.CompletedAGroup = true;
					}
					
					Material[] materials = primaryButton.renderer.materials;
					AssetCleaner.LinkAssets(s_instance, materials);
					SetMaterialsColors(materials, primaryColor);
					
					primaryBar.SetActiveRecursively(false);
				}
				else
				{
					Material[] materials = primaryBar.renderer.materials;
					AssetCleaner.LinkAssets(s_instance, materials);
					SetMaterialsColors(materials, primaryColor);
				}
			}
		}
		
		private static void Fill()
		{	
			// The store button is hidden once all five purchases are owned.
			if (UserData.BoughtSimple2 && UserData.BoughtMedium2 && UserData.BoughtHard2 && UserData.BoughtMaster2 && UserData.BoughtLost)
			{
				ObjectRegister.Get<GameObject>("groups.storeButton").SetActiveRecursively(false);
			}
			
			// The title object is shown only in negative mode.
			if (!GameGlobals.NegativeMode)
			{
				ObjectRegister.Get<GameObject>("groups.title").SetActiveRecursively(false);
			}
			
#region First Column
			// Arguments are prefix, group index, second-volume index, two hue indexes and whether
			// the split form shows; the four base groups pair with groups 4 to 7.
			FillGroupButton("easy", 0, 4, 0, 4, UserData.BoughtSimple2);
			FillGroupButton("med", 1, 5, 1, 5, UserData.BoughtMedium2);
			FillGroupButton("hard", 2, 6, 2, 6, UserData.BoughtHard2);
			FillGroupButton("insane", 3, 7, 3, 7, UserData.BoughtMaster2);
			// Winter is always single and always shown; lost and the two encores are filled only
			// when bought, and otherwise their button is hidden.
			FillGroupButton("winter", 8, 8, 8, 8, false);
			if (UserData.BoughtLost)
				FillGroupButton("lost", 9, 9, 9, 9, false);
			else
				ObjectRegister.Get<GameObject>("groups.lostButton").SetActiveRecursively(false);
			if (UserData.BoughtEncore1)
				FillGroupButton("encore1", 10, 10, 10, 10, false);
			else
				ObjectRegister.Get<GameObject>("groups.encore1Button").SetActiveRecursively(false);
			if (UserData.BoughtEncore2)
				FillGroupButton("encore2", 11, 11, 11, 11, false);
			else
				ObjectRegister.Get<GameObject>("groups.encore2Button").SetActiveRecursively(false);

#endregion
		}
		
		// One handler per group, made once, so that UnregisterGroupButtons removes the same one.
		private static Dictionary<int, GUIHit.TriggerEventHandler> s_groupTriggers = new Dictionary<int, GUIHit.TriggerEventHandler>();
		/// <summary>
		/// Returns the cached handler for a group and creates it on first use. For example, every
		/// call with 4 returns the same delegate, which lets -= match the earlier +=.
		/// </summary>
		private static GUIHit.TriggerEventHandler GroupTrigger(int p_groupIndex)
		{
			if (!s_groupTriggers.ContainsKey(p_groupIndex))
				s_groupTriggers[p_groupIndex] = () => TriggerLevels(p_groupIndex);
			return s_groupTriggers[p_groupIndex];
		}
		
		/// <summary>
		/// A negative secondaryIndex marks a single group, and only its main button is wired. With
		/// a second volume, the main button and first half share the primary handler and the second
		/// half gets the secondary one.
		/// </summary>
		private static void RegisterGroupButtons(string groupName, int primaryIndex, int secondaryIndex)
		{
			// Handlers are attached whether or not Fill hid the button.
			GUIHit primaryButton = ObjectRegister.Get<GameObject>("groups." + groupName + "Button").GetComponent<GUIHit>();
			primaryButton.Trigger += GroupTrigger(primaryIndex);
			if (secondaryIndex >= 0)
			{
				GUIHit primarySplitButton = ObjectRegister.Get<GameObject>("groups." + groupName + "ButtonSplit1").GetComponent<GUIHit>();
				GUIHit secondarySplitButton = ObjectRegister.Get<GameObject>("groups." + groupName + "ButtonSplit2").GetComponent<GUIHit>();
				primarySplitButton.Trigger += GroupTrigger(primaryIndex);
				secondarySplitButton.Trigger += GroupTrigger(secondaryIndex);
			}
		}
		
		private static void UnregisterGroupButtons(string groupName, int primaryIndex, int secondaryIndex)
		{
			GUIHit primaryButton = ObjectRegister.Get<GameObject>("groups." + groupName + "Button").GetComponent<GUIHit>();
			primaryButton.Trigger -= GroupTrigger(primaryIndex);
			if (secondaryIndex >= 0)
			{
				GUIHit primarySplitButton = ObjectRegister.Get<GameObject>("groups." + groupName + "ButtonSplit1").GetComponent<GUIHit>();
				GUIHit secondarySplitButton = ObjectRegister.Get<GameObject>("groups." + groupName + "ButtonSplit2").GetComponent<GUIHit>();
				primarySplitButton.Trigger -= GroupTrigger(primaryIndex);
				secondarySplitButton.Trigger -= GroupTrigger(secondaryIndex);
			}
		}
		
		private static void TriggerOptions()
		{
			SwatchesGame.PlayForwardSound();
			Activate(false);
			
			OptionsMenu.Activate(true);
		}
		
		/// <summary>
		/// Turns this menu off before the store opens, then plays the forward sound.
		/// </summary>
		private static void TriggerStore()
		{
			Flurry.LogEvent("pressed for more levels");
			Activate(false);
			StoreMenu.Activate(true);
			SwatchesGame.PlayForwardSound();
		}
		
		/// <summary>
		/// Mirrors UnregisterButtons; the store button is found as a GameObject and its GUIHit is
		/// read from it.
		/// </summary>
		private static System.Collections.IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();
			// Handlers are removed before they are added, so a second activation hooks each once.
			UnregisterButtons();
			
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger += TriggerBack;
			
			#region First Column
			RegisterGroupButtons("easy", 0, 4);
			RegisterGroupButtons("med", 1, 5);
			RegisterGroupButtons("hard", 2, 6);
			RegisterGroupButtons("insane", 3, 7);
			// -1 for the single groups skips their split halves.
			RegisterGroupButtons("winter", 8, -1);
			RegisterGroupButtons("lost", 9, -1);
			RegisterGroupButtons("encore1", 10, -1);
			RegisterGroupButtons("encore2", 11, -1);
			#endregion
			
			GUIHit optionsButton = ObjectRegister.Get<GUIHit>("groups.optionsButton");
			optionsButton.Trigger += TriggerOptions;
			
			GUIHit storeButton = ObjectRegister.Get<GameObject>("groups.storeButton").GetComponent<GUIHit>();
			storeButton.Trigger += TriggerStore;
		}
		
		/// <summary>
		/// Called both from Activate(false) and at the start of RegisterButtons, so it must match
		/// every subscription made there.
		/// </summary>
		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger -= TriggerBack;
			
			#region First Column
			UnregisterGroupButtons("easy", 0, 4);
			UnregisterGroupButtons("med", 1, 5);
			UnregisterGroupButtons("hard", 2, 6);
			UnregisterGroupButtons("insane", 3, 7);
			UnregisterGroupButtons("winter", 8, -1);
			UnregisterGroupButtons("lost", 9, -1);
			UnregisterGroupButtons("encore1", 10, -1);
			UnregisterGroupButtons("encore2", 11, -1);
			#endregion
			
			GUIHit optionsButton = ObjectRegister.Get<GUIHit>("groups.optionsButton");
			optionsButton.Trigger -= TriggerOptions;
			
			GUIHit storeButton = ObjectRegister.Get<GameObject>("groups.storeButton").GetComponent<GUIHit>();
			storeButton.Trigger -= TriggerStore;
		}
	}
}
