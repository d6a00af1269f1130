/*
 * Sends an "errorproducer" request, with an "errorcode" parameter only when one is given; unlike
 * the delete and create handlers, its handler returns e() itself.
 */
using i;

namespace Game2
{
	public class ErrorProducerRequest : INetworkRequest
	{
		public ErrorProducerRequest(State guiState) : base(guiState, "errorproducer")
		{
		}

		public ErrorProducerRequest(State guiState, int errorCode) : base(guiState, "errorproducer")
		{
			base.A("errorcode", errorCode);
		}

		public override bool A()
		{
			return this.e();
		}
	}
}
