/*
 * Drives an XP progress bar from an XpState snapshot taken from XpManager, sizing the bar image to
 * Percent times barWidth and writing the current and next level labels. AnimateGain gives the bar
 * to a new XpFillAnimator and, when a gain label exists, starts a CoinTween that counts the shown
 * gain upward. The owner must call Update every frame to advance both. The animator's callbacks
 * raise the level each time the bar wraps, then re-read the state once every segment is done,
 * firing LevelIncreased and FillCompleted. Call UpdateBarWidth first, because barWidth stays zero
 * until then.
 */
using System;

namespace App.Experience
{
	public class XpBarController
	{
		private Magic.Gui.Unity.Controls.Image xpBar;

		private Magic.Gui.Unity.Controls.Label currentLevelLabel;

		private Magic.Gui.Unity.Controls.Label nextLevelLabel;

		private Magic.Gui.Unity.Controls.Label xpGainLabel;

		private float barWidth;

		private XpState state;

		public Action FillCompleted;

		public Action LevelIncreased;

		private float displayedXpGain;

		private XpFillAnimator fillAnimator;

		private CoinTween gainTween;

		public XpBarController(Magic.Gui.Unity.Controls.Control root)
		{
			this.xpBar = root.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageXpBar");
			this.xpGainLabel = root.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelXpGain");
			this.currentLevelLabel = root.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelCurrentLevel");
			this.nextLevelLabel = root.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelNextLevel");
		}

		private void UpdateLevelLabels()
		{
			// At or above the XpTable cap the next-level label is blanked: with LevelCap 30, level
			// 30 shows "30" and nothing, while level 7 shows "07" and "08".
			bool flag = this.state.Level >= BuildConfiguration.AppConfigStore.GetSection<XpTable>().LevelCap;
			this.currentLevelLabel.A(this.state.Level.ToString("00"));
			if (this.nextLevelLabel != null)
			{
				if (flag)
				{
					this.nextLevelLabel.A(string.Empty);
				}
				else
				{
					this.nextLevelLabel.A((this.state.Level + 1).ToString("00"));
				}
			}
		}

		public void AnimateGain(int xpGain)
		{
			// Each gain builds a new animator that replaces the previous one, and it takes the
			// bar's currently drawn width as its starting point.
			this.fillAnimator = new XpFillAnimator(this.state, this.xpBar, this.barWidth, xpGain);
			this.fillAnimator.SegmentsFinished = new Action(this.OnSegmentsFinished);
			this.fillAnimator.Completed = new Action(this.OnLevelCompleted);
			this.fillAnimator.Start();
			if (this.xpGainLabel != null)
			{
				float num = this.fillAnimator.GetSegmentsPerLevel();
				float num2 = this.displayedXpGain;
				// displayedXpGain carries over between calls, so the label counts on from the last
				// total: a gain of 20 and then 15 tweens from 20 to 35.
				float num3 = this.displayedXpGain + (float)xpGain;
				this.gainTween = new CoinTween(null, this.xpGainLabel, num2, num3, num, null);
				this.gainTween.cy = new ab.TweenCallback(this.OnGainTweenStep);
				this.gainTween.Start();
				this.displayedXpGain = num3;
			}
		}

		public void Reload()
		{
			this.state = new XpState();
			this.UpdateBar();
		}

		public void UpdateBarWidth()
		{
			this.barWidth = this.xpBar.LocalRect.width;
			this.UpdateBar();
		}

		private void UpdateBar()
		{
			// The bar is hidden at zero progress instead of being drawn with zero width.
			this.xpBar.Visible = (this.state.Percent > 0f);
			Client.Logger.A(LogCat.GAMEPLAY, "xp percent this level: " + this.state.Percent);
			// For example, Percent 0.25 with barWidth 400 draws the bar 100 wide.
			float d = this.state.Percent * this.barWidth;
			this.xpBar.b(d);
			this.UpdateLevelLabels();
		}

		public void Update()
		{
			if (this.fillAnimator != null)
			{
				this.fillAnimator.Update();
			}
			if (this.gainTween != null)
			{
				this.gainTween.Update(UnityEngine.Time.deltaTime);
			}
		}

		private void OnSegmentsFinished()
		{
			// The state is rebuilt from XpManager, so the final bar matches stored progress and
			// not the animator's running level count.
			this.state = new XpState();
			this.UpdateBar();
			if (this.FillCompleted != null)
			{
				this.FillCompleted();
			}
		}

		private void OnLevelCompleted()
		{
			// Only the level is bumped here, so the labels advance while Percent and CurrentXp
			// wait for OnSegmentsFinished.
			this.state.Level++;
			this.UpdateLevelLabels();
			if (this.LevelIncreased != null)
			{
				this.LevelIncreased();
			}
		}

		private void OnGainTweenStep(double value)
		{
			// The cast truncates, so a tween value of 12.9 shows "+12 XP".
			int num = (int)value;
			this.xpGainLabel.A("+" + num + " XP");
		}
	}
}
