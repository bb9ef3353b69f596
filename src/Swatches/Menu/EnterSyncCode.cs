/*
 * Lets the player type a six-character sync code on an on-screen keypad and submit it through
 * SwatchesServerManager. Activate(true) builds the screen from resources and starts a coroutine.
 * One frame later, that coroutine wires the back, sync and delete buttons and sixteen character
 * keys. Update redraws the typed code each frame. The server outcome comes back through
 * ResultSuccess or ResultFailure, which write to the status text. Leaving clears the code and the
 * back subscribers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Swatches.Menu
{
	public static class EnterSyncCode
	{
		public delegate void TriggerEventHandler();
		/// <summary>
		/// Raised by TriggerBack before the screen closes; Clear drops all subscribers.
		/// </summary>
		public static event TriggerEventHandler TriggerBackEvent;

		private static GameObject s_prefab;
		private static GameObject s_instance;

		private static bool s_isActive = false;
		private static string s_syncCode;

		private static TextMesh s_codeText;

		private static string s_prefabString = "GUI/EnterSyncCode";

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
				SwatchesGame.CurrentState = SwatchesGame.State.ENTER_SYNC_CODE;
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
			// Set after the branch, so IsActive reads false during teardown and turns true only
			// after the instance is created.
			s_isActive = p_value;
			Back.Activate( p_value );
		}

		public static bool IsActive
		{
			get { return s_isActive; }
		}

		private static void Clear()
		{
			if ( s_instance == null )
				return;
			
			// Resets only when an instance exists; the typed code, the cached text, the key
			// handlers and all TriggerBackEvent subscribers are dropped.
			s_syncCode = string.Empty;
			s_codeText = null;
			createdDelegates = null;

			TriggerBackEvent = null;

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
			// Looked up lazily because the text belongs to the instance; Clear nulls it so the
			// next instance's text is found again.
			if ( s_codeText == null )
				s_codeText = ObjectRegister.Get<TextMesh>( "sync.codeText" );

			// Concatenating with the empty string turns a null code into an empty one. Codes
			// longer than three characters show a space after the third, e.g. "abc12" is displayed
			// as "abc 12".
			string newCode = string.Empty + s_syncCode;
			if( null!=newCode&&newCode.Length>3 )
				newCode = newCode.Insert( 3, " " );
			s_codeText.text = newCode;
		}

		private static void TriggerBack()
		{
			if ( TriggerBackEvent != null )
				TriggerBackEvent();
			Activate( false );
			OptionsMenu.Activate( true );
		}

		private static void SetStatus( string newStatus )
		{
			TextMesh txt = ObjectRegister.Get<TextMesh>( "sync.statusText" );
			if( txt != null )
				txt.text = "[" + newStatus + "]";
		}

		private static void TriggerSync()
		{
			// Only a full six-character code is sent; shorter or null input just plays the failure
			// sound.
			if ( null == s_syncCode || s_syncCode.Length < 6 )
			{
				SwatchesGame.PlayFailedSound();
				return;
			}

			SetStatus( "attempting to sync" );
			SwatchesServerManager.GetSyncIDFromCode( s_syncCode );
			SwatchesGame.PlayForwardSound();
		}

		private static void DelChar()
		{
			// Removes the last character and does nothing on a null or empty code.
			if ( null == s_syncCode || s_syncCode.Length <= 0 )
				return;

			s_syncCode = s_syncCode.Substring( 0, s_syncCode.Length - 1 );
		}

		private static void AddChar( string addChar )
		{
			// Caps the code at six characters, so further key presses are ignored. A null code
			// becomes the key itself, since += on a null string yields only the appended text.
			if ( null != s_syncCode && s_syncCode.Length >= 6 )
				return;

			s_syncCode += addChar;
		}

		/// <summary>
		/// Each key's anonymous handler is added here as it is created, and Clear sets the list to
		/// null.
		/// </summary>
		private static List<GUIHit.TriggerEventHandler> createdDelegates;

		private static void RegisterKeyboardKey( string key )
		{
			GUIHit keyButton = ObjectRegister.Get<GUIHit>( "sync." + key );
			// The closure captures this call's key, so each button appends its own character.
			GUIHit.TriggerEventHandler d = delegate ()
			{
				AddChar( key );
			};
			keyButton.Trigger += d;

			if ( null == createdDelegates )
				createdDelegates = new List<GUIHit.TriggerEventHandler>();
			createdDelegates.Add( d );
		}

		private static IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();

			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger += TriggerBack;
			GUIHit syncButton = ObjectRegister.Get<GUIHit>( "sync.syncDevicesButton" );
			syncButton.Trigger += TriggerSync;

			GUIHit delButton = ObjectRegister.Get<GUIHit>( "sync.del" );
			delButton.Trigger += DelChar;

			RegisterKeyboardKey( "0" );
			RegisterKeyboardKey( "1" );
			RegisterKeyboardKey( "2" );
			RegisterKeyboardKey( "3" );
			RegisterKeyboardKey( "4" );
			RegisterKeyboardKey( "5" );
			RegisterKeyboardKey( "6" );
			RegisterKeyboardKey( "7" );
			RegisterKeyboardKey( "8" );
			RegisterKeyboardKey( "9" );
			RegisterKeyboardKey( "a" );
			RegisterKeyboardKey( "b" );
			RegisterKeyboardKey( "c" );
			RegisterKeyboardKey( "x" );
			RegisterKeyboardKey( "y" );
			RegisterKeyboardKey( "z" );
		}

		public static void ResultFailure( string reason )
		{
			SetStatus( reason );
		}

		public static void ResultSuccess()
		{
			SetStatus( "sync succeeded!" );
			// Saves user data once the server reports the sync worked.
			UserData.Save();
		}

		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger -= TriggerBack;

			GUIHit syncButton = ObjectRegister.Get<GUIHit>( "sync.syncDevicesButton" );
			syncButton.Trigger -= TriggerSync;

			GUIHit delButton = ObjectRegister.Get<GUIHit>( "sync.del" );
			delButton.Trigger -= DelChar;
		}
	}
}
