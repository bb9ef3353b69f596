/*
 * Opens and closes a color wheel screen loaded from resources, sets the game state to it and shows
 * the shared back button alongside it. Button hookup runs in a coroutine one frame later. Back
 * returns to the help options screen, and the global close-all event also tears the screen down.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu
{
	public static class ColorWheel
	{
		private static GameObject s_prefab;
		private static GameObject s_instance;

		private static string s_prefabString = "GUI/ColorWheel";

		public static void Deactivate()
		{
			Activate( false );
		}

		public static void Activate( bool p_value )
		{
			if ( p_value )
			{
				InstacePrefab();
				SwatchesGame.CurrentState = SwatchesGame.State.COLOR_WHEEL;
				CoroutineManager.StartCoroutine( RegisterButtons() );
				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else
			{
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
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

		private static IEnumerator RegisterButtons()
		{
			// Defers the "back.button" lookup to the end of the frame in which the prefab was
			// instantiated.
			yield return new WaitForEndOfFrame();
			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger += TriggerBack;
		}

		private static void TriggerBack()
		{
			Activate( false );
			HelpOptions.Activate(true);
		}

		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger -= TriggerBack;
		}
	}
}
