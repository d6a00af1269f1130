namespace i
{
	/// <summary>The connection to the server could not be opened.</summary>
	public class ConnectFailedMessage
	{
	}

	/// <summary>The server closed the connection while an answer was awaited.</summary>
	public class ConnectionClosedMessage
	{
	}

	/// <summary>The connection broke or timed out while an answer was awaited.</summary>
	public class ConnectionError
	{
	}

	/// <summary>The server sent the log-in data of the session.</summary>
	public class LoginSucceededMessage
	{
	}

	/// <summary>The server refused the session (log-in or version), with its code and text.</summary>
	public class ServerErrorMessage
	{
		public ServerErrorMessage(INetworkRequest.ErrorCodes code, string message)
		{
			this.BCI = code;
			this.BCi = message ?? string.Empty;
		}

		public INetworkRequest.ErrorCodes BCI { get; private set; }

		public string BCi { get; private set; }
	}
}
