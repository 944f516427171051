// Stand-in for WWW, UnityWebRequest/DownloadHandler and TouchScreenKeyboard: files are read at once, HTTP goes
// through HttpClient (EngineHost.HostMap maps a URL's host to a local address; offline, or to a host the map does not name, it fails), and the
// on-screen keyboard is answered by the host (TouchScreenKeyboard.HostType).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
	internal static class Web
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

		internal static string MapUrl(string url)
		{
			Uri u;
			if (EngineHost.HostMap != null && Uri.TryCreate(url, UriKind.Absolute, out u))
			{
				string to;
				if (EngineHost.HostMap.TryGetValue(u.Authority, out to) || EngineHost.HostMap.TryGetValue(u.Host, out to))
				{
					return u.Scheme + "://" + to + u.PathAndQuery;
				}
			}
			return url;
		}

		internal static bool IsHttp(string url)
		{
			return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
		}

		// bytes, HTTP status, error text
		internal static Task<(byte[], long, string)> Fetch(string url)
		{
			if (EngineHost.Reachability == NetworkReachability.NotReachable)
			{
				return Task.FromResult(((byte[])null, 0L, "Cannot resolve destination host"));
			}
			string target = MapUrl(url);
			Uri t;
			if (target == url && Uri.TryCreate(url, UriKind.Absolute, out t) && !t.IsLoopback)
			{
				// No network here beyond this machine: a host the host map doesn't name can't be reached.
				return Task.FromResult(((byte[])null, 0L, "Cannot resolve destination host"));
			}
			return Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage r = await client.GetAsync(target))
					{
						byte[] body = await r.Content.ReadAsByteArrayAsync();
						long code = (long)r.StatusCode;
						return (body, code, code >= 400 ? "HTTP/1.1 " + code + " " + r.ReasonPhrase : null);
					}
				}
				catch (Exception e)
				{
					return ((byte[])null, 0L, e.Message);
				}
			});
		}

		internal static string Decode(byte[] data)
		{
			if (data == null)
			{
				return "";
			}
			int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
			return Encoding.UTF8.GetString(data, skip, data.Length - skip);
		}
	}

	public class WWW : IDisposable
	{
		Task<(byte[], long, string)> task;
		byte[] data;

		public WWW(string url)
		{
			this.url = url;
			if (Web.IsHttp(url))
			{
				task = Web.Fetch(url);
				return;
			}
			string path = url;
			if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				path = Uri.UnescapeDataString(path.Substring(7));
			}
			try
			{
				data = File.ReadAllBytes(path);
			}
			catch (Exception)
			{
				// a missing or unreadable file gives no bytes
			}
		}

		public string url { get; private set; }
		public bool isDone { get { Take(); return task == null; } }
		public byte[] bytes { get { Take(); return data ?? new byte[0]; } }
		public void Dispose() { }

		internal void Settle()
		{
			task?.Wait(TimeSpan.FromSeconds(15));
		}

		void Take()
		{
			if (task != null && task.IsCompleted)
			{
				(data, _, _) = task.Result;
				task = null;
			}
		}
	}

	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard current;

		public string text { get; set; }
		public bool done { get; private set; }
		public bool active { get; set; } = true;

		/// <summary>
		/// Only the text is used here: the keyboard type, autocorrection, multiline, secure, alert
		/// and placeholder arguments are ignored, and no on-screen keyboard is shown.
		/// </summary>
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default,
			bool autocorrection = true, bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
		{
			current = new TouchScreenKeyboard { text = text ?? "" };
			EngineHost.Log("Keyboard opened: \"" + current.text + "\"");
			return current;
		}

		// host side: the user types text and presses done on the open keyboard; false when none is open
		public static bool HostType(string text)
		{
			if (current == null || current.done)
			{
				return false;
			}
			current.text = text;
			current.done = true;
			current.active = false;
			return true;
		}
	}
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal byte[] bytes;

		public string text { get { return Web.Decode(bytes); } }
	}

	public class UnityWebRequest : IDisposable
	{
		Task<(byte[], long, string)> task;

		public UnityWebRequest(string url) { this.url = url; downloadHandler = new DownloadHandler(); }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri); }

		public string url { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone { get { Take(); return task == null && started; } }
		public bool isError { get { return error != null; } }
		public string error { get; private set; }
		public long responseCode { get; private set; }
		bool started;

		public AsyncOperation Send()
		{
			started = true;
			task = Web.Fetch(url);
			return new AsyncOperation { check = () => isDone, settle = () => task?.Wait(TimeSpan.FromSeconds(15)) };
		}
		/// <summary>
		/// Does nothing in this stub, whereas Unity's Dispose releases the request and its
		/// handlers.
		/// </summary>
		public void Dispose() { }

		void Take()
		{
			if (task != null && task.IsCompleted)
			{
				byte[] body;
				long code;
				string err;
				(body, code, err) = task.Result;
				task = null;
				downloadHandler.bytes = body;
				responseCode = code;
				error = err;
				if (err != null)
				{
					EngineHost.Log("UnityWebRequest " + url + ": " + err);
				}
			}
		}
	}
}
