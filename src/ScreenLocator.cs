/*
 * Pins an object to screen edges. The base position is read on first enable. RefreshPosition then
 * moves the object so it keeps, from the chosen edge, the distance it had from the matching edge
 * of an m_baseSize layout, scaled by the main camera. RefreshAll repeats this for every locator in
 * the scene.
 */
using UnityEngine;

public class ScreenLocator : MonoBehaviour
{
	public bool m_pinLeft;	// x = screeenWidth/2.0f + offset
	public bool m_pinRight;	// x = -screenWidth/2.0f + offset
	public bool m_pinTop;	// y = -screeenHeight/2.0f + offset
	public bool m_pinBottom;	// y = screenHeight/2.0f + offset
	
	public Vector2 m_baseSize = new Vector2(1024, 768);
	public float m_baseCameraSize = 348;
	
	public bool m_useWorldPos;
	
	/// <summary>
	/// Position before any pinning, in world or local space per m_useWorldPos; every refresh starts
	/// from it, so repeated refreshes do not drift.
	/// </summary>
	private Vector3 m_basePos;
	private bool m_basePosRead;
	
	public static void RefreshAll()
	{
		ScreenLocator[] objs = FindSceneObjectsOfType(typeof(ScreenLocator)) as ScreenLocator[];
		if(objs != null && objs.Length > 0)
		{
			foreach(ScreenLocator obj in objs)
				if(obj != null) obj.RefreshPosition();
		}
	}
	
	public void RefreshPosition()
	{
		
		
		
		float sw = GameGlobals.MainCamera.GetScreenWidth() * GameGlobals.MainCamera.rect.width;
		float sh = GameGlobals.MainCamera.GetScreenHeight() * GameGlobals.MainCamera.rect.height;
		float minScalar = sh / 768.0f;
		float scl = GameGlobals.MainCamera.orthographicSize / 384.0f;
		
		
		float sh2 = GameGlobals.MainCamera.GetScreenHeight() * GameGlobals.MainCamera.rect.height/768.0f;
		
		
		
		// calculate unit distances from current base position
		float widthHalf_Neg = m_basePos.x - (-m_baseSize.x/2.0f);
		float widthHalf_Pos = m_basePos.x - ( m_baseSize.x/2.0f);
		float heightHalf_Neg = m_basePos.y - (-m_baseSize.y/2.0f);
		float heightHalf_Pos = m_basePos.y - ( m_baseSize.y/2.0f);
		
		// Half the visible extent is the camera's pixel size over a 768-pixel reference height,
		// times orthographic size over 384. On a 2048x768 screen with size 384, resV is 1024; an
		// object at x = -462 in a 1024-wide base is 50 from the left edge, so pinning left puts it
		// at -1024 + 50 = -974.
		float resV = sw / 2.0f / minScalar * scl;
		float resH = sh / 2.0f / minScalar * scl;
		
		bool changed = false;
		Vector3 lpos = m_basePos;
		// Left wins over right and bottom over top when both are set.
		if(m_pinLeft)
		{
			changed = true;
			lpos.x = -resV + widthHalf_Neg;
		}
		else if(m_pinRight)
		{
			changed = true;
			lpos.x = resV + widthHalf_Pos;
		}
			
		if(m_pinBottom)
		{
			changed = true;
			lpos.y = -resH + heightHalf_Neg;
		}
		else if(m_pinTop)
		{
			changed = true;
			lpos.y = resH + heightHalf_Pos;
		}
		
		
		if(changed)
		{
			if(m_useWorldPos)
				transform.position = lpos;
			else
				transform.localPosition = lpos;
		}
	}
	
	/// <summary>
	/// Unlike RefreshPosition, top wins over bottom here, and the result always goes to the local
	/// position.
	/// </summary>
	public void NewRefreshPosition()
	{
		float width = GameGlobals.MainCamera.GetScreenWidth()/GameGlobals.MainCamera.rect.height;
		float height = GameGlobals.MainCamera.GetScreenHeight()/GameGlobals.MainCamera.rect.width;
		float w = m_baseSize.y/width;
		float h = m_baseSize.x/height;
		
		Vector3 res = m_basePos;
		bool changed = false;
		
		if(m_pinLeft)
		{
			float dist = (-m_baseSize.x/2.0f) -res.x;
			res = new Vector3(-width/2.0f*w-dist, res.y, res.z);
			changed = true;
		}
		else if(m_pinRight)
		{
			float dist = (m_baseSize.x/2.0f) -res.x;
			res = new Vector3(width/2.0f*w-dist, res.y, res.z);
			changed = true;
		}
		
		
		if(m_pinTop)
		{
			float dist =  (m_baseSize.y/2.0f) - res.y;
			res = new Vector3(res.x, height/2.0f*h-dist, res.z);
			changed = true;
		}
		else if(m_pinBottom)
		{
			float dist =  (-m_baseSize.y/2.0f) - res.y;
			res = new Vector3(res.x, -height/2.0f*h-dist, res.z);
			changed = true;
		}
		
		if(changed)
		{
			transform.localPosition = res;
		}
	}

	private void OnEnable()
	{
		// The base position is captured on the first enable, so a later enable does not take the
		// pinned position as its base.
		if(!m_basePosRead)
		{
			m_basePosRead = true;
			if(m_useWorldPos)
				m_basePos = transform.position;
			else
				m_basePos = transform.localPosition;
		}
		RefreshPosition();
	}
}
