using System.Collections.Generic;
using BuildConfiguration;
using UnityEngine;

/// <summary>
/// This class checks for all achievements, if they have been accomplished. A
/// one observes the UI and the jumps and other tricks the skier performs,
/// other achievements only require matching the situation and checking
/// if the requirements are fullfiled.
///
/// During a replay, there is no observing and no checking of
/// achievements.
/// </summary>
public class AchievementObserver : State
{
	/// <summary>
	/// the list of AchievementTri instances
	/// </summary>
	private List<AchievementTri> achievements;

	/// <summary>
	/// Check if this observer is activated.
	/// </summary>
	private bool isObserving;

	/// <summary>
	/// The race mode, used to detect replays.
	/// </summary>
	private ModeGameRace raceMode;

	/// <summary>
	/// Gets the achievement class instances.
	/// </summary>
	/// <value>The achievements.</value>
	public List<AchievementTri> AchInstances
	{
		get
		{
			return achievements;
		}
	}

	public override void Initialize()
	{
		base.Initialize();
		Client.Logger.A(LogCat.ACHIEVEMENTS, "creating achievement classes");
		raceMode = State.ar<ModeGameRace>();
		RefreshObserving();
		achievements = new List<AchievementTri>();
		List<XmlAppTriggeredAchievement> allTriggered = AppConfigStore.GetSection<XmlAppSectionAchievements>().GetAllTriggered();
		if (allTriggered != null)
		{
			foreach (XmlAppTriggeredAchievement current in allTriggered)
			{
				string text = current.Class;
				if (string.IsNullOrEmpty(text))
				{
					text = current.Name;
				}
				// The class name is "AchievementTri" plus the configured Class, or plus Name if
				// Class is empty.
				text = "AchievementTri" + text;
				try
				{
					// An unknown class name makes GetType return null and CreateInstance throw,
					// which the catch logs before moving on to the next achievement.
					AchievementTri achievementTri = (AchievementTri)System.Activator.CreateInstance(System.Type.GetType(text));
					if (achievementTri == null)
					{
						Client.Logger.Error("AchievementObserver: could not instantiate class " + text, null);
					}
					else
					{
						achievementTri.Apply(current);
						achievements.Add(achievementTri);
					}
				}
				catch (System.Exception)
				{
					Client.Logger.Error("Can't instantiate achievement classs " + text + ", because it could not be found", null);
				}
				
			}
		}
		// Registers for control changes, which come in through OnControlChanged.
		ControlNode.A(new AchievementObserver.RegistrationToken(), true);
	}

	public override void OnStateEvent(object message, ref bool flag)
	{
		base.OnStateEvent(message, ref flag);
		// Nothing is forwarded while a replay is running.
		if (!isObserving)
		{
			return;
		}
		foreach (AchievementTri current in achievements)
		{
			current.OnEvent(message);
		}
		if (message is StateGameRaceSendDuel.DuelMessage)
		{
			StateGameRaceSendDuel.DuelMessage duelMessage = message as StateGameRaceSendDuel.DuelMessage;
			// A true duelId counts as a win and returns; false counts as a loss.
			if (duelMessage.duelId)
			{
				State.ar<AchievementObserver>().OnDuelWon();
				return;
			}
			State.ar<AchievementObserver>().OnDuelLost();
		}
		else if (message is StateGameRaceSurrenderDuel.SurrenderResult)
		{
			State.ar<AchievementObserver>().OnDuelLost();
		}
		else if (message is StateGameFriendDuel.ReplayListHolder)
		{
			StateGameFriendDuel.ReplayListHolder replayList = message as StateGameFriendDuel.ReplayListHolder;
			Client.Logger.A(LogCat.ACHIEVEMENTS, "received friendduelcompleteevent");
			foreach (Caching.DuelReplay replay in replayList.Replays)
			{
				if (replay.HasPlayer1Won())
				{
					OnDuelWon();
				}
				else
				{
					OnDuelLost();
				}
			}
			// The profile is saved once after all replays have been counted.
			State.ar<ProfileManager>().aM();
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (!isObserving)
		{
			return;
		}
		foreach (AchievementTri current in achievements)
		{
			if (current.CheckTracksOwned())
			{
				current.G();
			}
		}
	}

	/// <summary>
	/// Executes the achievement's callback which belong to the event.
	/// </summary>
	/// <param name="runnerEvent">runner event</param>
	public void OnRaceEvent(Physics.SkierPhysic runnerEvent)
	{
		// Checks for a replay first, but the achievements are still called even during a replay.
		RefreshObserving();
		foreach (AchievementTri current in achievements)
		{
			if (current.CheckTracksOwned())
			{
				current.A(runnerEvent);
			}
		}
	}

	/// <summary>
	/// Passes a race result to all achievements.
	/// </summary>
	/// <param name="raceResult">race result</param>
	public void OnSimulationEvent(AchievementsAndAds.AdCounter.RaceResult raceResult)
	{
		if (!isObserving)
		{
			return;
		}
		foreach (AchievementTri current in achievements)
		{
			current.Apply(raceResult);
		}
	}

	/// <summary>
	/// call that method with the event, that occures at a trick catcher fire
	/// </summary>
	/// <param name="jmuscle_event">the fired event</param>
	public void OnGameEvent(Controls.SkierEvent jmuscle_event)
	{
		if (!isObserving)
		{
			return;
		}
		foreach (AchievementTri current in achievements)
		{
			if (!current.CheckTracksOwned())
			{
				continue;
			}
			if (jmuscle_event is Controls.CrashEvent)
			{
				current.A(jmuscle_event as Controls.CrashEvent);
			}
			else if (jmuscle_event is Controls.CameraCommand)
			{
				current.A(jmuscle_event as Controls.CameraCommand);
			}
			else if (jmuscle_event is Controls.CheckpointInfo)
			{
				current.A(jmuscle_event as Controls.CheckpointInfo);
			}
			else if (jmuscle_event is Controls.Cl)
			{
				current.Apply(jmuscle_event as Controls.Cl);
			}
			else if (jmuscle_event is Controls.RaceStatusEvent)
			{
				current.A(jmuscle_event as Controls.RaceStatusEvent);
			}
			else if (jmuscle_event is Controls.ScoreEvent)
			{
				current.A(jmuscle_event as Controls.ScoreEvent);
			}
		}
	}

	public void OnControlChanged(ControlNode controlcenter, ControlNode sender)
	{
		// The observing flag is checked again here because this can be called outside the state's
		// own update.
		if (!RefreshObserving())
		{
			return;
		}
		foreach (AchievementTri current in achievements)
		{
			if (current.CheckTracksOwned())
			{
				current.A(controlcenter, sender);
			}
		}
	}

	/// <summary>
	/// mark that the local user won the duel
	/// </summary>
	public void OnDuelWon()
	{
		Client.Logger.A(LogCat.ACHIEVEMENTS, "won a duel");
		App.Experience.XpProgressState progress = Api.Requests.AchievementServer.B() as App.Experience.XpProgressState;
		if (progress != null)
		{
			progress.Stats().g();
		}
	}

	/// <summary>
	/// mark that the local user lost, forfeited or terminated the duel
	/// </summary>
	public void OnDuelLost()
	{
		Client.Logger.A(LogCat.ACHIEVEMENTS, "lost a duel");
		App.Experience.XpProgressState progress = Api.Requests.AchievementServer.B() as App.Experience.XpProgressState;
		if (progress != null)
		{
			progress.Stats().G();
		}
	}

	/// <summary>
	/// determines whether this achievement observer should be checking and observing
	/// </summary>
	private bool RefreshObserving()
	{
		// Needs raceMode, so it must run after CreateAchievements has assigned it.
		isObserving = !raceMode.IsReplay;
		Client.Logger.A(LogCat.ACHIEVEMENTS, "achievement checker running = " + isObserving);
		return isObserving;
	}

	public class RegistrationToken
	{
	}
}
