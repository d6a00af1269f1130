/*
 * Keeps the selected profile name and a set of editor toggles in a sectioned settings file through
 * BuildConfigFile. The constructor reads them from [general] and [toggle] unless append is true,
 * and Save rewrites the file with exactly these keys.
 */
namespace BuildConfiguration
{
	public class ProjectSettings
	{
		/// <summary>
		/// Read back with its case kept, since BuildConfigFile upper-cases only section and key
		/// names.
		/// </summary>
		public string selectedProfile;

        public bool IsBuildToggled;

        public bool ShowChangedBundles;

        public bool ShowLoading;

        public bool ShowPlatform;

        public bool ShowGui;

        public bool ShowLogCategories;

        public bool ShowRuntimeFlags;

        public bool ShowBuildSettings;

        public bool ShowGameSettings;

        public bool ShowBuildSceneOptimizations;

        public bool ShowBuildDevOptions;

        public bool ShowTeamCityConfigs;

        private string settingsPath;

		/// <summary>
		/// With append nothing is read and every toggle stays false; a key absent from the file
		/// also reads as false, and a missing selectedprofile reads as null.
		/// </summary>
		public ProjectSettings(string path, bool append = false)
		{
			this.settingsPath = path;
			if (append)
			{
				return;
			}
			BuildConfigFile config = new BuildConfigFile(path, false);
			this.selectedProfile = config.GetValue("general", "selectedprofile");
			this.IsBuildToggled = config.GetBool("toggle", "build");
			this.ShowChangedBundles = config.GetBool("toggle", "changedbundles");
			this.ShowLoading = config.GetBool("toggle", "loading");
			this.ShowPlatform = config.GetBool("toggle", "platform");
			this.ShowGui = config.GetBool("toggle", "gui");
			this.ShowLogCategories = config.GetBool("toggle", "logcategories");
			this.ShowRuntimeFlags = config.GetBool("toggle", "runtimeflags");
			this.ShowBuildSettings = config.GetBool("toggle", "buildsettings");
			this.ShowGameSettings = config.GetBool("toggle", "gamesettings");
			this.ShowBuildSceneOptimizations = config.GetBool("toggle", "buildsceneoptimizations");
			this.ShowBuildDevOptions = config.GetBool("toggle", "builddevoptions");
			this.ShowTeamCityConfigs = config.GetBool("toggle", "showteamcityconfigs");
		}

		public void Save()
		{
			// append true skips reading, so the file is replaced with just these thirteen values;
			// a null selectedProfile is left out by SaveToFile.
			BuildConfigFile config = new BuildConfigFile(this.settingsPath, true);
			config.SetValue("general", "selectedprofile", this.selectedProfile);
			config.SetValue("toggle", "build", this.IsBuildToggled);
			config.SetValue("toggle", "changedbundles", this.ShowChangedBundles);
			config.SetValue("toggle", "loading", this.ShowLoading);
			config.SetValue("toggle", "platform", this.ShowPlatform);
			config.SetValue("toggle", "gui", this.ShowGui);
			config.SetValue("toggle", "logcategories", this.ShowLogCategories);
			config.SetValue("toggle", "runtimeflags", this.ShowRuntimeFlags);
			config.SetValue("toggle", "buildsettings", this.ShowBuildSettings);
			config.SetValue("toggle", "gamesettings", this.ShowGameSettings);
			config.SetValue("toggle", "buildsceneoptimizations", this.ShowBuildSceneOptimizations);
			config.SetValue("toggle", "builddevoptions", this.ShowBuildDevOptions);
			config.SetValue("toggle", "showteamcityconfigs", this.ShowTeamCityConfigs);
			config.Save();
		}
	}
}
