/*
 * Shows an overlay with a title and body text, dismissed by either the back button or a tap on its
 * shadow area. Activate(true) hooks Update into SwatchesGame.Updating, creates the overlay once,
 * sets the OVERLAY state and binds both buttons at the end of the frame. Activate(false) unbinds
 * them, destroys the overlay and leaves the close-all event. Callers fill the overlay through
 * SetText and can listen on TriggerBackEvent, which fires when either button dismisses it and is
 * cleared when it is destroyed.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu {
public static class OverlayMenu
{
    private static GameObject s_prefab		= null;
    private static GameObject s_instance	= null;

    private static string s_prefabString    = "GUI/Overlay";
	
	// events
	public delegate void TriggerEventHandler();
	/// <summary>
	/// Fired when a button dismisses the overlay, before it is destroyed; Clear empties it, so
	/// listeners last for one opening.
	/// </summary>
	public static event TriggerEventHandler TriggerBackEvent;
    
    //========================================================
	// Deactivate
	//========================================================
    public static void Deactivate() 
    {
        Activate(false);
    }

    //========================================================
	// Activate
	//========================================================
    public static void Activate(bool p_value) 
    {
        if(p_value)
        {
            SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
            // Remove-then-add keeps one Update subscription however often Activate(true) is
            // called.
            SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);

            InstacePrefab();
			SwatchesGame.CurrentState = SwatchesGame.State.OVERLAY;
            CoroutineManager.StartCoroutine(RegisterButtons());

			// Lets a global close-all request remove the overlay through Deactivate, once however
			// often it is activated.
			SwatchesGame.TriggerCloseAll -= new SwatchesGame.TriggerEventHandler(Deactivate);
			SwatchesGame.TriggerCloseAll += new SwatchesGame.TriggerEventHandler(Deactivate);
		}
        else 
        {
            SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);

			UnregisterButtons();
			Clear();

			SwatchesGame.TriggerCloseAll -= new SwatchesGame.TriggerEventHandler(Deactivate);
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

        TriggerBackEvent = null;

        // The field is not reset, but Unity's overloaded null check treats the destroyed object as
        // null, so InstacePrefab builds a new one next time.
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
    }

    //========================================================
	// SetText
	//========================================================
    public static void SetText(string p_title, string p_text) 
    {
        // Both text objects are looked up by name on every call and nothing is cached, so the call
        // reaches whatever objects are registered under those names at that moment.
        TextMesh t = ObjectRegister.Get<TextMesh>("overlay.title");
		t.text = p_title;
        
        t = ObjectRegister.Get<TextMesh>("overlay.text");
		t.text = p_text;
    }
    //========================================================
	// trigger handler: TriggerBack
	//========================================================
	private static void TriggerBack() 
    {
		// send event
		if (TriggerBackEvent != null) {
			// Listeners run before Activate(false) because Clear sets the event to null.
			TriggerBackEvent();
		}

		// No other screen is opened here; closing the overlay is all that the back action does.
		Activate(false);
	}

    //========================================================
	// RegisterButtons
	//========================================================
    private static IEnumerator RegisterButtons() 
    {
        // wait for end of frame; handlers left by an earlier activation are removed first
        yield return new WaitForEndOfFrame();
		UnregisterButtons();
		
		// back button
		GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
		backButton.Trigger += new GUIHit.TriggerEventHandler(TriggerBack);

        // shadow button
        GUIHit shadowButton = ObjectRegister.Get<GUIHit>("overlay.shadowButton");
        // The shadow area uses the same TriggerBack, so tapping it and pressing back both notify
        // listeners and close the overlay.
        shadowButton.Trigger += new GUIHit.TriggerEventHandler(TriggerBack);
    }

    //========================================================
	// UnregisterButtons
	//========================================================
    private static void UnregisterButtons()
    {
		// back button
		GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
		backButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerBack);

        // shadow button
        GUIHit shadowButton = ObjectRegister.Get<GUIHit>("overlay.shadowButton");
        shadowButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerBack);
    }
}
} // namespace
