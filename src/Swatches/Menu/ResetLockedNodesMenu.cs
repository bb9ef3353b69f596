using System;
using System.Collections;
using UnityEngine;

namespace Swatches.Menu
{	
	/// <summary>
	/// Static controller for the reset-locked-tiles confirmation. It never toggles the shared back
	/// control, so it closes only through its two buttons or TriggerCloseAll.
	/// </summary>
	public static class ResetLockedNodesMenu
	{		
		public static event TriggerEventHandler TriggerBackEvent;
		public delegate void TriggerEventHandler();
		
		private static GameObject s_prefab;
		private static GameObject s_instance;
		private static bool s_isActive;
		private static string s_prefabString = "GUI/ResetLockedNodes";
		
		/// <summary>
		/// Deactivate this instance.
		/// </summary>
		public static void Deactivate(){
			Activate(false);
		}
		
		/// <summary>
		/// Activate the specified menu.
		/// </summary>
		/// <param name='p_value'>
		/// P_value.
		/// </param>
		public static void Activate( bool p_value )
		{
			if ( p_value ) {
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				// Remove-then-add keeps one Update subscription if the dialog is activated twice.
				SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);
				InstacePrefab();
				SwatchesGame.CurrentState = SwatchesGame.State.RESET_LOCKED_NODES;
	            CoroutineManager.StartCoroutine(RegisterButtons());
				SwatchesGame.TriggerCloseAll -= Deactivate;
				SwatchesGame.TriggerCloseAll += Deactivate;
            }
			else {
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				// Buttons are unhooked before Clear destroys their instance.
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			s_isActive = p_value;
		}
		
		public static bool IsActive {
			get {return s_isActive;}
		}
		
		private static void Clear(){
			if (s_instance == null) { return; }
			// Listeners are dropped on every close. Nothing in this class raises TriggerBackEvent.
			TriggerBackEvent = null;
			UnityEngine.Object.DestroyImmediate(s_instance);
		}
		
		/// <summary>
		/// Instaces the prefab.
		/// </summary>
		private static void InstacePrefab(){
			if (s_prefab == null) {
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			}
			if (s_instance == null) {
				s_instance = UnityEngine.Object.Instantiate(s_prefab) as GameObject;
			}
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		private static void Update(){
	
		}
		
		/// <summary>
		/// Triggers the yes button.
		/// </summary>
		private static void TriggerYes(){
			// Each choice closes the dialog first and then hands off to LevelMenu. Yes calls
			// CloseReset and no calls ForceFullReset.
			Activate(false);
			LevelMenu.CloseReset();
		}
		
		/// <summary>
		/// Triggers the no button.
		/// </summary>
		private static void TriggerNo(){
			Activate(false);
			LevelMenu.ForceFullReset();
		}
		
		/// <summary>
		/// Registers the buttons.
		/// </summary>
		/// <returns>
		/// The buttons.
		/// </returns>
		private static IEnumerator RegisterButtons(){
			
			// Button lookups wait until the end of the frame in which the prefab was instantiated.
			// Handlers are removed before they are added, so a second activation hooks each once.
			yield return new WaitForEndOfFrame();
			UnregisterButtons();
			
			GUIHit yesButton = ObjectRegister.Get<GUIHit>("resetLockedNodes.yesButton");
			yesButton.Trigger += TriggerYes;
			
			GUIHit noButton = ObjectRegister.Get<GUIHit>("resetLockedNodes.noButton");
			noButton.Trigger += TriggerNo;
			
		}
		
		/// <summary>
		/// Unregisters the buttons.
		/// </summary>
		private static void UnregisterButtons(){
			
			GUIHit yesButton = ObjectRegister.Get<GUIHit>("resetLockedNodes.yesButton");
			yesButton.Trigger -= TriggerYes;
			
			GUIHit noButton = ObjectRegister.Get<GUIHit>("resetLockedNodes.noButton");
			noButton.Trigger -= TriggerNo;
		}
		
	}
}
