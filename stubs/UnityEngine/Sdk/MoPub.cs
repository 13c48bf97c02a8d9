// Stand-in for the MoPub ads SDK (MoPub, MoPubManager): loads succeed on the next frame; a shown ad reports shown, (reward,) closed on later frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MoPub
{
    public enum AdPosition { TopCenter, BottomCenter }

    public class MediationSetting : Dictionary<string, object> { }

    public static readonly List<string> ShownAds = new List<string>(); // ad unit of each interstitial or rewarded video shown

    static readonly HashSet<string> loadedInterstitials = new HashSet<string>();
    static readonly HashSet<string> loadedRewarded = new HashSet<string>();

    public static void loadBannerPluginsForAdUnits(string[] adUnitIds) => Debug.Log("MoPub: loadBannerPluginsForAdUnits " + Join(adUnitIds));
    public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds) => Debug.Log("MoPub: loadInterstitialPluginsForAdUnits " + Join(adUnitIds));
    public static void loadRewardedVideoPluginsForAdUnits(string[] adUnitIds) => Debug.Log("MoPub: loadRewardedVideoPluginsForAdUnits " + Join(adUnitIds));
    public static void initializeRewardedVideo() => Debug.Log("MoPub: initializeRewardedVideo");

    public static void createBanner(string adUnitId, AdPosition position) => Debug.Log("MoPub: createBanner " + adUnitId + " " + position);
    public static void showBanner(string adUnitId, bool shouldShow) => Debug.Log("MoPub: showBanner " + adUnitId + " " + shouldShow);
    public static void destroyBanner(string adUnitId) => Debug.Log("MoPub: destroyBanner " + adUnitId);

    /// <summary>
    /// keywords are ignored and every request loads on the next frame; the MoPub SDK can also fail
    /// a load and raise onInterstitialFailedEvent.
    /// </summary>
    public static void requestInterstitialAd(string adUnitId, string keywords = "")
    {
        Debug.Log("MoPub: requestInterstitialAd " + adUnitId);
        SdkRunner.Later(() =>
        {
            loadedInterstitials.Add(adUnitId);
            MoPubManager.RaiseInterstitialLoaded(adUnitId);
        });
    }

    public static void showInterstitialAd(string adUnitId)
    {
        Debug.Log("MoPub: showInterstitialAd " + adUnitId);
        if (!loadedInterstitials.Remove(adUnitId)) return; // nothing loaded: nothing happens
        ShownAds.Add(adUnitId);
        SdkRunner.Later(() => MoPubManager.RaiseInterstitialShown(adUnitId), 1);
        SdkRunner.Later(() => MoPubManager.RaiseInterstitialDismissed(adUnitId), 2);
    }

    /// <summary>
    /// Mediation settings, keywords, location and customerId are all ignored, and every request
    /// loads.
    /// </summary>
    public static void requestRewardedVideo(string adUnitId, List<MediationSetting> mediationSettings = null, string keywords = null,
        double latitude = 99999.0, double longitude = 99999.0, string customerId = null)
    {
        Debug.Log("MoPub: requestRewardedVideo " + adUnitId);
        SdkRunner.Later(() =>
        {
            loadedRewarded.Add(adUnitId);
            MoPubManager.RaiseRewardedVideoLoaded(adUnitId);
        });
    }

    public static bool hasRewardedVideo(string adUnitId) => loadedRewarded.Contains(adUnitId);

    public static void showRewardedVideo(string adUnitId, string customData = null)
    {
        Debug.Log("MoPub: showRewardedVideo " + adUnitId);
        if (!loadedRewarded.Remove(adUnitId))
        {
            SdkRunner.Later(() => MoPubManager.RaiseRewardedVideoFailedToPlay(adUnitId));
            return;
        }
        ShownAds.Add(adUnitId);
        // The reward is always one unit of "Reward"; in the MoPub SDK the currency and amount come
        // from the ad network.
        var reward = new MoPubManager.RewardedVideoData { adUnitId = adUnitId, currencyType = "Reward", amount = 1f };
        SdkRunner.Later(() => MoPubManager.RaiseRewardedVideoShown(adUnitId), 1);
        SdkRunner.Later(() => MoPubManager.RaiseRewardedVideoReceivedReward(reward), 2);
        SdkRunner.Later(() => MoPubManager.RaiseRewardedVideoClosed(adUnitId), 3);
    }

    static string Join(string[] ids) => ids == null ? "" : string.Join(",", ids);
}

public static class MoPubManager
{
    public class RewardedVideoData
    {
        public string adUnitId;
        public string currencyType;
        public float amount;
    }

    public static event Action<string> onInterstitialLoadedEvent;
    /// <summary>
    /// The failed, expired and clicked events, and leaving-application for rewarded video, are
    /// never raised by this stub.
    /// </summary>
    public static event Action<string> onInterstitialFailedEvent;
    public static event Action<string> onInterstitialDismissedEvent;
    public static event Action<string> onInterstitialExpiredEvent;
    public static event Action<string> onInterstitialShownEvent;
    public static event Action<string> onInterstitialClickedEvent;

    public static event Action<string> onRewardedVideoLoadedEvent;
    public static event Action<string> onRewardedVideoFailedEvent;
    public static event Action<string> onRewardedVideoExpiredEvent;
    public static event Action<string> onRewardedVideoShownEvent;
    public static event Action<string> onRewardedVideoFailedToPlayEvent;
    public static event Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;
    public static event Action<string> onRewardedVideoClosedEvent;
    public static event Action<string> onRewardedVideoLeavingApplicationEvent;

    internal static void RaiseInterstitialDismissed(string a) => onInterstitialDismissedEvent?.Invoke(a);
    internal static void RaiseInterstitialLoaded(string a) => onInterstitialLoadedEvent?.Invoke(a);
    internal static void RaiseInterstitialShown(string a) => onInterstitialShownEvent?.Invoke(a);
    internal static void RaiseRewardedVideoClosed(string a) => onRewardedVideoClosedEvent?.Invoke(a);
    internal static void RaiseRewardedVideoFailedToPlay(string a) => onRewardedVideoFailedToPlayEvent?.Invoke(a);
    internal static void RaiseRewardedVideoLoaded(string a) => onRewardedVideoLoadedEvent?.Invoke(a);
    internal static void RaiseRewardedVideoReceivedReward(RewardedVideoData a) => onRewardedVideoReceivedRewardEvent?.Invoke(a);
    internal static void RaiseRewardedVideoShown(string a) => onRewardedVideoShownEvent?.Invoke(a);
}
