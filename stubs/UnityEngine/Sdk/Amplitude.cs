// Stand-in for the Amplitude analytics SDK: keeps what it is given in public static lists and logs each call.
using System.Collections.Generic;
using UnityEngine;

public class Amplitude
{
    public class LoggedEvent { public string name; public Dictionary<string, object> properties; }
    public class Revenue { public string productId; public int quantity; public double price; }

    public static readonly List<LoggedEvent> Events = new List<LoggedEvent>();
    public static readonly List<Revenue> Revenues = new List<Revenue>();

    static Amplitude instance;
    public static Amplitude Instance => instance ??= new Amplitude();

    /// <summary>
    /// logging is never read here, so every call logs regardless; in the Amplitude SDK it switches
    /// debug logging.
    /// </summary>
    public bool logging;
    public string apiKey { get; private set; }

    public void init(string apiKey)
    {
        this.apiKey = apiKey;
        Debug.Log("Amplitude: init " + apiKey);
    }

    public void logEvent(string evt, IDictionary<string, object> properties)
    {
        var copy = properties != null ? new Dictionary<string, object>(properties) : new Dictionary<string, object>();
        Events.Add(new LoggedEvent { name = evt, properties = copy });
        Debug.Log("Amplitude: logEvent " + evt + SdkLog.Describe(copy));
    }

    public void logRevenue(string productId, int quantity, double price)
    {
        Revenues.Add(new Revenue { productId = productId, quantity = quantity, price = price });
        Debug.Log("Amplitude: logRevenue " + productId + " x" + quantity + " " + price.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }
}
