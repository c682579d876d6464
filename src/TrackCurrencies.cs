using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Session totals of the premium currency: skulls gained, and skulls spent per use target.
/// </summary>
public static class TrackCurrencies
{
	private static int skullsGained = 0;
	private static Dictionary<string, int> skullsSpent = new Dictionary<string, int>();

	/// <summary>
	/// Called when the skull balance rises; amounts of 0 or less are ignored.
	/// </summary>
	public static void TrackSkullGain(int amount)
	{
		if (amount <= 0)
		{
			return;
		}
		skullsGained += amount;
		Debug.Log("Skulls gained: " + amount + " (session " + skullsGained + ")");
	}

	/// <summary>
	/// Called when skulls are spent on a target such as "Carpenter"; adds to that target's total.
	/// </summary>
	public static void TrackSkullUsage(string target, int amount)
	{
		if (amount <= 0 || string.IsNullOrEmpty(target))
		{
			return;
		}
		int spent;
		skullsSpent.TryGetValue(target, out spent);
		skullsSpent[target] = spent + amount;
		Debug.Log("Skulls spent on " + target + ": " + amount + " (session " + skullsSpent[target] + ")");
	}
}
