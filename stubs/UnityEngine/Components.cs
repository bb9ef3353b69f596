// Stand-in for the Unity engine (UnityEngine): renderers, meshes, materials, text, animation, audio and the camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		// A blank placeholder material until something else is assigned.
		internal Material[] m_sharedMaterials = { new Material("placeholder") };
		[NonSerialized] List<Material> m_instances = new List<Material>();
		internal bool m_enabled = true;
		internal bool m_castShadows = true;
		internal bool m_receiveShadows = true;

		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool castShadows { get { return m_castShadows; } set { m_castShadows = value; } }
		public bool receiveShadows { get { return m_receiveShadows; } set { m_receiveShadows = value; } }

		public Material sharedMaterial
		{
			get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
			set { if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1]; m_sharedMaterials[0] = value; }
		}
		public Material[] sharedMaterials
		{
			get { return (Material[])m_sharedMaterials.Clone(); }
			set { m_sharedMaterials = (Material[])value.Clone(); }
		}
		// material(s) give this renderer its own copies, made on first access.
		public Material material
		{
			get { return m_sharedMaterials.Length > 0 ? Own(0) : null; }
			set { sharedMaterial = value; }
		}
		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_sharedMaterials.Length; i++) Own(i);
				return sharedMaterials;
			}
			set { sharedMaterials = value; }
		}
		Material Own(int p_index)
		{
			Material m = m_sharedMaterials[p_index];
			if (m != null && !m_instances.Contains(m))
			{
				m = new Material(m);
				m.name += " (Instance)";
				m_sharedMaterials[p_index] = m;
				m_instances.Add(m);
			}
			return m;
		}
	}

	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		internal Mesh m_sharedMesh;
		[NonSerialized] Mesh m_instance;

		public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; } }
		// Gives this filter its own copy of the shared mesh on first access.
		public Mesh mesh
		{
			get
			{
				if (m_instance == null || m_sharedMesh != m_instance)
				{
					m_instance = m_sharedMesh == null ? new Mesh() : m_sharedMesh.Copy();
					m_sharedMesh = m_instance;
				}
				return m_instance;
			}
			set { m_sharedMesh = value; }
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		Color[] m_colors = new Color[0];
		int[] m_triangles = new int[0];

		public Mesh() { name = ""; }

		// Like Unity, the arrays are copied in and out.
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_colors.Clone(); } set { m_colors = (Color[])value.Clone(); } }
		public int[] triangles { get { return (int[])m_triangles.Clone(); } set { m_triangles = (int[])value.Clone(); } }

		public void Clear()
		{
			m_vertices = new Vector3[0]; m_normals = new Vector3[0]; m_uv = new Vector2[0];
			m_colors = new Color[0]; m_triangles = new int[0];
		}
		/// <summary>
		/// Does nothing, since this stub keeps no bounds at all, unlike Unity, which recomputes the
		/// mesh's bounds from its vertices.
		/// </summary>
		public void RecalculateBounds() { }
		public void RecalculateNormals()
		{
			m_normals = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3)
			{
				Vector3 a = m_vertices[m_triangles[i]], b = m_vertices[m_triangles[i + 1]], c = m_vertices[m_triangles[i + 2]];
				Vector3 n = Vector3.Cross(b - a, c - a);
				for (int k = 0; k < 3; k++) m_normals[m_triangles[i + k]] += n;
			}
			for (int i = 0; i < m_normals.Length; i++) m_normals[i] = m_normals[i].normalized;
		}

		internal Mesh Copy()
		{
			Mesh m = (Mesh)MemberwiseClone();
			m.NewID();
			m.name = name + " Instance";
			return m;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Always gives a new shader carrying the name, even for a name no shader has, unlike
		/// Unity, which returns null then.
		/// </summary>
		public static Shader Find(string p_name) { Shader s = new Shader(); s.name = p_name; return s; }
	}

	public class Material : Object
	{
		internal Color m_color = Color.white;
		internal Vector2 m_mainTextureScale = Vector2.one;
		internal Shader m_shader;

		Material() { }
		/// <summary>
		/// The string is only the material's name here, unlike Unity's Material(string), which
		/// takes shader source text.
		/// </summary>
		public Material(string p_name) { name = p_name; }
		public Material(Shader p_shader) { m_shader = p_shader; name = ""; }
		public Material(Material p_source)
		{
			name = p_source.name;
			m_color = p_source.m_color;
			m_mainTextureScale = p_source.m_mainTextureScale;
			m_shader = p_source.m_shader;
		}
		public Color color { get { return m_color; } set { m_color = value; } }
		public Vector2 mainTextureScale { get { return m_mainTextureScale; } set { m_mainTextureScale = value; } }
		public Shader shader { get { return m_shader; } set { m_shader = value; } }
	}

	public class TextMesh : Component
	{
		public string text = "";
		public Color color = Color.white;
		public float characterSize = 1;
		public int fontSize;
	}

	public sealed class AnimationState
	{
		public string name;
		public float time;
		public float speed = 1;
		public bool enabled;
		/// <summary>
		/// Always one second here, unlike Unity, which gives the length of the clip.
		/// </summary>
		public float length { get { return 1; } }
		internal bool m_playing;
	}

	// Clips are named in the prefab ("clips"); they are blank, so playing one only sets its state.
	public class Animation : Behaviour
	{
		internal string[] m_clipNames = new string[0];
		[NonSerialized] Dictionary<string, AnimationState> m_states;

		public string[] clips { get { return m_clipNames; } set { m_clipNames = value; m_states = null; } }

		Dictionary<string, AnimationState> States
		{
			get
			{
				if (m_states == null)
				{
					m_states = new Dictionary<string, AnimationState>();
					foreach (string n in m_clipNames) m_states[n] = new AnimationState { name = n };
				}
				return m_states;
			}
		}

		public AnimationState this[string p_name]
		{
			get { AnimationState s; return States.TryGetValue(p_name, out s) ? s : null; }
		}
		public bool isPlaying { get { foreach (AnimationState s in States.Values) if (s.m_playing) return true; return false; } }
		public bool IsPlaying(string p_name) { AnimationState s = this[p_name]; return s != null && s.m_playing; }

		public bool Play() { return m_clipNames.Length > 0 && Play(m_clipNames[0]); }
		/// <summary>
		/// Clips never run or end here: time never advances, and a played clip stays playing until
		/// Stop or another Play, unlike Unity, where a clip that does not loop stops at its end.
		/// Play also stops every other clip, not only those on the same layer.
		/// </summary>
		public bool Play(string p_name)
		{
			AnimationState s = this[p_name];
			if (s == null) return false;
			foreach (AnimationState o in States.Values) if (o != s) o.m_playing = o.enabled = false;
			s.m_playing = s.enabled = true;
			return true;
		}
		public void Stop() { foreach (AnimationState s in States.Values) { s.m_playing = s.enabled = false; s.time = 0; } }
		public void Stop(string p_name)
		{
			AnimationState s = this[p_name];
			if (s != null) { s.m_playing = s.enabled = false; s.time = 0; }
		}
		/// <summary>
		/// Empty: nothing is applied to the object, unlike Unity, which poses it from the current
		/// animation states.
		/// </summary>
		public void Sample() { }
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string p_name, int p_lengthSamples, int p_channels, int p_frequency, bool p_stream)
		{
			AudioClip c = new AudioClip();
			c.name = p_name;
			c.length = p_frequency > 0 ? (float)p_lengthSamples / p_frequency : 0;
			return c;
		}
		public static AudioClip Create(string p_name, int p_lengthSamples, int p_channels, int p_frequency, bool p_3D, bool p_stream)
		{
			return Create(p_name, p_lengthSamples, p_channels, p_frequency, p_stream);
		}
	}

	// Played clips are recorded by name; nothing sounds.
	public class AudioSource : Behaviour
	{
		public static List<string> PlayedClips = new List<string>();
		public void PlayOneShot(AudioClip p_clip) { if (p_clip != null) PlayedClips.Add(p_clip.name); }
	}

	// Orthographic camera: the screen point at the centre of its pixel rect is its world position.
	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5;
		public Rect rect = new Rect(0, 0, 1, 1);

		public int pixelWidth { get { return (int)(Screen.width * rect.width); } }
		public int pixelHeight { get { return (int)(Screen.height * rect.height); } }

		float UnitsPerPixel { get { return orthographicSize / (pixelHeight / 2f); } }
		Vector2 PixelCentre { get { return new Vector2(Screen.width * rect.x + pixelWidth / 2f, Screen.height * rect.y + pixelHeight / 2f); } }

		/// <summary>
		/// Rotation and the orthographic flag are ignored, so every camera maps as an unrotated
		/// orthographic one, unlike Unity, which honours rotation and projects in perspective when
		/// orthographic is false. With the start scene's camera (at 0,0,-1000, size 384) on a
		/// 1024x768 screen, one unit is one pixel: world (100,50,0) gives screen (612,434,1000).
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p_screen)
		{
			Vector2 c = PixelCentre;
			float k = UnitsPerPixel;
			Vector3 pos = transform.position;
			return new Vector3(pos.x + (p_screen.x - c.x) * k, pos.y + (p_screen.y - c.y) * k, pos.z + p_screen.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p_world)
		{
			Vector2 c = PixelCentre;
			float k = UnitsPerPixel;
			Vector3 pos = transform.position;
			return new Vector3(c.x + (p_world.x - pos.x) / k, c.y + (p_world.y - pos.y) / k, p_world.z - pos.z);
		}

		public static Camera main
		{
			get
			{
				foreach (GameObject g in Engine.s_scene)
				{
					if (g.m_destroyed || g.m_tag != "MainCamera" || !g.active) continue;
					Camera c = g.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}
	}
}
