namespace JetBrains.Annotations
{
	/// <summary>What an assertion method's marked parameter must be for execution to go on.</summary>
	public enum AssertionConditionType
	{
		IS_TRUE,
		IS_FALSE,
		IS_NULL,
		IS_NOT_NULL
	}
}
