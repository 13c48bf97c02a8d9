/*
 * Plays the spring mode's ball tap sound when the base controller accepts a tap. Otherwise it
 * returns false silently.
 */
using UnityEngine;

using Tether;

public class GameModeControllerSpring : GameModeController
{
    [Header("Audio")]
    // Audio:
    public ModeAudioModelSpring audioModel;

    public override bool tapStart(Vector2 inputPos)
    {
        if (base.tapStart(inputPos))
        {
            // Generic tap sound:
            audioModel.Play(audioModel.tapBall);
            return true;
        }
        return false;
    }
}
