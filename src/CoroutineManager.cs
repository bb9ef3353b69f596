using System.Collections;
using UnityEngine;

/// <summary>
/// Runs coroutines for the static menus on a hidden host object, made again when destroyed.
/// </summary>
public static class CoroutineManager
{
	private class Host : MonoBehaviour
	{
	}

	private static Host s_host;

	public static void StartCoroutine(IEnumerator p_routine)
	{
		if (s_host == null)
			s_host = new GameObject("CoroutineManager").AddComponent<Host>();
		s_host.StartCoroutine(p_routine);
	}
}
