/*
 * A lazy singleton that loads the MoPub banner, interstitial and rewarded plugins for the ad unit
 * lists held by the control classes. isInit makes the loads run only once, however many times init
 * is called.
 */
using UnityEngine;

namespace Tether
{
    public class AdModelMoPub
    {
        private static AdModelMoPub _instance = null;

        private bool isInit;
        public static AdModelMoPub Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AdModelMoPub();
                }
                return _instance;
            }
        }

        public void init()
        {
            if (isInit)
            {
                return;
            }
            isInit = true;

            MoPub.loadBannerPluginsForAdUnits(AdBannerControlMoPub.adUnits);
            MoPub.loadInterstitialPluginsForAdUnits(AdVideoControlMoPub.interstitialAdUnits);
            MoPub.loadRewardedVideoPluginsForAdUnits(AdVideoControlMoPub.rewardedAdUnits);
        }

        public void onAppFocus(bool hasFocus)
        {
        }
    }
}
