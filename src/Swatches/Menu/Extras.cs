/*
 * Shows or hides the extras screen from its resource prefab, keeping an empty Updating hook while
 * it is shown; it sets no game state and wires no buttons.
 */
using UnityEngine;

namespace Swatches.Menu
{
	public static class Extras
	{
		private static GameObject s_prefab;
		private static GameObject s_instance;

		private static string s_prefabString = "GUI/Extras";

		public static void Activate( bool p_value )
		{
			if ( p_value )
			{
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;

				InstacePrefab();
			}
			else
			{
				SwatchesGame.Updating -= Update;
				Clear();
			}
		}

		private static void Clear()
		{
			// A destroyed instance compares equal to null under Unity's ==, so a repeat clear is
			// skipped and the next show creates a fresh instance.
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
