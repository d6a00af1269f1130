namespace App.Experience
{
	/// <summary>
	/// A snapshot of XpManager at construction. It does not update itself.
	/// </summary>
	public class XpState
	{
		public int Level;

		public float Percent;

		public double CurrentXp;

		public double LevelXpRequired;

		public XpState()
		{
			this.LevelXpRequired = (double)State.ar<XpManager>().XpCostOfCurrentLevel();
			this.CurrentXp = State.ar<XpManager>().XpIntoLevel();
			// A level cost of 0 gives a non-finite Percent.
			this.Percent = (float)(this.CurrentXp / this.LevelXpRequired);
			this.Level = State.ar<XpManager>().CurrentLevel();
		}
	}
}
