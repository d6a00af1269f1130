/*
 * Sends a "stats_diga" request with "data" and "edition" parameters; its handler returns e()
 * unchanged.
 */
using i;

namespace Game2
{
	public class StatsDigaRequest : INetworkRequest
	{
		public StatsDigaRequest(State guiState, string data, string edition) : base(guiState, "stats_diga")
		{
			base.A("data", data);
			base.A("edition", edition);
		}

		public override bool A()
		{
			return this.e();
		}
	}
}
