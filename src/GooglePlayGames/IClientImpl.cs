/*
 * Internal interface that builds a token client for a player id with a reset flag and a platform
 * configuration, and fetches player stats for an API client pointer by passing a status code and
 * PlayerStats to a callback.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.Native.PInvoke;

namespace GooglePlayGames
{
	internal interface IClientImpl
	{
		TokenClient CreateTokenClient(string playerId, bool reset);

		PlatformConfiguration CreatePlatformConfiguration();

		void GetPlayerStats(IntPtr apiClientPtr, Action<CommonStatusCodes, PlayerStats> callback);
	}
}
