/*
 * Forwards every frame's Update, in the editor too, to its assigned group.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelGroup : MonoBehaviour
{
	public GameGlobals.Group m_group;

	public bool printLevelList;

	public void Update()
	{
		if (m_group != null)
			m_group.Update();
	}
}
