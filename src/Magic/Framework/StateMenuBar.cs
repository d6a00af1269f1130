using System;
using Magic.Gui.Unity.Controls;

/// <summary>
/// A state shown with the menu bar. Its content area shows one content state at a time (opened by
/// the menu buttons through ShowContent and its other names, or by a MenuBarRequest message);
/// back closes the open content first. Finished children are reported through the result hooks.
/// </summary>
public class StateMenuBar : State
{
	/// <summary>Asks the visible menu bar to open TargetState in its content area.</summary>
	public class MenuBarRequest
	{
		public State TargetState;

		public State aVY
		{
			get { return TargetState; }
			set { TargetState = value; }
		}
	}

	private bool menuVisible = true;
	private State contentState;
	private Button selectedButton;
	private Action backCallback;

	/// <summary>The canvas of the state's own content (hidden while a content state is open).</summary>
	[OptionalField]
	public Canvas CanvasContent;

	/// <summary>The canvas of the menu bar.</summary>
	[OptionalField]
	public Canvas CanvasMenuBar;

	/// <summary>What a pop runs instead of closing the state (set by OnPop).</summary>
	protected Action m_OverridedPopCall;

	/// <summary>True while the menu bar of this state is shown.</summary>
	public bool IsMenuBarVisible
	{
		get { return menuVisible; }
	}

	/// <summary>Shows or hides the menu bar of this state.</summary>
	public void SetMenuVisible(bool visible)
	{
		bool changed = menuVisible != visible;
		menuVisible = visible;
		if (changed && !visible)
		{
			OnHideMenu();
		}
	}

	public override void d(bool visible) { SetMenuVisible(visible); }

	// ---- content -----------------------------------------------------------------------------

	/// <summary>The content state open in the content area, or null.</summary>
	public State GetCurrentState()
	{
		return contentState != null && contentState.IsActive() && contentState.Parent == this ? contentState : null;
	}

	public State GetStateFocus() { return GetCurrentState(); }
	public State GetChildState() { return GetCurrentState(); }

	/// <summary>Opens state in the content area in place of the open one; OnShown is told first.</summary>
	protected void ShowContent(State state)
	{
		State current = GetCurrentState();
		if (state == null || current == state)
		{
			return;
		}
		if (current != null)
		{
			current.Close();
		}
		contentState = state;
		OnShown(state);
		AddState(state);
	}

	/// <summary>Pops the open content state (OnPop closes it); false when none is open.</summary>
	protected bool CloseContent()
	{
		State current = GetCurrentState();
		contentState = null;
		if (selectedButton != null)
		{
			selectedButton.SetEnabled(true);
			selectedButton = null;
		}
		if (current == null)
		{
			return false;
		}
		// A pop: the game's menu bar closes it after its transition and saves the profile.
		OnPop(current.Close);
		return true;
	}

	public new void ChangeToState(State state) { ShowContent(state); }
	public bool PopMenuBarState() { return CloseContent(); }

	/// <summary>The pressed menu button stays selected (disabled) while its content is open.</summary>
	protected void SetButtonMenuSelect(Button button)
	{
		if (selectedButton != null)
		{
			selectedButton.SetEnabled(true);
		}
		selectedButton = button;
		if (button != null)
		{
			button.SetEnabled(false);
		}
	}

	/// <summary>The button whose action is deferred cannot be pressed again meanwhile.</summary>
	protected void RequireFadeButton(Button button)
	{
		if (button != null)
		{
			button.SetEnabled(false);
		}
	}

	/// <summary>Back runs callback instead of the back hooks (null: the hooks again).</summary>
	protected void SetBackCallback(Action callback)
	{
		backCallback = callback;
	}

	/// <summary>Drops the state's GUI; it is read again the next time it is shown.</summary>
	protected void DestroyThis()
	{
		RootControl = null;
	}

	/// <summary>After the layout is read: the layout hooks run on it.</summary>
	protected void InitializeMenuBarAppearance()
	{
		RefreshLayout();
		LayoutPages();
		LayoutSwipe();
	}

	protected void SetupBrain() { InitializeMenuBarAppearance(); }
	protected void CheckControlConstraint() { InitializeMenuBarAppearance(); }
	protected void UpdateControls() { InitializeMenuBarAppearance(); }
	protected void SetClickListener() { InitializeMenuBarAppearance(); }
	protected void LoadXML() { InitializeMenuBarAppearance(); }

	/// <summary>Pops the state after the transition: the pop call set by OnPop, or closing it.</summary>
	protected void AddTransitionScreen()
	{
		RunDeferred(delegate
		{
			Action popCall = m_OverridedPopCall;
			m_OverridedPopCall = null;
			if (popCall != null)
			{
				popCall();
			}
			else
			{
				Close();
			}
		}, true);
	}

	public void v() { Close(); }

	public override void HandleEscape(ref bool handled)
	{
		base.HandleEscape(ref handled);
		if (handled)
		{
			return;
		}
		bool blocked = false;
		HandleKeyBlockCheck(ref blocked);
		if (blocked)
		{
			handled = true;
			return;
		}
		bool exit = false;
		OnExitRequested(ref exit);
		if (exit)
		{
			handled = true;
		}
	}

	/// <summary>Back that no Esc hook took: the back callback, or the back hooks; then CanCloseOnEscape may close it.</summary>
	public override void ConsumeBackInput(ref bool handled)
	{
		base.ConsumeBackInput(ref handled);
		if (handled)
		{
			return;
		}
		if (backCallback != null)
		{
			backCallback();
			handled = true;
			return;
		}
		HandleBack();
		OnBackPressed();
		UpdateSaleSuggestion();
		bool canClose = false;
		CanCloseOnEscape(ref canClose);
		if (canClose)
		{
			Close();
			handled = true;
		}
	}

	public override void OnChildEntered(ControlNode child)
	{
		base.OnChildEntered(child);
	}

	public override void OnStateResult(ControlNode child)
	{
		base.OnStateResult(child);
		if (child == contentState)
		{
			contentState = null;
		}
		OnControlNode(child);
		OnChildStateChanged(child);
		OnBuyResult(child);
		OnOnlineStateAdded(child);
		OnConfirmResult(child);
		OnDialogClosed(child);
		OnSendGameFinished(child);
		HandleSendDuelResult(child);
		OnTransferNode(child);
		HandleControlNode(child);
	}

	public override void HandleMessage(object message, ref bool handled)
	{
		base.HandleMessage(message, ref handled);
		OnDataChanged(message, ref handled);
		OnEventReceived(message, ref handled);
		MenuBarRequest request = message as MenuBarRequest;
		if (request != null && request.TargetState != null && IsMenuBarVisible && !IsDisabledByModalState && !IsWithin(request.TargetState))
		{
			ResolveChildState(request.TargetState);
			OnChildStateClosed(request.TargetState);
			OnChildStateEntered(request.TargetState);
			OnChildStateOpened(request.TargetState);
			ShowStateScreen(request.TargetState);
			handled = true;
		}
		OnNotified(message, ref handled);
		ProcessObject(message, ref handled);
	}

	/// <summary>True when this bar is the state or runs inside it (a request it opened reaches its own content).</summary>
	private bool IsWithin(State state)
	{
		for (State node = this; node != null; node = node.Parent)
		{
			if (node == state)
			{
				return true;
			}
		}
		return false;
	}

	public override void OnExit()
	{
		Hide();
		RestoreTopBar();
		ClearPages();
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		RefreshLayout();
		LayoutPages();
		RefreshMenuButtons();
		Show();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		// Activated once entered and opened (the summary's XP bar comes with the layout it opens).
		OnActivated();
		InitializeShopButton();
		// A menu whose layout comes later (the race result's, built after a delay) finishes
		// initializing when the layout is set.
		if (RootControl != null)
		{
			InitializeFinished();
		}
		OnLayoutChanged();
		LayoutSwipe();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
	}

	// ---- hooks -------------------------------------------------------------------------------

	/// <summary>The state is shown on entering and hidden on leaving (its menu bar's visibility is OnHideMenu's).</summary>
	public virtual void Show() { }
	public virtual void Hide() { }
	public virtual void OnHideMenu() { }
	public virtual void HandleKeyBlockCheck(ref bool blocked) { }
	public virtual void OnExitRequested(ref bool exit) { }
	public virtual void CanCloseOnEscape(ref bool canClose) { }
	/// <summary>Back closes the open content state first (true when it did).</summary>
	protected virtual bool TryHandleBack() { return CloseContent(); }
	protected virtual void HandleBack() { }
	protected virtual void OnBackPressed() { }
	// The menu buttons open a content state under these names; each base opens it.
	protected virtual void OnChildStateEntered(State child) { ShowContent(child); }
	protected virtual void OnChildStateOpened(State child) { ShowContent(child); }
	protected virtual void OnChildStateClosed(State child) { ShowContent(child); }
	protected virtual void ResolveChildState(State child) { ShowContent(child); }
	protected virtual void ShowStateScreen(State child) { ShowContent(child); }
	/// <summary>A content state is about to open.</summary>
	protected virtual void OnShown(State child) { }
	public virtual void OnBuyResult(ControlNode child) { }
	public virtual void OnOnlineStateAdded(ControlNode child) { }
	public virtual void OnEventReceived(object message, ref bool handled) { }
	protected virtual void LayoutSwipe() { }
	public virtual void RestoreTopBar() { }
	public virtual void ClearPages() { }
	public virtual void OnControlNode(ControlNode child) { }
	public virtual void OnChildStateChanged(ControlNode child) { }
	public virtual void OnConfirmResult(ControlNode child) { }
	public virtual void OnDialogClosed(ControlNode child) { }
	public virtual void OnSendGameFinished(ControlNode child) { }
	public virtual void HandleSendDuelResult(ControlNode child) { }
	public virtual void OnTransferNode(ControlNode child) { }
	public virtual void HandleControlNode(ControlNode child) { }
	public virtual void OnDataChanged(object message, ref bool handled) { }
	public virtual void OnNotified(object message, ref bool handled) { }
	public virtual void ProcessObject(object message, ref bool handled) { }
	protected virtual void RefreshLayout() { }
	protected virtual void LayoutPages() { }
	protected virtual void RefreshMenuButtons() { }
	protected virtual void RefreshXpBar() { }
	protected virtual void RefreshCatalogState() { }
	protected virtual void OnActivated() { }
	protected virtual void InitializeFinished() { }

	protected override void OnLayoutSet()
	{
		if (IsLateEnabled)
		{
			InitializeFinished();
		}
	}
	protected virtual void OnLayoutChanged() { }
	protected virtual void UpdateSaleSuggestion() { }
	protected virtual void OnPop(Action popCall, bool allowTransition = true) { if (popCall != null) popCall(); else Close(); }
	protected virtual void ReturnToMenu() { }
	protected virtual void ShowModeSelection() { }
	/// <summary>Leaving an open content state applies it: it closes (true when one was open).</summary>
	protected virtual bool SaveSkiSettings() { return CloseContent(); }
	protected virtual bool TryApplyPendingChanges() { return CloseContent(); }
	public virtual void InitializeShopButton() { }
	public virtual void HandleEvent() { }
}
