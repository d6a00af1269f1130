using Client;
using Ghosts;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/**
 * Summary screen for a completed race round, shown after a count-down, before proceeding to next one.
 */
public class StateGameRaceRoundFinished : State
{
    //!< Magic.Gui.Unity.Controls.Button object used to skip to next race round
    public Button ButtonNextRound;
    //!< Magic.Gui.Unity.Controls.Canvas object representing the whole state synch content
    public Canvas CanvasContent;
    //!< Magic.Gui.Unity.Controls.Label that represent the name of the BLUE racer
    public Label LabelPlayerBlue;
    //!< Magic.Gui.Unity.Controls.Label that represent the name of the RED racer
    public Label LabelPlayerRed;
    //!< Magic.Gui.Unity.Controls.Label that represent the time of the BLUE racer
    public Label LabelTimeBlue;
    //!< Magic.Gui.Unity.Controls.Label that represent the time diff (personal only) between the 2 racers
    public Label LabelTimeDiffGreen;
    //!< Magic.Gui.Unity.Controls.Label that represent the time diff (personal only) between the 2 racers
    public Label LabelTimeDiffRed;
    //!< Magic.Gui.Unity.Controls.Label that represent the time of the RED racer
    public Label LabelTimeRed;
    //!< Flag set once the action key has been released
    private bool keyReleased;

    //!< The timer used to count-down until the content is shown
    private float countdown;

    /**
    * Method invoked to set-up all required member to correctly populate the state scene.
    *
    * The visific implementation in the StateGameRaceRoundFinished class: <br/>
    * - sets up member to use for this state reporting the chrono results of each racer <br/>
    * - compute and assign ghost data compare object from the corresponding personal race data <br/>
    * - set the display synch delay and associate the next round button click action event <br/>
    *
    * @see StateGameRaceRoundFinished#NextRound()
    */
    public override void OnEnter()
    {
        base.OnEnter();

        aK<Hud>().SetState(Hud.HudState.FINISHED);
        base.A((GuiLayout)GuiReader.A(this, "StateGameRaceRoundFinished"));

        CanvasContent.Visible = false;
        // The results appear after 8 seconds unless the action key cuts the wait short.
        countdown = 8;
        keyReleased = false;

        ButtonNextRound.OnAction = OnButtonNextRound;

        ModeGameRace mode = State.ar<ModeGameRace>();

        RaceGameData ghostDataPlayer = mode.RaceWorld.A().qt;
        RaceGameData ghostDataTraining = State.ar<Hud>().GhostData;
        int round = ghostDataPlayer.CurrentRoundIndex;
        // A value of 0 marks the player as round winner, shown in the red slot with the ghost in
        // blue.
        bool ghostDataWinner = ghostDataPlayer.Rounds[round].LM == 0;
        int ghostDataPlayerTime = ghostDataPlayer.Rounds[round].LL;
        // Without a ghost the opponent time is 0, its time label is blank and both diff labels
        // stay hidden.
        int ghostDataTrainingTime = ghostDataTraining != null ? ghostDataTraining.Rounds[round].LL : 0;
        // Negative when the player was faster, e.g. 61000 against 62500 gives -1500 shown in
        // green.
        int ghostDataDelta = ghostDataPlayerTime - ghostDataTrainingTime;


        // Names show as the ranking shows them: a guest's default nickname is a text key.
        string playerName = Localizer.Get(ghostDataPlayer.awP.awl, ghostDataPlayer.awP.awl);
        string ghostName = ghostDataTraining != null ? Localizer.Get(ghostDataTraining.awP.awl, ghostDataTraining.awP.awl) : string.Empty;
        LabelPlayerRed.A(ghostDataWinner ? playerName : ghostName);
        LabelPlayerBlue.A(!ghostDataWinner ? playerName : ghostName);

        LabelTimeRed.A(ghostDataWinner ? ModeGameRace.FormatLapTime(ghostDataPlayerTime) : ghostDataTrainingTime > 0 ? ModeGameRace.FormatLapTime(ghostDataTrainingTime) : string.Empty);
        LabelTimeBlue.A(!ghostDataWinner ? ModeGameRace.FormatLapTime(ghostDataPlayerTime) : ghostDataTrainingTime > 0 ? ModeGameRace.FormatLapTime(ghostDataTrainingTime) : string.Empty);
        LabelTimeDiffGreen.A(ghostDataTraining != null ? ModeGameRace.FormatLapTimeSigned(ghostDataDelta) : string.Empty);
        LabelTimeDiffRed.A(ghostDataTraining != null ? ModeGameRace.FormatLapTimeSigned(ghostDataDelta) : string.Empty);
        LabelTimeDiffGreen.Visible = ghostDataTraining != null && ghostDataDelta < 0;
        LabelTimeDiffRed.Visible = ghostDataTraining != null && !LabelTimeDiffGreen.Visible;
    }

    /**
     * Called to determine if a guiAction getButtonDown has to be propagated or not, invoked in its subclasses.
     *
     * The visific implementation in the StateGameRaceRoundFinished class: <br/>
     * - swallows the guiAction once while it is blocked, then releases the block <br/>
     *
     * @param  handled  A boolean flag which if true suppresses input guiAction event and blunt true the control buttonDown action
     */
    public override void a(ref bool handled)
    {
        // The first action after the countdown is cut short is swallowed, so the press that
        // skipped the wait does not also press the next round button.
        if (IsGuiActionKeyBlocked)
        {
            IsGuiActionKeyBlocked = false;
            return;
        }

        base.a(ref handled);
    }

    /**
    * Method invoked on Unity events to update object internal state, each engine loop cycle.
    *
    * The visific implementation in the StateGameRaceRoundFinished class: <br/>
    * - drive till zero the state synch count-down, cut short when the action key is pressed again after release <br/>
    * - shows the content after the count-down has finished <br/>
    * - invokes superclass update ordered <br/>
    *
    * @see StateGameRaceRoundFinished#ShowContent()
    */
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (countdown > 0)
        {
            countdown -= UnityEngine.Time.deltaTime;

            // The key must be released once before a press can skip, so a key held from the race
            // finish does not skip the countdown.
            if (!RuntimeFlags.PressInput.IsPressed())
            {
                keyReleased = true;
            }
            else if (keyReleased && countdown > 0)
            {
                countdown = 0;
                IsGuiActionKeyBlocked = HasModalChild();
            }

            // The content is shown once, in the frame the countdown reaches zero.
            if (countdown <= 0)
            {
                ShowContent();
            }
        }
    }

    /**
     * Method invoked when the count-down ends to show the round results.
     *
     * The visific implementation in the StateGameRaceRoundFinished class: <br/>
     * - show the members of the displayed content <br/>
     * - hides the player from the Hud <br/>
     */
    private void ShowContent()
    {
        CanvasContent.Visible = true;
        State.ar<Hud>().SetPlayerVisible(false);
    }

    /**
     * Method invoked to move on to the next round.
     *
     * The visific implementation in the StateGameRaceRoundFinished class: <br/>
     * - advances the race to the next lap and starts racing again <br/>
     */
    private void NextRound()
    {
        ModeGameRace mode = State.ar<ModeGameRace>();

        // The lap is advanced before the racing state is entered so racing starts on the next
        // round.
        mode.AdvanceLap();

        aL<StateGameRaceRacing>();
    }

    /**
     * Called to handle a press on the next round button.
     *
     * The visific implementation in the StateGameRaceRoundFinished class: <br/>
     * - moves on to the next round <br/>
     *
     * @param  button  The Button object that has triggered the invocation of the method
     *
     * @see StateGameRaceRoundFinished#NextRound()
     */
    private void OnButtonNextRound(Button button)
    {
        NextRound();
    }
}
