// The start, standing in for the host (the Unity player on the device): registers and loads the
// scene "start", runs frames, takes typed touches on standard input and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Scenes
{
	/// <summary>
	/// The start scene: a main camera and one object with the game's start class.
	/// </summary>
	public static void Register()
	{
		Engine.RegisterScene("start", BuildStart);
	}

	private static void BuildStart()
	{
		GameObject cameraObj = new GameObject("Main Camera");
		cameraObj.tag = "MainCamera";
		cameraObj.transform.position = new Vector3(0, 0, -1000);
		Camera camera = cameraObj.AddComponent<Camera>();
		camera.orthographic = true;
		camera.orthographicSize = 384;

		GameObject gameObj = new GameObject("SwatchesGame");
		SwatchesGame game = gameObj.AddComponent<SwatchesGame>();
		// Blank clips, named for the sound each plays.
		game.m_forwardSound = AudioClip.Create("forward", 1, 1, 44100, false);
		game.m_backwardSound = AudioClip.Create("backward", 1, 1, 44100, false);
		game.m_failedSound = AudioClip.Create("failed", 1, 1, 44100, false);
		game.m_successSound = AudioClip.Create("success", 1, 1, 44100, false);
		game.m_cardUpSound = AudioClip.Create("cardUp", 1, 1, 44100, false);
		game.m_cardDownSound = AudioClip.Create("cardDown", 1, 1, 44100, false);
	}
}

public static class Program
{
	private static int s_urlsShown;
	private static int s_soundsShown;

	public static void Main()
	{
		Start();
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			if (line.Trim().Length > 0)
				Console.Write(Command(line));
		}
		Application.Quit();
		Engine.Step();
	}

	/// <summary>
	/// Loads the start scene and lets the splash settle.
	/// </summary>
	public static void Start()
	{
		s_urlsShown = 0;
		s_soundsShown = 0;
		Scenes.Register();
		Application.LoadLevel("start");
		Engine.Run(0.5f);
	}

	/// <summary>
	/// Runs one typed command and gives the screen printed after it.
	/// </summary>
	public static string Command(string p_line)
	{
		string error = string.Empty;
		try
		{
			Touch(p_line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
		}
		catch (Exception e)
		{
			error = "! " + e.Message + "\n";
		}
		return error + Screen();
	}

	private static void Touch(string[] p_parts)
	{
		switch (p_parts[0])
		{
		case "tap":
			Vector3 pos = p_parts.Length == 3
				? new Vector3(Parse(p_parts[1]), Parse(p_parts[2]), 0)
				: ScreenPos(p_parts[1]);
			Tap(pos);
			break;
		case "double":
			Vector3 doublePos = ScreenPos(p_parts[1]);
			Engine.SetMouse(true, doublePos);
			Engine.Step();
			Engine.SetMouse(false, doublePos);
			Engine.Step();
			Tap(doublePos);
			break;
		case "hold":
			Vector3 holdPos = ScreenPos(p_parts[1]);
			Engine.SetMouse(true, holdPos);
			Engine.Run(1.2f);
			Release(holdPos);
			break;
		case "drag":
			Vector3 from = ScreenPos(p_parts[1]);
			Vector3 to = ScreenPos(p_parts[2]);
			Move(from, to);
			Release(to);
			break;
		case "swipe":
			Vector3 start = new Vector3(512, 730, 0);
			Vector3 end = start + new Vector3(p_parts[1] == "left" ? -300 : 300, 0, 0);
			Move(start, end);
			Release(end);
			break;
		case "wait":
			Engine.Run(Parse(p_parts[1]));
			break;
		case "show":
			break;
		default:
			throw new ArgumentException("commands: tap ID | tap X Y | double ID | hold ID | drag ID ID | swipe left|right | wait SECONDS | show | quit");
			break;
		}
	}

	private static float Parse(string p_value)
	{
		return float.Parse(p_value, CultureInfo.InvariantCulture);
	}

	private static void Tap(Vector3 p_pos)
	{
		Engine.SetMouse(true, p_pos);
		Engine.Step();
		Release(p_pos);
	}

	private static void Move(Vector3 p_from, Vector3 p_to)
	{
		Engine.SetMouse(true, p_from);
		Engine.Step();
		for (int i = 1; i <= 10; i++)
		{
			Engine.SetMouse(true, Vector3.Lerp(p_from, p_to, i / 10f));
			Engine.Step();
		}
	}

	/// <summary>
	/// Releases, then lets the game settle past the double-tap window.
	/// </summary>
	private static void Release(Vector3 p_pos)
	{
		Engine.SetMouse(false, p_pos);
		Engine.Run(0.5f);
	}

	/// <summary>
	/// A registered id, or else the name of an active object.
	/// </summary>
	private static Vector3 ScreenPos(string p_id)
	{
		GameObject target = null;
		ObjectRegister reg = Registered().FirstOrDefault(r => r.m_ID == p_id);
		if (reg != null)
			target = reg.gameObject;
		else
			target = (UnityEngine.Object.FindSceneObjectsOfType(typeof(Transform)) as Transform[])
				.Select(t => t.gameObject).FirstOrDefault(g => g.name == p_id && g.active);
		if (target == null)
			throw new ArgumentException("no such object: " + p_id);
		Vector3 screen = GameGlobals.MainCamera.WorldToScreenPoint(target.transform.position);
		screen.z = 0;
		return screen;
	}

	private static IEnumerable<ObjectRegister> Registered()
	{
		return (UnityEngine.Object.FindSceneObjectsOfType(typeof(ObjectRegister)) as ObjectRegister[])
			.Where(r => r.gameObject.active);
	}

	private static string Screen()
	{
		StringBuilder screen = new StringBuilder();
		screen.AppendLine("== state: " + SwatchesGame.CurrentState);
		foreach (ObjectRegister reg in Registered()
			.OrderByDescending(r => Mathf.Round(r.transform.position.y)).ThenBy(r => r.transform.position.x))
		{
			TextMesh text = reg.GetComponentInChildren<TextMesh>();
			screen.AppendLine("  [" + reg.m_ID + "]" + (text != null && text.gameObject.active ? " " + text.text : ""));
		}

		// Buttons without an id, such as the level buttons: name, text, colour and shown badges.
		foreach (GUIHit hit in (UnityEngine.Object.FindSceneObjectsOfType(typeof(GUIHit)) as GUIHit[])
			.Where(h => h.gameObject.active && h.GetComponent<ObjectRegister>() == null && h.GetComponent<EditorSwatchGridNode>() == null)
			.OrderBy(h => h.name))
		{
			TextMesh text = hit.GetComponentInChildren<TextMesh>();
			string badges = string.Concat(Enumerable.Range(0, hit.transform.childCount).Select(i => hit.transform.GetChild(i).gameObject)
				.Where(g => g.active && g.GetComponent<TextMesh>() == null).Select(g => " +" + g.name.Replace("(Clone)", "")));
			screen.AppendLine("  " + hit.name + (text != null ? " " + text.text : "") + " " + Hex(hit.renderer.material.color) + badges);
		}

		EditorSwatchGrid grid = EditorSwatchGrid.Instance;
		if (grid != null)
		{
			screen.AppendLine("  board " + grid.m_dimensions.X + "x" + grid.m_dimensions.Y + ":");
			foreach (EditorSwatchGridNode node in grid.m_editorNodes
				.Where(n => !n.m_hidden && n.gameObject.active)
				.OrderByDescending(n => n.m_y).ThenBy(n => n.m_x))
			{
				string kind = node.m_palette ? "palette" : node.m_key ? "key" : "board";
				string set = node.m_isSet || (node.m_key && !node.m_userSolved) ? Hex(node.GetColor()) : "empty";
				string goal = node.m_palette ? "" : " goal " + Hex(node.GoalColor);
				string locked = node.m_userLocked ? " locked" : "";
				screen.AppendLine("    " + node.m_masterGameObject.name + " " + kind + " " + set + goal + locked);
			}
		}

		for (; s_urlsShown < Application.OpenedURLs.Count; s_urlsShown++)
			screen.AppendLine("  url: " + Application.OpenedURLs[s_urlsShown]);
		for (; s_soundsShown < AudioSource.PlayedClips.Count; s_soundsShown++)
			screen.AppendLine("  sound: " + AudioSource.PlayedClips[s_soundsShown]);
		return screen.ToString();
	}

	private static string Hex(Color p_color)
	{
		return string.Format("#{0:x2}{1:x2}{2:x2}", Mathf.RoundToInt(p_color.r * 255),
			Mathf.RoundToInt(p_color.g * 255), Mathf.RoundToInt(p_color.b * 255));
	}
}
