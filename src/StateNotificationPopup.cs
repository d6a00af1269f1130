using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Shows queued notices one at a time in a dialog that slides in, stays for a while, then slides
/// out.
/// </summary>
public class StateNotificationPopup : State
{
	/// <summary>
	/// Achievement ID for "Attended".
	/// </summary>
	public const int ACHIEVEMENT_TOURNAMENT_ATTENDED = 39;

	//how many notification may be in the queue before new ones are dropped
	const int MAXIMUM_QUEUE_LENGTH = 5;

	//How long should the show request animation take
	const float DIALOG_TRANSITION_TIME = 0.3f;

	//How long a dialog should say on the screen until the next is shown
	const int NOTIFICATION_DIALOG_LIFE_SPAN = 4;

	public Magic.Gui.Unity.Controls.Image ImageIcon;
	public Magic.Gui.Unity.Controls.Text TextDesc;
	public Magic.Gui.Unity.Controls.Canvas CanvasContent;
	public Magic.Gui.Unity.Controls.Canvas CanvasDialog;

	public class NotificationEntry
	{
		public string message;
		public string iconName;
	}

	bool moveCanvas;
	Vector2 startPosition;
	Vector2 deltaPosition;
	Vector2 targetPosition;
	Vector2 hiddenPosition;
	float lifeSpan;
	Vector2 moveTarget;
	float minYPosition;
	Vector2 screenResolution;
	bool redrawPopup;
	
	//A list of notifications that are actually on displayed
	Queue<NotificationEntry> notifications = new Queue<NotificationEntry>();
	
	float currentTime = -1;
	
	public override void OnEnter()
	{
		base.OnEnter();
		screenResolution = new Vector2( ScreenManager.Width, ScreenManager.Height );
		// With nothing queued, the state closes right away.
		if (!WindowNextNotification())
			b();
	}
	
	/// <summary>
	/// Is automatically called once every frame
	/// </summary>
	public override void UpdateOrdered ()
	{
		base.UpdateOrdered ();
		// The first frame after a reset gives a zero delta, so the slide does not jump by the time
		// spent waiting.
		if (currentTime <= 0)
			currentTime = global::Client.Logger.GetTime();
		
		float delta = global::Client.Logger.GetTime() - currentTime;
		currentTime = global::Client.Logger.GetTime();
		
		if(moveCanvas)
		{
			// The step is the time fraction of the transition applied to the remaining distance,
			// e.g. a 0.03 s frame with 0.3 s transition moves a tenth of what is left, so the
			// movement eases out.
			float newX = startPosition.x + (delta / DIALOG_TRANSITION_TIME) * deltaPosition.x;
			float newY = startPosition.y + (delta / DIALOG_TRANSITION_TIME) * deltaPosition.y;
			
			float lowerBoundVertical = ((startPosition.y < moveTarget.y) ? startPosition.y : moveTarget.y);
			float upperBoundVertical = ((lowerBoundVertical == startPosition.y) ? moveTarget.y : startPosition.y);
			
			float lowerBoundHorizontal = ((startPosition.x < moveTarget.x) ? startPosition.x : moveTarget.x);
			float upperBoundHorizontal = ((lowerBoundHorizontal == startPosition.x) ? moveTarget.x : startPosition.x);
			
			// Clamping keeps the dialog between its start and target, so it stops exactly on the
			// target and the equality check can fire.
			newY = Mathf.Clamp(newY, lowerBoundVertical, upperBoundVertical);
			newX = Mathf.Clamp(newX, lowerBoundHorizontal, upperBoundHorizontal);
			
			CanvasDialog.C(newX);
			CanvasDialog.c(newY);
			
			startPosition.x = newX;
			startPosition.y = newY;
			
			if (startPosition == moveTarget)
			{
				FinalizeMoveCanvas(startPosition);
			}
		}

		// When the display time runs out the dialog slides off; -1 stops the countdown from firing
		// again.
		if (lifeSpan > 0)
		{
			lifeSpan -= delta;
			if (lifeSpan <= 0)
			{
				lifeSpan = -1;
				MoveCanvas(hiddenPosition);
			}
		}	
	}

	public void ClearQueue()
	{
		notifications.Clear();
	}
	
	/// <summary>
	/// Adds a new notification to the current window
	/// </summary>
	/// <param name="desc">The text to show</param>
	/// <param name="imageUrl">The icon to show</param>
	public bool TryShowNotification(string desc, string imageUrl)
	{
		// With five notices already queued, new ones are dropped and the caller gets false.
		if (notifications.Count >= MAXIMUM_QUEUE_LENGTH)
		{
			return false;
		}
		
		NotificationEntry n = new NotificationEntry();
		n.iconName = imageUrl;
		n.message = desc;

		Enqueue(n);
		return true;
	}
	
	public NotificationEntry TryEnqueueAchievement (AchievementsAndAds.AchievementItem o)
	{
		if (notifications.Count >= MAXIMUM_QUEUE_LENGTH)
		{
			return null;
		}

		NotificationEntry p = CreateAchievementEntry (o);
		if (p != null)
		{
			Enqueue(p);
			return p;
		}
		return null;
	}
	
	public void Enqueue(NotificationEntry notification)
	{
		if (notification == null) {
			return;
		}

		notifications.Enqueue(notification);
		//try showing it right away
		if (!au())
			ControlNode.aR().d(this);
	}
	
	public NotificationEntry CreateAchievementEntry(AchievementsAndAds.AchievementItem o)
	{
		NotificationEntry p = new NotificationEntry();
		p.iconName = o.GetIconPath();
		string d = global::Client.Localizer.C("AchievementNotification");
		d = d.Replace("%a%", o.GetLocalizedTitle());
		p.message = d;
		return p;
	}

	/// <summary>
	/// Moves the canvas in the notification dialog to a certain position
	/// </summary>
	/// <param name="targetPosition">The coordinates where the canvas should be at the end of the sequence</param>
	void MoveCanvas(Vector2 targetPosition)
	{
		startPosition = new Vector2(CanvasDialog.LocalRect.x, CanvasDialog.LocalRect.y);
		moveTarget = targetPosition;
		deltaPosition = moveTarget - startPosition;

		moveCanvas = true;
	}


	public void RecreateDialog ()
	{
		screenResolution = new Vector2( ScreenManager.Width, ScreenManager.Height );
		redrawPopup = false;
		
		base.A((global::Client.GuiLayout)Magic.Gui.Unity.Reader.GuiReader.A(this, "StateNotificationPopup", null));
		RootControl.PerformLayout();
		minYPosition = CanvasDialog.LocalRect.y;
		// The hidden position lies one dialog height below the top edge at the layout's own x.
		hiddenPosition = new Vector2(CanvasDialog.LocalRect.x, -CanvasDialog.LocalRect.height);
		
		global::Client.Logger.B(LogCat.GUI, "(Re)creating Notification Dialog!", null);
	}
	
	/// <summary>
	/// Shows a new notification in the current window (everything that is needed is set up beforehand)
	/// </summary>
	/// <returns>
	/// Whether or not a new notification was shown (no notifications were available)
	/// </returns>
	bool WindowNextNotification()
	{
		if (notifications.Count == 0)
			return false;

		currentTime = -1.0f;
		// life span of a notification window is 4 seconds after is appeared
		lifeSpan = NOTIFICATION_DIALOG_LIFE_SPAN;

		NotificationEntry notification = notifications.Dequeue();
		if (notification != null)
		{
			//Check for resolution changes --> destroy old background
			if (!redrawPopup)
			{
				// A change in screen size rebuilds the layout so positions are recomputed for the
				// new resolution.
				if ( screenResolution.x != ScreenManager.Width || screenResolution.y != ScreenManager.Height )
				{
					redrawPopup = true;
				}
			}
			
			if (RootControl == null || redrawPopup)
			{
				RecreateDialog();
			}
			
			//Move to top
			float yPos = minYPosition;
			targetPosition = new Vector2(CanvasDialog.LocalRect.x, yPos);

			//Fill Notification Box
			if (!string.IsNullOrEmpty(notification.iconName))
			{
				Texture2D image = AssetBundleManager.LoadAssetWithDependencies(this, notification.iconName, true) as Texture2D;
				ImageIcon.A(image);
			}
			TextDesc.A(notification.message);
			
			//request to invalidate
			CanvasDialog.Invalidate();
			
			// Each notice starts at the hidden position and slides to its resting place.
			CanvasDialog.C(hiddenPosition.x);
			CanvasDialog.c(hiddenPosition.y);
			
			MoveCanvas(targetPosition);
		}
		else
		{
			global::Client.Logger.LogWarning(LogCat.DEFAULT, "StateNotificationPopup: Notification is null", null);
			b();
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Finalizes the move of the notification window (sets MoveCanvas to false and cancels the dialog if we are on the bottom)
	/// </summary>
	/// <param name="targetVector">the target position of the canvas</param>
	void FinalizeMoveCanvas(Vector2 targetVector)
	{
		moveCanvas = false;
		// Only a finished slide-out moves on to the next notice or closes the state.
		if (targetVector == hiddenPosition)
		{
			if (!WindowNextNotification())
				b();
		}
	}
}
