namespace Signals
{
	/// <summary>
	/// Limits the distance between an anchor on each instrument: at least the level (Lower) or at
	/// most the level (Upper).
	/// </summary>
	public class LegRule : IRuleItem
	{
		public enum LegMode
		{
			Lower,
			Upper
		}

		public Instrument First { get; private set; }
		public Instrument Second { get; private set; }
		public Series FirstAnchor;
		public Series SecondAnchor;
		public LegMode Mode;
		public double Level;

		public LegRule(Instrument first, Instrument second, Series firstAnchor, Series secondAnchor)
		{
			First = first;
			Second = second;
			FirstAnchor = firstAnchor;
			SecondAnchor = secondAnchor;
			Level = (secondAnchor - firstAnchor).Length();
		}

		public void SetMode(LegMode mode)
		{
			Mode = mode;
		}

		public void SetLevel(double level)
		{
			Level = level;
		}
	}
}
