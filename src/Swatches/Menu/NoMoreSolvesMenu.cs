/*
 * Shows a prompt from a Resources prefab, with a countdown to local midnight that is rewritten
 * every frame while the prompt is open. Activate(true) hooks Update into SwatchesGame.Updating,
 * creates the prompt once, sets the game state and binds the ok and get-more buttons at the end of
 * the frame. Activate(false) undoes each step and destroys the prompt. The ok button hands control
 * to LevelMenu.CloseNoMoreSolves, while get-more closes the level screen and this prompt and opens
 * the store. The shared Back control is left untouched.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu {
public static class NoMoreSolvesMenu
{
    private static GameObject s_prefab		= null;
    private static GameObject s_instance	= null;

    private static bool s_isActive			= false;

    private static string s_prefabString    = "GUI/NoMoreSolves";

    /// <summary>
    /// Looked up lazily from the instance by UpdateRechargeText and reset in Clear, since the text
    /// it points at is destroyed with the instance.
    /// </summary>
    private static TextMesh s_rechargeText  = null;
    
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
            SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
            // Remove-then-add keeps a single per-frame subscription even if the prompt is
            // activated twice.
            SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);

            InstacePrefab();
			SwatchesGame.CurrentState = SwatchesGame.State.NO_MORE_SOLVES;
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

        s_rechargeText = null;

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
    private static void Update()
    {
        // Runs once per Updating event, so the countdown text is recomputed from the clock every
        // frame while the prompt is open.
        UpdateRechargeText();
    }

    //========================================================
    // UpdateRechargeText
    //========================================================
    private static void UpdateRechargeText()
    {
        if(s_rechargeText == null) {
            s_rechargeText = ObjectRegister.Get<TextMesh>("noMoreSolves.rechargeTimeText");
        }

        // If the lookup still finds nothing, this frame writes no text, and the lookup is retried
        // on the next Update.
        if(s_rechargeText == null) {
            return;
        }

        // DateTime.Now is local time, so the countdown ends at the device's local midnight.
        System.DateTime t = System.DateTime.Now;

        // Counts down to the next local midnight. Example at 10:15:20: 14, 45 and 40 become "13
        // hours 44 mins and 40 secs" after the borrows; a full 60 rolls over to 0 and borrows
        // nothing.
        int hours = 24 - t.Hour;
        int mins = 60 - t.Minute;
        int secs = 60 - t.Second;
        if(secs < 60) {
            mins--;
        } else {
            secs = 0;
        }

        // More cases: at 10:00:00 both remainders are a full 60, so nothing borrows and the text
        // reads 14 hours 0 mins and 0 secs; at 23:59:59 the values 1, 1, 1 borrow down to 0 hours
        // 0 mins and 1 secs.
        if(mins < 60) {
            hours--;
        } else {
            mins = 0;
        }

        s_rechargeText.text = string.Format("{0} hours {1} mins and {2} secs", hours, mins, secs);
    }

    //========================================================
	// trigger handler: TriggerStore
	//========================================================
	private static void TriggerStore()
    {
        // close level
		LevelMenu.Activate(false);

        // close this
		Activate(false);

        // open Store
		StoreMenu.Activate(true);
		
		// The sound plays after the three screen switches: level screen off, this prompt off,
		// store on.
		SwatchesGame.PlayForwardSound();
	}

    //========================================================
	// RegisterButtons
	//========================================================
    private static IEnumerator RegisterButtons() {
        // wait for end of frame
        yield return new WaitForEndOfFrame();
		
        // cancel button
        GUIHit okButton = ObjectRegister.Get<GUIHit>("noMoreSolves.okButton");
        // The ok button is handled by LevelMenu rather than here, so closing the prompt from that
        // button goes through LevelMenu.CloseNoMoreSolves.
        okButton.Trigger += new GUIHit.TriggerEventHandler(LevelMenu.CloseNoMoreSolves);

        // get more button
        GUIHit getMoreButton = ObjectRegister.Get<GUIHit>("noMoreSolves.getMore");
        getMoreButton.Trigger += new GUIHit.TriggerEventHandler(TriggerStore);
    }

    //========================================================
	// UnregisterButtons
	//========================================================
    private static void UnregisterButtons() 
    {
		// cancel button
		GUIHit cancelButton = ObjectRegister.Get<GUIHit>("noMoreSolves.okButton");
		// Must name the same handler as RegisterButtons; removing a delegate that is not bound
		// leaves the event unchanged.
		cancelButton.Trigger -= new GUIHit.TriggerEventHandler(LevelMenu.CloseNoMoreSolves);

		// get more button
		GUIHit getMoreButton = ObjectRegister.Get<GUIHit>("noMoreSolves.getMore");
		getMoreButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerStore);
    }
}
} // namespace
