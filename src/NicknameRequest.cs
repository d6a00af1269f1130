using i;

/// <summary>"createnickname": a free nickname the server proposes (result 0).</summary>
public class NicknameRequest : INetworkRequest
{
	public string Nick;

	public NicknameRequest(State state) : base(state, "createnickname")
	{
	}

	public bool HasFailed()
	{
		return this.HasError() || string.IsNullOrEmpty(this.Nick);
	}

	public override bool ReadResponse()
	{
		if (this.HasError())
		{
			return false;
		}
		this.ReadResult(0, out this.Nick);
		return true;
	}
}
