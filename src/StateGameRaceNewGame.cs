/*
 * Fetches what a race needs before it starts. OnEnter fills the network transfer with achievement
 * and invitation commands, plus score, ghost and friend-duel commands by race type, then opens the
 * transfer child. When a child finishes, OnChildStateFinished writes the responses into
 * ModeGameRace. It goes racing only when a score response arrived without error, shows a one-time
 * message for a public tournament that is over, and falls back to the start menu in any other
 * case.
 */
using System.Collections.Generic;

using Magic.Game.Common.User;

using Magic.Gui.Unity;

using Client;
using Game2;
using Api.Requests;
using Data.Models;
using i;

public class StateGameRaceNewGame : State
{
	public bool WasSuccessful = false;

	/// <summary>
	/// Tournament ids that have already had the "over" message, so each one is reported only once
	/// while this instance lives.
	/// </summary>
	public List<int> TournamentsThatAreOver = new List<int>();


	public override void OnChildStateFinished(ControlNode state)
	{
		base.OnChildStateFinished(state);

		// The only message this class opens is the tournament-over one. Closing it returns to the
		// menu through ModePlay unless loading is active.
		if (state is StateMessage)
		{
			LeaveToPlay();
		}
		else
		{
			StateNetworkTransfer network = state as StateNetworkTransfer;
			// A connection error, or a finished child that is not a transfer, ends at the start
			// menu.
			if (network != null && !network.HadConnectionError)
			{
				ModeGameRace mode = State.Get<ModeGameRace>();

				State.Get<AchievementManager>().OnNetworkTransferCompleted(this, network);
				
				if (!network.HadError)
				{
					// Challenges
					var refresh = network.FindCommand<GetInvitationCountRequest>();
					if (refresh != null)
					{
						// A popup appears only when the count grew, with %c% replaced by the new
						// count. A stored 2 and a server count of 3 set NewChallenges to 3 and
						// show 3.
						if (refresh.InvitationCount > State.Get<StateGameMenuFriendDuel>().NewChallenges)
						{
							State.Get<StateGameMenuFriendDuel>().NewChallenges = refresh.InvitationCount;

							StateNotificationPopup.NotificationEntry popup = new StateNotificationPopup.NotificationEntry();
							popup.message = Localizer.Get("StateNotificationPopup.TextDesc.DuelInvitation");
							popup.message = popup.message.Replace("%c%", refresh.InvitationCount.ToString());
							popup.iconName = Localizer.Get("StateNotificationPopup.IconPath.DuelInvitation");
							State.Get<StateNotificationPopup>().Enqueue(popup);
						}
					}

					// The friend-duel response is passed to the server time manager.
					var serverTimeResponse = network.FindCommand<FriendDuelRequest>();
					if (serverTimeResponse != null)
					{
						State.Get<StateServerTimeManager>().ApplyServerTimeMessage(serverTimeResponse);
					}

					// Ranking
					var ghostsResponse = network.ListCommands<GhostRequest>();
					// SetReplay is called for each single-ghost response, but the ranking fields
					// end up holding the last response's ranking.
					foreach (var ghostResponse in ghostsResponse)
					{
						mode.RaceInfo.SetReplay(ghostResponse.mReplayData);
						mode.SetPlayerRanking(ghostResponse.mPlayerRanking);
						mode.PlayerRankingInfo = ghostResponse.mPlayerRanking;
					}
					// A range response is applied after any single-ghost responses, so its ranking
					// is the one kept.
					var multiGhostResponse = network.FindCommand<GhostRangeRequest>();
					if (multiGhostResponse != null)
					{
						mode.RaceInfo.SetReplays(multiGhostResponse.mReplayData);
						mode.SetPlayerRanking(multiGhostResponse.mPlayerRanking);
						mode.PlayerRankingInfo = multiGhostResponse.mPlayerRanking;
					}
					
					//Scores
					var scoresResponse = network.FindCommand<TournamentRequest2>();
					
					// This branch applies only to a public tournament whose score request failed
					// with ERROR_TOURNAMENTOVER and that has not been reported yet. The message
					// gets the localized track name in place of %track%, and the method returns
					// without leaving. A second failure for the same tournament falls through to
					// the start menu.
					if (mode.CurrentRaceType == RaceType.TOURNAMENT && scoresResponse != null && scoresResponse.IsError() && scoresResponse.GetErrorCode() == INetworkRequest.ErrorCodes.ERROR_TOURNAMENTOVER && !TournamentsThatAreOver.Contains(mode.CurrentTournamentId))
					{
						TournamentsThatAreOver.Add(mode.CurrentTournamentId);
						string message = Localizer.Get("StateGameRaceNewGame.TournamentOverMessage");							
						message = message.Replace("%track%", Localizer.Get("" + State.Get<ModeGameRace>().CurrentTrackName));
						GetState<StateMessage>().Text.SetText(message);
						return;
					}
					else if (scoresResponse != null && !scoresResponse.IsError())
					{
						// This is the only path that starts the race; it needs a score response
						// without error.
						mode.SetRaceState(scoresResponse.mScoreData, scoresResponse.mPreviousScoreData);
					
						GoToRacing();
						return;
					}
				}
			}

			GoToStartMenu();
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();

		SetupNetworkRequests();

		GetState<StateNetworkTransfer>();
	}

	/// <summary>
	/// Clears duel info and opponents, then queues commands. Qualifying asks by track, weather and
	/// mode; tournaments ask by tournament id with the private flag. Ghosts follow the user config:
	/// manual multi mode sends one request per stored ghost of the matching type, automatic multi
	/// mode sends one range request, and otherwise one request uses the single-ghost settings.
	/// Other race types get only the achievement and invitation commands, so they end at the start
	/// menu.
	/// </summary>
	protected virtual void SetupNetworkRequests()
	{
		ModeGameRace mode = State.Get<ModeGameRace>();
		
		mode.RaceInfo.IsDuelInfo = false;
		mode.RaceInfo.SetOpponents(null);
		
		var challengedXml = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;

		var achievementId = State.Get<AchievementManager>().CreateSendAchievementsCommand();
		if (achievementId != null)
			State.Get<StateNetworkTransfer>().AddCommand(achievementId);

		var achievementIds = State.Get<AchievementManager>().CreateRankingCommands();
		if (achievementIds.Count > 0)
			State.Get<StateNetworkTransfer>().AddCommands(achievementIds);

		State.Get<StateNetworkTransfer>().AddCommand(new GetInvitationCountRequest(this));

		if (mode.CurrentRaceType == RaceType.QUALIFYING)
		{
			//Scores
			StateNetworkTransfer net = State.Get<StateNetworkTransfer>();
			net.AddCommand(new TournamentRequest2(null, mode.CurrentTrackId, (int)mode.CurrentWeather, mode.CurrentGameMode));
			
			if (challengedXml.MultiGhost)
			{
				if (challengedXml.MultiModeManual)
				{
					var ghosts = challengedXml.MultiGhosts.FindAll(delegate (XmlReplayGhost other) { return other.GhostType == ModeRace.GhostType.QUALIFYING; });
					foreach (var ghost in ghosts)
						net.AddCommand(new GhostRequest(null, GhostRequest.GhostModes.NAME, ghost.Name, mode.CurrentTrackId, (int)mode.CurrentWeather, mode.CurrentGameMode));
				}
				else 
				{
					net.AddCommand(new GhostRangeRequest(null, mode.CurrentTrackId, (int)mode.CurrentWeather, mode.MultiGhostHighRange, mode.MultiGhostLowRange, mode.MultiGhostCount, mode.CurrentGameMode));
				}
				
			}
			else
			{
				net.AddCommand(new GhostRequest(null, mode.SingleGhostMode, mode.SingleGhostModeParameter, mode.CurrentTrackId, (int)mode.CurrentWeather, mode.CurrentGameMode));
			}
			
			net.AddCommand(new FriendDuelRequest(null));
		}
		else if (mode.CurrentRaceType == RaceType.TOURNAMENT || mode.CurrentRaceType == RaceType.PRIVATETOURNAMENT)
		{
			bool privateTournament = mode.CurrentRaceType == RaceType.PRIVATETOURNAMENT;
			
			var scoreRequest = new TournamentRequest2(null, mode.CurrentTournamentId, privateTournament);
			// ERROR_TOURNAMENTOVER is added to this request's error codes; OnChildStateFinished
			// checks for exactly that code.
			scoreRequest.AddErrorCode(INetworkRequest.ErrorCodes.ERROR_TOURNAMENTOVER);
			State.Get<StateNetworkTransfer>().AddCommand(scoreRequest);
			
			if (challengedXml.MultiGhost)
			{
				if (challengedXml.MultiModeManual)
				{
					ModeRace.GhostType type = privateTournament ? ModeRace.GhostType.PRIVATE_TOURNAMENT : ModeRace.GhostType.TOURNAMENT;
					var ghosts = challengedXml.MultiGhosts.FindAll(delegate (XmlReplayGhost other) { return other.GhostType == type; });
					foreach (var ghost in ghosts)
						State.Get<StateNetworkTransfer>().AddCommand(new GhostRequest(null, GhostRequest.GhostModes.NAME, ghost.Name, mode.CurrentTournamentId, privateTournament));
				}
				else 
				{
					State.Get<StateNetworkTransfer>().AddCommand(new GhostRangeRequest(null, mode.CurrentTournamentId, privateTournament, mode.MultiGhostHighRange, mode.MultiGhostLowRange, mode.MultiGhostCount));
				}
			}
			else if( !(challengedXml.MultiGhost) )
			{
				State.Get<StateNetworkTransfer>().AddCommand(new GhostRequest(null, mode.SingleGhostMode, mode.SingleGhostModeParameter, mode.CurrentTournamentId, privateTournament));
			}
			
			State.Get<StateNetworkTransfer>().AddCommand(new FriendDuelRequest(null));
		}
	}

	/// <summary>
	/// Does nothing while the loading state is active.
	/// </summary>
	protected void LeaveToPlay()
	{
		if (!State.Get<StateLoading>().IsActive())
			State.Get<ModePlay>().ReturnToMenu();
	}

	protected virtual void GoToRacing()
	{
		ChangeToState(State.Get<StateGameRaceRacing>());
	}
	
	protected virtual void GoToStartMenu()
	{
		ChangeToState(State.Get<StateGameRaceStartMenu>());
	}
	
}
