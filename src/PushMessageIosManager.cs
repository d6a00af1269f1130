/// <summary>
/// iOS push manager that registers by executing the plugin's "register" call and ignores senderId.
/// </summary>
public class PushMessageIosManager : PushMessagePluginManager
{
    public PushMessageIosManager()
    {
    }

    /// <summary>The iOS host registers with the push service itself (no sender id) and reports the token.</summary>
    public override void RegisterDevice(string senderId)
    {
        base.Execute("register");
    }
}
