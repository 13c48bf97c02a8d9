/*
 * Reports app connections, in-app purchases and rewarded video views to Tenjin, always through an
 * instance fetched with the same API key. init connects once unless reInit is set, and in the
 * Sandbox environment it also logs the advertising identifier. Purchase tracking takes the Unity
 * IAP receipt JSON, unwraps its Payload, and sends the inner purchase data and signature strings
 * with the transaction.
 */
using System;
using UnityEngine;
using Tether;
using UnityEngine.Purchasing;

public class Attribution
{
    private static string API_KEY = "YOUR_TENJIN_API_KEY";
    private static Attribution instance;
    private static bool didInit = false;
    public static Attribution Instance
    {
        get
        {
            if (instance == null)
                instance = new Attribution();
            return instance;
        }
    }

    public static void init(bool reInit = false)
    {
        if(AppModel.ActiveEnv == AppModel.Environment.Sandbox)
        {
            // The callback runs later and only logs; the connect below does not wait for it.
            Application.RequestAdvertisingIdentifierAsync(
            (string advertisingId, bool trackingEnabled, string error) =>
            {
                Debug.LogFormat("advertisingId [{0}], tracking [{1}], err[{2}]", advertisingId, trackingEnabled, error);
            }
            );            
        }
        // didInit stops repeated calls from reconnecting; passing reInit as true forces a new
        // Connect.
        if (!didInit || reInit)
        {
            didInit = true;
            Tenjin tenjin = Tenjin.getInstance(API_KEY);
            tenjin.Connect();
        }
    }
    public static void trackPurchasedProduct(Product product)
    {
        // Outside Production, the product, the price and both receipt parts are logged before the
        // transaction is sent.
        if(AppModel.ActiveEnv != AppModel.Environment.Production)
        {
            Debug.LogFormat("trackPurchase prod[{0}] currencyCode[{1}] qty[{2}] price[{3}]", product.definition.id, product.metadata.isoCurrencyCode, 1, (double)product.metadata.localizedPrice);
            Debug.LogFormat("trackPurchase receipt: {0}", GetPurchaseDataFromReceipt(product.receipt));
            Debug.LogFormat("trackPurchase sig: {0}", GetSignatureFromReceipt(product.receipt));
        }
        // The price is the localized amount in the product's own ISO currency, not a converted
        // value. Each receipt helper below parses the receipt again on its own.
        Tenjin.getInstance(API_KEY).Transaction(
            product.definition.id, 
            product.metadata.isoCurrencyCode, 
            1, // Qty, always 1
            (double)product.metadata.localizedPrice,
            null, // Name? null for now
            GetPurchaseDataFromReceipt(product.receipt), 
            GetSignatureFromReceipt(product.receipt));
    }

    static string GetBase64Receipt(string jsonReceipt)
    {
        // Parse the outer json object
        UnifiedReceipt receipt = JsonUtility.FromJson<UnifiedReceipt>(jsonReceipt);
        return receipt.Payload;
    }

    /// <summary>
    /// The receipt is JSON at two levels: the outer object's Payload is itself a JSON string
    /// holding json and signature fields, which are read into JsonAndroid.
    /// </summary>
    static string GetSignatureFromReceipt(string jsonReceipt)
    {
        // Parse the outer json object
        UnifiedReceipt receipt = JsonUtility.FromJson<UnifiedReceipt>(jsonReceipt);

        // Parse the inner payload json object
        var payload = JsonUtility.FromJson<JsonAndroid>(receipt.Payload);

        // Get the signature
        return payload.signature;
    }

    static string GetPurchaseDataFromReceipt(string jsonReceipt)
    {
        // Parse the outer json object
        UnifiedReceipt receipt = JsonUtility.FromJson<UnifiedReceipt>(jsonReceipt);

        // Parse the inner payload json object
        var payload = JsonUtility.FromJson<JsonAndroid>(receipt.Payload);

        // Get the purchase data
        return payload.json;
    }

    public static void trackRewardedVideo(string placement)
    {
        // The event name joins a fixed prefix to the placement, so a placement of Continue becomes
        // "Rewarded Video Continue".
        Tenjin.getInstance(API_KEY).SendEvent("Rewarded Video " + placement);
    }

    class JsonAndroid
    {
        public string json = string.Empty;
        public string signature = string.Empty;
    }
}
