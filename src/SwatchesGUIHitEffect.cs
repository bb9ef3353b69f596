using System.Collections;
using UnityEngine;

/// <summary>
/// The touch effect: a short-lived connector line through a point, drawn across the screen or as
/// a short dash.
/// </summary>
public static class SwatchesGUIHitEffect
{
	private static GameObject s_connectorPrefab;

	public static void DrawTouchAnimation(Vector3 p_pos, Transform p_parent, bool p_fullWidth)
	{
		if (s_connectorPrefab == null)
			s_connectorPrefab = Resources.Load("GUI/Connector") as GameObject;
		if (s_connectorPrefab == null) return;

		GameObject connector = Object.Instantiate(s_connectorPrefab) as GameObject;
		if (p_parent != null) connector.transform.parent = p_parent;
		Mesh mesh = new Mesh();
		connector.GetComponent<MeshFilter>().sharedMesh = mesh;
		Vector3 half = Vector3.right * (p_fullWidth ? 768f : 40f);
		DrawConnector.DrawLine(p_pos - half, p_pos + half, 1f, 1f, mesh, 4f);
		CoroutineManager.StartCoroutine(RemoveWorker(connector, mesh));
	}

	private static IEnumerator RemoveWorker(GameObject p_connector, Mesh p_mesh)
	{
		yield return new WaitForSeconds(0.3f);
		Object.Destroy(p_mesh);
		if (p_connector != null) Object.Destroy(p_connector);
	}
}
