/*
 * Asks the server for a sync code when opened and shows it, or shows a failure reason with a retry
 * button. RequestCode sends at most one request at a time. The answer arrives through
 * ResultSuccess or ResultFailure. These clear the pending flag even if the screen was closed in
 * the meantime, and change the screen only while it is still active. Update copies the stored code
 * to the text each frame.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu
{
	public static class GetSyncCode
	{
		public delegate void TriggerEventHandler();
		public static event TriggerEventHandler TriggerBackEvent;

		private static GameObject s_prefab;
		private static GameObject s_instance;
		private static bool s_isActive = false;
		private static string s_syncCode;
		private static TextMesh s_codeText;
		/// <summary>
		/// True from a request until its result arrives.
		/// </summary>
		private static bool s_codeRequested = false;

		private static string s_prefabString = "GUI/GetSyncCode";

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
				SwatchesGame.CurrentState = SwatchesGame.State.GET_SYNC_CODE;
				CoroutineManager.StartCoroutine( RegisterButtons() );
				SwatchesGame.TriggerCloseAll += Deactivate;
				RequestCode();
			}
			else
			{
				SwatchesGame.Updating -= Update;
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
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
			
			s_syncCode = string.Empty;
			s_codeText = null;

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
			if ( s_codeText == null )
				s_codeText = ObjectRegister.Get<TextMesh>( "sync.codeText" );

			s_codeText.text = s_syncCode;
		}

		private static void SetStatus( string newStatus )
		{
			TextMesh txt = ObjectRegister.Get<TextMesh>( "sync.statusText" );
			if( txt != null )
				txt.text = "[" + newStatus + "]";
		}

		public static void RequestCode()
		{
			// A second call before a result, e.g. from reopening the screen or tapping retry,
			// returns here without another server call or sound.
			if ( s_codeRequested )
				return;
			s_codeRequested = true;
			SetStatus( "getting sync code" );
			SwatchesServerManager.GetSyncCode();
			SwatchesGame.PlayForwardSound();
		}

		public static void ResultSuccess( string code )
		{
			s_codeRequested = false;
			// The flag is cleared first, so a later opening can request again even when this
			// result arrives after the screen closed.
			if( !IsActive )
				return;
			GUIHit retryButton = ObjectRegister.Get<GUIHit>( "sync.retry" );
			// A retry shown by an earlier failure goes once the code is here.
			retryButton.gameObject.SetActiveRecursively( false );
			// Inserts a space after the third character for display, e.g. "abc123" becomes "abc
			// 123"; the code must have at least three characters.
			s_syncCode = code.Insert( 3, " " );
			SetStatus( "this is your sync code" );
			UserData.Save();
		}

		public static void ResultFailure( string reason )
		{
			s_codeRequested = false;
			if( !IsActive )
				return;

			GUIHit retryButton = ObjectRegister.Get<GUIHit>( "sync.retry" );
			// Shows the retry button, which calls RequestCode again.
			retryButton.gameObject.SetActiveRecursively( true );
			SetStatus( reason );
		}

		private static void TriggerBack()
		{
			if ( TriggerBackEvent != null )
				TriggerBackEvent();
			Activate(false);
			OptionsMenu.Activate(true);
		}

		private static IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();
			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger += TriggerBack;

			GUIHit retryButton = ObjectRegister.Get<GUIHit>( "sync.retry" );
			retryButton.Trigger += RequestCode;
		}

		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>( "back.button" );
			backButton.Trigger -= TriggerBack;

			GUIHit syncRetryButton = ObjectRegister.Get<GUIHit>( "sync.retry" );
			syncRetryButton.Trigger -= RequestCode;
		}
	}
}
