using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// Store notice shown when a purchase can't go through; the message says why.
/// </summary>
public class StoreConfirmDialog : AlertDialog
{
    public enum FailReason
    {
        StarFail,       // not enough stars for the item
    }

    public Text message;
    public string starFailText = "NOT ENOUGH STARS";

    public void showFailed(FailReason reason)
    {
        if (message != null) {
            switch (reason) {
                case FailReason.StarFail:
                    message.text = starFailText;
                    break;
            }
        }

        show(true);
    }

    // Button callback: close the notice
    public void close()
    {
        MasterAudioModel.playButtonTap();
        hide();
    }
}
