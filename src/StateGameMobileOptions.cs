/*
 * Options screen with two swipeable pages. The first, game settings, covers language, music,
 * ambience, vibration and graphics effects and writes them into the user config. The second,
 * control settings, steps through cloned driving schemes and shows a texture, a camera-tilt toggle
 * and a sensitivity slider. OnEnter gathers the config, profile controls and live race controls,
 * builds the toggles and loads the schemes; OnLateEnable rebuilds the page list and swipe
 * controller, and LayoutChanged re-runs LayoutPages. Each UpdateOrdered feeds the swipe and
 * advances the tilt preview and camera-tilt fade from one shared time delta.
 */
using System;
using System.Collections.Generic;
using App.Automation;
using App.Ui;
using BuildConfiguration;
using Client;
using Controls;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using i;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Logger = Client.Logger;

public class StateGameMobileOptions : StateGameOptions
{
	/// <summary>
	/// Empty message broadcast by OnExit when liveControls.SaveSettings returns true.
	/// </summary>
	public class OptionsCloseRequest
	{
	}
	/// <summary>
	/// Holds the group for List.Find; an entry matches when its Id equals the enum name, e.g.
	/// "MUSIC".
	/// </summary>
	private sealed class SoundGroupFilter
	{
		internal SoundGroupManager.SoundGroup Group;

		internal bool MatchesGroup(SoundGroupPair o)
		{
			return o.Id == Group.ToString();
		}
	}
	/// <summary>
	/// Same match as SoundGroupFilter but on a precomputed id string, which SetSoundEnabled also
	/// uses as the Id of a new entry.
	/// </summary>
	private sealed class SoundIdFilter
	{
		internal string SoundId;

		internal bool MatchesId(SoundGroupPair o)
		{
			return o.Id == SoundId;
		}
	}
	/// <summary>
	/// As a struct this is compared field by field by List.IndexOf and Equals, which is how the
	/// copy kept in CurrentRaceControlUnit finds its list entry.
	/// </summary>
	public struct ControlUnit
	{
		public string SchemeName;

		public Texture2D Texture;

		public int Index;

		public DriveControls Unit;
	}
	public Canvas CanvasContentGameSettings;

	public Button ButtonClearConfig;

	public Button ButtonLanguage;

	public Canvas CanvasMusic;

	public Canvas CanvasSound;

	public Canvas CanvasVibration;

	public Canvas CanvasGraphicsFx;

	public Image ImageFlag;

	public Canvas CanvasControl;

	public Canvas CanvasContentControlSettings;

	public Canvas CanvasSensitivity;

	public Canvas CanvasCamTilt;

	public Button ButtonControlLeft;

	public Button ButtonControlRight;

	public Button ButtonCamTilt;

	public Slider SliderSensitivity;

	public Image ImageControls;

	public Image ImageSensitivityProgress;

	public Label LabelSensitivityValue;

	public Canvas CanvasContent;

	public Canvas CanvasSwipe;

	public Canvas CanvasSwipeContent;

	public Image ImageDots;

	public Canvas CanvasDots;

	public GhostToggleControl mButtonCamTilt;

	public ControlUnit CurrentRaceControlUnit;

	/// <summary>
	/// Pages placed side by side in the swipe canvas, game settings first, then control settings.
	/// </summary>
	private List<Canvas> contentPages = new List<Canvas>();

	private SwipeController swipe;

	private GhostToggleControl musicToggle;

	private GhostToggleControl soundToggle;

	private GhostToggleControl vibrationToggle;

	private GhostToggleControl graphicsFxToggle;

	private List<ControlUnit> raceControlUnits;

	private ModeGameRace modeGameRace;

	private LiveRaceControls liveControls;

	/// <summary>
	/// Full width of the sensitivity bar, captured in LayoutPages; a slider value of 1 maps to this
	/// width.
	/// </summary>
	private float sensitivityBarWidth;

	private XmlDictionary<string> controlSettings;

	/// <summary>
	/// Whether the profile's controls were marked online-saved on entry; OnExit touches OnlineSaved
	/// only when this is true.
	/// </summary>
	private bool controlsOnlineSaved;

	private XmlGameUserConfig userConfig;

	private string[] languages;

	/// <summary>
	/// Position of userConfig.Language in languages; RefreshGameSettings leaves it unchanged when
	/// the language is not listed.
	/// </summary>
	private int languageIndex;

	private bool lowQuality;

	private bool tiltPreviewActive;

	private const string CurrentSchemeKey = "CurrentScheme";

	/// <summary>
	/// Target opacity: 1 for accelerometer schemes and 0 otherwise; camTiltAlpha fades toward it.
	/// </summary>
	private float camTiltTarget;

	private float camTiltAlpha;

	/// <summary>
	/// Preview swing in -1..1, multiplied by 20 before it reaches the control image.
	/// </summary>
	private float tiltPreviewValue;

	/// <summary>
	/// -1 marks that no frame time has been taken yet, which gives a first-frame delta of 0.
	/// </summary>
	private float lastTime;

	private bool tiltPreviewReversed;

	private bool camTilt;

	private const float FadeDuration = 0.3f;

	private const float TiltPreviewAngle = 20f;

	private const float TiltPreviewDuration = 0.8f;

	public List<ControlUnit> RaceControlUnits
	{
		get
		{
			return raceControlUnits;
		}
	}

	public bool CamTilt
	{
		get
		{
			return camTilt;
		}
	}

	public override void OnExit()
	{
		// The config manager's aM() runs on every exit, whether or not live controls exist.
		State.ar<UserConfigManager>().aM();
		if (liveControls != null)
		{
			bool flag = liveControls.SaveSettings();
			if (flag)
			{
				if (((ControlNode)State.ar<ModeGameRace>()).au())
				{
					// During an active race the HUD receives the event returned by ResetSending.
					State.ar<Hud>().OnRaceEvent(liveControls.ResetSending());
				}
				ControlNode.A((object)new OptionsCloseRequest(), true);
			}
			if (controlsOnlineSaved)
			{
				// Example: the controls were online-saved and SaveSettings returns true, so
				// OnlineSaved becomes false; a false result keeps it true.
				controlSettings.OnlineSaved = (OptionalValue<bool>)(!flag);
			}
		}
		// The scheme list is rebuilt by LoadControlUnits on the next OnEnter.
		raceControlUnits.Clear();
		raceControlUnits = null;
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// userConfig is assigned before DetectLowQuality, which may write GraphicsFx into it.
		userConfig = (XmlGameUserConfig)(object)State.ar<UserConfigManager>().Config;
		languages = State.ar<GameArgumentsBase>().Edition.Languages;
		controlSettings = State.ar<ProfileManager>().CurrentProfile.Controls;
		controlsOnlineSaved = (controlSettings.OnlineSaved.a() ? controlSettings.OnlineSaved.C() : false);
		DetectLowQuality();
		base.A((GuiLayout)GuiReader.A((State)this, "StateGameOptions", (List<string>)null));
		RootControl.LayoutChanged = new Action(LayoutPages);
		modeGameRace = State.ar<ModeGameRace>();
		// Live controls are created on demand before being cast to LiveRaceControls.
		if (modeGameRace.LiveControls == null)
		{
			modeGameRace.EnsureLiveControls();
		}
		liveControls = modeGameRace.LiveControls as LiveRaceControls;
		ButtonLanguage.OnAction = new Action<Button>(OnLanguageClicked);
		mButtonCamTilt = new GhostToggleControl(CanvasCamTilt, OnCamTiltToggled);
		vibrationToggle = new GhostToggleControl(CanvasVibration, OnVibrationToggled);
		musicToggle = new GhostToggleControl(CanvasMusic, OnMusicToggled);
		soundToggle = new GhostToggleControl(CanvasSound, OnSoundToggled);
		// On low quality the graphics-effects row is hidden and graphicsFxToggle stays null, which
		// RefreshGameSettings checks.
		CanvasGraphicsFx.Visible = !lowQuality;
		ButtonControlLeft.OnAction = ButtonControlRight.OnAction = new Action<Button>(OnControlArrowClicked);
		if (CanvasGraphicsFx.Visible)
		{
			graphicsFxToggle = new GhostToggleControl(CanvasGraphicsFx, OnGraphicsFxToggled);
		}
		if (Logger.IsEnabled(RuntimeFlags.FeatureToggles.aic))
		{
			ButtonClearConfig.Visible = true;
			ButtonClearConfig.OnAction = new Action<Button>(OnClearConfigClicked);
		}
		CanvasSwipe.Visible = false;
		CanvasDots.Visible = false;
		swipe = null;
		// RefreshGameSettings calls into the vibration, music and sound toggles, so it must follow
		// their creation.
		RefreshGameSettings();
		camTiltTarget = 0f;
		camTiltAlpha = 0f;
		LoadControlUnits();
		tiltPreviewReversed = false;
		tiltPreviewValue = 0.5f;
		lastTime = -1f;
		// camTilt starts from the live controls' value; ToggleCamTilt flips only this field.
		camTilt = liveControls.CameraTilt();
		mButtonCamTilt.B(camTilt);
		SliderSensitivity.OnSliderChangedHandler = new Action<Slider>(OnSensitivityChanged);
	}

	protected override void OnLateEnable()
	{
		if (contentPages != null)
		{
			// Pages from an earlier enable are removed and the list rebuilt, so each settings
			// canvas appears once.
			foreach (Canvas item in contentPages)
			{
				item.Remove();
			}
		}
		contentPages = new List<Canvas>();
		base.OnLateEnable();
		CanvasContentControlSettings.Visible = true;
		CanvasContentGameSettings.Visible = true;
		contentPages.Add(CanvasContentGameSettings);
		contentPages.Add(CanvasContentControlSettings);
		if (swipe == null)
		{
			// The swipe controller is created on the first enable only and then kept.
			swipe = new SwipeController(CanvasSwipe, AppServices.iB.aYi, SwipeController.SwipeMode.Paged);
		}
		Rect dotsRect = ImageDots.UvRect;
		// Dots UV width is 0.1 per page, clamped to 1; two pages give 0.2.
		dotsRect.width = Mathf.Clamp01((float)contentPages.Count * 0.1f);
		ImageDots.A(dotsRect);
		ShowCurrentControlUnit();
		UpdateControlButtons();
		LayoutPages();
		// Both canvases take the target opacity at once; UpdateCamTiltFade later moves the
		// sensitivity canvas from camTiltAlpha.
		SetAlpha((Control)CanvasSensitivity, camTiltTarget);
		SetAlpha((Control)CanvasCamTilt, camTiltTarget);
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Swipe input is fed only while no modal state blocks this screen, the content is visible
		// and the slider does not hold the pointer, so dragging the slider does not change page.
		if (!IsDisabledByModalState && swipe != null && CanvasContent != null && CanvasContent.Visible && SliderSensitivity != null && !SliderSensitivity.HasMouse())
		{
			swipe.Update();
		}
		if (lastTime < 0f)
		{
			lastTime = Logger.GetTime();
		}
		// One delta drives both animations below.
		float num = Logger.GetTime() - lastTime;
		lastTime = Logger.GetTime();
		UpdateTiltPreview(num);
		UpdateCamTiltFade(num);
	}

	private void LayoutPages()
	{
		if (swipe == null)
		{
			return;
		}
		for (int i = 0; i < contentPages.Count; i++)
		{
			Canvas canvas = contentPages[i];
			// Page i is centred in the swipe canvas and shifted by its width plus 50. Example:
			// swipe width 800 and page width 600 give 100 for page 0 and 750 for page 1; the value
			// goes to the page's C.
			canvas.C(CanvasSwipe.LocalRect.width / 2f - canvas.LocalRect.width / 2f + (float)i * (canvas.LocalRect.width + 50f));
		}
		CanvasSwipe.Visible = true;
		// Centres the dots, shifted by half the unused UV share: width 200 and UV width 0.2 give
		// 80.
		float num = ImageDots.LocalRect.width * (1f - ImageDots.UvRect.width) * 0.5f;
		CanvasDots.C(CanvasSwipe.LocalRect.center.x - CanvasDots.LocalRect.width / 2f + num);
		CanvasDots.Visible = contentPages.Count > 1;
		swipe.A();
		swipe.a(0);
		// The bar width is read after layout, and ApplySensitivity then redraws the bar from it.
		sensitivityBarWidth = ImageSensitivityProgress.LocalRect.width;
		ApplySensitivity();
	}

	private void DetectLowQuality()
	{
		ModeGameRace.GameQuality level = ModeGameRace.GameQuality.NORMAL;
		lowQuality = false;
		int num = -1;
		XmlGameQuality xmlGameQuality = MagicGame.Quality as XmlGameQuality;
		if (xmlGameQuality != null)
		{
			level = (ModeGameRace.GameQuality)xmlGameQuality.Level;
			num = xmlGameQuality.UseLowMaterial;
		}
		// Levels 0 and 1 count as low quality by default; a UseLowMaterial of 0 or more overrides
		// that, with only 1 meaning low. Example: level 0 with UseLowMaterial 0 is not low.
		if ((int)level <= 1)
		{
			lowQuality = true;
		}
		if (num > -1)
		{
			lowQuality = num == 1;
		}
		// Low quality also forces GraphicsFx off in the config.
		if (lowQuality)
		{
			userConfig.GraphicsFx = false;
		}
	}

	private void NextLanguage()
	{
		// Advances with wrap-around: with three languages, index 2 moves to 0.
		languageIndex = ++languageIndex % languages.Length;
		userConfig.Language = languages[languageIndex];
		// After the switch the game restarts, locale defaults are broadcast and the network
		// protocol, if present, gets the new language; RefreshGameSettings then updates toggles
		// and flag.
		State.ar<MagicGame>().RestartGame();
		ControlNode.A((object)new LocaleUtility.LocaleDefaults(), true);
		if (State.ar<StateNetworkTransfer>().Protocol != null)
		{
			State.ar<StateNetworkTransfer>().Protocol.BCo = userConfig.Language;
		}
		RefreshGameSettings();
	}

	private void ToggleMusic()
	{
		SoundGroupManager.SoundGroup music = SoundGroupManager.SoundGroup.MUSIC;
		bool flag = IsSoundEnabled(music);
		flag = !flag;
		SetSoundEnabled(music, flag);
	}

	private void ToggleSound()
	{
		// The sound toggle controls the AMBIENCE group.
		SoundGroupManager.SoundGroup ambience = SoundGroupManager.SoundGroup.AMBIENCE;
		bool flag = IsSoundEnabled(ambience);
		flag = !flag;
		SetSoundEnabled(ambience, flag);
	}

	private void ClearConfig()
	{
		userConfig.UiHints = new List<UiHintPair>();
		userConfig.AcceptedLicense = false;
		userConfig.LastActivatedTracks = new List<string>();
		userConfig.LocationChosen = false;
		// Resets the listed first-run and hint fields, with MainMenuVisits at -1, then runs the
		// config manager's aM().
		userConfig.MainMenuVisits = -1;
		userConfig.SeenLoadingHints = new List<string>();
		userConfig.ShowControlHint = true;
		State.ar<UserConfigManager>().aM();
		if (State.ar<UserConfigManager>().Config == null)
		{
			Logger.Error("empty config", (UnityEngine.Object)null);
		}
	}

	private bool IsSoundEnabled(SoundGroupManager.SoundGroup o)
	{
		SoundGroupFilter filter = new SoundGroupFilter();
		filter.Group = o;
		SoundGroupPair soundGroupPair = userConfig.SoundVolumes.Find(filter.MatchesGroup);
		// A missing entry counts as enabled; otherwise only a value of exactly 1 does, so 0.5
		// reads as off.
		return (soundGroupPair != null) ? (soundGroupPair.Value == 1f) : true;
	}

	private void RefreshGameSettings()
	{
		for (int i = 0; i < languages.Length; i++)
		{
			if (userConfig.Language == languages[i])
			{
				languageIndex = i;
				break;
			}
		}
		vibrationToggle.B(userConfig.Vibration);
		musicToggle.B(IsSoundEnabled(SoundGroupManager.SoundGroup.MUSIC));
		soundToggle.B(IsSoundEnabled(SoundGroupManager.SoundGroup.AMBIENCE));
		if (graphicsFxToggle != null)
		{
			graphicsFxToggle.B(userConfig.GraphicsFx);
		}
		// The flag image path is built from a localized flag name for the current language.
		string file = Localizer.C("Flag-" + userConfig.Language);
		ImageFlag.A(AssetBundleManager.LoadAssetWithDependencies((MagicBehaviour)this, "Gui/Textures/Avatar/Flag/" + file + ".png", true) as Texture2D);
	}

	private void SetSoundEnabled(SoundGroupManager.SoundGroup o, bool p)
	{
		SoundIdFilter filter = new SoundIdFilter();
		filter.SoundId = o.ToString();
		SoundGroupPair soundGroupPair = userConfig.SoundVolumes.Find(filter.MatchesId);
		// Volumes are all-or-nothing, 1 when enabled and 0 when disabled; a missing entry is
		// appended.
		float num = p ? 1f : 0f;
		if (soundGroupPair != null)
		{
			soundGroupPair.Value = num;
		}
		else
		{
			userConfig.SoundVolumes.Add(new SoundGroupPair
			{
				Id = filter.SoundId,
				Value = num
			});
		}
		// The same volume is passed to SoundGroupManager.a for the group.
		State.ar<SoundGroupManager>().a(o, num);
	}

	private void LoadControlUnits()
	{
		raceControlUnits = new List<ControlUnit>();
		string text = string.Empty;
		// With none stored yet, the scheme the live controls use is the current one.
		if (!controlSettings.TryGetValue("CurrentScheme", out text))
		{
			text = liveControls.ResetSending().controlName;
		}
		foreach (DriveControls item in liveControls.Schemes())
		{
			ControlUnit unit = default(ControlUnit);
			// Each scheme is cloned, so sensitivity changes made here land on the copies in
			// raceControlUnits rather than on the live schemes.
			unit.Unit = (DriveControls)item.Clone();
			unit.SchemeName = item.controlName;
			unit.Texture = (AssetBundleManager.LoadAssetWithDependencies((MagicBehaviour)this, "Gui/Textures/Scheme_" + item.controlName + ".png", true) as Texture2D);
			// If no scheme name matches, CurrentRaceControlUnit keeps its earlier value and
			// IndexOf later returns -1.
			if (item.controlName.Equals(text))
			{
				CurrentRaceControlUnit = unit;
			}
			raceControlUnits.Add(unit);
		}
	}

	private void SwitchControlUnit(Button o)
	{
		ControlUnit unit = CurrentRaceControlUnit;
		if (o == ButtonControlLeft)
		{
			// The index is clamped to the list bounds, so an arrow at either end picks the same
			// unit and nothing changes. Example: three units at index 0, left stays at 0, right
			// moves to 1; an index of -1 makes both arrows pick index 0.
			unit = raceControlUnits[Mathf.Clamp(raceControlUnits.IndexOf(CurrentRaceControlUnit) - 1, 0, raceControlUnits.Count - 1)];
		}
		else if (o == ButtonControlRight)
		{
			unit = raceControlUnits[Mathf.Clamp(raceControlUnits.IndexOf(CurrentRaceControlUnit) + 1, 0, raceControlUnits.Count - 1)];
		}
		if (!unit.Equals(CurrentRaceControlUnit))
		{
			CurrentRaceControlUnit = unit;
			ShowCurrentControlUnit();
			ApplySensitivity();
			UpdateControlButtons();
		}
	}

	private void UpdateControlButtons()
	{
		((Control)ButtonControlLeft).SetEnabled(true);
		((Control)ButtonControlRight).SetEnabled(true);
		// The else-if disables at most one arrow per call; with a single unit only the left arrow
		// is disabled.
		if (raceControlUnits.IndexOf(CurrentRaceControlUnit) == 0)
		{
			((Control)ButtonControlLeft).SetEnabled(false);
		}
		else if (raceControlUnits.IndexOf(CurrentRaceControlUnit) == raceControlUnits.Count - 1)
		{
			((Control)ButtonControlRight).SetEnabled(false);
		}
	}

	private void ShowCurrentControlUnit()
	{
		DriveControls unit = CurrentRaceControlUnit.Unit;
		ImageControls.A(CurrentRaceControlUnit.Texture);
		// Only accelerometer steering shows the tilt options and the swinging preview; other
		// schemes stop the preview and pass 0 to the same ImageControls.a call it drives.
		camTiltTarget = ((unit is AccelerometerSteering) ? 1 : 0);
		if (unit is AccelerometerSteering)
		{
			// The slider is loaded from the scheme's AutoAccelerate.
			SliderSensitivity.Value = (unit as AccelerometerSteering).AutoAccelerate;
			tiltPreviewActive = true;
		}
		else
		{
			tiltPreviewActive = false;
			ImageControls.a(0f, true);
		}
	}

	private void ToggleCamTilt()
	{
		if (CurrentRaceControlUnit.Unit is AccelerometerSteering)
		{
			// camTilt flips only for accelerometer schemes; CamTilt exposes it.
			camTilt = !camTilt;
			ShowCurrentControlUnit();
		}
	}

	private void UpdateTiltPreview(float p)
	{
		if (tiltPreviewActive)
		{
			// At either clamp end the direction flips, which gives a back-and-forth swing.
			if (tiltPreviewValue == 1f || tiltPreviewValue == -1f)
			{
				tiltPreviewReversed = !tiltPreviewReversed;
			}
			// The value moves by delta/0.8, so a full sweep from -1 to 1 takes 1.6 time units, and
			// from the start value 0.5 it reaches 1 after 0.4; the image gets value times 20, from
			// -20 to 20.
			float num = tiltPreviewValue + p / 0.8f * (float)(tiltPreviewReversed ? (-1) : 1);
			tiltPreviewValue = Mathf.Clamp(num, -1f, 1f);
			ImageControls.a(tiltPreviewValue * 20f, true);
		}
	}

	private void UpdateCamTiltFade(float p)
	{
		bool flag = camTiltTarget != camTiltAlpha;
		if (flag)
		{
			// Alpha moves toward the target at 1/0.3 per time unit: a 0.1 delta changes it by
			// about 0.33, and clamping to 0..1 makes it land exactly on 0 or 1.
			int num = (!(camTiltTarget > camTiltAlpha)) ? (-1) : 1;
			float num2 = camTiltAlpha + p / 0.3f * (float)num;
			camTiltAlpha = Mathf.Clamp(num2, 0f, 1f);
			mButtonCamTilt.A(camTiltAlpha);
			SetAlpha((Control)CanvasSensitivity, camTiltAlpha);
		}
	}

	private void SetAlpha(Control p, float q)
	{
		p.Color.a = q;
		// Zero alpha also hides the control, and the recursion gives every descendant the same
		// alpha and visibility.
		p.Visible = (q > 0f);
		foreach (Control item in p.Childs)
		{
			SetAlpha(item, q);
		}
	}

	private void UpdateSensitivityDisplay()
	{
		if (CurrentRaceControlUnit.Unit is AccelerometerSteering)
		{
			// The bar width scales with the slider value, and the label shows that value as a
			// rounded percentage: 0.456 gives 46.
			ImageSensitivityProgress.b(sensitivityBarWidth * SliderSensitivity.Value);
			LabelSensitivityValue.A(Mathf.RoundToInt(SliderSensitivity.Value * 100f).ToString());
		}
	}

	private void ApplySensitivity()
	{
		if (CurrentRaceControlUnit.Unit is AccelerometerSteering)
		{
			(CurrentRaceControlUnit.Unit as AccelerometerSteering).Sensitivity = SliderSensitivity.Value;
			UpdateSensitivityDisplay();
		}
	}

	private void OnLanguageClicked(Button o)
	{
		NextLanguage();
	}

	private void OnCamTiltToggled()
	{
		ToggleCamTilt();
	}

	private void OnVibrationToggled()
	{
		userConfig.Vibration = !userConfig.Vibration;
	}

	private void OnMusicToggled()
	{
		ToggleMusic();
	}

	private void OnSoundToggled()
	{
		ToggleSound();
	}

	private void OnControlArrowClicked(Button o)
	{
		SwitchControlUnit(o);
	}

	private void OnGraphicsFxToggled()
	{
		userConfig.GraphicsFx = !userConfig.GraphicsFx;
	}

	private void OnClearConfigClicked(Button o)
	{
		ClearConfig();
	}

	private void OnSensitivityChanged(Slider o)
	{
		ApplySensitivity();
	}
}
