using System.Collections.Generic;
using App.Ui;
using Controls;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Controls.Events;
using Magic.Gui.Unity.Reader;
using Magic.Platform.State;
using UnityEngine;

/// <summary>
/// A state that shows the car controls for race (Sixaxis and Touch only). 
/// Allows motion controls calibration (Sixaxis Only).
/// </summary>
public class StateGameMobileRaceControls : State
{
    public Canvas CanvasCamTilt;
    public Canvas CanvasContent;
    public Canvas CanvasSensitivity;
    public Canvas CanvasSwipe;
    public Canvas CanvasSwipeContent;
    public SwipeUnit CurrentSwipeUnit;
    public Slider SliderSensitivity;
    public Image ImageDots;
    public Canvas CanvasDots;
    public i.GhostToggleControl mButtonCamTilt;
    private bool camTilt;
    private bool reversing;
    private float slideProgress;
    private float slideTarget;
    private ModeGameRace raceMode;
    private XmlDictionary<string> controls;
    private float tilt;
    private bool animateImage;
    private SwipeController swipe;
    private List<SwipeUnit> swipeUnits;
    private float lastTime;
    private bool onlineSaved;
    private App.Automation.LiveRaceControls liveControls;
    private const float SlideDuration = 0.3f;
    private const float MaxTiltAngle = 20f;
    private const float TiltPeriod = 0.8f;

    public bool CamTilt
    {
        get
        {
            return this.camTilt;
        }
    }

    public List<SwipeUnit> SwipeUnits
    {
        get { return this.swipeUnits; }
    }

    /// <summary>
    /// When unload the state, save the info.
    /// </summary>
    public override void ExitControls()
    {
        //save controls information
        if (this.raceMode.LiveControls != null)
        {

            // Saving happens only while live controls exist; a change also rebuilds the HUD view
            // and broadcasts ControlsChangedSignal.
            bool save = liveControls.SaveSettings(); //return true if there was new values
            if (save)
            {
                //update the current control scheme
                State.ar<Hud>().OnRaceEvent(liveControls.ResetSending());
                //notify the change
                ControlNode.A(new ControlsChangedSignal(), true);
            }

            //online control settings
            if (this.onlineSaved)
            {
                // The online flag is set only when it was set on entry, and becomes false when
                // this visit changed something.
                this.controls.OnlineSaved = !save;
            }
        }
        // The list is dropped on exit; SwipeUnits is null until EnterControls builds it again.
        swipeUnits.Clear();
        swipeUnits = null;
        base.ExitControls();
    }

    /// <summary>
    /// Initial setup.
    /// </summary>
    public override void EnterControls()
    {
        base.EnterControls();
        this.raceMode = State.ar<ModeGameRace>();
        this.liveControls = this.raceMode.LiveControls as App.Automation.LiveRaceControls;
        this.controls = State.ar<ProfileManager>().CurrentProfile.Controls;

        //load menu screen
        this.onlineSaved = (this.controls.OnlineSaved.a()) ? this.controls.OnlineSaved.C() : false; //load default, if needed
        this.A(GuiReader.A(this, "StateGameRaceControls", null));
        // Swipe positions are laid out when the root control reports its layout, not during setup.
        this.RootControl.LayoutChanged = RefreshSwipeLayout;

        //camera tilt
        this.mButtonCamTilt = new i.GhostToggleControl(this.CanvasCamTilt, OnCamTiltClicked);
        // Tilt-only panels start hidden and are shown once the current scheme is known.
        this.CanvasSensitivity.Visible = this.CanvasCamTilt.Visible = false;
        this.slideProgress = 0f;

        //list the control schemes
        this.BuildSwipeUnits();

        //input
        swipe = new SwipeController(this.CanvasSwipe, i.AppServices.iB.aYi, SwipeController.SwipeMode.Paged);
        swipe.axS = OnSwipeChange;
        swipe.axr = OnTap;

        this.reversing = false;
        this.tilt = 0.5f;
        this.lastTime = -1f;

        //load from the profile
        this.camTilt = liveControls.CameraTilt();
        this.mButtonCamTilt.B(camTilt);
        this.SliderSensitivity.OnSliderChangedHandler = SliderSensitivitySlip;
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        //handle input
        if (swipe != null && this.CanvasContent != null &&
            this.CanvasContent.Visible && !this.IsDisabledByModalState)
        {
            swipe.Update();
        }

        //prepare the faded effect
        if (lastTime < 0f)
        {
            lastTime = global::Client.Logger.GetTime();
        }
        float deltaTime = global::Client.Logger.GetTime() - lastTime;
        lastTime = global::Client.Logger.GetTime();

        //apply animations
        Update_ControlImages(deltaTime);
        Update_CamTilt(deltaTime);
    }

    /// <summary>
    /// Setup what should be shown.
    /// </summary>
    protected void RefreshSwipeLayout()
    {
        SwipeUnit info = this.SwipeUnits[0];

        //list all items
        for (int i = 0; i < this.SwipeUnits.Count; i++)
        {
            SwipeUnit unit = this.SwipeUnits[i];
            //move content by the default width! Avoid channaging the original prefab
            unit.Canvas.C(i * unit.Canvas.LocalRect.width); 
            // The selected scheme's page is found by its index in the live list, so both lists
            // must keep the same order.
            if (i == liveControls.CurrentSchemeIndex()) //if current control scheme
            {
                info = this.SwipeUnits[i];
            }
        }

        //center indicator
        float custXbank = this.ImageDots.LocalRect.width * (1f - this.ImageDots.UvRect.width) * 0.5f;
        this.CanvasDots.C(this.CanvasDots.LocalRect.xMin + custXbank);

        swipe.A();

        //update settings
        bool flag = info.Scheme is AccelerometerSteering;
        this.CanvasSensitivity.Visible = this.CanvasCamTilt.Visible = flag;

        //translation animation centered (for hints) or not
        this.slideProgress = flag ? 1 : 0;

        //move the control container first
        swipe.a(info.Canvas);
        Update_CurrentSwipeUnit();
    }

    /// <summary>
    /// Shows the faded controll hint if the control supports hints.
    /// </summary>
    /// <param name="dt"></param>
    private void Update_ControlImages(float dt)
    {
        if (this.animateImage)
        {
            //how fast the image turn around (in seconds)
            if (this.tilt == +1 || this.tilt == -1)
                this.reversing = !reversing;

            float next = this.tilt + (dt / StateGameMobileRaceControls.TiltPeriod) * (this.reversing ? -1 : +1);
            this.tilt = Mathf.Clamp(next, -1, +1);
            this.CurrentSwipeUnit.Image.a(this.tilt * StateGameMobileRaceControls.MaxTiltAngle, true);
        }
    }

    /// <summary>
    /// Animate the slider sensitivity.
    /// </summary>
    /// <param name="dt"></param>
    private void Update_CamTilt(float dt)
    {
        // Steps toward the target, 0 hidden and 1 shown, so a full slide takes 0.3 seconds.
        bool editing = this.slideTarget != this.slideProgress;
        if (editing)
        {
            int direction = this.slideTarget > this.slideProgress ? 1 : -1; //center or bottom
            float scale = this.slideProgress + (dt / StateGameMobileRaceControls.SlideDuration) * direction;
            this.slideProgress = Mathf.Clamp(scale, 0, 1);

            this.mButtonCamTilt.A(this.slideProgress);
            this.Update_Control(this.CanvasSensitivity, this.slideProgress);
        }
    }

    private void ToggleCamTilt()
    {
        //camera tilt only applies to accelerometer controls
        SwipeUnit unit = this.CurrentSwipeUnit;
        if (unit.Scheme is AccelerometerSteering)
        {
            //state change
            this.camTilt = !this.camTilt;

            //changed
            Update_CurrentSwipeUnit();
        }
    }

    private void OnTap(Control control, Vector2 point)
    {
        // Any tap on a control sends the link request.
        if (control != null) {
            Api.Requests.StateLinkA link = new Api.Requests.StateLinkA();
            ControlNode.A(link, true);
            return;
        }
    }

    private void OnSwipeChange(int id, int previous)
    {
        // The current unit is set even when the page did not change, so the first callback still
        // fills it.
        CurrentSwipeUnit = this.SwipeUnits[id];

        if (id == previous)
            return;

        Update_CurrentSwipeUnit();
    }

    private void Update_SliderSensitivity()
    {
        SwipeUnit ctrlUnit = this.CurrentSwipeUnit;
        if (ctrlUnit.Scheme is AccelerometerSteering)
           (ctrlUnit.Scheme as AccelerometerSteering).Sensitivity = SliderSensitivity.Value;
    }

    /// <summary>
    /// Fill the list with available control buttons.
    /// </summary>
    private void BuildSwipeUnits()
    {
        this.swipeUnits = new List<SwipeUnit>();
        Control rootControl = this.RootControl;
        Canvas canvasControlPrefab = rootControl.GetControlById<Canvas>("CanvasControl");
        canvasControlPrefab.Visible = false; //cleanup the prefab

        //for each available control scheme, downloads the texture
        foreach (DriveControls item in this.liveControls.Schemes())
        {
            //replicate the prefab
            Canvas l = canvasControlPrefab.b(true) as Canvas;
            this.CanvasSwipeContent.AddChild(l);
            l.Visible = true;
            l.a("Content"+item.controlName); //identifies the item

            //get the control
            Image imageCtrlPreview = l.GetControlById<Image>("ImageControls");

            //downloads the preview picture
            imageCtrlPreview.A(AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Scheme_" + item.controlName + ".png", true) as Texture2D);

            //store the information
            SwipeUnit s;
            s = default(SwipeUnit);
            // Each page edits a clone, so slider changes reach the live scheme only through
            // SaveSettings.
            s.Scheme = (DriveControls)item.Clone();
            s.SchemeName = item.controlName;
            s.Canvas = l;
            s.Canvas.Visible = true;
            s.Image = imageCtrlPreview;
            SwipeUnits.Add(s);
        }

        //setup the dotted progress indicator
        Rect custom = ImageDots.UvRect;
        // The dots take 10% of the width per scheme, capped at full width from 10 schemes on; five
        // schemes give 0.5.
        custom.width = Mathf.Clamp01(swipeUnits.Count * 0.1f);
        ImageDots.A(custom);
    }

    /// <summary>
    /// Currently the anidation shows Transparent->Opaque
    /// </summary>
    private void Update_Control(Control r, float p)
    {
        // Applies the fade value to the control and all its children; at 0 they are also hidden.
        r.Color.a = p; //will show transparent
        r.Visible = p > 0;
        foreach (Control control in r.Childs)
        {
            Update_Control(control, p);
        }
    }

    private void Update_CurrentSwipeUnit()
    {
        DriveControls scheme = this.CurrentSwipeUnit.Scheme;

        //translation animation centered (for hints) or not
        this.slideTarget = scheme is AccelerometerSteering ? 1 : 0;

        //update settings
        if (scheme is AccelerometerSteering)
        {
            // The slider starts from the clone's AutoAccelerate value.
            SliderSensitivity.Value = (scheme as AccelerometerSteering).AutoAccelerate;
            this.animateImage = true;
        }else{
            animateImage = false;
            CurrentSwipeUnit.Image.a(0,true);
        }
    }

    private void OnCamTiltClicked() { ToggleCamTilt(); }

    private void SliderSensitivitySlip(Slider r) { Update_SliderSensitivity(); }

    public class ControlsChangedSignal
    {
    }

    public struct SwipeUnit
    {
        public Canvas Canvas;
        public string SchemeName;
        public Image Image;
        public int Index;
        public DriveControls Scheme;
    }
}
