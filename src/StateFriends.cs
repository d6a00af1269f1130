using Client;
using Game2;
using Data.Models;
using i;
using UnityEngine;

public class StateFriends : State
{
	// public
	public bool Active;
	public bool FriendListUpdated;
	public string FriendName;
	
	// constructor
	public StateFriends()
	{
		
	}

	// when a child has been linked
	public override void OnNodeReceived(ControlNode child)
	{
		base.OnNodeReceived(child);

		if (child is StateNetworkTransfer) {
			StateNetworkTransfer StateNetworkTransfer = child as StateNetworkTransfer;
			if (StateNetworkTransfer != null) {
				// handle result
				HandleTransfer(StateNetworkTransfer);
			}
		} else if (child is StateError) {
			Close();
		} else if (child is StateMessage) {
			Close();
		}
	}

	// when this state is closed
	public override void OnReset()
	{
		base.OnReset();

		FriendName = null;
	}

	// when this state is opened
	public override void OnActivate()
	{
		base.OnActivate();

		// enter modal state
		IsModal = true;

		// Without a name from BeginAddFriend or BeginRemoveFriend there is nothing to send, so the
		// state closes at once.
		if (string.IsNullOrEmpty(FriendName)) {
			Close();
		} else {

			// check if friend exists
			FriendRequest FriendRequest = new FriendRequest(this, FriendName, Active);
			State.GetService<StateNetworkTransfer>().AddCommand(FriendRequest);

			// The private friend group is only fetched when adding, so the new friend can be
			// shown; removals edit the local list instead.
			if (Active) {
				// ensure we have friends to display
				FriendGroup Group = new FriendGroup(this, FriendGroup.GroupType.PRIVATE);
				State.GetService<StateNetworkTransfer>().AddCommand(Group);
			}

			// open the network transfer
			OpenChild<StateNetworkTransfer>();
		}
	}

	// handle the network results
	public void HandleTransfer(StateNetworkTransfer StateNetworkTransfer)
	{
		if (StateNetworkTransfer != null && !StateNetworkTransfer.HadError) {
			// get network results
			FriendGroup FriendGroup = StateNetworkTransfer.FindCommand<FriendGroup>();

			if (FriendGroup != null && !FriendGroup.IsErrorState()) {

				// friends
				if (State.GetService<StateGameMenuFriendDuel>().Groups == null) {
					State.GetService<StateGameMenuFriendDuel>().OnNetworkTransfer(FriendGroup);
				} else {
					// only update the friends
					State.GetService<StateGameMenuFriendDuel>().Friends = FriendGroup.Response;
				}
			}


			FriendRequest FriendRequest = StateNetworkTransfer.FindCommand<FriendRequest>();

			if (FriendRequest != null && !FriendRequest.IsErrorState()) {
				FriendListUpdated = false;
				if (FriendRequest.Success) {
					// The error child is opened without closing this state; the state closes when
					// that child reports back through OnNodeReceived.
					if (FriendRequest.AlreadyInList) {
						// display toast message "already added"
						StateError StateError = OpenChild<StateError>();
						StateError.Text.Text = Localizer.Translate("StateFriends.AlreadyFriends");
						return;
					} else {
						UpdateFriendList(true);
					}
				} else if (!FriendRequest.Success) {
					UpdateFriendList(false);
				}
			}
		}

		// close this state
		Close();
	}
	
	// update friend list
	public void UpdateFriendList(bool Active)
	{
		if (!Active) {
			// get local friend
			FriendGroup.FriendEntry Friend = State.GetService<StateGameMenuFriendDuel>().Friends.Find(OnFriendPredicate);
			if (Friend != null) {
				State.GetService<StateGameMenuFriendDuel>().Friends.Remove(Friend);
			}
		}
		
		// yes, we have updated the list of all friends
		FriendListUpdated = true;
	}

	/// <summary>
	/// Call before opening the state; OnActivate reads FriendName and Active, and OnReset clears
	/// the name.
	/// </summary>
	public void BeginAddFriend(string FriendName)
	{
		this.FriendName = FriendName;
		Active = true;
	}

	public void BeginRemoveFriend(string FriendName)
	{
		this.FriendName = FriendName;
		Active = false;
	}

	private bool OnFriendPredicate(FriendGroup.FriendEntry Friend)
	{
		// the friend is named by its nickname
		return Friend.nick == FriendName;
	}
}
