// Stands in for the Unity engine: WWW and WWWForm over real HTTP (HttpClient, in the background), file:// reads, asset bundles as placeholders.

namespace UnityEngine
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Text;
	using System.Threading.Tasks;

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> m_Fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		// the fields urlencoded, as the form is posted
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL(f.Value)))); } }
	}

	public sealed class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate }) { Timeout = TimeSpan.FromSeconds(100) };
		// Requests to one host go out one after another in the order they were made, so it hears them in that order.
		static readonly Dictionary<string, Task> s_LastByHost = new Dictionary<string, Task>();

		readonly string m_Url;
		volatile bool m_Done;
		byte[] m_Bytes;
		string m_Error;
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		volatile bool m_Sent;
		bool m_Disposed;
		System.Threading.CancellationTokenSource m_Cancel = new System.Threading.CancellationTokenSource();
		Texture2D m_Texture;

		public WWW(string url) : this(url, (byte[])null, (Dictionary<string, string>)null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			var hdrs = headers == null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
			Uri uri;
			string host = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Authority : "";
			lock (s_LastByHost)
			{
				Task previous;
				if (!s_LastByHost.TryGetValue(host, out previous))
					previous = Task.CompletedTask;
				s_LastByHost[host] = Task.Run(async () => { await previous; await Fetch(url, postData, hdrs); });
			}
		}

		async Task Fetch(string url, byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				Uri uri;
				if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) { Finish(null, "<url> malformed"); return; }
				if (uri.IsFile)
				{
					string path = uri.LocalPath;
					if (File.Exists(path)) Finish(File.ReadAllBytes(path), null);
					else Finish(null, "Couldn't open file " + path);
					return;
				}
				if (uri.Scheme != "http" && uri.Scheme != "https") { Finish(null, "<url> malformed"); return; }
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
				if (postData != null)
				{
					req.Content = new ByteArrayContent(postData);
					if (!headers.Keys.Any(k => k.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
						req.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				foreach (var h in headers)
				{
					if (req.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
					if (req.Content != null) { req.Content.Headers.Remove(h.Key); req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
				}
				using (HttpResponseMessage resp = await s_Client.SendAsync(req, m_Cancel.Token))
				{
					m_Sent = true;
					var rh = new Dictionary<string, string>();
					rh["STATUS"] = "HTTP/" + resp.Version.ToString(2) + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
					foreach (var h in resp.Headers.Concat(resp.Content.Headers))
						rh[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					byte[] body = await resp.Content.ReadAsByteArrayAsync();
					m_ResponseHeaders = rh;
					Finish(body, (int)resp.StatusCode >= 400 ? (int)resp.StatusCode + " " + resp.ReasonPhrase : null);
				}
			}
			catch (OperationCanceledException) { Finish(null, m_Disposed ? "Aborted" : "Request timeout"); }
			catch (HttpRequestException e) { Finish(null, e.InnerException != null ? e.InnerException.Message : e.Message); }
			catch (Exception e) { Finish(null, e.Message); }
		}

		void Finish(byte[] bytes, string error)
		{
			m_Bytes = bytes ?? new byte[0];
			m_Error = error;
			m_Sent = true;
			m_Done = true;
		}

		public override bool keepWaiting { get { return !m_Done; } }
		public bool isDone { get { return m_Done; } }
		/// <summary>
		/// progress and uploadProgress only ever read 0 or 1 in this stub, while Unity's WWW
		/// reports the fraction transferred so far.
		/// </summary>
		public float progress { get { return m_Done ? 1f : 0f; } }
		public float uploadProgress { get { return m_Sent ? 1f : 0f; } }
		public string url { get { return m_Url; } }
		public string error { get { return m_Done ? m_Error : null; } }
		public string text
		{
			get
			{
				if (!m_Done) return "";
				byte[] b = m_Bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}
		public Dictionary<string, string> responseHeaders { get { return m_Done ? m_ResponseHeaders : new Dictionary<string, string>(); } }
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null && m_Done) { m_Texture = new Texture2D(2, 2); if (!m_Texture.LoadImage(m_Bytes)) m_Texture.Resize(8, 8); }
				return m_Texture;
			}
		}
		public Texture2D textureNonReadable { get { return texture; } }
		public void Dispose() { m_Disposed = true; if (!m_Done) m_Cancel.Cancel(); }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			var sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '*') sb.Append(c);
				else if (c == ' ') sb.Append('+');
				else sb.Append('%').Append(((int)b).ToString("x2"));
			}
			return sb.ToString();
		}
		public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
		/// <summary>
		/// The encoding argument is ignored in this stub, since WebUtility.UrlDecode always decodes
		/// as UTF-8, while Unity decodes with the encoding given.
		/// </summary>
		public static string UnEscapeURL(string s, Encoding e) { return s == null ? null : WebUtility.UrlDecode(s); }
	}

	// An asset bundle stands in for a file whose content is not read: each asset asked for is a blank placeholder.
	public sealed class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
		public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
		{
			if (string.IsNullOrEmpty(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
			// Bundles are not shipped: the file's bundle, there or not, holds the blank placeholders.
			return new AssetBundle { name = Path.GetFileNameWithoutExtension(path) };
		}

		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public Object LoadAsset(string name, Type type)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string key = type.FullName + ":" + name;
			Object o;
			if (m_Loaded.TryGetValue(key, out o) && o) return o;
			o = Resources.Placeholder(name.Substring(0, name.Length - Path.GetExtension(name).Length), type == typeof(Object) ? typeof(GameObject) : type);
			if (o != null) m_Loaded[key] = o;
			return o;
		}
		public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
		/// <summary>
		/// The request is finished before it is returned in this stub, while Unity loads the asset
		/// asynchronously over later frames.
		/// </summary>
		public AssetBundleRequest LoadAssetAsync(string name, Type type) { var r = new AssetBundleRequest { m_Asset = LoadAsset(name, type) }; r.Finish(); return r; }
		/// <summary>
		/// The argument is ignored in this stub and placeholders already loaded are kept, while
		/// Unity, when given true, also destroys every object loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { m_Destroyed = true; }
	}
	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}
}
