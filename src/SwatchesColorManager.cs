using System;
using UnityEngine;

/// <summary>
/// Gives random colours around one hue (the level buttons of a page); SwitchHue picks a new hue
/// for the next page.
/// </summary>
public static class SwatchesColorManager
{
	private static float s_hue = -1.0f;

	public static Color GetNextRandomColor()
	{
		if (s_hue < 0.0f)
			SwitchHue();

		// hue within +-0.05 of the current one, then random saturation and brightness
		float h = (s_hue + UnityEngine.Random.Range(-0.05f, 0.05f) + 1.0f) % 1.0f * 6.0f;
		Color pure = new Color(
			Clamp01(Math.Abs(h - 3.0f) - 1.0f),
			Clamp01(2.0f - Math.Abs(h - 2.0f)),
			Clamp01(2.0f - Math.Abs(h - 4.0f)));
		Color color = Color.Lerp(Color.white, pure, UnityEngine.Random.Range(0.5f, 0.9f)) * UnityEngine.Random.Range(0.7f, 1.0f);
		color.a = 1.0f;
		return color;
	}

	public static void SwitchHue()
	{
		s_hue = UnityEngine.Random.value;
	}

	private static float Clamp01(float p_value)
	{
		return Math.Min(1.0f, Math.Max(0.0f, p_value));
	}
}
