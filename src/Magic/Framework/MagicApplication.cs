using System;
using Magic.Framework;
using UnityEngine;

/// <summary>
/// The root component and root state. Start: RegisterServices, InitializeServices, then the init
/// states one after another (Client.StateInit); when they are done: Initialize, the start mode,
/// and one frame later OnLateEnable. Update and OnGUI drive the state tree.
/// </summary>
public class MagicApplication : State
{
	public static MagicApplication Instance;

	/// <summary>The init states run in this order at start (scene setting).</summary>
	public string[] InitStates = { "StateGameInitApplication", "StateGameInitSplashAnimator", "StateGameInitLoadBase" };

	/// <summary>The mode entered once the init states are done (scene setting).</summary>
	public string StartMode = "ModeMenu";

	private bool initialized;
	private State currentMode;
	private Type pendingMode;
	private int pendingModeFrames;

	/// <summary>The state that owns the GUI skin in use.</summary>
	public static MagicApplication ActivePlatformState
	{
		get { return Instance; }
	}

	public GUISkin GuiSkin
	{
		get { return GUI.skin; }
	}

	/// <summary>The application's root has no parent; its services are registered on itself.</summary>
	public new State Parent
	{
		get { return this; }
	}

	public virtual string ProfileExchangeServer
	{
		get { return string.Empty; }
	}

	/// <summary>The launcher watchdog the app was started by (Dev builds).</summary>
	public Client.StateWatchdog ahg
	{
		get { return GetManager<Client.StateWatchdog>(); }
	}

	/// <summary>True once the init states are done and Initialize has run.</summary>
	public override bool IsInitialized()
	{
		return initialized;
	}

	public bool B()
	{
		return IsInitialized();
	}

	public State CurrentMode
	{
		get { return currentMode; }
	}

	public override void Awake()
	{
		base.Awake();
		Instance = this;
		ServiceRegistry.Register(this);
		active = true;
	}

	public override void Start()
	{
		base.Start();
		Boot();
	}

	private void Boot()
	{
		initialized = false;
		RegisterServices();
		InitializeServices();
		// The bundle loader runs in the tree: the states' bundle requests are served in its updates.
		GetManager<AssetBundleManager>().ResetLoaderState();
		d(GetManager<AssetBundleManager>());
		Client.StateInit init = GetManager<Client.StateInit>();
		init.States = InitStates;
		d(init);
	}

	public virtual void RegisterServices()
	{
	}

	public virtual void InitializeServices()
	{
	}

	public override void OnStateResult(ControlNode child)
	{
		base.OnStateResult(child);
		if (child is Client.StateInit && !initialized)
		{
			initialized = true;
			Initialize();
			// The live-asset loader runs in the tree: it fetches the archives from the update server.
			d(GetManager<LiveAssetManager>());
			if (!string.IsNullOrEmpty(StartMode))
			{
				SetMode(Type.GetType(StartMode), 0);
			}
			lateEnablePending = true;
		}
	}

	/// <summary>
	/// Closes the current mode and enters the mode of type TMode after the given number of
	/// frames (0: at once).
	/// </summary>
	public TMode b<TMode>(int frames) where TMode : State
	{
		return (TMode)SetMode(typeof(TMode), frames);
	}

	private State SetMode(Type modeType, int frames)
	{
		State mode = (State)ServiceRegistry.Get(modeType);
		if (frames > 0)
		{
			pendingMode = modeType;
			pendingModeFrames = frames;
			return mode;
		}
		pendingMode = null;
		// A loading screen under the mode stays until the loading has finished; it closes the mode then (RemoveParent).
		if (currentMode != null && currentMode != mode && !currentMode.ChildList.Exists(child => child is StateLoading && ((State)child).au()))
		{
			currentMode.Close();
		}
		currentMode = mode;
		d(mode);
		return mode;
	}

	public virtual void Update()
	{
		if (pendingMode != null && --pendingModeFrames <= 0)
		{
			SetMode(pendingMode, 0);
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			// The back key, which the key bindings hear too (the race pauses on it).
			ControlNode.Broadcast(new Client.EscapeKeyBinding { IsPressed = true }, true);
		}
		if (Input.GetKeyDown(KeyCode.F1))
		{
			Magic.Gui.Unity.StateDebugMenu.Toggle();
		}
		Tick();
	}

	public virtual void OnGUI()
	{
		Draw();
		// A GUI action set while drawing runs after the pass, once.
		Action guiAction = RootNode.GuiAction;
		RootNode.GuiAction = null;
		if (guiAction != null)
		{
			guiAction();
		}
	}

	/// <summary>Closes every state and runs the start sequence again.</summary>
	public static void Restart()
	{
		MagicApplication app = Instance;
		for (int i = app.children.Count - 1; i >= 0; i--)
		{
			State child = app.children[i] as State;
			if (child != null)
			{
				child.Close();
			}
		}
		if (aR<AssetBundleManager>())
		{
			AssetBundleManager bundles = ar<AssetBundleManager>();
			bundles.ReleaseAllBundles();
			bundles.ResetLoaderState();
		}
		app.currentMode = null;
		app.pendingMode = null;
		app.Boot();
	}

	/// <summary>Quits the application for the given reason.</summary>
	public static void Exit(object reason)
	{
		Debug.LogError("MagicApplication.Exit: " + reason);
		Application.Quit();
	}

	/// <summary>True when the output goes to a head-mounted display; this player has none.</summary>
	public static bool IsHmd()
	{
		return false;
	}
}
