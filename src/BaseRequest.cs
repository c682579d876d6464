using System.Collections;
using System.Text;
using UnityEngine;

/// <summary>
/// A call to the game server. The request holds its path, its POST form (null for a GET) and the
/// callback for the reply; Execute hands it to NetworkManager's queue and returns the queue id, or
/// -1 when nothing was queued. The queue calls OnResponse with the raw body once the reply is in.
/// </summary>
internal abstract class BaseRequest
{
	// Name of the form field that carries the checksum added by AddChecksum.
	internal const string CHECKSUM_FIELD = "checksum";

	internal string url = string.Empty;

	internal Hashtable form;

	// A blocker keeps the queue from sending the requests behind it until its reply is in.
	internal bool blocker;

	internal System.Action<string> OnReady;

	/// <summary>
	/// Set by NetworkManager.SecureRequest and RequestImmediate.
	/// </summary>
	internal bool Secure { get; set; }

	/// <summary>
	/// Queues the request; returns the request id, or -1 when it answered without the network.
	/// </summary>
	internal abstract int Execute();

	protected virtual void OnResponse(string data)
	{
		Debug.Log(GetType().Name + " " + url + " replied " + (data == null ? 0 : data.Length) + " chars");
	}

	/// <summary>
	/// Adds the checksum of the form field <paramref name="key"/>, bound to this request's url.
	/// Call it after url and the field are set; a missing form or field adds nothing.
	/// </summary>
	protected void AddChecksum(string key)
	{
		if (form == null || !form.ContainsKey(key) || form[key] == null)
		{
			return;
		}
		form[CHECKSUM_FIELD] = Checksum(url, form[key].ToString());
	}

	internal static string Checksum(string path, string value)
	{
		return ToolKit.Md5Sum(path + value);
	}

	protected void DebugPrint()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(GetType().Name).Append(form == null ? " GET " : " POST ").Append(url);
		if (form != null)
		{
			foreach (DictionaryEntry entry in form)
			{
				sb.Append(' ').Append(entry.Key).Append('=').Append(entry.Value);
			}
		}
		Debug.Log(sb.ToString());
	}
}
