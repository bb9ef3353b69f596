/*
 * Steps the player through a tutorial of four text panels. Activate(true) shows only the goal
 * panel, and tapping it starts palette selection. Update polls the grid selection: choosing a set
 * palette node moves on to board placement, and clearing the selection moves on to the final
 * panel. Tapping that panel calls LevelMenu.CloseTutorial. Two waiting flags pick which check
 * Update runs, and Activate clears both.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu
{	
	public static class TutorialMenu
	{
		private static GameObject s_prefab;
		private static string s_prefabString = "GUI/Tutorial";
		private static GameObject s_instance;
		
		/// <summary>
		/// Reported by IsActive; set on both paths of Activate.
		/// </summary>
		private static bool s_isActive;
		private static bool s_waitingForPaletteSelect;
		private static bool s_waitingForPlaceBoard;
		
		public static void Deactivate()
		{
			Activate(false);
		}
		
		public static void Activate(bool p_value)
		{
			if(p_value)
			{
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;
				
				InstacePrefab();
				
				SwatchesGame.CurrentState = SwatchesGame.State.TUTORIAL;
				
				CoroutineManager.StartCoroutine( RegisterButtons() );
				
				SetHideAll(true);
				SetGUIHitHide("tutorial.goalBoardText", false);
				
				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else
			{
				SwatchesGame.Updating -= Update;
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			
			s_isActive = p_value;
			s_waitingForPaletteSelect = false;
			s_waitingForPlaceBoard = false;
		}
		
		public static bool IsActive { get { return s_isActive; } }
		
		private static void Clear()
		{
			if(s_instance == null)
			{
				return;
			}
			GameObject.DestroyImmediate(s_instance);
		}
		
		private static void InstacePrefab()
		{
			if(s_prefab == null)
			{
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			}
			if(s_instance == null)
			{
				s_instance = GameObject.Instantiate(s_prefab) as GameObject;
			}
		}
		
		/// <summary>
		/// At most one flag is set at a time, and each trigger called here clears the flag that led
		/// to it, so each step fires once.
		/// </summary>
		private static void Update()
		{
			if(s_waitingForPaletteSelect)
			{
				EditorSwatchGridNode node = EditorSwatchGrid.GetSelection();
				if(node != null && node.m_palette && node.m_isSet)
				{
					TriggerPlaceBoard();
				}
			}
			else if(s_waitingForPlaceBoard)
			{
				EditorSwatchGridNode node = EditorSwatchGrid.GetSelection();
				if(node == null)
				{
					TriggerThatsIt();
				}
			}
		}
		
		/// <summary>
		/// Shows or hides the parent of the registered GUIHit, so the button and everything under
		/// that parent go together; true hides.
		/// </summary>
		private static void SetGUIHitHide(string p_id, bool p_value)
		{
			ObjectRegister.Get<GUIHit>(p_id).transform.parent.gameObject.SetActiveRecursively(!p_value);
		}
		
		private static void SetHideAll(bool p_value)
		{
			SetGUIHitHide("tutorial.goalBoardText", p_value);
			SetGUIHitHide("tutorial.placeBoardText", p_value);
			SetGUIHitHide("tutorial.selectPaletteText", p_value);
			SetGUIHitHide("tutorial.thatsItText", p_value);
		}
		
		private static void TriggerThatsIt()
		{
			GUIHit.TriggerMissedAll += EditorSwatchGrid.ClearSelection;
			s_waitingForPlaceBoard = false;
			
			SetGUIHitHide("tutorial.placeBoardText", true);
			SetGUIHitHide("tutorial.thatsItText", false);
			
			LevelMenu.SetBoardActive(false);
			LevelMenu.SetHidePalette(true);
		}
		
		private static void TriggerPlaceBoard()
		{
			// ClearSelection is taken off GUIHit.TriggerMissedAll during board placement and added
			// back in TriggerThatsIt.
			GUIHit.TriggerMissedAll -= EditorSwatchGrid.ClearSelection;
			s_waitingForPaletteSelect = false;
			s_waitingForPlaceBoard = true;
			
			SetGUIHitHide("tutorial.selectPaletteText", true);
			SetGUIHitHide("tutorial.placeBoardText", false);
			
			LevelMenu.SetHideBoard(false);
			LevelMenu.SetBoardActive(true);
			LevelMenu.SetPaletteScale(0.2f);
			
			// The node is read before ClearSelection and handed to SelectActivated, so the same
			// palette node is selected again.
			EditorSwatchGridNode node = EditorSwatchGrid.GetSelection();
			EditorSwatchGrid.ClearSelection();
			EditorSwatchGrid.SelectActivated(node);
			LevelMenu.SetPaletteActive(false);
		}
		
		/// <summary>
		/// Called by the goal panel's button: swaps the goal text for the palette prompt, hides the
		/// board, shows the palette and starts the palette wait.
		/// </summary>
		private static void TriggerSelectPalette()
		{
			EditorSwatchGrid.ClearSelection();
			
			SetGUIHitHide("tutorial.goalBoardText", true);
			SetGUIHitHide("tutorial.selectPaletteText", false);
			
			LevelMenu.SetHideBoard(true);
			LevelMenu.SetHidePalette(false);
			
			s_waitingForPaletteSelect = true;
		}
		
		private static IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();
			
			GUIHit goalButton = ObjectRegister.Get<GUIHit>("tutorial.goalBoardText");
			goalButton.Trigger += TriggerSelectPalette;
			
			GUIHit thatsItButton = ObjectRegister.Get<GUIHit>("tutorial.thatsItText");
			thatsItButton.Trigger += LevelMenu.CloseTutorial;
		}
		
		private static void UnregisterButtons()
		{
			// The final panel's missed-tap handler goes with the tutorial.
			GUIHit.TriggerMissedAll -= EditorSwatchGrid.ClearSelection;
		}
	}
}
