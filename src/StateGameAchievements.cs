using AchievementsAndAds;
using App.Ui;
using BuildConfiguration;
using Client;
using i;
using Magic.Gui.Unity.Reader;
using System;
using UnityEngine;

public partial class StateGameAchievements : State
{
	// constants
	private const float ACHIEVEMENT_COMPLETION_ANIMATION_TIME = 1f;
	private const float ACHIEVEMENT_EMPTY_BAR_SIZE_PERCENT = 0.01f;
	private const float ACHIEVEMENT_SWIPE_ANIMATION_TIME = 0.3f;
	
	// freshly instantiated groups every time user enters the state
	public Magic.Gui.Unity.Controls.Canvas CanvasAch0;
	public Magic.Gui.Unity.Controls.Canvas CanvasContent;
	public Magic.Gui.Unity.Controls.Canvas CanvasPage;
	public Magic.Gui.Unity.Controls.Canvas CanvasSwipe;
	public Magic.Gui.Unity.Controls.Canvas CanvasSwipeContent;
	public Magic.Gui.Unity.Controls.Label LabelCount;
	
	// private
	private int AchievementsPerPage;
	private System.Collections.Generic.List<AchievementItem> Achievements;
	private System.Collections.Generic.List<StateGameAchievements.AchievementBar> AchievementTargets;
	protected AchievementManager achievementManager;
	private System.Collections.Generic.List<Magic.Gui.Unity.Controls.Canvas> Pages;
	private SwipeController Swiper;
	protected XmlAppSectionAchievements achievementSection;
	
	// private
	private System.Collections.IEnumerator UpdateProgressDelayed;
	
	// constructor
	public StateGameAchievements()
	{
	}
	
	// when this state is closed
	public override void ClearState()
	{
		// The progress coroutine is stopped before the lists it reads are cleared.
		if (UpdateProgressDelayed != null) {
			StopCoroutine(UpdateProgressDelayed);
		}
		
		// reset
		UpdateProgressDelayed = null;
		
		Pages = null;
		AchievementTargets = null;
		Achievements = null;
		
		base.ClearState();
	}
	
	// when this state is opened
	public override void OnOpen()
	{
		base.OnOpen();
		
		// get services
		achievementManager = State.GetService<AchievementManager>();
		achievementSection = AppConfigStore.GetSection<XmlAppSectionAchievements>();
		
		SetLayout(GuiReader.Read(this, "StateGameAchievements", null));
		// Layout changes restack the pages and resize the bars through RefreshPages.
		RootControl.OnLayoutChanged = new Action(RefreshPages);
		
		// init
		CanvasPage.Visible = false;
		LabelCount.Text = "0 / 0";
	}
	
	// when this state is shown the first time
	protected override void OnLateEnable()
	{
		base.OnLateEnable();

		// SetupPages must run first because the count below iterates the list it builds.
		SetupPages();
		
		// setup swiping for the pages
		Swiper = new SwipeController(CanvasSwipe, AppServices.SwipeDirection.Vertical, SwipeController.SwipeMode.Paged);
		
		// count completed achievements
		int Count = 0;
		foreach (AchievementItem Achievement in Achievements) {

			int Rate = Achievement.Achievement.GetValue();
			// An achievement counts as complete once its value reaches the lower bound of its tier
			// window.
			bool IsComplete = Rate >= Achievement.Window.FromValue;
			Count += IsComplete ? 1 : 0;
		}
		
		// display number of completed achievements
		LabelCount.Text = Count + " / " + Achievements.Count;
		
		// reset and setup automatic progress animation
		RefreshPages();
		StartCoroutine(UpdateProgressDelayed = UpdateProgress());
	}
	
	// when this state is focused and updated last
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		// let the swiper update based on user input
		if (Swiper != null)
			if (CanvasContent != null)
				if (CanvasContent.Visible)
					if (!IsDisabledByModalState)
						Swiper.Update();
	}
	
	// move opened achievement pages to the current position
	protected virtual void RefreshPages()
	{
		// Pages is null until SetupPages runs, so layout changes before that are ignored.
		if (Pages == null)
			return;
		
		int Y = 0;
		foreach (Magic.Gui.Unity.Controls.Canvas Page in Pages) {
			
			// stack the pages below each other
			Page.SetY(Y * Page.GetRect().height);
			Y++;
		}
		
		if (AchievementTargets != null) {
			foreach (StateGameAchievements.AchievementBar AchievementTarget in AchievementTargets) {
				AchievementTarget.UpdateBar();
			}
		}
		
		// The swiper is reset to the first page after every restack, so the current page is not
		// kept.
		Swiper.Reset();
		Swiper.SetPage(0);
	}
	
	// get sorted achievements
	private System.Collections.Generic.List<AchievementItem> GetSortedAchievements()
	{
		// create list of all achievements
		System.Collections.Generic.List<AchievementItem> Achievements = new System.Collections.Generic.List<AchievementItem>();
		System.Collections.Generic.List<AchievementItem> Started = new System.Collections.Generic.List<AchievementItem>();
		System.Collections.Generic.List<AchievementItem> Locked = new System.Collections.Generic.List<AchievementItem>();
		
		foreach (AchievementTri AchievementTri in State.GetService<AchievementObserver>().AchInstances) {
			// get all tier instances
			System.Collections.Generic.List<AchievementConfig.AchievementWindow> XmlAchievementInstances = achievementManager.Config.FindWindows(AchievementTri);
			
			// create instance for each available level
			foreach (AchievementConfig.AchievementWindow XmlAchievementInstance in XmlAchievementInstances) {
				// create instance of level
				AchievementItem AchievementLevel = new AchievementItem(AchievementTri, XmlAchievementInstance, XmlAchievementInstances.Count > 1);
				int Rate = AchievementTri.GetValue();
				bool IsComplete = Rate >= XmlAchievementInstance.FromValue;
				if (IsComplete) {
					// only store completed in this
					Achievements.Add(AchievementLevel);
				} else if (AchievementLevel.GetProgress() > 0f) {
					// store this when it has some progress
					Started.Add(AchievementLevel);
				} else {
					// store the rest in this
					Locked.Add(AchievementLevel);
				}
			}
		}
		
		// sort the ones in progress
		if (Started.Count > 0) {
			
			// compare by progress
			StateGameAchievements.ProgressComparer AchievementProgressComparer = new StateGameAchievements.ProgressComparer();
			
			// sort so they appear in order of most to least progress made
			Started.Sort(AchievementProgressComparer);
			// The comparer sorts ascending, so reversing puts the most progress first.
			Started.Reverse();
		}
		
		// append completed and locked achievements
		Started.AddRange(Achievements);
		Started.AddRange(Locked);
		
		return Started;
	}
	
	// setup the UI pages
	private void SetupPages()
	{
		// create list
		Pages = new System.Collections.Generic.List<Magic.Gui.Unity.Controls.Canvas>();
		
		// get sorted list of achievements
		Achievements = GetSortedAchievements();
		// Items per page equals the number of CanvasAch slots in the page template.
		AchievementsPerPage = CanvasPage.FindAll<Magic.Gui.Unity.Controls.Canvas>("CanvasAch").Count;
		int AchievementCount = Achievements.Count;
		// Pages are rounded up; for example 23 achievements at 5 per page give 5 pages, the last
		// holding 3.
		int PageCount = Mathf.CeilToInt((float)AchievementCount / (float)AchievementsPerPage);
		for (int Index = 0; Index < PageCount; Index++) {
			
			// create page instance
			Magic.Gui.Unity.Controls.Canvas Page = (Magic.Gui.Unity.Controls.Canvas)CanvasPage.Clone(true);
			CanvasSwipeContent.AddControl(Page);
			Page.Visible = true;
			Page.SetName("Content" + Index);
			Pages.Add(Page);
		}
	}
	
	private class ProgressComparer : System.Collections.Generic.IComparer<AchievementItem>
	{
		public ProgressComparer()
		{
		}
		
		/// <summary>
		/// Sorts ascending by progress.
		/// </summary>
		public int Compare(AchievementItem x, AchievementItem y)
		{
			// get progress in percent
			return x.GetProgress().CompareTo(y.GetProgress());
		}
	}

	private class AchievementBar
	{
		// the achievement
		public AchievementItem Achievement;
		
		// our custom achievement bar UI to update
		public Magic.Gui.Unity.Controls.Image ImageBar;
		
		// full width of the bar as laid out before any scaling
		private float FullWidth;
		
		// a constructor
		public AchievementBar(Magic.Gui.Unity.Controls.Image ImageBar, AchievementItem Achievement)
		{
			this.ImageBar = ImageBar;
			this.Achievement = Achievement;
			this.FullWidth = ImageBar.GetRect().width;
			
			// start with correct scale
			this.UpdateBar();
		}
		
		// update the bar to the current progress
		public void UpdateBar()
		{
			// update scale
			float Progress = Achievement.GetProgress();
			// Below 1 percent the bar keeps 1 percent of its full width so it never collapses
			// to zero; the width is scaled from the full width stored at construction.
			float ScaleX = Progress < 0.01f ? 0.01f * FullWidth : Progress * FullWidth;
			ImageBar.SetWidth(ScaleX);
			
			// hide this when no progress at all
			ImageBar.Visible = Progress > 0f;
		}
	}
}
