namespace Client
{
	/// <summary>
	/// The connection to the launcher that starts developer builds. The launcher is a host: its
	/// answers come from the plugin host ("Launcher").
	/// </summary>
	public class StateWatchdog : State
	{
		/// <summary>Asks the launcher for the values it started the game with.</summary>
		public class LauncherStub
		{
			/// <summary>The launcher's value for the key, or an empty string.</summary>
			public string GetValueAsString(string key)
			{
				return PluginManager.Send("Launcher", "get", key) ?? string.Empty;
			}

			public string a(string key) { return this.GetValueAsString(key); }
		}

		private readonly LauncherStub stub = new LauncherStub();

		/// <summary>The launcher connection; null unless the launcher started this build.</summary>
		public LauncherStub WatchdogStub
		{
			get { return Logger.GetBuildTarget() == MagicBuildTarget.Dev ? this.stub : null; }
		}
	}
}
