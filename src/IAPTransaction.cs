/*
 * Holds one in-app purchase record and builds it either from a Google Play purchase paired with
 * its product details or from JSON and dictionaries keyed by lowercase field names. Dictionary
 * parsing fills only the keys present and substitutes fallbacks for values that fail to parse, and
 * ToString renders every field for logging, with the purchase time expressed in seconds through
 * NetworkManager.
 */
using System;
using System.Collections.Generic;
using Prime31;

public class IAPTransaction
{
    /// <summary>
    /// Each field name equals the dictionary key transactionFromDictionary reads for it.
    /// </summary>
    public string productid;
    public string formattedprice;
    public string currencycode;
    public long priceamountmicros;
    public string producttitle;
    public string productdescription;
    public DateTime purchasetime;
    public string orderid;
    public string developerpayload;
    public string purchasetoken;
    public string signature;
    public int purchasestate;
    public string verifyurl;     // The title says "url", but we should rather store it as "path"
    public int yield;            // How many skulls does the player get for this product

    #region constructor

    /// <summary>
    /// Leaves every field at its default: null strings, zero numbers and DateTime.MinValue; the
    /// factory methods start from this.
    /// </summary>
    public IAPTransaction() {}

    /// <summary>
    /// Constructor with the data from a Prime31.GooglePurchase and a Prime31.IAPProduct
    /// </summary>
    public IAPTransaction(GooglePurchase currentTransaction, Prime31.IAPProduct productDetails, int skulls)
    {
      productid = productDetails.productId;
      formattedprice = productDetails.price;
      currencycode = productDetails.currencyCode;
      priceamountmicros = productDetails.priceAmountMicros; //only usable from server side; 0 on the client
      producttitle = productDetails.title;
      productdescription = productDetails.description;
      purchasetime = new DateTime(currentTransaction.purchaseTime / 1000L);

      orderid = currentTransaction.orderId;
      // Test builds record the literal payload Test instead of the one sent with the purchase.
      if(Config.testBuild) {
        developerpayload = "Test";
      }
      else {
        developerpayload = currentTransaction.developerPayload;
      }
      purchasetoken = currentTransaction.purchaseToken;
      signature = currentTransaction.signature;
      // The purchase state enum is stored as its integer value.
      purchasestate = (int)currentTransaction.purchaseState;
      verifyurl = string.Empty;
      yield = skulls;
    }
    #endregion

    #region Implementation

    #region constructor delegates

    /// <summary>
    /// Delegate contructor call from the native plugin
    /// </summary>
    public static List<IAPTransaction> transactionsFromJson(string json) {
      // When listFromJson returns null the result is an empty list, never null.
      var transactionsList = new List<IAPTransaction>();
      var dict = json.listFromJson();
      if( dict == null ) {
        return transactionsList;
      }

      // Each element must be a Dictionary<string,object>; the foreach cast throws
      // InvalidCastException for any other element type.
      foreach(Dictionary<string,object> d in dict) {
        transactionsList.Add(transactionFromDictionary(d));
      }

      return transactionsList;
    }

    /// <summary>
    /// Delegate contructor call from the native plugin
    /// </summary>
    public static IAPTransaction transactionFromJson(string json) {
      var dict = json.dictionaryFromJson();
      // A null parse result gives an empty transaction with default fields instead of null.
      if( dict == null ) {
        return new IAPTransaction();
      }

      return transactionFromDictionary(json.dictionaryFromJson());
    }

    /// <summary>
    /// Dictionary based contructor, use this if you have already created a dictionary for the purchase
    /// </summary>
    public static IAPTransaction transactionFromDictionary(Dictionary<string,object> dict) {
      IAPTransaction t = new IAPTransaction();

      // A missing key leaves the field at its default; values are read through ToString, so both
      // numbers and strings are accepted.
      if( dict.ContainsKey( "productid" ) ) {
        t.productid = dict["productid"].ToString();
      }
      if( dict.ContainsKey( "formattedprice" ) ) {
        t.formattedprice = dict["formattedprice"].ToString();
      }
      if( dict.ContainsKey( "currencycode" ) ) {
        t.currencycode = dict["currencycode"].ToString();
      }
      if( dict.ContainsKey( "priceamountmicros" ) ) {
        // Unparseable micros fall back to 0; for example "12.5" fails long parsing and stores 0.
        if(!long.TryParse( dict["priceamountmicros"].ToString(), out t.priceamountmicros )) {
          t.priceamountmicros = 0;
        }
      }
      if( dict.ContainsKey( "producttitle" ) ) {
        t.producttitle = dict["producttitle"].ToString();
      }
      if( dict.ContainsKey( "productdescription" ) ) {
        t.productdescription = dict["productdescription"].ToString();
      }
      if( dict.ContainsKey( "purchasetime" ) ) {
        // The purchase time falls back to the current UTC time when the text is not a date.
        if(!DateTime.TryParse( dict["purchasetime"].ToString(), out t.purchasetime )) {
          t.purchasetime = DateTime.UtcNow;
        }
      }
      if( dict.ContainsKey( "orderid" ) ) {
        t.orderid = dict["orderid"].ToString();
      }
      if( dict.ContainsKey( "developerpayload" ) ) {
        t.developerpayload = dict["developerpayload"].ToString();
      }
      if( dict.ContainsKey( "purchasetoken" ) ) {
        t.purchasetoken = dict["purchasetoken"].ToString();
      }
      if( dict.ContainsKey( "signature" ) ) {
        t.signature = dict["signature"].ToString();
      }
      if( dict.ContainsKey( "purchasestate" ) ) {
        // An unparseable state becomes -1 rather than 0, so a value such as "pending" stays apart
        // from a parsed 0.
        if(!int.TryParse( dict["purchasestate"].ToString(), out t.purchasestate)) {
          t.purchasestate = -1;
        }
      }
      if( dict.ContainsKey( "verifyurl" ) ) {
        t.verifyurl = dict["verifyurl"].ToString();
      }
      if( dict.ContainsKey( "yield" ) ) {
        // An unparseable yield falls back to 0 skulls.
        if(!int.TryParse( dict["yield"].ToString(), out t.yield)) {
          t.yield = 0;
        }
      }

      return t;
    }
    #endregion



    public override string ToString()
    {
      var str = "<IAPTransaction> ";

        str += "productid: {" + productid + "}";
        str += ", formattedprice: {" + formattedprice + "}";
        str += ", currencycode: {" + currencycode + "}";
        str += ", priceamountmicros: {" + priceamountmicros.ToString() + "}";
        str += ", producttitle: {" + producttitle + "}";
        str += ", productdescription: {" + productdescription + "}";
        // Needs NetworkManager.Instance; the value printed is TotalSeconds of CompareTimeStamp
        // between the local purchase time and the Unix epoch converted to local time.
        str += ", purchasetime: {" + NetworkManager.Instance.CompareTimeStamp(purchasetime.ToLocalTime(), new DateTime(1970, 1, 1, 0, 0, 0, 0).ToLocalTime()).TotalSeconds + "}";
        str += ", orderid: {" + orderid + "}";
        str += ", developerpayload: {" + developerpayload + "}";
        str += ", purchasetoken: {" + purchasetoken + "}";
        str += ", signature: {" + signature + "}";
        str += ", purchasestate: {" + purchasestate.ToString() + "}";
        str += ", verifyurl: {" + verifyurl + "}";
        str += ", yield: {" + yield.ToString() + "}";
        return str;
    }

    #endregion
}
