using System;
using System.Collections.Generic;
using Client;
using Magic.Framework;
using UnityEngine;

/// <summary>The loading phase of the bundles and post-loading actions the states requested.</summary>
public enum LoadingPhase
{
	BUNDLES,
	POSTACTIONS,
	FINISHED
}

/// <summary>
/// More of State: deferred calls, layouts, child lookups, bundle loading through the
/// AssetBundleManager, and the life-cycle hooks the states override.
/// </summary>
public partial class State
{
	private static int pendingBundles;
	private static int pendingPostActions;
	private readonly List<Action> pendingCalls = new List<Action>();
	private State stackedOver;

	private static readonly RootNode sharedRootNode = new RootNode();

	/// <summary>The GUI root's screen and input facts.</summary>
	public RootNode RootNode { get { return sharedRootNode; } }

	/// <summary>Set while the state must not be drawn (a transfer screen before its indicator shows).</summary>
	public bool IsHidden { get; private set; }

	/// <summary>Set while the state is busy: the back key is swallowed and does not close it.</summary>
	public bool IsBusy { get; set; }

	/// <summary>A state sets it to swallow the next GUI action key; the state clears it when it does.</summary>
	public bool IsGuiActionKeyBlocked { get; set; }

	/// <summary>Set on a state that takes the Esc key itself, so its top bar leaves it alone.</summary>
	public bool AlwaysReceiveKeyEscEvent { get; set; }

	/// <summary>Set on a state whose menu bar stays on top of any bar registered after it.</summary>
	public bool LastMenuBar { get; set; }

	/// <summary>True once the state's GUI layout is read.</summary>
	public bool IsCreated
	{
		get { return RootControl != null; }
	}

	/// <summary>Posts messages to every active state.</summary>
	public static readonly StateNotificationCenter NotificationCenter = new StateNotificationCenter();

	public void E(bool hidden) { IsHidden = hidden; }
	public override void d(bool busy) { IsBusy = busy; }

	// ---- deferred calls ----------------------------------------------------------------------

	/// <summary>
	/// Runs the call on the state's next frame update, outside the GUI pass that asked for it.
	/// With once set, a call already waiting is not queued again (a double tap runs it once).
	/// </summary>
	public void RunDeferred(Action call, bool once = false)
	{
		if (once && pendingCalls.Contains(call))
		{
			return;
		}
		pendingCalls.Add(call);
		Timer.Delayed(delegate
		{
			pendingCalls.Remove(call);
			call();
		}, 0.0);
	}

	public void WaitForFramesAndCall(Action call, bool once) { RunDeferred(call, once); }
	public void CallAfterAnimation(Action call, bool once) { RunDeferred(call, once); }
	public void ShowLoadingScreenAndExecute(Action call) { RunDeferred(call, true); }

	/// <summary>Sends a message to every active state.</summary>
	public void Invoke(object message, bool toAll) { Broadcast(message, toAll); }

	/// <summary>A busy transfer also holds the queue it runs in: same as d(busy).</summary>
	public void SetQueueHandling(bool busy) { d(busy); }

	private bool interactive = true;

	/// <summary>True while the state is entered and takes input (SetInteractive).</summary>
	public bool IsInteractive() { return active && interactive; }
	public void SetInteractive(bool value) { interactive = value; }

	/// <summary>The state is done: it closes and its parent gets the result.</summary>
	public void OnError() { Close(); }
	public void AttachCompleted() { Close(); }

	public static T GetControlById<T>() where T : class { return ar<T>(); }

	/// <summary>The state T is entered as this one's child once the requested loading is done.</summary>
	public void SetInitialState<T>() where T : State
	{
		AddPostLoadingAction("InitialState", delegate
		{
			AddState<T>();
			return true;
		});
	}

	// ---- layouts (GuiReader has read the layout and bound the fields) -------------------------

	/// <summary>Makes the read layout the state's GUI.</summary>
	public void SetLayout(GuiLayout layout)
	{
		RootControl = layout as Magic.Gui.Unity.Controls.Control;
		OnLayoutSet();
	}

	/// <summary>A layout was set on this state (by SetLayout and its other names).</summary>
	protected virtual void OnLayoutSet() { }

	public void LoadWindow(GuiLayout layout) { SetLayout(layout); }
	public void SetRootControl(GuiLayout layout) { SetLayout(layout); }
	public void Read(GuiLayout layout) { SetLayout(layout); }
	public void Load(GuiLayout layout) { SetLayout(layout); }
	public void Show(GuiLayout layout) { SetLayout(layout); }
	public void A(GuiLayout layout) { SetLayout(layout); }
	public void switchState(GuiLayout layout) { SetLayout(layout); }
	public void LoadXmlData(GuiLayout layout) { SetLayout(layout); }
	public void ChangeState(GuiLayout layout) { SetLayout(layout); }
	public void StartNode(GuiLayout layout) { SetLayout(layout); }
	public void SetState(GuiLayout layout) { SetLayout(layout); }
	public void Initialize(GuiLayout layout) { SetLayout(layout); }
	public void InitGui(GuiLayout layout) { SetLayout(layout); }
	public void LoadItems(GuiLayout layout) { SetLayout(layout); }

	// ---- children ----------------------------------------------------------------------------

	/// <summary>The first entered state below this one (depth first) that matches.</summary>
	public ControlNode FindChild(Predicate<ControlNode> match)
	{
		foreach (ControlNode child in children)
		{
			if (child.active && match(child))
			{
				return child;
			}
			State state = child as State;
			ControlNode found = state != null ? state.FindChild(match) : null;
			if (found != null)
			{
				return found;
			}
		}
		return null;
	}

	/// <summary>True while a modal state is entered below this one.</summary>
	public bool HasModalChild()
	{
		return FindChild(node => node is State && ((State)node).IsModal) != null;
	}

	public bool HasBlockingChild() { return HasModalChild(); }

	/// <summary>Closes the state at once if it is entered below this one.</summary>
	public void RemoveChildImmediately(State state)
	{
		if (state != null && state.active && FindChild(node => node == state) != null)
		{
			state.Close();
		}
	}

	public void CallState(State state) { AddState(state); }
	/// <summary>Enters state as this one's child: now when this one is entered, else on its next entry.</summary>
	public void AddStateOnEntry(State state) { if (active) AddState(state); else SetNextState(state); }

	/// <summary>Adds a service state as a child, or registers any other object as a service.</summary>
	public void Add(object node)
	{
		if (node is State)
		{
			AddChild(node);
		}
		else
		{
			ServiceRegistry.Register(node);
		}
	}

	/// <summary>Closes this state and enters state in its place (Leave for another state).</summary>
	public void a(State next) { SwitchState(next); }
	public T Leave<T>() where T : State { return SwitchState<T>(); }
	public T GotoMenu<T>() where T : State { return SwitchState<T>(); }
	public void ChangeToStateImmediately(State next) { SwitchState(next); }

	/// <summary>Goes back to the state this one was switched from, or closes it.</summary>
	public void GotoPreviousState()
	{
		if (PreviousState != null && PreviousState != this)
		{
			SwitchState(PreviousState);
		}
		else
		{
			Close();
		}
	}

	/// <summary>
	/// Stacks node onto this state beside top (the pause menu's overlay with its resume button):
	/// node is entered as this state's child until UnstackNode.
	/// </summary>
	public void StackNode(State node, State top)
	{
		AddState(node);
	}

	public void UnstackNode(State node)
	{
		node.Close();
	}

	internal bool IsSuspended
	{
		get { return stackedOver != null && stackedOver.active; }
	}

	// ---- bundles -----------------------------------------------------------------------------

	/// <summary>The phase of the loading the states asked for.</summary>
	public LoadingPhase af()
	{
		if (pendingBundles > 0)
		{
			return LoadingPhase.BUNDLES;
		}
		return pendingPostActions > 0 ? LoadingPhase.POSTACTIONS : LoadingPhase.FINISHED;
	}

	private static Action CountDone(bool postAction)
	{
		bool done = false;
		return delegate
		{
			if (!done)
			{
				done = true;
				if (postAction) pendingPostActions--; else pendingBundles--;
			}
		};
	}

	/// <summary>Requests an asset bundle for this state.</summary>
	public void LoadBundle(string name)
	{
		pendingBundles++;
		Action done = CountDone(false);
		ar<AssetBundleManager>().RequestBundle(this, name, done, done);
	}


	/// <summary>Loads a scene of the app config (additively, or replacing the loaded one).</summary>
	public void LoadSceneBundle(string id, bool additive)
	{
		pendingBundles++;
		Action done = CountDone(false);
		ar<AssetBundleManager>().LoadScene(this, id, done, done, additive);
	}


	/// <summary>Loads a track scene, its high quality variant ("...Hq") when asked for.</summary>
	public void LoadTrackBundle(string trackName, bool highQuality)
	{
		LoadSceneBundle(highQuality ? trackName + "Hq" : trackName, false);
	}

	public void LoadDlcBundle(string name)
	{
		pendingBundles++;
		Action done = CountDone(false);
		ar<AssetBundleManager>().RequestDlcBundle(this, name, done, done);
	}


	/// <summary>Queues an action that runs once every requested bundle is loaded.</summary>
	public void AddPostLoadingAction(string name, K.PostLoadingAction action)
	{
		pendingPostActions++;
		Action done = CountDone(true);
		ar<AssetBundleManager>().QueuePostLoadingAction(this, name, action, done, done);
	}

	public void Push(string name, K.PostLoadingAction action) { AddPostLoadingAction(name, action); }

	/// <summary>Releases the assets this state loaded.</summary>
	public void ReleaseStateAssets()
	{
		AssetBundleManager.ReleaseAssetsOwnedBy(this);
	}

	// ---- hooks: the framework calls them with the enter, exit and result hooks ----------------

	public virtual void LoadTrack() { }
	public virtual void EnterRace() { }
	public virtual void EnterControls() { }
	public virtual void InitializeHint() { }
	public virtual void OnRaceStart() { }
	public virtual void StartSending() { }
	public virtual void InitRateDialog() { }
	protected virtual void SendLogin() { }
	/// <summary>One-time, when the state starts: it looks up the managers it uses.</summary>
	public virtual void ResolveManagers() { }
	/// <summary>Each frame while entered.</summary>
	public virtual void SetupSkierRendering() { }
	public virtual void ExitRace() { }
	public virtual void ExitControls() { }
	public virtual void ExitAvatarState() { }
	public virtual void ClearState() { }
	public virtual void ClearDuelResult() { }
	public virtual void Reset() { }
	public virtual void OnReset() { }
	public virtual void HideAll() { }
	public virtual void SaveState() { }
	public virtual void ResetRace() { }
	public virtual void ReleaseTrack() { }
	/// <summary>Called when the app releases every bundle (AssetBundleManager unloads them).</summary>
	public virtual void ReleaseAllBundles() { }
	/// <summary>Called when the app resets the loader between loadings.</summary>
	public virtual void ResetLoaderState() { }
	public virtual void OnNodeChanged(ControlNode child) { }
	/// <summary>A child state was switched for another (prev closed, next entered in its place).</summary>
	protected virtual void OnChildStateChanged(ControlNode prev, ControlNode next) { }
	protected virtual void OnMessageReceived(string message) { }
	protected virtual void OnDlcNameChanged(string bundleName) { }
	protected virtual void OnRefresh(string bundleName) { }
	/// <summary>First check of the back key: a state sets handled to swallow it.</summary>
	public virtual void a(ref bool handled) { }
	/// <summary>State's own deactivate hook under its other name (State has nothing to undo).</summary>
	public void A() { }

	internal void EnterHooks()
	{
		LoadTrack();
		EnterRace();
		EnterControls();
		InitializeHint();
		OnRaceStart();
		StartSending();
		InitRateDialog();
		SendLogin();
	}

	internal void ExitHooks()
	{
		ExitRace();
		ExitControls();
		ExitAvatarState();
		ClearState();
		ClearDuelResult();
		Reset();
		OnReset();
		HideAll();
		SaveState();
		ResetRace();
		ReleaseTrack();
	}
}

/// <summary>Posts a message to every active state (State.NotificationCenter).</summary>
public class StateNotificationCenter
{
	public void postNotification(object message)
	{
		ControlNode.Broadcast(message, true);
	}
}
