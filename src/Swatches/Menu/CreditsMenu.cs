/*
 * Shows the credits screen, logs an analytics event for it and sets the game state to credits. It
 * closes through the back button, through a tap that misses every hit area, or through the global
 * close-all event. The first two routes go on to the options menu. Activate(false) removes each
 * handler it added and destroys the instance, and both directions toggle the shared back overlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Swatches.Menu
{
	public static class CreditsMenu
	{
		private static GameObject s_prefab;
		private static GameObject s_instance;
		private static GameObject s_soundEffectsX;

		private static string s_prefabString = "GUI/Credits";

		public static void Deactivate()
		{
			Activate( false );
		}

		public static void Activate( bool p_value )
		{
			if( p_value )
			{
				Flurry.LogEvent( "watched credits" );
				// Removing before adding keeps a single Update subscription if Activate(true) runs
				// twice.
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;

				InstacePrefab();
				SwatchesGame.CurrentState = SwatchesGame.State.CREDITS;
				CoroutineManager.StartCoroutine( RegisterButtons() );
				SwatchesGame.TriggerCloseAll += Deactivate;
				GUIHit.TriggerMissedAll += CloseCredits;
			}
			else
			{
				SwatchesGame.Updating -= Update;
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
				GUIHit.TriggerMissedAll -= CloseCredits;
			}
			Back.Activate( p_value );
		}

		private static void Clear()
		{
			if ( s_instance == null )
				return;
			GameObject.DestroyImmediate( s_instance );
		}

		private static void InstacePrefab()
		{
			if ( s_prefab == null )
				s_prefab = Resources.Load( s_prefabString ) as GameObject;
			if ( s_instance == null )
				s_instance = Object.Instantiate( s_prefab ) as GameObject;
		}

		private static void Update()
		{
		}

		private static IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();
			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger += CloseCredits;
		}

		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger -= CloseCredits;
		}

		public static void CloseCredits()
		{
			Activate( false );
			OptionsMenu.Activate( true );
		}
	}
}
