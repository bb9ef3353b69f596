// Stand-in for the Unity engine (UnityEngine): GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal bool m_active = true;
		internal bool m_inScene;
		internal string m_tag = "Untagged";

		public GameObject() : this("New Game Object", true) { }
		public GameObject(string p_name) : this(p_name, true) { }
		// A new object is in the scene; Resources templates and copies being built are not (yet).
		internal GameObject(string p_name, bool p_inScene)
		{
			name = p_name;
			Transform t = new Transform();
			t.m_gameObject = this;
			m_components.Add(t);
			if (p_inScene)
			{
				m_inScene = true;
				Engine.s_scene.Add(this);
			}
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return (Transform)m_components[0]; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
		/// in its tag list.
		/// </summary>
		public string tag { get { return m_tag; } set { m_tag = value; } }

		// Unity 3 rule, as the game's SetActiveRecursively calls expect: an object is active by its own
		// flag alone, whatever its parents' flags.
		public bool active { get { return m_active; } set { SetActive(value); } }
		public void SetActive(bool p_value)
		{
			m_active = p_value;
			RefreshEnabled();
		}
		public void SetActiveRecursively(bool p_value)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(all);
			foreach (GameObject g in all) g.m_active = p_value;
			RefreshEnabled();
		}

		// Calls OnEnable/OnDisable on this subtree's behaviours whose state changed.
		internal void RefreshEnabled()
		{
			List<GameObject> all = new List<GameObject>();
			Collect(all);
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray())
					if (c is Behaviour) ((Behaviour)c).RefreshEnabled();
		}

		// This object and all its descendants, parents first.
		internal void Collect(List<GameObject> p_list)
		{
			p_list.Add(this);
			foreach (Transform t in transform.m_children.ToArray()) t.gameObject.Collect(p_list);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type p_type)
		{
			foreach (RequireComponent r in p_type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Component c = (Component)Activator.CreateInstance(p_type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (m_inScene) c.Wake();
			return c;
		}

		public Component GetComponent(Type p_type)
		{
			foreach (Component c in m_components)
				if (p_type.IsInstanceOfType(c) && !c.m_destroyed) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component[] GetComponents(Type p_type) { return (Component[])Find(p_type, false, typeof(Component)); }
		/// <summary>
		/// Inactive objects are searched too in this stub; Unity returns a component only from an
		/// active GameObject.
		/// </summary>
		public Component GetComponentInChildren(Type p_type)
		{
			List<GameObject> all = new List<GameObject>();
			Collect(all);
			foreach (GameObject g in all)
			{
				Component c = g.GetComponent(p_type);
				if (c != null) return c;
			}
			return null;
		}
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type p_type) { return (Component[])Find(p_type, true, typeof(Component)); }
		public T[] GetComponentsInChildren<T>() { return (T[])Find(typeof(T), true, typeof(T)); }
		/// <summary>
		/// The flag is ignored, and components on inactive objects are always included, as in the
		/// overload above; Unity leaves those out unless the flag is true.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool p_includeInactive) { return GetComponentsInChildren<T>(); }

		Array Find(Type p_type, bool p_children, Type p_element)
		{
			List<GameObject> all = new List<GameObject>();
			if (p_children) Collect(all); else all.Add(this);
			List<Component> res = new List<Component>();
			foreach (GameObject g in all)
				foreach (Component c in g.m_components)
					if (p_type.IsInstanceOfType(c) && !c.m_destroyed) res.Add(c);
			Array arr = Array.CreateInstance(p_element, res.Count);
			for (int i = 0; i < res.Count; i++) arr.SetValue(res[i], i);
			return arr;
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Animation animation { get { return m_gameObject.animation; } }
		public AudioSource audio { get { return m_gameObject.audio; } }
		public Camera camera { get { return m_gameObject.camera; } }
		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public Component GetComponent(Type p_type) { return m_gameObject.GetComponent(p_type); }
		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component[] GetComponents(Type p_type) { return m_gameObject.GetComponents(p_type); }
		public Component GetComponentInChildren(Type p_type) { return m_gameObject.GetComponentInChildren(p_type); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type p_type) { return m_gameObject.GetComponentsInChildren(p_type); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool p_includeInactive) { return m_gameObject.GetComponentsInChildren<T>(); }

		// Awake once, then OnEnable when enabled on an active object.
		internal void Wake()
		{
			if (m_destroyed) return;
			if (!m_awoken)
			{
				m_awoken = true;
				Engine.Call(this, "Awake");
			}
			if (this is Behaviour) ((Behaviour)this).RefreshEnabled();
		}

		// OnDisable and OnDestroy, then the component is gone.
		internal void Kill()
		{
			if (m_destroyed) return;
			if (this is Behaviour)
			{
				Behaviour b = (Behaviour)this;
				if (b.m_onEnabled) { b.m_onEnabled = false; Engine.Call(this, "OnDisable"); }
			}
			if (m_awoken) Engine.Call(this, "OnDestroy");
			Engine.StopCoroutines(this);
			m_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		internal bool m_onEnabled;
		internal bool m_started;

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; RefreshEnabled(); }
		}

		internal bool Live { get { return !m_destroyed && m_awoken && m_enabled && m_gameObject.m_inScene && m_gameObject.m_active; } }

		internal void RefreshEnabled()
		{
			bool want = Live;
			if (want == m_onEnabled) return;
			m_onEnabled = want;
			Engine.Call(this, want ? "OnEnable" : "OnDisable");
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator p_routine) { return Engine.StartCoroutine(this, p_routine); }
	}
}
