/// <summary>
/// One item of the store as the "store" list of the dataset gives it (fields filled by
/// GameManager); the platform's product info fills the local price fields.
/// </summary>
public class StoreData
{
	public string productId = string.Empty;
	public StoreCurrency currency;
	public float price;
	public float dollarPrice;
	public string formattedPrice = string.Empty;
	public string currencyCode = string.Empty;
	public int yield;
	public InGameCurrency yieldType;
	public string localizationKey = string.Empty;
	public int priority;
	public string fuseboxxKey = string.Empty;
	public int duration;
	public bool offer;
	public int cooldown;
	public string chest = string.Empty;
	public string card = string.Empty;
	public bool showInStore = true;
}
