using System;
using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// Offer to unlock a level by watching a video: confirm runs the given action, cancel just closes.
/// </summary>
public class GameUnlockViewColorSwitch : MonoBehaviour {

    protected Action onConfirm;

    public void show(Action confirmAction) {
        this.onConfirm = confirmAction;
        this.gameObject.Activate();
    }

    // Button callback
    public void confirm() {
        MasterAudioModel.playButtonTap();

        // Cleared first, so the action runs once even if confirm is pressed again.
        Action action = this.onConfirm;
        this.onConfirm = null;
        this.gameObject.Deactivate();

        if (action != null) {
            action();
        }
    }

    // Button callback
    public void cancel() {
        MasterAudioModel.playButtonTap();
        this.onConfirm = null;
        this.gameObject.Deactivate();
    }
}
