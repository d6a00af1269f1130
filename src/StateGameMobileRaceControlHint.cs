using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Platform.State;
using UnityEngine;

/// <summary>
/// A state that shows the user a hint image of the current control scheme.
/// The image only swings for an accelerometer control scheme.
/// </summary>
public class StateGameMobileRaceControlHint : State
{
    public Canvas CanvasControls;
    public Image ImageControls;
    private const float MaxTiltAngle = 20f;
    private const float TiltPeriod = 0.8f;
    private float tilt;
    private bool reversing;
    private bool animate;
    private float lastTime;

    /// <summary>
    /// The hint starts at tilt 0.5 so it begins mid-swing.
    /// </summary>
    public override void InitializeHint()
    {
        base.InitializeHint();
        this.reversing = false;
        this.tilt = 0.5f;
        this.lastTime = -1f;

        //load menu screen
        this.A(GuiReader.A(this, "StateGameRaceControlHint", null));

        //update the background image to match the current control scheme
        ModeGameRace modeGameRace = State.ar<ModeGameRace>();
        XmlGameUserConfig userConfig = (XmlGameUserConfig)(State.ar<UserConfigManager>().Config);

        //change the texture
        if (userConfig.ShowControlHint && modeGameRace.LiveControls != null)
        {
            global::Controls.DriveControls name = (modeGameRace.LiveControls as App.Automation.LiveRaceControls).ResetSending();
            // The texture name comes from the scheme name, so each scheme needs a matching
            // "Scheme_<name>.png".
            Texture2D texIfa = AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Scheme_" + name.controlName + ".png", true) as Texture2D;
            this.ImageControls.A(texIfa);

            //add fade effect (or not)
            if (name is global::Controls.AccelerometerSteering) {
                //faded
                animate = true;
            } else {
                //turn off
                animate = false;
                // Non-tilt schemes show the image upright and still.
                ImageControls.a(0,true);
            }

        }
        else
        {
            // With the hint turned off, or no live controls, the whole hint canvas is hidden.
            this.CanvasControls.Visible = false;
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        //prepare the faded effect
        if (lastTime < 0f) {
            // The first frame uses a zero time step so the swing does not jump.
            lastTime = global::Client.Logger.GetTime();
        }
        float deltaTime = global::Client.Logger.GetTime() - lastTime;
        lastTime = global::Client.Logger.GetTime();

        //update control image
        if (animate) {

            //how fast the image turn around (in seconds)
            if (this.tilt == +1 || this.tilt == -1)
                this.reversing = !reversing;

            // One pass from -1 to +1 takes 2 x 0.8 = 1.6 seconds; the angle swings between -20 and
            // +20 degrees.
            float next = this.tilt + (deltaTime / StateGameMobileRaceControlHint.TiltPeriod) * (this.reversing ? -1 : +1);
            this.tilt = Mathf.Clamp(next,-1,+1);
            this.ImageControls.a(this.tilt * StateGameMobileRaceControlHint.MaxTiltAngle, true);
        }                               
    }
}
