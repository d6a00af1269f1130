using System;
using System.Linq;
using BuildConfiguration;
using Client;

/// <summary>
/// The arguments the game runs with: the package selected in the saved settings of the app
/// config (or "-package ID" on the command line), its game settings and servers, and the build
/// info. The game server address is "-server HOST:PORT" when given, otherwise the address list
/// of the package server that the local settings select (GsServer).
/// </summary>
public class ApplicationArguments : State
{
	private string packageTemplateId;

	public XmlGameSettingsBase GameSettings { get; set; }

	public string GameId { get; set; }

	public XmlAppPackage Package { get; private set; }

	public string PackageTemplateId
	{
		get { return this.packageTemplateId; }
	}

	public BuildInfo BuildInfo
	{
		get { return BuildInfo.A(); }
	}

	/// <summary>
	/// Selects the package of the saved settings for this build target and takes its game
	/// settings.
	/// </summary>
	public void SelectSavedApplicationArguments()
	{
		string packageId = Logger.Param("-package");
		if (string.IsNullOrEmpty(packageId))
		{
			packageId = Logger.GetArguments().BsSelectedPackage;
		}
		if (string.IsNullOrEmpty(packageId))
		{
			Logger.Error(LogCat.BUILD, "no package selected in the app config");
			return;
		}
		this.packageTemplateId = packageId;
		this.Package = AppConfigStore.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Logger.GetBuildTarget(), packageId);
		if (this.Package == null)
		{
			Logger.Error(LogCat.BUILD, "package " + packageId + " is not configured for " + Logger.GetBuildTarget());
			return;
		}
		this.GameSettings = this.Package.GameSettings;
		if (this.GameSettings != null)
		{
			this.GameId = this.GameSettings.GameId;
		}
	}

	public override void OnEnter()
	{
		if (this.GameSettings == null)
		{
			this.SelectSavedApplicationArguments();
		}
		base.OnEnter();
	}

	/// <summary>
	/// Whether a package is selected, so the servers are known.
	/// </summary>
	public bool ag()
	{
		return this.Package != null || !string.IsNullOrEmpty(Logger.Param("-server"));
	}

	/// <summary>
	/// The game server addresses, in the order they are tried.
	/// </summary>
	public string[] af()
	{
		string server = Logger.Param("-server");
		if (!string.IsNullOrEmpty(server))
		{
			return new string[] { server };
		}
		if (this.Package == null || this.Package.Servers == null || this.Package.Servers.Length == 0)
		{
			return new string[0];
		}
		int index = Math.Max(0, Math.Min(Logger.GetSettings().GsServer, this.Package.Servers.Length - 1));
		string urls = this.Package.Servers[index].UrlList ?? string.Empty;
		return urls.Split(new char[] { ',', ';', ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// The server address for a connection attempt: attempts go round the addresses.
	/// </summary>
	public string GsServerHandle(int attempt)
	{
		string[] servers = this.af();
		if (servers.Length == 0)
		{
			Logger.Error(LogCat.NETWORK, "no game server configured");
			return null;
		}
		return servers[Math.Abs(attempt) % servers.Length];
	}

	public string b(int attempt)
	{
		return this.GsServerHandle(attempt);
	}

	/// <summary>
	/// The value of the key: the command-line parameter "-KEY", else the package's build constant
	/// with that id that applies to every build; empty when neither is set.
	/// </summary>
	public string GetValue(GameArgumentKey key)
	{
		string value = Logger.Param("-" + key);
		if (value == null && this.Package != null && this.Package.BuildConstants != null)
		{
			XmlBuildConstant constant = this.Package.BuildConstants.FirstOrDefault(c => c.Id == key.ToString() && c.Condition == XmlBuildConstant.ECondition.ALWAYS);
			value = constant != null ? constant.Value : null;
		}
		return value ?? string.Empty;
	}
}
