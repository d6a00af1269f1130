/*
 * Reads and writes the player's progress counters (XP, unclaimed XP pools, playtime, the booster
 * bid and its start time, and achievement tiers) in the game dictionary of the current profile,
 * addressed by the key constants. The profile is fetched from the ProfileManager at construction
 * and again on Reload, so without a Reload after the active profile changes, writes keep going to
 * the old one. The claim methods read a pool, empty it and return what was there. The short-named
 * members only forward to the named methods.
 */
using System;
using AchievementsAndAds;
using App.Ui;


namespace App.Experience
{
    public class GameProgressStore
    {
        /// <summary>
        /// Prefix shared by every achievement tier key; ResetAchievementTiers uses it to zero all
        /// tiers at once.
        /// </summary>
        public const string AchievementKeyPrefix = "a_";
        public const string PlaytimeLvlSecKey = "ptimeLvlSec";
        public const string PlaytimeSummarySecKey = "ptimeSummarySec";
        public const string UnclaimedAchievementXpKey = "uxpAch";
        public const string UnclaimedXpKey = "uxp";
        public const string UnclaimedSuccessXpKey = "uxpSuccess";
        public const string XpKey = "xp";
        /// <summary>
        /// This key and the timestamp key below are registered with the MAX merge policy in
        /// XmlGameProfile.GetPolicies.
        /// </summary>
        public const string XpBidKey = "xpbid";
        public const string XpBidTimestampKey = "xpbts";

        /// <summary>
        /// Obtained with an as cast, so it holds null when the current profile is of another type.
        /// </summary>
        private XmlGameProfile profile;

        public GameProgressStore()
        {
            this.LoadProfile();
        }

        /// <summary>
        /// PendingXp() claims the general unclaimed pool, PendingXp(int) claims achievement XP up
        /// to a limit, and SessionXp claims success XP.
        /// </summary>
        public int D() => this.XpBid();
        public void A(int boosterId) => this.SetXpBid(boosterId);
        public DateTime d() => this.XpBidTimestamp();
        public void A(DateTime startedAt) => this.SetXpBidTimestamp(startedAt);
        public int c() => this.Xp();
        public int PendingXp() => this.ClaimUnclaimedXp();
        public int PendingXp(int limit) => this.ClaimAchievementXp(limit);
        public int SessionXp() => this.ClaimUnclaimedSuccessXp();
        public int PlaytimeSeconds() => this.PlaytimeSummarySec();
        public void ResetPlaytime() => this.ResetPlaytimeSummarySec();
        public void g() => this.ResetAchievementTiers();
        public void H() => this.ClearProgress();

        public int PlaytimeLvlSec()
        {
            return this.profile.GameProgress.Get(PlaytimeLvlSecKey);
        }

        public int PlaytimeSummarySec()
        {
            return this.profile.GameProgress.Get(PlaytimeSummarySecKey);
        }

        public int UnclaimedAchievementXp()
        {
            return this.profile.GameProgress.Get(UnclaimedAchievementXpKey);
        }

        public int UnclaimedSuccessXp()
        {
            return this.profile.GameProgress.Get(UnclaimedSuccessXpKey);
        }

        public int UnclaimedXp()
        {
            return this.profile.GameProgress.Get(UnclaimedXpKey);
        }

        public int Xp()
        {
            return this.profile.GameProgress.Get(XpKey);
        }

        public int XpBid()
        {
            return this.profile.GameProgress.Get(XpBidKey);
        }

        public void SetXpBid(int value)
        {
            this.profile.GameProgress.Overwrite(XpBidKey, value);
        }

        public DateTime XpBidTimestamp()
        {
            int seconds = this.profile.GameProgress.Get(XpBidTimestampKey);
            // Zero or a negative value means no timestamp and comes back as DateTime.MinValue, the
            // same sentinel that SetXpBidTimestamp stores as zero.
            if (seconds > 0)
            {
                // The value is whole seconds since the Unix epoch; for example, 3600 gives one
                // hour past the epoch.
                return new DateTime(1970, 1, 1).AddSeconds((double)seconds);
            }
            return DateTime.MinValue;
        }

        public void SetXpBidTimestamp(DateTime value)
        {
            // MinValue is the no-bid sentinel; it is stored as zero rather than converted, because
            // the conversion would give a huge negative span.
            if (value == DateTime.MinValue)
            {
                this.profile.GameProgress.SetZero(XpBidTimestampKey);
            }
            else
            {
                TimeSpan sinceEpoch = value - new DateTime(1970, 1, 1);
                // Fractional seconds are truncated, and a moment whose second count does not fit
                // an int (about 68 years past the epoch) cannot be represented by this cast.
                int seconds = (int)sinceEpoch.TotalSeconds;
                this.profile.GameProgress.Overwrite(XpBidTimestampKey, seconds);
            }
        }

        public bool HasReachedTier(AchievementKey achievement, AchievementLevel level)
        {
            // The key is the prefix, the value of a(), and, when b() is non-negative, an
            // underscore plus b(); a() of "x" with b() of 2 gives "a_x_2", and b() of -1 gives
            // "a_x".
            string suffix = achievement.b() >= 0 ? "_" + achievement.b() : string.Empty;
            string key = AchievementKeyPrefix + achievement.a() + suffix;
            int stored = this.profile.GameProgress.Get(key);
            // Tiers compare by their numeric enum value, so any stored tier at or above the
            // requested one counts as reached.
            return stored >= (int)level;
        }

        public void SetAchievementTier(AchievementKey achievement, AchievementLevel level)
        {
            string suffix = achievement.b() >= 0 ? "_" + achievement.b() : string.Empty;
            // Builds the same key as HasReachedTier; the two must stay identical, or tiers written
            // here are never found.
            string key = AchievementKeyPrefix + achievement.a() + suffix;
            this.profile.GameProgress.Overwrite(key, (int)level);
        }

        public void SetPlaytimeLvlSec(int value)
        {
            // These setters write through Set, whereas the bid, timestamp and tier writers use
            // Overwrite. XpManager passes per-award amounts here, for example the race's seconds
            // to both playtime setters.
            this.profile.GameProgress.Set(PlaytimeLvlSecKey, value);
        }

        public void SetPlaytimeSummarySec(int value)
        {
            this.profile.GameProgress.Set(PlaytimeSummarySecKey, value);
        }

        public void SetUnclaimedAchievementXp(int value)
        {
            this.profile.GameProgress.Set(UnclaimedAchievementXpKey, value);
        }

        public void SetUnclaimedXp(int value)
        {
            this.profile.GameProgress.Set(UnclaimedXpKey, value);
        }

        public void SetUnclaimedSuccessXp(int value)
        {
            this.profile.GameProgress.Set(UnclaimedSuccessXpKey, value);
        }

        public void SetXp(int value)
        {
            this.profile.GameProgress.Set(XpKey, value);
        }

        public void ResetXp(int value)
        {
            // Clearing the key first means the stored XP ends up as value, whatever was stored
            // before.
            this.profile.GameProgress.SetZero(XpKey);
            this.profile.GameProgress.Set(XpKey, value);
        }

        public int ClaimAchievementXp(int limit = -1)
        {
            int available = this.profile.GameProgress.Get(UnclaimedAchievementXpKey);
            // A negative limit, which is the default, empties the pool and returns everything in
            // it.
            if (limit < 0)
            {
                this.profile.GameProgress.SetZero(UnclaimedAchievementXpKey);
                return available;
            }
            // Otherwise the claim is all-or-nothing: with 50 available and a limit of 30, Set
            // receives -30 and 30 is returned; with 20 available, nothing is written and 0 is
            // returned.
            if (available >= limit)
            {
                this.profile.GameProgress.Set(UnclaimedAchievementXpKey, -limit);
                return limit;
            }
            return 0;
        }

        public int ClaimUnclaimedXp()
        {
            int value = this.profile.GameProgress.Get(UnclaimedXpKey);
            // The value is read before clearing, so two calls in a row return the pending amount
            // only once.
            this.profile.GameProgress.SetZero(UnclaimedXpKey);
            return value;
        }

        public int ClaimUnclaimedSuccessXp()
        {
            int value = this.profile.GameProgress.Get(UnclaimedSuccessXpKey);
            this.profile.GameProgress.SetZero(UnclaimedSuccessXpKey);
            return value;
        }

        public void ResetPlaytimeLvlSec()
        {
            this.profile.GameProgress.SetZero(PlaytimeLvlSecKey);
        }

        public void ResetPlaytimeSummarySec()
        {
            this.profile.GameProgress.SetZero(PlaytimeSummarySecKey);
        }

        public void Reload()
        {
            this.LoadProfile();
        }

        public void ResetAchievementTiers()
        {
            // Zeroes every key that starts with the achievement prefix, which covers all keys
            // built by SetAchievementTier.
            this.profile.GameProgress.SetZeroAllThatStartsWith(AchievementKeyPrefix);
        }

        public void ClearProgress()
        {
            this.profile.GameProgress.Clear();
            State.ar<ProfileManager>().aM();
        }

        private void LoadProfile()
        {
            // Called by the constructor and by Reload; this is the only place the cached profile
            // changes.
            this.profile = State.ar<ProfileManager>().CurrentProfile as XmlGameProfile;
        }
    }
}
