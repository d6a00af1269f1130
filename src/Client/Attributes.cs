namespace Client
{
	public static class ArrayExtensions
	{
		public static bool ContainsTarget(this MagicBuildTarget[] targets, MagicBuildTarget target)
		{
			bool result;
			// This is a linear scan, and a null array throws.
			foreach (MagicBuildTarget magicBuildTarget in targets)
			{
				if (magicBuildTarget == target)
				{
					result = true;
					return result;
				}
			}
			result = false;
			return result;
		}
	}
}

[ObfuscatorSkipProperties, ObfuscatorSkipFields, ObfuscatorSkipType]
public class OptionalField : System.Attribute
{
	/// <summary>
	/// These platforms are kept exactly as they were passed, and an empty list is allowed.
	/// </summary>
	public MagicPlatform[] Platforms;

	public OptionalField(params MagicPlatform[] platforms)
	{
		this.Platforms = platforms;
	}
}
