/*
 * Sends gameplay and purchase events to Amplitude and Unity Analytics through static track and
 * trackRevenue overloads. The overloads build a property dictionary and funnel into _track or
 * _trackRevenue, which run Init lazily on first use. Init puts the device in a sampling cohort,
 * using a hash of its unique identifier, and starts Amplitude only if the device is inside the
 * sampled share. Events are then dropped when tracking is off or when their minimum level is above
 * the configured level.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Analytics
{
    public enum AnalyticsLevel
    {
        Minimal,
        Normal,
        Excessive,
    }

    private static bool trackingInitiated = false;
    private static bool trackingEnabled = true;
    private static string trackingPlatform = "debug";
    private static bool trackPlatform = false;
    private static AnalyticsLevel level = AnalyticsLevel.Minimal;
    /// <summary>
    /// This is the fraction of devices kept, and it is compared against the low 16 bits of the
    /// cohort hash; at 1.0 no device is excluded, because those bits never reach 0x10000.
    /// </summary>
    private static float thinningFactor = 1.0f;
    private static uint cohortBits = 0;

    private static Analytics instance;
    public static Analytics Instance
    {
        get
        {
            if (instance == null)
                instance = new Analytics();
            return instance;
        }
    }

    public static void Init()
    {
        if (trackingInitiated)
            return;

        Amplitude amplitude = Amplitude.Instance;
        amplitude.logging = false;

        trackingEnabled = true;
        trackingPlatform = "Android";

        // Tracking was just set to true, so the cohort check always runs. If it switches tracking
        // off, the Amplitude init is skipped and trackingInitiated stays false, so every later
        // track call re-enters Init and repeats the check.
        if (trackingEnabled)
        {
            selectCohort();
        }
        if (trackingEnabled)
        {
            amplitude.init("YOUR_AMPLITUDE_API_KEY");
            trackingInitiated = true;
        }
    }

    private static void selectCohort()
    {
        string cohortSeed = "ColorSwitch" + SystemInfo.deviceUniqueIdentifier;
        cohortBits = (uint)cohortSeed.GetHashCode();

        // Smaller values are more likely to be tracked:
        float bits = cohortBits & 0xffff;
        // For example, a thinningFactor of 0.25 gives a threshold of 16384: low bits of 20000
        // exclude the device, and low bits of 9000 keep it.
        if (bits >= thinningFactor * 0x10000)
        {
            trackingEnabled = false;
        }
    }

    public static void _track(string evt, Dictionary<string, object> props, AnalyticsLevel minLevel)
    {
        if (!trackingInitiated)
            Init();

        if (!trackingEnabled)
            return;
        else if (minLevel > level)
            return;
        else
        {
            // Dictionary.Add throws if props already has a platform key, so callers must not set
            // that key while trackPlatform is on.
            if (trackPlatform)
                props.Add("platform", trackingPlatform);
            Amplitude.Instance.logEvent(evt, props);
            UnityEngine.Analytics.Analytics.CustomEvent(evt, props);
        }
    }

    public static void _trackRevenue(string productId, Decimal localPrice, string currency, Decimal priceUSD)
    {
        if (!trackingInitiated)
            Init();

        if (!trackingEnabled)
            return;
        else
        {
            // Revenue skips the level filter. Amplitude records quantity 1 at the USD price, while
            // Unity Analytics gets the local price and its currency code.
            Amplitude.Instance.logRevenue(productId, 1, (double)priceUSD);
            UnityEngine.Analytics.Analytics.Transaction(productId, localPrice, currency);
        }
    }

    public static void track(string evt, AnalyticsLevel minLevel=AnalyticsLevel.Minimal)
    {
        _track(evt, new Dictionary<string, object>(), minLevel);
    }

    public static void track(string evt, Dictionary<string, object> props, AnalyticsLevel minLevel = AnalyticsLevel.Minimal)
    {
        _track(evt, props, minLevel);
    }
    
    public static void trackRevenue(string productId, Decimal localPrice, string currency, Decimal priceUSD)
    {
        _trackRevenue(productId, localPrice, currency, priceUSD);
    }

    public static void track(string evt, string label, object val, AnalyticsLevel minLevel=AnalyticsLevel.Minimal)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        props.Add(label, val);
        _track(evt, props, minLevel);
    }

    public static void track(string evt, string label1, object val1, string label2, object val2, AnalyticsLevel minLevel=AnalyticsLevel.Minimal)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        // Dictionary.Add throws ArgumentException on a repeated key, so the labels passed to the
        // multi-label overloads must be distinct.
        props.Add(label1, val1);
        props.Add(label2, val2);
        _track(evt, props, minLevel);
    }

    public static void track(string evt, string label1, object val1, string label2, object val2, string label3, object val3, AnalyticsLevel minLevel=AnalyticsLevel.Minimal)
    {
        Dictionary<string, object> props = new Dictionary<string, object>();
        props.Add(label1, val1);
        props.Add(label2, val2);
        props.Add(label3, val3);
        _track(evt, props, minLevel);
    }
}
