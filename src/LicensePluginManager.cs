using Client;

/// <summary>
/// The Android licence check. The licence server's answer is sent to every state: jH when the
/// licence is granted, jg (with whether a retry may help) when it is refused.
/// </summary>
public class LicensePluginManager : PluginManager
{
	/// <summary>The licence was refused; Bfw: a retry may succeed.</summary>
	public class jg
	{
		public bool Bfw;
	}

	/// <summary>The licence was granted.</summary>
	public class jH
	{
	}

	private string package;

	private string deviceId;

	private string licenseData;

	protected override string GetPluginName()
	{
		return "LicensePlugin";
	}

	/// <summary>Starts the check for the package on this device with the app's public key.</summary>
	public void Check(string package, string deviceId, string licenseData)
	{
		this.package = package;
		this.deviceId = deviceId;
		this.licenseData = licenseData;
		this.Recheck(false);
	}

	/// <summary>Asks the licence server again; allowCache lets it answer from its cache.</summary>
	public void Recheck(bool allowCache)
	{
		base.Execute("check", this.package, this.deviceId, this.licenseData, allowCache.ToString());
	}

	protected override void Callback(string message)
	{
		base.Callback(message);
		string answer = this.HasReturnParams() ? this.ReturnParams[0] : string.Empty;
		Logger.A(LogCat.PLUGINS, "licence check: " + answer);
		if (answer == "licensed")
		{
			ControlNode.Broadcast(new LicensePluginManager.jH(), true);
		}
		else
		{
			ControlNode.Broadcast(new LicensePluginManager.jg { Bfw = answer == "retry" }, true);
		}
	}

	public void A(string package, string deviceId, string licenseData) { this.Check(package, deviceId, licenseData); }
	public override void d(bool allowCache) { this.Recheck(allowCache); }
}
