/*
 * State owning XP and levels: it awards XP to the game progress store, maps total XP to a level on
 * a geometric curve from XpTable, raises level-up events and manages an XP booster. A(object, ref
 * bool) reloads config on archive load, resets the booster on profile change, grants duel-win XP,
 * and forwards XpAddedEvent as an XpTallyMessage. A booster needs server time: without it the
 * article is parked in selectedBoosterIa and a FriendDuelRequest is queued, and A(ControlNode)
 * activates it once that transfer succeeds. a() loads xpConfig and playerAchievements, so it must
 * run before the other methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AchievementsAndAds;
using Api.Requests;
using App.Experience;
using App.Ui;
using BuildConfiguration;
using Caching;
using Client;
using Data.Models;
using Ghosts;
using Physics;
using i;
using Magic.Game.Common.User;
using UnityEngine;
using Logger = Client.Logger;


public class XpManager : State
{
    private XpProgressState playerAchievements;
    /// <summary>
    /// Booster article waiting for server time; it is cleared when taken, in a() and on a profile
    /// change.
    /// </summary>
    private XmlInAppArticle selectedBoosterIa;
    private XpTable xpConfig;
    private XpBooster booster;

    public XpBooster Booster
    {
        get
        {
            return booster;
        }
    }

    public override void A(ControlNode node)
    {
        base.A(node);
        if (node is StateNetworkTransfer)
        {
            StateNetworkTransfer stateNetworkTransfer = (node as StateNetworkTransfer);
            // Server time is applied, and a parked booster activated, only after a transfer
            // without error whose FriendDuelRequest has e() false.
            if (stateNetworkTransfer != null && !stateNetworkTransfer.HadError)
            {
                FriendDuelRequest tf = stateNetworkTransfer.FindCommand<FriendDuelRequest>();
                if (tf != null && !tf.e())
                {
                    State.ar<StateServerTimeManager>().ApplyServerTimeMessage(tf);
                    if (this.selectedBoosterIa != null)
                    {
                        // Cleared before ActivateBooster, so the article is used at most once; if
                        // ActivateBooster still finds no server time, it parks the article again
                        // and requests time anew.
                        XmlInAppArticle pending = this.selectedBoosterIa;
                        this.selectedBoosterIa = null;
                        this.ActivateBooster(pending);
                    }
                }
            }
        }
    }

    public override void a()
    {
        base.a();
        this.xpConfig = AppConfigStore.GetSection<XpTable>();
        this.playerAchievements = AchievementServer.B() as XpProgressState;
        this.selectedBoosterIa = null;
        // TryResume may return null; the code here checks booster for null before using it.
        this.booster = XpBooster.TryResume();
    }

    public override void A(object o, ref bool doNotForwardToShell)
    {
        base.A(o, ref doNotForwardToShell);
        if (o is LiveAssetManager.ArchiveLoadedMessage)
        {
            this.xpConfig = AppConfigStore.GetSection<XpTable>();
        }
        else if (o is ProfileManager.ProfileChangedEvent2)
        {
            this.selectedBoosterIa = null;
            this.booster = XpBooster.TryResume();
        }
        else if (o is StateGameFriendDuel.ReplayListHolder)
        {
            StateGameFriendDuel.ReplayListHolder holder = o as StateGameFriendDuel.ReplayListHolder;
            // Each won replay passes XpWinDuel to SetUnclaimedSuccessXp, so several wins in one
            // holder each pass it; flag records whether any replay was won.
            bool flag = false;
            foreach (DuelReplay current in holder.Replays)
            {
                if (current.HasPlayer1Won())
                {
                    flag = true;
                    Logger.A(LogCat.GAMEPLAY, "won a friend duel, adding xp");
                    this.playerAchievements.GameProgress().SetUnclaimedSuccessXp(this.xpConfig.XpWinDuel);
                }
            }
            // The summary opens in passive duel mode only while au() on it returns false.
            if (flag && !StateGameRaceSummary.ar<StateGameRaceSummary>().au())
            {
                StateGameRaceSummary.ar<StateGameRaceSummary>().PassiveFriendDuel = true;
                base.aK<StateGameRaceSummary>();
            }
        }
        else if (o is StateGameRaceSendDuel.DuelMessage)
        {
            Logger.A(LogCat.GAMEPLAY, "received duel sent event");
            StateGameRaceSendDuel.DuelMessage duelMessage = o as StateGameRaceSendDuel.DuelMessage;
            // duelId is a bool here; only a true value grants XpWinDuel.
            if (duelMessage.duelId)
            {
                this.playerAchievements.GameProgress().SetUnclaimedSuccessXp(this.xpConfig.XpWinDuel);
            }
        }
        else if (o is StateServerTimeManager.ServerTimeChanged)
        {
            if (this.booster != null)
            {
                this.booster.ResendStartedEvent();
            }
        }
        else if (o is XpBooster.BoosterStoppedEvent)
        {
            this.booster = null;
        }
        else if (!(o is XpManager.XpAddedEvent))
        {
            return;
        }
        else if (!StateGameRaceSummary.ar<StateGameRaceSummary>().au())
        {
            // The tally takes the event's boosted Amount as its base XP, whatever the event's
            // source.
            ControlNode.A(new XpManager.XpTallyMessage(o as XpManager.XpAddedEvent), true);
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        if (this.booster != null)
        {
            this.booster.Update();
        }
    }

    public void PurchaseBooster(XmlInAppArticle booster)
    {
        // Articles that EconomyManager does not classify as boosters are ignored.
        if (State.ar<EconomyManager>().IsBoosterArticle(booster))
        {
            this.ActivateBooster(booster);
        }
    }

    public void AwardRaceXp(AdCounter.RaceResult rd)
    {
        if (rd == null)
        {
            return;
        }
        // E() is scaled to seconds and truncated, and base XP is XpBasePerMin per 60 seconds: E()
        // of 90000 gives 90 seconds, and with XpBasePerMin of 20 that is 20 / 60 * 90 = 30 XP.
        int num = (int)((float)rd.E() * 0.001f);
        float num2 = this.xpConfig.XpBasePerMin / 60f;
        int num3 = (int)(num2 * (float)num);
        // The XP goes to the unclaimed pool rather than the total; the seconds go to both the
        // per-level and the summary playtime.
        this.playerAchievements.GameProgress().SetUnclaimedXp(num3);
        this.playerAchievements.GameProgress().SetPlaytimeLvlSec(num);
        this.playerAchievements.GameProgress().SetPlaytimeSummarySec(num);
    }

    public void GrantXpToNextLevel()
    {
        // The extra 10 XP is a margin past the next level's threshold.
        int num = (int)(this.XpRemainingInLevel() + 10.0);
        // Going through GrantXp means an active booster multiplies this amount and the level cap
        // can block it.
        this.GrantXp(num, XpManager.XpSource.Base, true);
    }

    public void GrantXp(int xpAward, XpManager.XpSource source, bool clampToMaxLevel = true)
    {
        // Total and level are read before the write so that RaiseLevelUpEvents can compare before
        // and after.
        int totalXp = this.TotalXp();
        int currentLevel = this.CurrentLevel();
        int num = xpAward;
        bool flag = this.IsBoosterActive();
        if (flag)
        {
            // The multiplier is first rounded half up to a whole number, so 1.5 doubles an award
            // of 10 to 20 while 1.4 leaves it at 10; num keeps the unboosted amount.
            xpAward *= XpManager.RoundHalfUp(this.Booster.GetMultiplier());
        }
        // At or past LevelCap nothing is written, but a zero-amount LevelCapped event is still
        // sent.
        bool flag2 = currentLevel >= this.xpConfig.LevelCap;
        if (flag2)
        {
            XpManager.XpAddedEvent o = new XpManager.XpAddedEvent
            {
                BoosterActive = flag,
                Source = XpManager.XpSource.LevelCapped,
                Amount = 0,
                UnboostedAmount = 0
            };
            Logger.A(LogCat.GAMEPLAY, o.ToString());
            ControlNode.A(o, true);
            return;
        }
        // SetXp receives the boosted award; the event is sent first, then level-up events are
        // raised, and the game is saved last.
        this.playerAchievements.GameProgress().SetXp(xpAward);
        XpManager.XpAddedEvent o2 = new XpManager.XpAddedEvent
        {
            BoosterActive = flag,
            Source = source,
            Amount = xpAward,
            UnboostedAmount = num
        };
        Logger.A(LogCat.GAMEPLAY, o2.ToString());
        ControlNode.A(o2, true);
        this.RaiseLevelUpEvents(xpAward, totalXp, currentLevel, clampToMaxLevel);
        this.SaveGame();
    }

    public int ChargeBonusXp(float baseXpMultiplyer)
    {
        float num = baseXpMultiplyer;
        // Example: 10 at level 3 with a BonusFactor of 1.2 gives 10 * 1.44 = 14.4, which rounds to
        // 14.
        int num2 = XpManager.RoundHalfUp(baseXpMultiplyer * this.BonusMultiplier(this.CurrentLevel()));
        Logger.A(LogCat.GAMEPLAY, "charging bonus xp. " + num + " => " + num2);
        return num2;
    }

    public int ConsumeAchievementXp(int limit = -1)
    {
        // A negative limit claims everything; otherwise the claim is all-or-nothing, as in
        // GameProgressStore.ClaimAchievementXp.
        return this.playerAchievements.GameProgress().ClaimAchievementXp(limit);
    }

    public void ActivateBooster(XmlInAppArticle bt)
    {
        if (this.booster != null)
        {
            Logger.A(LogCat.GAMEPLAY, "Cannot activate booster because another one is active already");
            return;
        }
        // Without server time, the article is parked and time is requested, unless au() on the
        // network transfer state returns true, in which case nothing is parked and the call just
        // returns.
        if (!State.ar<StateServerTimeManager>().Received)
        {
            if (State.ar<StateNetworkTransfer>().au())
            {
                Logger.A(LogCat.GAMEPLAY, "XpManager: state network is active while we try to get the current servertime to activate a booster...");
                return;
            }
            this.selectedBoosterIa = bt;
            this.RequestServerTime();
            return;
        }
        this.booster = XpBooster.Start(bt);
    }

    public float BonusMultiplier(int level)
    {
        // Level 1 gives 1, and each further level multiplies by BonusFactor.
        return Mathf.Pow(this.xpConfig.BonusFactor, (float)(level - 1));
    }

    public int CurrentLevel()
    {
        int xpAch = this.playerAchievements.GameProgress().Xp();
        int result = this.LevelForXp(xpAch);
        return result;
    }

    public int LevelForXp(int xp)
    {
        double num = (double)xp;
        // Inverts the cumulative cost: with m = XpMultiplier and E = ExtraXp, reaching level L
        // costs E * ((m + 1)^(L - 1) - 1) / m, so L = log(m * xp / E + 1) / log(m + 1) + 1,
        // truncated. With E = 100 and m = 1, 0 XP gives level 1, 100 gives 2, 300 gives 3 and 299
        // stays at 2.
        double num2 = Math.Log((double)(this.xpConfig.XpMultiplier) * num / (double)this.xpConfig.ExtraXp + 1.0);
        double num3 = Math.Log((double)(this.xpConfig.XpMultiplier + 1f));
        double num4 = num2 / num3 + 1.0;
        int result = (int)num4;
        // The float ratio can fall just short at an exact threshold: the threshold reached is the level reached.
        if (this.XpToReachLevel(result + 1) <= num) result++;
        return result;
    }

    public void RequestServerTime()
    {
        // Queues a FriendDuelRequest as an offline command and passes the network transfer state
        // to aK; the outcome is handled in A(ControlNode).
        State.ar<StateNetworkTransfer>().AddOfflineCommand(new FriendDuelRequest(this));
        base.aK<StateNetworkTransfer>();
    }

    public int RaceXpBonus(RaceGameData rd, bool isNewHighScore)
    {
        if (rd == null)
        {
            return 0;
        }
        int num = 0;
        ModeGameRace raceWorld = ModeGameRace.ar<ModeGameRace>();
        // Duels never earn personal-best XP, and training races use their own amount.
        if (!raceWorld.IsDuel && isNewHighScore)
        {
            Logger.A(LogCat.GAMEPLAY, "personal best time!");
            num += (raceWorld.IsTraining ? this.xpConfig.XpImproveBestTraining : this.xpConfig.XpImproveBest);
        }
        // Flawless XP needs zero TotalPoints and a skier from the race world whose d().e() is
        // true; a missing race world or skier means no bonus.
        bool flag = rd.TotalPoints() == 0;
        flag &= (raceWorld.RaceWorld != null && raceWorld.RaceWorld.A() != null && ((ISkier)raceWorld.RaceWorld.A()).d().e());
        if (flag)
        {
            Logger.A(LogCat.GAMEPLAY, "flawless run without crashes");
            num += this.xpConfig.XpFlawlessFinish;
        }
        return num;
    }

    public int TotalXp()
    {
        return this.playerAchievements.GameProgress().Xp();
    }

    public double XpToReachLevel(int level)
    {
        double num = 0.0;
        // Sums XpForLevel over the levels below level, so level 1, or any level below 1, gives 0.
        for (int i = 1; i < level; i++)
        {
            num += this.XpForLevel(i);
        }
        return num;
    }

    public double XpIntoLevel()
    {
        return (double)this.TotalXp() - this.XpToReachLevel(this.CurrentLevel());
    }

    public double XpForLevel(int level)
    {
        // Each level's cost grows geometrically: with ExtraXp of 100 and XpMultiplier of 1, levels
        // 1, 2 and 3 cost 100, 200 and 400.
        return (double)this.xpConfig.ExtraXp * Math.Pow((double)(this.xpConfig.XpMultiplier + 1f), (double)(level - 1));
    }

    public double XpCostOfCurrentLevel()
    {
        return this.XpForLevel(this.CurrentLevel());
    }

    public double XpRemainingInLevel()
    {
        // With those values, 250 XP is level 2, which ends at 300, so 50 XP remain.
        return this.XpToReachLevel(this.CurrentLevel() + 1) - (double)this.TotalXp();
    }

    public bool IsAchievementTierReached(AchievementKey achievement, AchievementConfig.AchievementWindow window)
    {
        return this.playerAchievements.GameProgress().HasReachedTier(achievement, window.Stage);
    }

    public bool HasBooster()
    {
        return this.booster != null;
    }

    public bool IsBoosterActive()
    {
        // A booster can exist without being active; HasBooster checks only that one exists.
        return this.booster != null && this.booster.IsActive();
    }

    public void ApplyLevelUp(int oldLevel)
    {
        // Clears the per-level playtime, hands the old level to the level-up state, then passes
        // that state to aK.
        this.playerAchievements.GameProgress().ResetPlaytimeLvlSec();
        State.ar<StateGameLevelUp>().OldLevel = oldLevel;
        base.aK<StateGameLevelUp>();
    }

    public int GrantAchievementXp(AchievementKey achievement)
    {
        XmlRewards rewards = AppConfigStore.GetSection<XmlRewards>();
        AchievementLevel level = achievement.E();
        // An achievement at level aWF grants nothing.
        if (level == AchievementLevel.aWF)
        {
            return 0;
        }
        List<AchievementConfig.AchievementWindow> list = State.ar<AchievementManager>().Config.FindWindowsForStage(achievement, level);
        // Sorted by ascending Stage so that lower tiers are granted first; the comparer returns 1
        // for equal stages and never 0.
        list.Sort(new Comparison<AchievementConfig.AchievementWindow>(XpManager.CompareByStage));
        int result = 0;
        foreach (AchievementConfig.AchievementWindow current in list)
        {
            // Tiers already recorded are skipped, so repeated calls grant each tier once; a tier
            // with no reward entry is logged and left unrecorded.
            if (!this.IsAchievementTierReached(achievement, current))
            {
                XmlAchievementRef xmlAchievementRef = rewards.Achievements.FirstOrDefault((XmlAchievementRef o) => o.Name.Equals(achievement.B()) && o.Stage == current.Stage);
                if (xmlAchievementRef == null)
                {
                    Logger.b(string.Format("xp for achievement '{0}' not found", achievement.a()), (UnityEngine.Object)null);
                }
                else
                {
                    int num = xmlAchievementRef.Xp;
                    // The XP goes to the unclaimed achievement pool and the tier is recorded; the
                    // sum granted across tiers is returned.
                    this.playerAchievements.GameProgress().SetUnclaimedAchievementXp(num);
                    this.playerAchievements.GameProgress().SetAchievementTier(achievement, current.Stage);
                    result += num;
                }
            }
        }
        return result;
    }

    public static int RoundHalfUp(float value)
    {
        // Truncates toward zero, then adds one if the fraction is at least 0.5: 2.5 gives 3 and
        // 2.4 gives 2, while -2.5 gives -2 because its fraction is negative.
        int result = (int)value;
        float fraction = value - result;
        if (fraction >= 0.5f)
        {
            result++;
        }
        return result;
    }

    public void SaveGame()
    {
        base.aK<StateGameSaveGame>().SaveAndClose();
    }

    private void RaiseLevelUpEvents(int value, int playerXp, int initialLevel, bool showLevelUp)
    {
        int currentLevel = this.CurrentLevel();
        int oldLevel = initialLevel;
        bool flag = false;
        // One event per level crossed, from initialLevel + 1 up to the new level. Each
        // intermediate level gets the XP still needed to reach it, rounded up, and the last gets
        // whatever of value is left. With levels costing 100 and 200, an award of 300 at 50 XP
        // reaches level 3: level 2 takes 50, and level 3 gets the remaining 250.
        for (int i = initialLevel + 1; i <= currentLevel; i++)
        {
            flag = true;
            int num2 = (int)Math.Ceiling(this.XpToReachLevel(i) - (double)playerXp);
            if (i == currentLevel)
            {
                num2 = value;
            }
            XpManager.LevelUpEvent o = new XpManager.LevelUpEvent
            {
                LevelXp = num2,
                NewLevel = i,
                TotalXpAfter = playerXp + num2,
                PreviousLevel = initialLevel,
                TotalXpBefore = playerXp,
                OverallPlaytimeSec = this.playerAchievements.Stats().PlayTime(),
                PlaytimeSec = this.playerAchievements.GameProgress().PlaytimeLvlSec()
            };
            ControlNode.A(o, true);
            Logger.A(LogCat.GAMEPLAY, o.ToString());
            initialLevel++;
            playerXp += num2;
            value -= num2;
        }
        // The level-up state opens only if a level was crossed and showLevelUp is true, and it is
        // given the level from before the award.
        if (flag && showLevelUp)
        {
            this.ApplyLevelUp(oldLevel);
        }
    }

    private static int CompareByStage(AchievementConfig.AchievementWindow first, AchievementConfig.AchievementWindow second)
    {
        return (int)first.Stage < (int)second.Stage ? -1 : 1;
    }

    public class PendingUnlocks
    {
        public List<XmlUnlock> Unlocks;
    }

    public class LevelUpEvent
    {
        public int LevelXp;
        public int NewLevel;
        public int TotalXpAfter;
        public int PreviousLevel;
        public int TotalXpBefore;
        public int PlaytimeSec;
        public int OverallPlaytimeSec;

        public override string ToString()
        {
            return string.Concat(new object[]
            {
                "LevelUp to lvl ",
                this.NewLevel,
                "!! Playtime = ",
                this.PlaytimeSec,
                " sec, OveralPlaytime = ",
                this.OverallPlaytimeSec,
                " sec"
            });
        }
    }

    public class XpTallyMessage
    {
        public XpTally Tally;

        public XpTallyMessage()
        {
        }

        public XpTallyMessage(XpManager.XpAddedEvent added)
        {
            // Base XP is the boosted Amount, and success and achievement XP start at zero.
            this.Tally = new XpTally(added.Amount, 0, 0);
        }
    }

    public class XpAddedEvent
    {
        public bool BoosterActive;
        public XpManager.XpSource Source;
        public int Amount;
        public int UnboostedAmount;

        public override string ToString()
        {
            return "Adding XP: " + this.Amount.ToString();
        }
    }

    public enum XpSource
    {
        Achievement,
        Base,
        Success,
        LevelCapped
    }
}
