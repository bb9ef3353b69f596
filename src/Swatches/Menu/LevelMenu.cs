/*
 * Runs the in-level screen as one static controller whose state lives entirely in static fields
 * shared by every method. Activate(true) instantiates the level GUI prefab, loads and scrambles
 * the puzzle grid, restores any saved progress from PlayerPrefs and hooks Update into
 * SwatchesGame.Updating. Each frame, Update checks for success, advances the clock, saves or
 * deletes progress when StoreStateFlag is raised, queues time uploads and plays hint pulses.
 * Overlay screens follow one pattern: a Trigger method pauses, drops the button handlers after the
 * frame, blocks or hides board, palette and tools, and opens the overlay; its Close method
 * reverses this. Level changes always go through Activate(false) before Activate(true).
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Swatches.Menu
{
	public static class LevelMenu
    {
        #region Data

        /// <summary>
        /// The wait before a hint is drawn from this range when the level is activated and again
        /// after each hint. HintCheck compares it with both the time since the last hint and the
        /// time since the last move.
        /// </summary>
        private const float s_hintMin = 25f; // Min seconds till a hint is allowed.
        private const float s_hintMax = 45f; // Max seconds till a hint is allowed.
		/// <summary>
		/// Resources path of the level GUI prefab. It is loaded once and kept in s_prefab across
		/// activations.
		/// </summary>
		private static string s_prefabString = "GUI/Level";

        /// <summary>
        /// s_instance is the live GUI root for the current level and the parent of the drawn lines.
        /// Clear destroys it, and Clear also nulls s_connectorPrefab so the line coroutines reload
        /// it lazily.
        /// </summary>
        private static GameObject s_prefab;
		private static GameObject s_instance;
		private static GameObject s_connectorPrefab;
		
		/// <summary>
		/// Seconds since the level started. Update adds to it only while not paused, and ApplyState
		/// overwrites it from a save. The best time is reread from UserData on every Activate call.
		/// </summary>
		private static float s_levelTime;
		private static float s_levelBestTime;
        /// <summary>
        /// Latched by LevelSuccessCheck so the success sequence runs once per level. While it is
        /// set, saving is replaced by deleting the save.
        /// </summary>
        private static bool s_levelSuccess;
        private static bool s_paused;
        /// <summary>
        /// ApplyState ignores any save whose "ver" differs from this value, so raising it discards
        /// all in-progress saves.
        /// </summary>
        private const int LevelDataVersion = 35; // Increment whenever the json data would change

        // Registred objects
		private static TextMesh s_clockTextMesh;
		/// <summary>
		/// s_solvesTextMesh is rewritten every frame by Update with the capped solve count.
		/// </summary>
		private static TextMesh s_solvesTextMesh;
		private static TextMesh s_totalSolvesTextMesh;

        // Animation
        private static bool s_solveWasActivated;

        // Drag lines
        private static List<GameObject> s_connectorObjects;
        private static int s_curConnectorObjectIndex;

        // Hint
        private static float s_hintTime;

        // Tutorial
        private static bool s_toolsHidden;

        // Completed calculation
        private static int s_movesNeededForPerfect;
        /// <summary>
        /// The move count is written from outside through MovesMade. On success it is compared with
        /// s_movesNeededForPerfect, the number of set palette nodes counted at activation. When the
        /// level is left, any count above zero decides that progress is stored.
        /// </summary>
        private static int s_movesMade;
        private static bool s_perfectLevel;

        // Data upload.
        private static Stack<string> averageLevelTimeQueries;
        #endregion

        // Disable this menu.
		public static void Deactivate()
		{
			// While the level is open this is subscribed to SwatchesGame.TriggerCloseAll, so a
			// global close tears the level down by the same path as leaving it.
			Activate(false);
		}

        /// <summary>
        /// Could be used to have different save game for each level
        /// </summary>
        /// <returns></returns>
		private static string GetLevelID()
		{
            // Used as the suffix of the PlayerPrefs save key "save_<id>", the best-time lookup and
            // the average-time upload queue.
            return GameGlobals.CurrentLevelID;
		}

        /// <summary>
        /// Use this method to activate or deactivate this menu.
        /// </summary>
        /// <param name="p_value">If <c>true</c> it will be activated. Otherwise not.</param>
        public static void Activate(bool p_value)
        {
            // When ShowLevelPrompts reports true, activation is abandoned before anything is
            // loaded, subscribed or reset.
            if (p_value && SwatchesGame.ShowLevelPrompts()) return;
			// Update best time, gets overwritten when activation 
            s_levelBestTime = UserData.GetLevelBestTime(GetLevelID());
            
            if (p_value)
            {
                // Removing before adding keeps Update subscribed once, even when Activate(true)
                // runs twice in a row.
                SwatchesGame.Updating -= Update; SwatchesGame.Updating += Update;
                // The prefab must exist before its registered text meshes and buttons are looked
                // up by name, here and in LoadLevel.
                InstacePrefab();
                SwatchesGame.CurrentState = SwatchesGame.State.LEVEL;
                // Buttons are subscribed at the end of this frame, not immediately.
                CoroutineManager.StartCoroutine(RegisterButtons());

                // The grid is loaded and scrambled before ApplyState runs, because the saved state
                // is written onto the loaded nodes by index.
                LoadLevel(GameGlobals.CurrentGroup, GameGlobals.CurrentLevel);

                string levelUploadID = GetLevelID();
                // The queue is created lazily and never holds the same level twice. Update sends
                // it in one batch once the level clock passes two seconds.
                if (averageLevelTimeQueries == null) { averageLevelTimeQueries = new Stack<string>(); }
                if (!averageLevelTimeQueries.Contains(levelUploadID))
                {
                    averageLevelTimeQueries.Push(levelUploadID);
                }

                // Set completing goals
                foreach(EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
                {
                    // The counter is incremented, not assigned, so a correct count depends on
                    // Clear having reset it to zero when the previous level was left.
                    if(curNode.m_palette && curNode.m_isSet)
                    {
                        s_movesNeededForPerfect++;
                    }
                }

                // These fresh-start values are set before ApplyState, so a valid save then
                // overwrites the clock and the move count.
                s_levelTime = 0f;
                s_hintTime = UnityEngine.Random.Range(s_hintMin, s_hintMax);
                s_movesMade = 0;

                // Drops any save request raised before activation, so the first Update cannot
                // store or delete the state that is about to be restored.
                StoreStateFlag = false;
                // If the restore throws, ApplyState calls ForceFullReset, which runs
                // Activate(false) and Activate(true) from inside this call before the remaining
                // lines run.
                ApplyState();

                EditorSwatchGrid.AddSolveIcons();

                // Removed first, as a failed restore has already run Activate(true) inside this one.
                SwatchesGame.TriggerCloseAll -= Deactivate;
                SwatchesGame.TriggerCloseAll += Deactivate;
            }
            else
            {
                // Handlers are removed immediately here, unlike in the overlay triggers, because
                // the GUI instance is about to be destroyed.
                UnregisterButtons();
                SwatchesGame.Updating -= Update;

                // An unsolved level with at least one move is saved so it can be resumed. A solved
                // or untouched level has its fields reset and its save key deleted.
                if (!s_levelSuccess && s_movesMade > 0)
                    StoreState();
                else
                {
                    Clear();
                    ClearState();
                }

                // The grid is cleared only after StoreState, because StoreState reads the grid
                // nodes.
                EditorSwatchGrid.Clear();
                // If Clear already ran above, s_instance now compares equal to null in Unity, so
                // this call returns at once.
                Clear();
                SwatchesGame.TriggerCloseAll -= Deactivate;

                // Runs after the instance has been destroyed, so its assets can be released.
                Resources.UnloadUnusedAssets();
            }

			// The background hit effect is on while the level is closed and off while it is open.
			SwatchesGame.SetBackgroudHitEffect(!p_value);
			Extras.Activate(p_value);

            // On activation the back button appears only once a level has been finished. On
            // deactivation it is always hidden.
            if (p_value && UserData.HasFinishedALevel)
                Back.Activate(p_value);
            if (!p_value)
                Back.Activate(p_value);

            // Players who have never finished a level get the tutorial overlay on every
            // activation.
            if (p_value && !UserData.HasFinishedALevel)
                TriggerTutorial();
		}

        /// <summary>
        /// Sets a flag to store the state
        /// </summary>
        public static bool StoreStateFlag
        {
            // Update reads and clears this once per frame, then stores or deletes the save
            // depending on whether the level is solved. Activate(true) clears it before restoring.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the moves made.
        /// </summary>
        /// <value>The moves made.</value>
        public static int MovesMade
        {
            // Outside code counts moves through this setter, and ApplyState writes the restored
            // count through it.
            get { return s_movesMade; }
            set { s_movesMade = value; }
        }

        /// <summary>
        /// Checks if this is a perfect solution
        /// </summary>
        /// <value><c>true</c> if [perfect level]; otherwise, <c>false</c>.</value>
        public static bool PerfectLevel
        {
            get { return s_perfectLevel; }
        }

        /// <summary>
        /// Gets or sets the time since start of current level.
        /// </summary>
        /// <value>The level time.</value>
        public static float LevelTime
        {
            get { return s_levelTime; }
            set { s_levelTime = value; }
        }

        /// <summary>
        /// Gets the best time of the current level
        /// </summary>
        /// <value>The level best time.</value>
        public static float LevelBestTime
        {
            get { return s_levelBestTime; }
        }

        private static void ClearState()
        {
            // Deletes only this level's save key. A missing key is left alone.
            string id = "save_" + GetLevelID();
            if (PlayerPrefs.HasKey(id))
                PlayerPrefs.DeleteKey(id);
        }

        /// <summary>
        /// Stores the current level state
        /// </summary>
        private static void StoreState()
        {
            // Without a loaded grid there is nothing to save, and an existing save is left
            // untouched.
            if (EditorSwatchGrid.Instance == null || EditorSwatchGrid.Instance.m_editorNodes == null)
                return;

            // Create json state
            JSONObject jsonNode = new JSONObject(JSONObject.Type.OBJECT);
            // The version, clock, move count and colour-blind index are stored at the top level,
            // and all of them are checked or read back by ApplyState.
            jsonNode.AddField("ver", LevelDataVersion);
            jsonNode.AddField("levelTime", LevelTime);
            jsonNode.AddField("movesMade", MovesMade);
            jsonNode.AddField("colorBlindIndex", EditorSwatchGrid.s_colorBlindIndex);

            JSONObject jsonNodes = new JSONObject(JSONObject.Type.ARRAY);
            jsonNode.AddField("nodes", jsonNodes);

            // Hidden nodes are not written, so a restore changes only nodes that were visible when
            // the state was saved.
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (curNode.m_hidden)
                    continue;

                JSONObject curJsonNode = new JSONObject(JSONObject.Type.OBJECT);
                jsonNodes.Add(curJsonNode);
                // "idx" is used directly as an index into m_editorNodes on restore, so the node
                // order must match between saving and loading the same level.
                curJsonNode.AddField("idx", curNode.m_index);
                // Flags are written as 1 or 0 because ApplyState reads them back as numbers and
                // compares them with 1.
                curJsonNode.AddField("sol", curNode.m_userSolved ? 1 : 0);
                curJsonNode.AddField("k", curNode.m_key ? 1 : 0);
                curJsonNode.AddField("lock", curNode.m_userLocked ? 1 : 0);
                curJsonNode.AddField("set", curNode.m_isSet ? 1 : 0);
                curJsonNode.AddField("pal", curNode.m_palette ? 1 : 0);
                // Both colour lists are stored, so the normal or inverted colour can be chosen at
                // restore time from NegativeMode.
                curJsonNode.AddField("cols", JSONObject.ColorListToJSON(curNode.m_colorBlindColors));
                curJsonNode.AddField("colsi", JSONObject.ColorListToJSON(curNode.m_colorBlindColorsInverted));
            }

            string id = "save_" + GetLevelID();
            // The JSON text is written under "save_<id>" and PlayerPrefs.Save flushes it to
            // storage at once.
            PlayerPrefs.SetString(id, jsonNode.print());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Apply the stored state to currentlevel
        /// </summary>
        private static void ApplyState()
        {
            // Every check before the try block leaves the node colours and flags of the freshly
            // loaded grid untouched.
            if (EditorSwatchGrid.Instance == null || EditorSwatchGrid.Instance.m_editorNodes == null)
                return;

            string json = string.Empty;
            string id = "save_" + GetLevelID();
            
            // A missing key, an empty string, a missing or different version, or a missing
            // colour-blind index all leave the level at its fresh start.
            if (!PlayerPrefs.HasKey(id))
                return;
            
            json = PlayerPrefs.GetString(id);

            // Check if data is valid
            if (string.IsNullOrEmpty(json))
                return;

            JSONObject jsonNode = new JSONObject(json);
            if (jsonNode["ver"] == null)
                return;
            // The version field is read as a number and truncated to int before it is compared.
            if ((int)jsonNode["ver"].n != LevelDataVersion)
                return;

            if (jsonNode["colorBlindIndex"] == null)
                return;

            // A save with zero or fewer moves is ignored, which matches Activate(false) storing
            // state only when moves are above zero.
            int checkMovesMade = (int)jsonNode["movesMade"].n;
            if (checkMovesMade <= 0)
                return;

            // Any exception while the fields are applied is logged and followed by ForceFullReset,
            // which deletes the save and reactivates the level from scratch.
            try
            {
                LevelTime = jsonNode["levelTime"].n;
                MovesMade = checkMovesMade;
                EditorSwatchGrid.s_colorBlindIndex = (int)jsonNode["colorBlindIndex"].n;

                // Apply nodes
                JSONObject jsonNodes = jsonNode["nodes"];
                for (int i = 0; i < jsonNodes.Count; i++)
                {
                    JSONObject jsonGrid = jsonNodes[i];
                    int idx = (int)jsonGrid["idx"].n;
                    // Node lookup is by stored index, so an index past the end throws and takes
                    // the reset path.
                    EditorSwatchGridNode curNode = EditorSwatchGrid.Instance.m_editorNodes[idx];
                    // The key, solved, set and locked flags are restored. The stored "pal" field
                    // is not read back.
                    curNode.m_key = (int)jsonGrid["k"].n == 1;
                    curNode.m_userSolved = (int)jsonGrid["sol"].n == 1;
                    curNode.m_isSet = (int)jsonGrid["set"].n == 1;
                    curNode.m_userLocked = (int)jsonGrid["lock"].n == 1;
                    curNode.m_colorBlindColors = JSONObject.JSONToColorList(jsonGrid["cols"]);
                    curNode.m_colorBlindColorsInverted = JSONObject.JSONToColorList(jsonGrid["colsi"]);

                    // The colour is replaced only when both lists are non-empty. For example, with
                    // index 2 and NegativeMode off it becomes m_colorBlindColors[2]. An index past
                    // the end of either list throws and takes the reset path.
                    if (curNode.m_colorBlindColors != null && curNode.m_colorBlindColors.Count > 0 &&
                        curNode.m_colorBlindColorsInverted != null && curNode.m_colorBlindColorsInverted.Count > 0)
                    {
                        if (!GameGlobals.NegativeMode)
                            curNode.m_color = curNode.m_colorBlindColors[EditorSwatchGrid.s_colorBlindIndex];
                        else
                            curNode.m_color = curNode.m_colorBlindColorsInverted[EditorSwatchGrid.s_colorBlindIndex];
                    }
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogWarning("Failed to ApplyState \"" + ex.Message + "\"");
                ForceFullReset();
            } 
        }

        /// <summary>
        /// Clears this menu.
        /// </summary>
		private static void Clear()
		{
            // Without a GUI instance the fields are not reset at all. Repeated calls after the
            // first are therefore no-ops.
            if (s_instance == null)
                return;

			s_levelTime = 0;
			s_movesNeededForPerfect = 0;
			s_movesMade = 0;
			
			s_perfectLevel = false;
			s_levelSuccess = false;
            s_paused = false;
            s_toolsHidden = false;
			
            // Objects &  components
			s_clockTextMesh = null;
			s_solvesTextMesh = null;
			s_totalSolvesTextMesh = null;
			s_connectorPrefab = null;
			
			EditorSwatchGrid.s_colorBlindIndex = 0;
            // DestroyImmediate removes the instance within this call, so a following
            // Activate(true) in the same frame, as in ForceFullReset, sees s_instance as null and
            // instantiates a fresh GUI.
            GameObject.DestroyImmediate(s_instance);
        }

		private static void InstacePrefab()
		{
			// The prefab is loaded once and the instance created only when none exists, so
			// activating twice reuses the same GUI.
			if(s_prefab == null)
				s_prefab = Resources.Load(s_prefabString) as GameObject;
			
			if(s_instance == null)
				s_instance = GameObject.Instantiate(s_prefab) as GameObject;

            // Objects & components
			s_clockTextMesh = ObjectRegister.Get<TextMesh>("level.clockText");
			s_solvesTextMesh = ObjectRegister.Get<TextMesh>("level.solvesText");
			s_totalSolvesTextMesh = ObjectRegister.Get<TextMesh>("level.totalSolvesText");

            // Cycle color button used only for color blind mode
            SetRegObjHide<GUIHit>("level.cycleColors", !UserData.ColorBlindMode, null);
		}

        private static void Pause(bool p_value)
        {
            // Repeated calls with the same value do nothing, so the node flags are not toggled
            // twice.
            if (s_paused == p_value)
                return;

            s_paused = p_value;
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                // Pausing marks palette nodes as hidden, so while paused every loop here that
                // skips m_hidden nodes also skips them. Every node's GUIHit is disabled while
                // paused.
                if (curNode.m_palette) 
                    curNode.m_hidden = p_value;

                curNode.GetComponent<GUIHit>().enabled = !p_value;
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        private static void Update()
        {
            // Success is checked first, so a success found this frame makes the save step below
            // delete the state instead of storing it.
            LevelSuccessCheck(); // Check a new success

            if (StoreStateFlag)
            {
                StoreStateFlag = false;
                if (!s_levelSuccess)
                    StoreState();
                else
                    ClearState();
            }
            
            // While unpaused the clock advances by the frame time and is shown as an offset from
            // the best time, without hundredths.
            if(!s_paused)
            {
                s_levelTime += Time.deltaTime;
                SetClockText(GetClockText(true, false));
            }

            // Upload level average time, there is a delay of success text start, so try upload
            // a few seconds after start of level. Also let's do it at once
            if (s_levelTime > 2f && averageLevelTimeQueries != null && 
                averageLevelTimeQueries.Count > 0)
            {
                // ToArray on a Stack returns the most recently pushed ID first. All queued IDs go
                // in one call and the queue is then emptied. After a restore the clock can already
                // be past two seconds, so this can fire on the first frame.
                SwatchesServerManager.UpdateMultipleAverageLevelTime(averageLevelTimeQueries.ToArray());
                averageLevelTimeQueries.Clear();
            }

            // The shown count is the smaller of the daily allowance and the stored solves. For
            // example, 7 is shown as "07".
            int solves = Mathf.Min(UserData.GetSolvesPerDay(), UserData.Solves);
            s_solvesTextMesh.text = string.Format("{0:00}", solves);

            // s_solveWasActivated mirrors the last seen solve state. When solve turns on, the wand
            // animation plays forward. When it turns off, the call takes PlaySolveAnimation's stop
            // branch.
            if (s_solveWasActivated != EditorSwatchGrid.IsSolveActivated())
            {
                PlaySolveAnimation(!EditorSwatchGrid.IsSolveActivated(), !EditorSwatchGrid.IsSolveActivated());
                s_solveWasActivated = EditorSwatchGrid.IsSolveActivated();
            }

            // The tutorial layout is applied only while the game state is LEVEL, so an open
            // overlay that changes the state is not disturbed.
            bool activeState = SwatchesGame.CurrentState == SwatchesGame.State.LEVEL;

            // Check for tutorial level
            if(activeState && !s_toolsHidden && !UserData.HasFinishedALevel)
            {
                // Every tool except help is hidden, and s_toolsHidden is set, so this block runs
                // once until the tools are shown again.
                SetHideTools(true, "extras.help");

                // SetHideTools has just hidden the title's parent, so the title is reactivated and
                // given the tutorial text.
                TextMesh titleMesh = ObjectRegister.Get<TextMesh>("level.title");
                titleMesh.gameObject.SetActiveRecursively(true);
                titleMesh.text = "tutorial level";
            }
            // Once a level is finished the tools come back on the next frame spent in the LEVEL
            // state.
            if (activeState && s_toolsHidden && UserData.HasFinishedALevel)
                SetHideTools(false);

            // Hints are checked after the clock and success steps on every frame.
            HintCheck();
        }
		
        private static void HintCheck()
        {
            // While paused the last-hint time keeps being refreshed, so the time spent paused
            // never counts toward the next hint.
            if (s_paused)
            {
                EditorSwatchGrid.UpdateLastHintTime();
                return;
            }

            // A hint appears only in group 0, and only after s_hintTime seconds have passed both
            // since the last hint and since the last move.
            if (EditorSwatchGrid.TimeSinceLastHint() < s_hintTime ||
                EditorSwatchGrid.TimeSinceLastMove() < s_hintTime ||
                GameGlobals.CurrentGroup != 0)
                return;

            // A new threshold is drawn and the hint clock restarted before the search, so an
            // unsuccessful search still waits a full interval before the next try.
            s_hintTime = UnityEngine.Random.Range(s_hintMin, s_hintMax);
            EditorSwatchGrid.UpdateLastHintTime();

            // Picks the first visible set node that is either a palette node or a board node whose
            // colour differs from its goal.
            EditorSwatchGridNode setNode = null;
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (curNode.m_hidden || !curNode.m_isSet)
                    continue;
                if (!curNode.m_palette && curNode.m_color == curNode.GoalColor)
                    continue;

                setNode = curNode;
                break;
            }
            if (setNode == null)
                return;

            // Then picks the first visible board node whose goal colour equals the picked node's
            // colour. The pair is pulsed only when both are found.
            EditorSwatchGridNode goalNode = null;
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (curNode.m_hidden || curNode.m_palette)
                    continue;
                if (curNode.GoalColor != setNode.m_color)
                    continue;

                goalNode = curNode;
                break;
            }
            if (goalNode == null)
                return;

            PlayHintAnim(setNode, 0f);
            PlayHintAnim(goalNode, 0f);
        }

        public static void PlayHintAnim(EditorSwatchGridNode p_node, float p_delay)
        {
            // Each hint pulse lasts 1.4 seconds and starts after p_delay.
            CoroutineManager.StartCoroutine(PulseNode(p_node, 1.4f, p_delay));
        }

        public static void PlaySolveNodeAnim(EditorSwatchGridNode p_node)
        {
            // Both short overloads draw five rounds of lines in each direction.
            PlaySolveNodeAnim(p_node, 5, true, true, 0f);
        }

        public static void PlaySolveNodeAnim(EditorSwatchGridNode p_node, float p_delay)
        {
            PlaySolveNodeAnim(p_node, 5, true, true, p_delay);
        }

        public static void PlaySolveNodeAnim(EditorSwatchGridNode p_node, int p_count, bool p_horiz, bool p_vert, float p_delay = 0f)
        {
            // Each round starts up to two DrawTargetLines coroutines under s_instance. Widths are
            // (0.3 + random × 0.6) × grid step, so a step of 100 gives 30 to 90. Each line is
            // shifted randomly by up to ±20 and drawn at alpha 0.4. The 0 passed as grow time
            // makes each line appear at full length at once, and 0.6 is its fade time.
            float steps = EditorSwatchGrid.Instance.GetGridStepSize();
            Vector3 nodePos = p_node.GetBasePosition();
            bool rev = UnityEngine.Random.value > 0.5f;
            bool uo = UnityEngine.Random.value > 0.5f;

            for (int i = 0; i < p_count; i++)
            {
                float baseFactor = 0.3f;
                float randFactor = 0.6f;
                float randDraw = 20f;
                float randWidthFactor = 0.6f;
                float delayTime = 0f;
                bool llRev = UnityEngine.Random.value > 0.5f;
                float curAlpha = 0.4f;
                float hd = p_delay;
                float vd = p_delay + 0.1f;

                // A board node that is not yet set is drawn in its goal colour. Every other node
                // is drawn in its current colour.
                Color drawColor = p_node.m_color;

                if (!p_node.m_isSet && !p_node.m_palette)
                    drawColor = p_node.GoalColor;

                // The p_horiz branch passes false, which DrawTargetLines draws as a line along y
                // shifted along x. The p_vert branch passes true, giving a line along x shifted
                // along y and started 0.1 s later.
                if (p_horiz)
                    CoroutineManager.StartCoroutine(DrawTargetLines(
                        nodePos + Vector3.right * UnityEngine.Random.Range(-randDraw, randDraw),
                        drawColor,
                        (baseFactor + UnityEngine.Random.value * randFactor) * steps,
                        s_instance.transform,
                        false,
                        UnityEngine.Random.value > 0.5f,
                        hd,
                        curAlpha,
                        delayTime,
                        randWidthFactor
                        ));                    

                if (p_vert)
                    CoroutineManager.StartCoroutine(DrawTargetLines(
                        nodePos + Vector3.up * UnityEngine.Random.Range(-randDraw, randDraw),
                        drawColor,
                        (baseFactor + UnityEngine.Random.value * randFactor) * steps,
                        s_instance.transform,
                        true,
                        UnityEngine.Random.value > 0.5f,
                        vd,
                        curAlpha,
                        delayTime,
                        randWidthFactor
                        ));
            }
        }

        /// <summary>
        /// Triggers the back.
        /// </summary>
        private static void TriggerBack()
        {
            // The level is deactivated first, so progress is stored and the GUI destroyed before
            // the group menu opens.
            Activate(false);
            GroupMenu.Activate(true);
        }

        /// <summary>
        /// Triggers the reset.
        /// </summary>
        private static void TriggerReset()
        {
            // Collects the empty palette slots and the visible, set board nodes that hold a placed
            // colour. Key nodes count only when the user has solved them.
            SwatchesGame.PlayForwardSound();
            
			bool hasFail = false;
            
            List<EditorSwatchGridNode> resNodes = new List<EditorSwatchGridNode>();
            List<EditorSwatchGridNode> palNodes = new List<EditorSwatchGridNode>();
			
			foreach(EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
			{
				if(curNode.m_palette && !curNode.m_isSet)
				    palNodes.Add(curNode);
				
				// A locked node among these sets hasFail and is kept in place, while each unlocked
				// node is queued to be returned to the palette.
				if(curNode.m_hidden || !curNode.m_isSet || curNode.m_palette || (curNode.m_key && !curNode.m_userSolved))
					continue;
				if(curNode.m_userLocked)
					hasFail = true;
				else
				    resNodes.Add(curNode);
			}

			// With no locked node found, the whole level is rebuilt through ForceFullReset, which
			// also deletes the save.
			if(!hasFail)
            {
                // No sense staying here if nothing was changed:
                resNodes.Clear(); resNodes = null;
                palNodes.Clear(); palNodes = null;
                ForceFullReset();
            }
			else
			{
                // The locked case swaps the i-th returned node with the i-th empty palette slot,
                // so it needs at least as many empty slots as nodes to return. It then pauses,
                // blocks input and opens the locked-nodes menu, and CloseReset undoes this.
                CoroutineManager.StartCoroutine(DelayUnregisterButtons());
                EditorSwatchGrid.ClearSelection();
                EditorSwatchGrid.ClearDrag();
				// Swap result colors into palette again
				for(int i = 0; i < resNodes.Count; i++)
					EditorSwatchGridNode.SwapNodes(resNodes[i], palNodes[i]);

                Back.Activate(false);
				Pause(true);
				SetHidePalette(true);
                SetPaletteActive(false);
				SetHideTools(true);
                SetBoardActive(false);
                ResetLockedNodesMenu.Activate(true);
            }
        }

        public static void ForceFullReset()
        {
            // Activate(false) may store the state because moves are above zero. The Clear that
            // follows finds the instance already destroyed and returns at once.
            Activate(false);
            Clear();
            ClearState(); // Else it will call store state which will recreate the state again
            Activate(true);
        }

        /// <summary>
        /// Closes the reset.
        /// </summary>
        public static void CloseReset()
        {
            // Reverses the locked branch of TriggerReset: the state returns to LEVEL, the game
            // unpauses, board, palette and tools are shown and input-enabled, and buttons are
            // re-subscribed at the end of the frame.
            SwatchesGame.CurrentState = SwatchesGame.State.LEVEL;
            
            Pause(false);
            SetHideTools(false);
			SetHidePalette(false);
            SetPaletteActive(true);
			SetHideBoard(false);
            SetBoardActive(true);
            Back.Activate(true);

            CoroutineManager.StartCoroutine(RegisterButtons());

            SwatchesGame.PlayBackwardSound();
        }

        private static void TriggerCycleColors()
        {
            EditorSwatchGrid.CycleColorBlind();
        }

        private static void TriggerSolve()
        {
            // The first solve use is diverted to the first-solve overlay. Its close sets
            // FirstSolve and calls this method again, which then reaches the real toggle.
            bool preActiv = EditorSwatchGrid.IsSolveActivated();
            if (!preActiv && !UserData.FirstSolve)
            {
                TriggerFirstSolve();
                return;
            }

            EditorSwatchGrid.TriggerSolve();
            // If solve was off and is still off after the toggle, no solves are left, so the empty
            // animation and the no-more-solves overlay follow.
            if (!preActiv && !EditorSwatchGrid.IsSolveActivated())
            {
                PlaySolveEmptyAnimation();
                TriggerNoMoreSolves();
            }

            // The sound follows the resulting state: forward when solve is now on, backward when
            // it is off.
            if (EditorSwatchGrid.IsSolveActivated())
                SwatchesGame.PlayForwardSound();
            else
                SwatchesGame.PlayBackwardSound();
        }

        public static void PlaySolveEmptyAnimation()
        {
            // Does nothing when the wand button or its "solveEmpty" clip is missing. Otherwise it
            // plays that clip from the start at normal speed.
            GUIHit wandButton = ObjectRegister.Get<GUIHit>("level.wand");
            if (wandButton == null)
                return;

            AnimationState state = wandButton.animation["solveEmpty"];
            const float SPEED = 1.0f;

            if (state == null)
                return;

            state.time = 0;
            state.speed = SPEED;
            wandButton.animation.Play("solveEmpty");
        }

        public static void PlaySolveAnimation(bool p_stop, bool p_reversed)
        {
            GUIHit wandButton = ObjectRegister.Get<GUIHit>("level.wand");
            if (wandButton == null)
                return;

            Animation anim = wandButton.animation;

            // The stop branch samples "solveEmpty" at time 0 and then stops it, which leaves the
            // wand posed at that clip's first frame.
            if (p_stop)
            {
                AnimationState sf = anim["solveEmpty"];
                anim.Stop("solveActive");
                anim.Play("solveEmpty");
                sf.time = 0.0f;
                anim.Sample();
                anim.Stop("solveEmpty");
                return;
            }

            AnimationState state = anim["solveActive"];
            const float SPEED = 1.3f;

            if (state == null)
                return;
                
            // When not reversed, "solveActive" plays from the start at speed 1.3. When reversed,
            // it plays from its end at speed -1.3.
            if (!p_reversed)
            {
                state.time = 0;
                state.speed = SPEED;
            }
            else
            {
                state.time = state.length;
                state.speed = -SPEED;
            }
            anim.Play("solveActive");
        }

        public static void TriggerNext()
        {
            // Deactivates first so progress is stored under the current level ID before the ID
            // changes.
            Activate(false);
            GameGlobals.Level.SetNextLevel();
            if (!GameGlobals.Level.IsCurrentLevelValid())
            {
                // Past the last level of a group, play moves to level 0 of the next group. If that
                // is still invalid, the groups menu opens instead.
                GameGlobals.Level.SetNextGroup();
                GameGlobals.CurrentLevel = 0;
            }

            if (GameGlobals.Level.IsCurrentLevelValid())
                Activate(true);
            else
                GroupsMenu.Activate(true);

            SwatchesGame.PlayForwardSound();
        }

        public static void TriggerPrevious()
        {
            Activate(false);
            GameGlobals.Level.SetPreviousLevel();
            if (!GameGlobals.Level.IsCurrentLevelValid())
            {
                GameGlobals.Level.SetPreviousGroup();
                // CurrentLevelCount is read after SetPreviousGroup, so this selects the last level
                // of the group just entered.
                GameGlobals.CurrentLevel = GameGlobals.CurrentLevelCount - 1;
            }

            if (GameGlobals.Level.IsCurrentLevelValid())
                Activate(true);
            else
                GroupsMenu.Activate(true);

            SwatchesGame.PlayBackwardSound();
        }

        /// <summary>
        /// Handlers are removed before they are added, so a second call (a failed restore runs
        /// Activate inside Activate) still leaves each button firing once.
        /// </summary>
        private static IEnumerator RegisterButtons()
        {
            // Waits for the end of the current frame before attaching handlers. Because
            // UnregisterButtons runs first, repeated calls never stack a handler twice.
            yield return new WaitForEndOfFrame();
            UnregisterButtons();

            // Register back.button
            GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
            if (backButton != null)
                backButton.Trigger += TriggerBack;

            // Register level.reset
            GUIHit resetButton = ObjectRegister.Get<GUIHit>("level.reset");
            if (resetButton != null)
                resetButton.Trigger += TriggerReset;

            // Register level.next
            GUIHit nextButton = ObjectRegister.Get<GUIHit>("level.next");
            if (nextButton != null)
                nextButton.Trigger += TriggerNext;

            // Register level.previous
            GUIHit prevButton = ObjectRegister.Get<GUIHit>("level.previous");
            if (prevButton != null)
                prevButton.Trigger += TriggerPrevious;

            //Register level.solve
            GUIHit wandButton = ObjectRegister.Get<GUIHit>("level.wand");
            if (wandButton != null)
                wandButton.Trigger += TriggerSolve;

            // Register level.cycleColors
            GUIHit cycleColorsButton = ObjectRegister.Get<GUIHit>("level.cycleColors");
            if (cycleColorsButton != null)
                cycleColorsButton.Trigger += TriggerCycleColors;

            // Register extras.help
            GUIHit helpButton = ObjectRegister.Get<GUIHit>("extras.help");
            if (helpButton != null)
                helpButton.Trigger += TriggerHelpOptions;

            // Register extras.options
            GUIHit optionsButton = ObjectRegister.Get<GUIHit>("extras.options");
            if (optionsButton != null)
                optionsButton.Trigger += TriggerOptions;
        }

        /// <summary>
        /// Used by the overlay Trigger methods, which themselves run as button handlers, so the
        /// removal happens at the end of the frame rather than within the handler call.
        /// </summary>
        private static IEnumerator DelayUnregisterButtons()
        {
            yield return new WaitForEndOfFrame();
            UnregisterButtons();
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so this can run any number of
        /// times. A button that is not registered is skipped.
        /// </summary>
        private static void UnregisterButtons()
        {
            // Unregister back.button
            GUIHit backButton = ObjectRegister.Get<GUIHit>("back.button");
            if (backButton != null)
                backButton.Trigger -= TriggerBack;

            // Unregister level.reset
            GUIHit resetButton = ObjectRegister.Get<GUIHit>("level.reset");
            if (resetButton != null)
                resetButton.Trigger -= TriggerReset;

            // Unregister level.next
            GUIHit nextButton = ObjectRegister.Get<GUIHit>("level.next");
            if (nextButton != null)
                nextButton.Trigger -= TriggerNext;

            // Unregister level.previous
            GUIHit prevButton = ObjectRegister.Get<GUIHit>("level.previous");
            if (prevButton != null)
                prevButton.Trigger -= TriggerPrevious;

            //Unregister level.solve
            GUIHit wandButton = ObjectRegister.Get<GUIHit>("level.wand");
            if (wandButton != null)
                wandButton.Trigger -= TriggerSolve;

            // Unregister level.cycleColors
            GUIHit cycleColorsButton = ObjectRegister.Get<GUIHit>("level.cycleColors");
            if (cycleColorsButton != null)
                cycleColorsButton.Trigger -= TriggerCycleColors;

            // Unregister extras.help
            GUIHit helpButton = ObjectRegister.Get<GUIHit>("extras.help");
            if (helpButton != null)
                helpButton.Trigger -= TriggerHelpOptions;

            // Unregister extras.options
            GUIHit optionsButton = ObjectRegister.Get<GUIHit>("extras.options");
            if (optionsButton != null)
                optionsButton.Trigger -= TriggerOptions;
        }

        public static void TriggerNoMoreSolves()
        {
            CoroutineManager.StartCoroutine(DelayUnregisterButtons());
            // The clock and hints are paused by setting s_paused directly rather than calling
            // Pause. Palette nodes stay visible with their GUIHit enabled, and input is blocked
            // through SetBoardActive and SetPaletteActive instead.
            s_paused = true;
            SetBoardActive(false);
            SetPaletteActive(false);
            Back.Activate(false);
            // All tools are hidden except the wand.
            SetHideTools(true, "level.wand");
            NoMoreSolvesMenu.Activate(true);
        }

        public static void CloseNoMoreSolves()
        {
            Back.Activate(false);
            Back.Activate(true);
            SwatchesGame.CurrentState = SwatchesGame.State.LEVEL;

            CoroutineManager.StartCoroutine(RegisterButtons());

            // The board and palette are hidden and then shown again, so their node objects pass
            // through SetActiveRecursively(false) before (true).
            s_paused = false;
            SetHideBoard(true);
            SetHidePalette(true);
            NoMoreSolvesMenu.Activate(false);
            SetHideTools(false);
            SetHidePalette(false);
            SetHideBoard(false);
            SetBoardActive(true);
            SetPaletteActive(true);
            SwatchesGame.PlayForwardSound();
        }

        public static void TriggerFirstSolve()
        {
            // The flag is set at once, so this overlay appears only the first time solve is
            // pressed.
            UserData.FirstSolve = true;
            CoroutineManager.StartCoroutine(DelayUnregisterButtons());
            s_paused = true;
            SetBoardActive(false);
            SetPaletteActive(false);
            Back.Activate(false);
            SetHideTools(true, "level.wand");
            FirstSolveMenu.Activate(true);
        }

        public static void CloseFirstSolve()
        {
            Back.Activate(false);
            Back.Activate(true);
            SwatchesGame.CurrentState = SwatchesGame.State.LEVEL;

            CoroutineManager.StartCoroutine(RegisterButtons());
            s_paused = false;
            SetHideBoard(true);
            SetHidePalette(true);
            FirstSolveMenu.Activate(false);
            SetHideTools(false);
            SetHidePalette(false);
            SetHideBoard(false);
            SetBoardActive(true);
            SetPaletteActive(true);
            SwatchesGame.PlayForwardSound();

            // Re-enters TriggerSolve, now past the first-solve check, to perform the actual
            // toggle.
            TriggerSolve();
        }

        public static void CloseTutorial()
        {
            EditorSwatchGrid.ClearSelection();
            Back.Activate(false);

            // The back button is shown again only for players who have already finished a level,
            // matching Activate.
            if (UserData.HasFinishedALevel)
                Back.Activate(true);

            SwatchesGame.CurrentState = SwatchesGame.State.LEVEL;

            CoroutineManager.StartCoroutine(RegisterButtons());
            s_paused = false;
            SetHideBoard(true);
            SetHidePalette(true);
            TutorialMenu.Activate(false);
            SetHideTools(false);
            SetHidePalette(false);
            SetPaletteActive(true);
            // Sets the palette scale back to 1 on every visible palette node and on
            // EditorSwatchGrid.
            SetPaletteScale(1f);
            SetHideBoard(false);
            SetBoardActive(true);
            SwatchesGame.PlayBackwardSound();
        }

        public static void TriggerTutorial()
        {
            // Solve is turned off and the tutorial flag saved before the board is blocked and the
            // overlay opens.
            EditorSwatchGrid.DeactivateSolve();

            CoroutineManager.StartCoroutine(DelayUnregisterButtons());
			
			UserData.HasWatchedTutorial = true;
			
            s_paused = true;
			EditorSwatchGrid.ClearSelection();
            SetBoardActive(false);
            Back.Activate(false);
            TutorialMenu.Activate(true);
            SetHideTools(true);
            SetHidePalette(true);
            SwatchesGame.PlayForwardSound();

            // Swap in some colors, if no colors are set
            bool missingNodes = true;
            EditorSwatchGridNode fromNode = null;
            EditorSwatchGridNode toNode = null;
            foreach (EditorSwatchGridNode node in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (node.m_hidden || node.m_key)
                    continue;

                if (missingNodes && node.m_palette && node.m_isSet)
                    missingNodes = false;

                if (toNode == null && node.m_palette)
                    toNode = node;
                if (fromNode == null && !node.m_palette && node.m_isSet && node.m_color != node.GoalColor)
                    fromNode = node;

                if (toNode != null && fromNode != null && !missingNodes)
                    break;
            }

            // With no colour in the palette, the misplaced board node's colour is moved into the
            // first palette slot. This step uses both toNode and fromNode.
            if (missingNodes )
            {
                toNode.m_color = fromNode.m_color;
                toNode.m_isSet = true;
                fromNode.m_isSet = false;
            }
        }

        private static void TriggerOptions()
        {
            // Options and help share one pattern: turn solve off, clear the selection, drop the
            // handlers after the frame, pause, hide tools, palette and board, and enable the
            // background hit effect.
            EditorSwatchGrid.DeactivateSolve();
			EditorSwatchGrid.ClearSelection();
            CoroutineManager.StartCoroutine(DelayUnregisterButtons());
            s_paused = true;
            Back.Activate(false);
            OptionsMenu.Activate(true);
            SetHideTools(true);
            SetHidePalette(true);
            SetHideBoard(true);
			SwatchesGame.SetBackgroudHitEffect(true);
            SwatchesGame.PlayForwardSound();
        }

        /// <summary>
        /// Reverses TriggerOptions and sets the state back to LEVEL. The handlers return at the end
        /// of the frame.
        /// </summary>
        public static void CloseOptions()
        {
			EditorSwatchGrid.ClearSelection();
            OptionsMenu.Activate(false);
            Back.Activate(true);
            CoroutineManager.StartCoroutine(RegisterButtons());
            SwatchesGame.CurrentState = SwatchesGame.State.LEVEL;
            s_paused = false;
			SwatchesGame.SetBackgroudHitEffect(false);
            SetHideTools(false);
            SetHidePalette(false);
			SetHideBoard(false);
        }

        /// <summary>
        /// Same sequence as TriggerOptions, but opens HelpOptions, which CloseHelpOptions undoes.
        /// </summary>
        private static void TriggerHelpOptions()
        {
			EditorSwatchGrid.DeactivateSolve();
			EditorSwatchGrid.ClearSelection();
            CoroutineManager.StartCoroutine(DelayUnregisterButtons());
            s_paused = true;
            Back.Activate(false);
            HelpOptions.Activate(true);
            SetHideTools(true);
            SetHidePalette(true);
            SetHideBoard(true);
			SwatchesGame.SetBackgroudHitEffect(true);
            SwatchesGame.PlayForwardSound();
        }

        public static void CloseHelpOptions()
        {
			EditorSwatchGrid.ClearSelection();
            HelpOptions.Activate(false);
            Back.Activate(true);
            CoroutineManager.StartCoroutine(RegisterButtons());
            SwatchesGame.CurrentState = SwatchesGame.State.LEVEL;
            s_paused = false;
			SwatchesGame.SetBackgroudHitEffect(false);
            SetHideTools(false);
            SetHidePalette(false);
            SetHideBoard(false);
        }

        private static void SetRegObjHide<T>(string p_id, bool p_value, List<string> p_skip) where T : Component
		{
            // An ID in the skip list is left untouched.
            if (p_skip != null && p_skip.Contains(p_id))
                return;

            // The parent object of the registered component is toggled, not the component's own
            // object.
            ObjectRegister.Get<T>(p_id).transform.parent.gameObject.SetActiveRecursively(!p_value);
		}

        public static void SetHideTools(bool p_value)
        {
            // Casting null selects the list overload, which then skips nothing.
            SetHideTools(p_value, null as List<string>);
        }

        public static void SetHideTools(bool p_value, string p_skip)
        {
            // A single ID is wrapped in a one-item list. A null ID gives a list whose only entry
            // matches no registered name.
            List<string> toSkip = new List<string>();
            toSkip.Add(p_skip);
            SetHideTools(p_value, toSkip);
        }

        public static void SetHideTools(bool p_value, List<string> p_skip)
        {
            // Update reads this flag to decide whether the tutorial layout still needs to be
            // applied or removed.
            s_toolsHidden = p_value;

            SetRegObjHide<GUIHit>("extras.help", p_value, p_skip);
            SetRegObjHide<GUIHit>("extras.options", p_value, p_skip);
            SetRegObjHide<GUIHit>("level.next", p_value, p_skip);
            SetRegObjHide<GUIHit>("level.previous", p_value, p_skip);
            SetRegObjHide<GUIHit>("level.wand", p_value, p_skip);
            // The cycle-colours button is hidden whenever the tools are hidden or colour-blind
            // mode is off.
            SetRegObjHide<GUIHit>("level.cycleColors", p_value || !UserData.ColorBlindMode, p_skip); // only for color blind mode
            SetRegObjHide<GUIHit>("level.reset", p_value, p_skip);
            SetRegObjHide<TextMesh>("level.clockText", p_value, p_skip);
            SetRegObjHide<TextMesh>("level.title", p_value, p_skip);
        }

        public static void SetHidePalette(bool p_value)
		{
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                // Only visible palette nodes are touched. Pause(true) marks palette nodes hidden,
                // so while paused this loop, SetPaletteScale and SetPaletteActive skip them.
                if (!curNode.m_palette || curNode.m_hidden)
                    continue;

                curNode.gameObject.SetActiveRecursively(!p_value);
            }
        }

        public static void SetPaletteScale(float p_value)
        {
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (!curNode.m_palette || curNode.m_hidden)
                    continue;

                // The scale is set on each visible palette node and also on
                // EditorSwatchGrid.s_paletteScale.
                curNode.m_resultColorScale = p_value;
            }
            EditorSwatchGrid.s_paletteScale = p_value;
        }

        public static void SetPaletteActive(bool p_value)
        {
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (!curNode.m_palette || curNode.m_hidden)
                    continue;

                // Input is toggled through each node's GUIHit ignore flag, and
                // EditorSwatchGrid.PaletteActive is updated to match.
                curNode.SetGUIHitIgnore(!p_value);
            }
            EditorSwatchGrid.PaletteActive = p_value;
        }

        public static void SetBoardActive(bool p_value)
        {
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                // Board nodes are the visible nodes that are not palette nodes, and only their
                // input is toggled here.
                if (curNode.m_palette || curNode.m_hidden)
                    continue;

                curNode.SetGUIHitIgnore(!p_value);
            }
        }

        public static void SetHideBoard(bool p_value)
        {
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (curNode.m_palette || curNode.m_hidden)
                    continue;

                curNode.gameObject.SetActiveRecursively(!p_value);
            }
        }

		/// <summary>
        /// Sets the clock text.
        /// </summary>
        /// <param name="p_text">P_text.</param>
		public static void SetClockText(string p_text)
		{
            // The text mesh is null before InstacePrefab and after Clear, so calls at those times
            // are ignored.
            if (s_clockTextMesh == null) return;

			s_clockTextMesh.text = p_text;
		}

        /// <summary>
        /// The third field is hundredths of a second. For example, 125.456 gives 2 minutes, 5
        /// seconds and round(45.6) = 46, shown as "02:05:46". With hundredths the time is rounded
        /// to them first, so 4.996 shows as "00:05:00".
        /// </summary>
        public static string FormatTime(float p_time, bool p_ms, bool p_abs)
        {
            float offsetTime = p_time;
            // With p_abs the sign is dropped, so callers such as GetClockText add their own
            // prefix.
            if (p_abs)
                offsetTime = Mathf.Abs(offsetTime);
            if (p_ms)
                offsetTime = Mathf.Round(offsetTime * 100.0f) / 100.0f;

            // Without hundredths the seconds are floored, not rounded. For example, 59.9 shows as
            // "00:59" and 61.2 as "01:01".
            int offsetMin = Mathf.FloorToInt(offsetTime / 60.0f);
            int offsetSec = Mathf.FloorToInt(offsetTime - (offsetMin * 60.0f));
            int offsetMS = Mathf.RoundToInt((offsetTime - Mathf.Floor(offsetTime)) * 100.0f);

            if (p_ms)
                return string.Format("{0:00}:{1:00}:{2:00}", offsetMin, offsetSec, offsetMS);
            return string.Format("{0:00}:{1:00}", offsetMin, offsetSec);
        }

		public static string GetClockText(bool p_offsetBest, bool p_ms)
		{
            // The offset is measured from the best time and the sign shown as the prefix. For
            // example, time 40 against best 52.5 gives "-00:12". An offset of exactly zero gets
            // "+". With no best time yet, the best time is 0 and the display is "+" plus the
            // elapsed time.
            float offsetTime = s_levelTime - s_levelBestTime;

            string prefix = "+";
            if (offsetTime < 0f)
                prefix = "-";

            // Without the offset, the elapsed time is shown as it is, with no prefix.
            if (!p_offsetBest)
            {
                offsetTime = s_levelTime;
                prefix = string.Empty;
            }

            // FormatTime gets p_abs true, so the magnitude is formatted and the sign comes only
            // from the prefix.
            return prefix + FormatTime(offsetTime, p_ms, true);
		}
		
		public static void LoadLevel(int p_group, int p_level)
        {
			// The level source is found by group and level index in GameGlobals.LevelGroups.
			EditorSwatchGrid.Load(GameGlobals.LevelGroups[p_group]
                .m_levels[p_level].m_levelSource);
            
            // Outside play mode the level is only loaded. In play mode it is flattened, processed
            // and scrambled, in that order, before the title is set.
            if (Application.isPlaying)
            {
                EditorSwatchGrid.FlattenColors();
                EditorSwatchGrid.ProcessLevel();
                EditorSwatchGrid.Scramble();

                // Update title
                TextMesh titleMesh = ObjectRegister.Get<TextMesh>("level.title");
                if (titleMesh != null)
                {
                    string negChar = string.Empty;
                    if (GameGlobals.NegativeMode)
                        negChar = "-";
                    
                    string bestTimeChar = string.Empty;
                    // s_levelBestTime was refreshed by Activate before LoadLevel was called, so
                    // the marker reflects the stored best time. A character with code 176 is
                    // appended once a best time above zero exists.
                    if (s_levelBestTime > 0f)
                        bestTimeChar = " " + System.Convert.ToChar(176).ToString();

                    // The level number is 1-based and carries a "-" in negative mode. For example,
                    // CurrentLevel 2 in negative mode gives "<group> level -3".
                    titleMesh.text = GameGlobals.s_curGroupID +
                        " level " + negChar + (GameGlobals.CurrentLevel + 1) + bestTimeChar;
                }
            }
		}

		public static IEnumerator DrawEndLines(Vector3 p_fromPos, Color p_color, float p_width, Transform p_parent, bool p_horiz, bool p_reverse, float p_delay, float p_alpha, bool p_fadeAndDestroy)
		{
            // An optional delay comes first. The screen size is then read after the delay, so a
            // resize during the wait is taken into account.
            if (p_delay > 0f)
                yield return new WaitForSeconds(p_delay);

            // The screen size is scaled to world units by orthographicSize / 384. The multiplier
            // is 768 / height, or 1024 / height when the screen is taller than wide.
            float orthScale = GameGlobals.MainCamera.orthographicSize / 384.0f;
            float width = GameGlobals.MainCamera.GetScreenWidth() * orthScale;
            float height = GameGlobals.MainCamera.GetScreenHeight() * orthScale;
            float multiplier = 768.0f / height;
            
            if (width < height)
                multiplier = 1024.0f / height;

            Vector3 newfromPos;
            Vector3 newToPos;
			// A line along y keeps p_fromPos's x and z, and runs from (height / 2) × 1.5 ×
			// multiplier on one side to the same distance on the other, with p_reverse choosing
			// the starting side. For example, a world height of 768 with multiplier 1 gives -576
			// to 576.
			if (!p_horiz)
			{
				newfromPos = p_fromPos + Vector3.right * UnityEngine.Random.Range(-p_width, p_width) * 0.0f;
                newfromPos.y = (height / 2.0f) * 1.5f * (p_reverse ? 1.0f : -1.0f) * multiplier;
				newToPos = newfromPos;
				newToPos.y *= -1.0f;
			}
			else
			{
				newfromPos = p_fromPos + Vector3.up * UnityEngine.Random.Range(-p_width, p_width) * 0.0f;
				newfromPos.x = (width / 2.0f) * 1.5f * (p_reverse ? 1.0f : -1.0f) * multiplier;
				newToPos = newfromPos;
				newToPos.x *= -1.0f;
			}

            float timeLine = 0.2f;
            float curTime = 0.0f;

			if(s_connectorPrefab == null)
				s_connectorPrefab = Resources.Load("GUI/Connector") as GameObject;

            // The z offset is applied before parenting, and then the connector is placed under
            // p_parent.
            GameObject connector = (GameObject)GameObject.Instantiate(s_connectorPrefab);
			connector.transform.localPosition += Vector3.forward * p_fromPos.z;
			connector.transform.parent = p_parent;

            MeshFilter meshFilter = connector.GetComponent<MeshFilter>();
            MeshRenderer meshRenderer = connector.GetComponent<MeshRenderer>();
            Mesh mesh = new Mesh();
            meshFilter.sharedMesh = mesh;

            // Reading meshRenderer.material gives this renderer its own material instance, which
            // is why the fade branch destroys it along with the mesh.
            Material material = meshRenderer.material;
            float alpha = material.color.a * p_alpha;
            float colorScale = 1.0f;

            material.color = new Color(
                p_color.r * colorScale,
                p_color.g * colorScale,
                p_color.b * colorScale,
                alpha);

            // The line grows over 0.2 s, redrawn at end of frame with the reached fraction, and
            // the last call draws it at full length.
            while (curTime < timeLine)
            {
                yield return new WaitForEndOfFrame();
                float factor = curTime / timeLine;
                float startFactor = 1.0f;
                DrawConnector.DrawLine(newfromPos, newToPos, startFactor, factor, mesh, p_width);
                curTime += Time.deltaTime;
            }

            // Set end factor to 1.0f
            DrawConnector.DrawLine(
                newfromPos, newToPos,
                1.0f, 1.0f,
                mesh, p_width);

            // Without fade-and-destroy the line stays at full alpha under p_parent. When fading,
            // the alpha reaches 0 after 1 s because Lerp clamps, and the objects are destroyed
            // after 2 s.
            if (p_fadeAndDestroy)
            {
                curTime = 0.0f;
                while (curTime < timeLine * 10.0f)
                {
                    yield return new WaitForEndOfFrame();
                    float factor = curTime / (timeLine * 5.0f);

                    material.color = new Color(
                        p_color.r * colorScale,
                        p_color.g * colorScale,
                        p_color.b * colorScale,
                        Mathf.Lerp(alpha, 0.0f, factor));

                    curTime += Time.deltaTime;
                }
                GameObject.Destroy(material);
                GameObject.Destroy(mesh);
                GameObject.Destroy(connector);
            }
		}

        public static IEnumerator PulseNode(EditorSwatchGridNode p_node, float p_time, float p_delay)
        {
            float curTime = 0.0f;
            // The base scale is captured before the delay and restored at the end.
            Vector3 baseScale = p_node.transform.localScale;

            yield return new WaitForSeconds(p_delay);

            while (curTime < p_time)
            {
                Vector3 curScale = baseScale;
                // The scale follows two full sine cycles over p_time, with a 30% swing. At one
                // eighth of p_time, sin(π/2) = 1 gives 1.3 times the base scale, and at one
                // quarter it is back to 1.
                curScale *= 1.0f + Mathf.Sin((curTime / p_time) * Mathf.PI * 4.0f) * 0.3f;
                p_node.transform.localScale = curScale;
                yield return new WaitForEndOfFrame();
                curTime += Time.deltaTime;
            }
            p_node.transform.localScale = baseScale;
        }

        public static IEnumerator DrawTargetLines(Vector3 p_fromPos, Color p_color, float p_width, Transform p_parent, bool p_horiz, bool p_reverse, float p_delay, float p_alpha, float p_time, float p_fadeTime)
        {
            yield return new WaitForSeconds(p_delay);

            // Calculate screen width for random width position of target
            float orthScale = GameGlobals.MainCamera.orthographicSize / 384.0f;
            // screenScale cancels pixelHeight, so height is always 768 × orthScale and the
            // multiplier is 1 / orthScale. In portrait it is 1024 / height instead. For example,
            // orthographicSize 384 gives height 768 and multiplier 1.
            float screenScale = 768.0f / (float)GameGlobals.MainCamera.pixelHeight;
            float width = GameGlobals.MainCamera.pixelWidth * orthScale * screenScale;
            float height = GameGlobals.MainCamera.pixelHeight * orthScale * screenScale;
            float multiplier = 768.0f / height;

            if (width < height)
                multiplier = 1024.0f / height;

            Vector3 newfromPos;
            Vector3 newToPos;
            if (!p_horiz)
            {
                newfromPos = p_fromPos + Vector3.right * UnityEngine.Random.Range(-p_width, p_width) * 0.0f;
                newfromPos.y = (height / 2.0f) * 1.5f * (p_reverse ? 1.0f : -1.0f) * multiplier;
                newToPos = newfromPos;
                newToPos.y *= -1.0f;
            }
            else
            {
                newfromPos = p_fromPos + Vector3.up * UnityEngine.Random.Range(-p_width, p_width) * 0.0f;
                newfromPos.x = (width / 2.0f) * 1.5f * (p_reverse ? 1.0f : -1.0f) * multiplier;
                newToPos = newfromPos;
                newToPos.x *= -1.0f;
            }

            float timeLine = p_time;
            float curTime = 0.0f;

            // The line uses the connector prefab, loaded lazily and shared with DrawEndLines.
            // Parenting is skipped when p_parent is null.
            if (s_connectorPrefab == null)
                s_connectorPrefab = Resources.Load("GUI/Connector") as GameObject;

            GameObject connector = (GameObject)GameObject.Instantiate(s_connectorPrefab);
            connector.transform.localPosition += Vector3.forward * p_fromPos.z;
            if (p_parent != null)
                connector.transform.parent = p_parent;

            MeshFilter meshFilter = connector.GetComponent<MeshFilter>();
            MeshRenderer meshRenderer = connector.GetComponent<MeshRenderer>();
            Mesh mesh = new Mesh();
            meshFilter.sharedMesh = mesh;

            Material material = meshRenderer.material;
            float alpha = p_alpha;
            float colorScale = 1.0f;
            float length = 1.0f;

            material.color = new Color(
                p_color.r * colorScale,
                p_color.g * colorScale,
                p_color.b * colorScale,
                alpha);

            // The line grows over p_time. With p_time 0 the loop runs no frames and the line is
            // drawn at full length at once.
            while (curTime < timeLine)
            {
                yield return new WaitForEndOfFrame();
                float factor = curTime / timeLine;
                float startFactor = 1.0f;
                DrawConnector.DrawLine(newfromPos, newToPos, startFactor, factor, mesh, p_width);
                curTime += Time.deltaTime;
            }

            // Set end factor to 1.0f
            DrawConnector.DrawLine(
                newfromPos, newToPos,
                1.0f, 1.0f,
                mesh, p_width);


            curTime = 0.0f;
            // The alpha fades linearly to 0 over p_fadeTime.
            while (curTime < p_fadeTime)
            {
                yield return new WaitForEndOfFrame();
                float factor = curTime / p_fadeTime;

                material.color = new Color(
                    p_color.r * colorScale,
                    p_color.g * colorScale,
                    p_color.b * colorScale,
                    Mathf.Lerp(alpha, 0.0f, factor));

                curTime += Time.deltaTime;
            }

            // With no fade time the line is never destroyed here, so it lasts until its parent is
            // destroyed.
            if (p_fadeTime > 0f)
            {
                GameObject.Destroy(material);
                GameObject.Destroy(mesh);
                GameObject.Destroy(connector);
            }
        }
		
		public static void LevelSuccessCheck()
		{
            // The latch makes the success sequence run once per level, and the grid check is
            // called only until then.
            if (s_levelSuccess || !EditorSwatchGrid.LevelSuccessCheck()) return;

            
            TutorialMenu.Activate(false);
            SetHidePalette(true);
            SetPaletteScale(1f);

            s_levelSuccess = true;

            string levelID = GetLevelID();
            // Before any level has been finished, the time and perfect flag are recorded under
            // level (0, 0)'s ID instead of the current one. HasFinishedALevel is set only later in
            // this method.
            if (!UserData.HasFinishedALevel)
                levelID = GameGlobals.Level.GetLevelID(0, 0);

            UserData.UpdateLevelBestTime(levelID, s_levelTime);

            // A level is perfect when the move count equals the number of set palette nodes
            // counted at activation. For example, four set palette nodes need exactly four moves.
            if (s_movesMade == s_movesNeededForPerfect)
            {
                UserData.SetLevelPerfect(levelID, true);
                s_perfectLevel = true;
            }

            // Upload to server
            SwatchesServerManager.SendLevelTime(levelID, s_levelTime);
            
            // Handlers are removed immediately and the game paused before the success menu opens.
            UnregisterButtons();
			
			Pause(true);
			SuccessMenu.Activate(true);
			UserData.HasFinishedALevel = true;
			SetHideTools(false);
			
            // SetHideTools has just shown every tool's parent, and these four button objects are
            // then deactivated themselves.
            ObjectRegister.Get<GUIHit>("extras.help").gameObject.SetActiveRecursively(false);
            ObjectRegister.Get<GUIHit>("extras.options").gameObject.SetActiveRecursively(false);
            ObjectRegister.Get<GUIHit>("level.wand").gameObject.SetActiveRecursively(false);
            ObjectRegister.Get<GUIHit>("level.cycleColors").gameObject.SetActiveRecursively(false);
			
			// Physical animation 
			float steps = EditorSwatchGrid.Instance.GetGridStepSize();
			float zOffset = 0f;
            int count = 0;
            foreach (EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (curNode.m_hidden || curNode.m_palette)
                    continue;
                count++;
            }

			zOffset = steps * 2.6f;
			
			count = 0;
            // Each visible board node gets two lines along y in its own colour, at alpha 0.1, each
            // shifted randomly by up to ±20 along x.
            foreach(EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
            {
                if (curNode.m_hidden || curNode.m_palette)
                    continue;

                Vector3 curPos = curNode.GetBasePosition();
                for (int i = 0; i < 1; i++)
                {
                    float baseFactor = 0.8f;
                    float randFactor = 0.8f;
                    float randDraw = 20f;
                    float randWidthFactor = 0f;
                    float minTime = 0.1f + UnityEngine.Random.value * 0.2f;
                    // Forward and backwards
                    bool llRev = UnityEngine.Random.value > 0.5f;
                    float curAlpha = 0.1f;
                    float delayTime = 0f;

                    // Both lines share one direction and a grow time of 0.1 to 0.3 s. Their fade
                    // time is 0, so they remain on screen until Clear destroys s_instance.
                    CoroutineManager.StartCoroutine(DrawTargetLines(
                        curPos + Vector3.right * UnityEngine.Random.Range(-randDraw, randDraw),
                        curNode.m_color,
                        (baseFactor + UnityEngine.Random.value * randFactor) * steps,
                        s_instance.transform,
                        false,
                        llRev,
                        delayTime,
                        curAlpha,
                        minTime,
                        randWidthFactor
                        ));

                    CoroutineManager.StartCoroutine(DrawTargetLines(
                        curPos + Vector3.right * UnityEngine.Random.Range(-randDraw, randDraw),
                        curNode.m_color,
                        (baseFactor + UnityEngine.Random.value * randFactor) * steps,
                        s_instance.transform,
                        false,
                        llRev,
                        delayTime,
                        curAlpha,
                        minTime,
                        randWidthFactor
                        ));
                }
				
				count++;
            }
			
			count = 0;
            // Walks the visible board nodes once more, adding a running count to a local copy of
            // each node's position.
            foreach(EditorSwatchGridNode curNode in EditorSwatchGrid.Instance.m_editorNodes)
			{
				if (curNode.m_hidden || curNode.m_palette)
                    continue;

                Vector3 curPos = curNode.GetBasePosition();
				curPos.z += count;
				count++;
            }
        }
    }
}
