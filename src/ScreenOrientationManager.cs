using UnityEngine;

/// <summary>
/// Allowed screen orientations. UserData.EnablePortrait / EnableLandscape set the flags;
/// UpdateAutoRotate applies them to the screen.
/// </summary>
public static class ScreenOrientationManager
{
	public static bool s_allowPortrait = true;
	public static bool s_allowLandscape = true;

	public static void UpdateAutoRotate()
	{
		Screen.autorotateToPortrait = s_allowPortrait;
		Screen.autorotateToPortraitUpsideDown = s_allowPortrait;
		Screen.autorotateToLandscapeLeft = s_allowLandscape;
		Screen.autorotateToLandscapeRight = s_allowLandscape;
	}
}
