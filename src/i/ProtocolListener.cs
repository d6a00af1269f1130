namespace i
{
	/// <summary>
	/// Hands what a protocol client receives to the state that opened it: answered commands to its
	/// command hooks, connection events and server errors to its message hooks.
	/// </summary>
	public class ProtocolListener
	{
		private readonly State state;

		public ProtocolListener(State state)
		{
			this.state = state;
		}

		public void OnCommand(INetworkRequest command)
		{
			if (this.state != null)
			{
				this.state.A((object)command);
				this.state.OnMessageReceived(command);
			}
		}

		public void OnMessage(object message)
		{
			if (this.state != null)
			{
				this.state.A(message, false, false);
			}
		}
	}
}
