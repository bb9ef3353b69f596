/*
 * Runs a prompt screen built from a Resources prefab that offers to move on to the store or to go
 * back. Activate(true) hooks Update into the per-frame Updating event, creates the screen once,
 * sets the game state and binds three buttons at the end of the frame. Activate(false) unbinds
 * them, destroys the screen, clears outside listeners and leaves the close-all event. The back and
 * no buttons share one handler, which sends the player to the splash or groups screen depending on
 * previousState, while the go button opens the store; each choice logs an event.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu {
public static class NewLevelsMenu
{
    private static GameObject s_prefab		= null;
    private static GameObject s_instance	= null;

    private static bool s_isActive			= false;

    private static string s_prefabString    = "GUI/NewLevels";
	
	// events
	public delegate void TriggerEventHandler();
	public static event TriggerEventHandler TriggerBackEvent;
	
	/// <summary>
	/// Public, and read here only by TriggerBack: SPLASH returns to the splash menu, and every
	/// other value returns to the groups menu.
	/// </summary>
	public static SwatchesGame.State previousState;
    
    //========================================================
	// Deactivate
	//========================================================
    public static void Deactivate() {
        Activate(false);
    }

    //========================================================
	// Activate
	//========================================================
    public static void Activate(bool p_value) {
        if(p_value) {
            // Remove-then-add keeps a single Update subscription across repeated activations.
            SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
            SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);

            InstacePrefab();
			SwatchesGame.CurrentState = SwatchesGame.State.NEW_LEVELS;
            CoroutineManager.StartCoroutine(RegisterButtons());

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

        // Listeners are dropped with the screen, so callers that want the back notification must
        // subscribe after each opening. A destroyed instance compares equal to null in Unity, so
        // the next InstacePrefab creates a fresh copy.
        TriggerBackEvent = null;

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
        Flurry.LogEvent("new levels CANCELED");
        
		// send event
		if (TriggerBackEvent != null) {
			// Fired before Activate(false) because deactivation clears the event.
			TriggerBackEvent();
		}

		Activate(false);
        // Example: opened with previousState set to SPLASH, going back reopens SplashMenu; opened
        // with GROUPS or any other state, it opens GroupsMenu.
        if(previousState == SwatchesGame.State.SPLASH){
			SplashMenu.Activate(true);	
		}else{
			GroupsMenu.Activate(true);
		}
	}

    //========================================================
	// trigger handler: TriggerNewLevels
	//========================================================
	private static void TriggerNewLevels() {
        Flurry.LogEvent("new levels OK");
        
		// Closes this screen, unbinding its buttons, before the store is opened.
		Activate(false);
		StoreMenu.Activate(true);
	}

    //========================================================
	// RegisterButtons
	//========================================================
    private static IEnumerator RegisterButtons() {
        // wait for end of frame
        yield return new WaitForEndOfFrame();
		
		// back button
		GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
		// The no button below is bound to this same TriggerBack, so declining and backing out
		// behave identically.
		backButton.Trigger += new GUIHit.TriggerEventHandler(TriggerBack);
		
        GUIHit goButton = ObjectRegister.Get<GUIHit>("newLevels.goButton");
        goButton.Trigger += new GUIHit.TriggerEventHandler(TriggerNewLevels);

        GUIHit noButton = ObjectRegister.Get<GUIHit>("newLevels.noButton");
        noButton.Trigger += new GUIHit.TriggerEventHandler(TriggerBack);
    }

    //========================================================
	// UnregisterButtons
	//========================================================
    private static void UnregisterButtons() {
		// back button
		GUIHit  backButton = ObjectRegister.Get<GUIHit>("back.button");
		backButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerBack);

		GUIHit  goButton = ObjectRegister.Get<GUIHit>("newLevels.goButton");
		goButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerNewLevels);

		GUIHit  noButton = ObjectRegister.Get<GUIHit>("newLevels.noButton");
		// Each removal mirrors one addition in RegisterButtons; removing a handler that is not
		// bound leaves the event unchanged.
		noButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerBack);
    }
}
} // namespace
