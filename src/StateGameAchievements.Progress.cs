using System.Collections;
using System.Collections.Generic;
using AchievementsAndAds;
using Magic.Gui.Unity.Controls;
using UnityEngine;

/// <summary>More of StateGameAchievements: filling the pages and animating the progress bars.</summary>
public partial class StateGameAchievements
{
	/// <summary>
	/// Fills the achievement slots (ids starting with "CanvasAch") of the pages in order, one page
	/// per frame, and hides the slots left over. Each slot shows the title (LabelTitle),
	/// description (LabelDescription), stage (LabelStage), icon (ImageIcon) and progress bar
	/// (ImageBar) of its achievement. Then the bars grow from empty to their progress over
	/// ACHIEVEMENT_COMPLETION_ANIMATION_TIME seconds.
	/// </summary>
	private IEnumerator UpdateProgress()
	{
		AchievementTargets = new List<AchievementBar>();
		int index = 0;
		foreach (Canvas page in Pages)
		{
			foreach (Canvas slot in page.FindAll<Canvas>("CanvasAch"))
			{
				slot.Visible = index < Achievements.Count;
				if (slot.Visible)
				{
					FillSlot(slot, Achievements[index]);
				}
				index++;
			}
			yield return null;
		}

		List<float> widths = AchievementTargets.ConvertAll(target => target.ImageBar.GetRect().width);
		for (float time = 0f; time < ACHIEVEMENT_COMPLETION_ANIMATION_TIME; time += Time.deltaTime)
		{
			float share = Mathf.Max(ACHIEVEMENT_EMPTY_BAR_SIZE_PERCENT, time / ACHIEVEMENT_COMPLETION_ANIMATION_TIME);
			for (int bar = 0; bar < AchievementTargets.Count; bar++)
			{
				AchievementTargets[bar].ImageBar.SetWidth(widths[bar] * share);
			}
			yield return null;
		}
		for (int bar = 0; bar < AchievementTargets.Count; bar++)
		{
			AchievementTargets[bar].ImageBar.SetWidth(widths[bar]);
		}
		UpdateProgressDelayed = null;
	}

	private void FillSlot(Canvas slot, AchievementItem achievement)
	{
		SetSlotText(slot, "LabelTitle", achievement.GetLocalizedTitle());
		SetSlotText(slot, "LabelDescription", achievement.GetDescription());
		SetSlotText(slot, "LabelStage", achievement.GetStageText());
		Image icon = slot.GetControlById<Image>("ImageIcon");
		if (icon != null)
		{
			icon.Texture = AssetBundleManager.LoadAssetWithDependencies(this, achievement.GetIconPath(), true) as Texture2D;
		}
		Image bar = slot.GetControlById<Image>("ImageBar");
		if (bar != null)
		{
			AchievementTargets.Add(new AchievementBar(bar, achievement));
		}
	}

	private static void SetSlotText(Canvas slot, string id, string text)
	{
		Label label = slot.GetControlById<Label>(id);
		if (label != null)
		{
			label.Text = text;
		}
	}
}
