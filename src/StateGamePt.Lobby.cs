/*
 * Drives the lobby from the button callbacks that OnEnter wires after loading the layout. The
 * duration and track buttons cycle values saved in the user config and redraw. Create and delete
 * queue a request on the shared StateNetworkTransfer state before opening it. OnChildResult then
 * checks which request the finished transfer carries: a successful group creation leads straight
 * into the tournament request, and the other results update the pending list and save it. The
 * fields creatingGroup, creatingId and deletingId carry values from a click to its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client;
using Game2;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// The team race lobby the mode selection opens: names a group, picks duration and track, creates
/// the group and its private tournament starting now, and deletes the player's running ones. Each
/// created tournament is kept in the offline profile (PendingPts), and the game's reminder checks
/// them every 30 s while any is pending.
/// </summary>
public partial class StateGamePt
{
	public Button ButtonBack;
	public Button ButtonCreate;
	public Button ButtonDelete;
	public Button ButtonDuration;
	public Button ButtonTrack;
	public TextInput TextInputGroupName;
	public Label LabelTournaments;

	private string creatingGroup;
	private int creatingId;
	private int deletingId;

	private XmlGameUserConfig LobbyConfig
	{
		get { return (XmlGameUserConfig)State.GetState<UserConfigManager>().Config; }
	}

	private List<XmlGameOfflineProfile.PendingPt> PendingPts
	{
		get { return ((XmlGameOfflineProfile)State.GetState<OfflineProfileManager>().CurrentProfile).PendingPts; }
	}

	public override void OnEnter()
	{
		base.OnEnter();
		GuiReader.LoadState(this, "StateGamePt", null);
		ButtonBack.ClickCallback = b => Close();
		ButtonCreate.ClickCallback = OnCreateClicked;
		ButtonDelete.ClickCallback = OnDeleteClicked;
		ButtonDuration.ClickCallback = OnDurationClicked;
		ButtonTrack.ClickCallback = OnTrackClicked;
		List<XmlAppTrack> tracks = State.GetState<GameArgumentsBase>().Edition.GetTracks();
		// A saved track id that the current edition does not list falls back to the edition's
		// first track, which assumes the edition has at least one track.
		if (!tracks.Exists(t => t.Id == LobbyConfig.PtCreateSelectedTrackId))
		{
			LobbyConfig.PtCreateSelectedTrackId = tracks[0].Id;
		}
		ShowSettings();
	}

	private void ShowSettings()
	{
		// The duration value is divided by 60 to show minutes, so a value of 1800 shows as 30.
		ButtonDuration.SetText(Localizer.Get("StateGamePt.Duration").Replace("%min%", ((int)LobbyConfig.PtCreateSeletedDuration / 60).ToString()));
		ButtonTrack.SetText(Localizer.Get(State.GetState<GameArgumentsBase>().GetTrackNameById(LobbyConfig.PtCreateSelectedTrackId)));
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		// StartTimestamp holds milliseconds since the Unix epoch in UTC, as OnChildResult writes
		// it, and is shown in local time in the short "g" format.
		LabelTournaments.SetText(string.Join("\n", PendingPts.Select(pt => Localizer.Get("StateGamePt.Pending")
			.Replace("%name%", pt.GroupName)
			.Replace("%start%", epoch.AddMilliseconds(pt.StartTimestamp).ToLocalTime().ToString("g"))
			.Replace("%min%", (pt.Duration / 60).ToString()))));
		ButtonDelete.Visible = PendingPts.Count > 0;
	}

	private void OnDurationClicked(Button button)
	{
		Array durations = Enum.GetValues(typeof(CreatePrivateTournamentRequest.Duration));
		// Steps to the next enum value and wraps after the last one. A saved value that is not
		// among them gives IndexOf -1, so the first value is chosen.
		int next = (Array.IndexOf(durations, LobbyConfig.PtCreateSeletedDuration) + 1) % durations.Length;
		LobbyConfig.PtCreateSeletedDuration = (CreatePrivateTournamentRequest.Duration)durations.GetValue(next);
		ShowSettings();
	}

	private void OnTrackClicked(Button button)
	{
		List<XmlAppTrack> tracks = State.GetState<GameArgumentsBase>().Edition.GetTracks();
		// Cycles the edition's tracks the same way: the last track wraps to index 0, and an
		// unknown id (FindIndex -1) also lands on 0.
		int next = (tracks.FindIndex(t => t.Id == LobbyConfig.PtCreateSelectedTrackId) + 1) % tracks.Count;
		LobbyConfig.PtCreateSelectedTrackId = tracks[next].Id;
		ShowSettings();
	}

	private void OnCreateClicked(Button button)
	{
		// A name of only blanks sends nothing. The trimmed name is kept for OnChildResult, which
		// matches it against the pending list and records it.
		creatingGroup = TextInputGroupName.Text.Trim();
		if (creatingGroup.Length == 0)
		{
			return;
		}
		State.GetState<StateNetworkTransfer>().AddCommand(new CreateGroupRequest(this, creatingGroup));
		AddState<StateNetworkTransfer>();
	}

	private void OnDeleteClicked(Button button)
	{
		// Deletes only the first pending tournament. The button is shown only while the list is
		// non-empty, so index 0 exists.
		deletingId = PendingPts[0].Id;
		State.GetState<StateNetworkTransfer>().AddCommand(new DeletePrivateTournamentRequest(this, deletingId));
		AddState<StateNetworkTransfer>();
	}

	public override void OnChildResult(ControlNode child)
	{
		base.OnChildResult(child);
		StateNetworkTransfer transfer = child as StateNetworkTransfer;
		// A failed transfer or any other child leaves the profile unchanged, and the pending list
		// gets an entry only after the tournament request succeeds.
		if (transfer == null || transfer.HadError)
		{
			return;
		}
		CreateGroupRequest group = transfer.FindCommand<CreateGroupRequest>();
		CreatePrivateTournamentRequest created = transfer.FindCommand<CreatePrivateTournamentRequest>();
		if (group != null)
		{
			// An existing group of the player's own keeps its tournament id; a new one's id is the tournament's.
			XmlGameOfflineProfile.PendingPt own = PendingPts.Find(pt => pt.GroupName == creatingGroup);
			// Example: a taken name whose pending entry has id 42 reuses 42, a taken name with no
			// entry of the player's own gives 0 and only a message, and a new group uses GroupId.
			int id = creatingId = group.GroupExists ? (own != null ? own.Id : 0) : group.GroupId;
			if (id == 0)
			{
				LabelTournaments.SetText(Localizer.Get("StateGamePt.GroupTaken").Replace("%name%", creatingGroup));
				return;
			}
			// Carries the chosen settings as one string, such as track=5;weather=1;mode= followed
			// by the mode as text.
			string properties = "track=" + LobbyConfig.PtCreateSelectedTrackId + ";weather=" + (int)LobbyConfig.PtCreateSelectedWeather + ";mode=" + LobbyConfig.PtCreateSelectedMode;
			// Kept in the config so that the result branch can turn this same moment into the
			// stored UTC timestamp.
			LobbyConfig.PtCreateStartTime = DateTime.Now;
			State.GetState<StateNetworkTransfer>().AddCommand(new CreatePrivateTournamentRequest(this, LobbyConfig.PtCreateStartTime, LobbyConfig.PtCreateSeletedDuration, id, properties));
			AddState<StateNetworkTransfer>();
		}
		else if (created != null)
		{
			int id = creatingId;
			// Removing the id first keeps one entry per tournament when a group of the player's
			// own is created again.
			PendingPts.RemoveAll(pt => pt.Id == id);
			PendingPts.Add(new XmlGameOfflineProfile.PendingPt
			{
				GroupName = creatingGroup,
				Id = id,
				Duration = created.DurationSeconds,
				StartTimestamp = (long)(LobbyConfig.PtCreateStartTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds
			});
			// The profile is written right after each change to the pending list, as the delete
			// branch does too.
			State.GetState<OfflineProfileManager>().UnsafePersistCurrentProfile();
			// The reminder runs while tournaments are pending; switching it on makes its first pass now.
			State.GetState<Game>().CheckPendingPts = true;
			ShowSettings();
		}
		else if (transfer.FindCommand<DeletePrivateTournamentRequest>() != null)
		{
			PendingPts.RemoveAll(pt => pt.Id == deletingId);
			State.GetState<OfflineProfileManager>().UnsafePersistCurrentProfile();
			ShowSettings();
		}
	}
}
