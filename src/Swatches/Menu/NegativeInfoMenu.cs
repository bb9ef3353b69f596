/*
 * Runs one info screen built from a prefab in Resources, whose back button returns the game to the
 * splash menu. Activate(true) hooks a per-frame Update into SwatchesGame.Updating, creates the
 * screen once, sets the game state and wires the back button at the end of the frame from a
 * coroutine. Activate(false) unwires the button, destroys the screen and drops outside listeners.
 * The loaded prefab stays cached across visits, while the instance lives only while the screen is
 * open, and the shared Back control is switched along with the active flag.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu {
public static class NegativeInfoMenu
{
    /// <summary>
    /// Cached after the first load and kept after the screen closes, so later openings only
    /// instantiate.
    /// </summary>
    private static GameObject s_prefab		= null;
    private static GameObject s_instance	= null;

    private static bool s_isActive			= false;
    
    private static string s_prefabString    = "GUI/NegativeInfo";
	
	// events
	public delegate void TriggerEventHandler();
	public static event TriggerEventHandler TriggerBackEvent;
    
    //========================================================
	// Deactivate
	//========================================================
    public static void Deactivate() {
        // Parameterless wrapper so that closing can be subscribed to TriggerCloseAll, whose
        // handlers take no arguments.
        Activate(false);
    }
    
    //========================================================
	// Activate
	//========================================================
    public static void Activate(bool p_value) {
        if(p_value) {
            // Removing before adding keeps exactly one Update subscription when Activate(true) is
            // called again while the screen is already open.
            SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
            SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);

            InstacePrefab();
			SwatchesGame.CurrentState = SwatchesGame.State.NEGATIVE_INFO;
            CoroutineManager.StartCoroutine(RegisterButtons());

			// Lets a global close-all request shut this screen through Deactivate, once however
			// often it is activated.
			SwatchesGame.TriggerCloseAll -= new SwatchesGame.TriggerEventHandler(Deactivate);
			SwatchesGame.TriggerCloseAll += new SwatchesGame.TriggerEventHandler(Deactivate);
		}
        else {
            SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);

			UnregisterButtons();
			Clear();

			SwatchesGame.TriggerCloseAll -= new SwatchesGame.TriggerEventHandler(Deactivate);
		}

		s_isActive = p_value;
		Back.Activate(p_value);
    }

    //========================================================
	// IsActive
	//========================================================
    public static bool IsActive
    {
        get {
            return s_isActive;
        }
    }

    //========================================================
    // Clear
    //========================================================
    private static void Clear()
    {
        if(s_instance == null) {
            return;
        }

        // Outside listeners are dropped with the screen, so each opener has to subscribe again
        // after every Activate(true).
        TriggerBackEvent = null;

        // The field is not reset, but Unity's overloaded null check treats a destroyed object as
        // null, so InstacePrefab makes a new copy on the next opening.
        Object.DestroyImmediate(s_instance);
    }

    //========================================================
    // InstacePrefab
    //========================================================
    private static void InstacePrefab()
    {
        if(s_prefab == null) {
            s_prefab = Resources.Load(s_prefabString) as GameObject;
        }

        if(s_instance == null) {
            s_instance = Object.Instantiate(s_prefab) as GameObject;
        }
    }

    //========================================================
    // Update
    //========================================================
    private static void Update() {
    }

    //========================================================
	// trigger handler: TriggerBack
	//========================================================
	private static void TriggerBack() {
		// send event
		if (TriggerBackEvent != null) {
			// Listeners run before Activate(false), because Clear wipes the event during
			// deactivation.
			TriggerBackEvent();
		}

		Activate(false);
        SplashMenu.Activate(true);
	}

    //========================================================
	// RegisterButtons
	//========================================================
    private static IEnumerator RegisterButtons() {
        // wait for end of frame; a handler left by an earlier activation is removed first
        yield return new WaitForEndOfFrame();
		UnregisterButtons();
		
		// back button
		GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
		backButton.Trigger += new GUIHit.TriggerEventHandler(TriggerBack);
    }

    //========================================================
	// UnregisterButtons
	//========================================================
    private static void UnregisterButtons() {
		// back button
		GUIHit  backButton = ObjectRegister.Get<GUIHit>("back.button");
		// Removing a handler that was never added leaves the event unchanged, which lets both
		// deactivation and the coroutine call this without checking what is bound.
		backButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerBack);
    }
}
} // namespace
