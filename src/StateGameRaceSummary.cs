/*
 * Shows the race result screen and the XP earned. OnOpen loads the layout, picks the title from
 * the race type and personal best, and fills in the time labels. It then either reshows the last
 * XP breakdown or, through CalculateXp, grants the new XP and broadcasts a summary. XP events come
 * back through HandleEvent into queues. UpdateOrdered tallies them into the panel, whose callback
 * starts the bar animation. The queued level-up is applied when the animation ends, or at close at
 * the latest. OnClose also resets the public options for the next opening.
 */
using System.Collections.Generic;
using App.Experience;
using Ghosts;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameRaceSummary : StateGameMenuBar
{
    public Button ButtonOk;
    public Button ButtonTest;
    public Button ButtonTest2;
    public Canvas CanvasSummary;
    public Image ImageBg;
    public Image ImageXpBar;
    public Image ImageXpBooster;
    public Canvas CanvasXpBooster;
    public Label LabelAchievementXp;
    public Label LabelAchievementXpValue;
    public Label LabelBaseXp;
    public Label LabelBaseXpValue;
    public Label LabelXpMultiplier;
    public Label LabelCurrentLevel;
    public Label LabelDiff;
    public Label LabelDuelsWon;
    public Label LabelNextLevel;
    public Label LabelSuccessXp;
    public Label LabelSuccessXpValue;
    public Label LabelSumXpValue;
    public Label LabelTime;
    public Label LabelTitle;
    public Label LabelXpGain;
    public string Message;
    public bool MakeModal = true;
    public bool OpenLastSummary;
    public bool PassiveFriendDuel;
    public Text TextMessage;
    protected XmlGameEdition Edition;
    protected RaceGameData CurrentRecord;
    protected bool IsPersonalBest;
    protected RaceGameData BestRecord;
    protected float raceTime;
    private int mDuelsWon;
    protected ModeGameRace RaceMode;
    private XpManager mXp;
    private List<XpManager.XpAddedEvent> mXpGainList;
    private XpBarController mXpBar;
    private XpSummaryPanel mXpDetails;
    protected bool IsFriendDuel;
    private List<XpManager.LevelUpEvent> mXpDoneList;
    private int mXpGainListCnt;
    private List<XpManager.XpTallyMessage> mXpDetailsList = new List<XpManager.XpTallyMessage>();
    public System.Action CallbackFinishedAnimation;
     
    protected override void OnActivated()
    {
        base.OnActivated();
        // mXpBar is created in OnOpen, so this relies on OnOpen having run first.
        mXpBar.UpdateBarWidth();
    }

    private void SendXpDetails()
    {
        // Sends each queued tally once and then empties the queue, so ShowXp and OnClose never
        // send the same tally twice.
        foreach (XpManager.XpTallyMessage xpDetail in mXpDetailsList) ControlNode.Broadcast(xpDetail, true);
        
        mXpDetailsList.Clear();
    }

    public override void OnClose()
    {
        SendXpDetails();
        if (MakeModal)
        {
            State.Get<MenuBarManager>().UnregisterState(this);
        }
        
        CallbackFinishedAnimation = null;
        // Applies a level-up that is still queued because the bar animation did not finish before
        // closing.
        XpDoneHandler();
        mXpDetails.Reset();
        mXpBar = null;
        MakeModal = true;
        Message = null;
        PassiveFriendDuel = false;
        mDuelsWon = 0;
        OpenLastSummary = false;
        base.OnClose();
    }

    public override void OnOpen()
    {
        base.OnOpen();
        mXpGainListCnt = 0;
        mXpGainList = new List<XpManager.XpAddedEvent>();
        mXpDoneList = new List<XpManager.LevelUpEvent>();
        mXp = State.Get<XpManager>();
        Edition = State.Get<GameArgumentsBase>().Edition as XmlGameEdition;
		RaceMode = State.Get<ModeGameRace>();
        BestRecord = null;
        CurrentRecord = null;
        IsPersonalBest = false;
        // Without a local player, both records stay null and the time and difference labels are
        // left unchanged.
        if (RaceMode.RaceWorld != null && RaceMode.RaceWorld.getLocalPlayer() != null)
        {
            CurrentRecord = RaceMode.RaceWorld.getLocalPlayer().Result;
            BestRecord = LocalPlayerBestTime();
        }
        // Must be set before switchState builds the layout.
        IsModal = MakeModal;
        switchState(GuiReader.getStateFromXmlObject(this, "StateGameRaceSummary", GetExtraLayouts()));
        ButtonOk.PressedHandler = ButtonHandler;
        UpdateControls();
        if (State.Get<XpManager>().IsBoosterActive())
        {
            string name = State.Get<XpManager>().Booster.type().GetImage(2);
            ImageXpBooster.setTexture(AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/" + name, true) as UnityEngine.Texture2D);
            float x = State.Get<XpManager>().Booster.factor();
            // For example, a factor of 1.5 is shown as "x1.5".
            LabelXpMultiplier.setText("x" + x.ToString("0.0"));
        }
        // The XP breakdown labels stay hidden unless ShowXpDetailsDesign shows them.
        LabelDuelsWon.Visible = false;
        CanvasXpBooster.Visible = false;
		LabelBaseXp.Visible = false;
		LabelSuccessXp.Visible = false; 
		LabelAchievementXp.Visible = false;
		LabelBaseXpValue.Visible= false;
        LabelSuccessXpValue.Visible= false;
        LabelAchievementXpValue.Visible= false;
        LabelSumXpValue.Visible= false;
        LabelXpGain.Visible = false;
		IsFriendDuel = RaceMode.CurrentRaceType == RaceType.DUEL_FRIEND;
        if (MakeModal)
        {
            State.Get<MenuBarManager>().RegisterState(this);
        }
        else
        {
            ImageBg.Visible = false;
            CanvasMenuBar.Visible = false;
        }

        if (CurrentRecord != null)
        {
            var finishTimeOld = State.Get<Hud>().BestTimeBeforeStarting;
            var diff = CurrentRecord.TotalFinalTime() - finishTimeOld;
            // Only a real improvement over an earlier time counts toward the rate-app counter. An
            // old time of 0 means no earlier record, so IsPersonalBest is still true and the
            // difference label is left empty.
            var isNewPersonalBest = finishTimeOld > 0 && this.NewPersonalBest(CurrentRecord.TotalFinalTime(), finishTimeOld);
            IsPersonalBest = finishTimeOld == 0 || isNewPersonalBest;
            
            if (isNewPersonalBest)
            {
                State.Get<PromptManager>().RateTheApp.RecordBestTime();
            }

            LabelTime.setText(ModeGameRace.FormatLapTime(CurrentRecord.TotalFinalTime()));
            LabelDiff.setText(finishTimeOld > 0 ? ModeGameRace.FormatLapTimeSigned(diff) : string.Empty);
        }

        // A personal best outside a duel takes priority over both duel titles.
        if (!RaceMode.IsDuel && IsPersonalBest)
        {
            var flurryEvents = State.Get<GameFlurryPluginManager>().BuildRaceDetails();
            State.FlurryEvent("gp_personalbest", flurryEvents);
            if (RaceMode.IsTraining)
            {
                LabelTitle.setText(Client.Localizer.Translate("StateGameRaceSummary.TrainingBest"));
            }
            else
            {
                LabelTitle.setText(Client.Localizer.Translate("StateGameRaceSummary.PersonalBest"));
            }

            OnPersonalBest();
        }
        else if (PassiveFriendDuel)
        {
            LabelTitle.setText(Client.Localizer.Translate("StateGameRaceSummary.FriendDuel"));
            CountDuelsWon();
            OnFriendDuel();
        }
        else if (RaceMode.IsDuel)
        {
            if (IsFriendDuel)
            {
                LabelTitle.setText(Client.Localizer.Translate("StateGameRaceSummary.FriendDuel"));
            }
            else
            {
                LabelTitle.setText(Client.Localizer.Translate("StateGameRaceSummary.PublicDuel"));
            }

            LabelDiff.Visible = false;
            if (CurrentRecord != null && BestRecord != null)
            {
                // Compares against the first race-info entry that does not override rank. The
                // difference is shown only if it is negative and the local player won, and the
                // hook runs for every negative difference.
                var diff = CurrentRecord.TotalFinalTime() - BestRecord.TotalFinalTime();
                LabelDiff.setText(ModeGameRace.FormatLapTimeSigned(diff));
                if (diff < 0)
                {
                    LabelDiff.Visible = diff < 0 && RaceMode.Duel.amIWinner;
                    OnDuelLost();
                }
            }
        }
        else
        {
            LabelTitle.setText(Client.Localizer.Translate("StateGameRaceSummary.Finished"));
            LabelDiff.Visible = false;
        }

        if (!string.IsNullOrEmpty(Message))
        {
            TextMessage.setText(Message);
        }
        else
        {
            TextMessage.Visible = false;
        }

        mXpBar = new XpBarController(RootControl);
        mXpBar.Reload();
        // Reshowing the last summary reuses the existing panel's totals and grants no new XP.
        if (OpenLastSummary)
        {
            ShowXpDetailsDesign();
        }
        else
        {
            mXpDetails = new XpSummaryPanel(RootControl);
            CalculateXp();
        }
        ButtonTest.Visible = ButtonTest2.Visible = false;
    }

    protected virtual void OnPersonalBest()
    {
    }

    protected virtual void OnFriendDuel()
    {
    }

    protected virtual void OnDuelLost()
    {
    }

    /// <summary>
    /// Profile or billing changes refresh the bar. Level-up and XP-added events are queued and
    /// handled in UpdateOrdered and XpDoneHandler.
    /// </summary>
    public override void HandleEvent(object aMessage, ref bool aBubbleDown)
    {
        base.HandleEvent(aMessage, ref aBubbleDown);
        if (aMessage is ProfileManager.ProfileChangedEvent)
        {
            mXpBar.Reload();
        }else if (aMessage is IabManager.BillingContext)
        {
            mXpBar.Reload();
        }
        else if (aMessage is XpManager.LevelUpEvent)
        {
            XpManager.LevelUpEvent levelUp = aMessage as XpManager.LevelUpEvent;
            mXpDoneList.Add(levelUp);
        }
        else if (aMessage is XpManager.XpAddedEvent)
        {
            XpManager.XpAddedEvent data = aMessage as XpManager.XpAddedEvent;
            mXpGainList.Add(data);
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
		// When new gains have arrived, all queued gains are summed into one tally. For example,
		// the three grants from CalculateXp become one panel entry. After the list is cleared the
		// stored count is 0, so each batch is shown once.
		if (mXpGainListCnt != mXpGainList.Count)
		{
			XpTally counters = new XpTally(0, 0, 0);
			foreach(XpManager.XpAddedEvent data in mXpGainList)
			{
				counters.AddXp(data);
			}

			// The panel calls ShowXp when it is done, which starts the bar animation.
			mXpDetails.Show(counters, new System.Action(this.ShowXp));
			mXpGainList.Clear();
			mXpDetailsList.Add(new XpManager.XpTallyMessage() {Tally = counters});
			}
		mXpGainListCnt = mXpGainList.Count;

		if (mXpDetails != null)
		{
			mXpDetails.Update();
		}

        if (mXpBar != null)
        {
            mXpBar.Update();
        }
    }

    protected virtual List<string> GetExtraLayouts()
    {
        return new List<string>();
    }

    private void AddCalculatedExp(int aExpPoints, int aSuccessPoints, int aAchievementPoints)
    {
        mXp.GrantXp(aExpPoints, XpManager.XpSource.Base, false);
        mXp.GrantXp(aSuccessPoints, XpManager.XpSource.Success, false);
        mXp.GrantXp(aAchievementPoints, XpManager.XpSource.Achievement, false);
    }

	/// <summary>
	/// Collects three XP amounts: pending progress XP, session XP plus the race bonus, and pending
	/// XP for -1. Each one is passed through ChargeBonusXp before it is granted. The gains come
	/// back as XpAddedEvents.
	/// </summary>
	private void CalculateXp()
	{        
	    var add = Api.Requests.AchievementServer.GetProgressState() as XpProgressState;
        var baseExp = add.GameProgress().PendingXp();
        var successExp = add.GameProgress().SessionXp() + mXp.RaceXpBonus(CurrentRecord, IsPersonalBest);
        var achievementExp = add.GameProgress().PendingXp(-1);
	    baseExp = mXp.ChargeBonusXp((float)baseExp);
	    successExp = mXp.ChargeBonusXp((float)successExp);
	    achievementExp = mXp.ChargeBonusXp((float)achievementExp);

	    var counters = new XpTally(baseExp, successExp, achievementExp);
	    AddCalculatedExp(baseExp, successExp, achievementExp);

	    // Reads the playtime before resetting it, so the next summary counts from this point.
	    var playtimeUntilSummary = add.GameProgress().PlaytimeSeconds();
	    add.GameProgress().ResetPlaytime();

        var x = new RaceSummaryData
	          { 
	              Race = CurrentRecord, 
	              TotalXp = counters.BoostedTotalXp(),
                  BaseXp = counters.BaseXp,
                  AchievementXp = counters.AchievementXp,
                  SuccessXp = counters.SuccessXp,
                  PlaytimeSec = playtimeUntilSummary,
                  IsBooster = mXpDetails.IsBoosterActive()
	          };
	   ControlNode.Broadcast(x, true);
	   Client.Logger.Log(LogCat.GAMEPLAY, x.ToString());
	}

    public class RaceSummaryData
    {
        public int AchievementXp;
        public int BaseXp;
        public bool IsBooster;
        public int PlaytimeSec;
        public RaceGameData Race;
        public int SuccessXp;
        public int TotalXp;
        public override string ToString()
        {
            return "TotalXp: " + TotalXp + 
                " BaseXp: " + BaseXp + 
                " SuccesXp: " + SuccessXp + 
                " AchievementXp: " + AchievementXp +
                " PlaytimeUntilSummarySec: " + PlaytimeSec;
        }
    }

	/// <summary>
	/// When GetResultKind returns 0, a larger value counts as better. Otherwise a smaller one does.
	/// For example, with kind 0, 1200 against 1000 is a new best.
	/// </summary>
	private bool NewPersonalBest(int aTime, int aTimeOld)
    {
        var game = Controls.MiniMode.Create(State.Get<ModeGameRace>().CurrentGameMode, string.Empty, null);
        if (game.GetResultKind() == 0)
        {
            return aTime > aTimeOld;
        }

        return aTime < aTimeOld;
    }

    /// <summary>
    /// Returns the race data of the first entry that does not override rank, or null if every entry
    /// does.
    /// </summary>
    private RaceGameData LocalPlayerBestTime()
    {
        RaceGameData best = null;
        for (int i = 0; i < RaceMode.RaceInfo.GetEntryCount(); i++)
        {
            var entry = RaceMode.RaceInfo.GetEntry(i);
            if (!entry.OverridesRank)
            {
                best = entry.RaceData;
                break;
            }
        }

        return best;
    }

    /// <summary>
    /// The bar animates the boosted total shown by the panel. Its completion callback then applies
    /// the queued level-up.
    /// </summary>
    private void ShowXp()
    {
        int boostedXp = mXpDetails.CurrentBoostedXp();
        mXpBar.FillCompleted = new System.Action(OnXpFillCompleted);
        mXpBar.LevelIncreased = new System.Action(OnLevelIncreased);
        mXpBar.AnimateGain(boostedXp);
        SendXpDetails();
    }

    private void OnLevelIncreased()
    {
    }

    private void OnXpFillCompleted()
    {
        XpDoneHandler();
        InvokeFinishedAnimation();
    }

    private void InvokeFinishedAnimation()
    {
        if (CallbackFinishedAnimation != null)
        {
            CallbackFinishedAnimation();
        }
    }

    /// <summary>
    /// Only the first queued event's PreviousLevel is passed on, so several level-ups in one
    /// summary lead to a single ApplyLevelUp call. Returns whether anything was applied.
    /// </summary>
    private bool XpDoneHandler()
    {
        if (mXpDoneList.Count > 0)
        {
            var previousLevel = mXpDoneList[0].PreviousLevel;
            mXp.ApplyLevelUp(previousLevel);
            mXpDoneList.Clear();
            return true;
        }

        return false;
    }

    private void ShowXpDetailsDesign()
    {
        LabelBaseXp.Visible = true;
        LabelSuccessXp.Visible = true;
        LabelAchievementXp.Visible = true;
        LabelBaseXpValue.Visible = true;
        LabelSuccessXpValue.Visible = true;
        LabelAchievementXpValue.Visible = true;
        LabelSumXpValue.Visible = true;
        LabelXpGain.Visible = true;
        LabelBaseXpValue.setText(AddExpString(mXpDetails.BaseXpTotal()));
        LabelSuccessXpValue.setText(AddExpString(mXpDetails.SuccessXpTotal()));
        LabelAchievementXpValue.setText(AddExpString(mXpDetails.AchievementXpTotal()));
        LabelSumXpValue.setText(mXpDetails.BoostedXpTotal() + " " + Client.Localizer.Translate("Xp"));
        LabelXpGain.setText(AddExpString(mXpDetails.BoostedXpTotal()));
        CanvasXpBooster.Visible = mXpDetails.IsBoosterActive();
    }

    /// <summary>
    /// For example, 40 becomes "+40" followed directly by the translated "Xp", with no space.
    /// </summary>
    private string AddExpString(int aXpValue)
    {
        return "+" + aXpValue + Client.Localizer.Translate("Xp");
    }

    private void CountDuelsWon()
    {
        mDuelsWon++;
        // Picks the singular or plural text by count and puts the number in place of "%count%".
        var text = mDuelsWon == 1 ? Client.Localizer.Translate("StateGameRaceSummary.DuelWon") : Client.Localizer.Translate("StateGameRaceSummary.DuelsWon");
        text = text.Replace("%count%", string.Empty + mDuelsWon);
        LabelDuelsWon.setText(text);
        LabelDuelsWon.Visible = true;
        LabelDiff.Visible = false;
    }

    #region EventHandler

    private void ButtonHandler(Button aButton)
    {
        Finish();
    }

    #endregion
}
