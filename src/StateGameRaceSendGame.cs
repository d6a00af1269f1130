/*
 * Sends a finished race's result to the server with the lookups the next screens need, then copies
 * the replies into the race mode, ranking and finished states. StartSending first queues the
 * commands through QueueTransferRequests and calls FindAs for StateNetworkTransfer. It then clears
 * the race mode's credit and ghost JSON, which the replies refill. When the transfer node comes
 * back, HandleTransferResult applies each reply type it finds and sets HadError when the transfer
 * is missing or failed. It closes the state in either case.
 */
using UnityEngine;

using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Api.Requests;
using Client;
using Data.Models;
using Game2;
using Ghosts;

public class StateGameRaceSendGame : State
{
  /// <summary>
  /// Reset to false at the start of each result, then set true when the returned node was not a
  /// StateNetworkTransfer or reported an error.
  /// </summary>
  public bool HadError;

  public StateGameRaceSendGame() {}

  public override void HandleTransferResult(ControlNode nodeBack_)
  {
    base.HandleTransferResult(nodeBack_);

    this.HadError = false;

    var stateData_ = nodeBack_ as StateNetworkTransfer;
    // A failed cast, where the returned node is another control, counts as an error just like a
    // failed transfer, so no reply is applied in either case.
    if (stateData_ != null && stateData_.HadError == false)
    {
      var modeGameRace_ = State.GetAs<ModeGameRace>();
      var stateRanking_ = State.GetAs<StateGameRaceRanking>();
      var stateFinished_ = State.GetAs<StateGameRaceFinished>();

      State.GetAs<AchievementManager>().OnNetworkTransferCompleted(this, stateData_);

      var duelResultData_ = stateData_.FindCommand<GetInvitationCountRequest>();
      if (duelResultData_ != null)
      {
        var stateDuelMenu_ = State.GetAs<StateGameMenuFriendDuel>();
        // The popup is queued only when the server count exceeds the stored count, so a repeat of
        // 2 after 2 adds no second popup; a smaller count leaves the stored value as it is.
        if (duelResultData_.InvitationCount > stateDuelMenu_.NewChallenges)
        {
          stateDuelMenu_.NewChallenges = duelResultData_.InvitationCount;

          var popup_ = new StateNotificationPopup.NotificationEntry();
          popup_.message = Localizer.Get("StateNotificationPopup.TextDesc.DuelInvitation");
          popup_.message = popup_.message.Replace("%c%", duelResultData_.InvitationCount.ToString());
          popup_.iconName = Localizer.Get("StateNotificationPopup.IconPath.DuelInvitation");
          State.GetAs<StateNotificationPopup>().Enqueue(popup_);
        }
      }

      var timeData = stateData_.FindCommand<FriendDuelRequest>();
      if (timeData != null)
      {
        State.GetAs<StateServerTimeManager>().ApplyServerTimeMessage(timeData);
      }

      var resultData_ = stateData_.FindCommand<TournamentInfoRequest>();
      if (resultData_ != null)
      {
        // QueueTransferRequests adds TournamentInfoRequest for qualifying and public tournaments
        // and RaceResultGroupData only for private ones, so these two blocks are not both fed by
        // that method; the group data is applied second.
        stateRanking_.Ranking        = resultData_.Ranking;
        stateRanking_.RankingInt = resultData_.RankingInt;
      }
      var resultGroupData_ = stateData_.FindCommand<RaceResultGroupData>();
      if (resultGroupData_ != null)
      {
        stateRanking_.Ranking        = resultGroupData_.Ranking;
        stateRanking_.RankingInt = resultGroupData_.Ranking;
      }

      // Manual multi-ghost and single-ghost modes queue GhostRequest commands, so every ghost is
      // appended to RaceInfo, while PlayerRankingInfo keeps the CurrentPlayer of the last request
      // in the list.
      var list_ = stateData_.ListCommands<GhostRequest>();
      foreach (var value_ in list_)
      {
        modeGameRace_.RaceInfo.Add(value_.Ghost);
        modeGameRace_.PlayerRankingInfo = value_.CurrentPlayer;
      }

      var listGroup_ = stateData_.FindCommand<ReplayGroupData>();
      if (listGroup_ != null)
      {
        // Automatic multi-ghost mode returns all ghosts in one reply, so RaceInfo is replaced
        // through SetJson instead of appended to.
        modeGameRace_.RaceInfo.SetJson(listGroup_.Ghosts);
        modeGameRace_.PlayerRankingInfo = listGroup_.CurrentPlayers;
      }

      var qualifyingCredits_ = stateData_.FindCommand<QualifyingCreditsData>();
      if (qualifyingCredits_ != null)
      {
        // Restores the credit and booster that StartSending zeroed, using the server's values.
        modeGameRace_.SetCredit(qualifyingCredits_.Credit, qualifyingCredits_.AlpineBooster);
      }

      // Private tournaments queue TournamentCheckOnlineData in place of this command, so the
      // finished screen data and CheckBackward come from their own result command only in the
      // other race types.
      var tournamentUserResults_ = stateData_.FindCommand<TournamentUserResultsData>();
      if (tournamentUserResults_ != null)
      {
        stateRanking_.QualifiedTournaments = tournamentUserResults_.QualifiedTournaments;
        stateFinished_.BonusCode           = tournamentUserResults_.BonusCode;
        stateFinished_.QualifiedMessages   = tournamentUserResults_.QualifiedMessages;
        stateFinished_.BestTimeMessage     = tournamentUserResults_.BestTimeMessage;
        stateFinished_.StatusList          = tournamentUserResults_.StatusList;
        ControlNode.CheckBackward(new RaceSendPayload
        {
          CurrentGameMode = modeGameRace_.CurrentGameMode,
          CurrentRaceType = modeGameRace_.CurrentRaceType,
          TrackName       = modeGameRace_.CurrentTrackName,
          TrackId         = modeGameRace_.CurrentTrackId,
          TournamentId    = modeGameRace_.CurrentTournamentId,
          CurrentWeather  = modeGameRace_.CurrentWeather,
        }, true);
      }
    }
    else
    {
      this.HadError = true;
    }

    // Close runs on success and error alike; a failed send leaves HadError set for whoever reads
    // this state next.
    this.Close();
  }

  public override void StartSending()
  {
    base.StartSending();

    var modeGameRace_ = State.GetAs<ModeGameRace>();

    this.QueueTransferRequests();
    // The commands are added to the shared StateNetworkTransfer before FindAs is called for it.
    this.FindAs<StateNetworkTransfer>();

    // The credit and ghost data are cleared only after QueueTransferRequests has read the race
    // data; QualifyingCreditsData and the ghost replies refill them.
    modeGameRace_.SetCredit(0, 0);
    modeGameRace_.RaceInfo.SetJson(null);
  }

  // ----------------------------------------------------------------------------------------------
  protected virtual void QueueTransferRequests()
  {
    var modeGameRace_ = State.GetAs<ModeGameRace>();
    // The result is built from the player's game data in the race world, not from the credit held
    // by the race mode.
    var raceWorld_ = modeGameRace_.RaceWorld.GetPlayer().GameData;

    if (raceWorld_.Credit == 0)
    {
      Logger.LogWarning("Credit in race data is 0", null);
    }

    var raceResult_ = new TournamentUserResultsData.RaceResult()
    {
      Credit = raceWorld_.Credit,
      Copy   = raceWorld_.CreateSerializedString()
    };

    // AlpineBooster is the total final time, plus 3600000 when the mode is not MINIMODE_TIMEATTACK
    // and the EnableChristmas toggle is on; e.g. 95000 becomes 3695000.
    int christmasBonus = (modeGameRace_.CurrentGameMode != GameMode.MINIMODE_TIMEATTACK && Logger.ToBool(RuntimeFlags.FeatureToggles.EnableChristmas)) ? 3600000 : 0;

    raceResult_.AlpineBooster = raceWorld_.TotalFinalTime() + christmasBonus;

    var editon_ = State.GetAs<GameArgumentsBase>().Edition as XmlGameEdition;
    var config_ = State.GetAs<UserConfigManager>().Config as XmlGameUserConfig;

    // Editions that list any locations ask for tournament info WithLocations; otherwise Default is
    // used.
    TournamentInfoRequest.TournamentRequestKind hasPrizes = editon_.Locations.Length > 0 ? TournamentInfoRequest.TournamentRequestKind.WithLocations : TournamentInfoRequest.TournamentRequestKind.Default;

    var achievementData_ = State.GetAs<AchievementManager>().CreateSendAchievementsCommand();
    if (achievementData_ != null)
    {
      State.GetAs<StateNetworkTransfer>().AddCommand(achievementData_);
    }

    State.GetAs<StateNetworkTransfer>().AddCommand(new GetInvitationCountRequest(this));

    // Private tournaments send the result with TournamentCheckOnlineData and the tournament id;
    // every other race type sends TournamentUserResultsData.
    if (modeGameRace_.CurrentRaceType == RaceType.PRIVATETOURNAMENT)
    {
      State.GetAs<StateNetworkTransfer>().AddCommand(new TournamentCheckOnlineData(this, raceResult_, modeGameRace_.CurrentTournamentId));
    }
    else
    {
      State.GetAs<StateNetworkTransfer>().AddCommand(new TournamentUserResultsData(this, raceResult_));
    }

    if (modeGameRace_.CurrentRaceType == RaceType.QUALIFYING)
    {
      State.GetAs<StateNetworkTransfer>().AddCommand(new TournamentInfoRequest(this, modeGameRace_.CurrentTrackId, (int)modeGameRace_.CurrentWeather, modeGameRace_.GetMaxGhostCount(), modeGameRace_.CurrentGameMode, hasPrizes));
      State.GetAs<StateNetworkTransfer>().AddCommand(new QualifyingCreditsData(this, modeGameRace_.CurrentTrackId, (int)modeGameRace_.CurrentWeather, modeGameRace_.CurrentGameMode));

      // Manual multi-ghost asks by name for each configured ghost of the matching type; automatic
      // asks for one ReplayGroupData sized by the high range, low range and count; otherwise one
      // ghost is asked for with the single-ghost mode and parameter.
      if (config_.MultiGhost)
      {
        if (config_.MultiModeManual)
        {
          // An empty match queues no ghost request.
          var ghostList_ = config_.MultiGhosts.FindAll(o => (o.GhostType == ModeRace.GhostType.QUALIFYING));
          foreach (var ghost_ in ghostList_)
          {
            State.GetAs<StateNetworkTransfer>().AddCommand(new GhostRequest(this, GhostRequest.GhostModes.NAME, ghost_.Name, modeGameRace_.CurrentTrackId, (int)modeGameRace_.CurrentWeather, modeGameRace_.CurrentGameMode));
          }
        }
        else
        {
          State.GetAs<StateNetworkTransfer>().AddCommand(
  new ReplayGroupData(this, modeGameRace_.CurrentTrackId, (int)modeGameRace_.CurrentWeather, modeGameRace_.MultiGhostHighRange, modeGameRace_.MultiGhostLowRange, modeGameRace_.MultiGhostCount, modeGameRace_.CurrentGameMode));
        }
      }
      else
      {
        State.GetAs<StateNetworkTransfer>().AddCommand(new GhostRequest(this, modeGameRace_.SingleGhostMode, modeGameRace_.SingleGhostModeParameter, modeGameRace_.CurrentTrackId, (int)modeGameRace_.CurrentWeather, modeGameRace_.CurrentGameMode));
      }

      // FriendDuelRequest is added only for qualifying and tournament races; its reply is what
      // HandleTransferResult passes to the server time manager.
      State.GetAs<StateNetworkTransfer>().AddCommand(new FriendDuelRequest(this));

    }
    else if ((modeGameRace_.CurrentRaceType == RaceType.TOURNAMENT || modeGameRace_.CurrentRaceType == RaceType.PRIVATETOURNAMENT))
    {
      bool isPrivateTournament = modeGameRace_.CurrentRaceType == RaceType.PRIVATETOURNAMENT;
      if (isPrivateTournament)
      {
        State.GetAs<StateNetworkTransfer>().AddCommand(new RaceResultGroupData(this, modeGameRace_.CurrentTournamentId, modeGameRace_.GetMaxGhostCount()));
      }
      else
      {
        State.GetAs<StateNetworkTransfer>().AddCommand(new TournamentInfoRequest(this, modeGameRace_.CurrentTournamentId, modeGameRace_.GetMaxGhostCount(), hasPrizes));
      }

      State.GetAs<StateNetworkTransfer>().AddCommand(new QualifyingCreditsData(this, modeGameRace_.CurrentTournamentId, isPrivateTournament));

      if (config_.MultiGhost)
      {
        if (config_.MultiModeManual)
        {
          // Configured ghosts are filtered by the type that matches the tournament kind, so public
          // tournament ghosts are not requested in a private one and vice versa.
          ModeRace.GhostType ghostType = isPrivateTournament ? ModeRace.GhostType.PRIVATETOURNAMENT : ModeRace.GhostType.TOURNAMENT;

          var ghostList_ = config_.MultiGhosts.FindAll(o => (o.GhostType == ghostType));
          foreach (var ghost_ in ghostList_)
          {
            State.GetAs<StateNetworkTransfer>().AddCommand(new GhostRequest(this, GhostRequest.GhostModes.NAME, ghost_.Name, modeGameRace_.CurrentTournamentId, isPrivateTournament));
          }
        }
        else
        {
          State.GetAs<StateNetworkTransfer>().AddCommand(
  new ReplayGroupData(this, modeGameRace_.CurrentTournamentId, isPrivateTournament, modeGameRace_.MultiGhostHighRange, modeGameRace_.MultiGhostLowRange, modeGameRace_.MultiGhostCount));
        }
      }
      else
      {
        State.GetAs<StateNetworkTransfer>().AddCommand(new GhostRequest(this, modeGameRace_.SingleGhostMode, modeGameRace_.SingleGhostModeParameter, modeGameRace_.CurrentTournamentId, isPrivateTournament));
      }

      State.GetAs<StateNetworkTransfer>().AddCommand(new FriendDuelRequest(this));

    }

    // Pending achievement ranking commands follow the race commands for every race type.
    var achievementReplays_ = State.GetAs<AchievementManager>().CreateRankingCommands();
    if (achievementReplays_.Count > 0)
    {
      State.GetAs<StateNetworkTransfer>().AddCommands(achievementReplays_);
    }

  }

  /// <summary>
  /// Race values copied from ModeGameRace when the tournament results reply arrives and passed to
  /// CheckBackward.
  /// </summary>
  public class RaceSendPayload
  {
    public GameMode CurrentGameMode;
    public RaceType CurrentRaceType;
    public int      TournamentId;
    public int      TrackId;
    public string   TrackName;
    public Weather  CurrentWeather;
  }

}
