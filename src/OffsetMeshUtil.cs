using UnityEngine;

/// <summary>
/// Moves every vertex of a mesh by a fixed amount.
/// </summary>
public static class OffsetMeshUtil
{
	public static void OffsetMesh(Mesh p_mesh, Vector3 p_amount)
	{
		Vector3[] vertices = p_mesh.vertices;
		for (int i = 0; i < vertices.Length; i++)
			vertices[i] += p_amount;
		p_mesh.vertices = vertices;
	}
}
