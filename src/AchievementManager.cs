/*
 * Collects achievement progress locally and ships it to the server in a credit-bound command.
 * OnAchievementTriggered merges progress into Hash, queues gift and popup notifications for newly
 * reached stage windows, then tries a parts bonus. CreateSendAchievementsCommand snapshots Hash
 * into SentHash, and OnNetworkTransferCompleted then either drops the entries covered by that
 * snapshot or, on an invalid-credit reply, clears everything. A nickname change, checked at
 * Initialize and on each profile-changed event, empties both the popup queue and Hash.
 */
using System.Collections.Generic;
using AchievementsAndAds;
using Api.Requests;
using App.Ui;
using Client;
using Data.Models;
using i;

public class AchievementManager : State
{
    public AchievementConfig Config;
    /// <summary>
    /// Maps achievement id to the highest progress gained but not yet confirmed by the server;
    /// entries survive across sends until a successful reply covers them.
    /// </summary>
    private Dictionary <int, int> Hash = new Dictionary<int, int>();
    /// <summary>
    /// Copy of Hash taken when the last send command was built; later triggers change Hash, not
    /// this snapshot, so the reply can be matched against what was actually sent.
    /// </summary>
    private Dictionary <int, int> SentHash = new Dictionary<int, int>();
    private string LastNickname; // we need to remember the nickname. The current nickname does not work on login .. it is empty in the state network transfer event at this point

    public override void Initialize()
    {
        base.a();

        Config = new AchievementConfig();

        // LastNickname starts null, so the first call clears the popup queue and Hash whenever the
        // profile has a nickname.
        ClearOnNicknameChange();
    }

    public override void HandleEvent(object o, ref bool p)
    {
        // Profile changes are handled before the event is passed on to the base handler.
        if (o is ProfileManager.ProfileChangedEvent)
        {
            OnProfileChanged();
        }

        base.A(o, ref p);
    }

    public int GetStoredValue(int id, int progress)
    {
        return AchievementServer.B().a().A(id, progress);
    }

    public int GetStoredValueByKey(int id, KeyValuePair<string, int> pair)
    {
        return AchievementServer.B().a().A(id, pair);
    }

    public void ClearGainedAchievements()
    {
        Logger.A(LogCat.ACHIEVEMENTS, "Clearing gained achievements");
        Hash.Clear();
    }

    /// <summary>
    /// Drops only entries whose progress has not grown past the sent value. Example: SentHash holds
    /// {5:3}; if Hash[5] is still 3 it is removed, but if a later trigger raised it to 4 it stays
    /// for the next send.
    /// </summary>
    private void RemoveSentAchievements()
    {
        foreach (KeyValuePair<int, int> pair in SentHash)
        {
            int value;
            if (Hash.TryGetValue(pair.Key, out value) && value <= pair.Value)
            {
                Hash.Remove(pair.Key);
            }
        }
    }

    public List<INetworkRequest> CreateRankingCommands()
    {
        var _dummy = new List<INetworkRequest>();

        // The default profile never gets ranking commands; the caller receives an empty list
        // rather than null.
        if (ar<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            return _dummy;
        }

        if (ar<GameDataManager>().NeedsCompetitionRanks)
        {
            _dummy.Add(new CompetitionRanksCommand(this));
        }

        return _dummy;
    }

    /// <summary>
    /// Returns null, and leaves Hash untouched, when the profile is the default one, when
    /// IsCreditValid is false, when nothing has been gathered, or when Credit is 0 or less.
    /// </summary>
    public INetworkRequest CreateSendAchievementsCommand()
    {
        if (ar<ProfileManager>().CurrentProfile.IsDefaultProfile)
        {
            return null; // we don't want to store achievements in the default profile
        }

        if (!ar<ModeRace>().IsCreditValid)
        {
            Logger.A(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: credit is not valid, command not created");
            return null;
        }

        if (Hash.Count > 0)
        {
            int credit = ar<ModeRace>().Credit;
            Logger.A(LogCat.ACHIEVEMENTS, "achievements available");

            if (credit > 0)
            {
                SentHash = new Dictionary<int, int>(Hash);
                INetworkRequest nd = new SendAchievementsCommand(credit, SentHash);
                Logger.A(LogCat.ACHIEVEMENTS, "CreateCommandSendAchievments: Creating sendAchievements command with credit: " + credit);
                return nd;
            }

            Logger.A(LogCat.ACHIEVEMENTS,
                "CreateCommandSendAchievments: credit is 0, command not created. Maybe next time...");
        }
        else
        {
            Logger.A(LogCat.ACHIEVEMENTS, "no achievements to send");
        }

        return null;
    }

    public int GetValue(int id)
    {
        int value;

        value = AchievementServer.B().a().A(id);

        return value;
    }

    public int GetValueByName(int id, string name)
    {
        return AchievementServer.B().a().A(id, name);
    }

    public int GetValueByKeyName(string name)
    {
        return AchievementServer.B().a().A(name);
    }

    public List <string> GetStoredStrings(int id)
    {
        return AchievementServer.B().a().a(id);
    }

    public bool IsAchievementEnabled(AchievementKey ac)
    {
        return Config.IsInWindowUnchecked(ac);
    }

    /// <summary>
    /// Fills the gift text by replacing %x% with the amount, so 250 becomes "250", or with
    /// GetItemPrice(amount, false) when fForceWithoutName is set; amounts of 0 or less queue
    /// nothing and return null.
    /// </summary>
    protected virtual StateNotificationPopup.NotificationEntry ShowGiftAchievementPopup(int Financial_PartsReward, bool fForceWithoutName = false)
    {
        StateNotificationPopup popup = ar<StateNotificationPopup>();

        if (Financial_PartsReward > 0)
        {
            StateNotificationPopup.NotificationEntry data = new StateNotificationPopup.NotificationEntry();
            data.message = Localizer.C("StateNotificationPopup.TextDesc.GiftAchievement");

            string strX = string.Empty + Financial_PartsReward;
            if (fForceWithoutName)
            {
                strX = ar<EconomyManagerBase>().GetItemPrice(Financial_PartsReward, false);
            }

            data.message = data.message.Replace("%x%", strX);
            data.iconName = Localizer.C("StateNotificationPopup.IconPath.GiftAchievement");
            popup.Enqueue(data);
            return data;
        }

        return null;
    }

    protected virtual StateNotificationPopup.NotificationEntry ShowGiftAchievementPopupDeferred(int Financial_PartsReward, bool fForceWithoutName = false)
    {
        StateNotificationPopup popup = ar<StateNotificationPopup>();

        if (Financial_PartsReward > 0)
        {
            StateNotificationPopup.NotificationEntry data = new StateNotificationPopup.NotificationEntry();
            data.message = Localizer.C("StateNotificationPopup.TextDesc.GiftAchievement");

            string strX = string.Empty + Financial_PartsReward;
            if (fForceWithoutName)
            {
                strX = ar<EconomyManagerBase>().GetItemPrice(Financial_PartsReward, false);
            }

            data.message = data.message.Replace("%x%", strX);
            data.iconName = Localizer.C("StateNotificationPopup.IconPath.GiftAchievement");
            popup.Enqueue(data);
            return data;
        }

        return null;
    }

    /// <summary>
    /// A failed transfer changes nothing, so Hash is kept and its entries are offered again with
    /// the next send command.
    /// </summary>
    public void OnNetworkTransferCompleted(State state, StateNetworkTransfer response)
    {
        if (response.HadError)
        {
            return;
        }

        SendAchievementsCommand nd1 = response.FindCommand<SendAchievementsCommand>();
        if (nd1 != null)
        {
            // When e() is false the sent entries are removed; when B() reports ERROR_INVALIDCREDIT
            // all gathered entries are discarded; any other outcome keeps Hash as it is.
            if (!nd1.e())
            {
                Logger.A(LogCat.ACHIEVEMENTS, "sendachivements successful");
                RemoveSentAchievements();
            }
            else if (nd1.B() == INetworkRequest.ErrorCodes.ERROR_INVALIDCREDIT)
            {
                Logger.A(LogCat.ACHIEVEMENTS, "achievements had invalid credit");
                ClearGainedAchievements();
            }
        }

        CompetitionRanksCommand nd2 = response.FindCommand<CompetitionRanksCommand>();
        if (nd2 != null)
        {
            ar<GameDataManager>().CompetitionRanks = nd2.aSV;
            ControlNode.A(new GameDataManager.PlaceholderData(), true);
        }
    }

    public void OnProfileChanged()
    {
        Logger.A(LogCat.ACHIEVEMENTS, "AchievementManager on profile changed");

        ClearOnNicknameChange();
    }

    public void StoreValue(int serverId, string name = null)
    {
        AchievementServer.B().a().a(serverId, name);
    }

    protected virtual int ComputeBonus(int rewardOverride = -1)
    {
        return rewardOverride;
    }

    /// <summary>
    /// Progress is stored only when C() is true, while the window notifications and the bonus
    /// attempt run for every trigger.
    /// </summary>
    public virtual void OnAchievementTriggered(AchievementKey Ya2)
    {
        int tnAchievementId = Ya2.a();
        int tnAchievementProgress = Ya2.c();

        Logger.A(LogCat.ACHIEVEMENTS, "achievement triggered: " + tnAchievementId);

        if (Ya2.C())
        {
            if (Hash.ContainsKey(tnAchievementId))
            {
                // Example: stored 2 and triggered 5 gives 5; stored 2 and triggered 1 keeps 2.
                Hash[tnAchievementId] = tnAchievementProgress > Hash[tnAchievementId] ? tnAchievementProgress : Hash[tnAchievementId]; // keep higher value
            }
            else
            {
                Hash.Add(tnAchievementId, tnAchievementProgress);
            }
        }

        AchievementLevel iAchievementCategory = Ya2.E();

        List<AchievementConfig.AchievementWindow> windows = State.ar<AchievementManager>().Config.FindWindowsForStage(Ya2, iAchievementCategory);
        // Windows are handled in ascending Stage order, so notifications queue from the lowest
        // stage upward.
        windows.Sort((x, y) => (int) x.Stage < (int) y.Stage ? -1 : 1);

        foreach (AchievementConfig.AchievementWindow Ga2 in windows)
        {
            AchievementLevel iAchievementStorage = Ya2.e();

            // A window fires when the stored level is aWF or the window's stage lies above the
            // stored level. Example: stored stage 2 with windows 1, 2 and 3 fires only window 3.
            bool fActive = iAchievementStorage == AchievementLevel.aWF || (int) Ga2.Stage > (int) iAchievementStorage;

            if (fActive)
            {
                var achievement = new AchievementItem(Ya2, Ga2, Ya2.d());
                ControlNode.A(new AchievementGift
                {
                    Reward = achievement
                }, true);

                StateNotificationPopup popup = ar<StateNotificationPopup>();
                popup.TryEnqueueAchievement(achievement);
            }
        }

        TryApplyBonus(Ya2);
    }

    /// <summary>
    /// Returns the amount after ComputeBonus when the bonus was applied, otherwise the GetItemCount
    /// result; it is true even when A() is false, as long as that count is positive.
    /// </summary>
    public bool TryApplyBonus(AchievementKey Ya2)
    {
        int tnFinancial_PartsReward = State.ar<EconomyManagerBase>().GetItemCount(Ya2);
        if (tnFinancial_PartsReward > 0 && Ya2.A())
        {
            Logger.A(LogCat.ACHIEVEMENTS, "Adding bonus now: " + tnFinancial_PartsReward);

            tnFinancial_PartsReward = ComputeBonus(tnFinancial_PartsReward);

            ShowGiftAchievementPopup(tnFinancial_PartsReward, false);
        }

        return tnFinancial_PartsReward > 0;
    }

    /// <summary>
    /// With the base ComputeBonus, which returns its argument, the amount is -1 and
    /// ShowGiftAchievementPopup queues nothing; an override decides the real amount.
    /// </summary>
    public void ApplyBonus()
    {
        int tnFinancial_PartsReward = ComputeBonus(-1);
        ShowGiftAchievementPopup(tnFinancial_PartsReward, false);
    }

    /// <summary>
    /// The popup queue and Hash are emptied only when the nickname differs from the remembered one,
    /// and the new nickname is then remembered so repeated profile events do not clear again.
    /// </summary>
    private void ClearOnNicknameChange()
    {
        // clear toast popups only when we change the nickname
        if (ar<ProfileManager>().CurrentProfile.Player.Nickname != LastNickname)
        {
            ar<StateNotificationPopup>().ClearQueue();
            ClearGainedAchievements();

            LastNickname = ar<ProfileManager>().CurrentProfile.Player.Nickname;
        }
    }

    /// <summary>
    /// Carries the AchievementItem built for a reached window; OnAchievementTriggered sends one per
    /// active window to ControlNode.A.
    /// </summary>
    public class AchievementGift
    {
        public AchievementItem Reward;
    }
}
