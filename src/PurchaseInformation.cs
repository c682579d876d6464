/*
 * Holds one purchase's product id, its price with that price's currency code, and a separate
 * dollar price, all set by the constructor.
 */
using UnityEngine;
public class PurchaseInformation
{
	internal double price;
	internal string productId;
	internal string currencyCode;
	internal double dollarPrice;

	public PurchaseInformation (string productId, double price, string currencyCode, double dollarPrice)
	{
		this.productId = productId;
		this.price = price;
		this.currencyCode = currencyCode;
		this.dollarPrice = dollarPrice;
	}
}
