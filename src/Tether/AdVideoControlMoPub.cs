/*
 * The MoPub implementation of the video ad control. Each instance serves either interstitials or
 * rewarded videos, chosen in the constructor, which subscribes it to the MoPubManager events for
 * that kind only. It keeps its own adLoaded and adLoading flags: load methods request an ad and
 * return false until the loaded event sets adLoaded, and show methods refuse and report failure
 * unless an ad is loaded. Show, close, reward, expiry and failure events are forwarded to the
 * AdModel singleton, and most are also logged through Analytics with the current placement name.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace Tether
{
  public class AdVideoControlMoPub : AdVideoControl
    {
        public static string[] interstitialAdUnits = 
        {
            "YOUR_INTERSTITIAL_AD_UNIT_ID", //Interstitial_Switch2_Android_Prod
        };

        public static string[] rewardedAdUnits =
        {
            "YOUR_REWARDED_AD_UNIT_ID", //Rewarded_Switch_Android_Prod
        };

        // Are we using the ad?
        public bool useRewardedVideo;

        // Is the ad loaded and waiting?
        private bool adLoaded;
        private bool adLoading;
        private string activeAdUnit = string.Empty;
        private string currentPlacementName = "Unknown";

        public AdVideoControlMoPub(bool isRewarded)
        {
            useRewardedVideo = isRewarded;
            if (useRewardedVideo)
            {
                MoPub.initializeRewardedVideo();
                // The handlers ignore which ad unit raised the event, so the flags follow any
                // event of the subscribed kind.
                MoPubManager.onRewardedVideoLoadedEvent += onRewardedVideoLoaded;
                MoPubManager.onRewardedVideoFailedEvent += onRewardedVideoFailed;
                MoPubManager.onRewardedVideoExpiredEvent += onRewardedVideoExpired;
                MoPubManager.onRewardedVideoShownEvent += onRewardedVideoShown;
                MoPubManager.onRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlay;
                MoPubManager.onRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedReward;
                MoPubManager.onRewardedVideoClosedEvent += onRewardedVideoClosed;
                MoPubManager.onRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplication;
            }
            else
            {
                MoPubManager.onInterstitialLoadedEvent += onInterstitialLoaded;
                MoPubManager.onInterstitialFailedEvent += onInterstitialFailedToLoad;
                MoPubManager.onInterstitialDismissedEvent += onInterstitialClosed;
                MoPubManager.onInterstitialExpiredEvent += onInterstitialExpired;
                MoPubManager.onInterstitialShownEvent += onInterstitialShown;
                MoPubManager.onInterstitialClickedEvent += onInterstitialClicked;
            }
        }

        // Load video ad
        public override bool loadVideo()
        {
            if (!adLoaded)
            {
                // Not yet, need to update, return false to block against premature ad playing attempts
                if(adLoading)
                {
                    // A second request while one is pending is only logged; the request is still
                    // sent and adLoading stays true.
                    Debug.LogFormat("Already loading .. maybe bad: {0}", Time.frameCount);
                }
                adLoading = true;
                activeAdUnit = interstitialAdUnits[0];
                MoPub.requestInterstitialAd(activeAdUnit, string.Empty);
                // false tells the caller that no ad is ready yet; the loaded event sets adLoaded
                // later.
                return false;
            }
            return true;
        }

        // Show an ad
        public override void showVideo(string placementName)
        {
            if (!adLoaded)
            {
                Debug.LogFormat("Failed to show video, not loaded {0}", Time.frameCount);
                // Showing without a loaded ad starts a load and reports failure at once, so
                // AdModel runs the pending failure callbacks.
                loadVideo();
                AdModel.Instance.adFailed();
                return;
            }
            // adLoaded is cleared before showing, so the same ad is never shown twice and a new
            // load is needed afterwards.
            adLoaded = false;
            activeAdUnit = interstitialAdUnits[0];
            MoPub.showInterstitialAd(activeAdUnit);
            Analytics.track("InterstitialShown", "Placement", placementName);
            // The placement is stored so that the later close, click and reward events can log it.
            currentPlacementName = placementName;
        }

        public override bool loadReward()
        {
            if (useRewardedVideo)
            {
                if (!adLoaded)
                {
                    // Not yet, need to update, return false to block against premature ad playing attempts
                    if(adLoading)
                    {
                        Debug.LogFormat("Reward Already loading .. maybe bad: {0}", Time.frameCount);
                    }
                    adLoading = true;
                    activeAdUnit = rewardedAdUnits[0];
                    Debug.LogFormat("About to load rewarded video {0}", activeAdUnit);
                    MoPub.requestRewardedVideo(activeAdUnit, null, null, 99999, 99999, null);
                    return false;
                }
                return true;
            }
            else
            {
                // A non-rewarded instance treats loadReward as an interstitial load.
                return loadVideo();
            }
        }

        // https://developers.mopub.com/publishers/unity/rewarded-video/#minimal-integration
        public static void checkRewardedVideo(string adUnitId, Action<bool> onComplete)
        {
            // onComplete is registered with AdThreadingHelper first. The availability check then
            // runs on the Android UI thread of the current Unity activity, and its result is
            // published through the same helper, so onComplete may run after this method returns.
            AdThreadingHelper.SubscribeAdReadyState(onComplete);
            AndroidJavaClass activityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>("currentActivity");

            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                AdThreadingHelper.PublishAdReadyState(MoPub.hasRewardedVideo(adUnitId));
            }));
            // Only the local Java handles are disposed; the runnable has already been handed to
            // the activity.
            activity.Dispose();
            activityClass.Dispose();
        }
        public override void showReward(string placementName)
        {
            if (useRewardedVideo)
            {
              activeAdUnit = rewardedAdUnits[0];
              checkRewardedVideo(activeAdUnit, (hasRewardedVideo)=>
              {
                // Both the local loaded flag and the plugin's own availability check must be true;
                // if either is false, a reload starts and failure is reported at once.
                if (!adLoaded || !hasRewardedVideo) 
                {
                    Debug.LogFormat("Failed to show reward, not loaded {0}", Time.frameCount);
                    loadReward();
                    AdModel.Instance.adFailed();
                    return;
                }
                adLoaded = false;
                Debug.LogFormat("About to show rewarded video {0}", activeAdUnit);
                MoPub.showRewardedVideo(activeAdUnit);
                Analytics.track("RewardedVideoShown", "Placement", placementName);
                Attribution.trackRewardedVideo(placementName);
                currentPlacementName = placementName;                    
              });
            }
            else
            {
                showVideo(placementName);
            }
        }

        public override void rewardVideoReady(Action<bool> deliverResult)
        {
            if (useRewardedVideo)
            {
                activeAdUnit = rewardedAdUnits[0];
                checkRewardedVideo(activeAdUnit, (hasRewardedVideo)=>
                {
                    // Readiness combines the same two checks that showReward uses.
                    deliverResult(adLoaded && hasRewardedVideo);
                });
            }
            else
            {
                deliverResult(adLoaded);
            }
        }

        public override void release()
        {
            // Only the local flags are reset, so the next load call always issues a new request.
            adLoaded = false;
            adLoading = false;
        }

        public void onInterstitialLoaded(string adUnit)
        {
            adLoaded = true;
            adLoading = false;
        }

        public void onInterstitialFailedToLoad(string adUnit)
        {
           adLoaded = false;
           adLoading = false;
           // A load failure reaches AdModel as adFailed, which also fires any callbacks still
           // pending from the last show.
           AdModel.Instance.adFailed();
        }

        public void onInterstitialShown(string adUnit)
        {
          adLoaded = false;
          AdModel.Instance.adShown();
        }

        public void onInterstitialClosed(string adUnit)
        {
          adLoaded = false;
          Analytics.track("InterstitialClosed", "Placement", currentPlacementName);
          AdModel.Instance.adHidden();
        }
        public void onInterstitialClicked(string adUnit)
        {
          Analytics.track("InterstitialClicked", "Placement", currentPlacementName);
        }
        public void onInterstitialExpired(string adUnit)
        {
          adLoaded = false;
          // An expired interstitial is reported as hidden, not failed, so a pending showVideo
          // callback receives true.
          AdModel.Instance.adHidden();
        }

        public void onRewardedVideoLoaded(string adUnit)
        {
          adLoaded = true;
          adLoading = false;
        }

        public void onRewardedVideoFailed(string errorMsg)
        {
          adLoaded = false;
          adLoading = false;
          AdModel.Instance.adFailed();
        }
        public void onRewardedVideoExpired(string adUnit)
        {
          adLoaded = false;
          // Unlike an interstitial, an expired rewarded video counts as a failure.
          AdModel.Instance.adFailed();
        }
        public void onRewardedVideoShown(string adUnit)
        {
          adLoaded = false;
          AdModel.Instance.adShown();
        }
        public void onRewardedVideoClosed(string adUnit)
        {
          adLoaded = false;
          // AdModel is told before the analytics event; if the reward event came earlier, the
          // failure callback has already been cleared.
          AdModel.Instance.adHidden();
          Analytics.track("RewardedVideoClosed", "Placement", currentPlacementName);
        }
        public void onRewardedVideoFailedToPlay(string adUnit)
        {
          adLoaded = false;
          AdModel.Instance.adFailed();
        }
        // Do NOT modify loaded/ActiveAdUnit directly in this function, this is an async callback from the plugin
        public void onRewardedVideoReceivedReward(MoPubManager.RewardedVideoData data)
        {
          // The currency and amount come straight from the plugin data and reach the
          // showRewardVideo callback through adRewarded.
          AdModel.Instance.adRewarded(data.currencyType, data.amount);
          Analytics.track("RewardedVideoReceivedReward", "Placement", currentPlacementName);
        }
        public void onRewardedVideoLeavingApplication(string adUnit)
        {
          Analytics.track("RewardedVideoClicked", "Placement", currentPlacementName);
        }
    }
}
