namespace Signals
{
	/// <summary>
	/// A constraint between two instruments that an engine holds.
	/// </summary>
	public interface IRuleItem
	{
	}
}
