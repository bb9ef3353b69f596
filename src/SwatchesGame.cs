using System;
using UnityEngine;
using Swatches.Menu;

/// <summary>
/// The start class of the scene. It sets up the game, runs the static menus through Updating,
/// holds the current screen state and plays the sound effects.
/// </summary>
public class SwatchesGame : MonoBehaviour
{
	public enum State
	{
		SPLASH, GROUPS, LEVELS, LEVEL, SUCCESS, STORE, OPTIONS, CREDITS, HELP_OPTIONS, COLOR_WHEEL,
		TUTORIAL, OVERLAY, FIRST_SOLVE, NO_MORE_SOLVES, RESET_LOCKED_NODES, RATE_THIS_APP,
		NEW_LEVELS, NEGATIVE_INFO, GET_SYNC_CODE, ENTER_SYNC_CODE, REMOVE_ADS
	}

	public delegate void UpdatingEventHandler();
	public delegate void TriggerEventHandler();
	public static event UpdatingEventHandler Updating;
	public static event TriggerEventHandler TriggerCloseAll;

	public static State CurrentState;

	// Set by whoever builds the scene.
	public AudioClip m_forwardSound;
	public AudioClip m_backwardSound;
	public AudioClip m_failedSound;
	public AudioClip m_successSound;
	public AudioClip m_cardUpSound;
	public AudioClip m_cardDownSound;

	private static readonly string[] s_groupIDs = new string[]
	{
		"simple", "medium", "hard", "master", "simple2", "medium2", "hard2", "master2",
		"winter", "lost", "encore1", "encore2"
	};

	private static SwatchesGame s_instance;
	private AudioSource m_audioSource;

	private void Awake()
	{
		s_instance = this;
		// A new start class begins a new game, so menus of an earlier one are dropped.
		Updating = null;
		TriggerCloseAll = null;
		m_audioSource = GetComponent<AudioSource>();
		if (m_audioSource == null)
			m_audioSource = gameObject.AddComponent<AudioSource>();
	}

	private void Start()
	{
		Flurry.Initialize();
		UserData.Initialize();
		ScreenOrientationManager.s_allowPortrait = UserData.EnablePortrait;
		ScreenOrientationManager.s_allowLandscape = UserData.EnableLandscape;
		ScreenOrientationManager.UpdateAutoRotate();

		// The solves refill once a day.
		if (UserData.SolvesCollected.Date < DateTime.Now.Date)
		{
			UserData.Solves = UserData.GetSolvesPerDay();
			UserData.SolvesCollected = DateTime.Now;
		}

		GameGlobals.MainCamera = Camera.main;
		UpdateCameraHeight(false);
		GameGlobals.GridNodeMesh = new Mesh();
		GameGlobals.GridNodeMesh.name = "GridNode";
		GameGlobals.SlotMesh = new Mesh();
		GameGlobals.SlotMesh.name = "Slot";
		GameGlobals.PaletteMesh = new Mesh();
		GameGlobals.PaletteMesh.name = "Palette";
		GameGlobals.GridNodeMaterial = new Material(Shader.Find("Diffuse"));
		GameGlobals.GridNodeMaterial.name = "GridNode";

		GameGlobals.LevelGroups = new System.Collections.Generic.List<GameGlobals.Group>();
		foreach (string id in s_groupIDs)
		{
			GameGlobals.Group group = new GameGlobals.Group();
			group.m_id = id;
			group.Update();
			GameGlobals.LevelGroups.Add(group);
			new GameObject("LevelGroup_" + id).AddComponent<LevelGroup>().m_group = group;
		}

		gameObject.AddComponent<SwatchesServerManager>();

		SetBackgroudHitEffect(true);
		SplashMenu.Activate(true);
		CoroutineManager.StartCoroutine(SplashMenu.SplashAnimWorker());
	}

	private void Update()
	{
		if (Updating != null) Updating();
		UserData.Update();
	}

	private void OnApplicationQuit()
	{
		GameGlobals.Quitting = true;
		UserData.Save();
	}

	/// <summary>
	/// Keeps the layout 768 units high on any screen; p_refresh also lays out the pinned objects
	/// and the board again.
	/// </summary>
	public static void UpdateCameraHeight(bool p_refresh)
	{
		GameGlobals.MainCamera.orthographicSize = 384f;
		if (!p_refresh) return;
		ScreenLocator.RefreshAll();
		EditorSwatchGrid.UpdateScale();
	}

	/// <summary>
	/// Turns the touch effect on presses that miss every button on or off.
	/// </summary>
	public static void SetBackgroudHitEffect(bool p_value)
	{
		GUIHit.TriggerMissedAll -= DrawBackgroundHit;
		if (p_value) GUIHit.TriggerMissedAll += DrawBackgroundHit;
	}

	private static void DrawBackgroundHit()
	{
		Vector3 point = GameGlobals.MainCamera.ScreenToWorldPoint(Input.mousePosition);
		point.z = 0;
		SwatchesGUIHitEffect.DrawTouchAnimation(point, null, false);
	}

	/// <summary>
	/// After a completed group, negative mode unlocks once with its info screen, then the new
	/// levels offer shows once. True when one of them replaced the screen p_from.
	/// </summary>
	public static bool ShowGroupRewards(State p_from)
	{
		if (!UserData.CompletedAGroup) return false;
		if (!UserData.UnlockedNegative)
		{
			UserData.UnlockedNegative = true;
			NegativeInfoMenu.Activate(true);
			return true;
		}
		if (UserData.ShownNewLevels) return false;
		UserData.ShownNewLevels = true;
		NewLevelsMenu.previousState = p_from;
		NewLevelsMenu.Activate(true);
		return true;
	}

	/// <summary>
	/// A level about to open is replaced once by the rate prompt, and once by the remove-ads
	/// prompt, when their success counts are full. Both open the level when closed.
	/// </summary>
	public static bool ShowLevelPrompts()
	{
		if (!UserData.ShownRateThisApp && UserData.RateThisAppCount >= GameGlobals.RateThisAppCountMax)
		{
			UserData.ShownRateThisApp = true;
			RateThisAppMenu.Activate(true);
			return true;
		}
		if (!UserData.RemovedAds && !UserData.ShownRemoveAds && UserData.RemoveAdsCount >= GameGlobals.RemoveAdsCountMax)
		{
			UserData.ShownRemoveAds = true;
			RemoveAdsMenu.Activate(true);
			return true;
		}
		return false;
	}

	public static void PlayForwardSound() { Play(s_instance == null ? null : s_instance.m_forwardSound); }
	public static void PlayBackwardSound() { Play(s_instance == null ? null : s_instance.m_backwardSound); }
	public static void PlayFailedSound() { Play(s_instance == null ? null : s_instance.m_failedSound); }
	public static void PlaySuccessSound() { Play(s_instance == null ? null : s_instance.m_successSound); }
	public static void PlayCardUpSound() { Play(s_instance == null ? null : s_instance.m_cardUpSound); }
	public static void PlayCardDownSound() { Play(s_instance == null ? null : s_instance.m_cardDownSound); }

	// Silent when sound effects are off or no clip is set.
	private static void Play(AudioClip p_clip)
	{
		if (p_clip == null || !UserData.SoundEffects) return;
		s_instance.m_audioSource.PlayOneShot(p_clip);
	}
}
