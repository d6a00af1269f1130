/*
 * Runs a countdown race. A per-track list of bonus times from configuration sets the starting
 * clock and adds time at each checkpoint, while each sample drains the clock. Initialize must run
 * first to fill bonusTimes and penaltyFactor. TryPassTimedFlag then awards scaled bonuses, records
 * split times and wraps to a new lap after the last checkpoint. UpdateLastSample counts down and
 * finishes the race once the clock reaches zero, and the nested snapshot saves and restores the
 * per-run counters.
 */
namespace Controls
{
    using Client;
    using BuildConfiguration;
    using Game2;
    using System;
    using System.Collections.Generic;

    public class TimeAttackMode : MiniMode
    {
        /// <summary>
        /// Entry 0 is the starting time and entry i (i ≥ 1) is the bonus for checkpoint i, so there
        /// must be exactly one more entry than flagTimes.
        /// </summary>
        private List<double> bonusTimes = new List<double>();
        /// <summary>
        /// Seconds budget for the current segment. It is drained by each sample and by the
        /// overshoot at a checkpoint, then reset to 240; the share left over 240 scales the next
        /// bonus.
        /// </summary>
        private double segmentAllowance = 240.0;
        private int lastCountdownSecond = -1;
        private double messageTimer;
        private double penaltyFactor;
        protected string trackName;
        private double elapsedTime;
        private double remainingTime;
        private int lapCount;

        public TimeAttackMode(string serializedTrackName)
        {
            this.trackName = serializedTrackName;
        }

        public override MiniMode.MiniModeState CreateState()
        {
            return new TimeAttackSnapshot();
        }

        public override MiniMode.ResultKind GetResultKind()
        {
            return MiniMode.ResultKind.Default;
        }

        protected override void ComputeBestFinish()
        {
            // Best finish is the largest ghost.arj.art in trackData.LO, or 0 when the list is
            // empty or no value is above 0.
            this.bestFinish = 0;
            foreach (GhostRequest.GhostData ghost in this.trackData.LO)
            {
                if (ghost.arj.art > this.bestFinish)
                {
                    this.bestFinish = ghost.arj.art;
                }
            }
        }

        protected override void Initialize()
        {
            base.Initialize();
            XmlGameMiniModes modes = AppConfigStore.GetSection<XmlGameMiniModes>();
            if (modes == null)
            {
                Logger.Error("GamePlayTimeAttack: could not load XmlGameMiniModes", null);
            }
            else
            {
                foreach (XmlGameMiniModes.TimeAttackInfo info in modes.TimeAttack)
                {
                    // Only the first configuration entry whose TrackName matches, ignoring case,
                    // is used.
                    if (string.Equals(info.TrackName, this.trackName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        foreach (XmlGameMiniModes.TimeAttackItem item in info.TimeAttackItems)
                        {
                            this.bonusTimes.Add(item.BonusTime);
                        }
                        break;
                    }
                }
                // With no bonus times, remainingTime and penaltyFactor stay 0.
                if (this.bonusTimes.Count <= 0)
                {
                    Logger.b("GamePlayTimeAttack: no bonus times found for " + this.trackName, null);
                }
                else
                {
                    this.remainingTime = this.bonusTimes[0];
                    this.penaltyFactor = modes.TimeAttackPenaltyFactor;
                }
            }
        }

        public override bool CheckFlagPairs()
        {
            return true;
        }

        protected override void TryStartTimedFlag()
        {
        }

        protected override bool TryPassTimedFlag()
        {
            double flagDistance = this.flagTimes[this.nextFlagIndex];
            if (this.gameState.k() >= flagDistance)
            {
                // For example, l() = 100, k() = 110 and a flag at 104 give a fraction of 0.4, so
                // overshoot is 40% of c() and the split is (C() + overshoot) in milliseconds.
                double fraction = (flagDistance - this.gameState.l()) / (this.gameState.k() - this.gameState.l());
                double overshoot = this.inputSource.c() * fraction;
                double baseTime = this.inputSource.C();
                int splitTime = (int) ((baseTime + overshoot) * 1000.0);
                this.gameState.qt.a().Lj.Add(splitTime);
                this.nextFlagIndex++;
                this.segmentAllowance -= overshoot;
                double allowanceRatio = this.segmentAllowance / 240.0;
                this.segmentAllowance = 240.0;
                Logger.A(LogCat.GAMEPLAY, "CurrentCheckpiont: " + this.nextFlagIndex);
                // This check runs after the split is recorded and the index advanced, so on a
                // count mismatch the checkpoint is passed but no bonus is added.
                if (this.flagTimes.Count != (this.bonusTimes.Count - 1))
                {
                    Logger.Error("Checkpoints.Count != mBonusTimes.Count-1: " + string.Format("CP: {0}, BT: {1}", this.flagTimes.Count, this.bonusTimes.Count), null);
                    return false;
                }
                // For example, a bonus entry of 30, lapCount 1, penaltyFactor 0.1 and 120 s of
                // allowance left (ratio 0.5) give 30 × 0.9 × 0.5 = 13.5 seconds.
                double bonus = (this.bonusTimes[this.nextFlagIndex] * (1.0 - (this.lapCount * this.penaltyFactor))) * allowanceRatio;
                Logger.B(LogCat.GAMEPLAY, "checkpoint: " + this.nextFlagIndex + ", remaining time = " + this.remainingTime + ", got time bonus " + bonus, null);
                this.messageTimer = 4.0;
                Logger.B(LogCat.GAMEPLAY, "remaining time was: " + this.remainingTime, null);
                this.remainingTime += bonus;
                bool lapCompleted = false;
                // After the last checkpoint all flag indexes return to 0 and lapCount grows, so
                // each later bonus is cut by one more penaltyFactor.
                if (this.nextFlagIndex >= this.flagTimes.Count)
                {
                    lapCompleted = true;
                    this.gameState.a(10.0, false);
                    this.nextFlagIndex = 0;
                    this.passedFlagIndex = 0;
                    this.flagCursor = 0;
                    this.timedFlagIndex = 0;
                    this.lapCount++;
                }
                ScoreEvent scoreEvent = new ScoreEvent {
                    mw = (float) bonus,
                    mX = lapCompleted
                };
                this.messages.Add(scoreEvent);
                return true;
            }
            return false;
        }

        protected override void UpdateLastSample()
        {
            double delta = this.inputSource.c();
            this.segmentAllowance -= delta;
            this.elapsedTime += delta;
            if (this.messageTimer > 0.0)
            {
                this.messageTimer -= delta;
            }
            if (this.remainingTime > 0.0)
            {
                this.remainingTime -= delta;
            }
            // In the last five seconds a line is logged whenever the rounded-up second changes,
            // and messageTimer is held at 5.
            if (this.remainingTime <= 5.0)
            {
                int seconds = (int) UnityEngine.Mathf.Ceil((float) this.remainingTime);
                if (seconds != this.lastCountdownSecond)
                {
                    Logger.B(LogCat.GAMEPLAY, "remaining time: " + this.remainingTime + ", seconds: " + seconds, null);
                }
                this.lastCountdownSecond = seconds;
                this.messageTimer = 5.0;
            }
            this.lastSampleTime = this.remainingTime;
            if (this.remainingTime <= 0.0)
            {
                this.messageTimer = 10.0;
                // remainingTime is at most 0 here, so adding it removes the overshoot past zero;
                // for example, 62.30 elapsed with -0.05 left gives 62250 ms.
                this.gameState.qt.a().LL = (int) ((this.elapsedTime + this.remainingTime) * 1000.0);
                Logger.B(LogCat.GAMEPLAY, "finaltime = " + ((int) ((this.elapsedTime + this.remainingTime) * 1000.0)), null);
                int difference = this.gameState.qt.a().LL - this.bestFinish;
                // finishedInTime is 1 when there is no best finish or the final time is at least
                // the best.
                if ((this.bestFinish == 0) || (difference >= 0))
                {
                    this.finishedInTime = 1;
                }
                else
                {
                    this.finishedInTime = 0;
                }
                this.messages.Add(new FinishEvent());
                this.ResetPowerups();
                this.SetEnded(true);
                this.SetRaceStarted(true);
            }
        }

        /// <summary>
        /// trackName, bonusTimes and penaltyFactor are not saved, so a restored mode keeps the
        /// values its own Initialize set.
        /// </summary>
        public class TimeAttackSnapshot : MiniMode.MiniModeState
        {
            private double savedElapsedTime;
            private double savedSegmentAllowance;
            private double savedRemainingTime;
            private int savedLastCountdownSecond;
            private int savedLapCount;
            private double savedMessageTimer;

            public override void Restore(MiniMode mode)
            {
                base.Restore(mode);
                if (mode is TimeAttackMode)
                {
                    TimeAttackMode timeAttack = mode as TimeAttackMode;
                    timeAttack.elapsedTime = this.savedElapsedTime;
                    timeAttack.segmentAllowance = this.savedSegmentAllowance;
                    timeAttack.remainingTime = this.savedRemainingTime;
                    timeAttack.lastCountdownSecond = this.savedLastCountdownSecond;
                    timeAttack.lapCount = this.savedLapCount;
                    timeAttack.messageTimer = this.savedMessageTimer;
                }
            }

            public override void Capture(MiniMode mode)
            {
                base.Capture(mode);
                if (mode is TimeAttackMode)
                {
                    TimeAttackMode timeAttack = mode as TimeAttackMode;
                    this.savedElapsedTime = timeAttack.elapsedTime;
                    this.savedSegmentAllowance = timeAttack.segmentAllowance;
                    this.savedRemainingTime = timeAttack.remainingTime;
                    this.savedLastCountdownSecond = timeAttack.lastCountdownSecond;
                    this.savedLapCount = timeAttack.lapCount;
                    this.savedMessageTimer = timeAttack.messageTimer;
                }
            }
        }
    }
}
