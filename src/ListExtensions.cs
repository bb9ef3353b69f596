using System.Collections.Generic;

/// <summary>
/// Extension methods for lists.
/// </summary>
public static class ListExtensions
{
	// Fisher-Yates shuffle in place, with UnityEngine.Random.
	public static void Shuffle<T>(this List<T> p_list)
	{
		for (int i = p_list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = p_list[i];
			p_list[i] = p_list[j];
			p_list[j] = temp;
		}
	}
}
