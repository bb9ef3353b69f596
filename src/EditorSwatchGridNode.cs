/*
 * Holds one cell of a swatch colour grid: its flags (hidden, key, palette, set, user-solved,
 * user-locked), its grid coordinates, and a colour that is either fixed or a weighted mix of other
 * nodes' colours. GetColor resolves the colour by recursing through GetMixedColor into the source
 * nodes, and a static set breaks loops in that chain. GetJSON writes the node compactly by leaving
 * out default values. Awake caches the components and, in play mode, per-renderer materials and
 * tap handlers; Update then picks the visibility, mesh and material each frame and turns long or
 * wide presses into drags handed to EditorSwatchGrid. Awake has to run before Update and
 * OnDestroy, which rely on what it caches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(GUIHit))]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
[ExecuteInEditMode]
public class EditorSwatchGridNode : MonoBehaviour, IComparable<EditorSwatchGridNode>
{
    /// <summary>
    /// Nodes start hidden; Update turns off both the renderer and the hit for a hidden node unless
    /// it is a palette node.
    /// </summary>
    public bool m_hidden=true;
    public bool m_key;
    public bool m_palette;
    public bool m_userSolved;
    public bool m_userLocked;
    public GameObject m_solveIcon;
    public GameObject m_userLockedIcon;
    /// <summary>
    /// When true, GetColor uses m_color and ignores m_colors; GetColor also sets it to true for
    /// good when it finds a mixing loop.
    /// </summary>
    public bool m_colorOverride = true;
    /// <summary>
    /// Weight this node carries when it is a source in another node's mix; m_invertBlendPower
    /// replaces it only in negative mode while not playing or when ignorePlaying is passed.
    /// </summary>
    public float m_blendPower=1f;
    public float m_invertBlendPower=1f;
    /// <summary>
    /// Applied through ColorUtils.ScaleColor to whichever colour GetColor returns, whether fixed or
    /// mixed.
    /// </summary>
    public float m_resultColorScale=1f;

    private MeshRenderer m_renderer;
    private MeshFilter m_meshFilter;
    private GUIHit m_GUIHit;
    // Set while Update keeps the hit off, so that the hit comes back once the cell shows or is solved.
    private bool m_hitOff;
    private float m_hitTime;
    /// <summary>
    /// Resting position recorded by SetBasePosition; Update moves the node back here when a drag
    /// ends and adds the drag offset to it while dragging.
    /// </summary>
    private Vector3 m_basePosition;
    private bool m_dragging;

    /// <summary>
    /// In Update, a set node shows its own colour on the grid-node mesh, while unset nodes show the
    /// palette or empty-slot look; only set nodes can be dragged.
    /// </summary>
    public bool m_isSet;
    [HideInInspector]
    public GameObject m_masterGameObject;

    public Color m_baseColor=Color.clear;
    static Color s_hiddenColor = Color.gray;
    /// <summary>
    /// Both constants are the same grey; the inner one is further multiplied by
    /// EditorSwatchGrid.s_paletteScale in Update.
    /// </summary>
    static Color s_paletteOuterColor = Color.white*0.6f;
    static Color s_paletteInnerColor = Color.white*0.6f;
    Material[] m_defaultMaterials;
    /// <summary>
    /// Shared by all nodes and created lazily from the default material of the first node that
    /// reaches Update in play mode; the slot colour is set once at creation, the palette colour is
    /// set again every frame.
    /// </summary>
    static Material[] s_paletteMaterials;
    static Material[] s_boardSlotMaterials;
    /// <summary>
    /// Static, so it is shared by every node and holds the chain of nodes currently being resolved
    /// by GetColor.
    /// </summary>
    static HashSet<EditorSwatchGridNode> s_colorCycleCheck = new HashSet<EditorSwatchGridNode>();

    public float m_colorOffset;
    public Color m_color;
    Color m_prevColor;
    /// <summary>
    /// The three lists are indexed by EditorSwatchGrid.s_colorBlindIndex.
    /// </summary>
    public List<Color> m_colorBlindColors;
    public List<Color> m_colorBlindColorsInverted;
    public List<Color> m_goalColors;

    public Color GoalColor
    {
        get
        {
            // A missing list or one too short for the index yields clear; for example index 2 with
            // two entries gives Color.clear.
            return (m_goalColors == null || m_goalColors.Count <= EditorSwatchGrid.s_colorBlindIndex)
                ? Color.clear
                : m_goalColors[EditorSwatchGrid.s_colorBlindIndex];
        }
    }

    [Serializable]
    public class MixedColor
    {
        public Color m_colorSample;
        [SerializeField,HideInInspector]
        public EditorSwatchGridNode m_colorSource;
        public float m_ratio=1f;

        /// <summary>
        /// Returns null for a source with a negative index, and the node-level GetJSON drops those;
        /// that caller also skips entries whose source is null before calling here.
        /// </summary>
        public JSONObject GetJSON()
        {
            if(m_colorSource.m_index<0)
            {
                return null;
            }
            JSONObject jsonObject=new JSONObject(JSONObject.Type.OBJECT);
            jsonObject.AddField("i",m_colorSource.m_index);
            jsonObject.AddField("r",m_ratio);
            return jsonObject;
        }
    }

    public List<MixedColor> m_colors;

    /// <summary>
    /// An argument that is not a node becomes null through the cast and gets 1, so this node sorts
    /// after it.
    /// </summary>
    public int CompareTo(object obj)
    {
        if (obj == null)
        {
            return 1;
        }
        return CompareTo(obj as EditorSwatchGridNode);
    }

    /// <summary>
    /// Rows sort by ascending m_y; within a row a higher m_x sorts first, so (2,0) comes before
    /// (1,0), and both come before (5,1).
    /// </summary>
    public int CompareTo(EditorSwatchGridNode obj)
    {
        if(obj==null)
        {
            return 1;
        }
        if(m_y>obj.m_y)
        {
            return 1;
        }else if(m_y<obj.m_y)
        {
            return -1;
        }
        if(m_x<obj.m_x)
        {
            return 1;
        }else if(m_x>obj.m_x)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Comparison for List.Sort that puts non-null before null, palette or visible nodes before
    /// hidden ones, then higher m_y first and lower m_x first. Example: A visible at (3,1) and B
    /// hidden at (0,5) differ in the first test, so A gets -1 and comes first despite the lower
    /// row.
    /// </summary>
    public static int ReverseCompare(EditorSwatchGridNode objA,EditorSwatchGridNode objB)
    {
        if(objB==null&&objA!=null)
        {
            return -1;
        }
        if(objB!=null&&objA==null)
        {
            return 1;
        }
        bool sortsFirstA=objA.m_palette||!objA.m_hidden;
        bool sortsFirstB=objB.m_palette||!objB.m_hidden;
        if (sortsFirstA != sortsFirstB)
        {
            return sortsFirstA ? -1 : 1;
        }
        if (objA.m_y > objB.m_y)
        {
            return -1;
        }
        else if (objA.m_y < objB.m_y)
        {
            return 1;
        }
        if (objA.m_x < objB.m_x)
        {
            return -1;
        }
        else if (objA.m_x > objB.m_x)
        {
            return 1;
        }
        return 0;
    }

    public Color GetColor()
    {
        return GetColor(false);
    }

    public Color GetColor(bool ignorePlaying)
    {
        // When both colour-blind lists are filled they win over the stored colour: m_color is
        // overwritten from the inverted list in negative mode, otherwise from the normal list.
        if (m_colorBlindColors != null && m_colorBlindColors.Count > 0 && m_colorBlindColorsInverted != null && m_colorBlindColorsInverted.Count > 0)
        {
            if (GameGlobals.NegativeMode)
            {
                m_color = m_colorBlindColorsInverted[EditorSwatchGrid.s_colorBlindIndex];
            }
            else
            {
                m_color = m_colorBlindColors[EditorSwatchGrid.s_colorBlindIndex];
            }
        }
        // This scaled fixed colour is returned for override nodes and on a detected loop; a mixing
        // node returns its scaled mix instead.
        Color color = ColorUtils.ScaleColor(m_color, m_resultColorScale);
        if (m_colorOverride)
        {
            return color;
        }
        // Guards against mixes that lead back to themselves. Each node on the current chain of
        // mixes is marked; if the recursion reaches a marked node again, that node is switched to
        // its own colour permanently and the loop ends there.
        if (s_colorCycleCheck.Contains(this))
        {
            m_colorOverride = true;
            return color;
        }
        s_colorCycleCheck.Add(this);
        // Each source is scaled by its own factor inside its GetColor, and the mix is then scaled
        // again by this node's factor.
        color = ColorUtils.ScaleColor(GetMixedColor(ignorePlaying), m_resultColorScale);
        s_colorCycleCheck.Remove(this);
        return color;
    }

    Color GetMixedColor()
    {
        return GetMixedColor(false);
    }

    /// <summary>
    /// Weighted average of the source colours: t sums ratio times blend power, and each source adds
    /// its colour times ratio times power divided by t. Example: red at ratio 1 power 1 and blue at
    /// ratio 1 power 3 give t=4 and weights 0.25 and 0.75, so the result is (0.25, 0, 0.75). Alpha
    /// always comes out 1, and an empty list gives opaque black.
    /// </summary>
    Color GetMixedColor(bool ignorePlaying)
    {
        float t = 0;
        if (m_colors == null)
        {
            m_colors = new List<MixedColor>();
        }
        // Walks backwards so RemoveAt does not skip the entry after a removed one; this prunes, in
        // place, null entries and entries whose source node is gone.
        for (int x=m_colors.Count-1;x>=0;x--)
        {
            if(m_colors[x]==null||m_colors[x].m_colorSource==null)
            {
                m_colors.RemoveAt(x);
            }
        }
        foreach(MixedColor v in m_colors)
        {
            // The choice of power here must match the one in the second loop, or the weights would
            // no longer add up to 1.
            if (!Application.isPlaying || ignorePlaying)
            {
                if (GameGlobals.NegativeMode)
                {
                    t += v.m_ratio * v.m_colorSource.m_invertBlendPower;
                    continue;
                }
            }
            t += v.m_ratio * v.m_colorSource.m_blendPower;
        }
        Vector3 p = Vector3.zero;
        foreach(MixedColor v in m_colors)
        {
            float ratio = 1f;
            // Recurses into the source node, which may itself be a mix; the cycle guard in
            // GetColor stops endless recursion.
            Color c = v.m_colorSource.GetColor(ignorePlaying);
            if (!Application.isPlaying || ignorePlaying)
            {
                if (GameGlobals.NegativeMode)
                {
                    ratio = (v.m_ratio * v.m_colorSource.m_invertBlendPower) / t;
                    p.x += c.r * ratio;
                    p.y += c.g * ratio;
                    p.z += c.b * ratio;
                    continue;
                }
            }
            ratio = (v.m_ratio*v.m_colorSource.m_blendPower) / t;
            p.x += c.r * ratio;
            p.y += c.g * ratio;
            p.z += c.b * ratio;
        }
        return new Color(p.x,p.y,p.z);
    }

    public int m_index;

    public float m_nodeSize;

    public int m_x;
    public int m_y;

    /// <summary>
    /// Writes only non-default values, so a reader must treat a missing key as its default: k only
    /// for a key, h=0 only when visible, co=0 only without override, bp and ibp only when not 1, p
    /// only for a palette. x and y are always written. m_color itself is not written; colour
    /// travels through mc, cbc and cbci.
    /// </summary>
    public JSONObject GetJSON()
    {
        JSONObject jsonObject = new JSONObject(JSONObject.Type.OBJECT);
        if(m_key)
        {
            jsonObject.AddField("k", m_key ? 1 : 0);
        }
        if (!m_hidden)
        {
            jsonObject.AddField("h", m_hidden ? 1 : 0);
        }
        if(!m_colorOverride)
        {
            jsonObject.AddField("co",m_colorOverride ? 1 : 0);
        }
        if(m_blendPower!=1f)
        {
            jsonObject.AddField("bp",m_blendPower);
        }
        if(m_invertBlendPower!=1f)
        {
            jsonObject.AddField("ibp",m_invertBlendPower);
        }
        if(m_palette)
        {
            jsonObject.AddField("p",m_palette?1:0);
        }
        jsonObject.AddField("x",m_x);
        jsonObject.AddField("y",m_y);
        if(m_colors!=null&&m_colors.Count>0)
        {
            JSONObject mc = new JSONObject(JSONObject.Type.ARRAY);
            jsonObject.AddField("mc",mc);
            if(m_colors==null)
            {
                m_colors=new List<MixedColor>();
            }
            foreach(MixedColor mix in m_colors)
            {
                // Entries whose source has a negative index also drop out, since
                // MixedColor.GetJSON returns null for them.
                if(mix.m_colorSource==null)
                {
                    continue;
                }
                JSONObject mjson=mix.GetJSON();
                if(mjson!=null)
                {
                    mc.Add(mjson);
                }
            }
        }
        if(m_colorBlindColors!=null&&m_colorBlindColors.Count>0)
        {
            jsonObject.AddField("cbc",ColorUtils.ToJSON(m_colorBlindColors, false));
        }
        if (m_colorBlindColorsInverted != null && m_colorBlindColorsInverted.Count > 0)
        {
            jsonObject.AddField("cbci", ColorUtils.ToJSON(m_colorBlindColorsInverted, false));
        }
        return jsonObject;
    }

    /// <summary>
    /// Picks from an array of objects the GameObjects carrying this component. A null or empty
    /// array gives null, but an array with no matching objects gives an empty list.
    /// </summary>
    public static List<EditorSwatchGridNode> GetNodes(UnityEngine.Object[] p_source)
    {
        if(p_source==null||p_source.Length==0)
        {
            return null;
        }
        List<EditorSwatchGridNode> list = new List<EditorSwatchGridNode>();
        foreach(UnityEngine.Object obj in p_source)
        {
            if (obj == null)
            {
                continue;
            }
            if (obj.GetType() != typeof(GameObject))
            {
                continue;
            }
            EditorSwatchGridNode gridNode = ((GameObject)obj).GetComponent<EditorSwatchGridNode>();
            if (gridNode == null)
            {
                continue;
            }
            list.Add(gridNode);
        }
        return list;
    }

    /// <summary>
    /// Exchanges only the colour state: fixed colour, mix, override flag and both colour-blind
    /// lists. Each node gets new list objects, so the two never share a list afterwards, but the
    /// MixedColor entries inside are the same objects. Flags, coordinates and position stay put.
    /// </summary>
    public static void SwapColors(EditorSwatchGridNode p_nodeA,EditorSwatchGridNode p_nodeB)
    {
        if(p_nodeA==null||p_nodeB==null)
        {
            return;
        }
        Color colorA=p_nodeA.m_color;
        List<MixedColor> colorsA=p_nodeA.m_colors;
        bool colorOverrideA=p_nodeA.m_colorOverride;
        p_nodeA.m_color=p_nodeB.m_color;
        if(p_nodeB.m_colors!=null)
        {
            p_nodeA.m_colors=new List<MixedColor>(p_nodeB.m_colors);
        }else
        {
            p_nodeA.m_colors=null;
        }
        p_nodeA.m_colorOverride=p_nodeB.m_colorOverride;
        p_nodeB.m_color=colorA;
        if(colorsA!=null)
        {
            p_nodeB.m_colors=new List<MixedColor>(colorsA);
        }else
        {
            p_nodeB.m_colors=null;
        }
        p_nodeB.m_colorOverride=colorOverrideA;
        List<Color> colorBlindColorsA, colorBlindColorsInvertedA;
        colorBlindColorsA = p_nodeA.m_colorBlindColors;
        if (p_nodeB.m_colorBlindColors != null)
        {
            p_nodeA.m_colorBlindColors = new List<Color>(p_nodeB.m_colorBlindColors);
        }
        else
        {
            p_nodeA.m_colorBlindColors = null;
        }
        if (colorBlindColorsA != null)
        {
            p_nodeB.m_colorBlindColors = new List<Color>(colorBlindColorsA);
        }
        else
        {
            p_nodeB.m_colorBlindColors = null;
        }
        colorBlindColorsInvertedA = p_nodeA.m_colorBlindColorsInverted;
        if (p_nodeB.m_colorBlindColorsInverted != null)
        {
            p_nodeA.m_colorBlindColorsInverted = new List<Color>(p_nodeB.m_colorBlindColorsInverted);
        }
        else
        {
            p_nodeA.m_colorBlindColorsInverted = null;
        }
        if (colorBlindColorsInvertedA != null)
        {
            p_nodeB.m_colorBlindColorsInverted = new List<Color>(colorBlindColorsInvertedA);
        }
        else
        {
            p_nodeB.m_colorBlindColorsInverted = null;
        }
    }

    /// <summary>
    /// Same exchange as SwapColors plus the key, hidden and set flags; coordinates, palette, user
    /// flags and positions stay with each node.
    /// </summary>
    public static void SwapNodes(EditorSwatchGridNode p_nodeA,EditorSwatchGridNode p_nodeB)
    {
        if(p_nodeA==null||p_nodeB==null)
        {
            return;
        }
        Color colorA=p_nodeA.m_color;
        bool keyA=p_nodeA.m_key;
        bool hiddenA=p_nodeA.m_hidden;
        List<MixedColor> colorsA=p_nodeA.m_colors;
        bool colorOverrideA=p_nodeA.m_colorOverride;
        bool isSetA=p_nodeA.m_isSet;
        p_nodeA.m_color=p_nodeB.m_color;
        p_nodeA.m_key = p_nodeB.m_key;
        p_nodeA.m_hidden = p_nodeB.m_hidden;
        if(p_nodeB.m_colors!=null)
        {
            p_nodeA.m_colors=new List<MixedColor>(p_nodeB.m_colors);
        }else
        {
            p_nodeA.m_colors=null;
        }
        p_nodeA.m_colorOverride=p_nodeB.m_colorOverride;
        p_nodeA.m_isSet=p_nodeB.m_isSet;
        p_nodeB.m_color=colorA;
        p_nodeB.m_key = keyA;
        p_nodeB.m_hidden = hiddenA;
        if(colorsA!=null)
        {
            p_nodeB.m_colors=new List<MixedColor>(colorsA);
        }else
        {
            p_nodeB.m_colors=null;
        }
        p_nodeB.m_colorOverride=colorOverrideA;
        p_nodeB.m_isSet=isSetA;
        List<Color> colorBlindColorsA,colorBlindColorsInvertedA;
        colorBlindColorsA=p_nodeA.m_colorBlindColors;
        if(p_nodeB.m_colorBlindColors!=null)
        {
            p_nodeA.m_colorBlindColors=new List<Color>(p_nodeB.m_colorBlindColors);
        }else
        {
            p_nodeA.m_colorBlindColors=null;
        }
        if(colorBlindColorsA!=null)
        {
            p_nodeB.m_colorBlindColors=new List<Color>(colorBlindColorsA);
        }else
        {
            p_nodeB.m_colorBlindColors=null;
        }
        colorBlindColorsInvertedA=p_nodeA.m_colorBlindColorsInverted;
        if (p_nodeB.m_colorBlindColorsInverted != null)
        {
            p_nodeA.m_colorBlindColorsInverted = new List<Color>(p_nodeB.m_colorBlindColorsInverted);
        }
        else
        {
            p_nodeA.m_colorBlindColorsInverted = null;
        }
        if (colorBlindColorsInvertedA != null)
        {
            p_nodeB.m_colorBlindColorsInverted = new List<Color>(colorBlindColorsInvertedA);
        }
        else
        {
            p_nodeB.m_colorBlindColorsInverted = null;
        }
    }

    /// <summary>
    /// Stores the coordinates only; the transform is not moved.
    /// </summary>
    public void SetXY(int p_x,int p_y)
    {
        m_x=p_x;
        m_y=p_y;
    }

    /// <summary>
    /// m_masterGameObject must be assigned before this is called.
    /// </summary>
    public void SetBasePosition(Vector3 p_pos)
    {
        m_masterGameObject.transform.localPosition=p_pos;
        m_basePosition=p_pos;
    }

    public Vector3 GetBasePosition()
    {
        return m_basePosition;
    }

    /// <summary>
    /// Replaces the renderer's materials with the single shared grid-node material. In play mode,
    /// reading renderer.materials makes per-renderer copies in Unity; Update tints them and
    /// OnDestroy destroys them. Tap handlers are also wired only while playing: a single trigger
    /// selects the node, and a double or held trigger toggles its user lock and raises
    /// LevelMenu.StoreStateFlag.
    /// </summary>
    private void Awake()
    {
        m_meshFilter = GetComponent<MeshFilter>();
        m_renderer = GetComponent<MeshRenderer>();
        m_GUIHit = GetComponent<GUIHit>();
        if (m_renderer != null)
        {
            m_renderer.sharedMaterials = new Material[] { GameGlobals.GridNodeMaterial };
            m_renderer.castShadows = false;
            m_renderer.receiveShadows = false;
            if(Application.isPlaying)
            {
                m_defaultMaterials=m_renderer.materials;
            }
        }
        if (m_GUIHit != null && Application.isPlaying)
        {
            EditorSwatchGridNode thisNode=this;
            m_GUIHit.Trigger+=(()=>{
                EditorSwatchGrid.SelectActivated(thisNode);
            });
            m_GUIHit.TriggerDouble += (() =>
            {
                EditorSwatchGrid.ToggleUserLocked(thisNode);
                Swatches.Menu.LevelMenu.StoreStateFlag=true;
            });
            m_GUIHit.TriggerHeld += (() =>
            {
                EditorSwatchGrid.ToggleUserLocked(thisNode);
                Swatches.Menu.LevelMenu.StoreStateFlag = true;
            });
        }
    }

    void OnDestroy()
    {
        // Destroys the per-renderer material copies made in Awake; they are null outside play
        // mode.
        if(m_defaultMaterials!=null)
        {
            foreach(Material m in m_defaultMaterials)
            {
                Destroy(m);
            }
        }
        m_defaultMaterials=null;
    }

    private void Update()
    {
        bool hide=false;
        if(m_renderer==null)
        {
            return;
        }
        // A hidden non-palette node returns early, so its size, colour and drag state are not
        // updated while hidden.
        if(m_hidden&&!m_palette)
        {
            hide=true;
        }
        if(hide)
        {
            m_renderer.enabled=false;
            m_GUIHit.enabled=false;
            m_hitOff=true;
            return;
        }
        // An unsolved key stays visible but cannot be hit; the hit is switched back on only if
        // this code switched it off.
        if(m_key&&!m_userSolved)
        {
            m_GUIHit.enabled=false;
            m_hitOff=true;
        }
        else if(m_hitOff)
        {
            m_GUIHit.enabled=true;
            m_hitOff=false;
        }
        if(!m_renderer.enabled)
        {
            m_renderer.enabled=true;
        }
        // Size is taken from the grid every frame, so a change to EditorSwatchGrid.NodeSize
        // reaches every visible node on the next Update.
        m_nodeSize=EditorSwatchGrid.NodeSize;
        m_masterGameObject.transform.localScale=Vector3.one*m_nodeSize;
        if (Application.isPlaying)
        {
            Color mixedColor = GetColor();
            Color paletteOuterColor = s_paletteOuterColor;
            Color paletteInnerColor = s_paletteInnerColor*EditorSwatchGrid.s_paletteScale;
            Material[] mats=m_defaultMaterials;
            if (s_paletteMaterials == null)
            {
                s_paletteMaterials = new Material[1];
                s_paletteMaterials[0] = new Material(m_defaultMaterials[0]);
            }
            if (s_boardSlotMaterials == null)
            {
                s_boardSlotMaterials = new Material[1];
                s_boardSlotMaterials[0] = new Material(m_defaultMaterials[0]);
                s_boardSlotMaterials[0].color = paletteOuterColor;
                if (EditorSwatchGrid.Instance.m_gammaScale > 0)
                {
                    // Color.gamma converts from linear to gamma space, and m_gammaScale blends
                    // between the two, for example 0.5 lands halfway.
                    s_boardSlotMaterials[0].color = Color.Lerp(paletteOuterColor, paletteOuterColor.gamma,
                        EditorSwatchGrid.Instance.m_gammaScale);
                }
            }
            s_paletteMaterials[0].color = paletteInnerColor;
            if (EditorSwatchGrid.Instance.m_gammaScale > 0)
            {
                s_paletteMaterials[0].color = Color.Lerp(paletteInnerColor, paletteInnerColor.gamma, EditorSwatchGrid.Instance.m_gammaScale);
            }
            // An unset palette node uses the palette material and mesh with a hit area grown by
            // 2.4. An unset, non-key board node shows an empty slot. Anything else, such as a set
            // node or an unset key, tints its own material copy with the mixed colour.
            if (m_palette && !m_isSet)
            {
                mats = s_paletteMaterials;
                m_meshFilter.sharedMesh = GameGlobals.PaletteMesh;
                m_GUIHit.m_expand = Vector3.one * 2.4f;
            }
            else if (!m_palette && !m_key && !m_isSet)
            {
                mats = s_boardSlotMaterials;
                m_meshFilter.sharedMesh = GameGlobals.SlotMesh;
                m_GUIHit.m_expand = Vector3.one * 0.2f;
            }
            else
            {
                mats[0].color = mixedColor;
                if (EditorSwatchGrid.Instance.m_gammaScale > 0)
                {
                    mats[0].color = Color.Lerp(mixedColor, mixedColor.gamma, EditorSwatchGrid.Instance.m_gammaScale);
                }
                if (m_meshFilter.sharedMesh != GameGlobals.GridNodeMesh)
                {
                    m_meshFilter.sharedMesh = GameGlobals.GridNodeMesh;
                }
                m_GUIHit.m_expand = Vector3.one * 0.2f;
            }
            if(m_palette)
            {
                // Palette nodes get past the early hide test, so their visibility is set here from
                // m_hidden.
                m_renderer.enabled=!m_hidden;
            }
            float dragLength=m_GUIHit.m_dragOffset.magnitude;
            // An offset over 300 units counts as a drag at once; otherwise a press held over 0.15
            // s needs more than 40. Example: an offset of 50 after 0.1 s is no drag, and the same
            // offset after 0.2 s is one.
            bool isDrag = (dragLength > 300f) || ((Time.realtimeSinceStartup - m_GUIHit.m_downStartTime) > 0.15f &&
                    dragLength > 40f);
            // Only set, non-key, unlocked nodes drag. The first drag frame sets m_ignoreTrigger so
            // that releasing the press is not taken as a tap.
            if (!m_key && !m_userLocked&&m_isSet && isDrag)
            {
                EditorSwatchGrid.DragNode(this, m_basePosition+m_GUIHit.m_dragOffset);
                if (!m_dragging)
                {
                    m_GUIHit.m_ignoreTrigger = true;
                    m_dragging = true;
                }
            }
            // When the press no longer counts as a drag, the node snaps back to its base, taps are
            // accepted again, and the grid's end-of-drag coroutine runs.
            if (m_dragging && !isDrag)
            {
                m_masterGameObject.transform.localPosition = m_basePosition;
                m_GUIHit.m_ignoreTrigger = false;
                m_dragging = false;
                StartCoroutine(EditorSwatchGrid.EndDragNode(this));
            }
            // Assigned every frame because the chosen material set can change from frame to frame.
            m_renderer.sharedMaterials = mats;
        }
    }

    /// <summary>
    /// Does nothing when no GUIHit has been cached, for example before Awake.
    /// </summary>
    public void SetGUIHitIgnore(bool p_value)
    {
        if(m_GUIHit==null)
        {
            return;
        }
        m_GUIHit.m_ignoreTrigger=p_value;
    }
}
