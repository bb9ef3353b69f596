using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A touch box around the object's position, sized by its lossyScale × (1 + m_expand). The
/// mouse is read once per frame, by the first hit to update, for all hits together.
/// </summary>
public class GUIHit : MonoBehaviour
{
	public delegate void TriggerEventHandler();
	public event TriggerEventHandler Trigger;
	public event TriggerEventHandler TriggerDouble;
	public event TriggerEventHandler TriggerHeld;
	public static event TriggerEventHandler TriggerMissedAll;

	// Every hit not yet destroyed, active or not.
	public static List<GUIHit> s_GUIHits = new List<GUIHit>();

	public Vector3 m_expand;
	public bool m_ignoreTrigger;
	public Vector3 m_dragOffset;		// world offset from the press point while pressed
	public float m_downStartTime;		// realtimeSinceStartup of the press while pressed

	private const float s_doubleTime = 0.3f;
	private const float s_heldTime = 1f;
	private const float s_moveTolerance = 10f;

	private static int s_lastFrame = -1;
	private static GUIHit s_pressed;
	private static Vector3 s_pressPoint;
	private static bool s_moved;
	private static bool s_held;
	private static GUIHit s_lastReleased;
	private static float s_lastReleaseTime;

	private void Awake()
	{
		s_GUIHits.Add(this);
	}

	private void OnDestroy()
	{
		s_GUIHits.Remove(this);
	}

	private void Update()
	{
		if (s_lastFrame == Time.frameCount) return;
		s_lastFrame = Time.frameCount;

		Vector3 point = GameGlobals.MainCamera.ScreenToWorldPoint(Input.mousePosition);
		float now = Time.realtimeSinceStartup;

		if (Input.GetMouseButtonDown(0))
		{
			s_pressed = Find(point);
			s_pressPoint = point;
			s_moved = false;
			s_held = false;
			if (s_pressed != null)
			{
				s_pressed.m_dragOffset = Vector3.zero;
				s_pressed.m_downStartTime = now;
			}
		}
		else if (Input.GetMouseButton(0))
		{
			if (s_pressed == null) return;
			Vector3 offset = point - s_pressPoint;
			offset.z = 0;
			s_pressed.m_dragOffset = offset;
			s_moved = s_moved || offset.magnitude > s_moveTolerance;
			// A still press of one second is a hold, fired once.
			if (!s_held && !s_moved && !s_pressed.m_ignoreTrigger && now - s_pressed.m_downStartTime >= s_heldTime)
			{
				s_held = true;
				if (s_pressed.TriggerHeld != null) s_pressed.TriggerHeld();
			}
		}
		else if (Input.GetMouseButtonUp(0))
		{
			GUIHit pressed = s_pressed;
			if (s_pressed != null)
			{
				s_pressed.m_dragOffset = Vector3.zero;
				s_pressed.m_downStartTime = 0;
			}
			s_pressed = null;
			// The release of a hold fires nothing.
			if (s_held) return;

			GUIHit hit = Find(point);
			if (hit == null)
			{
				if (TriggerMissedAll != null) TriggerMissedAll();
			}
			// Only the hit that the press began on fires; a pressed hit that ignores its own
			// trigger (a dragged tile) hands the release to the hit it is dropped on.
			else if ((hit == pressed || (pressed != null && pressed.m_ignoreTrigger)) && !hit.m_ignoreTrigger)
			{
				// A second release on the same hit within 0.3 s is a double tap instead.
				if (hit == s_lastReleased && now - s_lastReleaseTime <= s_doubleTime)
				{
					s_lastReleased = null;
					if (hit.TriggerDouble != null) hit.TriggerDouble();
				}
				else
				{
					s_lastReleased = hit;
					s_lastReleaseTime = now;
					if (hit.Trigger != null) hit.Trigger();
				}
			}
		}
	}

	/// <summary>
	/// The enabled, active hit whose box holds p_point: the nearest the camera (smallest z), then
	/// the one whose centre is nearest the point.
	/// </summary>
	private static GUIHit Find(Vector3 p_point)
	{
		GUIHit best = null;
		float bestZ = 0;
		float bestDist = 0;
		foreach (GUIHit hit in s_GUIHits)
		{
			if (hit == null || !hit.enabled || !hit.gameObject.active) continue;
			Vector3 pos = hit.transform.position;
			Vector3 scale = hit.transform.lossyScale;
			float dx = Mathf.Abs(p_point.x - pos.x);
			float dy = Mathf.Abs(p_point.y - pos.y);
			if (dx > Mathf.Abs(scale.x * (1 + hit.m_expand.x)) / 2 || dy > Mathf.Abs(scale.y * (1 + hit.m_expand.y)) / 2) continue;
			float dist = dx * dx + dy * dy;
			if (best == null || pos.z < bestZ || (pos.z == bestZ && dist < bestDist))
			{
				best = hit;
				bestZ = pos.z;
				bestDist = dist;
			}
		}
		return best;
	}
}
