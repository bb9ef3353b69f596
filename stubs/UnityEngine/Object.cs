// Stand-in for the Unity engine (UnityEngine): Object with its null rule, Destroy, Instantiate and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextID;
		internal int m_instanceID = ++s_nextID;
		internal bool m_destroyed;
		string m_name = "";

		public virtual string name { get { return m_name; } set { m_name = value; } }
		public int GetInstanceID() { return m_instanceID; }
		internal void NewID() { m_instanceID = ++s_nextID; }

		static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return o == null ? m_destroyed : o is Object && this == (Object)o; }
		public override int GetHashCode() { return m_instanceID; }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		// Destroy takes effect at the end of the frame.
		public static void Destroy(Object p_obj)
		{
			if (!IsNull(p_obj) && !Engine.s_destroyQueue.Contains(p_obj))
				Engine.s_destroyQueue.Add(p_obj);
		}

		public static void DestroyImmediate(Object p_obj)
		{
			if (IsNull(p_obj)) return;
			GameObject go = p_obj as GameObject;
			// Passing a Transform destroys its whole GameObject in this stub, whereas Unity
			// refuses to destroy a Transform and logs an error.
			Component c = p_obj as Component;
			if (go != null)
			{
				go.transform.SetParentRaw(null);
				List<GameObject> all = new List<GameObject>();
				go.Collect(all);
				foreach (GameObject g in all)
					foreach (Component comp in g.m_components.ToArray())
						comp.Kill();
				foreach (GameObject g in all)
				{
					g.m_destroyed = true;
					Engine.s_scene.Remove(g);
				}
			}
			else if (c is Transform)
				DestroyImmediate(c.gameObject);
			else if (c != null)
			{
				c.Kill();
				c.gameObject.m_components.Remove(c);
			}
			else
				p_obj.m_destroyed = true;
		}

		public static Object Instantiate(Object p_original) { return Clone(p_original); }

		static Object Clone(Object p_original)
		{
			if (p_original is Component)
			{
				Component c = (Component)p_original;
				GameObject copy = (GameObject)Clone(c.gameObject);
				return copy.m_components[c.gameObject.m_components.IndexOf(c)];
			}
			if (p_original is GameObject)
				return CloneGameObject((GameObject)p_original);
			Object res = (Object)Activator.CreateInstance(p_original.GetType(), true);
			CopyFields(p_original, res, new Dictionary<Object, Object>(), typeof(Object));
			res.name = p_original.name + "(Clone)";
			return res;
		}

		// Deep copy of a hierarchy: objects, transforms and components, with references inside it
		// pointing at the copies. Awake (and OnEnable for active ones) runs on the new components.
		static GameObject CloneGameObject(GameObject p_src)
		{
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> all = new List<GameObject>();
			p_src.Collect(all);
			foreach (GameObject g in all)
			{
				GameObject n = new GameObject(g.name, false);
				n.m_active = g.m_active;
				n.m_tag = g.m_tag;
				map[g] = n;
				map[g.transform] = n.transform;
				for (int i = 1; i < g.m_components.Count; i++)
				{
					Component c = (Component)Activator.CreateInstance(g.m_components[i].GetType(), true);
					c.m_gameObject = n;
					n.m_components.Add(c);
					map[g.m_components[i]] = c;
				}
			}
			foreach (GameObject g in all)
			{
				GameObject n = (GameObject)map[g];
				Transform t = n.transform, s = g.transform;
				if (g != p_src) t.SetParentRaw((Transform)map[s.parent]);
				t.m_localPosition = s.m_localPosition;
				t.m_localScale = s.m_localScale;
				t.m_localRotation = s.m_localRotation;
				for (int i = 1; i < g.m_components.Count; i++)
				{
					CopyFields(g.m_components[i], n.m_components[i], map, typeof(MonoBehaviour));
					if (n.m_components[i] is Behaviour)
						((Behaviour)n.m_components[i]).m_enabled = ((Behaviour)g.m_components[i]).m_enabled;
				}
			}
			GameObject root = (GameObject)map[p_src];
			root.name = p_src.name + "(Clone)";
			List<GameObject> copies = new List<GameObject>();
			root.Collect(copies);
			foreach (GameObject g in copies) g.m_inScene = true;
			Engine.s_scene.AddRange(copies);
			foreach (GameObject g in copies)
				foreach (Component c in g.m_components.ToArray())
					c.Wake();
			return root;
		}

		// Copies the fields Unity would serialise (public or [SerializeField]) of game classes, and
		// every field of engine classes, stopping at p_stop (whose own fields are not copied).
		internal static void CopyFields(object p_src, object p_dst, Dictionary<Object, Object> p_map, Type p_stop)
		{
			Assembly engine = typeof(Object).Assembly;
			for (Type t = p_src.GetType(); t != null && t != p_stop && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (t.Assembly != engine && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						|| typeof(Delegate).IsAssignableFrom(f.FieldType))) continue;
					f.SetValue(p_dst, CopyValue(f.GetValue(p_src), p_map));
				}
			}
		}

		static object CopyValue(object p_value, Dictionary<Object, Object> p_map)
		{
			Object o = p_value as Object;
			Object mapped;
			if (o != null && p_map != null && p_map.TryGetValue(o, out mapped)) return mapped;
			if (p_map == null || p_value == null) return p_value;
			Type t = p_value.GetType();
			if (t.IsArray)
			{
				Array a = (Array)((Array)p_value).Clone();
				for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), p_map), i);
				return a;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)p_value) l.Add(CopyValue(e, p_map));
				return l;
			}
			// Any other value, such as an instance of a serialisable class or a dictionary, is
			// shared by reference with the original here; Unity gives the copy its own instance of
			// a serialisable class and does not copy dictionaries.
			return p_value;
		}

		// Scene objects (not Resources templates) of that type, as an array of that type.
		public static Object[] FindSceneObjectsOfType(Type p_type)
		{
			List<Object> res = new List<Object>();
			foreach (GameObject g in Engine.s_scene)
			{
				if (g.m_destroyed) continue;
				if (p_type.IsInstanceOfType(g)) res.Add(g);
				foreach (Component c in g.m_components)
					if (p_type.IsInstanceOfType(c)) res.Add(c);
			}
			Array arr = Array.CreateInstance(p_type.IsSubclassOf(typeof(Object)) || p_type == typeof(Object) ? p_type : typeof(Object), res.Count);
			for (int i = 0; i < res.Count; i++) arr.SetValue(res[i], i);
			return (Object[])arr;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type p_type) { m_Type0 = p_type; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }
}
