using i;

namespace Data.Models
{
	/// <summary>"edition": tells the server which edition (app) the player plays. No results.</summary>
	public class EditionCommand : INetworkRequest
	{
		public EditionCommand(State state, string edition) : base(state, "edition")
		{
			this.AddParameter("edition", edition);
		}
	}
}
