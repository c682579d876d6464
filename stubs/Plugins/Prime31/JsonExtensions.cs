// Stand-in for Prime31's string JSON helpers (listFromJson, dictionaryFromJson), handed on to Newtonsoft.Json; text that is not JSON gives null.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Prime31
{
	public static class JsonExtensions
	{
		public static List<object> listFromJson(this string json) { return Parse(json) as List<object>; }

		public static Dictionary<string, object> dictionaryFromJson(this string json) { return Parse(json) as Dictionary<string, object>; }

		static object Parse(string json)
		{
			if (string.IsNullOrEmpty(json)) return null;
			try { return Plain(JToken.Parse(json)); }
			catch (JsonException) { return null; }
		}

		static object Plain(JToken t)
		{
			switch (t.Type)
			{
				case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JTokenType.Array: return t.Select(Plain).ToList();
				default: return ((JValue)t).Value;
			}
		}
	}
}
