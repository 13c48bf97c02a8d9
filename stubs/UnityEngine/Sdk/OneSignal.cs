// Stand-in for the OneSignal push SDK: keeps the init settings and handler it is given (public statics) and logs each call.
using System.Collections.Generic;
using UnityEngine;

public static class OneSignal
{
    public enum LOG_LEVEL { FATAL, ERROR }
    public enum OSInFocusDisplayOption { InAppAlert, Notification }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public static string AppId { get; private set; }
    public static string GoogleProjectNumber { get; private set; }
    public static readonly Dictionary<string, bool> InitSettings = new Dictionary<string, bool>();
    public static NotificationOpened NotificationOpenedHandler { get; private set; }
    public static bool Initialized { get; private set; }
    public static LOG_LEVEL LogLevel { get; private set; }
    public static LOG_LEVEL VisualLogLevel { get; private set; }

    /// <summary>
    /// The display option is only stored and logged; no notification is ever shown here.
    /// </summary>
    static OSInFocusDisplayOption displayType = OSInFocusDisplayOption.InAppAlert;
    public static OSInFocusDisplayOption inFocusDisplayType
    {
        get => displayType;
        set { displayType = value; Debug.Log("OneSignal: inFocusDisplayType " + value); }
    }

    public class UnityBuilder
    {
        public UnityBuilder Settings(Dictionary<string, bool> settings)
        {
            if (settings != null) foreach (var kv in settings) InitSettings[kv.Key] = kv.Value;
            Debug.Log("OneSignal: Settings " + (settings == null ? 0 : settings.Count));
            return this;
        }

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            NotificationOpenedHandler = handler;
            Debug.Log("OneSignal: HandleNotificationOpened");
            return this;
        }

        /// <summary>
        /// EndInit only marks Initialized: no device is registered with OneSignal, so the handler
        /// is reached only through TestOpenNotification.
        /// </summary>
        public void EndInit()
        {
            Initialized = true;
            Debug.Log("OneSignal: EndInit " + AppId);
        }
    }

    public static UnityBuilder StartInit(string appId, string googleProjectNumber = null)
    {
        AppId = appId;
        GoogleProjectNumber = googleProjectNumber;
        Debug.Log("OneSignal: StartInit " + appId);
        return new UnityBuilder();
    }

    public static void SetLogLevel(LOG_LEVEL logLevel, LOG_LEVEL visualLevel)
    {
        LogLevel = logLevel;
        VisualLogLevel = visualLevel;
        Debug.Log("OneSignal: SetLogLevel " + logLevel + " " + visualLevel);
    }

    // Test hook: the user opening a notification; calls the registered handler at once.
    public static void TestOpenNotification(string body, string actionID = null, Dictionary<string, object> additionalData = null)
    {
        var result = new OSNotificationOpenedResult
        {
            action = new OSNotificationAction { actionID = actionID },
            notification = new OSNotification { payload = new OSNotificationPayload { body = body, additionalData = additionalData } },
        };
        NotificationOpenedHandler?.Invoke(result);
    }
}

public class OSNotificationOpenedResult
{
    public OSNotificationAction action;
    public OSNotification notification;
}

public class OSNotificationAction
{
    public string actionID;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public string body;
    public Dictionary<string, object> additionalData;
}
