namespace Client
{
	/// <summary>The edition of the game that is running.</summary>
	public class GameVersionManager : State
	{
		/// <summary>The selected edition's data, or null before one is selected.</summary>
		public XmlGameEdition EditionData
		{
			get { return State.Get<GameArgumentsBase>().Edition as XmlGameEdition; }
		}
	}
}
