/*
 * Delegate that reports a progress value for an id and hands a bool to a callback.
 */
using System;
using GooglePlayGames;

namespace GooglePlayGames
{
	internal delegate void ReportProgress(string id, double progress, Action<bool> callback);
}
