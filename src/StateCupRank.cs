/*
 * Fetches the current player's cup ranks once per nickname and caches them in this state object.
 * OnEnter either reuses a cached CupContainer or queues a player rank request and a global rank
 * request on the shared StateNetworkTransfer, then adds that transfer as a child. The transfer's
 * result arrives in OnStateResult, which stores the ranks and switches out. CurrentCupContainer
 * holds the outcome and stays null when nothing was fetched.
 */
using System.Collections.Generic;

using Magic.Gui.Unity.Controls;
using Magic_Application;

using Data.Models;
using Game2;

public class StateCupRank : State
{
	public CupContainer CurrentCupContainer;
	protected Dictionary<string, CupContainer> cupContainers = new Dictionary<string, CupContainer>();

    public StateCupRank()
    {
    }

    public override void OnStateResult(ControlNode node)
	{
		base.OnStateResult(node);

		if(node is StateNetworkTransfer)
		{
			StateNetworkTransfer stateNetworkTransfer = node as StateNetworkTransfer;
			this.StoreCupRanks(stateNetworkTransfer);
		}

		this.SwitchOut();
	}

	public override void OnEnter()
	{		
		base.OnEnter();
		
		this.CurrentCupContainer = null;

		string nickname = GetManager<ProfileManager>().CurrentProfile.Player.Nickname;
		if(this.cupContainers.ContainsKey(nickname) == true)
		{
			this.CurrentCupContainer = this.cupContainers[nickname];
			this.SwitchOut();
			return;
		}

		// BuildRequests returns null for the default profile, so no transfer runs and
		// CurrentCupContainer stays null.
		List<i.INetworkRequest> batchNetworkNodeList = this.BuildRequests();
		if(batchNetworkNodeList == null)
		{
			this.SwitchOut();
			return;
		}

		GetManager<StateNetworkTransfer>().AddCommands(batchNetworkNodeList);
		
		this.AddState<StateNetworkTransfer>();
	}
	
	public List<i.INetworkRequest> BuildRequests()
	{
	    if(GetManager<ProfileManager>().CurrentProfile.IsDefaultProfile == true)
		{
			return null;
		}
		
		List<i.INetworkRequest> batchNetworkNodeList = new List<i.INetworkRequest>();

		string nickname = GetManager<ProfileManager>().CurrentProfile.Player.Nickname;
		batchNetworkNodeList.Add(new PlayerCupRankRequest(this, nickname));
		batchNetworkNodeList.Add(new GlobalCupRankRequest(this, nickname));

	    return batchNetworkNodeList;
	}
	
	public void StoreCupRanks(StateNetworkTransfer stateNetworkTransfer)
	{
		// After a transfer error nothing is cached, so the next entry tries again. A request that
		// failed on its own just leaves its score null in the container.
		if(stateNetworkTransfer.HadError)
		{
			return;
		}

		CupContainer cupContainer = new CupContainer();
		
		PlayerCupRankRequest cups = stateNetworkTransfer.FindCommand<PlayerCupRankRequest>();
		if(cups != null && cups.HasFailed() == false)
		{
			cupContainer.PlayerRank = new CupScore(cups.Points, cups.Position);
		}

		GlobalCupRankRequest cupDivision = stateNetworkTransfer.FindCommand<GlobalCupRankRequest>();
		if(cupDivision != null && cupDivision.HasFailed() == false)
		{
			cupContainer.GlobalRank = new CupScore(cupDivision.Points, cupDivision.Position);
		}
		
		// Dictionary.Add throws on a nickname already present, and OnEnter sends requests only for
		// a nickname not yet cached.
		this.cupContainers.Add(GetManager<ProfileManager>().CurrentProfile.Player.Nickname, cupContainer);

		this.CurrentCupContainer = cupContainer;
	}
	
	public class CupContainer
	{
		public CupScore PlayerRank;
		public CupScore GlobalRank;
	}
	
	public class CupScore
	{
		public int Points;
		public int Position;
		public int mRank => Position;
		
		public CupScore(int points, int position)
		{
			this.Points = points;
			this.Position = position;
		}
	}
}
