// Stand-in for the Google Play Games plugin's C# side (PlayGamesPlatform, client configuration, status codes, player stats): nothing signs in.
using System;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance { get { if (instance == null) instance = new PlayGamesPlatform(BasicApi.PlayGamesClientConfiguration.DefaultConfiguration); return instance; } }

		readonly BasicApi.PlayGamesClientConfiguration configuration;

		PlayGamesPlatform(BasicApi.PlayGamesClientConfiguration configuration) { this.configuration = configuration; }

		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) { instance = new PlayGamesPlatform(configuration); }

		/// <summary>Play Games services are absent here, so the engine's own social platform (never signed in) stays active.</summary>
		public static PlayGamesPlatform Activate()
		{
			if (DebugLogEnabled) Debug.Log("PlayGamesPlatform: Play Games services unavailable; not signed in");
			return Instance;
		}

		public void SignOut() { }
	}
}

namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

		public class Builder
		{
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}

	public enum CommonStatusCodes
	{
		SuccessCached = -1, Success = 0, ServiceMissing = 1, ServiceVersionUpdateRequired = 2, ServiceDisabled = 3,
		SignInRequired = 4, InvalidAccount = 5, ResolutionRequired = 6, NetworkError = 7, InternalError = 8,
		ServiceInvalid = 9, DeveloperError = 10, LicenseCheckFailed = 11, Error = 13, Interrupted = 14,
		Timeout = 15, Canceled = 16, ApiNotConnected = 17, AuthApiInvalidCredentials = 3000,
		AuthApiAccessForbidden = 3001, AuthApiClientError = 3002, AuthApiServerError = 3003,
		AuthTokenError = 3004, AuthUrlResolution = 3005
	}

	public class PlayerStats
	{
	}
}

namespace GooglePlayGames.Native
{
}

namespace GooglePlayGames.Native.PInvoke
{
	/// <summary>Handle to the native platform configuration; there is no native side here.</summary>
	internal sealed class PlatformConfiguration
	{
	}
}
