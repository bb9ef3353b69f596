/*
 * Shows and hides a help/options menu built from a prefab loaded from Resources. Activating
 * creates one instance, sets the game state, hooks the per-frame update and the close-all event,
 * and attaches button handlers a frame later. Deactivating unhooks these, detaches the handlers
 * and destroys the instance. The buttons log an event, then open the color wheel, replay the
 * tutorial through LevelMenu, or open a help URL.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Swatches.Menu
{
	public static class HelpOptions
	{

		private static GameObject
			s_prefab,
			s_instance,
			s_soundEffectsX,
			s_colorBlindX,
			s_portraitX,
			s_landscapeX;

		private static string
			s_prefabString = "GUI/HelpOptions";


		public static void Deactivate() 
		{
			Activate(false);
		}


		public static void Activate(bool p_value)
		{
			if(p_value)
			{
				// Removing before adding keeps each handler hooked once even if Activate(true)
				// runs twice.
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;

				InstacePrefab();
				Fill();

				SwatchesGame.CurrentState = SwatchesGame.State.HELP_OPTIONS;
				CoroutineManager.StartCoroutine(RegisterButtons());
				SwatchesGame.TriggerCloseAll -= Deactivate;
				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else
			{
				SwatchesGame.Updating -= Update;
				// Handlers are detached while the instance still exists, before Clear destroys it.
				UnregisterButtons();
				Clear();

				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
		
			// Back gets the same flag on both paths, so it is switched on and off with this menu.
			Back.Activate(p_value);
		}


		private static void Clear()
		{
			// With no instance there is nothing to clear, so a repeated Deactivate stops here.
			if(s_instance == null) {
				return;
			}


			s_soundEffectsX = null;
			s_colorBlindX = null;

			// After destruction Unity's overloaded null check treats s_instance as null, so the
			// next activation instantiates a fresh copy.
			GameObject.DestroyImmediate(s_instance);
		}



		private static void InstacePrefab()
		{
			// The prefab is loaded once and cached across activations.
			if(s_prefab == null) {
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			}
			if(s_instance == null) {
				s_instance = GameObject.Instantiate(s_prefab) as GameObject;
			}
		}


		private static void Update()
		{

		}



		private static void Fill()
		{

		}





		private static IEnumerator RegisterButtons()
		{
			// Button lookups wait until the end of the frame in which the prefab was instantiated.
			// Handlers are removed before they are added, so a second activation hooks each once.
			yield return new WaitForEndOfFrame();
			UnregisterButtons();

			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger += LevelMenu.CloseHelpOptions;

			GUIHit colorWheelButton = ObjectRegister.Get<GUIHit>("helpOptions.colorWheelButton");
			colorWheelButton.Trigger += TriggerColorWheel;

			GUIHit tutorialButton = ObjectRegister.Get<GUIHit>("helpOptions.tutorialButton");
			tutorialButton.Trigger += TriggerTutorial;
			
			GUIHit helpOnlineButton = ObjectRegister.Get<GUIHit>("helpOptions.helpOnlineButton");
			helpOnlineButton.Trigger += TriggerHelpOnline;
		}



		private static void TriggerColorWheel()
		{
			Flurry.LogEvent("looked at color wheel");

			// This menu closes before the color wheel opens.
			Activate(false);
			ColorWheel.Activate(true);
		}

		private static void TriggerHelpOnline()
		{
			Flurry.LogEvent("visited online help");
			Application.OpenURL(GameGlobals.TwitterHelpURL);
		}

		private static void TriggerTutorial()
		{
			Flurry.LogEvent("rewatched tutorial");

			LevelMenu.CloseHelpOptions();
			LevelMenu.TriggerTutorial();
		}




		private static void UnregisterButtons()
		{
			// Removing a handler that was never added changes nothing, so this also runs safely
			// before the first registration.
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger -= LevelMenu.CloseHelpOptions;
			
			GUIHit colorWheelButton = ObjectRegister.Get<GUIHit>("helpOptions.colorWheelButton");
			colorWheelButton.Trigger -= TriggerColorWheel;

			GUIHit tutorialButton = ObjectRegister.Get<GUIHit>("helpOptions.tutorialButton");
			tutorialButton.Trigger -= TriggerTutorial;

			GUIHit helpOnlineButton = ObjectRegister.Get<GUIHit>("helpOptions.helpOnlineButton");
			helpOnlineButton.Trigger -= TriggerHelpOnline;
		}
	}
}
