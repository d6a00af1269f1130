/// <summary>
/// The user config manager's members under the names its callers use.
/// </summary>
public partial class UserConfigManager
{
	/// <summary>
	/// Loads the saved user config now (or takes the app config's default) and keeps it, so
	/// entering the manager later does not reload over changes made in the meantime.
	/// </summary>
	public void SelectDefaultUserConfig()
	{
		InitConfig();
		DisableAutoLoad();
	}

	/// <summary>Marks the config as changed in memory: it is kept (not reloaded) and saved on exit.</summary>
	public void Dirty() { DisableAutoLoad(); }

	public void Save() { SaveConfig(); }

	public void aM() { SaveConfig(); }

	public void SaveDelayed() { SaveConfig(); }

	public void BackupConfig() { SaveConfig(); }
}
