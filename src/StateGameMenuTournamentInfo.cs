/*
 * Shows a modal info screen for one tournament track entry, which callers set in Entry before
 * entering. Title, dates, qualification threshold, weather and the player's own rank come from
 * local data, and the leader's name and time come from a server request. OnEnter fills the labels
 * and, for non-default profiles, queues a TournamentInfoRequest and opens the network transfer
 * state additively. OnControlNode then receives that transfer and replaces the "?" leader
 * placeholder. Leaving clears Entry, so it must be set again for each visit.
 */
using Client;
using Data.Models;
using Game2;
using Ghosts;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using System.Globalization;

public class StateGameMenuTournamentInfo : StateGameMenuBar
{
    public Magic.Gui.Unity.Controls.Button ButtonBack;
    public XmlTrackActivatorEntry Entry;
    public Magic.Gui.Unity.Controls.Label LabelEndValue;
    public Magic.Gui.Unity.Controls.Label LabelLeader;
    public Magic.Gui.Unity.Controls.Label LabelLeaderValue;
    public Magic.Gui.Unity.Controls.Label LabelQualiTimeValue;
    public Magic.Gui.Unity.Controls.Label LabelStartValue;
    public Magic.Gui.Unity.Controls.Label LabelTimeValue;
    public Magic.Gui.Unity.Controls.Label LabelTitle;
    public Magic.Gui.Unity.Controls.Label LabelWeatherValue;

    public override void OnControlNode(ControlNode node)
    {
        base.OnControlNode(node);
        // Reacts only to a finished network transfer; on a transfer error, a failed request or an
        // empty ranking, the leader fields keep what OnEnter wrote.
        if (node is StateNetworkTransfer)
        {
            StateNetworkTransfer item = node as StateNetworkTransfer;
            if (!item.HadError)
            {
                TournamentInfoRequest func = item.FindCommand<TournamentInfoRequest>();
                if ((((func != null) && !func.IsError()) && (func.RankEntries != null)) && (func.RankEntries.Count > 0))
                {
                    // The first ranking entry is shown as the leader; its time is wrapped in a
                    // CompetitionRank at stage 1 so TrackMenuItem.FormatRank formats it the same
                    // way as the player's own rank.
                    TournamentInfoRequest.RankingEntry rankEntry = func.RankEntries[0];
                    CompetitionRank data = new CompetitionRank {
                        CurrentStage = 1,
                        CurrentTime = rankEntry.time
                    };
                    this.LabelLeader.SetText(rankEntry.name);
                    this.LabelLeaderValue.SetText(TrackMenuItem.FormatRank(data));
                }
            }
        }
    }

    public override void OnExit()
    {
        State.GetState<MenuBarManager>().UnregisterState(this);
        this.Entry = null;
        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        base.IsModal = true;
        // With no entry there is nothing to show, so the state returns to the previous one at
        // once.
        if (this.Entry == null)
        {
            Client.Logger.Log(LogCat.MENU, "StateGameMenuTournamentInfo, entry is null");
            base.GotoPreviousState();
        }
        else
        {
            base.SetRootControl((GuiLayout) GuiReader.LoadState(this, "StateMenuTournamentInfo", null));
            this.SetClickListener();
            State.GetState<MenuBarManager>().RegisterState(this);
            this.ButtonBack.ClickCallback = new Action<Magic.Gui.Unity.Controls.Button>(this.OnButtonClicked);
            // The label's layout text is looked up as a localization key, and its %trackname%
            // placeholder is replaced with the localized track name.
            this.LabelTitle.SetText(Localizer.Get(this.LabelTitle.GetText()).Replace("%trackname%", Localizer.Get(this.Entry.TrackName)));
            this.LabelStartValue.SetText(FormatDate(this.Entry.LocalStartDate));
            this.LabelEndValue.SetText(FormatDate(this.Entry.LocalEndDate));
            this.LabelQualiTimeValue.SetText(ModeGameRace.FormatLapTime(this.Entry.QualificationThreshold));
            this.LabelLeaderValue.SetText("?");
            // Weather is revealed only once server time has been received and lies past the
            // entry's UTC start; until then it stays hidden.
            bool hasStart = false;
            if (State.GetState<StateServerTimeManager>().Received)
            {
                hasStart = State.GetState<StateServerTimeManager>().CurrentServerTimeUtc > this.Entry.StartDateUtc;
            }
            this.ShowWeather(hasStart);
            Dictionary<int, CompetitionRank> competitionRanks = State.GetState<GameDataManager>().CompetitionRanks;
            CompetitionRank data = null;
            if (competitionRanks != null)
            {
                // A missing rank dictionary or a missing id leaves data null, which is passed to
                // FormatRank as it is.
                competitionRanks.TryGetValue(this.Entry.Id, out data);
            }
            this.LabelTimeValue.SetText(TrackMenuItem.FormatRank(data));
            // The default profile never sends the leader request, so its leader label stays "?".
            if (!State.GetState<ProfileManager>().CurrentProfile.IsDefaultProfile)
            {
                State.GetState<StateNetworkTransfer>().AddCommand(new TournamentInfoRequest(this, this.Entry.Id, 1, TournamentInfoRequest.TournamentRequestKind.Everyone));
                base.SwitchStateAdditive<StateNetworkTransfer>();
            }
        }
    }

    protected virtual XmlTrackActivatorEntry GetEntry()
    {
        return this.Entry;
    }

    /// <summary>
    /// Formats with the standard "g" pattern (short date plus short time) of a culture built from
    /// the edition's culture and the user's language.
    /// </summary>
    public static string FormatDate(DateTime date)
    {
        string language = State.GetState<UserConfigManager>().Config.Language;
        string culture = State.GetState<GameArgumentsBase>().Edition.Culture;
        CultureInfo info = LocaleUtility.CreateCulture(culture, language);
        return date.ToString("g", info);
    }

    /// <summary>
    /// Overridable; here the weather id is cast to the Weather enum and the enum name is used as
    /// the localization key.
    /// </summary>
    protected virtual void ShowWeather(bool hasStart)
    {
        if (hasStart)
        {
            Weather id = (Weather) this.Entry.WeatherId;
            this.LabelWeatherValue.SetText(Localizer.Get(id.ToString()));
        }
        else
        {
            this.LabelWeatherValue.SetText("?");
        }
    }

    private void OnButtonClicked(Magic.Gui.Unity.Controls.Button btn)
    {
        base.GotoPreviousState();
    }
}
