using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

// Rules of the server stand-in (stubs/GameServer), spoken to over HTTP as the client does.
public class ServerFlowTests : IDisposable
{
	private readonly string dataFile = Path.Combine(Path.GetTempPath(), "server-flow-" + Guid.NewGuid().ToString("N") + ".json");
	private readonly HttpClient http = new HttpClient();
	private GameServer.Server server;

	public ServerFlowTests()
	{
		server = GameServer.Server.Start(0, dataFile);
	}

	public void Dispose()
	{
		server.Dispose();
		http.Dispose();
		File.Delete(dataFile);
	}

	private JToken Post(string path, params (string, string)[] form)
	{
		List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		foreach ((string key, string value) in form)
			fields.Add(new KeyValuePair<string, string>(key, value));
		string body = http.PostAsync(server.Url + path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
		return JToken.Parse(body);
	}

	private JToken Get(string path)
	{
		return JToken.Parse(http.GetStringAsync(server.Url + path).Result);
	}

	private string SignIn(string device)
	{
		return (string)Post("/auth", ("v", "1"), ("d", device))["playerId"];
	}

	[Fact]
	public void DeviceKeepsItsPlayerAndSavedStateAcrossRestart()
	{
		string pid = SignIn("device-1");
		Assert.Equal(24, pid.Length);
		Post("/buildings", ("id", pid), ("data", "{\"_id\":\"b1\",\"type\":1,\"level\":1}"));
		Post("/tutorialprogress/" + pid, ("tutorial", "FTUE_Narrative"));

		server.Dispose();
		server = GameServer.Server.Start(0, dataFile);

		Assert.Equal(pid, SignIn("device-1"));
		Assert.NotEqual(pid, SignIn("device-2"));
		Assert.Equal("b1", (string)Get("/buildings/" + pid)["buildings"][0]["_id"]);
		Assert.Equal("FTUE_Narrative", (string)Get("/tutorialprogress/" + pid)["tutorial"][0]);
	}

	[Fact]
	public void NoStoreReceiptIsValid()
	{
		string pid = SignIn("device-1");
		JToken reply = Post("/receipts/" + pid, ("receipt", "token"), ("productid", "skulls_pack_1"));
		Assert.False((bool)reply["valid"]);
	}

	[Fact]
	public void UnitsAreNeverAddedBelowOneNorRemovedBelowZero()
	{
		string pid = SignIn("device-1");
		Assert.NotNull(Post("/units/" + pid, ("id", pid), ("data", "{\"type\":1,\"count\":0}"))["error"]);
		Post("/units/" + pid, ("id", pid), ("data", "{\"type\":1,\"count\":5}"));
		Post("/removeunits/" + pid, ("id", pid), ("data", "{\"units\":[{\"type\":1,\"amount\":2}]}"));
		Assert.Equal(3, (int)Get("/units/" + pid)["units"][0]["count"]);
		Post("/removeunits/" + pid, ("id", pid), ("data", "{\"units\":[{\"type\":1,\"amount\":9}]}"));
		Assert.Empty(Get("/units/" + pid)["units"]);
	}

	[Fact]
	public void GangsRefuseTakenNamesAndUninvitedJoinsToInviteOnlyGangs()
	{
		string leader = SignIn("device-1");
		string other = SignIn("device-2");
		string gang = "{\"name\":\"Crew\",\"gang_type\":1,\"apply_notority_req\":0,\"symbol\":1}";
		string tid = (string)Post("/tribes", ("id", leader), ("data", gang))["tribe"];
		Assert.NotNull(Post("/tribes", ("id", other), ("data", gang.Replace("Crew", "crew")))["error"]);

		string join = "{\"action\":\"requestjoin\",\"playerid\":\"" + other + "\"}";
		Assert.NotNull(Post("/tribes/" + tid, ("data", join))["error"]);
		Post("/tribes/" + tid + "/invite", ("playerid", other));
		Assert.Equal(tid, (string)Post("/tribes/" + tid, ("data", join))["tribe"]);
		Assert.Equal(2, ((JArray)Get("/tribes/" + tid)["members"]).Count);
	}

	[Fact]
	public void RaidTargetsAreOtherPlayersWithABaseAndNoShield()
	{
		server.OnlineSeconds = 0;
		string attacker = SignIn("device-1");
		string other = SignIn("device-2");
		Assert.Null(Get("/target/" + attacker)["target"]);

		Post("/buildings", ("id", other), ("data", "{\"_id\":\"m1\",\"type\":1,\"level\":1}"));
		Assert.Equal(other, (string)Get("/target/" + attacker)["target"]);

		Assert.True((bool)Post("/activate_shield/" + other, ("days", "1"), ("offer", "False"))["valid"]);
		Assert.Null(Get("/target/" + attacker)["target"]);
	}
}
