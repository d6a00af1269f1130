/*
 * Mobile race HUD built from named scene objects wrapped in HudElement. SetupViews finds the
 * objects; Init then copies them into the base Hud properties, loads the time-panel textures,
 * scales everything from a 960x640 reference and registers for ads. Race-state entry methods swap
 * the time-panel texture: single or ghost layout, green or red against the ghost, and a separate
 * texture in extreme mode. OnRaceEvent builds the input view that matches the live control scheme.
 * CheckFinished maps each frame's touch to a TouchTarget. ClearHud drops the elements and zeroes
 * the scale so the next layout pass recomputes everything.
 */
using System;
using System.Collections.Generic;
using Controls;
using Magic.Game.Common.User;
using Magic.Platform.State;
using UnityEngine;

/// <summary>
/// Mobile Race Game SP/MP Hud.
/// </summary>
public class MobileHud : Hud
{
    /// <summary>
    /// Assigned in Init from asset bundles and applied to the player-time image through
    /// SetHudTexture.
    /// </summary>
    public Texture2D TextureHudExtreme;
    public Texture2D TextureHudRacing;
    public Texture2D TextureHudTime;
    public Texture2D TextureHudTimeGreen;
    public Texture2D TextureHudTimeRed;
    public Texture2D TextureHudTimeSingle;
    private MobileHud.HudElement cameraButton;
    private MobileHud.HudElement ghostTime;
    /// <summary>
    /// Gap placed after "nickname:" when shortPad is true; longSpacing is the gap used otherwise.
    /// </summary>
    private string shortSpacing = "     ";
    private MobileHud.HudElement message;
    private MobileHud.HudElement onlineTime;
    private MobileHud.HudElement playerTime;
    private MobileHud.HudElement replay;
    private MobileHud.HudElement speedText;
    private MobileHud.HudElement speed;
    private MobileHud.HudElement speedAd;
    /// <summary>
    /// Last frame's state, compared in UpdateOrdered to catch the STARTING to RACING step.
    /// </summary>
    private Hud.HudState previousState;
    private string longSpacing = "          ";
    /// <summary>
    /// Touch areas in screen pixels, rebuilt by UpdateLayout whenever the scale changes.
    /// </summary>
    private Rect rightPanelRect;
    private Rect cameraButtonRect;
    private ReplayButtons replayButtons;
    /// <summary>
    /// Screen size divided by 960x640; a value of zero after ClearHud makes the next UpdateLayout
    /// recompute.
    /// </summary>
    private float scaleX;
    private float scaleY;
    /// <summary>
    /// Static, so it is built once and then shared by every instance.
    /// </summary>
    private static Dictionary<string, int> schemeIndices;
    /// <summary>
    /// A negative value means the speed text's starting line spacing has not been captured yet.
    /// </summary>
    private float baseLineSpacing = -1f;

    public MobileHud.HudElement MobileHudButtonCam
    {
        get { return this.cameraButton; }
    }

    public ReplayHudView ReplayView
    {
        // Yields null whenever the current input view is not a replay view.
        get { return this.InputViewComponent as ReplayHudView; }
    }

    /// <summary>
    /// Resets the old input view, then builds a new one. Replays and null controls get a replay
    /// view with fresh buttons. Otherwise the view is chosen from the live scheme's name, and an
    /// unknown name leaves the old, already reset view in place.
    /// </summary>
    public override void OnRaceEvent(DriveControls controls)
    {
        base.OnRaceEvent(controls);
        ModeGameRace modeGameRace = State.ar<ModeGameRace>();
        if (this.InputViewComponent != null)
        {
            this.InputViewComponent.Reset();
        }
        if (modeGameRace.IsReplay || controls == null)
        {
            this.replayButtons = new ReplayButtons("Replay");
            this.InputViewComponent = new ReplayHudView(this.replayButtons);
            this.InputViewComponent.A(this.scaleX, this.scaleY);
        }
        else
        {
            // The scheme name comes from the live controls' current scheme, not from the controls
            // argument.
            string schemeName = (modeGameRace.LiveControls as App.Automation.LiveRaceControls).ResetSending().controlName;
            if (schemeName != null)
            {
                if (schemeIndices == null)
                {
                    // Only names link these indices to LiveRaceControls, whose list order differs
                    // ("Digital" is third there and 4 here). For example, "PadMan" maps to 3 and
                    // gets a PadHudView.
                    schemeIndices = new Dictionary<string, int>(5)
                    {
                        { "TiltAuto", 0 },
                        { "TiltMan", 1 },
                        { "PadAuto", 2 },
                        { "PadMan", 3 },
                        { "Digital", 4 }
                    };
                }
                int index;
                if (schemeIndices.TryGetValue(schemeName, out index))
                {
                    switch (index)
                    {
                        case 0:
                            this.InputViewComponent = new TiltHudView(controls);
                            break;
                        case 1:
                            this.InputViewComponent = new TiltHudView(controls);
                            break;
                        case 2:
                            this.InputViewComponent = new PadHudView(controls);
                            break;
                        case 3:
                            this.InputViewComponent = new PadHudView(controls);
                            break;
                        case 4:
                            this.InputViewComponent = new DigitalHudView(controls);
                            break;
                    }
                }
            }
        }
        // Every new view is scaled, and the extra parameterless call is made only outside replays.
        if (this.InputViewComponent != null)
        {
            this.InputViewComponent.A(this.scaleX, this.scaleY);
            if (!modeGameRace.IsReplay)
            {
                this.InputViewComponent.A();
            }
        }
    }

    /// <summary>
    /// Zeroing scale means that after the elements are set up again, UpdateLayout cannot exit early
    /// on a matching scale.
    /// </summary>
    public override void ClearHud()
    {
        this.scaleX = 0f;
        this.scaleY = 0f;
        this.speed = null;
        this.speedAd = null;
        this.playerTime = null;
        this.ghostTime = null;
        this.onlineTime = null;
        this.replay = null;
        this.cameraButton = null;
        this.speedText = null;
        this.message = null;
        State.ar<StateIga>().UnregisterState(this);
        base.ClearHud();
    }

    /// <summary>
    /// The elements are copied into the base properties after base.Init, so SetupViews must have
    /// filled them by then. ApplyFontSizes follows UpdateLayout because font sizes depend on
    /// scaleX.
    /// </summary>
    public override void Init()
    {
        base.Init();
        this.HudPlayer = this.playerTime;
        this.HudGhost = this.ghostTime;
        this.HudSpeed = this.speed;
        this.HudOnlineTime = this.onlineTime;
        this.HudAdSpeed = this.speedAd;
        this.HudMessage = this.message;
        State modeGameRace = State.ar<ModeGameRace>();
        this.TextureHudTime = AssetBundleManager.LoadAssetWithDependencies(modeGameRace, "Gui/Textures/Hud/HudTime.png", true) as Texture2D;
        this.TextureHudTimeSingle = AssetBundleManager.LoadAssetWithDependencies(modeGameRace, "Gui/Textures/Hud/HudTimeSingle.png", true) as Texture2D;
        this.TextureHudTimeRed = AssetBundleManager.LoadAssetWithDependencies(modeGameRace, "Gui/Textures/Hud/HudTimeRed.png", true) as Texture2D;
        this.TextureHudTimeGreen = AssetBundleManager.LoadAssetWithDependencies(modeGameRace, "Gui/Textures/Hud/HudTimeGreen.png", true) as Texture2D;
        this.TextureHudRacing = AssetBundleManager.LoadAssetWithDependencies(modeGameRace, "Gui/Textures/Hud/HudRacing.png", true) as Texture2D;
        this.TextureHudExtreme = AssetBundleManager.LoadAssetWithDependencies(modeGameRace, "Gui/Textures/Hud/HudExtreme.png", true) as Texture2D;
        this.UpdateLayout();
        this.ApplyFontSizes();
        State.ar<StateIga>().RegisterState(this);
        State.ar<StateIga>().ApplyAds(this.RootControl, this.FindAdsObject(), false);
    }

    public override void SetupViews()
    {
        // Each element looks up its GameObject by name; if none is found, its Text and
        // ImageTexture stay null.
        this.speed = new MobileHud.HudElement("HudSpeed");
        this.playerTime = new MobileHud.HudElement("HudPlayer");
        this.ghostTime = new MobileHud.HudElement("HudGhost");
        this.onlineTime = new MobileHud.HudElement("HudOnlineTime");
        this.replay = new MobileHud.HudElement("HudReplay");
        this.cameraButton = new MobileHud.HudElement("ButtonCamera");
        this.speedText = new MobileHud.HudElement("SpeedText");
        this.speedAd = new MobileHud.HudElement("HudSpeedAd");
        this.message = new MobileHud.HudElement("HudMessage");
    }

    public override void OnDeactivate()
    {
        base.OnDeactivate();
        this.HudPlayer.SetActive(true);
    }

    /// <summary>
    /// Writes into the ghost element as the ghost nickname, then ":", then five or ten spaces, then
    /// the value; when clear is true the text is emptied instead.
    /// </summary>
    protected override void ShowMessage(string value, bool shortPad, bool clear)
    {
        GUIText text = this.ghostTime.Text;
        if (text != null)
        {
            if (clear)
            {
                text.text = string.Empty;
                return;
            }
            text.text = this.GhostNickname + ":" + ((!shortPad) ? this.longSpacing : this.shortSpacing) + value;
        }
    }

    protected override void ShowDeltaText(string value)
    {
        GUIText text = this.ghostTime.Text;
        // A UnityEngine.Object used as a bool is false when null or destroyed.
        if (text)
        {
            text.text = value;
        }
    }

    /// <summary>
    /// The jump text is added on a new line under the speed, and only while the speed element is
    /// active.
    /// </summary>
    protected override void ShowJumpText(string value)
    {
        if (!this.HudSpeed.IsActive())
        {
            return;
        }
        GUIText text = this.speed.Text;
        text.text += "\n" + value;
    }

    protected override void ShowSpeed(string value)
    {
        this.speed.Text.text = value;
    }

    protected override void ShowMessageText(string value)
    {
        base.ShowMessageText(value);
        this.message.Text.text = value;
        this.message.SetActive(true);
    }

    /// <summary>
    /// In extreme mode (not a replay, MINIMODE_EXTREME, not finished) the timer text is left empty.
    /// Otherwise the nickname prefix appears in every state except RACING. A null text returns
    /// before anything is cleared.
    /// </summary>
    protected override void ShowTimer(string value, bool shortPad)
    {
        GUIText text = this.playerTime.Text;
        bool extremeMode = this.RaceMode != null && !this.RaceMode.IsReplay && this.RaceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME && this.CurrentState != HudState.FINISHED;
        if (text == null)
        {
            return;
        }
        bool showName = this.CurrentState != HudState.RACING;
        text.text = string.Empty;
        if (extremeMode)
        {
            return;
        }
        if (showName)
        {
            text.text = text.text + this.PlayerNickname + ":" + ((!shortPad) ? this.longSpacing : this.shortSpacing);
        }
        text.text += value;
    }

    public override void ShowOnlineTimeText(string value)
    {
        // Online time is written into the SpeedText element.
        this.speedText.Text.text = value;
    }

    protected override void ShowCountdownText(string value)
    {
        // The countdown goes into the online-time element.
        GUIText text = this.onlineTime.Text;
        if (text)
        {
            text.text = value;
        }
    }

    protected override void EnterBeforeStarting()
    {
        base.EnterBeforeStarting();
        bool isReplay = State.ar<ModeGameRace>().IsReplay;
        this.replay.SetActive(isReplay);
        this.SetHudTexture((!(this.ActiveGhost != null)) ? this.TextureHudTimeSingle : this.TextureHudTime);
    }

    protected override void ShowCheckpointTimes(int playerTime, int ghostTime)
    {
        base.ShowCheckpointTimes(playerTime, ghostTime);
        if (this.ActiveGhost != null)
        {
            // Green only when the player is strictly ahead: 61000 against 60500 is red, and equal
            // times are also red.
            bool behind = playerTime >= ghostTime;
            this.SetHudTexture((!behind) ? this.TextureHudTimeGreen : this.TextureHudTimeRed);
        }
    }

    protected override void EnterFinished()
    {
        base.EnterFinished();
        this.cameraButton.SetActive(false);
        bool hasGhost = this.ActiveGhost != null;
        if (hasGhost)
        {
            // Compares the LL values of the snapshot's qt and the ghost with the same rule, so a
            // tie shows red.
            bool behind = this.RaceSnapshot.qt.a().LL >= this.ActiveGhost.a().LL;
            this.SetHudTexture((!behind) ? this.TextureHudTimeGreen : this.TextureHudTimeRed);
        }
        else
        {
            this.SetHudTexture(this.TextureHudTimeSingle);
        }
    }

    protected override void EnterFocus()
    {
        base.EnterFocus();
        this.SetHudTexture(this.TextureHudTimeSingle);
    }

    protected override void EnterPreCheckpoint(int checkpoint)
    {
        base.EnterPreCheckpoint(checkpoint);
        this.SetHudTexture((!(this.ActiveGhost != null)) ? this.TextureHudTimeSingle : this.TextureHudTime);
    }

    protected override void EnterRacing()
    {
        base.EnterRacing();
        this.SetHudTexture(this.TextureHudRacing);
    }

    protected override void EnterStarting()
    {
        base.EnterStarting();
        bool extremeMode = this.RaceMode != null && !this.RaceMode.IsReplay && this.RaceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME;
        // The camera button is hidden during live extreme-mode races and shown otherwise,
        // including in replays.
        this.cameraButton.SetActive(!extremeMode);
        this.SetHudTexture((!(this.ActiveGhost != null)) ? this.TextureHudTimeSingle : this.TextureHudTime);
    }

    protected override void UpdateJump()
    {
        if (!this.HudSpeed.IsActive())
        {
            return;
        }
        base.UpdateJump();
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        // previousState is not updated while the HUD is hidden, so a STARTING frame before hiding
        // still triggers the ad on the first shown RACING frame.
        if (!IsHudShown)
            return;

        if (Application.isEditor)
        {
            UpdateLayout();
        }
        if (this.previousState == Hud.HudState.STARTING && this.CurrentState == Hud.HudState.RACING)
        {
            State.ar<StateIga>().ShowAd(0);
        }
        this.previousState = this.CurrentState;
    }

    public MobileHud.TouchTarget CheckFinished()
    {
        // Paused races report None. A click inside a rectangle returns before replayButtons.Update
        // runs that frame, and replay mode needs replayButtons from the replay branch of
        // OnRaceEvent.
        if (!this.RaceMode.IsPaused)
        {
            if (Input.GetMouseButtonDown(0))
            {
                // The camera button takes precedence, but only while it is active; its area (left
                // 20% of the width) does not overlap the right panel (right half).
                if (this.cameraButton.IsActive() && this.cameraButtonRect.Contains(this.RootNode.MousePosition))
                {
                    return MobileHud.TouchTarget.CameraButton;
                }
                if (this.rightPanelRect.Contains(this.RootNode.MousePosition))
                {
                    return MobileHud.TouchTarget.RightPanel;
                }
            }
            if (this.RaceMode.IsReplay)
            {
                this.replayButtons.Update();
                if (this.replayButtons.mg)
                {
                    return MobileHud.TouchTarget.ReplayNext;
                }
                if (this.replayButtons.mH)
                {
                    return MobileHud.TouchTarget.ReplayPrevious;
                }
            }
        }
        return MobileHud.TouchTarget.None;
    }

    public void UpdateLayout()
    {
        // For example, a 1920x1080 screen gives scaleX 2.0 and scaleY 1.6875. The same screen
        // gives bit-identical ratios, so the exact comparison below exits early.
        float newScaleX = (float)Screen.width / 960f;
        float newScaleY = (float)Screen.height / 640f;
        if (this.scaleX == newScaleX && this.scaleY == newScaleY)
        {
            return;
        }
        this.scaleX = newScaleX;
        this.scaleY = newScaleY;
        this.rightPanelRect = new Rect((float)Screen.width * 0.5f, (float)Screen.height * 0.8f, (float)Screen.width * 0.5f, (float)Screen.height * 0.2f);
        this.cameraButtonRect = new Rect(0f, (float)Screen.height * 0.8f, (float)Screen.width * 0.2f, (float)Screen.height * 0.2f);
        // ghostTime and speedText are not resized here; their font sizes are set in
        // ApplyFontSizes.
        this.playerTime.Resize(this.scaleX, this.scaleY);
        this.speed.Resize(this.scaleX, this.scaleY);
        this.onlineTime.Resize(this.scaleX, this.scaleY);
        this.cameraButton.Resize(this.scaleX, this.scaleY);
        this.replay.Resize(this.scaleX, this.scaleY);
        this.speedAd.Resize(this.scaleX, this.scaleY);
        this.message.Resize(this.scaleX, this.scaleY);
        if (this.InputViewComponent != null)
        {
            this.InputViewComponent.A(this.scaleX, this.scaleY);
        }
        // Outside the editor, fonts are applied only once, from Init.
        if (Application.isEditor)
        {
            this.ApplyFontSizes();
        }
    }

    public void ApplyFontSizes()
    {
        // Captured once from the speed text, so later calls always scale from the starting
        // spacing.
        if (this.baseLineSpacing < 0f)
        {
            this.baseLineSpacing = this.speed.Text.lineSpacing; //original line spacing
        }
        int fontSize = 18;
        // The size is truncated: at scaleX 2 it is 36, and at scaleX 0.8 it is 14, from 14.4.
        int scaledSize = (int)((float)fontSize * this.scaleX);
        int speedSize = (int)((float)fontSize * this.scaleX); //speedometer
        this.playerTime.Text.fontSize = scaledSize;
        this.ghostTime.Text.fontSize = scaledSize;
        this.onlineTime.Text.fontSize = scaledSize;
        this.message.Text.fontSize = scaledSize;
        this.speed.Text.fontSize = speedSize;

        float max = (this.scaleX < 1f) ? this.scaleX : 1f; //maintain font size up to 1.0 resolution
        int speedTextSize = (int)((float)fontSize * max);
        this.speedText.Text.fontSize = speedTextSize;
        // The total is base times (1 - scaleX + scaleY): with a base of 1, scaleX 2 and scaleY
        // 1.6875, the result is 1 - 1 + 0.6875 = 0.6875.
        float delta = this.baseLineSpacing * (this.scaleX - 1f) * -1f;
        float delta2 = (this.baseLineSpacing) * (this.scaleY - 1f);
        this.speed.Text.lineSpacing = this.baseLineSpacing + delta + delta2;
    }

    private void SetHudTexture(Texture2D texture)
    {
        // Does nothing when the player-time element has no image, or when the G check returns
        // true. The extreme texture overrides the requested one except after finishing.
        if (this.playerTime.ImageTexture != null && !global::Client.Logger.G())
        {
            bool extremeMode = this.RaceMode != null && !this.RaceMode.IsReplay && this.RaceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME && this.CurrentState != Hud.HudState.FINISHED;
            if (extremeMode)
            {
                this.playerTime.ImageTexture.texture = this.TextureHudExtreme;
            }
            else
            {
                this.playerTime.ImageTexture.texture = texture;
            }
        }
    }

    /// <summary>
    /// Wraps one named scene object together with its child text, its child image and that image's
    /// starting inset.
    /// </summary>
    public class HudElement : Hud.HudElement
    {
        public GUITexture ImageTexture;
        public Rect BaseInset;
        public string ObjectName;
        public GameObject HudObject;
        public GUIText Text;

        public HudElement(string name)
        {
            this.ObjectName = name;
            this.HudObject = GameObject.Find(name);
            if (this.HudObject != null)
            {
                this.Text = this.HudObject.GetComponentInChildren<GUIText>();
                this.ImageTexture = this.HudObject.GetComponentInChildren<GUITexture>();
                if (this.ImageTexture != null)
                {
                    // Resize always scales from this captured inset, so repeated resizes do not
                    // compound.
                    this.BaseInset = this.ImageTexture.pixelInset;
                }
            }
        }

        public override bool IsActive()
        {
            return this.HudObject.activeSelf;
        }

        public override void SetActive(bool active)
        {
            this.HudObject.SetActive(active);
        }

        /// <summary>
        /// The default inset (-w, -h) places the image to the left of and below its anchor. Anchors
        /// at x 0.5 are centered horizontally, below the anchor when y is nonzero and above it at y
        /// 0. Anchors at x 0 extend to the right. For example, a 100x50 base at scale 2 by 1.5,
        /// anchored at (0.5, 0.9), becomes Rect(-100, -75, 200, 75).
        /// </summary>
        public void Resize(float scaleX, float scaleY)
        {
            if (this.ImageTexture != null)
            {
                float width = this.BaseInset.width * scaleX;
                float height = this.BaseInset.height * scaleY;
                this.ImageTexture.pixelInset = new Rect(-width, -height, width, height);
                if (this.ImageTexture.transform.position.x == 0.5f)
                {
                    float y = (this.ImageTexture.transform.position.y != 0f) ? (-height) : 0f;
                    this.ImageTexture.pixelInset = new Rect(-width * 0.5f, y, width, height);
                }
                else if (this.ImageTexture.transform.position.x == 0f)
                {
                    this.ImageTexture.pixelInset = new Rect(0f, -height, width, height);
                }
            }
        }
    }

    /// <summary>
    /// Results returned by CheckFinished for the touch seen in the current frame.
    /// </summary>
    public enum TouchTarget
    {
        None,
        RightPanel,
        CameraButton,
        ReplayNext,
        ReplayPrevious
    }
}
