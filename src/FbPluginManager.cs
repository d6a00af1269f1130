using Client;

/// <summary>
/// The Facebook plugin: init, login, logout, getUserInfo, inviteFriends, post, postScreenShot,
/// getAppFriends and purchase tracking. A state enters it as a child and calls it; the reply is
/// in ReturnParams (the call's name first) when the manager reports back to that state.
/// </summary>
public class FbPluginManager : PluginManager
{
	/// <summary>Sent to every state once the plugin is initialised.</summary>
	public class Gc
	{
	}

	/// <summary>A screenshot to post with the next postScreenShot.</summary>
	public class Gd
	{
	}

	public bool Initialized { get; private set; }

	public Gd ScreenShotData { get; set; }

	protected override string GetPluginName()
	{
		return "FbPlugin";
	}

	/// <summary>
	/// Calls the plugin; once it answered, the manager closes, which hands the reply to the state
	/// that entered it.
	/// </summary>
	public void Call(string function, params string[] args)
	{
		this.ReturnParams = null;
		base.Execute(function, args);
		this.Close();
	}

	protected override void Callback(string message)
	{
		base.Callback(message);
		if (this.HasReturnParams() && this.ReturnParams[0] == "init")
		{
			this.Initialized = true;
			ControlNode.Broadcast(new FbPluginManager.Gc(), true);
		}
	}

	public bool IsFacebookLoggedIn()
	{
		return FB.IsLoggedIn;
	}

	public void PrintParams()
	{
		Logger.A(LogCat.FACEBOOK, "FbPluginManager: " + string.Join(";", this.ReturnParams));
	}

	public void TrackFirstDeposit(int amount)
	{
		base.Execute("trackFirstDeposit", amount.ToString());
	}

	public void TrackPurchase()
	{
		base.Execute("trackPurchase");
	}
}
