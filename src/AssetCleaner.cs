using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Destroys assets made for an object (e.g. material copies from renderer.material) when that
/// object is destroyed. LinkAssets adds this component to the object when it has none.
/// </summary>
public class AssetCleaner : MonoBehaviour
{
	private List<Object> m_assets = new List<Object>();

	public static void LinkAssets(GameObject p_owner, Material p_asset)
	{
		LinkAssets(p_owner, new Material[] { p_asset });
	}

	public static void LinkAssets(GameObject p_owner, Material[] p_assets)
	{
		AssetCleaner cleaner = p_owner.GetComponent<AssetCleaner>();
		if (cleaner == null)
			cleaner = p_owner.AddComponent<AssetCleaner>();
		cleaner.m_assets.AddRange(p_assets);
	}

	private void OnDestroy()
	{
		foreach (Object asset in m_assets)
		{
			if (asset != null)
				Destroy(asset);
		}
		m_assets.Clear();
	}
}
