using UnityEngine;

/// <summary>
/// Writes a line between two points into a mesh as a flat quad.
/// </summary>
public static class DrawConnector
{
	// The line runs from p_from + (p_to - p_from) * (1 - p_startFactor) to
	// p_from + (p_to - p_from) * p_endFactor, so factors of 1 and 1 give the whole line and a
	// growing end factor draws it out from p_from. The quad lies at local z 0.
	public static void DrawLine(Vector3 p_from, Vector3 p_to, float p_startFactor, float p_endFactor, Mesh p_mesh, float p_width)
	{
		Vector3 delta = p_to - p_from;
		Vector3 start = p_from + delta * (1.0f - p_startFactor);
		Vector3 end = p_from + delta * p_endFactor;
		start.z = 0.0f;
		end.z = 0.0f;

		// half-width offset across the line
		Vector3 dir = new Vector3(delta.x, delta.y, 0.0f).normalized;
		Vector3 side = new Vector3(-dir.y, dir.x, 0.0f) * (p_width * 0.5f);

		p_mesh.vertices = new Vector3[] { start - side, start + side, end - side, end + side };
		p_mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1) };
		p_mesh.triangles = new int[] { 0, 1, 2, 2, 1, 3 };
	}
}
