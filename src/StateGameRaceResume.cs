using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/**
 * State performing the resuming of a race.
 */
public class StateGameRaceResume : StateGameMenuBar
{
    private const int CountdownSeconds = 3;
    //!< Magic.Gui.Unity.Controls.Button object that represents the back button
    public Button ButtonBack;
    //!< Magic.Gui.Unity.Controls.Canvas object that represents the whole showed content
    public Canvas CanvasResume;
    //!< Magic.Gui.Unity.Controls.Label object that shows the countdown before returning to main game
    public Label LabelResumeCountdown;
    //!< The seconds left shown by the countdown
    protected int countdown;
    //!< The time at which the race resumes
    protected float resumeTime;

    /**
   * Method invoked when the state is left, perform internal member resource de-allocation.
   *
   * The visific implementation in the StateGameRaceResume class: <br/>
   * - unregisters the state from the menubar holder and invokes the superclass version <br/>
   */
	public override void OnExit()
	{
        ar<MenuBarManager>().UnregisterState(this);
        StopNetwork();
        base.OnExit();
	}

    /**
     * Method invoked to set-up all required member to correctly populate the state scene.
     *
     * The visific implementation in the StateGameRaceResume class: <br/>
     * - checks mode and skip the state if is replay <br/>
     * - registers current state as owner of the menubar and retrieves gui reader data <br/>
     * - assigns buttons event trigger <br/>
     * - invokes the resume state countdown method <br/>
     *
     * @see StateGameRaceResume#StartCountdown()
     */
    public override void OnEnter()
    {
        base.OnEnter();

        // Replays resume at once, without registering the menu bar or showing the countdown.
        if (ar<ModeGameRace>().IsReplay)
        {
            ResumeRace();
            return;
        }

        ar<MenuBarManager>().RegisterState(this);

        base.A((GuiLayout)GuiReader.A(this, "StateGameRaceResume"));

        ButtonBack.OnAction = OnButtonBack;

        StartCountdown();
    }

    /**
     * Called to determine if a guiAction getButtonDown has to be propagated or not, invoked in its subclasses.
     *
     * @param   handled  A boolean flag which if true suppresses input guiAction event and blunt true the control buttonDown action
     */
    public override void CanClose(ref bool handled)
    {
        // Closing is always consumed and sends the race back to the paused state instead.
        handled = true;
        aL<StateGameRacePaused>();
    }

    /**
     * Method invoked on Unity events to update object internal state, each engine loop cycle.
     *
     * The visific implementation in the StateGameRaceResume class: <br/>
     * - update the countdown label time left to resume, until end of clock, whereas invokes the
     * resume race functionalities <br/>
     * - invokes superclass update ordered <br/>
     *
     * @see StateGameRaceResume#ResumeRace()
     */
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (resumeTime - Logger.GetTime() > 0)
        {
            // Rounded up so the label shows 3, 2, 1, e.g. 1.4 s left shows 2.
            int secondsLeft = (int)(resumeTime - Logger.GetTime()) + 1;

            // The label is rewritten only when the whole second drops, not every frame.
            if (secondsLeft < countdown)
            {
                countdown = secondsLeft;
                LabelResumeCountdown.A(countdown.ToString());
            }
        }
        else
        {
            // Resumes once the target time is reached, also when Logger.A() jumped past it.
            ResumeRace();
        }
    }

    /**
     * Method invoked to determine initial variable for the resume state & countdown.
     *
     * The visific implementation in the StateGameRaceResume class: <br/>
     * - sets the required time for the state change chain, based on time family constant <br/>
     * - sets the countdown label text <br/>
     *
     * @see StateGameRaceResume#OnEnter()
     */
    public void StartCountdown()
    {
        // The resume time is absolute, so time spent elsewhere still counts toward the countdown.
        resumeTime = Logger.GetTime() + CountdownSeconds;
        countdown = CountdownSeconds;

        if (LabelResumeCountdown != null)
        {
            LabelResumeCountdown.A(countdown.ToString());
        }
    }

    /**
     * Method invoked either when the countdown timer ends, or directly on replay.
     *
     * The visific implementation in the StateGameRaceResume class: <br/>
     * - invokes mode resume mechanism to restart the race <br/>
     */
    private void ResumeRace()
    {
        ar<ModeGameRace>().SetPaused(false);
        this.b();
    }

    /**
     * Called to handle a press on the back button.
     *
     * The visific implementation in the StateGameRaceResume: class <br/>
     * - instantiate a new StateGameRacePaused to be loaded in place of current one <br/>
     *
     * @param  button  The Button object that has triggered the invocation of the method
     */
    private void OnButtonBack(Button button)
    {
       aL<StateGameRacePaused>();
    }
}
