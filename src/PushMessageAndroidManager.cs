/*
 * Android push manager that keeps scheduled notifications in the user config and reaches the host
 * through CallJavaFunctionPush. Scheduling picks a request code, sends it with the texts, then
 * inserts or updates the config entry and saves. Cancelling finds entries by id and passes their
 * stored request code and translations back to the host. Callback parses semicolon-separated host
 * messages. ForgeCall answers "register" and "schedule" without the host, the latter by showing
 * the popup after a timer delay.
 */
using System;
using System.Collections.Generic;
using Client;
using Magic.Game.Common.User;

public class PushMessageAndroidManager : PushMessagePluginManager
{

    public PushMessageAndroidManager()
    { }

    protected override void Callback(string message)
    {
        if (!string.IsNullOrEmpty(message))
        {
            // Fields are split on ';'. For "receive", field 1 is logged and fields 2 and 3 become
            // the popup's title and message, so such a message needs at least four fields. Other
            // leading words are ignored.
            this.ReturnParams = message.Split(';');
            string s = this.ReturnParams[0];
            switch (s)
            {
                case "receive":
                    {
                        Logger.Info(LogCat.PLUGINS, "received a push message: " + this.ReturnParams[1]);
                        this.ShowNotificationPopup(this.ReturnParams[2], this.ReturnParams[3]);

                        break;
                    }
            }
        }

        // This runs after every callback, including an empty one.
        if (Logger.GetPlatform() == ApplicationPlatform.MOBILE && this.IsPlatformDependent())
        {
            this.Deactivate();
        }
    }

    public override void CancelScheduledNotifications()
    {
        XmlUserConfig userConfig = State.Get<UserConfigManager>().Config;
        // CancelNotification only calls the host and leaves the entry in the config, so the list
        // is not changed during this loop.
        foreach (var notification in userConfig.ScheduledNotifications)
        {
            this.CancelNotification(notification.Id);
        }
    }

    public override void CancelNotificationsWithPrefix(string startsWith)
    {
        Logger.Info(LogCat.PLUGINS, "cancel all scheduled messages with id " + startsWith);
        var userConfig = State.Get<UserConfigManager>().Config;
        // Example: prefix "daily" matches ids "daily1" and "dailyBonus".
        var idsToRemove = userConfig.ScheduledNotifications.FindAll(x => x.Id.StartsWith(startsWith));
        foreach (var notification in idsToRemove)
        {
            this.CancelNotification(notification.Id);
        }
    }

    public override void CancelNotification(string id)
    {
        // Off mobile, ReportUnavailable is called, but the lookup and host call still follow.
        if (Logger.GetPlatform() != ApplicationPlatform.MOBILE)
        {
            this.ReportUnavailable();
        }

        var userConfig = State.Get<UserConfigManager>().Config;
        var notification = userConfig.ScheduledNotifications.Find(x => x.Id.Equals(id));
        if (notification != null)
        {
            Logger.Info(LogCat.PLUGINS, "cancel message schedule " + id + " request code: " + notification.RequestCode);
            // The host receives the request code first, then indices 0 to 2 of the stored
            // translations.
            List<string> translations = notification.GetTranslations();
            this.CallJavaFunctionPush("cancelSchedule", new string[]
                {
                    notification.RequestCode.ToString(),
                    translations[0],
                    translations[1],
                    translations[2]
                });
        }
    }

    /// <summary>
    /// Every branch assigns extraParam, as the out parameter requires. Unknown names are logged as
    /// errors and passed to the base with no arguments.
    /// </summary>
    protected override string ForgeCall(string functionName, out string extraParam, params string[] args)
    {
        switch (functionName)
        {
            case "register":
                {
                    extraParam = "register;";
                    return null;
                }
            case "schedule":
                {
                    extraParam = "schedule";
                    // The args follow ScheduleNotification's layout: 0 request code, 1 ticker, 2
                    // title, 3 message, 4 delay.
                    int delaySeconds = Convert.ToInt32(args[4]);
                    Timer.Once(() => this.ShowNotificationPopup(args[2], args[3]), delaySeconds);
                    return null;
                }
        }

        Logger.Error(LogCat.PLUGINS, "PushMessagePluginManager.ForgeCall(" + functionName + ")", null);
        return base.ForgeCall(functionName, out extraParam, new string[0]);
    }

    public override void RegisterDevice(string senderId)
    {
        this.CallJavaFunctionPush("register", new string[]
			{
				senderId
			});
    }

    public override void ScheduleLocalNotification(string id, int delay)
    {
        // Example: id "Daily" reads "LocalPushNotification.Daily.Ticker", ".Title" and ".Message".
        string ticker = Localizer.Translate("LocalPushNotification." + id + ".Ticker");
        string title = Localizer.Translate("LocalPushNotification." + id + ".Title");
        string message = Localizer.Translate("LocalPushNotification." + id + ".Message");
        this.ScheduleNotification(id, delay, ticker, title, message);
    }

    public override void ScheduleNotification(string id, int delay, string ticker, string title, string message)
    {
        // The code is taken before the config is updated; an id that is already stored keeps its
        // code, so rescheduling replaces rather than duplicates.
        int requestCode = GetNextRequestCode(id);
        Logger.Info(LogCat.PLUGINS, "scheduling message " + id + " in " + delay + " seconds");
        this.CallJavaFunctionPush("schedule", new string[]
			{
				requestCode.ToString(),
				ticker,
				title,
				message,
				delay.ToString()
			});

        AddScheduleMessageConfig(id, requestCode, ticker, title, message);

        // Saving keeps the request code, so a later cancel can find it.
        State.Get<UserConfigManager>().Save();
    }

    private int GetNextRequestCode(string id)
    {
        var userConfig = State.Get<UserConfigManager>().Config;
        var exists = userConfig.ScheduledNotifications.Find(x => x.Id.Equals(id));
        if (exists != null)
        {
            return exists.RequestCode;
        }

        // A new id gets one more than the highest stored code, so codes start at 1. Example:
        // stored codes 2 and 5 give 6.
        int maxRequestCode = 0;
        foreach (var sn in userConfig.ScheduledNotifications)
        {
            if (sn.RequestCode > maxRequestCode)
            {
                maxRequestCode = sn.RequestCode;
            }
        }

        return maxRequestCode + 1;
    }

    private void AddScheduleMessageConfig(string id, int requestCode, string ticker, string title, string message)
    {
        var userConfig = State.Get<UserConfigManager>().Config;

        var exists = userConfig.ScheduledNotifications.Find(x => x.Id.Equals(id));
        if (exists != null)
        {
            // Updating in place by id keeps a single entry per id when entries are added only
            // here.
            exists.RequestCode = requestCode;
            exists.SetTranslations(ticker, title, message);
        }
        else
        {
            var newNotification = new ScheduledNotification(id, requestCode, ticker, title, message);
            userConfig.ScheduledNotifications.Add(newNotification);
        }
    }
}
