/*
 * Builds a debug menu of buttons that log or reset player data: coins, inventory, achievements,
 * stats, XP, sales and game progress. OnEnter registers each labelled button with a one-argument
 * handler, and each handler forwards to a parameterless routine that does the work. An economy
 * canvas is swapped in place of the menu canvas by OpenEconomy and swapped back by OnBack.
 * ResetAllProgress can queue a progress sync through a network transfer state, and OnNodeAdded
 * prints the progress logs once that transfer is added without error.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Client;
using Api.Requests;
using BuildConfiguration;
using App.Experience;
using Data.Models;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;

public class StateGameDebugMenu : StateDebugMenuImpl
{
    /// <summary>
    /// Shown only while the economy view is open; it is always toggled opposite CanvasMenu.
    /// </summary>
    public Canvas CanvasEconomy;

    public StateGameDebugMenu()
    {

    }

    /// <summary>
    /// A back press while the economy view is open only returns to the menu canvas; otherwise the
    /// base class handles it.
    /// </summary>
    public override void OnBack()
    {
        if (this.CanvasEconomy.Visible == true)
        {
            this.CanvasEconomy.Visible = false;
            this.CanvasMenu.Visible = true;
        }
        else
        {
            base.OnBack();
        }
    }

    /// <summary>
    /// Base setup runs first, then the buttons are added. These buttons get an empty third
    /// argument, so OnGUI cannot look them up by name.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();

        AddFunctionButton("Add 60k Coins", OnBtnIapDevGive, string.Empty);
        AddFunctionButton("Print Inventory", OnBtnIapPrintInventory, string.Empty);
        AddFunctionButton("Reset Inventory", OnBtnIapResetInventory, string.Empty);
        AddFunctionButton("Print Ach Progress", OnBtnAchImmediateEvaluate, string.Empty);
        AddFunctionButton("Print Stats", OnBtnProfilePrintStats, string.Empty);
        AddFunctionButton("Remove Ach Progress", OnBtnAchReset, string.Empty);
        AddFunctionButton("Print Sales", OnBtnPrintSales, string.Empty);
        AddFunctionButton("Print Game Progress (XP)", OnBtnPrintGameProgress, string.Empty);
        AddFunctionButton("Print XP Table", OnBtnPrintXpTable, string.Empty);
        AddFunctionButton("Reset All Progress", OnBtnResetAllProgress, string.Empty);
        AddFunctionButton("Level Up!", OnBtnGiveXp, string.Empty);

        AddMenuButton("Economy", OnBtnShowEconomy);

        // Hidden on every entry so the state always opens on the menu canvas.
        CanvasEconomy.Visible = false;
    }

    /// <summary>
    /// Resets selected user config fields, with lists replaced by new empty ones and MainMenuVisits
    /// set to -1. It then calls the manager's aM and logs if Config is null afterwards.
    /// </summary>
    protected virtual void ResetUserConfig()
    {
        XmlGameUserConfig config = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;

        config.UiHints = new List<UiHintPair>();
        config.AcceptedLicense = false;
        config.LastActivatedTracks = new List<string>();
        config.LocationChosen = false;
        config.MainMenuVisits = -1;
        config.SeenLoadingHints = new List<string>();
        config.ShowControlHint = true;

        State.ar<UserConfigManager>().aM();

        if (State.ar<UserConfigManager>().Config == null)
            Logger.a("empty config"); 
    }

    /// <summary>
    /// Logs levels 1 through 60 inclusive, one line each as "[level] total (+per-level)".
    /// </summary>
    public void PrintXpTable()
    {
        StringBuilder sbuilder = new StringBuilder();

        for (int i = 1; i <= 60; i++)
        {
            double neededXp = State.ar<XpManager>().XpToReachLevel(i);
            double dperlevel = State.ar<XpManager>().XpForLevel(i);

            // The ".0000" format always gives four decimals and no leading zero below 1. For
            // example, 0.5 prints as ".5000" and 1234.5 as "1234.5000".
            sbuilder.Append("[" + i + "] " + neededXp.ToString(".0000") + " (+" + dperlevel.ToString(".0000") + ")" + "\n");
        }

        Logger.A(sbuilder);
    }

    /// <summary>
    /// The invite and share buttons are enabled only while logged in to Facebook. This happens on
    /// every call, and nothing is done unless both buttons exist, which needs AddFacebookButtons to
    /// have run.
    /// </summary>
    public void OnGUI()
    {
        Button btnInvite = FindFunctionButton("FacebookInvite");
        Button btnPost = FindFunctionButton("FacebookShare");

        if (!(btnInvite == null || btnPost == null))
        {
            btnInvite.SetEnabled(State.ar<FbPluginManager>().IsFacebookLoggedIn());
            btnPost.SetEnabled(State.ar<FbPluginManager>().IsFacebookLoggedIn());
        }
    }

    /// <summary>
    /// Swaps the canvases and passes a newly created EconomyState to ControlNode.A on every call.
    /// </summary>
    public void OpenEconomy()
    {
        this.CanvasEconomy.Visible = true;
        this.CanvasMenu.Visible = false;

        ControlNode.A(new EconomyState(), true);
    }

    /// <summary>
    /// Logs a header naming the current offline profile's nickname, then runs the AchievementServer
    /// chain.
    /// </summary>
    protected void PrintAchievementProgress()
    {
        XmlOfflineProfile profile = State.ar<OfflineProfileManager>().CurrentProfile;
        Logger.G("achievement progress for " + profile.Nickname);
        AchievementServer.B().a().A();
    }

    /// <summary>
    /// Logs server time in local and UTC form, the two sale counters, then the sales of each
    /// configured article.
    /// </summary>
    protected void PrintSales()
    {
        Logger.A(LogCat.IN_APP_PURCHASE, "Current server time: " + State.ar<StateServerTimeManager>().CurrentServerTime);
        Logger.A(LogCat.IN_APP_PURCHASE, "Current server time utc: " + State.ar<StateServerTimeManager>().CurrentServerTimeUtc);

        Logger.A(LogCat.IN_APP_PURCHASE, "New overall sales: " + State.ar<EconomyManager>().NewOverallSaleCount);
        Logger.A(LogCat.IN_APP_PURCHASE, "New running sales: " + State.ar<EconomyManager>().NewRunningSaleCount);

        Logger.A(LogCat.IN_APP_PURCHASE, "Defined sales: ");

        XmlInAppBilling xmlIaBilling = AppConfigStore.GetSection<XmlInAppBilling>();
        List<XmlInAppArticle> articles = xmlIaBilling.GetArticles();
        // Articles whose Sales array is null or empty are skipped. SaleDefinition is read for
        // every article, so each article must have one.
        List<XmlInAppArticle> articlesWithSales = articles.FindAll(delegate(XmlInAppArticle article)
        {
            return (article.SaleDefinition.Sales != null && article.SaleDefinition.Sales.Length > 0);
        });

        foreach (XmlInAppArticle article in articlesWithSales)
        {
            Logger.A(LogCat.IN_APP_PURCHASE, "Sales for article " + article.Id);
            foreach (XmlInAppSale sale in article.SaleDefinition.Sales)
            {
                // Concatenating with string.Empty turns the sale into text through its ToString.
                Logger.A(LogCat.IN_APP_PURCHASE, string.Empty + sale);
            }
        }
    }

    /// <summary>
    /// The remaining XP is rounded up so the grant is never short of the threshold. For example,
    /// 12.3 remaining grants 13.
    /// </summary>
    protected void LevelUpPlayer()
    {
        double maxxp = State.ar<XpManager>().XpRemainingInLevel();
        int max = (int)Math.Ceiling(maxxp);

        State.ar<XpManager>().GrantXp(max, XpManager.XpSource.Base, true);
    }

    protected void PrintGameProgress()
    {
        // The as-cast yields null if the profile is not an XmlGameProfile, and the Nickname read
        // below would then throw.
        XmlGameProfile gameProfile = (State.ar<ProfileManager>().CurrentProfile as XmlGameProfile);
        StringBuilder sb = new StringBuilder();

        sb.Append("Current Level: " + State.ar<XpManager>().CurrentLevel() + "\n");
        sb.Append("Current XP: " + State.ar<XpManager>().TotalXp() + "\n");
        sb.Append("XP needed to levelup: " + State.ar<XpManager>().XpRemainingInLevel() + "\n");
        sb.Append("XP for player: " + gameProfile.Player.Nickname + "\n");
        sb.Append("--- LOCAL ---\n");

        // Local entries are listed before synced ones, one "Key = ... Value = ..." line per
        // dictionary key.
        foreach (string key in gameProfile.GameProgress.EntriesLocal.Dictionary.Keys)
        {
            sb.Append("Key = " + key + " Value = " + gameProfile.GameProgress.EntriesLocal.Dictionary[key] + "\n");
        }

        sb.Append("--- SYNCED ---\n");

        foreach (string key in gameProfile.GameProgress.EntriesSynced.Dictionary.Keys)
        {
            sb.Append("Key = " + key + " Value = " + gameProfile.GameProgress.EntriesSynced.Dictionary[key] + "\n");
        }

        Logger.A(sb);
    }

    /// <summary>
    /// The third argument is the name OnGUI passes to FindFunctionButton. Only FacebookInvite and
    /// FacebookShare are looked up there.
    /// </summary>
    public void AddFacebookButtons()
    {
        AddFunctionButton("FacebookLogin", OnBtnFacebookLogin, "FacebookLogin");
        AddFunctionButton("FacebookInvite", OnBtnFacebookInvite, "FacebookInvite");
        AddFunctionButton("FacebookShare", OnBtnFacebookPost, "FacebookShare");
    }

    /// <summary>
    /// Clears game progress and stats, then achievements. ResetAchievementProgress also prints the
    /// achievement log.
    /// </summary>
    protected void ResetAllProgress()
    {
        XpProgressState progressState = AchievementServer.B() as XpProgressState;
        progressState.GameProgress().H();
        progressState.Stats().H();

        ResetAchievementProgress();

        // The sync runs only for non-default profiles. The command is added before the transfer
        // state is pushed, so OnNodeAdded can find the PropertySyncRequest on it.
        if (!State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            State.ar<StateNetworkTransfer>().AddCommand(new PropertySyncRequest(Property.PROGRESS, string.Empty));
            
            this.aK<StateNetworkTransfer>();
        }
    }

    /// <summary>
    /// Resets the inventory through the Game's IabManager. It then serializes the current inventory
    /// for the server, prefixes it with "*,1," and hands it to StateApplyInventoryModification via
    /// d.
    /// </summary>
    private void OnBtnIapResetInventory2()
    {
        State.ar<Game>().IabManager.ResetInventory();

        StateApplyInventoryModification saim = State.ar<StateApplyInventoryModification>();
        InAppInventoryItems items = State.ar<EconomyManager>().GetInventory();

        string initial = items.SerializeForServer(string.Empty);
        saim.InventoryModification = "*,1," + initial;

        this.d(saim);
    }

    private void OnBtnFacebookInvite()
    {
        this.aK<StateMenuFbInvite>();
    }

    private void OnBtnFacebookLogin()
    {
        State.ar<FbPluginManager>().Call("login");
    }

    private void OnBtnFacebookPost()
    {
        // The outer braces are added after Format, because literal braces inside a format string
        // would need escaping as {{ and }}.
        string json = "\"fbid\":\"{0}\", \"message\":\"{1}\", \"name\":\"{2}\", \"link\":\"{3}\", \"caption\":\"{4}\", \"description\":\"{5}\", \"picture\":\"{6}\"";

        // The placeholders are filled in this order: social id, empty message, localized name,
        // link, localized caption, fixed description, picture.
        json = string.Format(json, new string[] { State.ar<ProfileManager>().CurrentProfile.Player.SocialId, string.Empty, Localizer.C("FacebookPost.Name"),
            "www.games.example", Localizer.C("FacebookPost.Caption"), "DebugMenuTesting Share Dialogue",
            "https://download.games.example/magic/games/sc15/fbicons/sc15m.png"});

        State.ar<FbPluginManager>().Call("post", "{" + json + "}");
    }
    
    private void OnBtnIapDevGive()
    {
        // 60000 matches the "Add 60k Coins" label registered in OnEnter.
        State.ar<IabManager>().Inventory.A("devcharge", 0, "c", 60000, true);
    }

    private void OnBtnIapResetInventory()
    {
        OnBtnIapResetInventory2();
    }

    private void OnBtnIapPrintInventory()
    {
        // Nothing is printed while no inventory is present.
        if (State.ar<IabManager>().Inventory != null)
        {
            State.ar<IabManager>().Inventory.A(LogCat.DEFAULT);
        }
    }

    /// <summary>
    /// Follows the same local-then-synced layout as PrintGameProgress, but for stats, and logs
    /// through Logger.G.
    /// </summary>
    private void OnBtnProfilePrintStats()
    {
        XmlGameProfile gameProfile = (State.ar<ProfileManager>().CurrentProfile as XmlGameProfile);
        StringBuilder sb = new StringBuilder();

        sb.Append("Stats for player: " + gameProfile.Player.Nickname + "\n");
        sb.Append("--- LOCAL ---\n");

        foreach (string key in gameProfile.Stats.EntriesLocal.Dictionary.Keys)
        {
            sb.Append("Key = " + key + " Value = " + gameProfile.Stats.EntriesLocal.Dictionary[key] + "\n");
        }

        sb.Append("--- SYNCED ---\n");

        foreach (string key in gameProfile.Stats.EntriesSynced.Dictionary.Keys)
        {
            sb.Append("Key = " + key + " Value = " + gameProfile.Stats.EntriesSynced.Dictionary[key] + "\n");
        }

        Logger.G(sb.ToString());
    }

    private void ResetAchievementProgress()
    {
        XpProgressState progressState = AchievementServer.B() as XpProgressState;
        ((AchievementServer)progressState).a().B();
        progressState.GameProgress().g();

        List<AchievementTri> achievements = State.ar<AchievementObserver>().AchInstances;
        foreach (AchievementTri achievement in achievements)
        {
            achievement.I();
        }

        PrintAchievementProgress();
    }

    /// <summary>
    /// The progress logs are printed only when the added node is a StateNetworkTransfer with no
    /// error that carries a PropertySyncRequest whose e() returns false. ResetAllProgress queues
    /// such a request.
    /// </summary>
    public override void OnNodeAdded(ControlNode node)
    {
        base.OnNodeAdded(node);

        if (node is StateNetworkTransfer)
        {
            StateNetworkTransfer trans = node as StateNetworkTransfer;

            if (!trans.HadError)
            {
                PropertySyncRequest request = trans.FindCommand<PropertySyncRequest>();

                if (request != null && !request.e())
                {
                    PrintAchievementProgress();

                    OnBtnProfilePrintStats();
                    PrintGameProgress();
                }
            }
        }
    }

    /// <summary>
    /// These Button overloads match the callback shape AddFunctionButton and AddMenuButton take.
    /// Each ignores the button and forwards to its parameterless counterpart.
    /// </summary>
    private void OnBtnIapDevGive(Button button)
    {
        OnBtnIapDevGive();
    }

    private void OnBtnIapPrintInventory(Button button)
    {
        OnBtnIapPrintInventory();
    }

    private void OnBtnIapResetInventory(Button button)
    {
        OnBtnIapResetInventory();
    }

    private void OnBtnAchImmediateEvaluate(Button button)
    {
        PrintAchievementProgress();
    }

    private void OnBtnProfilePrintStats(Button button)
    {
        OnBtnProfilePrintStats();
    }

    private void OnBtnAchReset(Button button)
    {
        ResetAchievementProgress();
    }

    private void OnBtnPrintSales(Button button)
    {
        PrintSales();
    }

    private void OnBtnPrintGameProgress(Button button)
    {
        PrintGameProgress();
    }

    private void OnBtnPrintXpTable(Button button)
    {
        PrintXpTable();
    }

    private void OnBtnResetAllProgress(Button button)
    {
        ResetAllProgress();
    }

    private void OnBtnGiveXp(Button button)
    {
        LevelUpPlayer();
    }

    private void OnBtnShowEconomy(Button button)
    {
        OpenEconomy();
    }

    private void OnBtnFacebookLogin(Button button)
    {
        OnBtnFacebookLogin();
    }

    private void OnBtnFacebookInvite(Button button)
    {
        OnBtnFacebookInvite();
    }

    private void OnBtnFacebookPost(Button button)
    {
        OnBtnFacebookPost();
    }

    /// <summary>
    /// Holds no members; OpenEconomy creates a new one for each call.
    /// </summary>
    public class EconomyState
    {
        public EconomyState()
        {
        }
    }
}
