/*
 * Keeps one grid of swatch nodes and serves both level editing and play. Almost every method is
 * static and works through the one registered instance. Load parses level JSON into nodes through
 * CreateNode, then UpdateScale fits the node size to the camera and SetPositions lays the nodes
 * out, numbering each node's m_index by its list position. Row, column and crop edits shift node
 * coordinates and change the stored size together. In play, SelectActivated, DragNode and
 * SolveNode move colours between nodes, sharing the selected node, the dragged node and the
 * solve-mode flag; Awake creates the selection and drag markers these rely on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// Awake and OnDestroy also run in the editor; the marker setup inside Awake is limited to play
/// mode by its Application.isPlaying check.
/// </summary>
[ExecuteInEditMode]
public class EditorSwatchGrid : MonoBehaviour
{
	/// <summary>
	/// Brightness factor given to ColorUtils.ScaleColor when SelectActivated tints the selection
	/// marker.
	/// </summary>
	public static float s_paletteScale = 1.0f;

	[HideInInspector]
	public Point2DInt m_dimensions;
	[HideInInspector]
	public float m_nodeSize = 90;
	[HideInInspector]
	public float m_nodeSpace = 0.1f;
	[HideInInspector]
	public string m_ID;
	[HideInInspector]
	public float m_gammaScale;
	[HideInInspector]
	public bool m_updateColorBlindColors;
	/// <summary>
	/// Prefab caches are filled from Resources using the paired path strings. OnDestroy sets them
	/// back to null, so the next instance loads them again.
	/// </summary>
	private static GameObject s_prefabSelection;
	private static string s_prefabSelectionString = "GUI/Selection";
	private static GameObject s_prefabDrag;
	private static string s_prefabDragString = "GUI/Drag";
	private static GameObject s_prefabDragLine;
	private static string s_prefabDragLineString = "GUI/DragLine";
	private static GameObject s_prefabWand;
	private static string s_prefabWandString = "GUI/WandSolved";
	private static GameObject s_prefabUserLocked;
	private static string s_prefabUserLockedString = "GUI/LockedIcon";
	/// <summary>
	/// Node prefab, loaded on the first CreateNode; OnDestroy does not clear it.
	/// </summary>
	private static GameObject s_swatchGridNode;
	/// <summary>
	/// True while solve mode is armed. The next SelectActivated then calls SolveNode instead of
	/// selecting, and DragNode does nothing.
	/// </summary>
	private static bool s_activatedSolve;
	/// <summary>
	/// When false, palette nodes can be neither dragged nor selected.
	/// </summary>
	private static bool s_paletteActive = true;
	/// <summary>
	/// Which entry of each node's colour-blind lists RefreshColors shows. CycleColorBlind advances
	/// it and RefreshColors wraps it back to 0.
	/// </summary>
	public static int s_colorBlindIndex;
	private static List<Material> s_iconMaterials;

	/// <summary>
	/// Play-mode markers created in Awake: a selection outline, a dragged copy of the node and a
	/// line back to where it came from. Their renderers and materials are cached so DragNode and
	/// SelectActivated can recolour them on every call.
	/// </summary>
	private GameObject m_selectionObj;
	private Material[] m_selectionMaterials;
	private GameObject m_dragObj;
	private GameObject m_dragLineObj;
	private RandomAnimationDelay m_dragAnimDelay;
	private Renderer m_dragRenderer;
	private Material[] m_dragMaterials;
	private Renderer[] m_dragLineRenderers;
	private Material[] m_dragLineMaterials;
	/// <summary>
	/// Both timestamps hold Time.time seconds and are read by TimeSinceLastHint and
	/// TimeSinceLastMove.
	/// </summary>
	private float m_lastHintTime;
	private float m_lastMoveTime;

	[HideInInspector]
	public List<EditorSwatchGridNode> m_editorNodes;
	/// <summary>
	/// The first node of a tap pair, waiting for a second tap to swap with.
	/// </summary>
	private EditorSwatchGridNode m_selectedNode;
	private EditorSwatchGridNode m_dragNode;

	/// <summary>
	/// Set by Initialize during Awake and null before that. Without it the static methods return
	/// early or give 0 or null.
	/// </summary>
	public static EditorSwatchGrid Instance
	{
		get
		{
			return _instance;
		}
	}

	private static EditorSwatchGrid _instance;

	/// <summary>
	/// Columns × node size × spacing fraction: with 10 columns, size 90 and spacing 0.1 this is 10
	/// × 90 × 0.1 = 90. UpdateScale divides by this value.
	/// </summary>
	public static float GetCalculatedWidth ()
	{
		if (_instance == null) {
			return 0;
		}
		float dimensions = _instance.m_dimensions.Width;
		float nodeSize = _instance.m_nodeSize;
		float nodeSpace = _instance.m_nodeSpace;

		return dimensions * nodeSize * nodeSpace;
	}

	/// <summary>
	/// Same product as GetCalculatedWidth, but for rows: 7 rows at size 90 and spacing 0.1 give 63.
	/// </summary>
	public static float GetCalculatedHeight ()
	{
		if (_instance == null) {
			return 0;
		}
		float dimensions = _instance.m_dimensions.Height;
		float nodeSize = _instance.m_nodeSize;
		float nodeSpace = _instance.m_nodeSpace;
		
		return dimensions * nodeSize * nodeSpace;
	}

	public static bool PaletteActive {
		get { return EditorSwatchGrid.s_paletteActive; }
		set { EditorSwatchGrid.s_paletteActive = value; }
	}

	/// <summary>
	/// Reads and writes go to the registered instance. Without one, get returns 0 and set is
	/// dropped.
	/// </summary>
	public static float NodeSize {
		get { 
			if (_instance == null) {
				return 0;
			}
			return _instance.m_nodeSize;
		}
		set {
			if (_instance == null) {
				return;
			}
			_instance.m_nodeSize = value;
		}
	}

	/// <summary>
	/// Destroys each node's root object (m_masterGameObject, whose child holds the node script) and
	/// empties the list; m_dimensions is left as it is. DestroyImmediate is used because Destroy is
	/// not allowed in edit mode.
	/// </summary>
	public static void ClearNodes ()
	{
		if (_instance == null || _instance.m_editorNodes == null) {
			return;
		}

		foreach (var node in _instance.m_editorNodes) {
			if (node != null) {
				DestroyImmediate (node.m_masterGameObject);
			}
		}

		_instance.m_editorNodes.Clear ();
	}

	/// <summary>
	/// Resets the palette and solve flags and removes the nodes. It then destroys the grid object,
	/// whose OnDestroy releases the markers and prefab caches.
	/// </summary>
	public static void Clear() {
		s_paletteActive = true;
		s_activatedSolve = false;

		ClearNodes();

		if (Instance != null) {
			DestroyImmediate(Instance.gameObject);
		}
	}

	/// <summary>
	/// Keeps only nodes inside the inclusive box, then shifts the rest so the box's corner becomes
	/// (0,0). Cropping a 5×5 grid to x 1..3 and y 2..4 deletes columns 0 and 4 and rows 0 and 1,
	/// sets the size to 3×3 and moves node (1,2) to (0,0).
	/// </summary>
	public static void Crop (int p_xMin, int p_yMin, int p_xMax, int p_yMax)
	{
		if (_instance == null || _instance.m_editorNodes == null) {
			return;
		}

		// Walks backwards because DeleteNode removes entries from this same list.
		for (int i = _instance.m_editorNodes.Count - 1; i >= 0; i--) {
			if (_instance.m_editorNodes [i].m_x > p_xMax ||
				_instance.m_editorNodes [i].m_x < p_xMin ||
				_instance.m_editorNodes [i].m_y > p_yMax ||
				_instance.m_editorNodes [i].m_y < p_yMin ) {

				DeleteNode (_instance.m_editorNodes [i]);
			}
		}

		// The +1 is needed because both bounds are inclusive.
		_instance.m_dimensions.Width = p_xMax - p_xMin + 1;
		_instance.m_dimensions.Height = p_yMax - p_yMin + 1;

		OffsetColIndicies (-p_xMin);
		OffsetRowIndicies (-p_yMin);
	}

	/// <summary>
	/// Moves every node by p_amount rows. The loop does not null-check the list, so every caller
	/// checks or creates m_editorNodes first.
	/// </summary>
	private static void OffsetRowIndicies (int p_amount)
	{
		if (_instance == null) {
			return;
		}

		foreach (var node in _instance.m_editorNodes) {
			node.m_y += p_amount;
		}
	}

	private static void OffsetColIndicies (int p_amount)
	{
		if (_instance == null) {
			return;
		}
		
		foreach (var node in _instance.m_editorNodes) {
			node.m_x += p_amount;
		}
	}

	/// <summary>
	/// At the start, existing rows shift up one and row 0 is filled; at the end, row Height is
	/// filled. With Height 3, adding at the end creates nodes at y = 3 across the width, then
	/// Height becomes 4. CreateNode is called without overwrite, so a node already in a cell is
	/// kept.
	/// </summary>
	public static void AddRow (bool p_toStart)
	{
		if (_instance == null) {
			return;
		}

		if (_instance.m_editorNodes == null) {
			_instance.m_editorNodes = new List<EditorSwatchGridNode> ();
		}

		int theRow = 0;

		if (p_toStart) {
			OffsetRowIndicies (1);
		} else {
			theRow = _instance.m_dimensions.Height;
		}

		for (int i = 0; i < _instance.m_dimensions.Width; i++) {
			CreateNode (i, theRow, false);
		}

		_instance.m_dimensions.Height++;
	}

	/// <summary>
	/// From the start, all rows shift down first, so the old row 0 ends up at -1, which is why
	/// theRow defaults to -1. From the end, row Height - 1 is removed. Height drops by one either
	/// way.
	/// </summary>
	public static void RemoveRow (bool p_fromStart)
	{
		if (_instance == null) {
			return;
		}
		
		if (_instance.m_editorNodes == null) {
			_instance.m_editorNodes = new List<EditorSwatchGridNode> ();
		}

		int theRow = -1;

		if (p_fromStart) {
			OffsetRowIndicies (-1);
		} else {
			theRow = _instance.m_dimensions.Height - 1;
		}

		// Walks backwards because DeleteNode removes entries while the loop runs.
		for (int i = _instance.m_editorNodes.Count - 1; i >= 0; i--) {
			if (_instance.m_editorNodes[i].m_y != theRow)
				continue;

			DeleteNode(_instance.m_editorNodes[i]);
		}

		_instance.m_dimensions.Height--;
	}

	/// <summary>
	/// Column version of AddRow: a start insert shifts columns right and fills column 0, an end
	/// insert fills column Width.
	/// </summary>
	public static void AddCol (bool p_toStart)
	{
		if (_instance == null) {
			return;
		}
		
		if (_instance.m_editorNodes == null) {
			_instance.m_editorNodes = new List<EditorSwatchGridNode> ();
		}

		int theCol = 0;
		
		if (p_toStart) {
			OffsetColIndicies (1);
		} else {
			theCol = _instance.m_dimensions.Width;
		}

		for (int i = 0; i < _instance.m_dimensions.Height; i++) {
			CreateNode (theCol, i, false);
		}

		_instance.m_dimensions.Width++;
	}

	/// <summary>
	/// Column version of RemoveRow: a start removal shifts columns left and deletes those now at
	/// -1.
	/// </summary>
	public static void RemoveCol (bool p_fromStart)
	{
		if (_instance == null) {
			return;
		}
		
		if (_instance.m_editorNodes == null) {
			_instance.m_editorNodes = new List<EditorSwatchGridNode> ();
		}
		
		int theCol = -1;
		
		if (p_fromStart) {
			OffsetColIndicies (-1);
		} else {
			theCol = _instance.m_dimensions.Width - 1;
		}
		
		for (int i = _instance.m_editorNodes.Count - 1; i >= 0; i--) {
			if (_instance.m_editorNodes[i].m_x != theCol)
				continue;
			
			DeleteNode(_instance.m_editorNodes[i]);
		}
		
		_instance.m_dimensions.Width--;
	}

	/// <summary>
	/// Always replaces a node already at the cell; Load builds its nodes through this overload.
	/// </summary>
	public static EditorSwatchGridNode CreateNode (int p_x, int p_y)
	{
		return CreateNode(p_x, p_y, true);
	}
	
	public static void Sort ()
	{

	}

	/// <summary>
	/// With p_overwrite false, a node already in the cell is returned untouched; with true, it is
	/// deleted and replaced. The prefab copy is parented under the grid, and its node script (found
	/// in the children) gets a reference to the copy's root, which later deletion destroys.
	/// SetPositions lays out the whole grid again after each creation. Returns null without an
	/// instance.
	/// </summary>
	public static EditorSwatchGridNode CreateNode (int p_x, int p_y, bool p_overwrite)
	{
		if (_instance == null) {
			return null;
		}

		if (_instance.m_editorNodes == null) {
			_instance.m_editorNodes = new List<EditorSwatchGridNode> ();
		}

		EditorSwatchGridNode existing = GetNode (p_x, p_y);
		if (existing != null && !p_overwrite) {
			return existing;
		} else if (existing != null) {
			DeleteNode (existing);
		}

		if (s_swatchGridNode == null) {
			s_swatchGridNode = Resources.Load ("GUI/SwatchGridNode") as GameObject;
		}
		GameObject newNode = GameObject.Instantiate(s_swatchGridNode) as GameObject;
		EditorSwatchGridNode newNodeScript = newNode.GetComponentInChildren<EditorSwatchGridNode>();
		newNodeScript.m_masterGameObject = newNode;
		newNode.transform.parent = _instance.transform;

		newNodeScript.m_x = p_x;
		newNodeScript.m_y = p_y;

		_instance.m_editorNodes.Add (newNodeScript);

		SetPositions ();

		return newNodeScript;
	}
	
	/// <summary>
	/// Stops right after the first match: DeleteNode removes from the list this foreach is walking,
	/// so iteration must not continue.
	/// </summary>
	public static void DeleteNode (int p_x, int p_y)
	{
		if (_instance == null || _instance.m_editorNodes == null) {
			return;
		}

		foreach (var node in _instance.m_editorNodes) {
			if (node == null) {
				continue;
			}

			if (node.m_x == p_x && node.m_y == p_y) {
				DeleteNode (node);
				return;
			}
		}
	}

	/// <summary>
	/// Removes the node from the list, sets its m_index to -1 and destroys its root object.
	/// SetPositions then renumbers the remaining nodes.
	/// </summary>
	public static void DeleteNode (EditorSwatchGridNode p_node)
	{
		if (p_node == null || p_node.gameObject == null) {
			return;
		}

		if (_instance != null && _instance.m_editorNodes != null) {
			_instance.m_editorNodes.Remove (p_node);
		}

		p_node.m_index = -1;

		DestroyImmediate (p_node.m_masterGameObject.gameObject);

		SetPositions ();
	}

	/// <summary>
	/// Linear scan that returns the first node at the cell, or null for an empty or missing list.
	/// </summary>
	private static EditorSwatchGridNode GetNode (int p_x, int p_y)
	{
		if (_instance == null || _instance.m_editorNodes == null || _instance.m_editorNodes.Count == 0) {
			return null;
		}
		
		foreach (var node in _instance.m_editorNodes) {
			if (node == null) {
				continue;
			}
			
			if (node.m_x == p_x && node.m_y == p_y) {
				return node;
			}
		}

		return null;
	}

	public static void Load (TextAsset p_levelAsset)
	{
		Load (p_levelAsset.text);
	}

	/// <summary>
	/// Builds the board from level JSON and creates a grid object if none exists; AddComponent runs
	/// its Awake, which registers it as Instance. Reads ID, width and height, and for each node x,
	/// y, the optional flags k, h, co and p (1 means true), the blend powers bp and ibp, the mixes
	/// mc and the colour lists cbc and cbci.
	/// </summary>
	public static void Load (string p_levelData)
	{
		EditorSwatchGrid existingInstance = Instance;
		if (existingInstance == null) {
			GameObject newObj = new GameObject ();
			existingInstance = newObj.AddComponent<EditorSwatchGrid> ();
		}

		ClearNodes();

		JSONObject json = new JSONObject (p_levelData);
		if (json == null) {
			return;
		}

		JSONObject idObj = json ["ID"];
		if (idObj != null) {
			existingInstance.m_ID = idObj.str;
		}

		// Load fills the size through X and Y, which GetGridOffset and GetGridMax read.
		existingInstance.m_dimensions = new Point2DInt(0,0);
		existingInstance.m_dimensions.X = (int)json ["width"].n;
		existingInstance.m_dimensions.Y = (int)json ["height"].n;

		// Reset before any node is created, because each CreateNode runs SetPositions with the
		// current size. UpdateScale refits the size at the end.
		existingInstance.m_nodeSize = 90;
		existingInstance.m_nodeSpace = 0.1f;

		JSONObject nodesList = json ["nodes"];
		// One slot per JSON node, null when the node has no "mc". Slot i then lines up with node i
		// in the second pass. Mixes are resolved only after all nodes exist, because an entry's
		// "i" may refer to a later node.
		List<JSONObject> mixedColorsJsonObjects = new List<JSONObject>();
		for (int i = 0; i < nodesList.list.Count; i++) {
			JSONObject jsonNode = nodesList.list[i];

			int nodeX = (int)jsonNode["x"].n;
			int nodeY = (int)jsonNode["y"].n;
			
			Color col = Color.white;

			EditorSwatchGridNode levelNode = CreateNode(nodeX, nodeY);

			if (jsonNode.HasField("k")) {
				levelNode.m_key = ((int)jsonNode["k"].n == 1);
			}

			if (jsonNode.HasField("h")) {
				levelNode.m_hidden = ((int)jsonNode["h"].n == 1);
			}

			if (jsonNode.HasField("co")) {
				levelNode.m_colorOverride = ((int)jsonNode["co"].n == 1);
			}

			if (jsonNode.HasField("bp")) {
				levelNode.m_blendPower = jsonNode["bp"].n;
			}

			if (jsonNode.HasField("ibp")) {
				levelNode.m_invertBlendPower = jsonNode["ibp"].n;
			}

			if (jsonNode.HasField("p")) {
				levelNode.m_palette = ((int)jsonNode["p"].n == 1);
			}

			if (jsonNode.HasField("mc")) {
				mixedColorsJsonObjects.Add(jsonNode["mc"]);
			} else {
				mixedColorsJsonObjects.Add(null);
			}

			// The colour starts clear so that only the list for the current mode fills it. Normal
			// mode takes cbc[0] and negative mode takes cbci[0]. For example, in negative mode
			// with cbci [A, B] the node shows A and its goals are [A, B].
			levelNode.m_color = Color.clear;
			levelNode.m_colorBlindColors = new List<Color>();
			if (jsonNode.HasField("cbc")) {
				levelNode.m_colorBlindColors = ColorUtils.ToColorList (jsonNode["cbc"]);
				if (!GameGlobals.NegativeMode && levelNode.m_color == Color.clear) {
					levelNode.m_color = levelNode.m_colorBlindColors[0];
				}
			}
			
			levelNode.m_colorBlindColorsInverted = new List<Color>();
			if (jsonNode.HasField("cbci")) {
				levelNode.m_colorBlindColorsInverted = ColorUtils.ToColorList (jsonNode["cbci"]);
				if (GameGlobals.NegativeMode && levelNode.m_color == Color.clear) {
					levelNode.m_color = levelNode.m_colorBlindColorsInverted[0];
				}
			}

			// Goal colours are copied from whichever list matches the current mode.
			if (!GameGlobals.NegativeMode) {
				levelNode.m_goalColors = new List<Color>(levelNode.m_colorBlindColors);
			} else {
				levelNode.m_goalColors = new List<Color>(levelNode.m_colorBlindColorsInverted);
			}
		}

		// Second pass: skips nodes whose mixes were absent, JSON null or not a list.
		for (int i = 0; i < existingInstance.m_editorNodes.Count; i++) {
			if (mixedColorsJsonObjects[i] == null ||
			    mixedColorsJsonObjects[i].type == JSONObject.Type.NULL ||
			    mixedColorsJsonObjects[i].list == null) {
				continue;
			}

			EditorSwatchGridNode node = existingInstance.m_editorNodes[i];
			node.m_colors = new List<EditorSwatchGridNode.MixedColor>();

			for (int j = 0; j < mixedColorsJsonObjects[i].list.Count; j++) {
				JSONObject sourceData = mixedColorsJsonObjects[i].list[j];
				int sourceNodeIndex = -1;
				EditorSwatchGridNode.MixedColor mixedColor = new EditorSwatchGridNode.MixedColor();

				if (sourceData["i"] != null) {
					sourceNodeIndex = (int)sourceData["i"].n;
				}

				// An entry without "i" keeps index -1, and indices outside the node list are
				// dropped silently.
				if (sourceNodeIndex >= 0 &&
				    sourceNodeIndex < existingInstance.m_editorNodes.Count) {
					mixedColor.m_colorSource = existingInstance.m_editorNodes[sourceNodeIndex];
					mixedColor.m_ratio = sourceData["r"].n;
					node.m_colors.Add(mixedColor);
				}
			}
		}

		UpdateScale();

		existingInstance.gameObject.name = "GameBoard_" + existingInstance.m_ID;
	}

	/// <summary>
	/// Fits nodes to the camera. With 10 columns and 7 rows, calculated width and height at size 90
	/// are 90 and 63. This gives 90 × 70 / 90 = 70 and 90 × 50 / 63 ≈ 71.4, so m_nodeSize becomes
	/// the smaller, 70.
	/// </summary>
	public static void UpdateScale()
	{
		EditorSwatchGrid editorInstance = EditorSwatchGrid.Instance;
		if (editorInstance == null) {
			return;
		}
		float nativeScreenWidth = GameGlobals.MainCamera.GetScreenWidth() * GameGlobals.MainCamera.rect.width; 
		float nativeScreenHeight = GameGlobals.MainCamera.GetScreenHeight() * GameGlobals.MainCamera.rect.height;
		float cameraScalar = GameGlobals.MainCamera.orthographicSize / (1024 / 2.0f);
		float nativeAspectRatio = (nativeScreenWidth / nativeScreenHeight) / (1024.0f/768.0f);
		
		// Reset to 90 first because GetCalculatedWidth and GetCalculatedHeight read the current
		// size, so the ratios are always taken from the base size.
		editorInstance.m_nodeSize = 90;
		float widthSize = 90.0f * (70.0f / EditorSwatchGrid.GetCalculatedWidth());
		float heightSize = 90.0f * (50.0f / EditorSwatchGrid.GetCalculatedHeight());
		
		// Portrait screens use 65 for both targets; cameraScalar appears in both numerator and
		// denominator and cancels. In the example above this gives 65 and about 92.9, so the size
		// becomes 65.
		if (nativeScreenWidth < nativeScreenHeight) {
			widthSize = 90.0f * ((65.0f * cameraScalar) / (EditorSwatchGrid.GetCalculatedWidth() * cameraScalar));
			heightSize = 90.0f * ((65.0f * cameraScalar) / (EditorSwatchGrid.GetCalculatedHeight() * cameraScalar));
		}

		editorInstance.m_nodeSize = Mathf.Min(
			widthSize,
			heightSize
		);

		EditorSwatchGrid.SetPositions();
	}

	/// <summary>
	/// Position of cell (0,0) that centres the grid on GetGridZero. With 3 columns and a step of
	/// 99, x moves left by (3 - 1) / 2 × 99 = 99.
	/// </summary>
	public Vector3 GetGridOffset ()
	{
		float stepSize = GetGridStepSize ();
		Vector3 thePos = GetGridZero ();
		thePos.x -= (m_dimensions.X - 1) / 2.0f * stepSize;
		thePos.y -= (m_dimensions.Y - 1) / 2.0f * stepSize;

		return thePos;
	}
	/// <summary>
	/// Grid centre, raised by a quarter step: with a step of 99, y = 24.75.
	/// </summary>
	public Vector3 GetGridZero ()
	{
		float stepSize = GetGridStepSize ();
		Vector3 thePos = Vector3.zero;
		thePos.y = stepSize / 4.0f;
		return thePos;
	}

	/// <summary>
	/// Cell centre: the offset plus whole steps, e.g. (2,1) with step 99 lies 198 right of and 99
	/// above cell (0,0).
	/// </summary>
	public Vector3 GetGridPos (int p_x, int p_y)
	{
		float stepSize = GetGridStepSize ();
		Vector3 startPos = GetGridOffset ();
		return startPos + new Vector3 (p_x * stepSize, p_y * stepSize, 0);
	}

	public Vector3 GetGridMin ()
	{
		return GetGridPos(0, 0);
	}

	public Vector3 GetGridMax ()
	{
		return GetGridPos(m_dimensions.X - 1, m_dimensions.Y - 1);
	}

	/// <summary>
	/// Places each node at offset + (x, y) × step, keeping its root's current local z. It renames
	/// the root g_x_y and numbers m_index in list order. The selection marker is moved as well, so
	/// it follows a node whose size or place changed.
	/// </summary>
	public static void SetPositions ()
	{
		if (Instance == null) {
			return;
		}

		float stepSize = Instance.GetGridStepSize ();
		Vector3 currentPos = Instance.GetGridOffset ();

		EditorSwatchGridNode selection = GetSelection ();

		int numNodes = 0;
		foreach (var node in Instance.m_editorNodes) {
			int nodeX = node.m_x;
			int nodeY = node.m_y;
			node.SetBasePosition(currentPos + new Vector3(nodeX * stepSize, nodeY * stepSize, node.m_masterGameObject.transform.localPosition.z));
			node.m_masterGameObject.name = "g_" + nodeX + "_" + nodeY;
			node.m_index = numNodes;
			numNodes++;
		}

		if (selection != null) {
			MoveSelectionObject(selection);
		}
	}

	/// <summary>
	/// Pairs palette nodes with visible non-key data nodes, up to the smaller count, and swaps each
	/// palette node with a data node chosen at random. Sorting random keys together with an index
	/// array gives a random permutation: keys [0.7, 0.2, 0.5] reorder indices [0, 1, 2] into [1, 2,
	/// 0]. Palette nodes end up set and overriding, and the paired data nodes unset.
	/// </summary>
	public static void Scramble ()
	{
		if (Instance == null) {
			return;
		}

		List<EditorSwatchGridNode> paletteNodeList = new List<EditorSwatchGridNode> ();
		List<EditorSwatchGridNode> dataNodeList = new List<EditorSwatchGridNode>();
		foreach (var node in Instance.m_editorNodes) {
			if (node.m_palette) {
				paletteNodeList.Add(node);
			} else if (!node.m_key && !node.m_hidden) {
				dataNodeList.Add(node);
			}
		}
		int cnt = Mathf.Min(paletteNodeList.Count, dataNodeList.Count);

		float[] randomIndices = new float[cnt];
		int[] indices = new int[cnt];
		for (int i = 0; i < cnt; i++) {
			paletteNodeList[i].m_colorOverride = true; // Force overrides on palette nodes;
			paletteNodeList[i].m_isSet = true; // Force overrides on palette nodes;
			dataNodeList[i].m_isSet = false;
			indices[i] = i;
			randomIndices[i] = UnityEngine.Random.value;
		}

		Array.Sort(randomIndices, indices);
		
		for (int i = 0; i < cnt; i++) {
			EditorSwatchGridNode.SwapColors(paletteNodeList[i], dataNodeList[indices[i]]);
		}
	}

	/// <summary>
	/// Marks every node as overriding and drops its mixed-colour list.
	/// </summary>
	public static void FlattenColors ()
	{
		if (Instance == null) {
			return;
		}
		
		foreach (var node in Instance.m_editorNodes) {
			node.m_colorOverride = true;
			node.m_colors = null;
		}
	}

	/// <summary>
	/// Skips nodes that lack either colour-blind list. The shared index wraps to 0 once it reaches
	/// a node's list length, and the wrapped value carries on to later nodes. Node colours change
	/// only in play mode, but icons are rebuilt in both modes.
	/// </summary>
	public static void RefreshColors ()
	{
		if (Instance == null) {
			return;
		}
		
		foreach (var node in Instance.m_editorNodes) {
			if (node.m_colorBlindColors == null || node.m_colorBlindColors.Count == 0
				|| node.m_colorBlindColorsInverted == null || node.m_colorBlindColorsInverted.Count == 0) {
				continue;
			}

			if (s_colorBlindIndex >= node.m_colorBlindColors.Count) {
				s_colorBlindIndex = 0;
			}

			if (Application.isPlaying) {
				if (!GameGlobals.NegativeMode) {
					node.m_color = node.m_colorBlindColors[s_colorBlindIndex];
				} else {
					node.m_color = node.m_colorBlindColorsInverted[s_colorBlindIndex];
				}
			}
		}

		AddSolveIcons();
	}

	/// <summary>
	/// Advances to the next colour-blind entry and reapplies colours and icons.
	/// </summary>
	public static void CycleColorBlind ()
	{
		if (Instance == null) {
			return;
		}
		
		s_colorBlindIndex++;

		RefreshColors ();
	}

	/// <summary>
	/// Runs each node's current colour through ColorUtils.OffsetColor with the same factor.
	/// </summary>
	public static void OffsetColors (float factor)
	{
		if (Instance == null) {
			return;
		}
		
		foreach (var node in Instance.m_editorNodes) {
			node.m_color = ColorUtils.OffsetColor(node.m_color, factor);
		}
	}

	/// <summary>
	/// Makes every palette node visible.
	/// </summary>
	public static void ProcessLevel ()
	{
		if (Instance == null) {
			return;
		}
		
		foreach (var node in Instance.m_editorNodes) {
			if (node.m_palette) {
				node.m_hidden = false;
			}
		}
	}

	/// <summary>
	/// Gives user-locked nodes a lock icon and visible non-palette key nodes a wand icon. Each Add
	/// call replaces any icon of that kind the node already has.
	/// </summary>
	public static void AddSolveIcons ()
	{
		if (Instance == null) {
			return;
		}
		
		foreach (var node in Instance.m_editorNodes) {
			if (node.m_userLocked) {
				AddUserLockedIcon (node);
			}

			if (!node.m_palette && !node.m_hidden && node.m_key) {
				AddWandSolveIcon (node);
			}
		}
	}

	/// <summary>
	/// True only when every visible non-key data node is set and shows its GoalColor; palette, key
	/// and hidden nodes are skipped. An empty grid counts as unsolved, but a grid of only skipped
	/// nodes counts as solved.
	/// </summary>
	public static bool LevelSuccessCheck () {
		if (Instance == null || Instance.m_editorNodes == null || Instance.m_editorNodes.Count == 0) {
			return false;
		}

		foreach (var node in Instance.m_editorNodes) {
			if (node == null || node.m_palette || node.m_key || node.m_hidden) {
				continue;
			}

			if (node.m_isSet && node.GoalColor == node.m_color) {
				continue;
			}

			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Color.clear means no override, so AddNodeIcon derives the tint from the node's colour.
	/// </summary>
	public static void AddWandSolveIcon(EditorSwatchGridNode p_node) {
		AddWandSolveIcon (p_node, Color.clear);
	}

	/// <summary>
	/// The old icon is destroyed first so a node carries at most one wand icon.
	/// </summary>
	public static void AddWandSolveIcon (EditorSwatchGridNode p_node, Color p_colorOverride)
	{
		if (p_node.m_solveIcon != null) {
			Destroy(p_node.m_solveIcon);
			p_node.m_solveIcon = null;
		}
		// Awake loads the icon prefabs only in play mode, so in edit mode they are loaded here.
		if (s_prefabWand == null) {
			s_prefabWand = Resources.Load (s_prefabWandString) as GameObject;
		}
		p_node.m_solveIcon = AddNodeIcon (p_node, s_prefabWand, p_colorOverride);
	}

	public static void AddUserLockedIcon(EditorSwatchGridNode p_node) {
		AddUserLockedIcon (p_node, Color.clear);
	}

	/// <summary>
	/// Same replace-then-add pattern as the wand icon, using the lock prefab.
	/// </summary>
	public static void AddUserLockedIcon (EditorSwatchGridNode p_node, Color p_colorOverride)
	{
		if (p_node.m_userLockedIcon != null) {
			Destroy(p_node.m_userLockedIcon);
			p_node.m_userLockedIcon = null;
		}
		if (s_prefabUserLocked == null) {
			s_prefabUserLocked = Resources.Load (s_prefabUserLockedString) as GameObject;
		}
		p_node.m_userLockedIcon = AddNodeIcon (p_node, s_prefabUserLocked, p_colorOverride);
	}

	/// <summary>
	/// Setting the parent keeps the world position, so the prefab's local position and scale are
	/// applied again afterwards. Colours with exactly two channels below 0.1 have those two lifted
	/// to 0.1, so pure green (0, 1, 0) becomes (0.1, 1, 0.1). Without an override this is
	/// multiplied by 2.5, giving (0.25, 2.5, 0.25), and alpha is forced to 1.
	/// </summary>
	public static GameObject AddNodeIcon (EditorSwatchGridNode p_node, GameObject p_prefab, Color p_colorOverride)
	{
		GameObject newObj = GameObject.Instantiate(p_prefab) as GameObject;
		Vector3 localPos = newObj.transform.localPosition;
		newObj.transform.parent = p_node.transform;
		newObj.transform.localPosition = localPos;
		newObj.transform.localScale = p_prefab.transform.localScale;

		Renderer r = newObj.renderer;

		Color solveColor = p_node.m_color;
		float threshold = 0.1f;
		float newValue = 0.1f;
		float scaleFactor = 2.5f;

		bool low_r = solveColor.r < threshold;
		bool low_g = solveColor.g < threshold;
		bool low_b = solveColor.b < threshold;
		if (low_r && low_b && !low_g) {
			solveColor.r = newValue;
			solveColor.b = newValue;
		}
		if (low_r && low_g && !low_b) {
			solveColor.r = newValue;
			solveColor.g = newValue;
		}
		if (low_b && low_g && !low_r) {
			solveColor.b = newValue;
			solveColor.g = newValue;
		}

		Color newColor = p_colorOverride;
		if (p_colorOverride == Color.clear) {
			newColor = solveColor * scaleFactor;
		}
		if (s_iconMaterials == null) {
			s_iconMaterials = new List<Material>();
		}
		newColor.a = 1.0f;
		// Renderer.material returns this renderer's own material instance, so the tint affects
		// only this icon.
		Material solveIconMat = r.material;
		AssetCleaner.LinkAssets(newObj, solveIconMat);
		solveIconMat.color = newColor;

		return newObj;
	}

	/// <summary>
	/// Spends one solve to put the right colour in place. Hidden and key nodes, and palette nodes
	/// holding no colour, are ignored. With no solves left, only solve mode is switched off. The
	/// last unset visible palette node, found by scanning backwards, is kept as a spare slot for a
	/// displaced colour.
	/// </summary>
	public static void SolveNode(EditorSwatchGridNode p_solveNode) {
		if (p_solveNode == null || p_solveNode.m_hidden || p_solveNode.m_key || (p_solveNode.m_palette && !p_solveNode.m_isSet)) {
			return;
		}

		s_activatedSolve = false;
		if (UserData.Solves <= 0) {
			return;
		}

		EditorSwatchGridNode emptyPaletteNode = null;
		for (int i = Instance.m_editorNodes.Count - 1; i >= 0; i--) {
			EditorSwatchGridNode n = Instance.m_editorNodes[i];
			if (n == null || !n.m_palette || n.m_isSet || n.m_hidden) {
				continue;
			}

			emptyPaletteNode = n;
			break;
		}

		// Palette tap: the first visible non-key data node whose goal is this palette colour takes
		// it by swap. If that data node held a colour, the colour now sits on the palette node and
		// is passed on into the spare palette slot.
		if (p_solveNode.m_palette) {
			EditorSwatchGridNode emptyDataNode = null;
			foreach (var node in Instance.m_editorNodes) {
				if (node == null || node.m_palette || node.m_key || node.m_hidden) {
					continue;
				}
				
				if (node.GoalColor != p_solveNode.m_color) {
					continue;
				}

				emptyDataNode = node;
				break;
			}
		
			EditorSwatchGridNode.SwapColors(emptyDataNode, p_solveNode);
			
			if (emptyDataNode.m_isSet) {
				EditorSwatchGridNode.SwapColors(p_solveNode, emptyPaletteNode);
				emptyPaletteNode.m_isSet = true;
			}

			p_solveNode.m_isSet = false;
			emptyDataNode.m_isSet = true;
			// m_userSolved must be set before SetUserLocked, whose guard rejects key nodes that
			// are not user-solved.
			emptyDataNode.m_key = true;
			emptyDataNode.m_userSolved = true;
			EditorSwatchGrid.SetUserLocked(emptyDataNode, true); 
			Swatches.Menu.LevelMenu.PlaySolveNodeAnim (emptyDataNode);
			SwatchesGame.PlayCardDownSound();

			AddWandSolveIcon (emptyDataNode);
			Swatches.Menu.LevelMenu.MovesMade ++;
		} else {
			// Un-solve current node;
			if (!p_solveNode.m_isSet || (p_solveNode.m_isSet && p_solveNode.m_color != p_solveNode.GoalColor)) {
				EditorSwatchGridNode oldSolve = null;
				foreach (var node in Instance.m_editorNodes) {
					if (node == null || node.m_key || node.m_hidden || node == p_solveNode) {
						continue;
					}
					
					if (node.m_isSet && node.m_color == p_solveNode.GoalColor) {
						oldSolve = node;
						break;
					}
				}

				EditorSwatchGridNode.SwapColors(oldSolve, p_solveNode);
				// Unlocked while its m_isSet is still true, because SetUserLocked ignores unset
				// nodes.
				EditorSwatchGrid.SetUserLocked(oldSolve, false);
				if (p_solveNode.m_isSet) {
					EditorSwatchGridNode.SwapColors(oldSolve, emptyPaletteNode);
					emptyPaletteNode.m_isSet = true;
				}

				oldSolve.m_isSet = false;
				p_solveNode.m_isSet = true;
			}

			Swatches.Menu.LevelMenu.PlaySolveNodeAnim (p_solveNode);

			AddWandSolveIcon (p_solveNode);
			p_solveNode.m_key = true;
			p_solveNode.m_userSolved = true;
			EditorSwatchGrid.SetUserLocked(p_solveNode, true);

			Swatches.Menu.LevelMenu.MovesMade ++;
		}

		// One solve is spent for each call that reached either branch.
		UserData.Solves--;
	}

	/// <summary>
	/// Does nothing in solve mode, or for palette nodes while the palette is off. Clears any
	/// selection, remembers the node, tints the drag copy and line with its colour and shows them.
	/// The copy sits at p_pos with z 10 less than the node script's transform. The line starts
	/// there, is stretched in z to the distance back to the node's root and turned to face it.
	/// </summary>
	public static void DragNode (EditorSwatchGridNode p_node, Vector3 p_pos)
	{
		if (Instance == null || s_activatedSolve) {
			return;
		}
		
		if (!EditorSwatchGrid.PaletteActive && p_node.m_palette) {
			return;
		}

		UpdateLastMoveTime ();
		ClearSelection ();
		Instance.m_dragNode = p_node;

		Color nodeColor = p_node.GetColor ();
		foreach (var mat in Instance.m_dragMaterials) {
			mat.color = nodeColor;
		}
		Instance.m_dragRenderer.enabled = true;
		Instance.m_dragAnimDelay.enabled = true;
		foreach (var dLineRenderer in Instance.m_dragLineRenderers) {
			dLineRenderer.enabled = true;
		}

		Vector3 oldPos = p_node.m_masterGameObject.transform.localPosition;
		
		Vector3 newPos = p_pos;
		newPos.z = p_node.transform.localPosition.z - 10;

		Instance.m_dragObj.transform.localPosition = newPos;
		Instance.m_dragLineObj.transform.localPosition = newPos;

		Vector3 newScale = p_node.m_masterGameObject.transform.localScale;
		Instance.m_dragObj.transform.localScale = newScale;
		float dist = Vector3.Distance(p_pos, oldPos);
		newScale.z = dist;
		Instance.m_dragLineObj.transform.localScale = newScale;

		Instance.m_dragLineObj.transform.LookAt(oldPos, Vector3.back);

		foreach (var mat in Instance.m_dragLineMaterials) {
			Color thisColor = nodeColor;
			// Keeps each line material's own alpha and takes only the hue from the node.
			thisColor.a = mat.color.a;
			mat.color = thisColor;
			// Texture repeats once per 80 units, scaled by node size: a 160-unit drag at size 90
			// tiles 2 times, at size 45 tiles 4 times.
			mat.mainTextureScale = new Vector2(1.0f, (dist / 80.0f) * (90.0f / Instance.m_nodeSize));
		}
	}

	/// <summary>
	/// Waiting until the end of the frame leaves m_dragNode in place for anything else that runs
	/// this frame, such as SelectActivated, which turns a live drag into the selection.
	/// </summary>
	public static IEnumerator EndDragNode (EditorSwatchGridNode p_node)
	{
		yield return new WaitForEndOfFrame();
		if (Instance == null) {
			yield break;
		}

		ClearDrag ();
	}

	/// <summary>
	/// Does nothing when no drag is active; otherwise hides the copy and line and stops the copy's
	/// animation delay.
	/// </summary>
	public static void ClearDrag ()
	{
		if (Instance == null) {
			return;
		}
		
		if (Instance.m_dragNode == null) {
			return;
		}

		Instance.m_dragRenderer.enabled = false;
		
		foreach (var renderer in Instance.m_dragLineRenderers) {
			renderer.enabled = false;
		}
		Instance.m_dragAnimDelay.enabled = false;

		Instance.m_dragNode = null;
	}

	public static void ClearSelection ()
	{
		if (Instance == null) {
			return;
		}
		if (Instance.m_selectedNode == null) {
			return;
		}
		HideSelectionObject ();
		Instance.m_selectedNode = null;
	}

	/// <summary>
	/// Only hides the marker; m_selectedNode is left alone, and ClearSelection clears it.
	/// </summary>
	public static void HideSelectionObject ()
	{
		if (Instance == null) {
			return;
		}
		
		Instance.m_selectionObj.renderer.enabled = false;
	}

	public static EditorSwatchGridNode GetSelection() {
		if (Instance == null) {
			return null;
		}
		return Instance.m_selectedNode;
	}

	public static EditorSwatchGridNode GetDrag() {
		if (Instance == null) {
			return null;
		}
		return Instance.m_dragNode;
	}

	public static bool IsSolveActivated ()
	{
		return s_activatedSolve;
	}

	/// <summary>
	/// Turns solve mode off.
	/// </summary>
	public static void DeactivateSolve ()
	{
		s_activatedSolve = false;
	}

	/// <summary>
	/// Clears selection and drag so the next tap goes to SolveNode.
	/// </summary>
	public static void ActivateSolve ()
	{
		UpdateLastMoveTime ();
		ClearSelection ();
		ClearDrag ();
		s_activatedSolve = true;
	}

	/// <summary>
	/// Toggles solve mode; it can be switched on only while at least one solve remains.
	/// </summary>
	public static void TriggerSolve ()
	{
		if (s_activatedSolve || UserData.Solves <= 0) {
			DeactivateSolve();
		} else {
			ActivateSolve ();
		}
	}

	/// <summary>
	/// Uses the same guard as ToggleUserLocked and toggles only when the state differs, so asking
	/// for the current state does nothing.
	/// </summary>
	public static void SetUserLocked (EditorSwatchGridNode p_node, bool p_value)
	{
		if (p_node.m_palette || p_node.m_hidden || !p_node.m_isSet || (p_node.m_key && !p_node.m_userSolved)) {
			return;
		}

		if (p_node.m_userLocked == p_value) {
			return;
		}

		ToggleUserLocked (p_node);
	}

	/// <summary>
	/// Only set, visible data nodes qualify, and key nodes only when m_userSolved is true. Locking
	/// adds an icon and unlocking destroys it; a node that becomes locked also loses the selection.
	/// </summary>
	public static void ToggleUserLocked (EditorSwatchGridNode p_node)
	{
		if (p_node.m_palette || p_node.m_hidden || !p_node.m_isSet || (p_node.m_key && !p_node.m_userSolved)) {
			return;
		}

		Swatches.Menu.LevelMenu.PlaySolveNodeAnim (p_node, 2, true, true);

		if (p_node.m_userLocked) {
			Destroy(p_node.m_userLockedIcon);
		} else {
			AddUserLockedIcon (p_node);
		}
		p_node.m_userLocked = !p_node.m_userLocked;

		if (p_node.m_userLocked && Instance.m_selectedNode == p_node) {
			ClearSelection ();
		}
	}

	/// <summary>
	/// The marker keeps its own z and is scaled to 1.2 × node size, e.g. 84 at size 70.
	/// </summary>
	public static void MoveSelectionObject(EditorSwatchGridNode p_node)
	{
		Vector3 newPos = p_node.GetBasePosition ();
		newPos.z = Instance.m_selectionObj.transform.localPosition.z;
		Instance.m_selectionObj.transform.localPosition = newPos;
		Instance.m_selectionObj.transform.localScale = Vector3.one * EditorSwatchGrid.NodeSize * 1.2f;
	}

	/// <summary>
	/// Handles a tap in play mode; user-solved or locked nodes, and palette nodes while the palette
	/// is off, are ignored. A live drag becomes the selection, so the tapped node acts as the drop
	/// target. In solve mode the tap goes to SolveNode. With no selection, a set node becomes
	/// selected and an empty one is ignored. Tapping the selected node again deselects it;
	/// otherwise the two nodes swap.
	/// </summary>
	public static void SelectActivated (EditorSwatchGridNode p_node)
	{
		if (Instance == null || !Application.isPlaying) {
			return;
		}
		
		if (!EditorSwatchGrid.PaletteActive && p_node.m_palette) {
			return;
		}

		if (p_node.m_userSolved || p_node.m_userLocked) {
			return;
		}

		UpdateLastMoveTime ();

		if (Instance.m_dragNode != null) {
			// Swap colors;
			Instance.m_selectedNode = Instance.m_dragNode;
			ClearDrag ();
		}

		if (s_activatedSolve) {
			// Solve level;
			if (p_node != null) {
				SolveNode(p_node);
			}
			Swatches.Menu.LevelMenu.StoreStateFlag = true;
		} else if (Instance.m_selectedNode == null) {
			if (p_node.m_isSet) {
				Swatches.Menu.LevelMenu.PlaySolveNodeAnim (p_node, 2, true, true);
			} else {
				return;
			}

			Instance.m_selectedNode = p_node;

			// Select;
			Instance.m_selectionObj.renderer.enabled = true;
			MoveSelectionObject(p_node);
			Color selectionColor = ColorUtils.ScaleColor(Color.white, EditorSwatchGrid.s_paletteScale);
			foreach (var mat in Instance.m_selectionMaterials) {
				mat.color = selectionColor;
			}
			SwatchesGame.PlayCardUpSound ();
		} else {
			SwatchesGame.PlayCardDownSound ();
			if (p_node == Instance.m_selectedNode) {
				// UnSelect;
				ClearSelection ();
			} else {
				// Neither node holds a colour, so the selection is dropped and the tap is handled
				// again as if nothing were selected.
				bool bothEmpty = !p_node.m_isSet && !Instance.m_selectedNode.m_isSet;
				if (bothEmpty) {
					Instance.m_selectedNode = null;
					SelectActivated(p_node);
				} else {
					// Swap nodes;
					EditorSwatchGridNode.SwapColors (p_node, Instance.m_selectedNode);

					// The set flags are swapped along with the colours, so an empty slot moves as
					// well.
					bool tempIsSet = p_node.m_isSet;
					p_node.m_isSet = Instance.m_selectedNode.m_isSet;
					Instance.m_selectedNode.m_isSet = tempIsSet;

					if (p_node.m_isSet) {
						Swatches.Menu.LevelMenu.PlaySolveNodeAnim (p_node, 2, true, true);
					} else if (Instance.m_selectedNode.m_isSet) {
						Swatches.Menu.LevelMenu.PlaySolveNodeAnim (Instance.m_selectedNode, 2, true, true);
					}
					Swatches.Menu.LevelMenu.StoreStateFlag = true;

					// A move is counted unless both nodes are palette nodes, so rearranging the
					// palette costs nothing.
					if (!p_node.m_palette || !Instance.m_selectedNode.m_palette) {
						Swatches.Menu.LevelMenu.MovesMade ++;
					}

					ClearSelection ();
				}
			}
		}
	}

	/// <summary>
	/// In play mode, loads each marker prefab that is not cached, creates this instance's
	/// selection, drag and drag-line objects, hides them and caches their renderers and materials.
	/// Initialize then registers the instance in both modes.
	/// </summary>
	void Awake()
	{
		// A new component may have no size yet, so it starts at 0×0.
		if (m_dimensions == null) {
			m_dimensions = new Point2DInt(0, 0);
		}
		if (Application.isPlaying) {
			if (s_prefabSelection == null) {
				s_prefabSelection = Resources.Load (s_prefabSelectionString) as GameObject;
			}
			if (m_selectionObj == null) {
				m_selectionObj = Instantiate(s_prefabSelection) as GameObject;
			}
			if (s_prefabDrag == null) {
				s_prefabDrag = Resources.Load (s_prefabDragString) as GameObject;
			}
			if (m_dragObj == null) {
				m_dragObj = Instantiate(s_prefabDrag) as GameObject;
			}
			if (s_prefabDragLine == null) {
				s_prefabDragLine = Resources.Load (s_prefabDragLineString) as GameObject;
			}
			if (m_dragLineObj == null) {
				m_dragLineObj = Instantiate(s_prefabDragLine) as GameObject;
			}
			if (s_prefabWand == null) {
				s_prefabWand = Resources.Load (s_prefabWandString) as GameObject;
			}
			if (s_prefabUserLocked == null) {
				s_prefabUserLocked = Resources.Load (s_prefabUserLockedString) as GameObject;
			}

			m_dragRenderer = m_dragObj.GetComponentInChildren<Renderer> ();
			m_dragAnimDelay = m_dragObj.GetComponentInChildren<RandomAnimationDelay> ();
			m_dragLineRenderers = m_dragLineObj.GetComponentsInChildren<Renderer> ();
			
			m_selectionObj.renderer.enabled = false;
			m_dragRenderer.enabled = false;
			m_dragAnimDelay.enabled = false;
			foreach (var renderer in m_dragLineRenderers) {
				renderer.enabled = false;
			}

			m_selectionObj.name = "_selection_";
			m_dragObj.name = "_drag_";
			m_dragLineObj.name = "_dragline_";

			// Renderer.materials returns per-renderer copies; OnDestroy destroys these copies.
			m_selectionMaterials = m_selectionObj.renderer.materials;
			m_dragMaterials = m_dragRenderer.materials;
			
			List<Material> lineMats = new List<Material>();
			foreach (var renderer in m_dragLineRenderers) {
				lineMats.AddRange(renderer.materials);
			}
			m_dragLineMaterials = lineMats.ToArray();
		}

		Initialize ();
	}

	public static void UpdateLastHintTime ()
	{
		if (Instance == null) {
			return;
		}

		Instance.m_lastHintTime = Time.time;
	}

	/// <summary>
	/// Seconds since UpdateLastHintTime, or 0 without an instance.
	/// </summary>
	public static float TimeSinceLastHint ()
	{
		if (Instance == null) {
			return 0;
		}

		return Time.time - Instance.m_lastHintTime;
	}

	public static void UpdateLastMoveTime ()
	{
		if (Instance == null) {
			return;
		}
		
		Instance.m_lastMoveTime = Time.time;
	}
	
	/// <summary>
	/// Seconds since the last move, drag, selection or solve activation; 0 without an instance.
	/// </summary>
	public static float TimeSinceLastMove ()
	{
		if (Instance == null) {
			return 0;
		}
		
		return Time.time - Instance.m_lastMoveTime;
	}

	// This is to handle setting singletons
	// so an instance is available across all objects
	void Initialize()
	{
		// Re-running for the registered instance does nothing; any other instance replaces the
		// registration, moves to its parent's origin and restarts both timers.
		if (_instance == this)
			return;
		
		_instance = this;
		
		transform.localPosition = Vector3.zero;
		
		UpdateLastMoveTime();
		UpdateLastHintTime();
		
		if (m_editorNodes == null) {
			m_editorNodes = new List<EditorSwatchGridNode>();
		}
	}

	/// <summary>
	/// Node size plus the fractional gap, e.g. 70 × (1 + 0.1) = 77. The size is read through the
	/// static NodeSize, that is, from the registered instance.
	/// </summary>
	public float GetGridStepSize() {
		float space = NodeSize * m_nodeSpace;
		return NodeSize + space;
	}

	/// <summary>
	/// Destroys the marker objects at once and the material copies, and clears the static prefab
	/// references so a later instance reloads them.
	/// </summary>
	void OnDestroy() {
		s_prefabSelection = null;
		
		if (m_selectionObj != null) {
			DestroyImmediate(m_selectionObj);
		}
		if (m_selectionMaterials != null) {
			foreach (var mat in m_selectionMaterials) {
				Destroy (mat);
			}
			m_selectionMaterials = null;
		}
		
		s_prefabDrag = null;
		
		if (m_dragObj != null) {
			DestroyImmediate(m_dragObj);
		}
		if (m_dragMaterials != null) {
			foreach (var mat in m_dragMaterials) {
				Destroy (mat);
			}
			m_dragMaterials = null;
		}

		s_prefabDragLine = null;
		
		if (m_dragLineObj != null) {
			DestroyImmediate(m_dragLineObj);
		}
		if (m_dragLineMaterials != null) {
			foreach (var mat in m_dragLineMaterials) {
				Destroy (mat);
			}
			m_dragLineMaterials = null;
		}

		if (s_iconMaterials != null) {
			foreach (var mat in s_iconMaterials) {
				Destroy (mat);
			}
			s_iconMaterials = null;
		}

		s_prefabWand = null;
		s_prefabUserLocked = null;
	}
	
	/// <summary>
	/// Serializable holder for a list of nodes; the constructor stores the list it is given rather
	/// than a copy.
	/// </summary>
	[Serializable]
	public class LinkedNodes {
		public List<EditorSwatchGridNode> m_nodes;
		public LinkedNodes(List<EditorSwatchGridNode> p_nodes) {
			m_nodes = p_nodes;
		}
	}
}
