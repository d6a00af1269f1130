using System.Collections.Generic;
using Game2;

/// <summary>
/// Reloads one of the player's friend groups (GroupType) from the server; when the transfer is
/// done, Data holds its members and the state closes, so its parent can show them.
/// </summary>
public class StateEditGroup : State
{
	public FriendGroup.GroupType GroupType;

	public List<FriendGroup.FriendEntry> Data = new List<FriendGroup.FriendEntry>();

	public override void OnActivate()
	{
		base.OnActivate();
		IsModal = true;
		State.GetService<StateNetworkTransfer>().AddCommand(new FriendGroup(this, GroupType));
		OpenChild<StateNetworkTransfer>();
	}

	public override void OnNodeReceived(ControlNode child)
	{
		base.OnNodeReceived(child);
		StateNetworkTransfer transfer = child as StateNetworkTransfer;
		if (transfer == null)
		{
			return;
		}
		if (!transfer.HadError)
		{
			FriendGroup group = transfer.FindCommand<FriendGroup>();
			if (group != null)
			{
				Data = group.Response;
			}
		}
		Close();
	}
}
