namespace Signals
{
	/// <summary>
	/// Keeps the relative rotation of two instruments fixed.
	/// </summary>
	public class PairLink : IRuleItem
	{
		public Instrument First { get; private set; }
		public Instrument Second { get; private set; }

		public PairLink(Instrument first, Instrument second)
		{
			First = first;
			Second = second;
		}
	}
}
