// Stand-in for the Unity engine (UnityEngine): Transform, the parent chain (rotation is only stored).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_localPosition;
		internal Vector3 m_localScale = Vector3.one;
		internal Quaternion m_localRotation = Quaternion.identity;
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Quaternion rotation { get { return m_localRotation; } set { m_localRotation = value; } }

		// World position = parent's position + parent's lossyScale × localPosition.
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, m_localPosition); }
			set { m_localPosition = m_parent == null ? value : Divide(value - m_parent.position, m_parent.lossyScale); }
		}
		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x != 0 ? a.x / b.x : 0, b.y != 0 ? a.y / b.y : 0, b.z != 0 ? a.z / b.z : 0);
		}

		// Setting the parent keeps the world position and scale.
		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p_parent, bool p_worldPositionStays)
		{
			Vector3 pos = position, scale = lossyScale;
			SetParentRaw(p_parent);
			if (p_worldPositionStays)
			{
				position = pos;
				m_localScale = m_parent == null ? scale : Divide(scale, m_parent.lossyScale);
			}
			gameObject.RefreshEnabled();
		}
		internal void SetParentRaw(Transform p_parent)
		{
			if (m_parent != null) m_parent.m_children.Remove(this);
			m_parent = p_parent;
			if (p_parent != null) p_parent.m_children.Add(this);
		}

		public Transform root { get { return m_parent == null ? this : m_parent.root; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int p_index) { return m_children[p_index]; }
		public Transform Find(string p_name)
		{
			Transform t = this;
			foreach (string part in p_name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.m_children)
					if (c.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

		public void LookAt(Vector3 p_target, Vector3 p_up) { rotation = Quaternion.LookRotation(p_target - position, p_up); }
	}
}
