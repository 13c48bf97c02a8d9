/*
 * Plays this mode's ball tap sound whenever the base controller accepts a tap. A rejected tap
 * returns false and plays nothing.
 */
using UnityEngine;

using Tether;

public class GameModeControllerRetro : GameModeController
{
    [Header("Audio")]
    // Audio:
    public ModeAudioModelRetro audioModel;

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
