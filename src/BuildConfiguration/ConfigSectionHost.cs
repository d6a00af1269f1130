namespace BuildConfiguration
{
	/// <summary>The app config's sections under the names the build tools use.</summary>
	public static class ConfigSectionHost
	{
		public static T A<T>() where T : XmlSection { return AppConfigStore.GetSection<T>(); }

		public static void A<T>(T section) where T : XmlSection { AppConfigStore.SaveSection(section); }
	}
}
