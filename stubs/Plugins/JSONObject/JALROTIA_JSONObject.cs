// Stand-in for the JSONObject parser/printer plugin the game ships as JALROTIA_JSONObject (parsing handed on to Newtonsoft.Json).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JALROTIA_JSONObject
{
	// CONTAINER and Object are the names some callers use for OBJECT.
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED, CONTAINER = OBJECT, Object = OBJECT }

	public const Type objectType = Type.OBJECT;
	public const Type arrayType = Type.ARRAY;

	public Type type = Type.NULL;
	public List<JALROTIA_JSONObject> list;
	public List<string> keys;
	public string str;
	public bool b;
	public bool useInt;
	public long i;
	double num;

	public float n { get { return (float)num; } }
	public float f { get { return (float)num; } }
	public int Count { get { return list == null ? -1 : list.Count; } }
	public bool isContainer { get { return type == Type.ARRAY || type == Type.OBJECT; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool IsNull { get { return type == Type.NULL; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsBool { get { return type == Type.BOOL; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsObject { get { return type == Type.OBJECT; } }

	public JALROTIA_JSONObject() { }

	public JALROTIA_JSONObject(Type t)
	{
		type = t;
		if (t == Type.ARRAY) list = new List<JALROTIA_JSONObject>();
		else if (t == Type.OBJECT) { list = new List<JALROTIA_JSONObject>(); keys = new List<string>(); }
	}

	JALROTIA_JSONObject(bool value) { type = Type.BOOL; b = value; }
	JALROTIA_JSONObject(double value) { SetNumber(value); }
	JALROTIA_JSONObject(long value) { SetInt(value); }

	/// <summary>Parses text; text that is not JSON gives a NULL object (the parser logs, it does not throw).</summary>
	public JALROTIA_JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false, bool sanitize = false)
	{
		// This stub ignores maxDepth, storeExcessLevels and sanitize and parses every level,
		// unlike the plugin, which stops at maxDepth and, with storeExcessLevels, keeps the deeper
		// text as a BAKED object.
		if (string.IsNullOrEmpty(str)) return;
		try
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(str)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
			{
				JToken token = JToken.ReadFrom(reader);
				if (strict && token.Type != JTokenType.Object && token.Type != JTokenType.Array) throw new JsonException("not an object or array");
				Absorb(token);
			}
		}
		catch (Exception e)
		{
			type = Type.NULL;
			UnityEngine.Debug.LogWarning("JSONObject: improper JSON formatting: " + e.Message);
		}
	}

	void SetNumber(double value)
	{
		type = Type.NUMBER; num = value;
		useInt = value == Math.Floor(value) && Math.Abs(value) < 9e15;
		i = useInt ? (long)value : 0;
	}

	void SetInt(long value) { type = Type.NUMBER; num = value; i = value; useInt = true; }

	void Absorb(JToken token)
	{
		switch (token.Type)
		{
			case JTokenType.Object:
				type = Type.OBJECT; list = new List<JALROTIA_JSONObject>(); keys = new List<string>();
				foreach (JProperty p in ((JObject)token).Properties()) { JALROTIA_JSONObject c = new JALROTIA_JSONObject(); c.Absorb(p.Value); keys.Add(p.Name); list.Add(c); }
				break;
			case JTokenType.Array:
				type = Type.ARRAY; list = new List<JALROTIA_JSONObject>();
				foreach (JToken t in (JArray)token) { JALROTIA_JSONObject c = new JALROTIA_JSONObject(); c.Absorb(t); list.Add(c); }
				break;
			case JTokenType.Integer:
				object v = ((JValue)token).Value;
				if (v is long) SetInt((long)v); else SetNumber(Convert.ToDouble(v, CultureInfo.InvariantCulture));
				break;
			case JTokenType.Float: SetNumber(Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture)); break;
			case JTokenType.Boolean: type = Type.BOOL; b = (bool)((JValue)token).Value; break;
			case JTokenType.String: type = Type.STRING; str = (string)((JValue)token).Value; break;
			default: type = Type.NULL; break;
		}
	}

	public static implicit operator bool(JALROTIA_JSONObject o) { return o != null; }

	public JALROTIA_JSONObject this[int index] { get { return list != null && index >= 0 && index < list.Count ? list[index] : null; } }
	public JALROTIA_JSONObject this[string name] { get { return GetField(name); } }

	// Adding to a non-array turns it into an array; adding a field to a non-object turns it into an object.
	public void Add(JALROTIA_JSONObject obj)
	{
		if (obj == null) return;
		if (type != Type.ARRAY) { type = Type.ARRAY; if (list == null) list = new List<JALROTIA_JSONObject>(); keys = null; }
		list.Add(obj);
	}
	public void Add(string value) { Add(StringObject(value)); }
	public void Add(bool value) { Add(new JALROTIA_JSONObject(value)); }
	public void Add(int value) { Add(new JALROTIA_JSONObject((long)value)); }
	public void Add(long value) { Add(new JALROTIA_JSONObject(value)); }
	public void Add(float value) { Add(new JALROTIA_JSONObject(Widen(value))); }
	public void Add(double value) { Add(new JALROTIA_JSONObject(value)); }

	public void AddField(string name, JALROTIA_JSONObject obj)
	{
		if (obj == null) return;
		if (type != Type.OBJECT)
		{
			keys = new List<string>();
			if (type == Type.ARRAY) for (int k = 0; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture));
			else if (list == null) list = new List<JALROTIA_JSONObject>();
			type = Type.OBJECT;
		}
		keys.Add(name);
		list.Add(obj);
	}
	public void AddField(string name, string value) { AddField(name, StringObject(value)); }
	public void AddField(string name, bool value) { AddField(name, new JALROTIA_JSONObject(value)); }
	public void AddField(string name, int value) { AddField(name, new JALROTIA_JSONObject((long)value)); }
	public void AddField(string name, long value) { AddField(name, new JALROTIA_JSONObject(value)); }
	public void AddField(string name, float value) { AddField(name, new JALROTIA_JSONObject(Widen(value))); }

	// A float keeps its shortest printed form (0.1f prints 0.1, not 0.100000001).
	static double Widen(float value) { return double.Parse(value.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture); }
	public void AddField(string name, double value) { AddField(name, new JALROTIA_JSONObject(value)); }

	// A null string stays a string and prints as "", as the plugin did.
	static JALROTIA_JSONObject StringObject(string value)
	{
		return new JALROTIA_JSONObject { type = Type.STRING, str = value };
	}

	public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }

	public JALROTIA_JSONObject GetField(string name)
	{
		if (type != Type.OBJECT) return null;
		int index = keys.IndexOf(name);
		return index < 0 ? null : list[index];
	}

	/// <summary>Reads the field into a variable of the field's type (number, bool, string, enum, obscured value, object); leaves it unchanged and returns false when the field is missing or of another kind.</summary>
	public bool GetField<T>(ref T field, string name)
	{
		T value;
		if (!TryRead(GetField(name), out value)) return false;
		field = value;
		return true;
	}

	/// <summary>As GetField, but a missing or unreadable field sets the variable to fallback.</summary>
	public bool GetField<T>(ref T field, string name, T fallback)
	{
		if (GetField(ref field, name)) return true;
		field = fallback;
		return false;
	}

	public bool GetFieldEnum<T>(ref T field, string name) where T : struct, Enum { return GetField(ref field, name); }
	public bool GetFieldEnum<T>(ref T field, string name, T fallback) where T : struct, Enum { return GetField(ref field, name, fallback); }
	public bool GetFieldEnum<T>(string name, ref T field, T fallback) where T : struct, Enum { return GetField(ref field, name, fallback); }

	public int GetInt(string name, int fallback = 0) { int v = fallback; GetField(ref v, name); return v; }
	public float GetFloat(string name, float fallback = 0f) { float v = fallback; GetField(ref v, name); return v; }
	public bool GetBool(string name, bool fallback = false) { bool v = fallback; GetField(ref v, name); return v; }
	public string GetString(string name, string fallback = null) { string v = fallback; GetField(ref v, name); return v; }
	public T GetEnum<T>(string name, T fallback = default(T)) where T : struct, Enum { T v = fallback; GetField(ref v, name); return v; }

	static bool TryRead<T>(JALROTIA_JSONObject j, out T value)
	{
		value = default(T);
		if (j == null) return false;
		System.Type t = typeof(T);
		object o = null;
		if (t == typeof(JALROTIA_JSONObject)) o = j;
		else if (t == typeof(string)) { if (j.type == Type.STRING) o = j.str; }
		else if (t == typeof(bool)) { if (j.type == Type.BOOL) o = j.b; else if (j.type == Type.NUMBER) o = j.num != 0; }
		else if (t.IsEnum)
		{
			object e;
			if (j.type == Type.STRING && Enum.TryParse(t, j.str, true, out e) && (!IsNumeric(j.str) || Enum.IsDefined(t, e))) o = e;
			else if (j.type == Type.NUMBER && j.useInt) o = Enum.ToObject(t, j.i);
		}
		else if (j.type == Type.NUMBER)
		{
			if (t == typeof(int)) o = j.useInt ? (int)j.i : (int)j.num;
			else if (t == typeof(long)) o = j.useInt ? j.i : (long)j.num;
			else if (t == typeof(float)) o = (float)j.num;
			else if (t == typeof(double)) o = j.num;
			else if (t == typeof(uint) || t == typeof(short) || t == typeof(ushort) || t == typeof(byte) || t == typeof(ulong) || t == typeof(decimal)) o = Convert.ChangeType(j.useInt ? (object)j.i : j.num, t, CultureInfo.InvariantCulture);
			else if (t == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)) o = (CodeStage.AntiCheat.ObscuredTypes.ObscuredInt)(j.useInt ? (int)j.i : (int)j.num);
			else if (t == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)) o = (CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat)(float)j.num;
		}
		else if (j.type == Type.STRING && t == typeof(CodeStage.AntiCheat.ObscuredTypes.ObscuredString)) o = (CodeStage.AntiCheat.ObscuredTypes.ObscuredString)j.str;
		if (o == null) return false;
		value = (T)o;
		return true;
	}

	static bool IsNumeric(string s) { double d; return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d); }

	public string Print(bool pretty = false)
	{
		StringBuilder sb = new StringBuilder();
		Write(sb, pretty, 0);
		return sb.ToString();
	}

	public string print(bool pretty = false) { return Print(pretty); }

	public override string ToString() { return Print(); }

	void Write(StringBuilder sb, bool pretty, int depth)
	{
		switch (type)
		{
			case Type.STRING: sb.Append(JsonConvert.ToString(str ?? string.Empty)); break;
			case Type.NUMBER:
				// NaN and infinities print as null in this stub, unlike the plugin, which writes
				// them as quoted strings.
				if (useInt) sb.Append(i.ToString(CultureInfo.InvariantCulture));
				else if (double.IsNaN(num) || double.IsInfinity(num)) sb.Append("null");
				else sb.Append(num.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.BOOL: sb.Append(b ? "true" : "false"); break;
			case Type.OBJECT:
			case Type.ARRAY:
				bool obj = type == Type.OBJECT;
				sb.Append(obj ? '{' : '[');
				for (int k = 0; k < list.Count; k++)
				{
					if (k > 0) sb.Append(',');
					if (pretty) { sb.Append('\n'); sb.Append('\t', depth + 1); }
					if (obj) { sb.Append(JsonConvert.ToString(keys[k])); sb.Append(pretty ? " : " : ":"); }
					list[k].Write(sb, pretty, depth + 1);
				}
				if (pretty && list.Count > 0) { sb.Append('\n'); sb.Append('\t', depth); }
				sb.Append(obj ? '}' : ']');
				break;
			case Type.BAKED: sb.Append(str); break;
			default: sb.Append("null"); break;
		}
	}
}

/// <summary>Extension form used with out variables (ref and out can't overload the same method).</summary>
public static class JALROTIA_JSONObjectOut
{
	public static bool GetField<T>(this JALROTIA_JSONObject j, out T field, string name) { field = default(T); return j.GetField(ref field, name); }
	public static bool GetField<T>(this JALROTIA_JSONObject j, out T field, string name, T fallback) { field = fallback; return j.GetField(ref field, name, fallback); }
	public static bool GetFieldEnum<T>(this JALROTIA_JSONObject j, out T field, string name, T fallback) where T : struct, Enum { field = fallback; return j.GetField(ref field, name, fallback); }
}
