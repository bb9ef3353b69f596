using UnityEngine;

/// <summary>
/// Screen size in pixels, read through the camera (the full screen, not the camera's rect).
/// </summary>
public static class CameraExtensions
{
	public static float GetScreenWidth(this Camera p_camera)
	{
		return Screen.width;
	}

	public static float GetScreenHeight(this Camera p_camera)
	{
		return Screen.height;
	}
}
