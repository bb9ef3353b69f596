using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Registers its object under m_ID so that menus can find it by id, active or not. The id is
/// dropped when the object is destroyed.
/// </summary>
public class ObjectRegister : MonoBehaviour
{
	public string m_ID;

	private static Dictionary<string, ObjectRegister> s_objects = new Dictionary<string, ObjectRegister>();

	private void Awake()
	{
		// A later object with the same id replaces the earlier one.
		s_objects[m_ID] = this;
	}

	private void OnDestroy()
	{
		ObjectRegister obj;
		if (s_objects.TryGetValue(m_ID, out obj) && obj == this)
			s_objects.Remove(m_ID);
	}

	/// <summary>
	/// The registered GameObject itself when T is GameObject, else its component of type T.
	/// Null when nothing is registered under p_id.
	/// </summary>
	public static T Get<T>(string p_id) where T : Object
	{
		ObjectRegister obj;
		if (p_id == null || !s_objects.TryGetValue(p_id, out obj) || obj == null)
			return null;
		if (typeof(T) == typeof(GameObject))
			return obj.gameObject as T;
		return obj.GetComponent(typeof(T)) as T;
	}
}
