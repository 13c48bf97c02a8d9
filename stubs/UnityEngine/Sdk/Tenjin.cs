// Stand-in for the Tenjin attribution SDK: keeps connects, events and transactions in public static lists and logs each call.
using System.Collections.Generic;
using UnityEngine;

public class Tenjin
{
    public class TransactionRecord
    {
        public string productId, currencyCode, transactionId, receipt, signature;
        public int quantity;
        public double unitPrice;
    }

    public static readonly List<string> Connects = new List<string>();   // api key of each Connect()
    public static readonly List<string> Events = new List<string>();
    public static readonly List<TransactionRecord> Transactions = new List<TransactionRecord>();

    static readonly Dictionary<string, Tenjin> instances = new Dictionary<string, Tenjin>();

    public string apiKey { get; private set; }

    public static Tenjin getInstance(string apiKey)
    {
        apiKey ??= "";
        if (!instances.TryGetValue(apiKey, out var t)) instances[apiKey] = t = new Tenjin { apiKey = apiKey };
        return t;
    }

    public void Connect()
    {
        Connects.Add(apiKey);
        Debug.Log("Tenjin: Connect " + apiKey);
    }

    public void SendEvent(string eventName)
    {
        Events.Add(eventName);
        Debug.Log("Tenjin: SendEvent " + eventName);
    }

    /// <summary>
    /// The receipt and signature are only stored as given and never checked or sent; the real
    /// Tenjin SDK forwards a purchase and its receipt to its servers for validation.
    /// </summary>
    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Transactions.Add(new TransactionRecord
        {
            productId = productId, currencyCode = currencyCode, quantity = quantity, unitPrice = unitPrice,
            transactionId = transactionId, receipt = receipt, signature = signature,
        });
        Debug.Log("Tenjin: Transaction " + productId + " " + currencyCode + " x" + quantity + " " + unitPrice.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
