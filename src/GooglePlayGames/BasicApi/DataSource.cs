/*
 * Two data source choices; ReadCacheOrNetwork is the default zero value.
 */
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly
	}
}
