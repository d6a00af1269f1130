public class PushMessageIosManager : PushMessagePluginManager
{
    public PushMessageIosManager()
    {
    }
}
