using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.User;

/// <summary>
/// Activates the tracks that unlock over time: a track whose entry in the race calendar is
/// enabled and has started (server time) is added to the inventory, so it counts as owned.
/// Runs over TracksToTest, then closes and so reports back to the state that entered it.
/// </summary>
public class StateGameMenuActivateTracks : State
{
	public enum ActivationResult
	{
		RESULT_NONE,
		RESULT_TRACK_ACTIVE,
		RESULT_TRACK_INACTIVE
	}

	/// <summary>Names of the tracks to check on the next entry.</summary>
	public List<string> TracksToTest = new List<string>();

	/// <summary>Seconds a calendar answer stays current; after that the calendar is asked for again.</summary>
	public const double CalendarLifetime = 900.0;

	private double lastCalendar;

	/// <summary>
	/// Realtime stamp of the last calendar answer while it is current; 0 while none has come and
	/// once CalendarLifetime has passed since it came, so the calendar is due again.
	/// </summary>
	public double RealtimeSinceLastCalendar
	{
		get { return lastCalendar > 0.0 && UnityEngine.Time.realtimeSinceStartup - lastCalendar < CalendarLifetime ? lastCalendar : 0.0; }
		set { lastCalendar = value; }
	}

	/// <summary>Names of the tracks activated by the last run.</summary>
	public List<string> ActivatedTracks = new List<string>();

	/// <summary>True when the calendar entry is enabled and has started.</summary>
	public bool IsActivated(XmlTrackActivatorEntry entry)
	{
		if (entry == null || !entry.IsEnabled)
		{
			return false;
		}
		StateServerTimeManager time = State.Get<StateServerTimeManager>();
		DateTime now = time.Received ? time.CurrentServerTimeUtc : DateTime.UtcNow;
		return entry.StartDateUtc <= now;
	}

	/// <summary>
	/// Adds the track to the inventory when it unlocks over time and one of its calendar entries is
	/// activated; a premium track is only ever bought.
	/// </summary>
	public ActivationResult ActivateTrack(string track)
	{
		XmlAppTrack appTrack = State.Get<GameArgumentsBase>().Edition.GetTracks().Find(t => t.Name == track);
		if (appTrack == null || !appTrack.Setting.IsUnlockedOverTime())
		{
			return ActivationResult.RESULT_TRACK_INACTIVE;
		}
		int trackId = State.Get<GameArgumentsBase>().GetTrackIdByName(track);
		XmlTrackActivator calendar = State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded();
		IEnumerable<XmlTrackActivatorEntry> entries = calendar != null && calendar.Tracks != null ? calendar.Tracks : new XmlTrackActivatorEntry[0];
		if (!entries.Any(e => e.TrackId == trackId && IsActivated(e)))
		{
			return ActivationResult.RESULT_TRACK_INACTIVE;
		}
		if (((XmlGameEdition)State.Get<GameArgumentsBase>().Edition).InAppBilling)
		{
			Game2.InAppInventory inventory = State.Get<Game>().IabManager.Inventory;
			if (inventory.GetItems().Get(track) <= 0)
			{
				inventory.TransferItem("freeTrack", 0, track, 1, true);
			}
		}
		return ActivationResult.RESULT_TRACK_ACTIVE;
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		ActivatedTracks.Clear();
		foreach (string track in TracksToTest)
		{
			if (ActivateTrack(track) == ActivationResult.RESULT_TRACK_ACTIVE)
			{
				ActivatedTracks.Add(track);
			}
		}
		TracksToTest = new List<string>();
		Close();
	}
}
