// Stands in for the game's server: purchases (no store receipt is valid here), offers and tokens.
using Newtonsoft.Json.Linq;

namespace GameServer;

public sealed partial class Server
{
	private void AddShopRoutes()
	{
		On("POST", "/receipts", ValidateReceipt);
		On("GET", "/offers", Offers);
		On("POST", "/offer_purchased", c => AddOnce(c.Arg(0), "offers_bought", (string)c.D("offer_id")));
		On("POST", "/purchase_made", c => { List(c.Arg(0), "purchases").Add(c.Data?.DeepClone() ?? new JObject()); return null; });
		On("GET", "/tokens", c => new JObject { ["tokens"] = List(c.Arg(0), "tokens").DeepClone() });
		On("POST", "/tokens", c => SaveSection(c.Arg(0), "tokens", c.D("tokens") as JArray ?? new JArray()));
	}

	/// <summary>No store can vouch for a purchase here, so every receipt is refused.</summary>
	private object ValidateReceipt(Call call)
	{
		return new JObject { ["valid"] = false, ["productid"] = call.F("productid"), ["message"] = "receipt not valid" };
	}

	/// <summary>The shipped offers the player has not bought yet.</summary>
	private object Offers(Call call)
	{
		JArray bought = List(call.Arg(0), "offers_bought");
		return new JArray(parameters["offers"].Where(o => !bought.Any(b => (string)b == (string)o["_id"])).Select(o => o.DeepClone()));
	}
}
