/*
 * A base video ad control whose methods do nothing, report loads as done, and report a rewarded
 * video as not ready. AdModel holds its video controls as this type, and subclasses override the
 * methods to reach a real ad network.
 */
using System;
using UnityEngine;

namespace Tether
{
    // Base video ad impl - stubbed out to avoid null pointers during testing
    public class AdVideoControl
    {
        //The delegate that gets the callbacks (abstracted from back end particular)
        public IAdDisplayDelegate displayDelegate;

        // Load video ad
        public virtual bool loadVideo()
        {
            return true;
        }

        // Show an ad
        public virtual void showVideo(string placementName)
        {
            
        }
        public virtual bool loadReward()
        {
            return true;
        }
        public virtual void showReward(string placementName)
        {
            
        }

        public virtual void rewardVideoReady(Action<bool> deliverResult)
        {
            deliverResult(false);
        }

        public virtual void release()
        {

        }
    }
}
