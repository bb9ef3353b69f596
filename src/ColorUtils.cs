using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colour helpers. Colour lists in JSON are arrays of [r, g, b] or [r, g, b, a], 0 to 1.
/// </summary>
public static class ColorUtils
{
	// Scales the colour channels; alpha is kept.
	public static Color ScaleColor(Color p_color, float p_scale)
	{
		return new Color(p_color.r * p_scale, p_color.g * p_scale, p_color.b * p_scale, p_color.a);
	}

	// Adds the offset to the colour channels; alpha is kept.
	public static Color OffsetColor(Color p_color, float p_offset)
	{
		return new Color(p_color.r + p_offset, p_color.g + p_offset, p_color.b + p_offset, p_color.a);
	}

	// p_alpha false writes [r, g, b] only.
	public static JSONObject ToJSON(List<Color> p_colors, bool p_alpha)
	{
		return JSONObject.ColorListToJSON(p_colors, p_alpha);
	}

	public static List<Color> ToColorList(JSONObject p_json)
	{
		return JSONObject.JSONToColorList(p_json);
	}
}
