/*
 * Runs a mode's menu state. When enabled late it turns Lod on, calls Get for the platform's
 * register state, localizes child controls from the "ModeMenu" GUI data and wires the optional
 * help button to the quick help of the first child state. Begin picks the first child state,
 * stores a one-shot loading callback, goes to StateLoading, releases unused assets, collects
 * garbage and then invokes the play action. If a StateLoading child later reports LoadingFailed,
 * OnControlChanged runs the stored callback once. That callback sets this menu as the next state
 * and calls NextChild with the StateLoading.
 */
using System;
using System.Linq;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

using Logger = Client.Logger;



public class ModeMenu : State
{
    /// <summary>
    /// The callback to be called if background loading failed
    /// </summary>
    private Action OnLoadingCompleted;

    /// <summary>
    /// The first child state of this mode
    /// </summary>
    protected ControlNode firstChildState;

    /// <summary>
    /// InvokeGotoModePlay calls this at the end of Begin, so it must be assigned before Begin runs.
    /// </summary>
    public Action GotoModePlayAction;

    private Data.Models.TournamentRequest.TournamentInfo tournamentInfo;

    #region controls

    /// <summary>
    /// Help button that leads to the mode's help
    /// </summary>
    [OptionalField]
    public Button ButtonHelp;

    /// <summary>
    /// The profile's name will be displayed in this label
    /// </summary>
    [OptionalField]
    public Label LabelProfileName;

    #endregion controls


    public Data.Models.TournamentRequest.TournamentInfo TournamentInfo
    {
        // Returns the stored info only while its CreatorName equals the current profile's
        // nickname. Info stored under nickname A reads back as null once the profile's nickname is
        // B.
        get { return tournamentInfo != null && tournamentInfo.CreatorName == State.Get<ProfileManager>().CurrentProfile.Player.Nickname ? tournamentInfo : null; }
        set
        {
            // Assigning null clears the stored value. A non-null value gets its CreatorName
            // overwritten with the current nickname, so the getter returns it until the profile
            // changes.
            if ((tournamentInfo = value) != null)
            {
                tournamentInfo.CreatorName = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
            }
        }
    }



    #region base methods

    public override void OnControlChanged(ControlNode childControlNode)
    {
        StateLoading loadingControl = childControlNode as StateLoading;
        if (loadingControl != null && loadingControl.LoadingFailed)
        {
            InvokeLoadingFailedAction();
        }

        base.OnControlChanged(childControlNode);
    }


    public override void OnHide()
    {
        base.OnHide();
        RegisterPlatformState();
        // Reverses the Lod.Enabled = true that OnLateEnable sets.
        Lod.Enabled = false;
    }


    protected override void OnLateEnable()
    {
        base.OnLateEnable();

        Lod.CameraTransform = null;
        Lod.Enabled = true;
        // The register screen of this platform is the one every StateMenuRegister lookup finds.
        RegisterPlatformState();

        LocalizeToChildControlsSemi(GuiReader.Read(this, "ModeMenu"));

        if (ButtonHelp != null)
        {
            ButtonHelp.OnAction = ControlAction;
        }
    }

    #endregion base methods


    #region virtuals

    protected virtual void InvokeGotoModePlay()
    {
        GotoModePlayAction();
    }

    #endregion virtuals



    #region global toggles

    public virtual void Begin()
    {
        // The first State among the children becomes both firstChildState and _nextState. Both are
        // null when there is no child state.
        firstChildState = ChildList.OfType<State>().FirstOrDefault();
        _nextState = firstChildState;

        OnLoadingCompleted = OnLoadingCompletedAction;

        Goto<StateLoading>();

        // Runs after Goto<StateLoading>, and garbage is collected before the play action is
        // invoked.
        AssetBundleManager.ReleaseUnusedAssets();

        GC.Collect();

        InvokeGotoModePlay();
    }


    protected virtual void RegisterPlatformState()
    {
        if (Logger.Platform != MagicPlatform.MOBILE)
        {
            Get<StateMenuRegisterDesktop>();
        }
        else
        {
            Get<StateMenuRegisterMobile>();
        }
    }


    protected virtual void InvokeLoadingFailedAction()
    {
        if (OnLoadingCompleted != null)
        {
            OnLoadingCompleted();
            OnLoadingCompleted = null;
        }
    }


    public void SetFirstChild(State state)
    {
        firstChildState = state;
    }

    public virtual void SetHelpVisible(bool enable)
    {
        if (ButtonHelp != null)
        {
            ButtonHelp.Enabled = enable;
        }
    }


    public virtual void SetRootVisible(bool enable)
    {
        RootControl.Enabled = enable;
    }

    #endregion global toggles



    #region helpers

    /// <summary>
    /// Always takes the first State in ChildList, not firstChildState, so SetFirstChild does not
    /// change which state the help button drives.
    /// </summary>
    private void GotoFirstChildState<TState>() where TState : State
    {
        State state = ChildList.OfType<State>().FirstOrDefault();
        if (state != null)
        {
            state.Goto<TState>();
        }
    }


    private void ControlAction(Button bt)
    {
        GotoFirstChildState<StateMenuQuickHelp>();
    }


    /// <summary>
    /// Runs from InvokeLoadingFailedAction. It sets this menu as the next state and passes the
    /// StateLoading instance to NextChild, and only after that call does it set RemoveParent to
    /// false.
    /// </summary>
    private void OnLoadingCompletedAction()
    {
        // Enter Mode Play
        _nextState = this;
        StateLoading loadState = Get<StateLoading>();
        NextChild(loadState);
        loadState.RemoveParent = false;
    }

    #endregion helpers
}
