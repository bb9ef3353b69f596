/*
 * Shows or hides a shared back-button overlay loaded from resources, and ties a backward sound to
 * its "back.button" trigger. Other menus call Activate with their own state, so the overlay lives
 * exactly as long as the calling menu.
 */
using UnityEngine;


namespace Swatches.Menu
{
	public static class Back
	{
		private static GameObject s_prefab;
		private static GameObject s_instance;

		private static GUIHit.TriggerEventHandler triggerDelegate;
		private static GUIHit.TriggerEventHandler bp;

		private static string s_prefabString = "GUI/Back";

		public static void Activate( bool p_value )
		{
			// The sound handler is made once and reused, so the -= before += removes that same
			// delegate and the button keeps a single subscription however often Activate runs.
			if ( null==triggerDelegate )
				triggerDelegate = delegate ()
				{
					SwatchesGame.PlayBackwardSound();
				};

			if ( p_value )
			{
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;

				InstacePrefab();
				GUIHit btn = ObjectRegister.Get<GUIHit>( "back.button" );
				btn.Trigger -= triggerDelegate;
				btn.Trigger += triggerDelegate;
			}
			else
			{
				GUIHit btn = ObjectRegister.Get<GUIHit>( "back.button" );
				if ( btn != null )
					btn.Trigger -= triggerDelegate;
				
				SwatchesGame.Updating -= Update;
				Clear();
			}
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
	}
}
