/*
 * Runs the options screen: it loads a Resources prefab once, shows a version string, and remembers
 * which screen opened it so that closing can return there. While the screen is open, a per-frame
 * Update keeps four check-mark objects in step with the sound, color-blind, portrait and landscape
 * settings in UserData. The button handlers flip those settings, open the credits or sync screens,
 * open web pages, or post a debug log. Buttons are bound by a coroutine at the end of the frame
 * after Activate(true), and are unbound in Activate(false) before the instance is destroyed. Two
 * static flags guard the debug upload against overlapping or repeated sends.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu {
public static class OptionsMenu
{
    private static GameObject s_prefab		    = null;
    private static GameObject s_instance	    = null;

	/// <summary>
	/// Cached check-mark objects, found by name in Update; each is shown while its UserData flag is
	/// true.
	/// </summary>
	private static GameObject s_soundEffectsX	= null;
	private static GameObject s_colorBlindX	    = null;
	private static GameObject s_portraitX	    = null;
	private static GameObject s_landscapeX	    = null;
	
    private static string s_prefabString        = "GUI/Options";

    /// <summary>
    /// True while SendDebugWorker is running; SendDebug ignores presses during that time.
    /// </summary>
    private static bool s_sendingDebug          = false;
    /// <summary>
    /// Set when a send starts and cleared when it fails or the screen is reopened, so one
    /// successful upload is allowed per visit.
    /// </summary>
    private static bool s_hasSentDebug          = false;

	/// <summary>
	/// The screen that opened options, read by CloseOptions to decide where back leads.
	/// </summary>
	private static SwatchesGame.State s_returnState;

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
            SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);

            InstacePrefab();
            Fill();
            
            Flurry.LogEvent("Options");
            
			// Must run before CurrentState is overwritten with OPTIONS below. Only LEVEL, SPLASH,
			// GROUPS and LEVELS are recorded; when options is opened from any other state,
			// s_returnState keeps the value from the previous visit, and CloseOptions acts on
			// that.
			switch(SwatchesGame.CurrentState){
				case SwatchesGame.State.LEVEL:
					s_returnState = SwatchesGame.State.LEVEL;
					break;
				case SwatchesGame.State.SPLASH:
					s_returnState = SwatchesGame.State.SPLASH;
					break;
				case SwatchesGame.State.GROUPS:
					s_returnState = SwatchesGame.State.GROUPS;
					break;
				case SwatchesGame.State.LEVELS:
					s_returnState = SwatchesGame.State.LEVELS;
					break;
			}
			// Each visit allows one fresh debug upload.
			s_hasSentDebug = false;
			
			SwatchesGame.CurrentState = SwatchesGame.State.OPTIONS;
            CoroutineManager.StartCoroutine(RegisterButtons());

			SwatchesGame.TriggerCloseAll += new SwatchesGame.TriggerEventHandler(Deactivate);
		}
        else {
            SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);

			UnregisterButtons();
			Clear();

              SwatchesGame.TriggerCloseAll -= new SwatchesGame.TriggerEventHandler(Deactivate);
        }
        
       // The shared Back control is switched on and off together with this screen.
       Back.Activate(p_value);
    }

    //========================================================
	// trigger handler: SendDebug
	//========================================================
	private static void SendDebug() {
		// A send is still in progress, so the press is dropped and a second upload is not started.
		if ( s_sendingDebug ) {
			return;
		}

		// Reached only after a successful send this visit, because the in-progress case returned
		// above, so the status line reports it instead of uploading again.
		if ( s_hasSentDebug ) {
			TextMesh output = ObjectRegister.Get<TextMesh>("options.UDIDText");
			if(output != null){
				output.gameObject.SetActiveRecursively(true);
				output.text = "already sent";
			}
		}
		else {
			CoroutineManager.StartCoroutine(SendDebugWorker());
		}
	}

    //========================================================
	// SendDebugWorker
	//========================================================
	private static IEnumerator SendDebugWorker() {
		// Both flags are set before the first yield, so presses arriving during the wait or the
		// request hit the guards in SendDebug.
		s_sendingDebug = true;
		s_hasSentDebug = true;

		TextMesh output = ObjectRegister.Get<TextMesh>("options.UDIDText");
		TextMesh outputError = ObjectRegister.Get<TextMesh>("options.SyncIDText");
		
		if(outputError != null){
			outputError.gameObject.SetActiveRecursively(true);
			outputError.text = string.Empty;
		}
				
		if(output != null){
			output.gameObject.SetActiveRecursively(true);
			output.text = "sending...";
		}
		
		// Yielding here lets the cleared text and the "sending..." text show for a few frames
		// before the log is gathered and the request is built.
		yield return new WaitForSeconds(0.1f);
		
		WWWForm form = new WWWForm();
		
		// The form carries the device id, the sync id and the log text under three fixed field
		// names.
		form.AddField("blendoku_UID", DataSecurity.DeviceID);
		form.AddField("blendoku_SID", DataSecurity.SyncID);
		
		string log = AndroidDebug.GetLog();
		
		form.AddField("blendoku_Data", log);
		
		// The using block disposes the request once its result has been read; the yield below
		// resumes only when the request has finished, with either a response or an error.
		using (WWW www = new WWW ("http://game-server.example/GameServer/sendDebugLog.php", form)) {
			// wait for connection
			yield return www;
			
			// output
			if(output != null){
				// An empty error means success, and the server's reply text is shown as the code.
				// On error the message is shown and s_hasSentDebug is cleared, so the next press
				// tries again.
				if(string.IsNullOrEmpty(www.error)){
					output.text = "debug info sent";
					outputError.text = "code = " + www.text;
				}else{
					output.text = "error sending info";
					outputError.text = www.error;
					s_hasSentDebug = false;
				}
			}
		}
		
		// Cleared after the request completes, whatever the outcome, which opens SendDebug to new
		// presses.
		s_sendingDebug = false;
	}
	
    //========================================================
    // Clear
    //========================================================
    private static void Clear()
    {
        if(s_instance == null) {
            return;
        }

        // References into the destroyed instance are dropped; the next Update looks them up again
        // by name.
        s_soundEffectsX = null;
        s_colorBlindX = null;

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
		//soundEffectsX 
		if(s_soundEffectsX == null) {
			// The lookup happens lazily, on the first frame a reference is missing.
			s_soundEffectsX = ObjectRegister.Get<GameObject>("options.soundEffectsX");
		}
		
		// turn on and off
		if(s_soundEffectsX.gameObject.active != UserData.SoundEffects) {
			s_soundEffectsX.gameObject.SetActiveRecursively(UserData.SoundEffects);
		}
		
		//colorBlindX 
		if(s_colorBlindX == null) {
			s_colorBlindX = ObjectRegister.Get<GameObject>("options.colorBlindX");
		}
		
		// turn on and off
		if(s_colorBlindX.gameObject.active != UserData.ColorBlindMode) {
			s_colorBlindX.gameObject.SetActiveRecursively(UserData.ColorBlindMode);
		}
		
		//portraitX 
		if(s_portraitX == null) {
			s_portraitX = ObjectRegister.Get<GameObject>("options.portraitX");
		}
		
		// turn on and off
		if(s_portraitX.gameObject.active != UserData.EnablePortrait) {
			s_portraitX.gameObject.SetActiveRecursively(UserData.EnablePortrait);
		}

		//landscapeX 
		if(s_landscapeX == null) {
			s_landscapeX = ObjectRegister.Get<GameObject>("options.landscapeX");
		}
		
		// turn on and off
		if(s_landscapeX.gameObject.active != UserData.EnableLandscape) {
			s_landscapeX.gameObject.SetActiveRecursively(UserData.EnableLandscape);
		}
    }
    
    //========================================================
    // Fill
    //========================================================
    private static void Fill() {
		// Builds the version label: for a version string V, the label reads (aV).
		string s = string.Empty;

        s += "(a" + GameGlobals.Version + ")";

        TextMesh  UDIDText = ObjectRegister.Get<TextMesh> ("options.UDIDText");
        if (UDIDText != null) {
            // The UDID line starts hidden; SendDebugWorker shows it again and reuses both text
            // lines for upload status.
            UDIDText.gameObject.SetActiveRecursively(false);
        }
        
        TextMesh  SyncIDText = ObjectRegister.Get<TextMesh> ("options.SyncIDText");
        if (SyncIDText != null) {
        	SyncIDText.gameObject.SetActiveRecursively(true);
            SyncIDText.text = s;
        }
    }
    
    //========================================================
    // CloseOptions
    //========================================================
    private static void CloseOptions() {
		// LEVEL hands closing to LevelMenu.CloseOptions. The other three cases close this screen
		// first and then open the recorded screen, with LEVELS going to GroupMenu. A value outside
		// these four matches no case, and nothing happens.
		switch(s_returnState){
			case SwatchesGame.State.LEVEL:
				LevelMenu.CloseOptions();
				break;
			case SwatchesGame.State.SPLASH:
				OptionsMenu.Activate(false);
				SplashMenu.Activate(true);
				break;
			case SwatchesGame.State.GROUPS:
				OptionsMenu.Activate(false);
				GroupsMenu.Activate(true);
				break;
			case SwatchesGame.State.LEVELS:
				OptionsMenu.Activate(false);
				GroupMenu.Activate(true);
				break;
		}
    }

    //========================================================
	// RegisterButtons
	//========================================================
    private static IEnumerator RegisterButtons() {
        // wait for end of frame
        yield return new WaitForEndOfFrame();
		
		// back button
		GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
		// Back leads to CloseOptions rather than to a fixed screen, so it returns to wherever the
		// options were opened from.
		backButton.Trigger += new GUIHit.TriggerEventHandler(CloseOptions);
		
        // sound effects
        GUIHit soundEffectsButton = ObjectRegister.Get<GUIHit>("options.soundEffectsButton");
        soundEffectsButton.Trigger += new GUIHit.TriggerEventHandler(TriggerSoundEffects);

        // color blind mode
        GUIHit colorBlindButton = ObjectRegister.Get<GUIHit>("options.colorBlindButton");
        colorBlindButton.Trigger += new GUIHit.TriggerEventHandler(TriggerColorBlindMode);
		
        // portrait
        GUIHit portraitButton = ObjectRegister.Get<GUIHit>("options.portraitButton");
        portraitButton.Trigger += new GUIHit.TriggerEventHandler(TriggerPortrait);
		
        // landscape
        GUIHit landscapeButton = ObjectRegister.Get<GUIHit>("options.landscapeButton");
        landscapeButton.Trigger += new GUIHit.TriggerEventHandler(TriggerLandscape);

		// facebook
        GUIHit facebookButton = ObjectRegister.Get<GUIHit>("options.facebookButton");
        facebookButton.Trigger += new GUIHit.TriggerEventHandler(TriggerFacebook);
	
		// twitter
        GUIHit twitterButton = ObjectRegister.Get<GUIHit>("options.twitterButton");
        twitterButton.Trigger += new GUIHit.TriggerEventHandler(TriggerTwitter);
		
        // credits
        GUIHit creditsButton = ObjectRegister.Get<GUIHit>("options.creditsButton");
        creditsButton.Trigger += new GUIHit.TriggerEventHandler(TriggerCredits);
		
        // sync
        GUIHit syncButton = ObjectRegister.Get<GUIHit>("options.syncButton");
        syncButton.Trigger += new GUIHit.TriggerEventHandler(TriggerSync);
		
        // sync code
        GUIHit syncCodeButton = ObjectRegister.Get<GUIHit>("options.syncCodeButton");
        syncCodeButton.Trigger += new GUIHit.TriggerEventHandler(TriggerSyncCode);
		
        // debug
        GUIHit debugButton = ObjectRegister.Get<GUIHit>("options.debugButton");
        // Eleven buttons are bound here, and UnregisterButtons removes the same eleven handlers,
        // so the two lists must stay in step.
        debugButton.Trigger += new GUIHit.TriggerEventHandler(SendDebug);
    }

    //========================================================
	// trigger handler: TriggerCredits
	//========================================================
	private static void TriggerCredits() {
		Flurry.LogEvent("options credits");
		
      	// Options closes, unbinding its buttons, before the next screen opens; the two sync
      	// handlers below use the same order.
      	Activate(false);
      	CreditsMenu.Activate(true);
		
		SwatchesGame.PlayForwardSound();
	}

    //========================================================
	// trigger handler: TriggerSync
	//========================================================
	private static void TriggerSync() {
		Flurry.LogEvent("enter sync code");
		
        Activate(false);
        EnterSyncCode.Activate(true);
		
		SwatchesGame.PlayForwardSound();
	}

    //========================================================
	// trigger handler: TriggerSyncCode
	//========================================================
	private static void TriggerSyncCode() {
		Flurry.LogEvent("get sync code");
		
        Activate(false);
        GetSyncCode.Activate(true);
		
		SwatchesGame.PlayForwardSound();
	}

    //========================================================
	// trigger handler: TriggerFacebook
	//========================================================
	private static void TriggerFacebook() {
		Flurry.LogEvent("options facebook");
		
		// Opens the page through Application.OpenURL; the options screen itself stays open.
		Application.OpenURL("http://www.facebook.com/examplegame");
	}

    //========================================================
	// trigger handler: TriggerTwitter
	//========================================================
	private static void TriggerTwitter() {
		Flurry.LogEvent("options twitter");
		
		Application.OpenURL(GameGlobals.TwitterShareURL);
	}

    //========================================================
	// trigger handler: TriggerSoundEffects
	//========================================================
	private static void TriggerSoundEffects()
    {
        // get value
        bool old = UserData.SoundEffects;
		// The backward sound is issued before the flag is cleared and the forward sound after it
		// is set, so both play at a moment when sound effects read as enabled.
		if(old){
			SwatchesGame.PlayBackwardSound();
		}

		// change value
        UserData.SoundEffects = !old;
        
        if(UserData.SoundEffects){
			Flurry.LogEvent("set sfx on");
		}else{
			Flurry.LogEvent("set sfx off");
		}
		
        if(!old){
			SwatchesGame.PlayForwardSound();
		}
	}

    //========================================================
	// trigger handler: TriggerColorBlindMode
	//========================================================
	private static void TriggerColorBlindMode()
    {
        // get value
        bool old = UserData.ColorBlindMode;
		// The sound and the log message are chosen from the old value; the setting flips only at
		// the end.
		if(old){
			SwatchesGame.PlayBackwardSound();
		}else{
			SwatchesGame.PlayForwardSound();
		}

        if(!old){
			Flurry.LogEvent("set colorblind mode on");
		}else{
			Flurry.LogEvent("set colorblind mode off");
		}
		
		// change value
        UserData.ColorBlindMode = !old;
	}

    //========================================================
	// trigger handler: TriggerPortrait
	//========================================================
	private static void TriggerPortrait()
    {
        // get value
        bool old = UserData.EnablePortrait;
		if(old){
			SwatchesGame.PlayBackwardSound();
		}else{
			SwatchesGame.PlayForwardSound();
		}

		// change value
        UserData.EnablePortrait = !old;
        
        // These handlers keep at least one orientation enabled. Example: with portrait on and
        // landscape off, tapping portrait sets portrait to false, and landscape is then forced to
        // true.
        if( !UserData.EnablePortrait && !UserData.EnableLandscape){
			UserData.EnableLandscape = true;
		}
        
        if(UserData.EnablePortrait){
			Flurry.LogEvent("set portrait mode on");
		}else{
			Flurry.LogEvent("set portrait mode off");
		}

        // Applies the orientation settings once both flags are final.
        ScreenOrientationManager.UpdateAutoRotate();
	}

    //========================================================
	// trigger handler: TriggerLandscape
	//========================================================
	private static void TriggerLandscape()
    {
        // get value
        bool old = UserData.EnableLandscape;
		if(old){
			SwatchesGame.PlayBackwardSound();
		}else{
			SwatchesGame.PlayForwardSound();
		}

		// change value
        UserData.EnableLandscape = !old;
        // Mirror of the portrait rule: turning landscape off while portrait is off forces portrait
        // on.
        if( !UserData.EnableLandscape && !UserData.EnablePortrait){
			UserData.EnablePortrait = true;
		}
		
        if(UserData.EnableLandscape){
			Flurry.LogEvent("set landscape mode on");
		}else{
			Flurry.LogEvent("set landscape mode off");
		}

        ScreenOrientationManager.UpdateAutoRotate();
	}

    //========================================================
	// UnregisterButtons
	//========================================================
    private static void UnregisterButtons() {
        // back button
        GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
        backButton.Trigger -= new GUIHit.TriggerEventHandler(CloseOptions);
		
        // sound effects
        GUIHit soundEffectsButton = ObjectRegister.Get<GUIHit>("options.soundEffectsButton");
        soundEffectsButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerSoundEffects);

        // color blind mode
        GUIHit colorBlindButton = ObjectRegister.Get<GUIHit>("options.colorBlindButton");
        colorBlindButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerColorBlindMode);

        // portrait
        GUIHit portraitButton = ObjectRegister.Get<GUIHit>("options.portraitButton");
        portraitButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerPortrait);

        // landscape
        GUIHit landscapeButton = ObjectRegister.Get<GUIHit>("options.landscapeButton");
        landscapeButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerLandscape);

		// facebook
        GUIHit facebookButton = ObjectRegister.Get<GUIHit>("options.facebookButton");
        facebookButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerFacebook);
	
		// twitter
        GUIHit twitterButton = ObjectRegister.Get<GUIHit>("options.twitterButton");
        twitterButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerTwitter);
		
        // credits
        GUIHit creditsButton = ObjectRegister.Get<GUIHit>("options.creditsButton");
        creditsButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerCredits);
		
        // sync
        GUIHit syncButton = ObjectRegister.Get<GUIHit>("options.syncButton");
        syncButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerSync);

        // sync code
        GUIHit syncCodeButton = ObjectRegister.Get<GUIHit>("options.syncCodeButton");
        syncCodeButton.Trigger -= new GUIHit.TriggerEventHandler(TriggerSyncCode);
		
        // debug
        GUIHit debugButton = ObjectRegister.Get<GUIHit>("options.debugButton");
        // Removing a handler that is not bound leaves the event unchanged, so this has no effect
        // on any button whose handler was never added.
        debugButton.Trigger -= new GUIHit.TriggerEventHandler(SendDebug);
    }
}
} // namespace
