namespace App.Automation
{
	/// <summary>
	/// Reaches the current profile's appearance (see ProfileAppearance).
	/// </summary>
	public static class AppServices
	{
		private static readonly ProfileAppearance appearance = new ProfileAppearance();

		public static ProfileAppearance Current()
		{
			return appearance;
		}

		public static ProfileAppearance GetAvatar()
		{
			return Current();
		}

		public static ProfileAppearance a()
		{
			return Current();
		}
	}
}
