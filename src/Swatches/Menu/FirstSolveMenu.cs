/*
 * Shows a first-solve notice whose ok button hands control to LevelMenu.CloseFirstSolve.
 * Activate(true) creates the instance, sets the first-solve game state and joins the close-all
 * event; after a frame, it binds the button. Activate(false) reverses each of these steps. Unlike
 * the other menus here, it does not show the shared back button.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu
{
	public static class FirstSolveMenu
	{
		private static GameObject s_prefab;
		private static GameObject s_instance;

		private static bool s_isActive = false;

		private static string s_prefabString = "GUI/FirstSolve";

		public static void Deactivate()
		{
			Activate( false );
		}

		public static void Activate( bool p_value )
		{
			if ( p_value )
			{
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;

				InstacePrefab();
				SwatchesGame.CurrentState = SwatchesGame.State.FIRST_SOLVE;
				CoroutineManager.StartCoroutine( RegisterButtons() );
				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else
			{
				SwatchesGame.Updating -= Update;
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			// Updated in both directions, so IsActive mirrors the last Activate call.
			s_isActive = p_value;
		}

		public static bool IsActive
		{
			get { return s_isActive; }
		}

		private static void Clear()
		{
			if ( s_instance == null )
				return;
			GameObject.DestroyImmediate( s_instance );
		}

		private static TextMesh s_rechargeText;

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
			// Waits until the end of the frame in which the instance was created before looking up
			// "firstSolve.okButton".
			yield return new WaitForEndOfFrame();
			GUIHit okButton = ObjectRegister.Get<GUIHit>( "firstSolve.okButton" );
			okButton.Trigger += LevelMenu.CloseFirstSolve;
		}

		private static void UnregisterButtons()
		{
			GUIHit okButton = ObjectRegister.Get<GUIHit>( "firstSolve.okButton" );
			okButton.Trigger -= LevelMenu.CloseFirstSolve;
		}
	}
}
