namespace K
{
	/// <summary>
	/// A step run once the bundles of a loading phase are in: true when it is done, false to cancel.
	/// </summary>
	public delegate bool PostLoadingAction();
}
