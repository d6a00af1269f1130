/// <summary>
/// Plays back a stored duel replay: OnEnter sets normal time scale and runs RunReplay now or as the
/// "InitScene" post-loading action. RunReplay finds the offline profile's replay whose ReplayId
/// equals the duel's atF and loads its race data into race mode as a replay. It then removes that
/// replay from the profile, calls aM on the offline profile manager, resets the HUD and switches to
/// the racing state.
/// </summary>
public class StateGameRaceStartDuelReplay : State {
    public bool ForceNewGame;

    private ModeGameRace raceMode;

    public override void OnEnter() {
        base.OnEnter();
        raceMode = State.ar<ModeGameRace>();
        raceMode.SetTimeScale(1f);
        StateLoading o = State.ar<StateLoading>();
        if (o.au()) {
            raceMode.AddPostLoadingAction("InitScene", RunReplay);
        } else {
            RunReplay();
        }
    }

    protected virtual bool RunReplay() {
        if (raceMode.RaceWorld == null || !raceMode.RaceWorld.Tz) {
            return false;
        }

        XmlGameOfflineProfile o = (XmlGameOfflineProfile)State.ar<OfflineProfileManager>().CurrentProfile;
        Caching.DuelReplay p = o.DuelReplays.Find(MatchesReplay);
        global::Ghosts.RaceGameData q;
        global::Ghosts.RaceGameData.TryLoad(p.Scores.atu.atW, out q);
        raceMode.SetRaceState(q, p.Scores.atu.atY);
        raceMode.SetReplay(true);
        if (!raceMode.CurrentTrackTypeIsParallel) {
            raceMode.CreateSkier();
        }

        o.DuelReplays.Remove(p);
        State.ar<OfflineProfileManager>().aM();
        State.ar<Hud>().Reset();
        StateGameRaceRacing r = State.ar<StateGameRaceRacing>();
        r.IsSingleGhostReplay = false;
        this.aL<StateGameRaceRacing>();
        return true;
    }

    private bool MatchesReplay(Caching.DuelReplay o) {
        return o.ReplayId.Equals(raceMode.Duel.atF);
    }
}
