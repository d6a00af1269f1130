namespace K
{
	/// <summary>Two values kept together; a() is the second.</summary>
	public class Pair<TFirst, TSecond>
	{
		public TFirst First;
		public TSecond Second;

		public Pair(TFirst first, TSecond second)
		{
			First = first;
			Second = second;
		}

		public TSecond a() { return Second; }
	}
}
