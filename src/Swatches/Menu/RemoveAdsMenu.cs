/*
 * Shows the remove-ads screen as a static singleton. Activate(true) loads and instantiates a
 * prefab, sets the game state to REMOVE_ADS, hooks an empty per-frame handler and the close-all
 * event, and starts a coroutine that wires the buttons one frame later. Activate(false) unhooks
 * all of these and destroys the instance, and both paths pass the flag on to Back. Back returns to
 * LevelMenu and the remove button opens StoreMenu; each logs an analytics event and deactivates
 * this menu before the next menu is activated.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Swatches.Menu
{	
	public static class RemoveAdsMenu
	{		
		/// <summary>
		/// Raised when the back path runs; Clear drops every subscriber when it destroys the
		/// instance, so listeners must subscribe again after each activation.
		/// </summary>
		public static event TriggerEventHandler TriggerBackEvent;
		
		public delegate void TriggerEventHandler();
		

		private static GameObject s_prefab;
		/// <summary>
		/// After DestroyImmediate, Unity's overloaded == makes this compare equal to null, so the
		/// next InstacePrefab builds a fresh copy.
		/// </summary>
		private static GameObject s_instance;
		private static bool s_isActive;
		private static string s_prefabString = "GUI/RemoveAds";
		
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
				// Removing before adding keeps Update subscribed only once, even if Activate(true)
				// runs twice in a row.
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);
				InstacePrefab();
				SwatchesGame.CurrentState = SwatchesGame.State.REMOVE_ADS;
	            CoroutineManager.StartCoroutine(RegisterButtons());
				SwatchesGame.TriggerCloseAll += Deactivate;
            }
			else {
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			s_isActive = p_value;
			// Back gets the same flag, so the shared back control is shown and hidden together
			// with this menu.
			Back.Activate(p_value);
		}
		
		public static bool IsActive {
			get {return s_isActive;}
		}
		
		private static void Clear(){
			// With no live instance, the listeners on TriggerBackEvent are left in place.
			if (s_instance == null) { return; }
			TriggerBackEvent = null;
			UnityEngine.Object.DestroyImmediate(s_instance);
		}
		
		/// <summary>
		/// Instaces the prefab.
		/// </summary>
		private static void InstacePrefab(){
			// The prefab asset is loaded once and kept across activations; only the instance is
			// rebuilt.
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
		/// Triggers the back event.
		/// </summary>
		private static void TriggerBack(){
			Flurry.LogEvent("remove ads CANCELED");
			if (TriggerBackEvent != null) { TriggerBackEvent(); }
			// Deactivating first removes this menu's handlers and prefab before LevelMenu is
			// activated.
			Activate(false);
			LevelMenu.Activate(true);
		}
		
		/// <summary>
		/// Triggers the store.
		/// </summary>
		private static void TriggerRemoveAds(){
			Flurry.LogEvent("remove ads OK");
			Activate(false);
			StoreMenu.Activate(true);
		}
		
		/// <summary>
		/// Registers the buttons.
		/// </summary>
		/// <returns>
		/// The buttons.
		/// </returns>
		private static IEnumerator RegisterButtons(){
			
			// Lookups run at the end of the frame in which Activate instantiated the prefab.
			yield return new WaitForEndOfFrame();
			
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger += TriggerBack;
			
			GUIHit removeButton = ObjectRegister.Get<GUIHit>("removeAds.removeButton");
			removeButton.Trigger += TriggerRemoveAds;
			
		}
		
		/// <summary>
		/// Unregisters the buttons.
		/// </summary>
		private static void UnregisterButtons(){
			
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger -= TriggerBack;
			
			GUIHit removeButton = ObjectRegister.Get<GUIHit>("removeAds.removeButton");
			removeButton.Trigger -= TriggerRemoveAds;
		}
		
	}
}
