// Stands in for the game's server: the stronghold (buildings, unlocked grid areas, colonies).
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class Server
{
	// The client's BuildingData.BUILDING_DATA_VERSION.
	private const int BuildingDataVersion = 6;

	private void AddBaseRoutes()
	{
		On("GET", "/buildings", c => new JObject { ["version"] = BuildingDataVersion, ["buildings"] = new JArray(Map(c.Arg(0), "buildings").Properties().Select(p => p.Value.DeepClone())) });
		On("POST", "/buildings", SaveBuilding);
		On("POST", "/removebuilding", c => RemoveBuilding(c.Arg(0).Length > 0 ? c.Arg(0) : c.F("plrId"), c.F("id")));
		On("POST", "/removegiftbarrel", c => RemoveBuilding(null, c.F("id")));
		On("POST", "/removespecialgift", c => RemoveBuilding(null, c.F("id")));
		On("POST", "/building_destroyed", c => null);
		On("GET", "/grids", c => new JObject { ["grids"] = List(c.Arg(0), "grids").DeepClone() });
		On("POST", "/grids", c => Grid(c, true));
		On("POST", "/removegrid", c => Grid(c, false));
		On("GET", "/colonies", c => new JArray(Map(c.Arg(0), "colonies").Properties().Select(p => p.Value.DeepClone())));
		On("POST", "/colonies", SaveColony);
	}

	/// <summary>
	/// POST /buildings adds a building to the player in "id" (answering the stored building);
	/// POST /buildings/&lt;building id&gt; replaces one the owner in "plrId" has.
	/// </summary>
	private object SaveBuilding(Call call)
	{
		if (call.Data is not JObject building)
			return Error("no building data");
		string buildingId = call.Args.Length > 0 ? call.Arg(0) : (string)building["_id"] ?? (string)building["id"];
		if (string.IsNullOrEmpty(buildingId))
			return Error("building without id");
		string owner = call.Args.Length > 0 ? call.F("plrId") : call.F("id");
		if (store.Player(owner) == null)
			owner = OwnerOf(buildingId);
		if (store.Player(owner) == null)
			return Error("no such player");
		JObject buildings = Map(owner, "buildings");
		if (call.Args.Length == 0 && buildings[buildingId] != null)
			return Error("building exists");
		if (call.Args.Length > 0 && buildings[buildingId] == null)
			return Error("no such building");
		// A gift barrel (type 67) is its sender's gift of the day to the owner.
		if (call.Args.Length == 0 && (int?)building["type"] == 67 && GiftGiven((string)building["messageauthor"] ?? "", owner) != null)
			return Error("cannot gift");
		building["_id"] = buildingId;
		buildings[buildingId] = building;
		return building;
	}

	private string OwnerOf(string buildingId)
	{
		return store.Players.Properties().Where(p => p.Value["buildings"]?[buildingId] != null).Select(p => p.Name).FirstOrDefault();
	}

	private object RemoveBuilding(string pid, string buildingId)
	{
		if (store.Player(pid) == null)
			pid = OwnerOf(buildingId);
		if (pid == null || !Map(pid, "buildings").Remove(buildingId))
			return Error("no such building");
		return null;
	}

	private object Grid(Call call, bool unlock)
	{
		string pid = call.Arg(0);
		string grid = (string)call.D("grid");
		if (store.Player(pid) == null || string.IsNullOrEmpty(grid))
			return Error("no such player or grid");
		JArray grids = List(pid, "grids");
		JToken present = grids.FirstOrDefault(g => (string)g == grid);
		if (unlock && present == null)
			grids.Add(grid);
		if (!unlock && present != null)
			present.Remove();
		return null;
	}

	/// <summary>POST /colonies adds, POST /colonies/&lt;colony id&gt; updates a colony's stars, tries and loot.</summary>
	private object SaveColony(Call call)
	{
		if (call.Data is not JObject colony)
			return Error("no colony data");
		string pid = (string)colony["playerId"] ?? call.F("plrId");
		string colonyId = call.Args.Length > 0 ? call.Arg(0) : (string)colony["colonyId"];
		if (store.Player(pid) == null || string.IsNullOrEmpty(colonyId))
			return Error("no such player or colony");
		Map(pid, "colonies")[colonyId] = colony;
		return null;
	}
}
