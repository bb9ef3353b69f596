/*
 * On Awake, offsets the MeshFilter's mesh by m_amount through OffsetMeshUtil, or disables the
 * component when there is no filter or mesh; that mesh is destroyed along with the component.
 */
using UnityEngine;

public class OffsetGUIMesh : MonoBehaviour 
{
	public Vector3 m_amount;
	public bool m_useShared;
	
	private Mesh m_mesh;
	
	
	private void Awake()
	{
		MeshFilter meshFilter = GetComponent<MeshFilter>();
		if(meshFilter == null)
		{
			this.enabled = false;
			return;
		}
		if(m_mesh == null)
			m_mesh = meshFilter.mesh;
		
		if(m_mesh == null)
		{
			this.enabled = false;
			return;
		}
		
		OffsetMeshUtil.OffsetMesh(m_mesh, m_amount);
	}
	
	private void OnDestroy()
	{
		if(m_mesh != null)
			Destroy(m_mesh);
	}
}
