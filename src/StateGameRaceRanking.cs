using System.Collections.Generic;
using System.Linq;
using BuildConfiguration;
using Client;
using Data.Models;
using Ghosts;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using RankingEntry = Game2.TournamentInfoRequest.RankingEntry;

/**
 * State showing the rankings at the end of a race.
 */
public class StateGameRaceRanking : State
{
    //!< Duration of the fade between the name and the social name of a row
    private const float FadeDuration = 0.5f;
    //!< Interval between two fades of the name and the social name of a row
    private const float FadeInterval = 3f;
    //!< Index of the friends ranking page
    private const int PageFacebook = 2;
    //!< Index of the international ranking page
    private const int PageInternational = 0;
    //!< Index of the national ranking page
    private const int PageNational = 1;
    //!< Maximum number of entries shown in the friends ranking
    private const int MaxFacebookEntries = 9;

    //!< Magic.Gui.Unity.Controls.Button object that switches the shown ranking page
    public Button ButtonRanking;
    //!< Magic.Gui.Unity.Controls.Button object that opens the web ranking
    public Button ButtonWebRanking;
    //!< Magic.Gui.Unity.Controls.Canvas object representing the whole state content
    public Canvas CanvasContent;
    //!< Magic.Gui.Unity.Controls.Canvas object used as template of a ranking row
    public Canvas CanvasRank;
    public Canvas CanvasRanking;
    public Canvas CanvasRankingRoot;
    //!< Magic.Gui.Unity.Controls.Canvas object holding the ranking page switch
    public Canvas CanvasRankingSwitch;
    //!< Ghost data the player raced against in training
    public RaceGameData GhostDataTraining;
    public Image ImageFb;
    public Image ImageRanking;
    public Label LabelRankTitle;
    //!< National ranking
    public List<RankingEntry> Ranking;
    //!< International ranking
    public List<RankingEntry> RankingInt;
    //!< Flag telling if the player has beaten the training ghost
    private bool playerWins;
    private XmlAppEdition edition;
    //!< Flag suspending the name fade until the next fade interval
    private bool fadeOnHold;
    private bool isExtraTrack;
    private bool isTournament;
    private bool isTraining;
    private string playerName;
    private ModeGameRace mode;
    private int currentPage;
    private List<RankingPage> pages;
    //!< Flag telling if the social name is faded in (true) or out (false)
    private bool showSocialName;
    //!< The timer of the name fade, negative when no fade is running
    private float fadeTimer;
    private StateWorldLeaders worldLeaders;
    public List<int> QualifiedTournaments = new List<int>();
    //!< Rows cloned from the CanvasRank template
    private List<Canvas> rankRows = new List<Canvas>();

    /**
     * Method invoked when a child node is attached to the state.
     *
     * The specific implementation in the StateGameRaceRanking class: <br/>
     * - takes the friends ranking, limited to the first entries and keeping the player, when it comes from StateRaceFbRanking <br/>
     * - shows the friends ranking on success, the international one otherwise <br/>
     */
    public override void OnNodeAttached(ControlNode node)
    {
        base.OnNodeAttached(node);

        StateRaceFbRanking fbRanking = node as StateRaceFbRanking;

        if (fbRanking != null)
        {
            if (fbRanking.RankingFb != null)
            {
                // Stays 0 when the player is missing from the list, so the first entry is then
                // treated as the player when trimming.
                int playerIndex = 0;

                // Entries with a positive rank are renumbered by list position, e.g. the third
                // entry gets rank 3; a zero or negative rank is left so the row shows "--".
                for (int i = 0; i < fbRanking.RankingFb.Count; i++)
                {
                    if (fbRanking.RankingFb[i].ars > 0)
                    {
                        fbRanking.RankingFb[i].ars = i + 1;
                    }

                    if (fbRanking.RankingFb[i].arr.Equals(playerName))
                    {
                        playerIndex = i;
                    }
                }

                // Keeps at most MaxFacebookEntries rows; a player ranked below the cut replaces
                // the last kept row, so 12 friends with the player eleventh show rows 1 to 8 plus
                // the player.
                if (fbRanking.RankingFb.Count > MaxFacebookEntries)
                {
                    RankingEntry player = fbRanking.RankingFb[playerIndex];
                    fbRanking.RankingFb = fbRanking.RankingFb.GetRange(0, MaxFacebookEntries);

                    if (playerIndex >= MaxFacebookEntries)
                    {
                        fbRanking.RankingFb[fbRanking.RankingFb.Count - 1] = player;
                    }

                    // Recomputed after trimming because the player may have moved to the last row;
                    // -1 if the player is not in the kept rows.
                    playerIndex = fbRanking.RankingFb.FindIndex(IsPlayer);
                }

                pages[PageFacebook].Entries = fbRanking.RankingFb;
                pages[PageFacebook].PlayerIndex = playerIndex;
            }

            // The page is shown only after the friends ranking has been stored, since SwitchPage
            // requests StateRaceFbRanking again while the friends entries are still null.
            if (fbRanking.WasSuccess)
            {
                SwitchPage(PageFacebook);
            }
            else
            {
                SwitchPage(PageInternational);
            }
        }
    }

    /**
     * Method invoked when the state is left, releases the rows and the training ghost data.
     */
    public override void OnExit()
    {
        rankRows.Clear();
        GhostDataTraining = null;
        base.OnExit();
    }

    /**
     * Method invoked to set-up all required member to correctly populate the state scene.
     *
     * The specific implementation in the StateGameRaceRanking class: <br/>
     * - reads the race context from the current mode <br/>
     * - builds the web ranking url and assigns the buttons event trigger <br/>
     * - shows the rankings <br/>
     */
    public override void OnEnter()
    {
        base.OnEnter();
        base.A((GuiLayout)GuiReader.A(this, "StateGameRaceRanking"));

        // Called without a page, so each press moves on to the next page and wraps after the last
        // one.
        ButtonRanking.OnAction = button => SwitchPage();

        // A negative timer means no name fade runs; only the friends page starts it.
        fadeTimer = -1f;
        mode = State.ar<ModeGameRace>();
        worldLeaders = State.ar<StateWorldLeaders>();
        isTraining = mode.CurrentRaceType == RaceType.TRAINING;
        isTournament = mode.CurrentRaceType == RaceType.TOURNAMENT;
        playerName = mode.RaceWorld.A().qt.awP.awl;
        edition = State.ar<GameArgumentsBase>().Edition;
        isExtraTrack = false;

        // Duels and private tournaments skip the track selection lookup, so isExtraTrack stays
        // false for them.
        if (!mode.IsDuel && !mode.IsPrivateTournament)
        {
            StateGameMenuTrackSelection trackSelection = State.ar<StateGameMenuTrackSelection>();
            isExtraTrack = trackSelection.SelectedTrack.d().IsExtraTrack();
        }

        string webRankingUrl = Localizer.Get("EditionRankingUrl", string.Empty);
        // The web ranking button is hidden in training, in private tournaments and when no url is
        // localized.
        ButtonWebRanking.Visible = !isTraining && !mode.IsPrivateTournament && !string.IsNullOrEmpty(webRankingUrl);

        if (!string.IsNullOrEmpty(webRankingUrl))
        {
            string nickname = State.ar<ProfileManager>().CurrentProfile.Player.Nickname;
            string competitionId = GetCompetitionId();

            // An empty id means the track has no activation entry; the url placeholders are then
            // left unreplaced and the button keeps its previous handler.
            if (competitionId != string.Empty)
            {
                State.ar<WebViewPluginManager>().A(ref webRankingUrl);
                webRankingUrl = webRankingUrl.Replace("%nick%", nickname);
                webRankingUrl = webRankingUrl.Replace("%compId%", competitionId);
                ButtonWebRanking.OnAction = button => aK<WebViewPluginManager>().J(webRankingUrl);
            }
        }

        ShowRanking();
    }

    /**
     * Method invoked on Unity events to update object internal state, each engine loop cycle.
     *
     * The specific implementation in the StateGameRaceRanking class: <br/>
     * - fades between the name and the social name of each row while the friends ranking is shown <br/>
     */
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (CanvasContent != null && CanvasContent.Visible)
        {
            // Each FadeInterval seconds the timer restarts at 0 and the direction flips from the
            // current alpha of the template name label, e.g. a fully visible name means the social
            // name fades in next.
            if (fadeTimer >= 0f)
            {
                fadeTimer += UnityEngine.Time.deltaTime;

                if (fadeTimer >= FadeInterval)
                {
                    // Clearing the hold here means the friends page waits one full interval before
                    // the first fade.
                    fadeOnHold = false;
                    fadeTimer = 0f;
                    showSocialName = CanvasRank.GetControlById<Label>("LabelName").TextColor.a == 1f;
                }

                if (!fadeOnHold)
                {
                    foreach (Canvas row in rankRows)
                    {
                        UpdateNameFade(row);
                    }

                    // The template row is not part of rankRows, so it is updated separately.
                    UpdateNameFade(CanvasRank);
                }
            }
            else
            {
                // With no fade running the next fade direction starts toward the social name.
                showSocialName = true;
            }
        }
    }

    /**
     * Returns the index of the player in the given ranking, -1 if missing.
     */
    private int FindPlayerIndex(List<RankingEntry> ranking)
    {
        int index = -1;

        for (int i = 0; i < ranking.Count; i++)
        {
            if (ranking[i].arr == playerName)
            {
                index = i;
                break;
            }
        }

        return index;
    }

    /**
     * Sets the alpha of the name and social name labels of a row following the fade timer.
     */
    private void UpdateNameFade(Canvas row)
    {
        Label labelSocialName = row.GetControlById<Label>("LabelSocialname");
        Label labelName = row.GetControlById<Label>("LabelName");

        if (labelSocialName != null && labelName != null)
        {
            UnityEngine.Color socialColor = labelSocialName.TextColor;
            // The alpha ramps over FadeDuration seconds, e.g. 0.25 s into a fade-in gives 0.5, and
            // stays clamped at 0 or 1 for the rest of the interval.
            socialColor.a = UnityEngine.Mathf.Clamp01(showSocialName ? fadeTimer / FadeDuration : 1f - fadeTimer / FadeDuration);
            labelSocialName.A(socialColor);
            labelSocialName.Visible = true;

            UnityEngine.Color nameColor = labelName.TextColor;
            // The name alpha is the complement, so exactly one of the two labels is fully visible
            // between fades.
            nameColor.a = 1f - socialColor.a;
            labelName.A(nameColor);
        }
    }

    /**
     * Fills the ranking rows with the entries of the given page, cloning the CanvasRank template for each entry after the first.
     */
    private void ShowPage(RankingPage page)
    {
        if (page == null || page.Entries == null)
        {
            return;
        }

        // The old clones are dropped from the list here; SwitchPage calls T() on them before this.
        rankRows.Clear();

        int count = page.Entries.Count;
        // The template itself is the first row, so it is hidden only for an empty page.
        CanvasRank.Visible = count > 0;
        float? top = CanvasRank.Q();

        // Starts at 1 because entry 0 is written into the template after the loop, which also
        // keeps the clones from copying its data.
        for (int i = 1; i < count; i++)
        {
            Canvas row = CanvasRank.b(true) as Canvas;

            if (row != null)
            {
                // Each clone sits one template height below the previous one; with no top value
                // the clones keep the default position.
                if (top.HasValue)
                {
                    top += CanvasRank.J();
                }

                row.c(top);
                ((Control)row).SetEnabled(i < count);

                if (row.IsEnabled)
                {
                    FillRow(row, page.Entries[i], i, page.PlayerIndex == i);
                }

                // The clones are attached to the template's parent, not to the template.
                CanvasRank.ControlParent.AddChild((Control)row);
                rankRows.Add(row);
            }
        }

        if (count > 0)
        {
            FillRow(CanvasRank, page.Entries[0], 0, page.PlayerIndex == 0);
        }
    }

    /**
     * Fills a ranking row with the data of an entry.
     */
    private void FillRow(Control row, RankingEntry entry, int index, bool highlighted)
    {
        Image imageHighlight = row.GetControlById<Image>("ImageHighlight");

        if (imageHighlight != null)
        {
            imageHighlight.Visible = highlighted;
        }

        Label label = row.GetControlById<Label>("LabelRank");

        if (label != null)
        {
            // A rank of zero or less marks an unranked entry and is shown as "--".
            if (entry.ars > 0)
            {
                label.A(entry.ars.ToString());
            }
            else
            {
                label.A("--");
            }
        }

        Image imageFlag = row.GetControlById<Image>("ImageFlag");

        if (imageFlag != null)
        {
            imageFlag.A(GetFlagTexture(entry));
        }

        label = row.GetControlById<Label>("LabelName");

        if (label != null)
        {
            // Alpha is restored to 1 because the fade may have left the name transparent when the
            // page changes.
            UnityEngine.Color color = label.TextColor;
            color.a = 1f;
            label.A(color);
            // The entry name is used as its own fallback when it has no localization key.
            label.A(Localizer.Get(entry.arr, entry.arr));
        }

        label = row.GetControlById<Label>("LabelSocialname");

        if (label != null)
        {
            label.A(entry.arT);
            // The social name starts hidden; only UpdateNameFade makes it visible.
            label.Visible = false;
        }

        label = row.GetControlById<Label>("LabelPercent");

        // A negative percent, as set for training entries, leaves the label unchanged.
        if (label != null && entry.arS >= 0f)
        {
            label.A(entry.arS + "%");
        }

        label = row.GetControlById<Label>("LabelResult");

        if (label != null)
        {
            // Duels show a score, not a time; a non-positive score is shown as "0".
            if (mode.IsDuel)
            {
                if (entry.aru > 0)
                {
                    label.A(entry.aru.ToString());
                }
                else
                {
                    label.A("0");
                }
            }
            else if (entry.art > 0)
            {
                // The time is stored in milliseconds, e.g. 83456 is shown as 1:23.456.
                label.A(FormatTime(entry.art / 1000f));
            }
            else
            {
                label.A("--:--.---");
            }
        }

        Image imageRankRed = row.GetControlById<Image>("ImageRankRed");
        Image imageRankYellow = row.GetControlById<Image>("ImageRankYellow");

        // Both marks are reset first since rows are reused between pages.
        if (imageRankRed != null && imageRankYellow != null)
        {
            imageRankRed.Visible = false;
            imageRankYellow.Visible = false;
        }

        if (worldLeaders != null && worldLeaders.HasData)
        {
            WorldLeadersCommand.ChasingPackEntry chasing = worldLeaders.ChasingPack.FirstOrDefault(pack => pack.asm == entry.arr);
            bool isLeader = worldLeaders.Leader.asm.Equals(entry.arr);

            if (isLeader && imageRankRed != null)
            {
                imageRankRed.Visible = true;
            }

            if (chasing != null && imageRankYellow != null)
            {
                imageRankYellow.Visible = true;
            }
        }
    }

    /**
     * Returns the id of the competition used by the web ranking, empty if the current track is not activated.
     */
    private string GetCompetitionId()
    {
        // Tournaments use the tournament id; other races look up the activation entry matching
        // track, weather and race class.
        ModeGameRace raceMode = State.ar<ModeGameRace>();

        if (raceMode.CurrentRaceType == RaceType.TOURNAMENT)
        {
            return raceMode.CurrentTournamentId.ToString();
        }

        XmlTrackActivatorEntry[] tracks = State.ar<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks;
        XmlTrackActivatorEntry track = tracks.FirstOrDefault(entry => entry.TrackId == raceMode.CurrentTrackId
            && entry.WeatherId == (int)raceMode.CurrentWeather
            && entry.RaceClass == (int)raceMode.CurrentGameMode);

        return track != null ? track.Id.ToString() : string.Empty;
    }

    /**
     * Returns the flag texture of the edition of an entry, the international flag if unknown.
     */
    private UnityEngine.Texture2D GetFlagTexture(RankingEntry entry)
    {
        XmlAppEdition entryEdition = AppConfigStore.GetSection<XmlAppSectionEditions>().GetEdition(entry.arp);
        int location = entry.arR;

        if (entryEdition != null)
        {
            return GetEditionFlagTexture(entryEdition, location);
        }

        return AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/INT.png", true) as UnityEngine.Texture2D;
    }

    /**
     * Returns the flag texture of an edition, using the flag of the location when the edition has locations.
     */
    private UnityEngine.Texture2D GetEditionFlagTexture(XmlAppEdition appEdition, int location)
    {
        string flag = string.Empty;

        if (appEdition != null)
        {
            // Editions with locations take the flag of the entry's location; an empty flag falls
            // back to INT.
            if (appEdition.Locations.Length > 0)
            {
                flag = appEdition.GetLocationFlag(location);
            }
            else
            {
                flag = appEdition.Flag;
            }
        }

        return AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/" + (flag.Length > 0 ? flag : "INT") + ".png", true) as UnityEngine.Texture2D;
    }

    /**
     * Method invoked to build the ranking pages and the title.
     *
     * The specific implementation in the StateGameRaceRanking class: <br/>
     * - in training compares the player with the training ghost <br/>
     * - otherwise builds the international, national and, when logged in, friends pages <br/>
     */
    private void ShowRanking()
    {
        // In a replay no page or title is set, so the title label keeps its layout text.
        if (mode.IsReplay)
        {
            return;
        }

        string title;

        if (isTraining)
        {
            title = Localizer.C("Training");
            CanvasRankingSwitch.Visible = false;

            RaceGameData playerData = mode.RaceWorld.b().qt;
            // Without a ghost the player wins by default and the page has one entry.
            playerWins = GhostDataTraining == null;

            if (GhostDataTraining != null)
            {
                // When this value is 0 the higher total time wins, otherwise the lower one.
                if ((int)((Physics.ISkier)mode.RaceWorld.c()[0]).d().c() == 0)
                {
                    // Equal times count as a ghost win in both branches.
                    playerWins = playerData.TotalFinalTime() > GhostDataTraining.TotalFinalTime();
                }
                else
                {
                    playerWins = playerData.TotalFinalTime() < GhostDataTraining.TotalFinalTime();
                }
            }

            RankingEntry playerEntry = new RankingEntry()
            {
                arr = playerData.awP.awl,
                arp = playerData.awP.awL,
                arR = playerData.awP.awk,
                art = playerData.TotalFinalTime(),
                ars = playerWins ? 1 : 2,
                arS = -1f
            };
            List<RankingEntry> entries = new List<RankingEntry>() { playerEntry };
            RankingEntry ghostEntry = new RankingEntry();
            int playerIndex = 0;

            if (GhostDataTraining != null)
            {
                ghostEntry.arr = GhostDataTraining.awP.awl;
                ghostEntry.arp = GhostDataTraining.awP.awL;
                ghostEntry.arR = GhostDataTraining.awP.awk;
                ghostEntry.art = GhostDataTraining.TotalFinalTime();
                ghostEntry.ars = !playerWins ? 1 : 2;
                ghostEntry.arS = -1f;

                if (playerWins)
                {
                    entries.Add(ghostEntry);
                }
                else
                {
                    // The loser goes second, so the player index moves to 1 when the ghost wins.
                    entries.Insert(0, ghostEntry);
                    playerIndex++;
                }
            }

            ShowPage(new RankingPage(entries, playerIndex));
        }
        else
        {
            // Page order must follow PageInternational, PageNational and PageFacebook, since those
            // constants index this list.
            pages = new List<RankingPage>();
            pages.Add(new RankingPage(RankingInt, FindPlayerIndex(RankingInt)));
            pages.Add(new RankingPage(Ranking, FindPlayerIndex(Ranking)));

            if (mode.IsPrivateTournament)
            {
                CanvasRankingSwitch.Visible = false;
            }

            XmlProfile profile = State.ar<ProfileManager>().CurrentProfile;

            // The friends page is added empty only for Facebook accounts with a social id; its
            // entries are filled when StateRaceFbRanking attaches.
            if (edition.IsFacebookEnabled() && profile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(profile.Player.SocialId))
            {
                pages.Add(new RankingPage());
            }

            SwitchPage(PageInternational);

            if (mode.IsDuel)
            {
                title = Localizer.C("Duel");
            }
            else if (mode.IsPrivateTournament)
            {
                title = Localizer.C("ButtonPrivateTournament");
            }
            else if (isExtraTrack || mode.CurrentGameMode != GameMode.DEFAULT)
            {
                title = Localizer.C("Online");
            }
            else
            {
                title = !isTournament ? Localizer.C("Qualification") : Localizer.C("Tournament");
            }
        }

        title += " ";
        title += Localizer.C(mode.CurrentTrackName);
        LabelRankTitle.A(title);
    }

    /**
     * Shows the given ranking page, the next one when no page is given.
     *
     * The friends page is requested through StateRaceFbRanking the first time it is shown.
     */
    private void SwitchPage(int page = -1)
    {
        // A negative page cycles forward, e.g. with three pages the national page is followed by
        // the friends page and then the international one.
        if (page < 0)
        {
            currentPage = (currentPage + 1) % pages.Count;
        }
        else
        {
            currentPage = page;
        }

        // An empty friends page is requested first and shown only when OnNodeAttached receives the
        // result.
        if (currentPage == PageFacebook && pages.Count >= 2 && pages[PageFacebook].Entries == null)
        {
            aK<StateRaceFbRanking>();
            return;
        }

        switch (currentPage)
        {
            case PageInternational:
                ImageRanking.A(AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/INT.png", true) as UnityEngine.Texture2D);
                ImageRanking.Visible = true;
                ImageFb.Visible = false;
                fadeTimer = -1f;
                break;
            case PageNational:
                // The national flag is taken from the player's entry, or from the app edition and
                // the player's location when the player is not in that ranking.
                ImageRanking.A(pages[currentPage].PlayerIndex >= 0
                    ? GetFlagTexture(pages[currentPage].Entries[pages[currentPage].PlayerIndex])
                    : GetEditionFlagTexture(edition, mode.RaceWorld.A().qt.awP.awk));
                ImageRanking.Visible = true;
                ImageFb.Visible = false;
                fadeTimer = -1f;
                break;
            case PageFacebook:
                ImageFb.Visible = true;
                ImageRanking.Visible = false;
                // Starting at 0 with the hold set shows names for a full interval before the first
                // fade.
                fadeTimer = 0f;
                fadeOnHold = true;
                break;
        }

        // Old clones are released before ShowPage replaces them.
        foreach (Canvas row in rankRows)
        {
            row.Remove();
        }

        ShowPage(pages[currentPage]);

        if (!((Control)RootControl).IsLaidOut)
        {
            CanvasRanking.Invalidate();
        }
    }

    /**
     * Formats a time in seconds as minutes:seconds.milliseconds.
     */
    private string FormatTime(float seconds)
    {
        // Seconds left after whole minutes, e.g. 95.5 gives 1:35.500.
        int minutes = (int)(seconds / 60f);
        seconds -= minutes * 60;
        return string.Concat(minutes, ":", seconds.ToString("00.000"));
    }

    /**
     * Tells if a ranking entry belongs to the player.
     */
    private bool IsPlayer(RankingEntry entry)
    {
        return entry.arr.Equals(playerName);
    }

    /**
     * A page of the ranking with the index of the player in it.
     */
    private class RankingPage
    {
        public List<RankingEntry> Entries;
        public int PlayerIndex;

        public RankingPage()
        {
            Entries = null;
            PlayerIndex = -1;
        }

        public RankingPage(List<RankingEntry> entries, int playerIndex)
        {
            Entries = entries;
            PlayerIndex = playerIndex;
        }
    }
}
