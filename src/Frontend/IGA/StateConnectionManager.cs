namespace Frontend.IGA
{
	/// <summary>
	/// The application's connection service: entered under the root for the whole run; when it is
	/// left (the application shuts down) it closes every open game server connection.
	/// </summary>
	public class StateConnectionManager : State
	{
		public override void OnExit()
		{
			J.ProtocolClient.CloseAll();
			base.OnExit();
		}
	}
}
