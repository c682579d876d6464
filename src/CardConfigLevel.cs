/// <summary>
/// What raising a card of one rarity to one level takes: copies of the card and a price.
/// </summary>
public class CardConfigLevel
{
	public int Level;
	public int CardsRequired;
	public PriceData Price = new PriceData();

	/// <summary>
	/// Reads {"level", "cards_required", "price": {currency name: amount}}.
	/// </summary>
	public CardConfigLevel(JALROTIA_JSONObject j)
	{
		Level = j.GetInt("level", 0);
		CardsRequired = j.GetInt("cards_required", 0);
		JALROTIA_JSONObject priceField = j.GetField("price");
		if (priceField && priceField.IsObject)
		{
			for (int i = 0; i < priceField.keys.Count; i++)
			{
				InGameCurrency currency = InGameCurrency.NONE;
				if (ToolKit.TryParseEnum(ref currency, priceField.keys[i]) && priceField.list[i].IsNumber)
				{
					Price.Set(currency, (int)priceField.list[i].n);
				}
			}
		}
	}
}
