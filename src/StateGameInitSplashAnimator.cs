/*
 * Shows a fixed list of splash images in turn over a black backdrop, each fading in, holding and
 * fading out, and then leaves the state. UpdateOrdered advances the timer and fade level and moves
 * on to the next image, while UpdateDraw loads and draws the current one. A click or the end of
 * the list leaves the state and sends a state message. LoadSplashTexture reads images from
 * Resources outside the editor and, in the editor, from the selected package's file mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// StateGameInitSplashAnimator class.
/// </summary>
public class StateGameInitSplashAnimator : State {
    // Constants:

    private const float fadeIn = 0.7f;
    private const float show = 1.6f;
    public static Texture2D LoadSplashTexture(string target) {
        if (!UnityEngine.Application.isEditor) {
            // Resources paths omit the extension, so Splash01.png loads Splash01.
            return Resources.Load(trimExtension(target)) as Texture2D;
        }

        var packageName = Client.Logger.GetApplicationArgs().BsSelectedPackage;
        var package = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionPackages>().GetPackageTemplate(
                Client.Logger.CurrentBuildTarget,
                packageName);

        string path = "Assets/Resources/" + target;
        if(package.Preprocessing != null 
            && package.Preprocessing.FileMappings != null) {
                // Takes the first mapping whose target is the Resources path and whose platforms
                // are absent or include the current build target; no match returns null.
                var map = package.Preprocessing.FileMappings.Where(t =>
                    t.Target.Equals(path) && (t.Platforms == null || Client.ArrayExtensions.ContainsTarget(t.Platforms, Client.Logger.CurrentBuildTarget))).Select(s=>s.Source).FirstOrDefault();
                if(map != null) {
                    return F.PathUtility.Import(map) as Texture2D;
                }
        }
        return null;
    }

    // Attributes:
    
    private int index;
    private int displayRegionHeight;
    private int displayRegionWidth;
    private float fadeLevel;
    private float nowTimer;
    private float showTimer;
    private Texture2D tex;
    private Texture2D black;
    private Rect texFrame;
    private Color prevColor;

    private readonly List<string> JackpotSplash = new List<string> {
        "Splash01.png",
        "Splash02.png",
    };

    // Public:

    public StateGameInitSplashAnimator() { }

    public override void OnLeave() {
        GUI.color = prevColor;
        base.OnLeave();
    }

    public override void Start() {
        base.Start();

        prevColor = GUI.color;
        resetAnimation();

        black = new Texture2D(1, 1);
        black.SetPixels(new[] {Color.black});
        black.filterMode = FilterMode.Point;
        black.Apply(false, true);

        // if we are coming from a different application (on GP except edition app) we do not 
        // show the splash anymore.
        if(Client.Logger.IsNewlySelectedEdition) {
            Leave();
        }
    }

    public override void UpdateDraw() {
        base.UpdateDraw();
        updateDisplayDimensions();

        texFrame = new Rect(0, 0, displayRegionWidth, displayRegionHeight);

        GUI.DrawTexture(texFrame, black,
                                  ScaleMode.ScaleAndCrop);

        //Spawns next tex         
        if(tex == null && JackpotSplash.Count > index) {
            // A texture that fails to load stays null and is requested again on each frame, so
            // only black shows until the timer moves to the next index; once the index passes the
            // end, the next branch leaves the state.
            tex = LoadSplashTexture(JackpotSplash[index]);
        }
        else if(JackpotSplash.Count == index || tex == null) {
            // skip only if no last tex
            Click();
            return;
        }
        else {
            // Multiplying white by fadeLevel scales alpha too, so the image fades against the
            // black backdrop.
            GUI.color = Color.white * fadeLevel;
            GUI.DrawTexture(texFrame, tex, ScaleMode.ScaleAndCrop);
        }

        if(Input.GetMouseButtonDown(0)) {
            Click();
        }
    }

    public override void UpdateOrdered() {
        base.UpdateOrdered();

        // change tex when we have exeeded the timer!
        if(nowTimer > showTimer && fadeLevel <= 0.0f) {
            tex = null;
            ++index;
            resetAnimation();
        }

        nowTimer += Time.deltaTime;
		// Each image fades in over 0 to 0.7 s, stays at full level until 2.3 s, then fades out to
		// 0 at showTimer 3.0; at 2.65 s the level is 0.5.
		if(nowTimer < fadeIn)
            fadeLevel = Math.Min(nowTimer / fadeIn , 1.0f);
        else if(nowTimer > show + fadeIn) {
            fadeLevel = Math.Max((showTimer - nowTimer) / fadeIn , 0.0f);
        }
        else {
            fadeLevel = 1.0f;
        }
    }

    // Private:
    private void resetAnimation() {
        nowTimer = 0;
        showTimer = 3.0f;
        fadeLevel = 0.0f;
    }

    private void Click() {
        Leave();
        OnStateMsg(this);
    }

    private static string trimExtension(string path) {
        int index = path.LastIndexOf('.');
        // The index > 0 test leaves names unchanged when their only dot is the first character or
        // when they have no dot.
        return index > 0 ? path.Remove(index) : path;
    }
    private void updateDisplayDimensions() {
        int width = 0;
        int height= 0;
        // Non-mobile platforms use ScreenManager sizes; a zero value, and every mobile platform,
        // falls back to Screen.
        if(!Client.Logger.IsMobilePlatform) {
            width = ScreenManager.WidthScaled;
            height = ScreenManager.Height;
        }

        if(width==0)
            width = Screen.width;
        if(height==0)
            height = Screen.height;

        if(width != displayRegionWidth || height != displayRegionHeight) {
            displayRegionWidth = width;
            displayRegionHeight = height;
        }
    }
}
