/*
 * Internal interface for account tokens: a rationale setter, an email read both directly and
 * through a status-coded callback, an access token, and an id token fetched for a server client
 * id.
 */
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.Native;

namespace GooglePlayGames
{
	internal interface TokenClient
	{
		void SetRationale(string rationale);

		string GetEmail();

		void GetEmail(Action<CommonStatusCodes, string> callback);

		string GetAccessToken();

		void GetIdToken(string serverClientId, Action<string> idTokenCallback);
	}
}
