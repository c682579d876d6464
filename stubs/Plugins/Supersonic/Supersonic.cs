// Stand-in for the Supersonic ads SDK (Supersonic.Agent and the game-side SuperSonicBehavior starter): no rewarded video is ever available, so none plays and no reward arrives.
using UnityEngine;

namespace Supersonic
{
	public static class Agent
	{
		internal static bool initialized;

		public static void showRewardedVideo()
		{
			Debug.Log("Supersonic: no rewarded video available" + (initialized ? string.Empty : " (agent not started)"));
		}
	}
}

public static class SuperSonicBehavior
{
	public static void Init() { Supersonic.Agent.initialized = true; }
}
