/**
 * State performing the restart state of a race.
 */
public class StateGameRaceRestart : State
{
    /**
     * Method invoked to set-up all required member to correctly populate the state scene.
     *
     * The visific implementation in the StateGameRaceRestart class: <br/>
     * - switches to the tournament and leaves the race when required <br/>
     * - sets internal mode objects to build the new race <br/>
     * - invokes the internal method to prepare the next state <br/>
     */
    public override void OnEnter()
    {
        base.OnEnter();

        ModeGameRace mode = State.ar<ModeGameRace>();

        // A switch to tournament leaves the race instead of restarting it.
        if (mode.CheckSwitchToTournament())
        {
            State.ar<UserConfigManager>().Config.RaceType = 3;
            ExitToMenu();
        }
        else
        {
            mode.StartRace();
            mode.SetReplay(false);

            // Parallel tracks do not create a new skier here.
            if (!mode.CurrentTrackTypeIsParallel)
            {
                mode.CreateSkier();
            }

            mode.RaceInfo.B();
            ContinueRace();
        }
    }

   /**
    * Method invoked to leave the race and return to the menu, unless the loading state takes care of it.
    */
    protected void ExitToMenu()
    {
        // The menu return is left to the loading state when it reports a pending load.
        if (!State.ar<StateLoading>().au())
        {
            State.ar<ModePlay>().ReturnToMenu();
        }
    }

   /**
    * Method invoked to prepare the state change chain to the correct state (based on race context resuming/restarting from preferences).
    */
    private void ContinueRace()
    {
        ModeGameRace mode = State.ar<ModeGameRace>();

        // Outside training, a race without valid credit or with this race info flag goes through a
        // new game first; otherwise racing restarts directly.
        if (!mode.IsTraining && (!mode.IsCreditValid || mode.RaceInfo.Lo))
        {
            aL<StateGameRaceNewGame>();
        }
        else
        {
            aL<StateGameRaceRacing>();
        }
    }
}
