/*
 * Base for platform push managers. It names the host plugin "PushMessagePlugin" and gives no-op
 * virtual operations, so a subclass that overrides none of them ignores those calls.
 * ShowNotificationPopup lets subclasses queue an in-game popup.
 */
using Client;

public abstract class PushMessagePluginManager : PluginManager
{
    protected PushMessagePluginManager()
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    protected override string GetPluginName()
    {
        return "PushMessagePlugin";
    }

    public virtual void RegisterDevice(string senderId)
    {
    }

    public virtual void ScheduleLocalNotification(string id, int delay)
    {
    }

    public virtual void ScheduleNotification(string id, int delay, string ticker, string title, string message)
    {
    }

    public virtual void CancelNotification(string id)
    {
    }

    public virtual void CancelScheduledNotifications()
    {
    }

    public virtual void CancelNotificationsWithPrefix(string startsWith)
    {
    }

    protected void ShowNotificationPopup(string title, string message)
    {
        StateNotificationPopup.NotificationEntry entry = new StateNotificationPopup.NotificationEntry();
        entry.message = message;
        // The icon path is read through a localization key.
        entry.iconName = Localizer.Translate("StateNotificationPopup.IconPath.PushMessage");
        State.Get<StateNotificationPopup>().Enqueue(entry);
    }
}
