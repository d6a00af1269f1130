/*
 * Bundles three achievement lists for protobuf serialization; ClearAll empties them in place,
 * while CreateEmpty logs and returns a fresh instance with empty lists.
 */
using System.Collections.Generic;
using AchievementsAndAds;
using Client;
using ProtoBuf;

namespace App.Ui
{
    [ProtoContract]
    public class AchievementData
    {
        /// <summary>
        /// Wire identity comes from the ProtoMember numbers, not field order, so Gains stays tag 3
        /// although declared first.
        /// </summary>
        [ProtoMember(3)] public List<StandardAchievement> Gains = new List<StandardAchievement>();

        [ProtoMember(1)] public List<AlternateAchievement> Triggers = new List<AlternateAchievement>();
        [ProtoMember(2)] public List<StagedAchievement> Progress = new List<StagedAchievement>();

        public void ClearAll()
        {
            Triggers.Clear();
            Gains.Clear();
            Progress.Clear();
        }

        public static AchievementData CreateEmpty()
        {
            Logger.A(LogCat.ACHIEVEMENTS, "returning empty Achievements");
            return new AchievementData();
        }

        public void Reset()
        {
        }
    }
}
