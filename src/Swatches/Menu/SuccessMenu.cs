/*
 * Runs the level-complete screen. Activate(true) instantiates the prefab and turns every remaining
 * playable node into a key. It fills in current, best and world-average times, sets the trophy,
 * perfect and podium elements, and starts a ripple driven from SwatchesGame.Updating. Buttons are
 * hooked a frame later. Activate(false) unhooks the update and buttons, destroys the instance and
 * closes Extras and Back with it.
 */
using UnityEngine;
using System.Collections;

namespace Swatches.Menu
{	
	public static class SuccessMenu
	{
		private static GameObject s_prefab;
		private static string s_prefabString = "GUI/Success";
		private static GameObject s_instance;
		
		private static float s_animStartTime;
		
		public static void Deactivate()
		{
			Activate(false);
		}
		
		public static void Activate(bool p_value)
		{
			if(p_value)
			{
				// Update stats
				UserData.RateThisAppCount++;
				UserData.RemoveAdsCount++;
				
				// Removing Update before adding it keeps one subscription however often the screen
				// is activated.
				SwatchesGame.Updating -= Update;
				SwatchesGame.Updating += Update;
				
				InstacePrefab();
				
				Flurry.LogEvent("Success");
				
				// Put squares in place
				foreach(EditorSwatchGridNode node in EditorSwatchGrid.Instance.m_editorNodes)
				{
					// User locks are cleared on every node; hidden, palette and existing key nodes
					// are then skipped, and the rest become keys with the solve icon.
					if(node.m_userLocked) EditorSwatchGrid.ToggleUserLocked(node);
					if(node.m_hidden || node.m_palette || node.m_key) continue;
					
					node.m_key = true;
					EditorSwatchGrid.AddWandSolveIcon(node);
				}
				EditorSwatchGrid.ClearDrag();
				
				SwatchesGame.CurrentState = SwatchesGame.State.SUCCESS;
				
				CoroutineManager.StartCoroutine( RegisterButtons() );
				
				// Rounds to hundredths, so 12.346 becomes 12.35. The best time and world average are
				// rounded alike, so a time that just set the record compares equal to it below.
				float t = Mathf.Round(LevelMenu.LevelTime * 100.0f) / 100.0f;
				float pb = Mathf.Round(UserData.GetLevelBestTime(GameGlobals.CurrentLevelID) * 100.0f) / 100.0f;
				float wAvg = Mathf.Round(UserData.GetWorldAverageLevelTime(GameGlobals.CurrentLevelID) * 100.0f) / 100.0f;
					
				bool perf = LevelMenu.PerfectLevel;
					
				// The trophy and perfect markers start hidden and are shown only by the checks
				// below.
				GameObject trophy = ObjectRegister.Get<GameObject>("success.trophy");
				trophy.SetActiveRecursively(false);
				
				GameObject perfectSquare = ObjectRegister.Get<GameObject>("success.perfect");
				perfectSquare.SetActiveRecursively(false);
					
				GameObject perfectText = ObjectRegister.Get<GameObject>("success.perfectText");
				perfectText.SetActiveRecursively(false);
					
				TextMesh time = ObjectRegister.Get<TextMesh>("success.currentTime");
				time.text = LevelMenu.FormatTime(t, true, true);
				
					
				TextMesh pbTime = ObjectRegister.Get<TextMesh>("success.personalTime");
				pbTime.text = LevelMenu.FormatTime(pb, true, true);
					
				TextMesh avTime = ObjectRegister.Get<TextMesh>("success.worldTime");
				string avStr = LevelMenu.FormatTime(wAvg, true, true);
				// A world average of zero shows as unknown; it then fails the trophy check unless
				// the time itself is about zero.
				if(wAvg == 0.0f)
				{
					avStr = "[unknown]";
				}
				
				avTime.text = avStr;
					
				// A tie counts as a new best, and the label's own text is wrapped, so a label
				// reading "best" would become "new best!".
				if(t < pb || Mathf.Approximately(t, pb))
				{
					TextMesh personalLabel = ObjectRegister.Get<TextMesh>("success.personalLabel");
					personalLabel.text = "new " + personalLabel.text + "!";
				}
					
				if(t < wAvg || Mathf.Approximately(t, wAvg))
				{
					time.text += " nice!";
					
					trophy.SetActiveRecursively(true);
				}
					
				if(perf)
				{
					perfectSquare.SetActiveRecursively(true);
					perfectText.SetActiveRecursively(true);
				}
				
				if(!UserData.ShowPodium)
				{
					GUIHit podiumButton = ObjectRegister.Get<GUIHit>("success.podium");
					if(podiumButton != null) podiumButton.gameObject.SetActiveRecursively(false);
				}
					
				// Real time since startup is used, so the animation does not follow
				// Time.timeScale.
				s_animStartTime = Time.realtimeSinceStartup;
				
				LevelMenu.SetClockText(string.Empty);
			
				SwatchesGame.PlaySuccessSound();
				SwatchesGame.TriggerCloseAll += Deactivate;
			}
			else
			{
				SwatchesGame.Updating -= Update;
				UnregisterButtons();
				Clear();
				SwatchesGame.TriggerCloseAll -= Deactivate;
			}
			
			Extras.Activate(p_value);
			Back.Activate(p_value);
		}
		
		
		private static void Clear()
		{
			if(s_instance == null)
			{
				return;
			}
			GameObject.DestroyImmediate(s_instance);
		}
		
		private static void InstacePrefab()
		{
			if(s_prefab == null)
			{
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			}
			if(s_instance == null)
			{
				s_instance = GameObject.Instantiate(s_prefab) as GameObject;
			}
		}
		
		/// <summary>
		/// Drives the ripple for 3.02 seconds after activation; later frames leave node scales as
		/// last set.
		/// </summary>
		private static void Update()
		{
			if(Time.realtimeSinceStartup - s_animStartTime < 3.02f)
			{
				PlayAnimation();
			}
		}
		
		/// <summary>
		/// For the first 2 seconds cycleT is 0 and each node pulses at 0.9 plus 0.1 times a sine,
		/// between 0.8 and 1.0, its phase set by distance from the grid center so the wave moves
		/// outward. From 2 to 3 seconds cycleT runs 0 to 1, so at 2.5 seconds scale is halfway to
		/// one; Vector3.Lerp clamps, so past 3 seconds scale is exactly one.
		/// </summary>
		public static void PlayAnimation()
		{
			if(Application.isPlaying == false) return;
			
			if(EditorSwatchGrid.Instance == null) return;
			
			float d = Time.realtimeSinceStartup - s_animStartTime;
			float cycleT = 0.0f;
			
			if(d > 2.0f)
			{
				cycleT = (d - 2.0f)/(1.0f);
			}
			
			foreach(EditorSwatchGridNode node in EditorSwatchGrid.Instance.m_editorNodes)
			{
				Vector3 targetScale = 1.0f * Vector3.one;
				
				float w = EditorSwatchGrid.Instance.m_dimensions.Width*1.0f;
				float h = EditorSwatchGrid.Instance.m_dimensions.Height*1.0f;
				Vector2 rel = new Vector2(node.m_x - w/2.0f, node.m_y - h/2.0f);
				float dist = rel.magnitude*1.3f;
				
				targetScale *= (0.9f+Mathf.Sin(dist - Time.realtimeSinceStartup*10.0f)*0.1f);
				
				node.transform.localScale = Vector3.Lerp(targetScale, Vector3.one, cycleT);
			}
		}
		
		/// <summary>
		/// Back and next are looked up without null checks; reset, previous and podium are hooked
		/// only when registered.
		/// </summary>
		private static IEnumerator RegisterButtons()
		{
			yield return new WaitForEndOfFrame();
			// A screen closed in the frame it opened hooks nothing.
			if(s_instance == null) yield break;
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			backButton.Trigger += TriggerBack;
			
			GUIHit successNextButton = ObjectRegister.Get<GUIHit>("success.next");
			successNextButton.Trigger += TriggerNext;
			
			GUIHit resetButton = ObjectRegister.Get<GUIHit>("level.reset");
			if(resetButton != null)
			{
				resetButton.Trigger += TriggerReset;
			}
			
			GUIHit prevButton = ObjectRegister.Get<GUIHit>("level.previous");
			if(prevButton != null)
			{
				prevButton.Trigger += TriggerPrevious;
			}
			
			GUIHit.TriggerMissedAll += TriggerNext;
			
			GUIHit podiumButton = ObjectRegister.Get<GUIHit>("success.podium");
			if(podiumButton != null)
			{
				podiumButton.Trigger += TriggerPodium;
			}
		}
		
		/// <summary>
		/// Opens a world-score page with the escaped device ID, group and level in the query, plus
		/// n=1 in negative mode; this screen stays open.
		/// </summary>
		private static void TriggerPodium()
		{
			Flurry.LogEvent("checked podium score");
			string url = "http://scores.example/checkWorldScores.php?id=" + WWW.EscapeURL(DataSecurity.DeviceID)
				+ "&dif=" + GameGlobals.CurrentGroup + "&lID=" + GameGlobals.CurrentLevel;
			
			if(GameGlobals.NegativeMode)
			{
				url += "&n=1";
			}
			Application.OpenURL(url);
		}
		
		private static void TriggerNext()
		{
			Activate(false);
			LevelMenu.TriggerNext();
		}
		
		private static void TriggerReset()
		{
			Flurry.LogEvent("retried level");
			Activate(false);
			LevelMenu.Activate(false);
			LevelMenu.Activate(true);
		}
		
		private static void TriggerBack()
		{
			Activate(false);
			LevelMenu.Activate(false);
			GroupMenu.Activate(true);
		}
		
		private static void TriggerPrevious()
		{
			Activate(false);
			LevelMenu.TriggerPrevious();
		}
		
		/// <summary>
		/// Each lookup is null-checked, so unhooking goes through even when some buttons are not
		/// registered.
		/// </summary>
		private static void UnregisterButtons()
		{
			GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
			if(backButton != null) backButton.Trigger -= TriggerBack;
			
			GUIHit successNextButton = ObjectRegister.Get<GUIHit>("success.next");
			if(successNextButton != null) successNextButton.Trigger -= TriggerNext;
			
			GUIHit resetButton = ObjectRegister.Get<GUIHit>("level.reset");
			if(resetButton != null)
			{
				resetButton.Trigger -= TriggerReset;
			}
			
			GUIHit.TriggerMissedAll -= TriggerNext;
			
			GUIHit prevButton = ObjectRegister.Get<GUIHit>("level.previous");
			if(prevButton != null)
			{
				prevButton.Trigger -= TriggerPrevious;
			}
			
			GUIHit podiumButton = ObjectRegister.Get<GUIHit>("success.podium");
			if(podiumButton != null)
			{
				podiumButton.Trigger -= TriggerPodium;
			}
		}
	}
}
