namespace Client
{
	/// <summary>
	/// Member scope an obfuscation rule applies to.
	/// </summary>
	public enum ej
	{
		ALL,
		PRIVATE,
		PROTECTED,
		PUBLIC
	}
}
