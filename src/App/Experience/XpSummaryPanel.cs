/*
 * Drives the XP summary panel, which counts up base, success and achievement XP with CoinTween
 * animations for one XpTally after another. Show queues one tween per category, and Update runs
 * them in order; for each one, a sum tween moves the total label from the running displayedSum to
 * its new value. When the queue drains, the tally joins completedTallies, whose totals become the
 * starting values for the next Show. If a booster was active when the panel was built, a final
 * tween raises the sum to the boosted total and reveals the booster canvas. Update must be called
 * every frame.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;


namespace App.Experience
{
    public class XpSummaryPanel
    {
        private XpTally currentTally;

        private float displayedSum;

        /// <summary>
        /// Read once in the constructor, so a booster that starts or stops later does not affect
        /// this panel.
        /// </summary>
        private float boosterMultiplier;

        /// <summary>
        /// Set by Finish when the tween queue is empty; Reset checks it so that a tally is added
        /// only once.
        /// </summary>
        private bool finished;

        private CoinTween currentTween;

        private System.Collections.Generic.List<CoinTween> tweens = new System.Collections.Generic.List<CoinTween>();

        private Action callback;

        private Magic.Gui.Unity.Controls.Canvas boosterCanvas;

        private bool boosterActive;

        private Magic.Gui.Unity.Controls.Label achievementXpLabel;

        private Magic.Gui.Unity.Controls.Label achievementXpValueLabel;

        private Magic.Gui.Unity.Controls.Label baseXpLabel;

        private Magic.Gui.Unity.Controls.Label baseXpValueLabel;

        private Magic.Gui.Unity.Controls.Label successXpLabel;

        private Magic.Gui.Unity.Controls.Label successXpValueLabel;

        private Magic.Gui.Unity.Controls.Label sumXpValueLabel;

        private CoinTween sumTween;

        /// <summary>
        /// Tallies whose animation has ended. Every *Total method sums only these, so the tally now
        /// on screen is excluded.
        /// </summary>
        private System.Collections.Generic.List<XpTally> completedTallies = new System.Collections.Generic.List<XpTally>();

        public XpSummaryPanel(Magic.Gui.Unity.Controls.Control control)
        {
            this.finished = false;
            this.boosterMultiplier = 1f;
            this.boosterActive = State.ar<XpManager>().IsBoosterActive();
            if (this.boosterActive)
            {
                this.boosterMultiplier = State.ar<XpManager>().Booster.GetMultiplier();
            }

            this.baseXpLabel = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelBaseXp");
            this.baseXpValueLabel = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelBaseXpValue");
            this.successXpLabel = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelSuccessXp");
            this.successXpValueLabel = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelSuccessXpValue");
            this.achievementXpLabel = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelAchievementXp");
            this.achievementXpValueLabel = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelAchievementXpValue");
            this.sumXpValueLabel = control.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelSumXpValue");
            this.boosterCanvas = control.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasXpBooster");
        }

        public int AchievementXpTotal()
        {
            int num = 0;
            foreach (XpTally current in this.completedTallies)
            {
                num += current.AchievementXp;
            }

            return num;
        }

        public int BaseXpTotal()
        {
            int num = 0;
            foreach (XpTally current in this.completedTallies)
            {
                num += current.BaseXp;
            }

            return num;
        }

        public float BoosterMultiplier()
        {
            return this.boosterMultiplier;
        }

        public bool IsBoosterActive()
        {
            return this.boosterActive;
        }

        public int SuccessXpTotal()
        {
            int num = 0;
            foreach (XpTally current in this.completedTallies)
            {
                num += current.SuccessXp;
            }

            return num;
        }

        public int TotalXp()
        {
            int num = 0;
            foreach (XpTally current in this.completedTallies)
            {
                num += current.TotalXp();
            }

            return num;
        }

        public int BoostedXpTotal()
        {
            int num = 0;
            foreach (XpTally current in this.completedTallies)
            {
                num += current.BoostedTotalXp();
            }

            return num;
        }

        public bool IsFinished()
        {
            return this.finished;
        }

        public void Show(XpTally records, Action callback)
        {
            this.callback = callback;
            this.finished = false;
            this.currentTally = records;
            this.currentTally.SetBoosterMultiplier(this.boosterMultiplier);
            this.tweens.Clear();
            // A category is animated if its label is still hidden or the new tally adds XP to it.
            // Each tween counts from the completed total up to that total plus this tally's share,
            // for example from 40 to 65 when 25 base XP arrives.
            bool flag = !this.baseXpLabel.Visible;
            if (flag || records.BaseXp > 0)
            {
                CoinTween item = new CoinTween(this.baseXpLabel, this.baseXpValueLabel, this.BaseXpTotal(), this.BaseXpTotal() + this.currentTally.BaseXp, 1f, null);
                this.tweens.Add(item);
            }

            flag = !this.successXpLabel.Visible;
            if (flag || records.SuccessXp > 0)
            {
                CoinTween item2 = new CoinTween(this.successXpLabel, this.successXpValueLabel, this.SuccessXpTotal(), this.SuccessXpTotal() + this.currentTally.SuccessXp, 1f, null);
                this.tweens.Add(item2);
            }

            flag = !this.achievementXpLabel.Visible;
            if (flag || records.AchievementXp > 0)
            {
                CoinTween item3 = new CoinTween(this.achievementXpLabel, this.achievementXpValueLabel, this.AchievementXpTotal(), this.AchievementXpTotal() + this.currentTally.AchievementXp, 1f, null);
                this.tweens.Add(item3);
            }

            if (this.tweens.Count > 0)
            {
                // The first tween's cz is set to 1, and the last tween's cx is OnTweensFinished,
                // so the booster step or the callback follows the final count.
                this.tweens[0].cz = 1f;
                this.tweens[this.tweens.Count - 1].cx = new Action(this.OnTweensFinished);
            }
            else
            {
                // With nothing to animate, the finish handling runs at once, before StartNextTween
                // calls Finish, so the callback fires before this tally joins completedTallies.
                this.OnTweensFinished();
            }

            // The first sum tween gets 1 as its cz; those started from Update get 0.
            this.StartNextTween(1f);
        }

        public void Reset()
        {
            // Finishing first keeps an interrupted tally in completedTallies, so its XP still
            // counts toward later totals.
            if (!this.finished)
            {
                this.Finish();
            }

            this.tweens.Clear();
            this.currentTween = null;
            this.sumTween = null;
            this.currentTally = null;
            this.displayedSum = 0f;
        }

        public void Update()
        {
            if (this.currentTween != null)
            {
                this.currentTween.Update(Time.deltaTime);
                // When A() on the current tween returns true, the tween is dropped from the queue
                // and the next one starts.
                if (this.currentTween.A())
                {
                    this.tweens.Remove(this.currentTween);
                    this.currentTween = null;
                    this.StartNextTween(0f);
                }
            }

            if (this.sumTween != null)
            {
                // The sum tween keeps updating after the category tweens end, which is also what
                // runs the booster tween.
                this.sumTween.Update(Time.deltaTime);
            }
        }

        private void OnTweensFinished()
        {
            if (this.IsBoosterActive())
            {
                this.StartBoosterTween();
            }
            else
            {
                this.InvokeCallback();
            }
        }

        private void StartBoosterTween()
        {
            float value = this.displayedSum;
            // The target is the boosted total of all completed tallies plus the current one; for
            // example, 100 XP at a multiplier of 1.5 gives 150.
            float num = (this.BoostedXpTotal() + this.currentTally.BoostedTotalXp()) * 1f;
            this.displayedSum = num;
            // The multiplier squared is passed as the fifth constructor argument, for example 2.25
            // for a 1.5 booster, where the other tweens pass 1.
            float num2 = Mathf.Pow(this.boosterMultiplier, 2f);
            this.sumTween = new CoinTween(null, this.sumXpValueLabel, value, num, num2, new Action(this.ShowBoosterCanvas));
            this.sumTween.cz = 0.3f;
            // InvokeCallback is placed in cx, so the caller's callback waits for this tween
            // instead of running from OnTweensFinished.
            this.sumTween.cx = new Action(this.InvokeCallback);
            this.sumTween.Start();
        }

        private void InvokeCallback()
        {
            if (this.callback != null)
            {
                this.callback();
            }
        }

        public int CurrentBoostedXp()
        {
            return this.currentTally.BoostedTotalXp();
        }

        private void StartNextTween(float delay = 0f)
        {
            if (this.tweens.Count > 0)
            {
                this.currentTween = this.tweens[0];
                this.currentTween.Start();
                float value = this.displayedSum;
                // The running sum grows by the tween's a() truncated to an int (12.7 adds 12), and
                // the new sum tween animates from the old sum to the new one.
                this.displayedSum += (float)((int)this.currentTween.a());
                this.sumTween = new CoinTween(null, this.sumXpValueLabel, value, this.displayedSum, 1f, null);
                this.sumTween.cz = delay;
                this.sumTween.Start();
            }
            else
            {
                // An empty queue ends the tally; this is how the sequence stops after Update
                // removes the last tween.
                this.Finish();
            }
        }

        private void Finish()
        {
            // currentTally is null before the first Show and after Reset, so Finish adds nothing
            // then.
            if (this.currentTally != null)
            {
                this.completedTallies.Add(this.currentTally);
            }

            this.finished = true;
        }

        private void ShowBoosterCanvas()
        {
            this.boosterCanvas.Visible = true;
        }
    }
}
