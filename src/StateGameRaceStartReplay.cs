/*
 * Starts a replay race: on entry it loads ReplayData and a ranking entry into the race mode, marks
 * it as a replay and switches to StateGameRaceRacing; OnExit clears these inputs.
 */
using UnityEngine;
using Magic.Game.Common.User;
using Game2;
using Ghosts;

public class StateGameRaceStartReplay : State
{

  public bool IsSingleGhostReplay;
  public TournamentInfoRequest.RankingEntry RankInfo;
  public RaceGameData ReplayData;

  public StateGameRaceStartReplay() { }

  public override void OnExit()
  {
    base.OnExit();

    // Cleanup replay data
    ReplayData = null;
    RankInfo = null;
    IsSingleGhostReplay = false;
  }

  public override void OnEnter()
  {
    base.OnEnter();

    var stateGameRace_ = State.GetAs<ModeGameRace>();
    if (IsSingleGhostReplay)
    {
      // Reset world race pulse
      stateGameRace_.RaceInfo.Init(null);

      // Prevent update pulse scoring
      stateGameRace_.RaceInfo.Wait = true;
    }

    // Set ReplayData and Ranking in ModeGameRace
    if (RankInfo == null)
    {
      // Without a ranking entry, one is built from the replay's track item code, total final time
      // and track type id.
      RankInfo = new TournamentInfoRequest.RankingEntry();
      RankInfo.Long = ReplayData.Replay.TrackItemCode;
      RankInfo.Local = ReplayData.TotalFinalTime();
      RankInfo.Position = ReplayData.Replay.TrackTypeId;
    }
    // Restart from the first round
    ReplayData.CurrentRoundIndex = 0;

    stateGameRace_.SetRaceState(ReplayData, RankInfo);

    stateGameRace_.SetReplay(true);

    if (stateGameRace_.CurrentTrackTypeIsParallel == false)
    {
      stateGameRace_.CreateSkier();
    }

    var stateRacing_ = State.GetAs<StateGameRaceRacing>();
    // The racing state gets the single-ghost flag before the switch.
    stateRacing_.IsSingleGhostReplay = IsSingleGhostReplay;

    this.SwitchTo<StateGameRaceRacing>();
  }
}
