/*
 * Starts the OneSignal push SDK shortly after the first instance's Start and logs what arrives
 * when a notification is opened. A static flag stops later instances from starting it again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class PushNotifController : MonoBehaviour
{
    public static PushNotifController instance;
    public AlertDialog permissionDialogIOS;

    public int permissionCheckDays = 7;
    public float permissionCheckDelay = 3f;


    /// <summary>
    /// Only logs the opened notification's body, whether it carried extra data, and the button it
    /// was opened from.
    /// </summary>
    private static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
        OSNotificationPayload payload = result.notification.payload;
        Dictionary<string, object> additionalData = payload.additionalData;
        var message = payload.body;
        var actionID = result.action.actionID;
        Debug.Log("Notification opened with message: " + message);
        if (additionalData != null)
        {
            Debug.Log("Notification contained additional data.");
        }
        if (actionID != null)
        {
            Debug.Log("Notification was opened from ButtonId: " + actionID);
        }
    }

    void Start()
    {
        // initOnce is static, so it outlives scene loads and only the first Start call begins
        // init.
        if (initOnce)
        {
            return;
        }
        //init flag
        initOnce = true;

        StartCoroutine(delayedInit());
    }

    IEnumerator delayedInit()
    {
        // Init waits 0.05 s after Start; the second wait is the coroutine's last step and changes
        // nothing.
        yield return new WaitForSeconds(0.05f);
        initOneSignal();
        yield return new WaitForSeconds(0.05f);
    }

    void initOneSignal()
    {
        Debug.Log("Starting OneSignal");

        OneSignal.UnityBuilder start = OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID", null);
        // Turns off the automatic permission prompt, opens launch URLs inside the app, and routes
        // opened notifications to HandleNotificationOpened.
        start.Settings(new Dictionary<string, bool>() { { "kOSSettingsAutoPrompt", false }, { "kOSSettingsInAppLaunchURL", true } })
            .HandleNotificationOpened(HandleNotificationOpened)
            .EndInit();

        OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.ERROR, OneSignal.LOG_LEVEL.FATAL);

        // A notification that arrives while the app is in front is shown as a normal system
        // notification.
        OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
    }

    //flags
    static bool initOnce = false;

}
