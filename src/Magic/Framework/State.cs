using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Magic.Framework;
using Magic.Framework.Misc;
using UnityEngine;

/// <summary>
/// A node of the state machine. Entering a state (as a child of another) starts it once, sets it
/// up (Initialize, on each entry), then calls its enter hooks; one frame later OnLateEnable. While
/// entered it gets UpdateOrdered each frame and UpdateDraw from OnGUI. Closing it exits its
/// children first, then itself, and reports the result to its parent. States are shared
/// services: one instance per type (State.ar&lt;T&gt;()).
/// </summary>
public partial class State : Magic.State
{
	private static readonly List<State> modalStack = new List<State>();

	internal bool started;
	internal bool lateEnablePending;
	private State previousState;

	/// <summary>The state entered as this one's child the next time this one is entered.</summary>
	protected ControlNode _nextState;
	private StateTimer timer;

	/// <summary>Receives the analytics events the states log (set by the tracking plugin).</summary>
	public static FlurryPluginManager TrackingListener { get; set; }

	// ---- services ----------------------------------------------------------------------------

	/// <summary>The one instance of T, created on first use.</summary>
	public static T ar<T>() where T : class { return ServiceRegistry.Get<T>(); }
	/// <summary>
	/// A state's own GetState&lt;T&gt;() opens T as its child when T is a state that is not running,
	/// and gives the one instance; the qualified form State.GetState&lt;T&gt;() stays the lookup.
	/// </summary>
	public T GetState<T>() where T : class
	{
		T found = ar<T>();
		State state = found as State;
		if (state != null && !state.active)
		{
			AddState(state);
		}
		return found;
	}
	public static T GetState<T>(params object[] none) where T : class { return ar<T>(); }
	public static T Get<T>() where T : class { return ar<T>(); }
	public static T GetAs<T>() where T : class { return ar<T>(); }
	public static T GetInstance<T>() where T : class { return ar<T>(); }
	public static T GetManager<T>() where T : class { return ar<T>(); }
	public static T getManager<T>() where T : class { return ar<T>(); }
	public static T GetService<T>() where T : class { return ar<T>(); }
	public static T Manager<T>() where T : class { return ar<T>(); }
	public static T FindCommandObject<T>() where T : class { return ar<T>(); }
	public static T Find<T>() where T : class { return ar<T>(); }
	// Race screens open their steps (the transfer, a message, the leaders, the top bar) under this name.
	public T FindAs<T>() where T : class { return GetState<T>(); }
	public T GetArguments<T>() where T : class { return ar<T>(); }

	/// <summary>True once an instance of T exists.</summary>
	public static bool aR<T>() where T : class { return ServiceRegistry.Has(typeof(T)); }

	/// <summary>Closes the given state if it is entered (a service is taken out of the tree).</summary>
	public void e(object node)
	{
		State state = node as State;
		if (state != null && state.active)
		{
			state.Close();
		}
	}

	// ---- analytics ---------------------------------------------------------------------------

	/// <summary>Logs an analytics event with the tracking listener, if there is one.</summary>
	public static void LogEvent(string eventName, Dictionary<string, string> parameters)
	{
		if (TrackingListener != null)
		{
			TrackingListener.LogEvent(eventName, parameters);
		}
	}

	public static void LogEvent(string eventName) { LogEvent(eventName, null); }
	public static void B(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void b(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void O(string eventName) { LogEvent(eventName, null); }
	public static void FlurryEvent(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void TrackEvent(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void logAnalytics(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void LogFacebookFlurryEvent(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void BreadCrumb(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void StartBreadCrumb(string eventName, Dictionary<string, string> parameters) { LogEvent(eventName, parameters); }
	public static void SetBreadCrumbID(string eventName) { LogEvent(eventName, null); }

	/// <summary>Screen size for GUI layout.</summary>
	public static ScreenMetrics ScreenManager { get; } = new ScreenMetrics();

	/// <summary>The config sections the app was built with.</summary>
	public static ConfigSections Config { get; } = new ConfigSections();

	// ---- tree --------------------------------------------------------------------------------

	/// <summary>The state this one is entered under; null while it is not entered (while its result is
	/// reported, the state it was closed under).</summary>
	public State Parent
	{
		get { return (parentNode ?? reportingTo) as State; }
	}

	private State reportingTo;

	/// <summary>The caller that entered this state while it was busy elsewhere: it is entered under it once closed.</summary>
	private State queuedParent;

	public bool HasParent() { return parentNode != null; }

	/// <summary>The state this one was switched from.</summary>
	public State PreviousState
	{
		get { return previousState; }
	}

	/// <summary>True while this state is closing to be replaced by SwitchState (its parent hears of it as a result all the same).</summary>
	public bool IsBeingReplaced { get; private set; }

	/// <summary>Whether the state has been started and runs now (entered, not closed since).</summary>
	public bool HasBeenStarted() { return active; }
	public bool IsLateEnabled { get { return active && !lateEnablePending; } }
	public bool IsEnabledOrEnabling() { return active; }
	public bool IsActiveInHierarchy() { return active && (parentNode == null || ((State)parentNode).IsActiveInHierarchy()); }
	public bool IsTransitioned { get { return active; } }

	/// <summary>Delayed calls bound to the frame loop.</summary>
	public StateTimer Timer
	{
		get
		{
			if (timer == null)
			{
				timer = new StateTimer();
			}
			return timer;
		}
	}

	/// <summary>Enters this state as a child of parent; a state entered elsewhere is moved.</summary>
	internal void EnterUnder(State parent)
	{
		if (parentNode == parent && active)
		{
			return;
		}
		// A transfer under way, entered by another caller, first finishes for its caller, then enters for this one.
		if (active && IsBusy && this is StateNetworkTransfer)
		{
			queuedParent = parent;
			return;
		}
		if (active)
		{
			Close();
		}
		parentNode = parent;
		parent.children.Add(this);
		active = true;
		FinishResult = null;
		lateEnablePending = true;
		if (!started)
		{
			started = true;
			a();
			Initialize();
			ResolveManagers();
			Start();
		}
		else
		{
			Initialize();
		}
		if (!active)
		{
			return;
		}
		ResetVisibility();
		Enter();
		OnEnter();
		EnterState();
		OnActivate();
		Activate();
		OnOpen();
		Open();
		OnShow();
		EnterHooks();
		State next = _nextState as State;
		_nextState = null;
		if (next != null && active)
		{
			AddState(next);
		}
		if (TrackingListener != null)
		{
			TrackingListener.OnNodeAttached(this);
		}
		if (active && parentNode == parent)
		{
			parent.OnChildEntered(this);
			parent.OnControlEntered(this);
			parent.OnControlNodeAdded(this);
		}
	}

	/// <summary>Exits the state and its children and reports it to its parent.</summary>
	public virtual void Close()
	{
		if (!active)
		{
			return;
		}
		for (int i = children.Count - 1; i >= 0; i--)
		{
			if (i < children.Count)
			{
				State child = children[i] as State;
				if (child != null)
				{
					child.Close();
				}
			}
		}
		OnExit();
		Exit();
		OnExitState();
		OnLeave();
		Deactivate();
		OnClose();
		OnHide();
		ExitHooks();
		ResetState();
		active = false;
		IsModal = false;
		if (timer != null)
		{
			timer.Clear();
		}
		if (TrackingListener != null)
		{
			TrackingListener.OnNodeDetached(this);
		}
		State parent = Parent;
		if (parent != null)
		{
			parent.children.Remove(this);
		}
		parentNode = null;
		if (parent != null)
		{
			reportingTo = parent;
			parent.ReportChildResult(this);
			reportingTo = null;
		}
		State next = queuedParent;
		queuedParent = null;
		if (next != null && next.active && !active)
		{
			EnterUnder(next);
		}
	}

	public void b() { Close(); }
	public void SwitchOut() { Close(); }
	public virtual void Leave() { Close(); }
	/// <summary>Finishing leaves the state: what a state does on Leave (the register form's menu-bar release) runs on the way out.</summary>
	public virtual void Finish() { Leave(); }
	/// <summary>
	/// Closes the state with a result its parent reads in its result hooks (FinishResult); a state
	/// given as the result is entered in this one's place.
	/// </summary>
	public void Finish(object result)
	{
		FinishResult = result;
		State next = result as State;
		if (next != null && next != this && !next.active)
		{
			SwitchState(next);
		}
		else
		{
			Close();
		}
	}
	/// <summary>What the state was finished with (Finish(result)); null otherwise.</summary>
	public object FinishResult { get; private set; }
	public void LeaveState() { Close(); }
	public void Dismiss() { Close(); }
	public void PopState() { Close(); }
	public void GoBack() { Close(); }
	/// <summary>A network state is done: it closes and reports to its parent.</summary>
	public void SendCompleted() { Close(); }
	/// <summary>Drops the state's pending timed calls (a transfer screen's delayed indicator).</summary>
	public void StopNetwork() { Timer.Clear(); }

	/// <summary>Enters the state as a child of this one and returns it.</summary>
	public TState AddState<TState>(TState state) where TState : State
	{
		state.EnterUnder(this);
		return state;
	}

	public T AddState<T>() where T : State { return AddState(ar<T>()); }
	public T aK<T>() where T : State { return AddState<T>(); }
	public T addChild<T>() where T : State { return AddState<T>(); }
	public T AddChildState<T>() where T : State { return AddState<T>(); }
	public T OpenChild<T>() where T : State { return AddState<T>(); }
	public T PushState<T>() where T : State { return AddState<T>(); }
	public T ShowState<T>() where T : State { return AddState<T>(); }
	public T OpenState<T>() where T : State { return AddState<T>(); }
	public T SwitchStateAdditive<T>() where T : State { return AddState<T>(); }
	public void AddChildState(State state) { AddState(state); }
	public void addChild(State state) { AddState(state); }

	/// <summary>Sets the state entered as this one's child the next time this one is entered.</summary>
	public void SetNextState(State state) { _nextState = state; }

	/// <summary>Hands this state's next state over to the given state.</summary>
	public void NextChild(State state)
	{
		state._nextState = _nextState;
		_nextState = null;
	}

	/// <summary>Uses the read layout as this state's GUI when it has none yet.</summary>
	public void LocalizeToChildControlsSemi(object layout)
	{
		if (RootControl == null)
		{
			RootControl = layout as Magic.Gui.Unity.Controls.Control;
		}
	}
	public void AddState(State state) { AddState<State>(state); }
	/// <summary>Shows the state in this one's place (the level-up screen pops to its unlock overview).</summary>
	public void ShowState(State state) { SwitchState(state); }
	public void StartNode(State state) { AddState(state); }

	/// <summary>Enters the state as a modal child: states outside it lose their input.</summary>
	public TState ShowModalState<TState>(TState state) where TState : State
	{
		AddState(state);
		if (state.active)
		{
			state.IsModal = true;
		}
		return state;
	}

	public T ShowModalState<T>() where T : State { return ShowModalState(ar<T>()); }
	public void ShowModalState(State state) { ShowModalState<State>(state); }
	public void SwitchModalState(State state) { ShowModalState<State>(state); }

	/// <summary>The last shown modal state that is still entered, or null.</summary>
	public static State TopModalState()
	{
		return modalStack.Count > 0 ? modalStack[modalStack.Count - 1] : null;
	}

	/// <summary>Closes this state and enters next in its place under the same parent.</summary>
	public TState SwitchState<TState>(TState next) where TState : State
	{
		// The current mode is only left when the application changes mode: switching it opens next
		// as the mode's child (the menu mode's loading screen, which the mode then watches).
		if (MagicApplication.Instance != null && this == MagicApplication.Instance.CurrentMode && next != this)
		{
			AddState(next);
			return next;
		}
		State parent = Parent ?? Root;
		IsBeingReplaced = next != this;
		Close();
		IsBeingReplaced = false;
		next.previousState = this;
		next.EnterUnder(parent);
		parent.OnChildStateChanged(this, next);
		return next;
	}

	public T SwitchState<T>() where T : State { return SwitchState(ar<T>()); }
	public void SwitchState(State next) { SwitchState<State>(next); }
	/// <summary>
	/// Hands over to a step of this state's work: next runs as this state's child, so its result
	/// comes back here (OnNodeReceived and the other result hooks); to this state itself, it
	/// enters it anew in its place.
	/// </summary>
	public void TransitionTo(State next)
	{
		if (next == this)
		{
			SwitchState(next);
		}
		else
		{
			AddState(next);
		}
	}

	public T TransitionTo<T>() where T : State { T next = ar<T>(); TransitionTo(next); return next; }
	public T GoToState<T>() where T : State { return SwitchState<T>(); }
	// GotoState opens a step (a hint, a transfer, a popup, the shop) as this state's child.
	public T GotoState<T>() where T : State { return TransitionTo<T>(); }
	public void GotoState(State next) { TransitionTo(next); }
	// Goto opens a step as this state's child, which hands its result back here (the login's version check, the quick help).
	public T Goto<T>() where T : State { return TransitionTo<T>(); }
	public void Goto(State next) { TransitionTo(next); }
	public T ChangeState<T>() where T : State { return SwitchState<T>(); }
	public void ChangeState(State next) { SwitchState(next); }
	public T ChangeToState<T>() where T : State { return SwitchState<T>(); }
	public void ChangeToState(State next) { SwitchState(next); }
	public T SwitchTo<T>() where T : State { return SwitchState<T>(); }
	public T ReplaceState<T>() where T : State { return SwitchState<T>(); }
	public T aL<T>() where T : State { return SwitchState<T>(); }
	public void SetState(State next) { SwitchState(next); }
	public void SwitchToState(State next) { SwitchState(next); }

	// ---- frame loop (driven by MagicApplication) ---------------------------------------------

	internal void Tick()
	{
		if (!active)
		{
			return;
		}
		if (lateEnablePending)
		{
			lateEnablePending = false;
			OnLateEnable();
		}
		if (!active)
		{
			return;
		}
		if (IsSuspended)
		{
			return;
		}
		if (timer != null)
		{
			timer.Update();
		}
		SetupSkierRendering();
		UpdateOrdered();
		foreach (ControlNode child in children.ToArray())
		{
			State state = child as State;
			if (state != null && state.parentNode == this)
			{
				state.Tick();
			}
		}
	}

	internal void Draw()
	{
		if (!active)
		{
			return;
		}
		if (!IsHidden)
		{
			if (RootControl != null)
			{
				RootControl.DrawTree();
			}
			UpdateDraw();
			OnGui();
			DrawSkipButton();
		}
		foreach (ControlNode child in children.ToArray())
		{
			State state = child as State;
			if (state != null && state.parentNode == this)
			{
				state.Draw();
			}
		}
	}

	/// <summary>
	/// The back key goes to the most recently entered state first. A state handles it by one of
	/// its back hooks; if none does, it closes when CanClose allows it.
	/// </summary>
	internal bool HandleBackKey()
	{
		for (int i = children.Count - 1; i >= 0; i--)
		{
			State child = children[i] as State;
			if (child != null && child.active && child.HandleBackKey())
			{
				return true;
			}
		}
		if (this == Root)
		{
			return false;
		}
		if (IsDisabledByModalState)
		{
			return false;
		}
		if (IsBusy)
		{
			return true;
		}
		bool handled = false;
		a(ref handled);
		if (!handled) HandleEscape(ref handled);
		if (!handled) HandleEscKey(ref handled);
		if (!handled) HandleBackRequest(ref handled);
		if (!handled) HandleBackAction(ref handled);
		if (!handled) ConsumeBackInput(ref handled);
		if (handled)
		{
			return true;
		}
		bool blocked = false;
		AllowClose(ref blocked);
		if (blocked)
		{
			return true;
		}
		bool canClose = false;
		CanClose(ref canClose);
		if (canClose)
		{
			Close();
			return true;
		}
		return false;
	}

	// ---- messages ----------------------------------------------------------------------------

	/// <summary>Delivers a broadcast message to this state through each message hook.</summary>
	internal void ReceiveMessage(object message, ref bool handled)
	{
		A(message, ref handled);
		HandleEvent(message, ref handled);
		HandleMessage(message, ref handled);
		OnMessage(message, ref handled);
		OnStateEvent(message, ref handled);
		HandleNotification(message, ref handled);
		HandleStateEvent(message, ref handled);
		HandleNodeMessage(message, ref handled);
		HandleBackRequest(message, ref handled);
		OnIabChanged(message, ref handled);
		OnNetworkErrorReceived(message, ref handled);
		OnLicenseFeedback(message, ref handled);
		UpdateReplayCounts(message, ref handled);
		DlcNotice dlc = message as DlcNotice;
		if (dlc != null)
		{
			if (dlc.Refresh)
			{
				OnRefresh(dlc.BundleName);
			}
			else
			{
				OnDlcNameChanged(dlc.BundleName);
			}
		}
	}

	/// <summary>Broadcast by the DLC manager: a DLC's load state changed, or (Refresh) its list was read anew.</summary>
	public class DlcNotice
	{
		public string BundleName;
		public bool Refresh;
	}

	/// <summary>Sends a message to this state and, if toChildren, to its entered children.</summary>
	public void A(object message, bool toChildren, bool toAll)
	{
		if (toChildren)
		{
			Deliver(message, toAll);
		}
		else
		{
			bool handled = false;
			ReceiveMessage(message, ref handled);
		}
	}

	/// <summary>A state's own message to its parent chain (a child reporting back).</summary>
	public virtual void OnStateMsg(ControlNode sender)
	{
		State parent = Parent;
		if (parent != null)
		{
			parent.OnStateMsg(sender);
		}
	}

	/// <summary>Reports this state to its parent one frame after it entered, then closes it.</summary>
	public void mOnStartCoroutine()
	{
		Timer.Delayed(delegate
		{
			OnStateMsg(this);
			Close();
		}, 0.0);
	}

	private void ReportChildResult(State child)
	{
		OnStateResult(child);
		OnChildClosed(child);
		OnChildResult(child);
		OnChildStateFinished(child);
		OnControlCompleted(child);
		OnControlReturned(child);
		OnControlChanged(child);
		OnControlNodeChanged(child);
		OnNodeReceived(child);
		OnNodeAdded(child);
		OnNodeAttached(child);
		HandleNodeResult(child);
		HandleNodeMessage(child);
		HandleNetworkResult(child);
		HandleNetworkResponse(child);
		HandleTransferResult(child);
		OnTransferCompleted(child);
		OnNetworkTransferHandled(child);
		OnLoadingFinished(child);
		OnNodeChanged(child);
		A(child);
	}

	// ---- hooks: life cycle -------------------------------------------------------------------

	public virtual void Enter() { }
	public virtual void OnEnter() { }
	public virtual void EnterState() { }
	public virtual void OnActivate() { }
	public virtual void Activate() { }
	public virtual void OnOpen() { }
	public virtual void Open() { }
	public virtual void OnShow() { }
	protected virtual void OnLateEnable() { }
	public virtual void OnExit() { }
	public virtual void Exit() { }
	public virtual void OnExitState() { }
	public virtual void OnLeave() { }
	public virtual void Deactivate() { }
	public virtual void OnClose() { }
	public virtual void OnHide() { }
	public virtual void UpdateOrdered() { }
	public virtual void UpdateDraw() { }
	public virtual void OnGui() { }
	public virtual void DrawSkipButton() { }
	/// <summary>One-time set-up on first entry, before Initialize.</summary>
	public virtual void a() { }
	/// <summary>Set-up on each entry, before the enter hooks (on the first, before Start).</summary>
	public virtual void Initialize() { }
	/// <summary>Called on each entry before the enter hooks.</summary>
	public virtual void ResetVisibility() { }
	/// <summary>Called on each exit after the exit hooks.</summary>
	public virtual void ResetState() { }

	// ---- hooks: back key ---------------------------------------------------------------------

	public virtual void HandleEscape(ref bool handled) { }
	public virtual void HandleEscKey(ref bool handled) { }
	public virtual void HandleBackRequest(ref bool handled) { }
	public virtual void HandleBackAction(ref bool handled) { }
	public virtual void ConsumeBackInput(ref bool handled) { }
	public virtual void AllowClose(ref bool blockBack) { }
	public virtual void CanClose(ref bool canClose) { }

	// ---- hooks: children ---------------------------------------------------------------------

	public virtual void OnChildEntered(ControlNode child) { }
	public virtual void OnControlEntered(ControlNode child) { }
	public virtual void OnControlNodeAdded(ControlNode child) { }
	public virtual void OnStateResult(ControlNode child) { }
	public virtual void OnChildClosed(ControlNode child) { }
	public virtual void OnChildResult(ControlNode child) { }
	public virtual void OnChildStateFinished(ControlNode child) { }
	public virtual void OnControlCompleted(ControlNode child) { }
	public virtual void OnControlReturned(ControlNode child) { }
	public virtual void OnControlChanged(ControlNode child) { }
	public virtual void OnControlNodeChanged(ControlNode child) { }
	public virtual void OnNodeReceived(ControlNode child) { }
	/// <summary>A child has closed, as the callers read it (a message dismissed, a transfer's results in).</summary>
	public virtual void OnNodeAdded(ControlNode child) { }
	/// <summary>A child's result: the race ranking takes the friends ranking here once it is loaded.</summary>
	public virtual void OnNodeAttached(ControlNode child) { }
	public virtual void HandleNodeResult(ControlNode child) { }
	public virtual void HandleNodeMessage(ControlNode child) { }
	public virtual void HandleNetworkResult(ControlNode child) { }
	public virtual void HandleNetworkResponse(ControlNode child) { }
	public virtual void HandleTransferResult(ControlNode child) { }
	public virtual void OnTransferCompleted(ControlNode child) { }
	public virtual void OnNetworkTransferHandled(ControlNode child) { }
	public virtual void OnLoadingFinished(ControlNode child) { }
	public virtual void A(ControlNode child) { }

	// ---- hooks: messages ---------------------------------------------------------------------

	public virtual void A(object message, ref bool handled) { }
	/// <summary>A command the state's network transfer sent has been answered (both names are called).</summary>
	public virtual void A(object command) { }
	public virtual void OnMessageReceived(object command) { }
	public virtual void HandleEvent(object message, ref bool handled) { }
	public virtual void HandleMessage(object message, ref bool handled) { }
	public virtual void OnMessage(object message, ref bool handled) { }
	public virtual void OnStateEvent(object message, ref bool handled) { }
	public virtual void HandleNotification(object message, ref bool handled) { }
	public virtual void HandleStateEvent(object message, ref bool handled) { }
	public virtual void HandleNodeMessage(object message, ref bool handled) { }
	public virtual void HandleBackRequest(object message, ref bool handled) { }
	public virtual void OnIabChanged(object message, ref bool handled) { }
	public virtual void OnNetworkErrorReceived(object message, ref bool handled) { }
	public virtual void OnLicenseFeedback(object message, ref bool handled) { }
	public virtual void UpdateReplayCounts(object message, ref bool handled) { }
	public T Enter<T>() where T : State { return AddState<T>(); }
}

/// <summary>Instance forms of the service lookup (this.ar&lt;T&gt;()).</summary>
public static class StateServiceExtensions
{
	public static T ar<T>(this State state) where T : class { return State.ar<T>(); }
}
