using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared helpers: persistence across scenes, enum parsing, hashing, ground tracing, screen
/// positions and time formatting.
/// </summary>
public static class ToolKit
{
	/// <summary>
	/// Keeps the object's whole hierarchy across scene loads; Unity only keeps root objects.
	/// </summary>
	public static void DontDestroyOnLoad(GameObject go)
	{
		if (go == null)
			return;
		UnityEngine.Object.DontDestroyOnLoad(go.transform.root.gameObject);
	}

	#region Parsing

	/// <summary>
	/// Leaves value untouched when the text names no member of T.
	/// </summary>
	public static bool TryParseEnum<T>(ref T value, string text) where T : struct
	{
		T parsed;
		if (!TryParseEnum(out parsed, text, false))
			return false;
		value = parsed;
		return true;
	}

	/// <summary>
	/// Sets value to default(T) when the text names no member of T.
	/// </summary>
	public static bool TryParseEnum<T>(out T value, string text, bool ignoreCase = false) where T : struct
	{
		value = default(T);
		if (string.IsNullOrEmpty(text) || !typeof(T).IsEnum)
			return false;

		T parsed;
		if (!Enum.TryParse<T>(text.Trim(), ignoreCase, out parsed) || !Enum.IsDefined(typeof(T), parsed))
			return false;
		value = parsed;
		return true;
	}

	public static bool ConsistsOfWhiteSpace(string s)
	{
		if (s == null)
			return true;
		for (int i = 0; i < s.Length; i++)
		{
			if (!char.IsWhiteSpace(s[i]))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Lower case hex MD5 of the UTF-8 bytes, as the server computes it.
	/// </summary>
	public static string Md5Sum(string strToEncrypt)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(strToEncrypt ?? string.Empty);
		byte[] hash;
		using (MD5 md5 = MD5.Create())
		{
			hash = md5.ComputeHash(bytes);
		}

		StringBuilder sb = new StringBuilder(32);
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append(hash[i].ToString("x2"));
		}
		return sb.ToString();
	}

	/// <summary>
	/// The advertising id; empty on devices that have none.
	/// </summary>
	public static string GetIdfa()
	{
		return string.Empty;
	}

	#endregion

	#region Distances

	public static float Distance2D(Vector3 a, Vector3 b)
	{
		return Mathf.Sqrt(SqrDistance2D(a, b));
	}

	/// <summary>
	/// Squared distance on the ground plane; height is ignored.
	/// </summary>
	public static float SqrDistance2D(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return dx * dx + dz * dz;
	}

	public static float GetPathLength(NavMeshPath path)
	{
		if (path == null || path.corners == null)
			return 0f;

		float length = 0f;
		Vector3[] corners = path.corners;
		for (int i = 1; i < corners.Length; i++)
		{
			length += Vector3.Distance(corners[i - 1], corners[i]);
		}
		return length;
	}

	#endregion

	#region Ground

	/// <summary>
	/// Mask of the "Ground" layer; 0 (nothing) when the layer does not exist.
	/// </summary>
	public static int GroundLayerMask
	{
		get
		{
			int layer = LayerMask.NameToLayer("Ground");
			return layer < 0 ? 0 : 1 << layer;
		}
	}

	public static bool TraceGround(Ray ray, ref RaycastHit hit)
	{
		return Physics.Raycast(ray, out hit, Mathf.Infinity, GroundLayerMask);
	}

	/// <summary>
	/// The ground point under the screen centre; without ground it is where the ray meets y = 0.
	/// </summary>
	public static Vector3 TraceGroundCenterOfScreen()
	{
		Camera cam = Camera.main;
		if (cam == null)
			return Vector3.zero;

		Ray ray = cam.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		RaycastHit hit = new RaycastHit();
		if (TraceGround(ray, ref hit))
			return hit.point;

		if (Mathf.Abs(ray.direction.y) > 0.0001f)
		{
			float t = -ray.origin.y / ray.direction.y;
			if (t > 0f)
				return ray.origin + ray.direction * t;
		}
		return new Vector3(ray.origin.x, 0f, ray.origin.z);
	}

	/// <summary>
	/// Moves the position onto the ground below it (tracing down from height above), lifted by
	/// offset. Returns false and leaves it unchanged when no ground is hit.
	/// </summary>
	public static bool DropToGround(ref Vector3 position, float height = 100f, float offset = 0f)
	{
		Ray ray = new Ray(position + Vector3.up * height, Vector3.down);
		RaycastHit hit = new RaycastHit();
		if (!TraceGround(ray, ref hit))
			return false;

		position.y = hit.point.y + offset;
		return true;
	}

	#endregion

	#region Screen

	/// <summary>
	/// Screen position of a world point in UI space: origin at the screen centre, z the depth in
	/// front of the camera.
	/// </summary>
	public static Vector3 GetPositionOnScreen(Vector3 worldPosition)
	{
		Camera cam = Camera.main;
		if (cam == null)
			return Vector3.zero;

		Vector3 screen = cam.WorldToScreenPoint(worldPosition);
		return new Vector3(screen.x - Screen.width * 0.5f, screen.y - Screen.height * 0.5f, screen.z);
	}

	public static Vector3 CenterOfScreen()
	{
		// The centre in the space GetPositionOnScreen answers in.
		return Vector3.zero;
	}

	/// <summary>
	/// Like GetPositionOnScreen but kept inside the screen borders, each moved in by its offset
	/// (x left, y bottom, z right, w top, as in NGUI borders; negative lets it out). Returns
	/// whether the point is in front of the camera.
	/// </summary>
	public static bool GetPositionOnScreenClamped(Vector3 worldPosition, out Vector3 positionOnScreen, Vector4 edgeOffset)
	{
		positionOnScreen = GetPositionOnScreen(worldPosition);
		bool inFront = positionOnScreen.z > 0f;
		if (!inFront)
		{
			// Behind the camera the projection is mirrored.
			positionOnScreen.x = -positionOnScreen.x;
			positionOnScreen.y = -positionOnScreen.y;
		}

		float left = -Screen.width * 0.5f + edgeOffset.x;
		float right = Mathf.Max(left, Screen.width * 0.5f - edgeOffset.z);
		float bottom = -Screen.height * 0.5f + edgeOffset.y;
		float top = Mathf.Max(bottom, Screen.height * 0.5f - edgeOffset.w);
		positionOnScreen.x = Mathf.Clamp(positionOnScreen.x, left, right);
		positionOnScreen.y = Mathf.Clamp(positionOnScreen.y, bottom, top);
		return inFront;
	}

	public static bool GetPositionOnScreenClamped(Vector3 worldPosition, ref Vector3 positionOnScreen)
	{
		Vector3 pos;
		bool inFront = GetPositionOnScreenClamped(worldPosition, out pos, new Vector4(0f, 0f, 0f, 0f));
		positionOnScreen = pos;
		return inFront;
	}

	/// <summary>
	/// Stops every legacy animation, used when the game restarts.
	/// </summary>
	public static void ClearAllAnimations()
	{
		Animation[] animations = UnityEngine.Object.FindObjectsOfType<Animation>();
		for (int i = 0; i < animations.Length; i++)
		{
			if (animations[i] != null)
				animations[i].Stop();
		}
	}

	#endregion

	#region Time

	/// <summary>
	/// The two largest units, e.g. "1d 4h", "4h 12m", "12m 5s", "5s".
	/// </summary>
	public static string GetTimeAsString(this TimeSpan time)
	{
		if (time < TimeSpan.Zero)
			time = TimeSpan.Zero;

		if (time.Days > 0)
			return time.Days + "d " + time.Hours + "h";
		if (time.Hours > 0)
			return time.Hours + "h " + time.Minutes + "m";
		if (time.Minutes > 0)
			return time.Minutes + "m " + time.Seconds + "s";
		return time.Seconds + "s";
	}

	public static string GetTimeAsString(float seconds)
	{
		return GetTimeAsString(TimeSpan.FromSeconds(Mathf.Max(0f, seconds)));
	}

	/// <summary>
	/// Only the largest unit, e.g. "2d", "5h", "3m"; seconds show only when asked for or when
	/// less than a minute is left.
	/// </summary>
	public static string GetTimeAsShortString(TimeSpan time, bool showSeconds = true)
	{
		if (time < TimeSpan.Zero)
			time = TimeSpan.Zero;

		if (time.Days > 0)
			return time.Days + "d";
		if (time.Hours > 0)
			return time.Hours + "h";
		if (time.Minutes > 0 && !showSeconds)
			return time.Minutes + "m";
		if (time.Minutes > 0)
			return time.Minutes + "m " + time.Seconds + "s";
		return time.Seconds + "s";
	}

	/// <summary>
	/// As GetTimeAsShortString with unit names written out, e.g. "2 days", "1 hour".
	/// </summary>
	public static string GetTimeAsShortStringLongNames(TimeSpan time, bool showSeconds = true)
	{
		if (time < TimeSpan.Zero)
			time = TimeSpan.Zero;

		if (time.Days > 0)
			return Plural(time.Days, "day");
		if (time.Hours > 0)
			return Plural(time.Hours, "hour");
		if (time.Minutes > 0 && !showSeconds)
			return Plural(time.Minutes, "minute");
		if (time.Minutes > 0)
			return Plural(time.Minutes, "minute") + " " + Plural(time.Seconds, "second");
		return Plural(time.Seconds, "second");
	}

	private static string Plural(int amount, string unit)
	{
		return amount + " " + unit + (amount == 1 ? string.Empty : "s");
	}

	/// <summary>
	/// Whole hours (days included) and minutes, e.g. "27h 05m".
	/// </summary>
	public static string GetTimeAsStringHoursMinutesOnly(TimeSpan time)
	{
		if (time < TimeSpan.Zero)
			time = TimeSpan.Zero;
		return (int)time.TotalHours + "h " + time.Minutes.ToString("00") + "m";
	}

	/// <summary>
	/// "dd:hh:mm:ss", one part per colon.
	/// </summary>
	public static string GetTimeAsStringDDHHMMSS(TimeSpan time)
	{
		if (time < TimeSpan.Zero)
			time = TimeSpan.Zero;
		return time.Days.ToString("00") + ":" + time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
	}

	/// <summary>
	/// Appends the time as GetTimeAsString writes it, e.g. "4h 12m".
	/// </summary>
	public static void TimeLeftToString(this TimeSpan time, ref StringBuilder sb)
	{
		if (sb == null)
			sb = new StringBuilder();
		sb.Append(GetTimeAsString(time));
	}

	#endregion
}
