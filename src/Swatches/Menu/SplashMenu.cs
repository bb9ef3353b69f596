/*
 * Builds the game's start screen as a static singleton. Activate(true) first lets SwatchesGame
 * show pending group rewards and stops if it does; otherwise it logs an event, instantiates the
 * cached prefab, hides the negative-mode play button while it is locked, sets the SPLASH state and
 * wires the buttons one frame later. Each navigation button deactivates the splash, activates the
 * next menu and plays the forward sound. Play chooses between the first level and the groups list
 * depending on whether any level has been finished. SplashAnimWorker is a separate coroutine that
 * draws a column of touch effects.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Swatches.Menu
{	
	public static class SplashMenu
	{		
		private static GameObject s_prefab;
		private static GameObject s_instance;
		private static string s_prefabString = "GUI/SplashAndroid";
		// Made once, so that UnregisterButtons removes the same handlers that RegisterButtons adds.
		private static GUIHit.TriggerEventHandler s_playDelegate = () => {TriggerPlay(false);};
		private static GUIHit.TriggerEventHandler s_playNegativeDelegate = () => {TriggerPlay(true);};
		
		/// <summary>
		/// Deactivate this instance.
		/// </summary>
		public static void Deactivate(){
			Activate(false);
		}
		
		/// <summary>
		/// Activate the specified menu.
		/// </summary>
		/// <param name='p_value'>
		/// P_value.
		/// </param>
		public static void Activate( bool p_value )
		{
			if ( p_value ) {
				// When ShowGroupRewards returns true, nothing else happens here: no prefab, no
				// state change and no handlers.
				if (SwatchesGame.ShowGroupRewards(SwatchesGame.State.SPLASH)) { return; }
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				SwatchesGame.Updating += new SwatchesGame.UpdatingEventHandler(Update);
				Flurry.LogEvent("Splash");
				
				InstacePrefab();
				Fill();
				SwatchesGame.CurrentState = SwatchesGame.State.SPLASH;
	            CoroutineManager.StartCoroutine(RegisterButtons());
				SwatchesGame.TriggerCloseAll += Deactivate;
            }
			else {
				SwatchesGame.Updating -= new SwatchesGame.UpdatingEventHandler(Update);
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
		}
		
		private static void Clear(){
			if (s_instance == null) { return; }
			UnityEngine.Object.DestroyImmediate(s_instance);
		}
		
		/// <summary>
		/// Instaces the prefab.
		/// </summary>
		private static void InstacePrefab(){
			if (s_prefab == null) {
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			}
			if (s_instance == null) {
				s_instance = UnityEngine.Object.Instantiate(s_prefab) as GameObject;
			}
		}
		
		/// <summary>
		/// Update this instance.
		/// </summary>
		private static void Update(){
	
		}
		
		/// <summary>
		/// Splash animation worker.
		/// </summary>
		/// <returns>
		/// The animation worker.
		/// </returns>
		public static IEnumerator SplashAnimWorker(){
			
			// Screen size is scaled by orthographicSize/384; at an orthographic size of 384 the
			// factor is 1, and width and height equal the pixel size.
			float orthScale = GameGlobals.MainCamera.orthographicSize/384.0f;
			float width 	= GameGlobals.MainCamera.GetScreenWidth()*orthScale;
			float height 	= GameGlobals.MainCamera.GetScreenHeight()*orthScale;
			
			// height cancels out, so for any nonzero height the range is 768 × 0.4 = 307.2.
			float range  = height * (768/height)*0.4f;
			
			// The column's vertical centre is picked again on each run, within ±80% of the scaled
			// height.
			float offset = UnityEngine.Random.Range(-height*0.8f, height*0.8f);
			
			// i steps from 153.6 down to -153.6 by a random 20–60 each time, drawing one touch
			// effect per frame. That gives six draws if every step is 60 and sixteen if every step
			// is 20.
			for (float i = range/2; i >= -range/2; i -= UnityEngine.Random.Range(20.0f, 60.0f)) {
				SwatchesGUIHitEffect.DrawTouchAnimation(new Vector3(0, i+offset, 0), null, true);
				yield return new WaitForEndOfFrame();
			}
			
		}
		
		/// <summary>
		/// Triggers the play.
		/// </summary>
		private static void TriggerPlay( bool negative ){
			if (negative) {
				Flurry.LogEvent("played negative mode");
			}
			// The mode is set before this menu is deactivated and before the next menu is
			// activated.
			GameGlobals.NegativeMode = negative;
			Activate(false);
			
			// A player with no finished level goes straight to group 0, level 0 in LevelMenu; any
			// other player goes to GroupsMenu.
			if (!UserData.HasFinishedALevel) {
				GameGlobals.CurrentGroup = 0;
				GameGlobals.CurrentLevel = 0;
				LevelMenu.Activate(true);
			}
			else {
				GroupsMenu.Activate(true);
			}
			
			SwatchesGame.PlayForwardSound();
		}
		
		/// <summary>
		/// Triggers the play.
		/// </summary>
		private static void TriggerPlayOnline(){
			// Uses the same routing as TriggerPlay but leaves NegativeMode unchanged and logs no
			// event.
			Activate(false);
			
			if (!UserData.HasFinishedALevel) {
				GameGlobals.CurrentGroup = 0;
				GameGlobals.CurrentLevel = 0;
				LevelMenu.Activate(true);
			}
			else {
				GroupsMenu.Activate(true);
			}
			
			SwatchesGame.PlayForwardSound();
		}
		
		/// <summary>
		/// Triggers the store.
		/// </summary>
		private static void TriggerStore(){
			Activate(false);
			StoreMenu.Activate(true);
			SwatchesGame.PlayForwardSound();
		}
		
		private static void TriggerShare(){
			Application.OpenURL(GameGlobals.TwitterShareURL);
		}
		
		/// <summary>
		/// Quits the game.
		/// </summary>
		private static void TriggerQuit(){
			// A quit already under way returns early; otherwise user data is saved before
			// Application.Quit is called.
			if (GameGlobals.Quitting) { return; }
			
			Debug.Log("Quitting");
			UserData.Save();
			Application.Quit();
		}
		
		/// <summary>
		/// Fill all the data.
		/// </summary>
		private static void Fill(){
			
			// Runs before the lookups in RegisterButtons, and hides the negative-mode play button
			// and its children until negative mode is unlocked.
			if (!UserData.UnlockedNegative) {
				ObjectRegister.Get<GUIHit>("splash.playNegativeButton").gameObject.SetActiveRecursively(false);
			}
			
		}
		
		/// <summary>
		/// Registers the buttons.
		/// </summary>
		/// <returns>
		/// The buttons.
		/// </returns>
		private static System.Collections.IEnumerator RegisterButtons(){
			
			// Lookups run at the end of the frame in which Activate instantiated the prefab.
			yield return new WaitForEndOfFrame();
			
			GUIHit playButton = ObjectRegister.Get<GUIHit>("splash.playButton");
			// Each optional button is wired only when ObjectRegister returns it.
			if (playButton != null) { playButton.Trigger += s_playDelegate; }
			
			GUIHit playNegativeButton = ObjectRegister.Get<GUIHit>("splash.playNegativeButton");
			if (playNegativeButton != null) { playNegativeButton.Trigger += s_playNegativeDelegate; }
			
			GUIHit storeButton = ObjectRegister.Get<GUIHit>("splash.storeButton");
			if (storeButton != null) { storeButton.Trigger += TriggerStore; }
			
			GUIHit shareButton = ObjectRegister.Get<GUIHit>("splash.shareButton");
			if (shareButton != null) { shareButton.Trigger += TriggerShare; }
			
			GUIHit quitButton = ObjectRegister.Get<GUIHit>("splash.quitButton");
			quitButton.Trigger += TriggerQuit;
			
		}
		
		/// <summary>
		/// Unregisters the buttons.
		/// </summary>
		private static void UnregisterButtons(){
			
			// Runs from Activate(false) before Clear destroys the prefab instance.
			GUIHit playButton = ObjectRegister.Get<GUIHit>("splash.playButton");
			if (playButton != null) { playButton.Trigger -= s_playDelegate; }
			
			GUIHit playNegativeButton = ObjectRegister.Get<GUIHit>("splash.playNegativeButton");
			if (playNegativeButton != null) { playNegativeButton.Trigger -= s_playNegativeDelegate; }
			
			GUIHit storeButton = ObjectRegister.Get<GUIHit>("splash.storeButton");
			if (storeButton != null) { storeButton.Trigger -= TriggerStore; }
			
			GUIHit shareButton = ObjectRegister.Get<GUIHit>("splash.shareButton");
			if (shareButton != null) { shareButton.Trigger -= TriggerShare; }
			
			GUIHit quitButton = ObjectRegister.Get<GUIHit>("splash.quitButton");
			quitButton.Trigger -= TriggerQuit;
			
		}
		
	}
}
