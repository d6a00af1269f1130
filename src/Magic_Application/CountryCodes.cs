namespace Magic_Application
{
	/// <summary>ISO 3166 alpha-2 country codes with a meaning of their own.</summary>
	public static class CountryCodes
	{
		/// <summary>The user-assigned code "XX": no country known, so no locale applies.</summary>
		public const string ISO2_NoLocale = "XX";
	}
}
