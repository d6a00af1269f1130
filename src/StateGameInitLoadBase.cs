/*
 * Adds the profile and user config managers under the root node after the base start-up. Failed
 * loads of paths starting with Ads_ log a warning and continue with LoadNext instead of using the
 * base failure handling.
 */
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

/// <summary>
/// StateGameInitLoadBase class.
/// </summary>
public class StateGameInitLoadBase : StateInitLoad {
    public StateGameInitLoadBase() { }

    // Public:

    public override void Start() {
        base.Start();
        ControlNode.Root.addChild(State.Get<ProfileManager>());
        ControlNode.Root.addChild(State.Get<OfflineProfileManager>());
        ControlNode.Root.addChild(State.Get<UserConfigManager>());
    }

    protected override void loadFailed(string path) {
        if(path.StartsWith("Ads_")) {
            Client.Logger.LogWarning("could not load adbundle " + path);
            LoadNext(path);
        }
        else {
            base.loadFailed(path);
        }
    }
}
