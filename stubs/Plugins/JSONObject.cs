// Replacement for the JSONObject plug-in: a small JSON tree with only the members the game uses,
// parsed with System.Text.Json and printed as compact JSON.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public string str;
	public float n;
	public bool b;
	public List<JSONObject> list;
	public List<string> keys;	// OBJECT only, parallel to list

	public JSONObject(Type p_type)
	{
		type = p_type;
		if (type == Type.OBJECT || type == Type.ARRAY)
			list = new List<JSONObject>();
		if (type == Type.OBJECT)
			keys = new List<string>();
	}

	// Text that is not valid JSON gives a NULL object, as the plug-in did.
	public JSONObject(string p_text)
	{
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(p_text))
				Read(doc.RootElement);
		}
		catch (JsonException)
		{
			type = Type.NULL;
		}
	}

	private JSONObject(JsonElement p_element)
	{
		Read(p_element);
	}

	private void Read(JsonElement p_element)
	{
		switch (p_element.ValueKind)
		{
		case JsonValueKind.Object:
			type = Type.OBJECT;
			list = new List<JSONObject>();
			keys = new List<string>();
			foreach (JsonProperty prop in p_element.EnumerateObject())
			{
				keys.Add(prop.Name);
				list.Add(new JSONObject(prop.Value));
			}
			break;
		case JsonValueKind.Array:
			type = Type.ARRAY;
			list = new List<JSONObject>();
			foreach (JsonElement item in p_element.EnumerateArray())
				list.Add(new JSONObject(item));
			break;
		case JsonValueKind.String:
			type = Type.STRING;
			str = p_element.GetString();
			break;
		case JsonValueKind.Number:
			type = Type.NUMBER;
			n = float.Parse(p_element.GetRawText(), CultureInfo.InvariantCulture);
			break;
		case JsonValueKind.True:
		case JsonValueKind.False:
			type = Type.BOOL;
			b = p_element.GetBoolean();
			break;
		default:
			type = Type.NULL;
			break;
		}
	}

	public int Count
	{
		get { return list == null ? 0 : list.Count; }
	}

	public JSONObject this[int p_index]
	{
		get { return list[p_index]; }
	}

	// null when the field is missing
	public JSONObject this[string p_key]
	{
		get
		{
			int index = keys == null ? -1 : keys.IndexOf(p_key);
			return index < 0 ? null : list[index];
		}
	}

	public bool HasField(string p_key)
	{
		return keys != null && keys.Contains(p_key);
	}

	/// <summary>
	/// Appends to list as it stands, so on a NULL, STRING, NUMBER or BOOL object (list null) this
	/// throws, and a null value is stored; the plug-in's Add first turns the object into an ARRAY
	/// and skips a null value.
	/// </summary>
	public void Add(JSONObject p_value)
	{
		list.Add(p_value);
	}

	/// <summary>
	/// Needs an OBJECT already: on an ARRAY (keys null) or a value type this throws, unlike the
	/// plug-in's AddField, which first turns the object into an OBJECT.
	/// </summary>
	public void AddField(string p_key, JSONObject p_value)
	{
		keys.Add(p_key);
		list.Add(p_value);
	}

	public void AddField(string p_key, float p_value)
	{
		AddField(p_key, new JSONObject(Type.NUMBER) { n = p_value });
	}

	public void AddField(string p_key, int p_value)
	{
		AddField(p_key, (float)p_value);
	}

	// compact JSON; numbers round-trip
	public string print()
	{
		StringBuilder builder = new StringBuilder();
		Print(builder);
		return builder.ToString();
	}

	private void Print(StringBuilder p_builder)
	{
		switch (type)
		{
		case Type.STRING:
			p_builder.Append(JsonSerializer.Serialize(str));
			break;
		case Type.NUMBER:
			p_builder.Append(n.ToString("R", CultureInfo.InvariantCulture));
			break;
		case Type.BOOL:
			p_builder.Append(b ? "true" : "false");
			break;
		case Type.OBJECT:
		case Type.ARRAY:
			p_builder.Append(type == Type.OBJECT ? '{' : '[');
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
					p_builder.Append(',');
				if (type == Type.OBJECT)
					p_builder.Append(JsonSerializer.Serialize(keys[i])).Append(':');
				list[i].Print(p_builder);
			}
			p_builder.Append(type == Type.OBJECT ? '}' : ']');
			break;
		default:
			p_builder.Append("null");
			break;
		}
	}

	// Colours as [r, g, b, a] (p_alpha false: [r, g, b]), 0 to 1.
	public static JSONObject ColorListToJSON(List<Color> p_colors, bool p_alpha = true)
	{
		JSONObject json = new JSONObject(Type.ARRAY);
		foreach (Color color in p_colors)
		{
			JSONObject entry = new JSONObject(Type.ARRAY);
			entry.Add(new JSONObject(Type.NUMBER) { n = color.r });
			entry.Add(new JSONObject(Type.NUMBER) { n = color.g });
			entry.Add(new JSONObject(Type.NUMBER) { n = color.b });
			if (p_alpha)
				entry.Add(new JSONObject(Type.NUMBER) { n = color.a });
			json.Add(entry);
		}
		return json;
	}

	// Reads [r, g, b] or [r, g, b, a] entries; alpha 1 when absent. Empty for null.
	public static List<Color> JSONToColorList(JSONObject p_json)
	{
		List<Color> colors = new List<Color>();
		if (p_json == null || p_json.list == null)
			return colors;
		foreach (JSONObject entry in p_json.list)
			colors.Add(new Color(entry[0].n, entry[1].n, entry[2].n, entry.Count > 3 ? entry[3].n : 1.0f));
		return colors;
	}
}
