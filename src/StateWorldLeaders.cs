using UnityEngine;
using System.Collections.Generic;

public class StateWorldLeaders : State
{
	public Data.Models.WorldLeadersCommand.ChasingPackEntry Leader;
	public List<Data.Models.WorldLeadersCommand.ChasingPackEntry> ChasingPack = new List<Data.Models.WorldLeadersCommand.ChasingPackEntry>();

	public StateWorldLeaders ()
	{
	}
	
	public bool HasData 
	{
		get { return Leader != null; }
	}
	
	public override void OnStateResult (ControlNode o)
	{
		base.OnStateResult (o);
		if (o is StateNetworkTransfer)
		{
			StateNetworkTransfer state = o as StateNetworkTransfer;
			ReadLeaderResponse (this, state);
		}
		b ();
	}
	
	public override void OnEnter ()
	{
		base.OnEnter ();

		global::i.INetworkRequest command = CreateLeaderRequest ();
		if (command == null) {
			b ();
			return;
		}

		//send command
		State.ar<StateNetworkTransfer>().AddCommand(command);
		aK<StateNetworkTransfer>();
	}
	
	/// <summary>
	/// Creates the data request. Default profiles and already loaded data issue no request.
	/// </summary>
	/// <returns>The network request commands, respectively <c>null</c> if no commands should be issued.</returns>
	public global::i.INetworkRequest CreateLeaderRequest ()
	{
		// Default profiles and data already loaded send no request; the state then closes without
		// a transfer.
		if (State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile) {
			return null;
		}
		if (HasData) {
			return null;
		}
		return new Data.Models.WorldLeadersCommand ();
	}

	/// <summary>
	/// Leaders World response handler
	/// </summary>
	/// <param name="state">State.</param>
	/// <param name="networkTransfer">Network transfer.</param>
	public void ReadLeaderResponse (State state, StateNetworkTransfer networkTransfer)
	{
		//Check if this transfer is of our interest
		if (networkTransfer == null || networkTransfer.Parent != state) {
			return;
		}

		if (networkTransfer.HadError) {
			return;
		}

		Data.Models.WorldLeadersCommand command = networkTransfer.FindCommand<Data.Models.WorldLeadersCommand>();
		if (command != null)
		{
			if (!command.e())
			{
				// Leader is replaced before the check, so an empty result still counts as loaded
				// data and is not requested again.
				Leader = new Data.Models.WorldLeadersCommand.ChasingPackEntry();
				ChasingPack.Clear();
				if(command.asM.Count == 0) {
					b ();
					return;
				}
				
				// The first entry is the leader; the rest of the list becomes the chasing pack.
				Leader = command.asM[0];
				command.asM.RemoveAt(0);
				ChasingPack = command.asM;
			}
		}
	}
}
