using UnityEngine;

/// <summary>
/// Fires TriggerLeft or TriggerRight on a mostly horizontal release more than 100 units from its
/// press.
/// </summary>
public class GUISwipe : MonoBehaviour
{
	public event GUIHit.TriggerEventHandler TriggerLeft;
	public event GUIHit.TriggerEventHandler TriggerRight;

	private const float s_minDistance = 100f;

	private bool m_down;
	private Vector3 m_downPoint;

	private void Update()
	{
		Vector3 point = GameGlobals.MainCamera.ScreenToWorldPoint(Input.mousePosition);
		if (Input.GetMouseButtonDown(0))
		{
			m_down = true;
			m_downPoint = point;
		}
		else if (Input.GetMouseButtonUp(0) && m_down)
		{
			m_down = false;
			Vector3 d = point - m_downPoint;
			d.z = 0;
			if (d.magnitude <= s_minDistance || Mathf.Abs(d.x) <= Mathf.Abs(d.y)) return;
			if (d.x < 0)
			{
				if (TriggerLeft != null) TriggerLeft();
			}
			else if (TriggerRight != null) TriggerRight();
		}
	}
}
