/*
 * Keeps separate game clocks per channel that can be paused and scaled apart from Unity's global
 * time. A lazily created singleton holds parallel arrays indexed by Channel. updateTimeSinceLoad
 * (once per frame) and updateFixedCounter (each FixedUpdate) advance every unpaused channel by
 * Unity's delta times multiplied by that channel's scale. Readers ask for per-channel deltas or
 * elapsed time, and timeSinceLoad runs the frame update itself if it has not run yet this frame.
 * Background pause and resume record which channels were already paused, so resume restores them
 * as they were.
 */
using UnityEngine;

namespace Tether {
public class TimeModel
{
    private static TimeModel _instance;
    public static TimeModel Instance
    {
        get
        {
            // Not using singletonmodeel for added ease.
            if(_instance == null)
            {
                _instance = new TimeModel();
                // init allocates every channel array; until it runs they are null and any other
                // call would throw.
                _instance.init();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Starts at -1 so the first updateTimeSinceLoad check passes, since Time.frameCount is never
    /// below 0.
    /// </summary>
    private int lastFrameUpdate = -1;
    /// <summary>
    /// Counts updateFixedCounter calls; starting at -1 makes getFixedFrameCount return 0 after the
    /// first one.
    /// </summary>
    private int lastFixedFrameUpdate = -1;

    public enum Channel {
        All = 0,
        Level = 1,
        Player = 2,
        UI = 3,
        /// <summary>
        /// Max equals the channel count (4) and sizes every array; All is index 0, with its own
        /// clock slot, besides meaning every channel in the setters.
        /// </summary>
        Max
    }

    // Note: Would rather use bitmasks or hash tables, but this is simplest for now, at very low channel counts
    private float[] channelFixedTimeSinceLoad;
    private float[] channelTimeSinceLoad;
    private float[] channelTimeScale;
    private bool[] channelPaused;
    private bool[] channelResumeOnForeground;       // Manage a pause, to make it easy to restore the game's state after a background interruption

    private void init()
    {
        channelFixedTimeSinceLoad = new float[(int)Channel.Max];
        channelTimeSinceLoad = new float[(int)Channel.Max];
        channelTimeScale = new float[(int)Channel.Max];
        channelPaused = new bool[(int)Channel.Max];
        channelResumeOnForeground = new bool[(int)Channel.Max];

        for (int c = (int)Channel.All; c < (int)Channel.Max; ++c) {
            channelFixedTimeSinceLoad[c] = 0f;
            channelTimeSinceLoad[c] = 0f;
            channelTimeScale[c] = 1.0f;
            channelPaused[c] = false;
            // true means "was running", so a backgroundResume with no prior backgroundPause
            // unpauses the channel.
            channelResumeOnForeground[c] = true;    // normal non-paused state
        }
    }

    // Call from FixedUpdate, every event
    public void updateFixedCounter()
    {
        for (int c = 0; c < (int)Channel.Max; ++c) {
            if (!channelPaused[c]) {
                channelFixedTimeSinceLoad[c] += Time.fixedDeltaTime * channelTimeScale[c];
            }
        }
        ++lastFixedFrameUpdate;
    }
    
    public int getFixedFrameCount()
    {
        return lastFixedFrameUpdate;
    }

    // Call from Update to repleninsh the frame counter
    public void updateTimeSinceLoad()
    {
        // Lets both TimeModelUpdater and timeSinceLoad call this in one frame without adding
        // Time.deltaTime twice.
        if (lastFrameUpdate >= Time.frameCount) // Already updated this frame
            return;
        for (int c = 0; c < (int)Channel.Max; ++c) {
            if (!channelPaused[c]) {
                channelTimeSinceLoad[c] += Time.deltaTime * channelTimeScale[c];
            }
        }
        lastFrameUpdate = Time.frameCount;
    }

    public bool isPaused(Channel which)
    {
        if (which == Channel.All) {
            // ALL -> return true if all are paused, false otherwise
            for (int c = 0; c < (int)Channel.Max; ++c) {
                if (!channelPaused[c]) {
                    return false;
                }
            }
            return true;
        }

        // Individually, see if the channel is paused
        return channelPaused[(int)which];
    }

    public void backgroundPause(Channel which)
    {
        if (which == Channel.All) {
            for (int c = 0; c < (int)Channel.Max; ++c) {
                // Example: if Player was already paused, it stores false, and backgroundResume
                // keeps Player paused while the others resume. A second backgroundPause before
                // resuming records every channel as paused, so pause and resume calls must pair.
                channelResumeOnForeground[c] = !channelPaused[c];
                channelPaused[c] = true;
            }
        }
        else {
            int c = (int)which;
            channelResumeOnForeground[c] = !channelPaused[c];
            channelPaused[c] = true;
        }
    }

    public void backgroundResume(Channel which)
    {
        if (which == Channel.All) {
            for (int c = 0; c < (int)Channel.Max; ++c) {
                channelPaused[c] = !channelResumeOnForeground[c];
            }
        }
        else {
            int c = (int)which;
            channelPaused[c] = !channelResumeOnForeground[c];
        }
    }

    public void pause(Channel which)
    {
        if (which == Channel.All) {
            for (int c = 0; c < (int)Channel.Max; ++c)
                channelPaused[c] = true;
        }
        else {
            // Only that slot changes; isPaused(All) is true only when every slot, All's own
            // included, is paused.
            channelPaused[(int)which] = true;
        }
    }

    public void unpause(Channel which)
    {
        if (which == Channel.All) {
            for (int c = 0; c < (int)Channel.Max; ++c)
                channelPaused[c] = false;
        }
        else {
            channelPaused[(int)which] = false;
        }
    }

    // Convenient multiplier for the Time space
    public void setScale(Channel which, float newScale)
    {
        if (which == Channel.All) {
            for (int c = 0; c < (int)Channel.Max; ++c) {
                channelTimeScale[c] = newScale;
            }
        } else {
            channelTimeScale[(int)which] = newScale;
        }
    }
    
    public float getScale(Channel which)
    {
        // Returns 1 whatever scale setScale(All) stored in the All slot.
        if(which == Channel.All)
        {
            // Can't set time scale to all
            return 1f;
        }
        return channelTimeScale[(int)which];
    }

    public float deltaTime(Channel which)
    {
        int ch = (int)which;
        // For All this reads only the All slot's own pause and scale, not the other channels.
        if (channelPaused[ch]) {
            return 0f;
        }
        // Example: Time.deltaTime 0.016 with scale 0.5 gives 0.008.
        return Time.deltaTime * channelTimeScale[ch];
    }

    public float fixedDeltaTime(Channel which)
    {
        int ch = (int)which;
        if (channelPaused[ch]) {
            return 0f;
        }
        return Time.fixedDeltaTime * channelTimeScale[ch];
    }

    public float timeSinceLoad(Channel which)
    {
        if (lastFrameUpdate < Time.frameCount) {
            updateTimeSinceLoad();
        }

        // Channel.Max or any higher value returns 0 rather than indexing past the arrays.
        if (which < Channel.Max) {
            return channelTimeSinceLoad[(int)which];
        }
        return 0f;
    }

    public float fixedTimeSinceLoad(Channel which)
    {
        // This catches up the per-frame clock only; the fixed clock advances solely through
        // updateFixedCounter.
        if (lastFrameUpdate < Time.frameCount) {
            updateTimeSinceLoad();
        }
        if (which < Channel.Max) {
            return channelFixedTimeSinceLoad[(int)which];
        }
        return 0f;
    }

    public void resetTimeSinceLoad(Channel which)
    {
        // Pause flags, scales and the fixed frame count stay unchanged.
        if (which == Channel.All) {
            for (int c = 0; c < (int)Channel.Max; ++c) {
                channelTimeSinceLoad[c] = 0f;
                channelFixedTimeSinceLoad[c] = 0f;
            }
        }
        else {
            channelTimeSinceLoad[(int)which] = 0f;
            channelFixedTimeSinceLoad[(int)which] = 0f;
        }
    }

}

}   // Tether namespace
