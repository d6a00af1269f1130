/*
 * Edits three ski values, Speed, Jump and Trick, with plus and minus buttons, sliders and progress
 * bars. A caller sets the original settings and the lock state before OnEnter, which copies the
 * original into workingSki. Slider changes, and any button press that pushes the total above 100,
 * rebalance the other two values so the total returns to 100. On exit, changed settings are
 * checked against the current race (if any), applied, and saved to the profile, and the lock state
 * is recorded for WasLocked.
 */
using System;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Ghosts;

using Physics;
using Client;
using BuildConfiguration;

public class StateGameSki : State
{
    public Label    LabelSpeed;
    public Label    LabelSpeedValue;
    public Label    LabelGrip;
    public Label    LabelGripValue;
    public Label    LabelCarve;
    public Label    LabelCarveValue;
    public Label    LabelSum;
    public Button   ButtonSpeedLess;
    public Button   ButtonSpeedMore;
    public Button   ButtonGripLess;
    public Button   ButtonGripMore;
    public Button   ButtonCarveLess;
    public Button   ButtonCarveMore;
	public Slider	SliderSkiSpeed;
	public Slider	SliderSkiGrip;
	public Slider	SliderSkiCarve;
	private float maxWidth;
	public	Image	ImageProgressSpeed;
	public	Image	ImageProgressGrip;
	public	Image	ImageProgressCarve;


	/// <summary>
	/// Locked disables all buttons and sliders; it is cleared on every exit, so each entry must set
	/// it again.
	/// </summary>
	protected bool         isLocked;
    protected SkiSettings       workingSki;
	protected SkiSettings	originalSki;
	protected bool	wasLockedAtEntry;
	/// <summary>
	/// When false, exiting keeps the edits out of the profile and the race.
	/// </summary>
	public bool SaveOnExitState = true;


	public StateGameSki()
	{
	}



    public SkiSettings EditedSki
    {
        get { return workingSki; }
    }


    public bool HasSkiChanged
    {
        // Needs originalSki set through SetOriginalSki before OnEnter, since OnEnter copies it.
        get { return !originalSki.MatchesSettings(workingSki); }
    }


	public void SetLockState(bool value)
	{
		isLocked = value;
	}


	public void SetOriginalSki(SkiSettings value)
	{
		originalSki = value;
	}


	public bool WasLocked
	{
		get { return wasLockedAtEntry; }
	}


    public override void OnExitState()
    {
		if (HasSkiChanged && SaveOnExitState)
		{
			ModeGameRace m = State.Get<ModeGameRace>();
			XmlDictionary<string> settings = State.Get<ProfileManager>().CurrentProfile.Settings;
			bool appearanceSaver = settings.OnlineSaved.HasValue ? settings.OnlineSaved.Value : false;


			// Settings that are invalid for the current mode, track and weather are replaced by
			// the default preset before they are applied.
			if (m.IsReady && !workingSki.IsValidFor(m.CurrentGameMode, m.CurrentTrackName, m.CurrentWeather))
			{
				workingSki.ApplyDefaultPreset();
			}
			if (appearanceSaver)
			{
				// A previously saved appearance is marked as needing a sync again unless the
				// default preset has made the ski equal to the original.
				settings.OnlineSaved = !HasSkiChanged;
			}
			if(m.IsReady)
				m.SetRaceSettings(workingSki);

			workingSki.SaveToProfile();
		}


		// WasLocked reports the lock state as it was when the screen was left.
		wasLockedAtEntry = isLocked;
		isLocked = false; // not lock state for next time
		base.OnExitState();
    }

	private void updateLayout()
	{
		// The carve bar's full width is the 100-point reference for all three bars; until the
		// first layout it is 0, so the bars have no size.
		maxWidth = ImageProgressCarve.GetCurrentRect().width;

		RefreshSkiView();
	}
    public override void OnEnter()
    {
        base.OnEnter();


        workingSki = new SkiSettings(originalSki);

		Load(GuiReader.LoadSkin(this, "StateGameRaceSkiAdvanced", null));

		(RootControl as Magic.Gui.Unity.Controls.Control).LayoutChanged = updateLayout;

		ButtonCarveMore.OnAction = OnTouchButton;
        ButtonSpeedMore.OnAction = OnTouchButton;
        ButtonCarveLess.OnAction = OnTouchButton;
        ButtonSpeedLess.OnAction = OnTouchButton;
        ButtonGripLess.OnAction = OnTouchButton;
		ButtonGripMore.OnAction = OnTouchButton;
		SliderSkiSpeed.OnSliderChangedHandler = OnSliderChange;
		SliderSkiGrip.OnSliderChangedHandler = OnSliderChange;
		SliderSkiCarve.OnSliderChangedHandler = OnSliderChange;

        RefreshSkiView();
    }

	/// <summary>
	/// Distribute 100 points least modified
	/// </summary>
	void OnTouchButton(Button button)
	{
		// Snapshot taken before the change, used by OnChanged to share the difference.
		SkiSettings v = new SkiSettings(workingSki);
		int index = 0;

		// The Carve buttons change Speed (index 0), the Grip buttons change Jump (index 1), and
		// the Speed buttons change Trick (index 2).
		if (button == ButtonCarveMore)
		{
			workingSki.Speed++;
		}
		else if (button == ButtonCarveLess)
		{
			workingSki.Speed--;
		}
		else if (button == ButtonGripMore)
		{
			workingSki.Jump++;
			index = 1;
		}
		else if (button == ButtonGripLess)
		{
			workingSki.Jump--;
			index = 1;
		}
		else if (button == ButtonSpeedMore)
		{
			workingSki.Trick++;
			index = 2;
		}
		else if (button == ButtonSpeedLess)
		{
			workingSki.Trick--;
			index = 2;
		}

		// Only an increase can exceed 100, so a decrease leaves the total below 100 without
		// rebalancing.
		if (workingSki.TotalScore() > 100)
		{
			OnChanged(index, v);
		}

		RefreshSkiView();
	}

	void OnSliderChange(Slider slider)
	{
		SkiSettings v = new SkiSettings(workingSki);

		// Each slider maps to the same field as its buttons, and all three are read, not only the
		// slider that moved.
		workingSki.Speed = (int)SliderSkiCarve.HandlePosition;
		workingSki.Jump = (int)SliderSkiGrip.HandlePosition;
		workingSki.Trick = (int)SliderSkiSpeed.HandlePosition;

		int index = 0;

		if(slider == SliderSkiGrip)
			index = 1;
		else if(slider == SliderSkiSpeed)
			index = 2;

		// Slider moves always rebalance, so the total returns to 100 even when it was below 100
		// before.
		OnChanged(index, v);

		RefreshSkiView();
	}

	/// <summary>
	/// Shares the change in values[index] between the other two in proportion to their old values,
	/// then forces the total to 100.
	/// </summary>
	void OnChanged( int index, SkiSettings oldSki )
	{
		if (oldSki == null) return;

		float[ ] values = { workingSki.Speed, workingSki.Jump, workingSki.Trick };

		int before = (index + 1) % 3;
		int after = (index + 2) % 3;

		if (oldSki != null)
		{
			float[ ] clone = { oldSki.Speed, oldSki.Jump, oldSki.Trick };
			float change2Before = clone[ before ];
			float change2After = clone[ after ];

			if (change2Before + change2After <= 0)
			{
				// all at 0 => give same chance
				change2Before = change2After = 1;
			}

			float diff = clone[ index ] - values[ index ];
			// Casting truncates toward zero. For example, old (40,30,30) with Speed raised to 50
			// gives diff -10, so each share is -5 and the result is (50,25,25).
			int sub2Before = (int)( diff * change2Before / ( change2Before + change2After ) );
			int sub2After = (int)( diff * change2After / ( change2Before + change2After ) );
			values[ before ] = clone[ before ] + sub2Before;
			values[ after ] = clone[ after ] + sub2After;
			if (values[ index ] + values[ before ] + values[ after ] != 100)
			{
				// floor compensation
				int to = clone[ before ] >= clone[ after ] ? before : after;
				values[ to ] += 100 - values[ index ] - values[ before ] - values[ after ];
			}
		}

		// test negative
		if (values[ before ] < 0)
		{
			values[ after ] += values[ before ];
			values[ before ] = 0;
		}
		else if (values[ after ] < 0)
		{
			values[ before ] += values[ after ];
			values[ after ] = 0;
		}

		workingSki.Speed = (int)(values[ 0 ]);
		workingSki.Jump = (int)(values[ 1 ] );
		workingSki.Trick = (int)(values[ 2 ] );
	}


    protected virtual void RefreshSkiView()
    {
        LabelCarveValue.SetText(workingSki.Speed.ToString());
        LabelSpeedValue.SetText(workingSki.Trick.ToString());
        LabelGripValue.SetText(workingSki.Jump.ToString());

		// The sliders are reset from the values, so a rebalance triggered by one slider moves the
		// other two sliders as well.
		SliderSkiSpeed.HandlePosition = workingSki.Trick;
		SliderSkiGrip.HandlePosition = workingSki.Jump;
		SliderSkiCarve.HandlePosition = workingSki.Speed;

		// Plus buttons show below 100 and minus buttons above 0, and both are hidden while locked.
		ButtonSpeedMore.Visibility = (workingSki.Trick < 100 && !isLocked);
		ButtonCarveMore.Visibility = (workingSki.Speed < 100 && !isLocked);
		ButtonGripMore.Visibility = (workingSki.Jump < 100 && !isLocked);

		ButtonSpeedLess.Visibility = (workingSki.Trick > 0 && !isLocked);
		ButtonCarveLess.Visibility = (workingSki.Speed > 0 && !isLocked);
		ButtonGripLess.Visibility = (workingSki.Jump > 0 && !isLocked);

		ImageProgressCarve.SetRectSize(maxWidth * (workingSki.Speed / 100f));
		ImageProgressGrip.SetRectSize(maxWidth * (workingSki.Jump / 100f));
		ImageProgressSpeed.SetRectSize(maxWidth * (workingSki.Trick / 100f));

        // The label's Uid is its localization key; "%sum%" in that text is replaced with the
        // current total.
        string value = Localizer.Text(LabelSum.Uid);
		value = value.Replace("%sum%", workingSki.TotalScore().ToString());
        LabelSum.SetText(value);

		SliderSkiCarve.IsActive = !isLocked;
		SliderSkiGrip.IsActive = !isLocked;
		SliderSkiSpeed.IsActive = !isLocked;
	}
}
