/*
 * Sets a slow-token level from a progress curve, then applies recorded (code, value) entries read
 * at a position behind F() to the token fields. The recorded bonus offset is added last and the
 * result is bounded. The nested snapshot saves that offset; on restore it flags a rewind, so the
 * next read first calls Ll.D at the look-back position.
 */
namespace Controls
{
    using Physics;
    using Client;
    using Pipes;
    using System;

    public class ReplayPlayback : MiniMode
    {
        /// <summary>
        /// Signed adjustment recorded under code 1; it is added to slowTokens after every read and
        /// cleared by ResetPowerups.
        /// </summary>
        protected int bonusOffset;
        public bool rewindPending;

        protected override void ResetPowerups()
        {
            base.ResetPowerups();
            this.bonusOffset = 0;
        }

        protected override void ReadPowerups()
        {
            // lookBack is 30% of f(), truncated; for example, f() = 1000 gives 300, so entries are
            // read at F() - 300.
            int lookBack = (int) (((ISkier) gameState).f() * 0.3);
            double progress = ((ISkier) gameState).F() / ((ISkier) gameState).f();
            // slowTokens ends up as 300 times the Ease result; for example, Ease returning 0.5
            // gives slowAmount 0.15 and 150 tokens.
            double slowAmount = this.Ease((MathUtil.L(progress) + MathUtil.L(progress * 0.213)) * 0.5) * 0.3;
            this.slowTokens = (int) (slowAmount * 1000.0);
            if (this.rewindPending)
            {
                this.rewindPending = false;
                gameState.qt.a().Ll.D(((ISkier) gameState).F() - lookBack);
            }
            int code = -255;
            int value = 0;
            bool found = gameState.qt.a().Ll.A(((ISkier) gameState).F() - lookBack, out code, out value);
            // Entries are read again at the same position until A returns false. Unknown codes are
            // ignored, and code 3 applies only while Logger.IsEnabled reports the aic toggle on.
            // Code 255 marks the run crashed when rewind is not allowed.
            while (found)
            {
                switch (code)
                {
                    case 0:
                        this.boostTokens = value;
                        break;

                    case 1:
                        this.bonusOffset = value;
                        break;

                    case 4:
                        this.ghostTokens = value;
                        break;

                    case 2:
                        this.jumpTokens = value;
                        break;

                    case 3:
                        if (Logger.IsEnabled(RuntimeFlags.FeatureToggles.aic))
                        {
                            this.magnetTokens = value;
                        }
                        break;

                    case 255:
                        if (!this.rewindAllowed)
                        {
                            this.SetHasCrashed(true);
                            Logger.Error("Crash triggerd: found rewind char, but it is not allowed", null);
                        }
                        break;
                }
                found = gameState.qt.a().Ll.A(((ISkier) gameState).F() - lookBack, out code, out value);
            }
            this.slowTokens += this.bonusOffset;
            // Bounds slowTokens to -1000..1000 (0x3e8 is 1000); for example, 250 plus a bonus
            // offset of 900 gives 1150, which is kept as 1000.
            this.slowTokens = Math.Min(Math.Max(this.slowTokens, -1000), 0x3e8);
        }

        private double Ease(double t)
        {
            // t goes through MathUtil.A with bounds -1 and 1 and is multiplied by pi/2 before
            // MathUtil.L.
            t = MathUtil.A(t, -1.0, 1.0) * 3.1415926535 * 0.5;
            return MathUtil.L(t);
        }

        public override MiniMode.MiniModeState CreateState()
        {
            return new ReplaySnapshot();
        }

        public class ReplaySnapshot : MiniMode.MiniModeState
        {
            private int savedBonusOffset;

            public override void Restore(MiniMode mode)
            {
                base.Restore(mode);
                if (mode is ReplayPlayback)
                {
                    ReplayPlayback playback = mode as ReplayPlayback;
                    playback.bonusOffset = this.savedBonusOffset;
                    playback.rewindPending = true;
                }
            }

            public override void Capture(MiniMode mode)
            {
                base.Capture(mode);
                if (mode is ReplayPlayback)
                {
                    ReplayPlayback playback = mode as ReplayPlayback;
                    this.savedBonusOffset = playback.bonusOffset;
                }
            }
        }
    }
}
