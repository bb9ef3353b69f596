using System;
using System.Collections;
using UnityEngine;

namespace Swatches.Menu
{	
	/// <summary>
	/// Static controller for the rate prompt. At most one instance of its prefab exists at a time:
	/// Activate(true) creates it and Activate(false) destroys it.
	/// </summary>
	public static class RateThisAppMenu
	{		
		public static event TriggerEventHandler TriggerBackEvent;
		public delegate void TriggerEventHandler();
		
		private static GameObject s_prefab;
		private static GameObject s_instance;
		private static bool s_isActive;
		private static string s_prefabString = "GUI/RateThisAppAndroid";
		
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
				// Removing before adding keeps a single Update subscription when Activate(true)
				// runs twice. Handlers built from the same static method compare equal.
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);
				InstacePrefab();
				SwatchesGame.CurrentState = SwatchesGame.State.RATE_THIS_APP;
	            CoroutineManager.StartCoroutine(RegisterButtons());
				SwatchesGame.TriggerCloseAll -= Deactivate;
				SwatchesGame.TriggerCloseAll += Deactivate;
            }
			else {
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				// Buttons are unhooked before Clear destroys the instance that holds them.
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			s_isActive = p_value;
			// The shared back control is shown and hidden together with this menu.
			Back.Activate(p_value);
		}
		
		public static bool IsActive {
			get {return s_isActive;}
		}
		
		private static void Clear(){
			if (s_instance == null) { return; }
			// Subscribers are dropped on every close, so listeners must subscribe again after each
			// Activate(true).
			TriggerBackEvent = null;
			// Unity reports the destroyed object as null, so the next InstacePrefab call makes a
			// fresh instance.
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
		/// Triggers the back event.
		/// </summary>
		private static void TriggerBack(){
			Flurry.LogEvent("rate app CANCELED");
			// Listeners run before Activate(false), because Clear discards them.
			if (TriggerBackEvent != null) { TriggerBackEvent(); }
			Activate(false);
			LevelMenu.Activate(true);
		}
		
		private static string RateThisAppURL{
			get {
				// The market scheme opens the store app on Android rather than a browser.
				return "market://details?id=com.mitara.blendoku";
			}
		}
		
		/// <summary>
		/// Triggers the rate this app.
		/// </summary>
		private static void TriggerRateThisApp(){
			Flurry.LogEvent("rate app OK");
			Application.OpenURL(RateThisAppURL);
			Activate(false);
			LevelMenu.Activate(true);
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
			
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger += TriggerBack;
			
			GUIHit rateButton = ObjectRegister.Get<GUIHit>("rateThisApp.rateButton");
			rateButton.Trigger += TriggerRateThisApp;
			
			GUIHit noButton = ObjectRegister.Get<GUIHit>("rateThisApp.noButton");
			noButton.Trigger += TriggerBack;
			
		}
		
		/// <summary>
		/// Unregisters the buttons.
		/// </summary>
		private static void UnregisterButtons(){
			
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger -= TriggerBack;
			
			GUIHit rateButton = ObjectRegister.Get<GUIHit>("rateThisApp.rateButton");
			rateButton.Trigger -= TriggerRateThisApp;
			
			GUIHit noButton = ObjectRegister.Get<GUIHit>("rateThisApp.noButton");
			noButton.Trigger -= TriggerBack;
		}
		
	}
}
