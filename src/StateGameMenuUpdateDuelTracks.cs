/*
 * Keeps the profile's duel track list in line with which edition tracks pass the ownership check.
 * On entry, tracks that fail the check but report IsUnlockedOverTime are handed to
 * StateGameMenuActivateTracks. When that state returns, or when there are no such tracks,
 * AfterConfirm adds the passing tracks and removes the others. The list is then sent to the server
 * if it is not already saved online. The sync response marks the list saved and finishes the
 * state.
 */
using Magic;
using System.Collections.Generic;
using Magic.Game.Common.Profile;
using System;
using UnityEngine;
using Data.Models;
using Ghosts;

public class StateGameMenuUpdateDuelTracks : State
{
	private XmlGameEdition m_Edition;
	private XmlProfile m_Profile;

	public override void OnNetworkTransferHandled(ControlNode from)
	{
		base.OnNetworkTransferHandled(from);

		// Returning from the activation state triggers the track list rebuild.
		if (from is StateGameMenuActivateTracks)
		{
			this.AfterConfirm();
		}

		var networkResponse = from as StateNetworkTransfer;
		if (networkResponse != null)
		{
			var responsesYouSaved = networkResponse.ListCommands<PropertySyncRequest>();
			if (responsesYouSaved.Count > 0)
			{
				foreach (var response in responsesYouSaved)
				{
					var profile = State.Get<ProfileManager>().CurrentProfile;
					var values = response.GetPropertiesToSave();
					// Only a sync whose first property is TRACKLIST, compared ignoring case, marks
					// the list as saved online and finishes the state.
					if (values.Count > 0 && values[0].Equals(Property.TRACKLIST.ToString(), StringComparison.CurrentCultureIgnoreCase))
					{
						profile.TrackList.OnlineSaved = true;
						this.Finish();
					}
				}
			}
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();

		m_Edition = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
		m_Profile = State.Get<ProfileManager>().CurrentProfile;


		var tracks = m_Edition.GetTracks();

		var tracksToTest = new List<string>();

		foreach (var track in tracks)
		{
			var isLocked = track.Setting.IsUnlockedOverTime();

			if (CanUseTrack(track))
			{

			}
			else if (isLocked)
			{
				tracksToTest.Add(track.Name);
			}
		}


		if (tracksToTest.Count > 0)
		{
			State.Get<StateGameMenuActivateTracks>().TracksToTest = tracksToTest;
			Enter<StateGameMenuActivateTracks>();
		}
		else
		{
			AfterConfirm();
		}
	}

	/// <summary>
	/// Virtual, so subclasses can replace the ownership rule used both on entry and in
	/// AfterConfirm.
	/// </summary>
	protected virtual Boolean CanUseTrack( XmlAppTrack track )
	{
		return TrackMenuItem.CheckOwnership(track);
	}

	/// <summary>
	/// The list is saved locally before it is sent. Returns true when a sync was queued, in which
	/// case finishing waits for the server response.
	/// </summary>
	private Boolean TrackSendToServer()
	{
		if (!m_Profile.TrackList.OnlineSaved)
		{
			m_Profile.TrackList.Save();
			State.Get<ProfileManager>().SaveConfig();

			State.Get<StateNetworkTransfer>().AddCommand(new PropertySyncRequest(Property.TRACKLIST, m_Profile.TrackList.ToString()));
			Enter<StateNetworkTransfer>();

			return true;
		}

		return false;
	}


	private void AfterConfirm()
	{
		var tracks = m_Edition.GetTracks();

		foreach (var track in tracks)
		{
			if (!CanUseTrack(track))
			{
				if (m_Profile.TrackList.RemoveTrack(track.Id))
				{
					Client.Logger.Add(LogCat.TRACK_ACTIVATION, "removing track from track list: " + track.Name);
				}
			}
			else
			{
				if (m_Profile.TrackList.AddTrack(track.Id))
				{
					Client.Logger.Add(LogCat.TRACK_ACTIVATION, "duel track list, adding track " + track.Name);
				}
			}
		}

		// No sync was needed, so the state finishes immediately.
		if (!this.TrackSendToServer())
		{
			this.Finish();
		}
	}
}
