using System;
using System.Collections.Generic;

/// <summary>
/// Server answers kept in memory for a number of seconds, keyed by the caller's key.
/// </summary>
public static class Cache
{
	private class Entry
	{
		public string data;
		public DateTime expires;
	}

	private static readonly Dictionary<string, Entry> s_Entries = new Dictionary<string, Entry>(StringComparer.Ordinal);

	/// <summary>
	/// Stores data for seconds; an existing entry under the key is replaced.
	/// </summary>
	public static void Add(string key, string data, int seconds)
	{
		if (key == null)
			return;
		Entry entry = new Entry();
		entry.data = data;
		entry.expires = DateTime.UtcNow.AddSeconds(seconds);
		s_Entries[key] = entry;
	}

	/// <summary>
	/// True while an unexpired entry exists; an expired one is dropped here.
	/// </summary>
	public static bool Has(string key)
	{
		if (key == null)
			return false;
		Entry entry;
		if (!s_Entries.TryGetValue(key, out entry))
			return false;
		if (DateTime.UtcNow >= entry.expires)
		{
			s_Entries.Remove(key);
			return false;
		}
		return true;
	}

	public static string Get(string key)
	{
		return Has(key) ? s_Entries[key].data : null;
	}

	public static void Remove(string key)
	{
		if (key != null)
			s_Entries.Remove(key);
	}
}
