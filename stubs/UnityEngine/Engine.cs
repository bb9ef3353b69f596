// Stand-in for the Unity engine (UnityEngine): the frame driver (Engine), coroutines, Time, Input, Screen, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// The host's frame driver, used by the player and the tests.
	public static class Engine
	{
		public const float FrameStep = 1f / 30f;

		internal static List<GameObject> s_scene = new List<GameObject>();
		internal static List<Object> s_destroyQueue = new List<Object>();
		internal static List<Coroutine> s_coroutines = new List<Coroutine>();
		static Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static bool s_mouseDown;
		static Vector3 s_mousePos;

		public static void RegisterScene(string p_name, Action p_build) { s_scenes[p_name] = p_build; }

		internal static void LoadScene(string p_name)
		{
			Action build;
			if (!s_scenes.TryGetValue(p_name, out build))
			{
				Debug.LogError("Level '" + p_name + "' is not registered.");
				return;
			}
			foreach (GameObject g in s_scene.ToArray())
				if (!g.m_destroyed && g.transform.m_parent == null) Object.DestroyImmediate(g);
			build();
		}

		// One frame: time, input, Start, Update, coroutines, end-of-frame coroutines, Destroy queue.
		public static void Step()
		{
			Time.Advance();
			Input.Advance(s_mouseDown, s_mousePos);
			List<Behaviour> live = new List<Behaviour>();
			foreach (GameObject g in s_scene.ToArray())
				foreach (Component c in g.m_components.ToArray())
					if (c is Behaviour && ((Behaviour)c).Live) live.Add((Behaviour)c);
			foreach (Behaviour b in live)
				if (b.Live && !b.m_started)
				{
					b.m_started = true;
					Call(b, "Start");
				}
			// Only Start and Update are called; LateUpdate, FixedUpdate, OnGUI and the other
			// per-frame messages never run here, unlike Unity.
			foreach (Behaviour b in live)
				if (b.Live && b.m_started) Call(b, "Update");
			foreach (Coroutine c in s_coroutines.ToArray())
				if (c.Ready(false)) c.Advance();
			foreach (Coroutine c in s_coroutines.ToArray())
				if (c.Ready(true)) c.Advance();
			while (s_destroyQueue.Count > 0)
			{
				Object[] queue = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (Object o in queue) Object.DestroyImmediate(o);
			}
		}

		public static void Run(float p_seconds)
		{
			float end = Time.realtimeSinceStartup + p_seconds - FrameStep * 0.01f;
			while (Time.realtimeSinceStartup < end) Step();
		}

		public static void SetMouse(bool p_down, Vector3 p_screenPos)
		{
			s_mouseDown = p_down;
			s_mousePos = p_screenPos;
		}

		public static void Reset()
		{
			foreach (GameObject g in s_scene.ToArray())
				if (!g.m_destroyed && g.transform.m_parent == null) Object.DestroyImmediate(g);
			s_scene.Clear();
			s_destroyQueue.Clear();
			s_coroutines.Clear();
			Time.Reset();
			s_mouseDown = false;
			s_mousePos = Vector3.zero;
			Input.Advance(false, Vector3.zero);
			Input.Advance(false, Vector3.zero);
			Screen.width = 1024;
			Screen.height = 768;
			Application.OpenedURLs.Clear();
			Application.QuitCalled = false;
			AudioSource.PlayedClips.Clear();
			AndroidJavaObject.Calls.Clear();
		}

		// Calls a life-cycle method by name (private ones too); an IEnumerator result runs as a coroutine.
		internal static void Call(Component p_target, string p_method)
		{
			Dictionary<string, MethodInfo> methods;
			Type type = p_target.GetType();
			if (!s_methods.TryGetValue(type, out methods))
				s_methods[type] = methods = new Dictionary<string, MethodInfo>();
			MethodInfo m;
			if (!methods.TryGetValue(p_method, out m))
			{
				for (Type t = type; m == null && t != null && t != typeof(Component); t = t.BaseType)
					m = t.GetMethod(p_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[p_method] = m;
			}
			if (m == null) return;
			try
			{
				object res = m.Invoke(p_target, null);
				if (res is IEnumerator && p_target is MonoBehaviour) StartCoroutine((MonoBehaviour)p_target, (IEnumerator)res);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		// Called on every behaviour by Application.Quit.
		internal static void CallAll(string p_method)
		{
			foreach (GameObject g in s_scene.ToArray())
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour && !c.m_destroyed && c.m_awoken) Call(c, p_method);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour p_owner, IEnumerator p_routine)
		{
			Coroutine c = new Coroutine(p_owner, p_routine);
			s_coroutines.Add(c);
			c.Advance();
			return c;
		}

		internal static void StopCoroutines(Component p_owner)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
				if (ReferenceEquals(c.m_owner, p_owner)) c.Finish();
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;
		public WaitForSeconds(float p_seconds) { m_seconds = p_seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		float m_until;
		int m_frame;
		internal bool m_done;

		internal Coroutine(MonoBehaviour p_owner, IEnumerator p_routine)
		{
			m_owner = p_owner;
			m_stack.Push(p_routine);
		}

		internal void Finish()
		{
			m_done = true;
			Engine.s_coroutines.Remove(this);
		}

		// Whether it resumes now: in the main pass (after Updates) or the end-of-frame pass.
		internal bool Ready(bool p_endOfFrame)
		{
			if (m_done) return false;
			if (m_owner == null || !m_owner.gameObject.active)
			{
				Finish();
				return false;
			}
			if (m_wait is WaitForEndOfFrame) return p_endOfFrame;
			if (p_endOfFrame) return false;
			if (m_wait is Coroutine) return ((Coroutine)m_wait).m_done;
			if (m_frame >= Time.frameCount) return false;
			if (m_wait is WaitForSeconds) return Time.time >= m_until;
			if (m_wait is WWW) ((WWW)m_wait).Wait();
			return true;
		}

		// Runs until the next yield; a nested IEnumerator runs as a sub-coroutine.
		internal void Advance()
		{
			while (!m_done)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish();
					return;
				}
				if (m_done) return;
				if (!more)
				{
					m_stack.Pop();
					if (m_stack.Count == 0) { Finish(); return; }
					continue;
				}
				object cur = top.Current;
				if (cur is IEnumerator) { m_stack.Push((IEnumerator)cur); continue; }
				m_wait = cur;
				m_frame = Time.frameCount;
				if (cur is WaitForSeconds) m_until = Time.time + ((WaitForSeconds)cur).m_seconds;
				return;
			}
		}
	}

	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			deltaTime = Engine.FrameStep;
			time += deltaTime;
			// Real time moves by exactly one fixed frame per step, never by the wall clock, unlike
			// Unity, where realtimeSinceStartup is real elapsed time. So Engine.Run(0.5f) is 15
			// frames however fast they run.
			realtimeSinceStartup += Engine.FrameStep;
			frameCount++;
		}
		internal static void Reset()
		{
			time = deltaTime = realtimeSinceStartup = 0;
			frameCount = 0;
		}
	}

	public static class Input
	{
		static bool s_down, s_pressed, s_released;
		static Vector3 s_pos;

		internal static void Advance(bool p_down, Vector3 p_pos)
		{
			s_pressed = p_down && !s_down;
			s_released = !p_down && s_down;
			s_down = p_down;
			s_pos = p_pos;
		}
		/// <summary>
		/// Only button 0 can ever be down here; every other button always reads false, unlike
		/// Unity.
		/// </summary>
		public static bool GetMouseButton(int p_button) { return p_button == 0 && s_down; }
		public static bool GetMouseButtonDown(int p_button) { return p_button == 0 && s_pressed; }
		public static bool GetMouseButtonUp(int p_button) { return p_button == 0 && s_released; }
		public static Vector3 mousePosition { get { return s_pos; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Settable fields here (Engine.Reset restores 1024x768), unlike Unity, where width and
		/// height are read-only and follow the real window.
		/// </summary>
		public static int width = 1024;
		public static int height = 768;
		public static bool autorotateToPortrait;
		public static bool autorotateToPortraitUpsideDown;
		public static bool autorotateToLandscapeLeft = true;
		public static bool autorotateToLandscapeRight = true;
	}

	// Log lines go to standard error, so standard output stays the player's screen.
	public static class Debug
	{
		public static void Log(object p_message) { Console.Error.WriteLine("[log] " + p_message); }
		public static void LogWarning(object p_message) { Console.Error.WriteLine("[warning] " + p_message); }
		public static void LogError(object p_message) { Console.Error.WriteLine("[error] " + p_message); }
		public static void LogException(Exception p_exception) { Console.Error.WriteLine("[exception] " + p_exception); }
	}
}
