/*
 * Player profile screen showing the name, the flag, login and logout buttons, an XP bar and a grid
 * of statistic label pairs. OnEnter reads the layout, wires the buttons, creates the
 * XpBarController and fills everything through RefreshProfile, which also opens StateCupRank so
 * that cup ranks can be written in when it closes. Profile, billing and locale notifications
 * trigger a refresh again. An XP tally animates the bar and counts down the XP-needed label with a
 * CoinTween, which UpdateOrdered advances every frame. OnChildClosed updates the matching part of
 * the screen when an auth state, the location picker or the cup rank state closes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Magic.Game.Common.Profile;
using Magic.Game.Common.User;

using Magic.Game.Common;

using App.Experience;
using Api.Requests;
using Client;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StatePlayerProfile : StateGameMenuBar
{
	public Button ButtonEdit;
	public Button ButtonLogin;
	public Button ButtonLogout;
	public Button ButtonNation;
	public Button ButtonRanking;

	public Canvas CanvasStats;

	public Image ImageFlag;
	public Image ImageXpBar;

	public Label LabelUsername;

	public Label LabelCurrentLevel;
	public Label LabelNextLevel;

	public Label LabelEdit;
	public Label LabelLogin;
	public Label LabelLogout;
	public Label LabelNation;

	public Label LabelRanking;
	/// <summary>
	/// Value labels handed out by FetchFreeLabel in Refresh_Stats and filled with rank text when
	/// StateCupRank closes; they are null if the stats canvas runs out of label pairs.
	/// </summary>
	private Label mPlayerBestRank;
	private Label mTournamentBestRank;

	/// <summary>
	/// XP still needed for the next level, as set by Refresh_XpNeeded; it is the start value of the
	/// countdown tween.
	/// </summary>
	private float mFetchedValue;

	public Label LabelXpNeeded;
	/// <summary>
	/// Pool of unused stat labels; Refresh_Stats refills it from CanvasStats, and FetchFreeLabel
	/// takes two from the front at a time.
	/// </summary>
	private List<Label> mStatsLabels = new List<Label>();

	private XpBarController mLevelStat;
	private CoinTween mXpNeededFade;
	private XmlUserConfig mUserConfig;

	protected override void RefreshXpBar()
	{
		base.RefreshXpBar();

		mLevelStat.UpdateBarWidth();
	}

	public override void OnChildClosed(ControlNode control)
	{
		base.OnChildClosed(control);

		// After an auth state closes, the profile and level controls refresh whether it succeeded
		// or not; OnAuthStateChanged runs only when HasAuthError returns false.
		if (IsAuthState(control))
		{
			RefreshProfile();

			if (!HasAuthError(control))
			{
				OnAuthStateChanged(control);
			}

			UpdateFancyLevelControls();
		}
		else if (control is StateGameMenuLocation)
		{
			ImageFlag.SetTexture(GetFlagTexture2D());
		}
		else if (control is StateCupRank)
		{
			StateCupRank cupState = control as StateCupRank;
			StateCupRank.CupContainer container = cupState.CurrentCupContainer;
			if (null != container)
			{
				string rank = Localizer.Get("Rank");
				if (null != container.PlayerRank)
				{
					// A negative rank is shown as "?"; rank 12 gives the localised "Rank" followed
					// by " 12".
					string rankText = string.Format(rank + " {0}", container.PlayerRank.mRank >= 0 ? container.PlayerRank.mRank.ToString() : "?");
					mTournamentBestRank.SetText(rankText);
				}

				if (null != container.GlobalRank)
				{
					string rankText = string.Format(rank + " {0}", container.GlobalRank.mRank >= 0 ? container.GlobalRank.mRank.ToString() : "?");
					mPlayerBestRank.SetText(rankText);
				}
			}
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();

		Read(GuiReader.ReadLayout(this, "StatePlayerProfile", null));

		ButtonLogin.CallBack = OnLoginButtonClicked;
		ButtonLogout.CallBack = OnLogoutButtonClicked;
		ButtonEdit.CallBack = OnEditButtonClicked;
		ButtonNation.CallBack = OnNationButtonClicked;
		ButtonRanking.CallBack = OnRankingButtonClicked;

		RootControl.LayoutChanged = RefreshXpBar;

		mLevelStat = new XpBarController(RootControl);
		UpdateFancyLevelControls();
		mXpNeededFade = null;

		RefreshProfile();

		mUserConfig = State.GetInstance<UserConfigManager>().Config;
	}

	private void LoadCupRankings()
	{
		string url = Localizer.Get("CupRankingUrl", string.Empty);
		string name = string.Empty;
		XmlProfile profile = State.GetInstance<ProfileManager>().CurrentProfile;
		if (!profile.IsDefaultProfile)
		{
			name = profile.Player.Nickname;
		}

		State.GetInstance<WebViewPluginManager>().ParseBuildUrl(ref url);
		url = url.Replace("%nick%", name);
		OpenState<WebViewPluginManager>().LogUrl(url);
	}

	public override void OnNotified(object values, ref bool refreshed)
	{
		base.OnNotified(values, ref refreshed);

		if (values is ProfileManager.ProfileChangedEvent)
		{
			RefreshProfile();
			UpdateFancyLevelControls();
		}
		else if (values is IabManager.BillingContext)
		{
			RefreshProfile();
			UpdateFancyLevelControls();
		}
		else if (values is LocaleUtility.LocaleDefaults)
		{
			RefreshProfile();
		}
		else if (values is XpManager.XpTallyMessage)
		{
			XpManager.XpTallyMessage message = values as XpManager.XpTallyMessage;
			// The tally is summed into a single gain, and the label counts down over 1 second from
			// the needed XP to needed minus gained; 500 needed and 120 gained tween from 500 to
			// 380.
			int gainedXp = message.Tally.Sum();
			mLevelStat.AnimateGain(gainedXp);

			float from = mFetchedValue;
			float to = mFetchedValue - gainedXp;

			mXpNeededFade = new CoinTween(null, LabelXpNeeded, from, to, 1f, null);
			// When the tween finishes, ColorNeeded drops it and recomputes the value from
			// XpManager, so the final text matches the real state.
			mXpNeededFade.OnFinished = ColorNeeded;
			mXpNeededFade.updateCallback = OnNeededXpToolTip;
			mXpNeededFade.Start();
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		if (null != mLevelStat)
		{
			mLevelStat.Update();
		}

		if (null != mXpNeededFade)
		{
			mXpNeededFade.Update(Time.deltaTime);
		}

	}

	protected virtual bool IsAuthState(ControlNode control)
	{
		return control is StateMenuSignup || control is StateMenuLogin || control is StateMenuRegister || control is StateMenuProfileDelete;
	}

	protected virtual void OnAuthStateChanged(ControlNode control)
	{
	}

	/// <summary>
	/// Login and register report HadError, and profile delete counts a cancel as an error; any
	/// other control, signup included, is reported as an error, so OnAuthStateChanged is skipped
	/// for it.
	/// </summary>
	protected virtual bool HasAuthError(ControlNode control)
	{
		StateMenuLogin loginState = control as StateMenuLogin;
		if (null != loginState)
		{
			return loginState.HadError;
		}

		StateMenuRegister registerState = control as StateMenuRegister;
		if (null != registerState)
		{
			return registerState.HadError;
		}

		StateMenuProfileDelete deleteState = control as StateMenuProfileDelete;
		if (null != deleteState)
		{
			return deleteState.Cancelled;
		}

		return true;
	}

	protected virtual void RefreshProfile()
	{
		Magic.Game.Common.Profile.XmlProfile profile = State.GetInstance<ProfileManager>().CurrentProfile;

		bool loggedIn = !profile.IsDefaultProfile;
		LabelUsername.SetText(loggedIn ? profile.Player.Nickname : Localizer.Get(profile.Player.Nickname, profile.Player.Nickname));
		ImageFlag.SetTexture(GetFlagTexture2D());
		ButtonLogout.Visible = LabelLogout.Visible = loggedIn;
		ButtonLogin.Visible = LabelLogin.Visible = !loggedIn;

		// Disable login / logout / profile selection during a race!
		bool isOnline = State.GetInstance<ModeGameMenu>().IsActive();
		ButtonLogin.SetEnabled(isOnline);
		ButtonLogout.SetEnabled(isOnline);

		ButtonEdit.SetEnabled(loggedIn);

		Refresh_Stats();
	}

	/// <summary>
	/// Splits a count of seconds into hours, minutes and seconds: 3725 gives time 62 and hours 1,
	/// then 2 minutes and 5 seconds left, so "1h 02m 05s"; hours are not zero-padded.
	/// </summary>
	private string SecondsToString(int currentTime)
	{
		var seconds = currentTime;
		var time = seconds / 60;
		var hours = time / 60;
		time -= hours * 60;
		seconds -= hours * 3600 + time * 60;
		return hours + "h " + time.ToString("00") + "m " + seconds.ToString("00") + "s";
	}

	private Texture2D GetFlagTexture2D()
	{
		Magic.Game.Common.Profile.XmlProfile profile = State.GetInstance<ProfileManager>().CurrentProfile;
		int location = profile.Player.Location;

		var flagName = string.Empty;
		XmlAppEdition edition = State.GetInstance<GameArgumentsBase>().Edition;
		if (null != edition)
		{
			if (edition.Locations.Length > 0)
			{
				flagName = edition.GetLocationFlag(location);
			}
			else
			{
				flagName = edition.Flag;
			}
		}

		// An edition with locations uses the player's location flag and one without uses the
		// edition-wide flag; if there is no edition or the name is empty, INT is used.
		return AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/" + (flagName.Length > 0 ? flagName : "INT") + ".png", true) as Texture2D;
	}

	private void UpdateFancyLevelControls()
	{
		mLevelStat.Reload();

		Refresh_XpNeeded();
	}

	private void ColorNeeded()
	{
		mXpNeededFade = null;

		Refresh_XpNeeded();
	}
	private Label FetchFreeLabel(string leftText, string rightText)
	{
		// Takes the first two pooled labels as the caption and the value, sets and shows them,
		// removes them from the pool and returns the value label; with fewer than two left it
		// returns null and shows nothing, so the call order decides which row each stat fills.
		if (mStatsLabels.Count >= 2)
		{

			Label leftLabel = mStatsLabels[0];
			Label rightLabel = mStatsLabels[1];
			leftLabel.SetText(leftText);
			rightLabel.SetText(rightText);
			leftLabel.Visible = true;
			rightLabel.Visible = true;

			// remove from stat entry list
			mStatsLabels.RemoveAt(0);
			mStatsLabels.RemoveAt(0);

			return rightLabel;
		}
		else
			return null;
	}

	private void SetNeededXp(float needed)
	{
		string suffix = Localizer.Get("StatePlayerProfile.XpNeeded");
		LabelXpNeeded.SetText(Math.Truncate((double)needed) + " " + suffix);
	}

	private void Refresh_Stats()
	{
		// Every stat label is hidden first and shown again only when FetchFreeLabel fills its
		// pair.
		mStatsLabels = CanvasStats.GetAllControlsByType<Label>().ToList();

		// hide all default labels
		foreach (Label label in mStatsLabels)
		{
			label.Visible = false;
		}

		XpProgressState statistics = AchievementServer.GetCurrentProgress() as XpProgressState;
		StatsStore data = statistics.Stats();

		bool loggedIn = !State.GetInstance<ProfileManager>().CurrentProfile.IsDefaultProfile;
		// The %r% placeholder becomes empty when logged in and "?" for the default profile, as a
		// placeholder until the cup ranks arrive.
		string d22 = Localizer.Get("AchievementTrackValue").Replace("%r%", loggedIn ? "" : "?");

		mTournamentBestRank = FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsWorldCup"), d22);
		d22 = Localizer.Get("AchievementTrackValue").Replace("%r%", loggedIn ? "" : "?");
		mPlayerBestRank = FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsBonusCup"), d22);

		// load cup rankings and update our labels
		{
			StateCupRank statecup = State.GetInstance<StateCupRank>();
			ControlNode statecupnode = statecup;
			// StateCupRank opens only if it is not already active; when it closes, OnChildClosed
			// writes its ranks into the two labels fetched above.
			if (!statecupnode.IsActive())
			{
				OpenState<StateCupRank>();
			}
		}


		FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsPlaytime"), SecondsToString(data.PlayTime()));
		FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsFinished"), "" + data.CompletedRaces());
		// Raw values are scaled by 0.001 before formatting; a MaxJump of 2345 shows as "2.35 m",
		// and a Distance of 12500 as "12.50 km".
		d22 = "" + (data.MaxJump() * 0.001f).ToString("0.00") + " m";
		FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsJump"), "" + d22);
		d22 = "" + (data.Distance() * 0.001f).ToString("0.00") + " km";
		FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsDistance"), "" + d22);
		// TopSpeed is multiplied by 3.6 and 0.001 and made non-negative; 10000 shows as "36.00
		// km/h".
		float speedDisplay = Mathf.Abs(data.TopSpeed() * 3.6f * 0.001f);
		d22 = "" + speedDisplay.ToString("0.00") + " km/h";
		FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsSpeed"), "" + d22);
		FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsCrashes"), "" + data.Crashes());
		d22 = "" + data.DuelWinRatio().ToString("0.00");
		FetchFreeLabel(Localizer.Get("StatePlayerProfile.StatsDuelsRatio"), "" + d22);
	}

	private void Refresh_XpNeeded()
	{
		XpManager xp = State.GetInstance<XpManager>();

		double currentXp = xp.XpCostOfCurrentLevel();
		double lastSetXp = xp.XpIntoLevel();

		// Needed XP is the level cost minus the XP into the level, rounded up; a cost of 1000 with
		// 620.5 in gives 380.
		mFetchedValue = (int)Math.Ceiling(currentXp - lastSetXp);

		SetNeededXp(mFetchedValue);
	}

	private void OnLoginButtonClicked(Button button)
	{
		RunDeferred(OnLoginButtonClickedState, false);
	}

	private void OnLogoutButtonClicked(Button button)
	{
		RunDeferred(OnLogoutButtonClickedState, false);
	}

	private void OnEditButtonClicked(Button button)
	{
		// EditData is set on the shared StateMenuLogin instance, the same one that
		// OnEditButtonClickedState opens after the deferral.
		State.GetInstance<StateMenuLogin>().EditData = true;
		RunDeferred(OnEditButtonClickedState, false);
	}

	private void OnNationButtonClicked(Button button)
	{
		CallState(State.GetInstance<StateGameMenuLocation>());
	}

	private void OnRankingButtonClicked(Button button)
	{
		LoadCupRankings();
	}

	private void OnNeededXpToolTip(double xpValue)
	{
		// The tweened value is truncated to a whole number before it is shown.
		int iXpValue = (int)xpValue;
		SetNeededXp((float)iXpValue);
	}

	private void OnLoginButtonClickedState()
	{
		OpenState<StateMenuSignup>();
	}

	private void OnLogoutButtonClickedState()
	{
		OpenState<StateMenuProfileDelete>();
	}

	private void OnEditButtonClickedState()
	{
		OpenState<StateMenuLogin>();
	}
}
