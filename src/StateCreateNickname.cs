/*
 * Sends one NicknameRequest through StateSendSessionless and keeps the returned name in Nick.
 * OnEnter clears Nick first, and ProcessCommand completes the request either way, so Nick stays
 * null when the request fails or another node arrives.
 */
using Data.Models;

public class StateCreateNickname : StateSendSessionless
{
	public string Nick;

    // #### Control
    
    public StateCreateNickname()
    {
    }

    public override StateSendSessionless.RequestMode GetRequestMode()
    {
		return StateSendSessionless.RequestMode.Standard;
    }
    
    protected override void ProcessCommand(i.INetworkRequest networkNode)
	{
		NicknameRequest n = networkNode as NicknameRequest;
		
		if(n == null || n.HasFailed() == true)
		{
			this.CompleteRequest();
			return;
		}
		
		this.Nick = n.Nick;
		this.CompleteRequest();
    }
    
	public override void OnEnter()
    {
		base.OnEnter();
		
		this.Nick = null;

		NicknameRequest networkNode = new NicknameRequest(this);
		this.AddCommand(networkNode);

		this.SendRequest();
    }
}
