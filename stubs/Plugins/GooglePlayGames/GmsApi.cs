// Stand-in for the Google Play services Java bindings the Play Games plugin wraps (Com.Google.Android.Gms.*): plain types, no Java side.
using System;

namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
	}

	public class GoogleApiClient
	{
	}

	public class PendingResult<R> where R : Result
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public interface PlayerStats
	{
	}

	public class Stats_LoadPlayerStatsResultObject : Stats_LoadPlayerStatsResult
	{
		public Com.Google.Android.Gms.Common.Api.Status getStatus() { return new Com.Google.Android.Gms.Common.Api.Status(); }
		public PlayerStats getPlayerStats() { return null; }
	}
}
