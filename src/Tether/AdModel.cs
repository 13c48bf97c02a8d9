/*
 * A singleton that decides when interstitial, rewarded and banner ads may run and relays how they
 * turn out. The first access to Instance reads the no-ads purchase, loads the MoPub plugins, and
 * builds one banner control plus two video controls, one for interstitials and one for rewarded
 * videos. Game code asks trackGameStart, shouldShowVideo and canShowRewardedVideo, then calls the
 * show methods. The controls later call back adShown, adRewarded, adHidden or adFailed, which
 * reset counters, run the one-shot callbacks stored by the show methods, and notify the current
 * screen's display delegate.
 */
using System;
using UnityEngine;

namespace Tether
{
    public class AdModel
    {
        private static AdModel _instance = null;
        public bool adsPaid = false;
        public bool adsNewUser = false;

        public IAdDisplayDelegate displayDelegate = null; // The delegate for callbacks
        public AdBannerControl bannerControl = null;
        public AdVideoControl videoControl = null;
        public AdVideoControl rewardedVideoControl = null;

        public bool adVisible = false;

        private float recycleTime = 10 * 60; // Seconds before reloading banner
        private float lastAdTime = 0f; // Time of last ad displayed, exact game time
        private float lastRecycleTime = 0f; // Time of last banner recycle
        /// <summary>
        /// Because lastAdTime starts at 0, the first interstitial also needs at least 60 seconds of
        /// game time since startup.
        /// </summary>
        private float minTimeUntilAd = 60f; // Seconds between interstitial ads
        private int gamesUntilInterstitial = 5; // Games before a new interstitial ad
        private int gamesStarted = 0; // Number of games since last interstitial ad
        /// <summary>
        /// Starting at 4, one above gamesUntilReward, lets a rewarded video run right away. Once a
        /// reward resets it to 0, four trackGameStart calls are needed, because the test is
        /// strictly greater than 3.
        /// </summary>
        private int gamesSinceReward = 4; // Number of games since last rewarded ad
        private int gamesUntilReward = 3; // Number of games before a new rewarded ad

        /// <summary>
        /// These one-shot callbacks are set by showVideo and showRewardVideo. Each is cleared after
        /// it fires, and a new show call overwrites any that is still pending.
        /// </summary>
        private Action actionOnRewardedVideoFailed = null;
        private Action<bool> actionOnVideoDone = null;
        private Action<string, float> actionOnVideoRewarded = null;

        public static AdModel Instance
        {
            get
            {
                if(_instance == null)
                {
                    _instance = new AdModel();
                    // init runs before the instance is returned, so every caller sees non-null
                    // controls; the setters that write displayDelegate rely on this.
                    _instance.init();
                }
                return _instance;
            }
        }

        public bool adsSuppressed
        {
            // Either a no-ads purchase or the new-user flag suppresses interstitials and banners;
            // rewarded videos do not check this.
            get { return adsPaid || adsNewUser; }
        }

        // One time setup on game start, called by singleton
        private void init()
        {
            actionOnVideoDone = null;

            // Ownership is read once here; later changes arrive through payOffAds and unPayOffAds.
            adsPaid = Inventory.Instance.checkItemOwned(IAPItem.NoAds.ToString());

            // The plugins for the ad units are loaded before the controls that request those units
            // are created.
            AdModelMoPub.Instance.init();

            bannerControl = new AdBannerControlMoPub();
            videoControl = new AdVideoControlMoPub(false);
            rewardedVideoControl = new AdVideoControlMoPub(true);
        }
        // Reset ad control, called at the start of each new screen
        public void reset(IAdDisplayDelegate del)
        {
            displayDelegate = del;
        }
        public void onAppFocus(bool hasFocus)
        {
        }
        public void releaseDelegate()
        {
            // release clears each control's loaded and loading state and detaches its delegate, so
            // the next screen has to load again and set its own delegate.
            if (videoControl != null)
            {
                videoControl.release();
                videoControl.displayDelegate = null;
            }
            if (rewardedVideoControl != null)
            {
                rewardedVideoControl.release();
                rewardedVideoControl.displayDelegate = null;
            }
            if (bannerControl != null)
            {
                bannerControl.release();
                bannerControl.displayDelegate = null;
            }
        }
        public void releaseVideo()
        {
            if (videoControl != null)
            {
                videoControl.release();
                videoControl.displayDelegate = null;
            }
        }
        public void setVideoDelegate(IAdDisplayDelegate del)
        {
            videoControl.displayDelegate = del;
        }
        public void setRewardedVideoDelegate(IAdDisplayDelegate del)
        {
            rewardedVideoControl.displayDelegate = del;
        }
        /** Interstitial Video Ads **/
        public bool loadVideo()
        {
            if (videoControl != null)
            {
                videoControl.loadVideo();
                return true;
            }
            // Returns true in every case; whether the interstitial was already loaded is not
            // passed back to the caller.
            return true;
        }
        // System that decide to show ads or not, should be used, use loadVideo directly to bypass
        public void showVideo(string placementName, Action<bool> onDone=null)
        {
            // The only check here is the suppression flag; the game-count and time checks are in
            // shouldShowVideo, which callers query first. When ads are suppressed, onDone is
            // called at once with false.
            if (!adsSuppressed)
            {
                // onDone later receives true from adHidden or false from adFailed.
                actionOnVideoDone = onDone;
                if (videoControl != null)
                {
                    videoControl.showVideo(placementName);
                }
            }
            else
            {
                if (onDone != null)
                    onDone(false);
            }
        }

        public bool loadRewardVideo()
        {
            if (rewardedVideoControl != null)
            {
                rewardedVideoControl.loadReward();
            }
            return true;
        }
        public void rewardVideoReady(Action<bool> deliverResult)
        {
            if (rewardedVideoControl != null)
            {
                rewardedVideoControl.rewardVideoReady(deliverResult);
            }
            else
            {
                deliverResult(false);
            }
        }
        // System that decide to show ads or not, should be used, use loadVideo directly to bypass
        public void showRewardVideo(string placementName, Action<string, float> onRewarded=null, Action onFailed=null)
        {
            // onFailed fires from adHidden or adFailed only if no reward arrived first, because
            // adRewarded clears it. So a close that comes before the reward event counts as a
            // failure.
            actionOnVideoRewarded = onRewarded;
            actionOnRewardedVideoFailed = onFailed;
            if (rewardedVideoControl != null)
            {
                rewardedVideoControl.showReward(placementName);
            }
        }

        /** Banner ads **/
        public void setBannerDelegate(IAdDisplayDelegate del)
        {
            bannerControl.displayDelegate = del;
        }
        public void showBanner()
        {
            // Banners also stay hidden while the settings screenshot mode is on.
            if (!adsSuppressed && bannerControl != null && !SettingsModel.Instance.screenshotMode)
                bannerControl.show(AdBannerControl.Position.Default);
        }
        public void hideBanner()
        {
            if (bannerControl != null)
            {
                bannerControl.hide();
            }
        }
        public void releaseBanner()
        {
            if (bannerControl != null)
            {
                bannerControl.release();
                bannerControl.displayDelegate = null;
            }
        }
        public bool shouldRecycleBanner()
        {
            if (adsSuppressed)
            {
                return false;
            }
            // For example, a last recycle at 100 s with the time now at 710 s gives 610, which is
            // at least 600, so the banner is due.
            return Time.time - lastRecycleTime >= recycleTime;
        }
        public bool loadNewBanner()
        {
            // false means a refresh was just triggered and the timer restarted; true means the
            // current banner stays.
            if (shouldRecycleBanner())
            {
                _refreshBanner();
                lastRecycleTime = Time.time;
                return false;
            }
            return true;
        }
        public void _refreshBanner()
        {
            if (bannerControl != null)
            {
                bannerControl.refresh();
            }
        }

        public void updateGamesToInterstitialForMode(int newGames)
        {
            gamesUntilInterstitial = newGames;
        }
        public bool trackGameStart()
        {
            // Both counters grow by one per game. The result becomes true once the interstitial
            // count reaches the limit, for example on the fifth start with the default of 5.
            ++gamesStarted;
            ++gamesSinceReward;
            return gamesStarted >= gamesUntilInterstitial;
        }
        public bool canShowAds()
        {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public void payOffAds()
        {
            adsPaid = true;
            hideBanner();
        }
        public void unPayOffAds()
        {
            // The banner hidden by payOffAds is not brought back here; showBanner must be called
            // again.
            adsPaid = false;
        }

        public bool shouldShowVideo()
        {
            // For example, with gamesStarted at 5 of 5 but the last ad at 100 s and the time now
            // 150 s, the gap is 50, which is under 60, so no interstitial runs.
            return !adsSuppressed
                    && canShowAds()
                    && gamesStarted >= gamesUntilInterstitial
                    && Time.time - lastAdTime >= minTimeUntilAd;
        }
        public bool canShowRewardedVideo()
        {
            // Rewarded availability depends only on connectivity and games played, not on the
            // no-ads or new-user flags.
            return canShowAds() && gamesSinceReward > gamesUntilReward;
        }
        public void adShown()
        {
            // The counters restart when the ad is displayed, so the 60-second gap and the
            // five-game count run from this moment.
            gamesStarted = 0;
            lastAdTime = Time.time;
            adVisible = true;
            if (displayDelegate != null)
            {
                displayDelegate.adShown();
            }
        }
        public void adRewarded(string currency, float amount)
        {
            // A reward also resets the interstitial count and timer, so watching a rewarded video
            // delays the next interstitial.
            gamesSinceReward = 0;
            gamesStarted = 0;
            lastAdTime = Time.time;
            adVisible = false;
            Debug.LogFormat("Callback-ad rewarded");
            DeviceMonitor.restoreTargetFPS();
            if (actionOnVideoRewarded != null)
            {
                actionOnVideoRewarded(currency, amount);
                actionOnVideoRewarded = null;
            }
            // Clearing the failure callback here stops a later close event from reporting this
            // view as failed.
            actionOnRewardedVideoFailed = null;
            if (displayDelegate != null)
            {
                displayDelegate.adRewarded(currency, amount);
            }
        }
        public void adHidden()
        {
            adVisible = false;
            Debug.LogFormat("Callback-ad hidden");
            DeviceMonitor.restoreTargetFPS();

            if (actionOnVideoDone != null)
            {
                // true tells the showVideo caller that the interstitial ran until it was closed.
                actionOnVideoDone(true);
                actionOnVideoDone = null;
            }
            if (actionOnRewardedVideoFailed != null)
            {
                actionOnRewardedVideoFailed();
                actionOnRewardedVideoFailed = null;
            }

            if (displayDelegate != null)
            {
                displayDelegate.adHidden();
            }
        }

        public void adFailed()
        {
            adVisible = false;
            Debug.LogFormat("Callback-ad failed");
            DeviceMonitor.restoreTargetFPS();

            if (actionOnVideoDone != null)
            {
                // false tells the showVideo caller that no ad was seen; the rewarded failure
                // callback below fires on either path.
                actionOnVideoDone(false);
                actionOnVideoDone = null;
            }
            if (actionOnRewardedVideoFailed != null)
            {
                actionOnRewardedVideoFailed();
                actionOnRewardedVideoFailed = null;
            }

            if (displayDelegate != null)
            {
                displayDelegate.adFailed();
            }
        }
    }
}
