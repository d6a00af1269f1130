namespace Signals
{
	/// <summary>
	/// Keeps the anchor on the second instrument on the line through the first anchor.
	/// </summary>
	public class SpreadRule : IRuleItem
	{
		public Instrument First { get; private set; }
		public Instrument Second { get; private set; }
		public Series FirstAnchor;
		public Series SecondAnchor;

		public SpreadRule(Instrument first, Instrument second, Series firstAnchor, Series secondAnchor)
		{
			First = first;
			Second = second;
			FirstAnchor = firstAnchor;
			SecondAnchor = secondAnchor;
		}
	}
}
