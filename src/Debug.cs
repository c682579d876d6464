using UnityEngine;

/// <summary>
/// The game's logger. It shadows UnityEngine.Debug, so files that also import System.Diagnostics
/// still resolve Debug, and an error may carry a numeric code in place of a context object.
/// </summary>
public static class Debug
{
	public static void Log(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void Log(object message, Object context)
	{
		UnityEngine.Debug.Log(message, context);
	}

	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message);
	}

	public static void LogWarning(object message, Object context)
	{
		UnityEngine.Debug.LogWarning(message, context);
	}

	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void LogError(object message, Object context)
	{
		UnityEngine.Debug.LogError(message, context);
	}

	// The code is written in front of the message so the log keeps it.
	public static void LogError(object message, int code)
	{
		UnityEngine.Debug.LogError(code != 0 ? "[" + code + "] " + message : message);
	}

	public static void LogException(System.Exception exception)
	{
		UnityEngine.Debug.LogException(exception);
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
	{
		UnityEngine.Debug.DrawLine(start, end, color, duration);
	}

	public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest)
	{
		UnityEngine.Debug.DrawLine(start, end, color, duration, depthTest);
	}

	public static void Break()
	{
		UnityEngine.Debug.Break();
	}
}
