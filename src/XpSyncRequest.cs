using i;

/// <summary>"xpsync": tells the server the player's experience level.</summary>
public class XpSyncRequest : INetworkRequest
{
	public XpSyncRequest(State state, int level) : base(state, "xpsync")
	{
		this.AddParameter("level", level);
	}
}
