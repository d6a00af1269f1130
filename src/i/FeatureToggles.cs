namespace i
{
	/// <summary>
	/// The flag that files importing this namespace name without RuntimeFlags.
	/// </summary>
	public static class FeatureToggles
	{
		public const RuntimeFlags.FeatureToggles ENABLE_IAB_SKIP = RuntimeFlags.FeatureToggles.ENABLE_IAB_SKIP;
	}
}
