// Stand-in for UnityEngine.Analytics.Analytics (the legacy Unity Analytics service): keeps events and transactions in public static lists and logs them.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>
    /// Only Ok exists in this stub, and both methods always return it; the Unity enum also has
    /// refusal results such as NotInitialized or AnalyticsDisabled.
    /// </summary>
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public class CustomEventRecord { public string name; public Dictionary<string, object> data; }
        public class TransactionRecord { public string productId; public decimal amount; public string currency; }

        public static readonly List<CustomEventRecord> CustomEvents = new List<CustomEventRecord>();
        public static readonly List<TransactionRecord> Transactions = new List<TransactionRecord>();

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var copy = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
            CustomEvents.Add(new CustomEventRecord { name = customEventName, data = copy });
            Debug.Log("UnityAnalytics: CustomEvent " + customEventName + SdkLog.Describe(copy));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            Transactions.Add(new TransactionRecord { productId = productId, amount = amount, currency = currency });
            Debug.Log("UnityAnalytics: Transaction " + productId + " " + amount.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + currency);
            return AnalyticsResult.Ok;
        }
    }
}
