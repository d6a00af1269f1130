/// <summary>
/// Handles a duel surrender: OnEnter sets the duel's atH flag and pauses the race. Friend duels
/// send a SendFriendDuelRequest and wait for the network transfer; OnTransferCompleted then shows
/// the result with surrendered set, or returns to the duel menu on error. Other duel types go
/// straight to the result screen.
/// </summary>
public class StateGameRaceSurrenderDuel : State {
    public override void OnTransferCompleted(ControlNode o) {
        base.OnTransferCompleted(o);
        StateNetworkTransfer p = o as StateNetworkTransfer;
        if (p != null && !p.HadError) {
            Api.Requests.SendFriendDuelRequest q = p.FindCommand<Api.Requests.SendFriendDuelRequest>();
            if (q != null) {
                ControlNode.A(new SurrenderResult {surrendered = true}, true);
                this.aL<StateGameRaceDuelResult>();
                return;
            }
        } else {
            ReturnToDuelMenu(false);
        }
    }

    private void ReturnToDuelMenu(bool o) {
        State.ar<StateGameMenuDuel>().NextDuelInfo = new StateGameMenuDuel.DuelInfo(State.ar<ModeGameRace>().CurrentRaceType, o, false);
        State.ar<ModeGameMenu>().a(State.ar<StateGameMenuDuel>());
        if (!State.ar<StateLoading>().au()) {
            State.ar<ModePlay>().ReturnToMenu();
        }
    }

    public override void OnEnter() {
        base.OnEnter();
        State.ar<ModeGameRace>().Duel.atH = true;
        State.ar<ModeGameRace>().SetPaused(true);
        if (State.ar<ModeGameRace>().CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_FRIEND) {
            int o = State.ar<ModeGameRace>().Credit;
            int p = 0;
            string q = string.Empty;
            if (State.ar<ModeGameRace>().RaceWorld.b() != null) {
                Ghosts.RaceGameData r = State.ar<ModeGameRace>().RaceWorld.b().qt;
                p = r.TotalFinalTime();
                q = r.CreateSerializedString();
                // A nonzero awm from the race data replaces the race credit as the value sent.
                if (r.awm != 0) {
                    o = r.awm;
                }
            }

            Data.Models.DuelInfo s = State.ar<ModeGameRace>().Duel;
            // A final time of 83250 gives "(time_ms,83250)".
            string t = "(time_ms," + p + ")";
            Api.Requests.SendFriendDuelRequest u = new Api.Requests.SendFriendDuelRequest(this, s.atF, o, q, t, true);
            State.ar<StateNetworkTransfer>().AddCommand(u);
            this.aK<StateNetworkTransfer>();
        } else {
            // Non-friend duels post a result whose surrendered flag stays false.
            ControlNode.A(new SurrenderResult(), true);
            this.aL<StateGameRaceDuelResult>();
        }
    }

    public class SurrenderResult {
        public bool surrendered;
    }
}
