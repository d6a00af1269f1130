/*
 * Splits one XP gain into bar-fill segments: one for each level boundary crossed, then a final
 * partial fill. They play in order. BuildSegments works through the levels recursively, using
 * XpManager's XP cost for each level. When a full-level segment finishes, it fires Completed and
 * resets the bar to zero before the next segment starts. When no segments remain, SegmentsFinished
 * fires. Update must be called every frame to drive the current segment.
 */
using System;
using System.Collections.Generic;

namespace App.Experience
{
	public class XpFillAnimator
	{
		public Action Completed;

		public Action SegmentsFinished;

		private XpSegment currentSegment;

		private Magic.Gui.Unity.Controls.Image bar;

		private float barStartWidth;

		private XpState state;

		private float fullWidth;

		private float segmentsPerLevel;

		private float segmentDivisor;

		private float totalFillWidth;

		private int xpGain;

		private List<XpSegment> segments = new List<XpSegment>();

		public XpFillAnimator(XpState xpState, Magic.Gui.Unity.Controls.Image xpBar, float width, int gain)
		{
			this.state = xpState;
			this.xpGain = gain;
			this.bar = xpBar;
			this.fullWidth = width;
			this.totalFillWidth = 0f;
			this.barStartWidth = this.bar.LocalRect.width;
			this.BuildSegments((double)this.xpGain, this.state.CurrentXp, this.state.Level);
			// This is the total fill distance measured in bar widths. Below one full width,
			// segmentsPerLevel is 1.
			float num = this.totalFillWidth / this.fullWidth;
			this.segmentsPerLevel = ((num >= 1f) ? ((float)ac.A(num)) : 1f);
			this.segmentDivisor = (float)ac.a(this.segmentsPerLevel);
			foreach (XpSegment current in this.segments)
			{
				// Every segment gets the same value, derived from the whole fill distance and not
				// from its own length.
				current.cW = this.totalFillWidth / this.segmentDivisor;
			}
		}

		public float GetSegmentsPerLevel()
		{
			return this.segmentsPerLevel;
		}

		public void Start()
		{
			this.StartNextSegment();
		}

		public void Update()
		{
			if (this.currentSegment != null)
			{
				this.currentSegment.Update(UnityEngine.Time.deltaTime);
			}
		}

		private void BuildSegments(double remainingXp, double levelXp, int level)
		{
			double num = State.ar<XpManager>().XpForLevel(level);
			// This is the XP still needed to finish the level. With a cost of 100, levelXp 70 and
			// a gain of 50, 30 fills the bar, and the remaining 20 recurses into the next level
			// from an empty bar.
			double num2 = num - levelXp;
			if (remainingXp >= num2)
			{
				float num3 = this.fullWidth;
				this.totalFillWidth += this.fullWidth - this.barStartWidth;
				// Only the first segment starts from the bar's current width, and every later
				// level starts from zero.
				this.barStartWidth = 0f;
				this.segments.Add(new XpSegment(this.bar, num3)
				{
					cV = new Action(this.OnLevelSegmentFinished)
				});
				remainingXp -= num2;
				levelXp = 0.0;
				this.BuildSegments(remainingXp, levelXp, level + 1);
				return;
			}
			levelXp += remainingXp;
			// The final partial segment's target width is fullWidth times the fraction of the
			// level reached: 20 of 100 on a 400-wide bar gives 80.
			float num4 = (float)(levelXp / num);
			float num5 = this.fullWidth * num4;
			this.totalFillWidth += num5 - this.barStartWidth;
			this.segments.Add(new XpSegment(this.bar, num5)
			{
				cV = new Action(this.OnSegmentFinished)
			});
		}

		private void StartNextSegment()
		{
			if (this.segments.Count > 0)
			{
				this.currentSegment = this.segments[0];
				this.currentSegment.Start();
				// Started segments are removed, so the list holds only those still pending.
				this.segments.RemoveAt(0);
				return;
			}
			this.currentSegment = null;
			if (this.SegmentsFinished != null)
			{
				this.SegmentsFinished();
			}
		}

		private void OnSegmentFinished()
		{
			this.StartNextSegment();
		}

		private void OnLevelSegmentFinished()
		{
			if (this.Completed != null)
			{
				this.Completed();
			}
			this.bar.b(0f);
			this.OnSegmentFinished();
		}
	}
}
