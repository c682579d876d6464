/*
 * Runs requests against a GameServer.Server started on a temporary data file. The tests check
 * sign-in and dataset loading through NetworkManager, the order in which saves made in one frame
 * are kept, and the checksum that UrlRequest adds to its form. Dispose clears
 * LoadConfigDataRequest.dataLoaded and Host, stops the server if a test started one and deletes
 * the data file, so each test starts over.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class RequestTests : IDisposable
{
	/// <summary>
	/// Each instance gets a new file name, and xUnit makes one instance per test, so tests never
	/// share a data file.
	/// </summary>
	private readonly string dataFile = Path.Combine(Path.GetTempPath(), "requests-" + Guid.NewGuid().ToString("N") + ".json");
	private GameServer.Server server;

	public void Dispose()
	{
		LoadConfigDataRequest.dataLoaded = false;
		Host.Reset();
		if (server != null)
			server.Stop();
		File.Delete(dataFile);
	}

	[Fact]
	public void NewDeviceSignsInThroughNetworkManagerAndReadsTheDatasetBack()
	{
		Host.Reset();
		server = GameServer.Server.Start(0, dataFile);
		// A new device id on every run means the server meets this device for the first time.
		Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "device-" + Guid.NewGuid().ToString("N"));
		NetworkManager.SERVER_URL = server.Url;
		new GameObject("NetworkManager").AddComponent<NetworkManager>();

		// StepUntil advances the engine until a player id is set, and that id is expected to be 24
		// characters long.
		EngineCollection.StepUntil(() => NetworkManager.Instance != null && !string.IsNullOrEmpty(NetworkManager.Instance.GetAuthenticatedPlayer()));
		Assert.Equal(24, NetworkManager.Instance.GetAuthenticatedPlayer().Length);

		bool loaded = false;
		Action onLoaded = () => loaded = true;
		LoadConfigDataRequest.OnDataLoaded += onLoaded;
		NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset"));
		EngineCollection.StepUntil(() => loaded);
		LoadConfigDataRequest.OnDataLoaded -= onLoaded;
		Assert.True(loaded);

		// Every key the game's managers read is handed out, as an object or a list.
		string[] keys = { "xplevels", "store", "buildings", "unlock_price", "unitstats", "upgrades", "powerups",
			"gang_powerups", "daily_missions", "raidcampmissions", "leader_skills", "leaderxplevels" };
		foreach (string key in keys)
		{
			string value = null;
			LoadConfigDataRequest.GetDatasetValue(key, s => value = s);
			Assert.True(value != null, key + " is missing");
			Assert.True(new JALROTIA_JSONObject(value).Count > 0, key + " is empty");
		}
		bool called = false;
		// A key the dataset lacks must not call the callback at all.
		LoadConfigDataRequest.GetDatasetValue("no_such_key", s => called = true);
		Assert.False(called);
	}

	[Fact]
	public void SavesOfOnePlayerSentInOneFrameAreKeptInTheOrderSent()
	{
		using (GameSession s = new GameSession())
		{
			s.Settle();
			int skulls = GameManager.Instance.Skulls;
			// Every spend saves the player at once: these saves are all made in this one frame.
			for (int spent = 1; spent <= 20; spent++)
				GameManager.Instance.Skulls = skulls - spent;

			// Restarting reads the player back from the server, and the last of the 20 saves must
			// be the one kept: skulls minus 20.
			s.Restart();
			Assert.Equal(skulls - 20, GameManager.Instance.Skulls);
		}
	}

	[Fact]
	public void ChecksumCoversThePathAndTheDataField()
	{
		UrlRequest withData = new UrlRequest("/buildings/b1", new Hashtable { { "data", "{}" } });
		UrlRequest withoutData = new UrlRequest("/removegiftbarrel", new Hashtable { { "id", "b1" } });

		// The checksum is the MD5 of the path followed by the data field's value, compared as hex
		// in any case. A form with no data field gets no checksum.
		string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("/buildings/b1{}")));
		Assert.Equal(md5, (string)withData.form["checksum"], ignoreCase: true);
		Assert.False(withoutData.form.ContainsKey("checksum"));
	}
}
