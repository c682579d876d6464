using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared yield instructions, so coroutines do not allocate a new one on every wait.
/// </summary>
public static class Yielders
{
	private static readonly WaitForEndOfFrame s_EndOfFrame = new WaitForEndOfFrame();
	private static readonly Dictionary<float, WaitForSeconds> s_TimeInterval = new Dictionary<float, WaitForSeconds>(100);

	public static WaitForEndOfFrame EndOfFrame
	{
		get { return s_EndOfFrame; }
	}

	/// <summary>
	/// One WaitForSeconds per distinct duration, created on first use.
	/// </summary>
	public static WaitForSeconds Get(float seconds)
	{
		WaitForSeconds wait;
		if (!s_TimeInterval.TryGetValue(seconds, out wait))
		{
			wait = new WaitForSeconds(seconds);
			s_TimeInterval.Add(seconds, wait);
		}
		return wait;
	}
}
