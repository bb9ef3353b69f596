// Stand-in for the Unity engine (UnityEngine): WWW/WWWForm over real HTTP, and the Android Java bridge.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	public class WWWForm
	{
		List<string> m_fields = new List<string>();

		public void AddField(string p_name, string p_value) { m_fields.Add(HttpUtility.UrlEncode(p_name) + "=" + HttpUtility.UrlEncode(p_value)); }
		public void AddField(string p_name, int p_value) { AddField(p_name, p_value.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", m_fields)); } }
	}

	// The request starts on construction. UNITY_WWW_HOST, when set, replaces scheme and host.
	public class WWW : IDisposable
	{
		static HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		Task m_task;
		byte[] m_bytes = new byte[0];
		string m_error;

		public string url { get; private set; }

		public WWW(string p_url) : this(p_url, (WWWForm)null) { }
		public WWW(string p_url, WWWForm p_form)
		{
			url = p_url;
			string target = p_url;
			string host = Environment.GetEnvironmentVariable("UNITY_WWW_HOST");
			Uri uri;
			if (!string.IsNullOrEmpty(host) && Uri.TryCreate(p_url, UriKind.Absolute, out uri))
				target = host.TrimEnd('/') + uri.PathAndQuery;
			m_task = Task.Run(() => Fetch(target, p_form));
		}

		async Task Fetch(string p_url, WWWForm p_form)
		{
			try
			{
				HttpResponseMessage res;
				if (p_form == null) res = await s_client.GetAsync(p_url);
				else
				{
					ByteArrayContent body = new ByteArrayContent(p_form.data);
					body.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
					res = await s_client.PostAsync(p_url, body);
				}
				m_bytes = await res.Content.ReadAsByteArrayAsync();
				if (!res.IsSuccessStatusCode) m_error = (int)res.StatusCode + " " + res.ReasonPhrase;
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
		}

		internal void Wait() { m_task.Wait(); }

		public bool isDone { get { return m_task.IsCompleted; } }
		public string error { get { return isDone ? m_error : null; } }
		public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
		public string text { get { return isDone ? Encoding.UTF8.GetString(m_bytes) : ""; } }
		/// <summary>
		/// Dispose does nothing in this stub and the request keeps running, whereas Unity's Dispose
		/// stops the download.
		/// </summary>
		public void Dispose() { }

		public static string EscapeURL(string p_text) { return HttpUtility.UrlEncode(p_text); }
	}

	// Nothing runs on a Java side: each call is recorded as "<class>.<method>(<args>)" and logged.
	public class AndroidJavaObject : IDisposable
	{
		public static List<string> Calls = new List<string>();
		internal string m_class;

		public AndroidJavaObject(string p_className, params object[] p_args) { m_class = p_className; }

		void Record(string p_method, object[] p_args)
		{
			string call = m_class + "." + p_method + "(" + string.Join(", ", p_args ?? new object[0]) + ")";
			Calls.Add(call);
			Console.Error.WriteLine("java: " + call);
		}

		public void Call(string p_method, params object[] p_args) { Record(p_method, p_args); }
		public void CallStatic(string p_method, params object[] p_args) { Record(p_method, p_args); }
		public T GetStatic<T>(string p_field)
		{
			// Only an AndroidJavaObject field gives a value, a new object named after the field;
			// every other type gives default(T), whereas Unity reads the Java static field.
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(p_field) : default(T);
		}
		public void Dispose() { }
		public override string ToString() { return m_class; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string p_className) : base(p_className) { }
	}
}
