/*
 * Runs an avatar customization screen. A coroutine loads the GUI, the skier scene and a parked
 * clone of the skier model step by step while a spinner shows progress, then builds one descriptor
 * per avatar feature. Each descriptor ties together an open button, the canvases it shows, and
 * delegates that apply, randomize and close. Opening a feature fills paged grids of AvatarItem
 * cells cloned from a template canvas, and tapping a cell calls the descriptor's SwitchTo, which
 * writes CurrentAvatar and arms SaveCountdown. Once the model is ready, SetupSkierRendering
 * commits pending edits to the model and saves when the state key has changed; SavedAvatar holds
 * the values restored on cancel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Control = Magic.Gui.Unity.Controls.Control;
using Label = Magic.Gui.Unity.Controls.Label;
using Object = UnityEngine.Object;
using Random = System.Random;



/// <summary>
/// The class defines the scene state for avatar customization.
/// </summary>
public partial class StateGameAvatar : State
{
	#region Classes

	[ObfuscatorSkipType(Fields = true, Properties = true, Methods = true)]
	protected class AvatarFeatureDescriptor
	{
		/// <summary>
		/// Lets a feature replace UsualAfterSetup when a cell is configured, for example to build a
		/// different image path for flags or skin tones.
		/// </summary>
		public delegate void AfterSetupBehaviour(AvatarFeatureDescriptor descriptor, AvatarItem item);

		public delegate void AvatarItemChangedValue(Button button);

		public delegate void BeforeCanvasOpened(AvatarFeatureDescriptor descriptor);

		/// <summary>
		/// Called by CloseFeature in place of its default handling; cancel is true when the Cancel
		/// button closed the canvas, and the handler then restores the snapshot itself.
		/// </summary>
		public delegate void OnCanvasClosed(AvatarFeatureDescriptor descriptor, bool cancel);

		/// <summary>
		/// When canChooseAnything is true, RandomizeVariation may pick any of NumVariations; when
		/// it is false, the pick is limited to RandomlySelectableVariations.
		/// </summary>
		public delegate void Randomizer(AvatarFeatureDescriptor descriptor, bool canChooseAnything);

		/// <summary>
		/// Receives a boxed int variation index for most features and a Color for the two dress
		/// colors; each implementation casts the value to the type it expects.
		/// </summary>
		public delegate void SwitchToObject(AvatarFeatureDescriptor descriptor, object newValue);

		/// <summary>
		/// May be null when the customizer does not expose this feature; several call sites check
		/// for that before using it.
		/// </summary>
		public CustomAvatar.AvatarFeature Feature;

		/// <summary>
		/// Used to build control ids and image paths, such as CanvasContent + Prefix + index for a
		/// cell and Avatar/ + Prefix + / + variation for its icon.
		/// </summary>
		public string Prefix;

		public CustomAvatar.FeatureId FeatureId;

		public BeforeCanvasOpened BeforeOpened;

		/// <summary>
		/// Shown by OpenFeature and hidden by CloseFeature; RandomizeAvatar and
		/// StepSetupFeatureDescriptors also compare it with another descriptor's SecondaryCanvas to
		/// find sub-features.
		/// </summary>
		public Canvas MainCanvas;

		public Canvas SecondaryCanvas;

		public Button OpenButton;

		public SwitchToObject SwitchTo;

		public Randomizer Randomize;

		public OnCanvasClosed OnClosed;

		public AvatarItemChangedValue OnItemChanged;

		/// <summary>
		/// Indices that RandomizeVariation may pick when canChooseAnything is false; it stays null
		/// until RefreshRandomlySelectables runs, and null lets any index be picked.
		/// </summary>
		public int[] RandomlySelectableVariations;

		/// <summary>
		/// Number of cells PopulateVariationItems creates, and the upper bound for the clamp in
		/// SetFeatureVariation; several descriptors overwrite the count read from the feature.
		/// </summary>
		public int NumVariations;

		public AfterSetupBehaviour AfterSetup;

		public AvatarFeatureDescriptor(CustomAvatar.AvatarCustomizer avatarCustomizer, CustomAvatar.FeatureId featureId)
		{
			FeatureId = featureId;
			// An empty format string gives the enum member name, as format G does, so Prefix is
			// for example Helmet or Flag.
			Prefix = featureId.ToString(String.Empty);

			// The object initializers in CreateFeatureDescriptors run after this constructor, so a
			// NumVariations set there replaces the count read here.
			if (avatarCustomizer.TryGetFeature(featureId, out Feature))
			{
				NumVariations = Feature.B();
			}
		}

		/// <summary>
		/// Rebuilds the list of variations a random pick may choose. With variations present, the
		/// candidates are the positions in the feature's EconomyId list, so a variation beyond
		/// EconomyId.Count is never a candidate; with a NumVariations of zero, the list is empty.
		/// </summary>
		public void RefreshRandomlySelectables(StateGameAvatar state)
		{
			var list = new List<int>(100);

			if (NumVariations > 0)
			{
				list.Clear();

				for (int i = 0; i < Feature.EconomyId.Count; i++)
				{
					string itemEconomyId = Feature.EconomyId[i];

					// With in-app billing off every index qualifies. Otherwise an index also needs
					// Economy.g to accept its id and FindInAppItem to return null, which happens
					// for an empty, owned or unlisted id. Example: four ids where only index 2 is
					// a listed unowned item give [0, 1, 3], if Economy.g accepts all four.
					if (state.Edition.InAppBilling == false || (state.Economy.g(itemEconomyId) && state.FindInAppItem(itemEconomyId) == null))
					{
						list.Add(i);
					}
				}

				RandomlySelectableVariations = list.ToArray();
			}
			else
			{
				RandomlySelectableVariations = new int[NumVariations];
				for (int iChoice = 0; iChoice < NumVariations; iChoice++)
				{
					RandomlySelectableVariations[iChoice] = iChoice;
				}
			}
		}

	}

	/// <summary>
	/// One selectable cell in the variation grid: a clone of the template canvas whose Button
	/// carries the item in its Tag, with overlay images for the hover, selected and locked states.
	/// </summary>
	[ObfuscatorSkipType(Fields = true, Properties = true, Methods = true)]
	protected class AvatarItem
	{
		/// <summary>
		/// Joined with GUI_IMAGE_PATH when ImagePath loads the icon, so UsualAfterSetup for Helmet
		/// variation 3 loads Gui/Textures/Avatar/Helmet/3.png.
		/// </summary>
		public const string DEFAULT_IMAGE_PATH = "Avatar/";
		public const string GUI_IMAGE_PATH = "Gui/Textures/";

		public StateGameAvatar.AvatarFeatureDescriptor AvatarFeatureDescriptor;
		public Button Button;
		public Canvas Canvas;
		public int Variation;

		protected IabManager mIabManager;
		private StateGameAvatar mState;

		protected bool mOver;
		protected string mImagePath;
		protected bool mSelected;
		private string mEconomyId;
		private bool mOwnsItem;
		private XmlInAppItem mInAppItem;

		/// <summary>
		/// Grid column and row inside the cell's page, set by SetupBehavior and turned into a
		/// position by LayoutFinished.
		/// </summary>
		private int mCol;
		private int mRow;

		private Image Image;
		private Image ImageIcon;
		private Image ImageLocked;
		private Image ImageOver;
		private Image ImageSelected;

		public AvatarItem(StateGameAvatar state, Canvas canvasToClone)
		{
			global::Client.Logger.Assert(state != null, "No state, no AvatarItem, sorry!");
			mState = state;
			mIabManager = global::State.ar<IabManager>();

			// Without a template the item has no Canvas; SetupBehavior then does nothing and the
			// cell is never configured.
			if (canvasToClone != null)
			{
				// The returned control is cast back to Canvas, and its children are then looked up
				// by id; any of them may be missing, so later code checks each one for null.
				Canvas = (Magic.Gui.Unity.Controls.Canvas)canvasToClone.b(true);

				Image = Canvas.GetControlById<Image>("Image");
				ImageOver = Canvas.GetControlById<Image>("ImageOver");
				ImageSelected = Canvas.GetControlById<Image>("ImageSelected");
				ImageIcon = Canvas.GetControlById<Image>("ImageIcon");
				ImageLocked = Canvas.GetControlById<Image>("ImageLocked");

				Button = Canvas.GetControlById<Button>("Button");
				if (Button != null)
				{
					Button.Tag = this;
				}

			}
		}

		public string EconomyId
		{
			get
			{
				return mEconomyId;
			}
		}

		/// <summary>
		/// Only a changed path causes any loading. The icon texture comes from the path, while the
		/// over, selected and lock overlays use fixed textures that are reloaded together with it.
		/// </summary>
		public string ImagePath
		{
			get
			{
				return mImagePath;
			}
			set
			{
				if (mImagePath != value)
				{
					mImagePath = value;

					if (ImageIcon != null)
					{
						ImageIcon.A((Texture2D)AssetBundleManager.LoadAssetWithDependencies(mState, GUI_IMAGE_PATH + mImagePath + ".png", true));
					}

					if (ImageOver != null)
					{
						ImageOver.A((Texture2D)AssetBundleManager.LoadAssetWithDependencies(mState, GUI_IMAGE_PATH + "Avatar/ButtonAvaCustOver.png", true));
					}

					if (ImageSelected != null)
					{
						ImageSelected.A((Texture2D)AssetBundleManager.LoadAssetWithDependencies(mState, GUI_IMAGE_PATH + "Avatar/ButtonAvaItemDown.png", true));
					}

					if (ImageLocked != null)
					{
						ImageLocked.A((Texture2D)AssetBundleManager.LoadAssetWithDependencies(mState, GUI_IMAGE_PATH + "Avatar/ArticleLock.png", true));
					}
				}
			}
		}

		public XmlInAppItem InAppItem
		{
			get
			{
				return mInAppItem;
			}
		}

		/// <summary>
		/// Assigning Selected again recomputes which of the three images is visible for the new
		/// hover state.
		/// </summary>
		public bool Over
		{
			get
			{
				return mOver;
			}
			set
			{
				if (mOver != value)
				{
					mOver = value;
					this.Selected = mSelected;
				}
			}
		}

		public bool Selected
		{
			get
			{
				return mSelected;
			}
			set
			{
				// With all three images present, exactly one is visible: ImageSelected when the
				// cell is selected (hovered or not), ImageOver when it is hovered but not
				// selected, and Image otherwise.
				bool selectedOver = false;
				bool wasOver = false;
				mSelected = value;

				if (ImageSelected != null)
				{
					ImageSelected.Visible = selectedOver = mSelected;
				}

				if (ImageOver != null)
				{
					wasOver = ImageOver.Visible = !selectedOver && !mSelected && mOver;
				}

				if (Image != null)
				{
					bool normal = !wasOver && !selectedOver && (!mSelected || !mOver || ImageOver == null);

					Image.Visible = normal;
				}

			}
		}

		public State State
		{
			get
			{
				return mState;
			}
		}

		/// <summary>
		/// Places the cell at column mCol and row mRow of its page: a base offset scaled by the
		/// canvas width ratio, plus one cell width per column and one cell height per row. Example:
		/// with cells 80 wide, mCol 2 adds 160 to x.
		/// </summary>
		public void LayoutFinished()
		{
			float scale = (Canvas.LocalRect.width / Canvas.r()).Value;

			Canvas.C((Canvas.ControlParent.LocalRect.xMin + Canvas.L() * scale + Canvas.LocalRect.width * mCol).Value);
			Canvas.c((Canvas.ControlParent.LocalRect.yMin + Canvas.Q() * scale + Canvas.LocalRect.height * mRow).Value);
		}

		/// <summary>
		/// Starts from the owned state with no purchase data. Only a variation whose economy id
		/// FindInAppItem resolves to a listed, not-yet-owned item takes its ownership from the
		/// billing inventory, and it then exposes EconomyId and InAppItem so that selecting it can
		/// lead to a purchase.
		/// </summary>
		public void RefreshBoughtState()
		{
			mOwnsItem = true;
			mEconomyId = null;
			mInAppItem = null;

			// A variation beyond the EconomyId list keeps the default owned state and shows no
			// lock.
			if (mState.Edition.InAppBilling && AvatarFeatureDescriptor.Feature != null && AvatarFeatureDescriptor.Feature.EconomyId.Count > Variation)
			{
				string itemEconomyId = AvatarFeatureDescriptor.Feature.EconomyId[Variation];
				XmlInAppItem inAppItem = mState.FindInAppItem(itemEconomyId);

				if (inAppItem != null)
				{
					mOwnsItem = this.mIabManager.Inventory.B(inAppItem.Id);
					mEconomyId = itemEconomyId;
					mInAppItem = inAppItem;
				}
			}

			if (ImageLocked != null)
			{
				ImageLocked.Visible = !mOwnsItem;
			}
		}

		/// <summary>
		/// Configures the cell for variation i at grid position (col, row) and applies its initial
		/// selection; items built without a template canvas are left untouched.
		/// </summary>
		public void SetupBehavior(StateGameAvatar.AvatarFeatureDescriptor descriptor, int i, int col, int row, bool selected)
		{
			if (Canvas != null)
			{
				global::Client.Logger.Assert(Canvas != null, "No Canvas, no AvatarItem, sorry!");

				Variation = i;
				this.AvatarFeatureDescriptor = descriptor;

				mCol = col;
				mRow = row;
				// Passes a per-item string such as CanvasContentHelmet3 to the cloned canvas.
				Canvas.a("CanvasContent" + descriptor.Prefix + i);

				// Flags and skin tones supply their own AfterSetup to build image paths; every
				// other feature falls back to UsualAfterSetup.
				if (descriptor.AfterSetup != null)
				{
					descriptor.AfterSetup(descriptor, this);
				}
				else
				{
					StateGameAvatar.AvatarItem.UsualAfterSetup(descriptor, this);
				}

				// Selection is applied last, so the visibility rules in Selected act on the
				// overlays that were just loaded.
				Selected = selected;
			}
		}

		/// <summary>
		/// Unlike the custom AfterSetup delegates UpdateItemImagePath and UpdateSkinToneImagePath,
		/// this one also refreshes the lock state.
		/// </summary>
		public static void UsualAfterSetup(StateGameAvatar.AvatarFeatureDescriptor descriptor, StateGameAvatar.AvatarItem item)
		{
			item.ImagePath = DEFAULT_IMAGE_PATH + descriptor.Prefix + "/" + item.Variation;
			item.RefreshBoughtState();
		}
	}

	#endregion               // #region Classes

	#region Constants

	/// <summary>
	/// Divisor for LoadProgress. LoadStep starts at -2 and Step advances it, so the bar fills as
	/// the named load steps pass.
	/// </summary>
	protected const int LoadStepCount = 6;

	protected const int DressColorsPage = 1;

	protected const int DressPage = 0;

	protected const int GenderPage = 2;

	#endregion               // #region Constants

	#region Fields


	public Button ButtonBoots;
	public Button ButtonCancel;
	public Button ButtonCoin;
	[OptionalField]
	public Button ButtonDress;
	public Button ButtonDressColor1;
	public Button ButtonDressColor2;
	public Button ButtonFlag;
	public Button ButtonGloves;
	public Button ButtonGoggles;
	public Button ButtonHelmet;
	public Button ButtonOkay;
	public Button ButtonOneMinus;
	public Button ButtonOnePlus;
	public Button ButtonRandomize;
	public Button ButtonSkiSticksBindings;
	public Button ButtonSkinTone;
	public Button ButtonStartingNumber;
	public Canvas CanvasDots;
	public Canvas CanvasDressColors;
	public Canvas CanvasGender;
	public Canvas CanvasMain;
	public Canvas CanvasMenuBar;
	public Canvas CanvasOneVariation;
	public Canvas CanvasOneVariationPage;
	public Canvas CanvasSpinner;
	public Canvas CanvasStartingNumber;
	public Canvas CanvasSwipeContent;
	public Canvas CanvasVariationChooser;
	public Canvas CanvasViewport;
	public Canvas CanvasWheel;
	public Canvas CanvasWheelActiveArea;
	public Image ImageBackground;
	public Image ImageColorPicker;
	public Image ImageColorWheel;
	public Image ImageDots;
	public Image ImageProgress;
	public Image ImageSpinner;

	public Label LabelStartingNumber;

	[OptionalField]
	public Label LabelStartingNumberFrontPage;

	public RadioButton RadioButtonFemale;
	public RadioButton RadioButtonMale;
	public Slider SliderBrightness;
	public Slider SliderStartingNumber;
	public Text TextSpinnerProgress;

	// The skier's animations
	protected Animation SkierAnimation;

	/// <summary>
	/// -1 means nothing is pending. A changing setter sets it to 1, and CommitAvatarSelection
	/// decrements it and applies the avatar when it reads 0, so a change reaches the model on the
	/// second commit after it. Callers that set 0 get it applied on the next commit.
	/// </summary>
	protected int SaveCountdown;

	/// <summary>
	/// String form of the last persisted CurrentAvatar; SaveAvatarAndProfile compares it with
	/// CurrentStateKey to decide whether to save.
	/// </summary>
	protected string SavedStateKey;

	/// <summary>
	/// Cells of the feature that is currently open; ClearVariationItems empties the list and
	/// removes the cells from the GUI.
	/// </summary>
	protected List<AvatarItem> Items = new List<AvatarItem>();

	protected AssetReplacementManager AssetManager;

	protected CustomAvatar.AvatarCustomizer ActiveCustomizer;

	/// <summary>
	/// Snapshot taken when a feature opens, and restored through SwitchTo when that feature is
	/// cancelled.
	/// </summary>
	protected Ghosts.AvatarCustomization SavedAvatar = new Ghosts.AvatarCustomization();

	protected Camera AvatarCamera;

	protected global::i.ColorPicker ColorPicker;

	/// <summary>
	/// How many cells fit across the chooser; computed once in StepSetupFeatureDescriptors.
	/// </summary>
	protected int ItemsPerRow;

	/// <summary>
	/// Set from CurrentAvatar.ToString() whenever the avatar is applied to the model, so it
	/// reflects applied state, not pending edits.
	/// </summary>
	protected string CurrentStateKey;

	/// <summary>
	/// Descriptor of the open feature canvas; null while the main canvas is shown.
	/// </summary>
	protected AvatarFeatureDescriptor CurrentFeature;

	protected DressCustomizer[] DressCustomizers;

	/// <summary>
	/// Which of DressColor1 or DressColor2 the color picker currently edits.
	/// </summary>
	protected CustomAvatar.FeatureId ActiveDressColorFeature;

	protected EconomyManager Economy;
	protected XmlGameEdition Edition;
	protected Dictionary<CustomAvatar.FeatureId, AvatarFeatureDescriptor> FeatureDescriptors;
	/// <summary>
	/// Flag names of the edition's locations, in location order; a flag variation index is an index
	/// into this list.
	/// </summary>
	protected List<string> FlagNames;
	protected IabManager BillingManager;

	/// <summary>
	/// Full rect of ImageProgress captured after layout; UpdateOrdered scales its width by
	/// LoadProgress.
	/// </summary>
	private Rect mProgressBarRect;

	protected bool IsSkierSetupDone;

	protected int ItemsPerPage;

	private IEnumerator mLoadRoutine;
	/// <summary>
	/// Pending delayed apply of the starting number; null when no apply is waiting.
	/// </summary>
	private IEnumerator mStartingNumberRoutine;

	/// <summary>
	/// Set by FinishPageLayout so that the next UpdateOrdered installs SelectItemAtPoint as the
	/// page scroller's tap handler.
	/// </summary>
	protected bool NeedsLayoutRefresh;

	protected int LoadStep;

	/// <summary>
	/// This frame's and the previous frame's mouse button state; UpdateOrdered compares them to
	/// detect press and release edges.
	/// </summary>
	private bool mIsMouseDown;
	protected string LastStepName;

	private bool mWasMouseDown;

	/// <summary>
	/// Set by profile, login or unlock events; the next CommitAvatarSelection then reloads the
	/// avatar from the profile instead of applying pending edits.
	/// </summary>
	private bool mReloadRequested;

	protected ProfileManager Profiles;

	protected GameObject OptionsRoot;

	protected int PageRowCount;

	/// <summary>
	/// Set at the end of LoadAvatarScene; it gates the commits in SetupSkierRendering and the save
	/// in ExitAvatarState.
	/// </summary>
	protected bool IsModelReady;

	protected AvatarItem SelectedItem;

	/// <summary>
	/// Flags polled by LoadAvatarScene under mSyncRoot; the scene flag is set by the post-loading
	/// action KeepSkierSceneAlive, and the clone flag by StepSetupScene.
	/// </summary>
	private bool mSkierCreated;
	private bool mSkierSceneLoaded;

	protected GameObject SkierClone;

	protected SkierSetup ActiveSkierSetup;

	private global::i.LoadingSpinner mSpinner;

	protected global::App.Ui.SwipeController PageScroller;

	protected List<XmlInAppItem> InAppItems;

	// Randomizer
	protected Random RandomSource = new Random();

	protected List<Canvas> PageCanvases = new List<Canvas>();
	protected Ghosts.AvatarCustomization CurrentAvatar = new Ghosts.AvatarCustomization();
	/// <summary>
	/// Cameras and lights switched off by StepSetupScene, with their earlier enabled flags stored
	/// at the same indices so that ExitAvatarState can restore them.
	/// </summary>
	protected List<Camera> DisabledCameras = new List<Camera>();
	protected List<bool> DisabledCameraStates = new List<bool>();
	protected List<Light> DisabledLights = new List<Light>();
	protected List<bool> DisabledLightStates = new List<bool>();
	/// <summary>
	/// Stores each feature's NumVariations in a customization object; it is passed along with the
	/// working copy in LoadAvatarFromProfile.
	/// </summary>
	protected Ghosts.AvatarCustomization VariationCounts = new Ghosts.AvatarCustomization();
	/// <summary>
	/// Guards the load flags and the resets of LoadStep and LastStepName.
	/// </summary>
	private object mSyncRoot = new object();

	#endregion               // #region Fields

	#region Methods

	/// <summary>
	/// Opens a new canvas with avatar customization / an avatar trait (gender, skin tone, items, colors, starting number...).
	/// This behaviour is usually triggered by pushing an Open-Button.
	/// </summary>
	/// <param name="descriptor">Descriptor of the avatar item that is opened.</param>
	protected void OpenFeature(AvatarFeatureDescriptor descriptor)
	{
		// Modal states block feature changes; the same guard is used by the other input handlers.
		if (this.IsDisabledByModalState)
		{
			return;
		}

		// Removes any cells left from a previous feature before BeforeOpened fills the grid again.
		ClearVariationItems();
		// Snapshot of the current values, so that CloseFeature can revert them on cancel.
		SavedAvatar.CopyFrom(CurrentAvatar);

		CurrentFeature = descriptor;

		if (descriptor.BeforeOpened != null)
		{
			// BeforeOpened usually fills the item grid through PopulateVariationItems and wires
			// any controls that belong to the feature.
			descriptor.BeforeOpened(descriptor);
		}

		CanvasMain.Visible = false;
		descriptor.MainCanvas.Visible = true;

		if (descriptor.SecondaryCanvas != null)
		{
			descriptor.SecondaryCanvas.Visible = true;
		}

		// Shows the menu bar with its confirm buttons and registers it for as long as a feature is
		// open.
		UpdateConfirmButtons(true);
	}

	/// <summary>
	/// Closes the canvas of an avatar trait.
	/// </summary>
	/// <param name="descriptor">Descriptor of the avatar trait the closed canvas belonged to.</param>
	/// <param name="cancel">Desribes if the closed canvas was canceled (changes have to be reverted back)</param>
	protected void CloseFeature(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		// A custom OnClosed handles cancel by itself; the comparison with CloseFeature keeps a
		// descriptor that points back here from recursing. Without a custom handler, cancel
		// restores the snapshot value through SwitchTo.
		if (CurrentFeature.OnClosed != null && CurrentFeature.OnClosed != CloseFeature)
		{
			CurrentFeature.OnClosed(descriptor, cancel);
		}
		else if (cancel)
		{
			CurrentFeature.SwitchTo(CurrentFeature, SavedAvatar.GetFeature(CurrentFeature.FeatureId));
		}

		// A confirmed change is saved at once, with force, and the open button's image is
		// refreshed; an unchanged value or a cancel skips both.
		if (cancel == false && (int)CurrentAvatar.GetFeature(descriptor.FeatureId) != (int)SavedAvatar.GetFeature(CurrentFeature.FeatureId))
		{
			this.SaveAvatarAndProfile(true);

			// Set the looks of the open button from the actual features
			this.UpdateFeatureButton(CurrentFeature.OpenButton);
		}

		CanvasMain.Visible = true;
		CurrentFeature.MainCanvas.Visible = false;

		if (CurrentFeature.SecondaryCanvas != null)
		{
			CurrentFeature.SecondaryCanvas.Visible = false;
		}

		// With CurrentFeature null, RandomizeAvatar randomizes every feature and UpdateOrdered
		// stops driving the color picker.
		CurrentFeature = null;

		UpdateConfirmButtons(false);
		ClearVariationItems();
	}

	protected virtual void ApplyFeatureValue(AvatarFeatureDescriptor descriptor, object value)
	{
		SetFeatureVariation(descriptor, value);

		// SetFeatureVariation clamps the flag index to FlagNames.Count - 1, so when flags exist
		// the index maps through FlagNames to a location id, which is passed to the app services.
		int flagIndex = (int)CurrentAvatar.GetFeature(CustomAvatar.FeatureId.Flag);

		global::App.Automation.AppServices.a().A(GetLocationIdByFlag(FlagNames[flagIndex]));
	}

	/// <summary>
	/// Hides the jersey image for the value Feature.A() returns, passes the new value to the
	/// feature, then shows the image for the value it returns afterwards, e.g. ImageJersey2. Unlike
	/// SetFeatureVariation, it changes neither CurrentAvatar nor SaveCountdown.
	/// </summary>
	protected void SetJerseyNumber(AvatarFeatureDescriptor descriptor, object value)
	{
		Magic.Gui.Unity.Controls.Image imageJersey;

		imageJersey = CanvasStartingNumber.GetControlById<Image>("ImageJersey" + descriptor.Feature.A());

		if (imageJersey != null)
		{
			imageJersey.Visible = false;
		}

		descriptor.Feature.A((int)value);

		imageJersey = CanvasStartingNumber.GetControlById<Image>("ImageJersey" + descriptor.Feature.A());

		if (imageJersey != null)
		{
			imageJersey.Visible = true;
		}
	}

	/// <summary>
	/// The early exit casts both sides to int, so value must be an int; an equal value leaves
	/// SaveCountdown untouched.
	/// </summary>
	protected void SetFeatureVariation(AvatarFeatureDescriptor descriptor, object value)
	{
		if ((int)CurrentAvatar.GetFeature(descriptor.FeatureId) == (int)value)
			return;

		// Marks the avatar dirty; the model picks up the change on the second
		// CommitAvatarSelection that follows.
		SaveCountdown = 1;

		if (value is int)
		{
			// Clamp example: with NumVariations 5, a value of 7 becomes 4 and -1 becomes 0. The
			// equality check above sees the value before it is clamped.
			value = Mathf.Clamp((int)value, 0, descriptor.NumVariations - 1);

			if (descriptor.Feature != null)
			{
				descriptor.Feature.A(true);
			}
		}

		CurrentAvatar.SetFeature(descriptor.FeatureId, value);
	}

	protected void SetDressVariation(AvatarFeatureDescriptor descriptor, object value)
	{
		int colorblend = (int)value;

		// A changed dress goes through SetFeatureVariation, and SaveCountdown 0 then makes the
		// next CommitAvatarSelection apply it at once instead of one commit later.
		if (CurrentAvatar.Dress != colorblend)
		{
			this.SetFeatureVariation(descriptor, value);
			SaveCountdown = 0;
		}

		// Every dress customizer gets the same colorblend texture index, even when the value did
		// not change.
		if (DressCustomizers != null)
		{
			CurrentAvatar.Dress = colorblend;

			foreach (DressCustomizer customizerNode in DressCustomizers)
			{
				customizerNode.ColorblendTexture = colorblend;
			}
		}
	}

	/// <summary>
	/// Initializes the it's avatar feature dictionary, aka the data, specific to this state.
	/// </summary>
	/// <param name="avatarCustomizer">Avatar customizer.</param>
	protected virtual void CreateFeatureDescriptors(CustomAvatar.AvatarCustomizer avatarCustomizer)
	{
		// Builds a new dictionary on every call, so descriptors from an earlier call are replaced
		// rather than merged.
		FeatureDescriptors = new Dictionary<CustomAvatar.FeatureId, AvatarFeatureDescriptor>();

		// The five equipment features share one setup: a three-row grid in CanvasVariationChooser,
		// plain SetFeatureVariation, and random picks limited to free items when the whole avatar
		// is randomized.
		FeatureDescriptors[CustomAvatar.FeatureId.Helmet] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.Helmet)
		{
			OpenButton = ButtonHelmet,
			BeforeOpened = PopulateStartingNumberItems,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureVariation,
			Randomize = RandomizeVariation
		};

		FeatureDescriptors[CustomAvatar.FeatureId.Boots] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.Boots)
		{
			OpenButton = ButtonBoots,
			BeforeOpened = PopulateStartingNumberItems,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureVariation,
			Randomize = RandomizeVariation
		};

		FeatureDescriptors[CustomAvatar.FeatureId.Gloves] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.Gloves)
		{
			OpenButton = ButtonGloves,
			BeforeOpened = PopulateStartingNumberItems,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureVariation,
			Randomize = RandomizeVariation
		};

		FeatureDescriptors[CustomAvatar.FeatureId.SkiSticksBindings] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.SkiSticksBindings)
		{
			OpenButton = ButtonSkiSticksBindings,
			BeforeOpened = PopulateStartingNumberItems,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureVariation,
			Randomize = RandomizeVariation
		};

		FeatureDescriptors[CustomAvatar.FeatureId.Goggles] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.Goggles)
		{
			OpenButton = ButtonGoggles,
			BeforeOpened = PopulateStartingNumberItems,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = SetFeatureVariation,
			Randomize = RandomizeVariation
		};

		// Dress variations are the colorblend textures of the first dress customizer, so
		// DressCustomizers must hold at least one entry before this runs. Its secondary canvas
		// holds the two color swatches.
		FeatureDescriptors[CustomAvatar.FeatureId.Dress] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.Dress)
		{
			OpenButton = ButtonDress,
			BeforeOpened = SetupDressColors,
			MainCanvas = CanvasVariationChooser,
			SecondaryCanvas = CanvasDressColors,
			SwitchTo = SetDressVariation,
			Randomize = RandomizeVariation,
			NumVariations = DressCustomizers[0].ColorblendTextures.Count,
			OnClosed = ApplyDressSelection
		};

		// The two dress colors have no open button; they appear on the dress screen and are
		// randomized as sub-features, because their MainCanvas equals the dress SecondaryCanvas.
		FeatureDescriptors[CustomAvatar.FeatureId.DressColor1] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.DressColor1)
		{
			MainCanvas = CanvasDressColors,
			SwitchTo = SetDressColor,
			Randomize = RandomizeDressColor
		};

		FeatureDescriptors[CustomAvatar.FeatureId.DressColor2] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.DressColor2)
		{
			MainCanvas = CanvasDressColors,
			SwitchTo = SetDressColor,
			Randomize = RandomizeDressColor
		};

		// The starting number uses a slider instead of a grid; NumVariations 100 covers values up
		// to 99, and the slider code clamps them to 1..99.
		FeatureDescriptors[CustomAvatar.FeatureId.StartingNumber] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.StartingNumber)
		{
			OpenButton = ButtonStartingNumber,
			BeforeOpened = SetupStartingNumber,
			MainCanvas = CanvasStartingNumber,
			SwitchTo = SetStartingNumberSlider,
			Randomize = RandomizeStartingNumber,
			OnClosed = ApplyStartingNumberSelection,
			NumVariations = 100
		};

		// Each skin tone cell stands for a pair of textures, one per player model, so the
		// feature's count is halved and UpdateSkinToneImagePath picks variation * 2 + PlayerModel.
		// Example: 10 textures give 5 cells, and cell 3 with PlayerModel 1 shows texture 7.
		AvatarFeatureDescriptor skinToneDescriptor = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.SkinTone)
		{
			OpenButton = ButtonSkinTone,
			BeforeOpened = SetupGender,
			MainCanvas = CanvasVariationChooser,
			SecondaryCanvas = CanvasGender,
			SwitchTo = SetFeatureVariation,
			Randomize = RandomizeVariation,
			OnClosed = ApplyGenderSelection,
			AfterSetup = UpdateSkinToneImagePath
		};
		// Integer division: with an odd count, the last texture gets no cell.
		skinToneDescriptor.NumVariations /= 2;
		FeatureDescriptors[CustomAvatar.FeatureId.SkinTone] = skinToneDescriptor;

		// The player model has two values, switched by the radio buttons on the skin tone screen;
		// SetSkinTone applies the model index.
		FeatureDescriptors[CustomAvatar.FeatureId.PlayerModel] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.PlayerModel)
		{
			MainCanvas = CanvasGender,
			SwitchTo = SetSkinTone,
			Randomize = RandomizeVariation,
			NumVariations = 2
		};

		// Configure the flags choosing interface:
		// First, find all the flags:
		FlagNames = new List<string>();
		// FlagNames follows the order of Edition.Locations, and GetFlagIndexByLocationId relies on
		// that order when it maps a location back to an index.
		foreach (XmlAppLocation loc in State.ar<GameArgumentsBase>().Edition.Locations)
		{
			FlagNames.Add(loc.Flag);
		}

		// Flag cells show images named after the flag, and picking one also reports the matching
		// location id through ApplyFeatureValue.
		FeatureDescriptors[CustomAvatar.FeatureId.Flag] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.Flag)
		{
			OpenButton = ButtonFlag,
			BeforeOpened = PopulateStartingNumberItems,
			MainCanvas = CanvasVariationChooser,
			SwitchTo = ApplyFeatureValue,
			Randomize = RandomizeVariation,
			NumVariations = FlagNames.Count,
			AfterSetup = UpdateItemImagePath
		};

		// The jersey has no canvas or randomizer; LoadAvatarFromProfile drives it directly through
		// SetJerseyNumber.
		FeatureDescriptors[CustomAvatar.FeatureId.Jersey] = new AvatarFeatureDescriptor(avatarCustomizer, CustomAvatar.FeatureId.Jersey)
		{
			SwitchTo = SetJerseyNumber,
			NumVariations = 3
		};

		// Record the number of variations of every feature
		for (CustomAvatar.FeatureId iD = CustomAvatar.FeatureId.Dress; iD < CustomAvatar.FeatureId.Total; iD++)
		{
			// The loop covers ids from Dress up to, but not including, Total, in enum order; ids
			// without a descriptor record 0, and a FormatException from SetFeature for one id is
			// ignored so the loop goes on.
			try
			{
				VariationCounts.SetFeature(iD, FeatureDescriptors.ContainsKey(iD) ? FeatureDescriptors[iD].NumVariations : 0);
			}
			catch (FormatException)
			{

			}
		}
	}

	/// <summary>
	/// Load step that runs once the skier clone exists: it sizes the grid, creates the paged
	/// scroller, builds the descriptors, wires the open buttons and hides every feature canvas.
	/// </summary>
	private YieldInstruction StepSetupFeatureDescriptors()
	{
		SavedAvatar.CopyFrom(CurrentAvatar);

		// Whole cells per row, e.g. a chooser 500 wide with cells 120 wide gives Floor(4.17) = 4.
		ItemsPerRow = (int)Mathf.Floor(CanvasVariationChooser.LocalRect.width / CanvasOneVariation.LocalRect.width);

		PageScroller = new global::App.Ui.SwipeController(CanvasVariationChooser, global::i.AppServices.TouchState.None, global::App.Ui.SwipeController.SwipeMode.Paged);

		// Create the controller classes for each avatar feature
		CustomAvatar.AvatarCustomizer avatarCustomizer = SkierClone.GetComponentInChildren<CustomAvatar.AvatarCustomizer>();
		avatarCustomizer.BindSwitchers(avatarCustomizer.gameObject);
		CreateFeatureDescriptors(avatarCustomizer);

		// Initialize all avatar item descriptors
		foreach (KeyValuePair<CustomAvatar.FeatureId, AvatarFeatureDescriptor> pair in FeatureDescriptors)
		{
			AvatarFeatureDescriptor descriptor = pair.Value;

			// Setup the open button (if it exists)
			if (descriptor.OpenButton != null)
			{
				// The Tag carries the descriptor, so OnFeatureButtonPressed and
				// UpdateFeatureButton can recover it from the button.
				descriptor.OpenButton.Tag = descriptor;
				descriptor.OpenButton.OnAction = OnFeatureButtonPressed;
			}

			// Hide the canvases
			if (descriptor.MainCanvas != null)
			{
				descriptor.MainCanvas.Visible = false;
			}

			if (descriptor.SecondaryCanvas != null)
			{
				descriptor.SecondaryCanvas.Visible = false;
			}

			// Initialize the associated feature (if the descriptor has one)
			if (descriptor.Feature != null)
			{
				// Computes the random candidates now that the economy and in-app data can be
				// queried.
				descriptor.RefreshRandomlySelectables(this);
			}

			// Remove randomizers for features whose open button is hidden
			if (descriptor.OpenButton != null && descriptor.OpenButton.Visible == false)
			{
				descriptor.Randomize = null;

				foreach (KeyValuePair<CustomAvatar.FeatureId, AvatarFeatureDescriptor> pair2 in FeatureDescriptors)
				{
					if (pair2.Value.MainCanvas == descriptor.SecondaryCanvas)
					{
						pair2.Value.Randomize = null;
					}
				}
			}
		}

		// Sets the open-button images before the avatar is loaded from the profile.
		RefreshFeatureButtons();

		return Step("StepCreateAndSetupFeatureDescriptors");
	}

	protected void RandomizeDressColor(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
	{
		// One edition id skips random dress colors entirely.
		if (Edition.Id != "CH_BRAVELOR_MAIN_MOBILE")
		{
			// The first two components are uniform in 0..1, while the third is kept between 0.098
			// and 0.745, the range also set on the color picker in StepPrepareControls.
			float R = (float)RandomSource.NextDouble();
			float G = (float)RandomSource.NextDouble();
			float B = Mathf.Lerp(0.098f, 0.745f, (float)RandomSource.NextDouble());

			descriptor.SwitchTo(descriptor, new global::i.HsvColor(R, G, B).ToColor());
		}
	}

	/// <summary>
	/// Next(n) returns 0..n-1, so any variation can come out when canChooseAnything is set or no
	/// candidate list exists. Otherwise the pick comes from RandomlySelectableVariations, and an
	/// empty list leaves the feature unchanged. RandomizeAvatar passes false for the whole avatar
	/// and true inside an open feature.
	/// </summary>
	protected void RandomizeVariation(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
	{
		if (descriptor.SwitchTo != null)
		{
			if (canChooseAnything || descriptor.RandomlySelectableVariations == null)
			{
				descriptor.SwitchTo(descriptor, RandomSource.Next(descriptor.NumVariations));
			}
			else if (descriptor.RandomlySelectableVariations.Length > 0)
			{
				descriptor.SwitchTo(descriptor, descriptor.RandomlySelectableVariations[RandomSource.Next(descriptor.RandomlySelectableVariations.Length)]);
			}
		}
	}

	/// <summary>
	/// Flag cells use the flag name instead of an index, e.g. Avatar/Flag/ followed by
	/// FlagNames[variation]; no lock state is refreshed here.
	/// </summary>
	protected void UpdateItemImagePath(AvatarFeatureDescriptor descriptor, AvatarItem item)
	{
		item.ImagePath = "Avatar/" + descriptor.Prefix + "/" + FlagNames[item.Variation];
	}

	/// <summary>
	/// The dress screen opens with a single-row grid of colorblend textures, then loads both stored
	/// colors into their swatches and leaves DressColor1 active in the picker.
	/// </summary>
	protected void SetupDressColors(AvatarFeatureDescriptor descriptor)
	{
		ButtonDressColor1.OnAction = ButtonDressColor2.OnAction = OnDressColorButtonPressed;

		this.PopulateVariationItems(descriptor, 1);

		global::Client.Logger.Assert(DressCustomizers != null && DressCustomizers.Length > 0, "No mCustomizerNodes[] for the skier!");

		ActiveDressColorFeature = CustomAvatar.FeatureId.DressColor1;
		descriptor = FeatureDescriptors[ActiveDressColorFeature];
		Color c = (Color)CurrentAvatar.GetFeature(descriptor.FeatureId);

		ColorPicker.A(c);

		// SetDressColor also pushes the color to every dress customizer and tints the swatch.
		SetDressColor(descriptor, c);

		descriptor = FeatureDescriptors[CustomAvatar.FeatureId.DressColor2];

		c = (Color)CurrentAvatar.GetFeature(descriptor.FeatureId);

		SetDressColor(descriptor, c);
	}

	/// <summary>
	/// Stores the color, updates the picker only for the active swatch, then tints the swatch image
	/// Image + Prefix (ImageDressColor1 or ImageDressColor2) with ColorPicker.a applied to the
	/// color.
	/// </summary>
	protected void SetDressColor(AvatarFeatureDescriptor descriptor, object value)
	{
		Color c = (Color)value;

		SetDressColorValue(descriptor.FeatureId, c);

		if (ActiveDressColorFeature == descriptor.FeatureId)
		{
			ColorPicker.A(c);
		}

		Image imageDressColor = CanvasDressColors.GetControlById<Image>("Image" + descriptor.Prefix);
		imageDressColor.Color = ColorPicker.a(c);
	}

	/// <summary>
	/// On cancel, restores the texture and both colors from the snapshot; on confirm there is
	/// nothing to do, because the values are already in CurrentAvatar.
	/// </summary>
	protected void ApplyDressSelection(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		if (cancel)
		{
			descriptor.SwitchTo(descriptor, SavedAvatar.GetFeature(descriptor.FeatureId));

			descriptor = FeatureDescriptors[CustomAvatar.FeatureId.DressColor1];
			descriptor.SwitchTo(descriptor, (Color)SavedAvatar.GetFeature(descriptor.FeatureId));

			descriptor = FeatureDescriptors[CustomAvatar.FeatureId.DressColor2];
			descriptor.SwitchTo(descriptor, (Color)SavedAvatar.GetFeature(descriptor.FeatureId));
		}
	}

	protected void SelectDressColorButton(Button button)
	{
		if (IsDisabledByModalState)
		{
			return;
		}

		// Any button other than ButtonDressColor1 selects the second color.
		ActiveDressColorFeature = (button == ButtonDressColor1)
			? CustomAvatar.FeatureId.DressColor1
			: CustomAvatar.FeatureId.DressColor2;

		ColorPicker.A((Color)CurrentAvatar.GetFeature(ActiveDressColorFeature));
		// The id uses the enum name, which gives the same ImageDressColor1 and ImageDressColor2
		// ids that SetDressColor builds from the prefix.
		Magic.Gui.Unity.Controls.Image ImageDressColor = CanvasDressColors.GetControlById<Image>("Image" + ActiveDressColorFeature);
		ImageDressColor.Color = ColorPicker.a();
	}

	/// <summary>
	/// The skin tone screen opens with a two-row grid plus the gender radio buttons, which mirror
	/// PlayerModel, with 0 meaning male.
	/// </summary>
	protected void SetupGender(AvatarFeatureDescriptor descriptor)
	{
		RadioButtonFemale.OnAction = OnFemalePressed;
		RadioButtonMale.OnAction = OnMalePressed;

		PopulateVariationItems(descriptor, 2);

		(RadioButtonMale).B(CurrentAvatar.PlayerModel == 0);
		(RadioButtonFemale).B(!RadioButtonMale.Selected);
	}

	/// <summary>
	/// A changed model index updates PlayerModel and the feature and marks skin tone as changed. If
	/// the skin tone screen is open, its cells are rebuilt so their images use the new model's
	/// textures.
	/// </summary>
	protected void SetSkinTone(AvatarFeatureDescriptor descriptor, object value)
	{
		int genderOrSkinTone = (int)value;

		if (CurrentAvatar.PlayerModel != genderOrSkinTone)
		{
			SaveCountdown = 1;

			this.CurrentAvatar.PlayerModel = genderOrSkinTone;

			if (descriptor.Feature != null)
			{
				descriptor.Feature.A(genderOrSkinTone);
				descriptor.Feature.A(true);
			}

			descriptor = FeatureDescriptors[CustomAvatar.FeatureId.SkinTone];

			if (descriptor.Feature != null)
			{
				descriptor.Feature.A(true);
			}

			if (CurrentFeature == descriptor)
			{
				// The rebuild is needed because UpdateSkinToneImagePath builds paths from
				// PlayerModel.
				ClearVariationItems();
				descriptor.BeforeOpened(descriptor);
			}
		}
		// The matching model object is shown even when the value did not change.
		this.ShowSkierModel(genderOrSkinTone);
	}

	/// <summary>
	/// The male radio button maps to model 0; any other button maps to 1.
	/// </summary>
	protected void SelectGender(Button button)
	{
		if (this.IsDisabledByModalState)
		{
			return;
		}
		AvatarFeatureDescriptor modelFeaturesDescriptor = FeatureDescriptors[CustomAvatar.FeatureId.PlayerModel];
		modelFeaturesDescriptor.SwitchTo(modelFeaturesDescriptor, (button == RadioButtonMale) ? 0 : 1);
	}

	/// <summary>
	/// Cancel restores skin tone first and the model second; the model switch rebuilds the cells
	/// while the skin tone screen is still open, since CurrentFeature is cleared only later.
	/// </summary>
	protected void ApplyGenderSelection(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		if (cancel)
		{
			descriptor.SwitchTo(descriptor, SavedAvatar.GetFeature(descriptor.FeatureId));

			descriptor = FeatureDescriptors[CustomAvatar.FeatureId.PlayerModel];
			descriptor.SwitchTo(descriptor, SavedAvatar.GetFeature(descriptor.FeatureId));
		}
	}

	protected void UpdateSkinToneImagePath(AvatarFeatureDescriptor descriptor, AvatarItem item)
	{
		item.ImagePath = "Avatar/" + descriptor.Prefix + "/" + (item.Variation * 2 + CurrentAvatar.PlayerModel);
	}

	/// <summary>
	/// Initializes the starting number picker.
	/// </summary>
	/// <param name="descriptor">Avatar feature descriptor.</param>
	protected void SetupStartingNumber(AvatarFeatureDescriptor descriptor)
	{
		ButtonOneMinus.OnAction = ButtonOnePlus.OnAction = OnStartingNumberButtonPressed;

		SliderStartingNumber.OnSliderChangedHandler = OnStartingNumberSliderChanged;
		// The explicit apply below refreshes the label; when the stored number lies in 1..99, it
		// starts no delayed apply.
		SliderStartingNumber.Value = CurrentAvatar.StartingNumber;

		ApplyStartingNumberSlider(SliderStartingNumber);
	}

	/// <summary>
	/// Sets the starting number slider to the given number.
	/// </summary>
	/// <param name="descriptor">Avatar feature descriptor.</param>
	/// <param name="number">The number.</param>
	protected void SetStartingNumberSlider(AvatarFeatureDescriptor descriptor, object number)
	{
		// Used as SwitchTo, so randomizing and reloading both pass through the slider and its
		// delayed apply.
		SliderStartingNumber.Value = (int)number;
		ApplyStartingNumberSlider(SliderStartingNumber);
	}

	/// <summary>
	/// Next(1, 99) excludes 99, giving 1..98. The delayed apply that the slider started is
	/// cancelled, and the number is applied at once with update forced.
	/// </summary>
	protected void RandomizeStartingNumber(AvatarFeatureDescriptor descriptor, bool canChooseAnything)
	{
		descriptor.SwitchTo(descriptor, RandomSource.Next(1, 99));

		if (mStartingNumberRoutine != null)
		{
			StopCoroutine(mStartingNumberRoutine);
			mStartingNumberRoutine = null;
		}

		this.ApplyStartingNumber(CurrentAvatar.StartingNumber, true);
	}

	protected void AdjustStartingNumber(Button button)
	{
		if (IsDisabledByModalState)
		{
			return;
		}

		// Steps by one and clamps to 1..99, so Minus at 1 stays at 1 and Plus at 99 stays at 99.
		SliderStartingNumber.Value = Mathf.Clamp((int)SliderStartingNumber.Value + (button == ButtonOnePlus ? +1 : -1), 1, 99);

		ApplyStartingNumberSlider(SliderStartingNumber);
	}

	/// <summary>
	/// Avoids too much of spamming.
	/// </summary>
	/// <returns>IEnumerator.</returns>
	protected IEnumerator StartingNumberDelayRoutine()
	{
		// Waits half a second, so rapid slider moves apply only the last value; any newer change
		// stops this routine and starts a new one.
		yield return new WaitForSeconds(0.5f);

		this.ApplyStartingNumber(CurrentAvatar.StartingNumber, true);

		mStartingNumberRoutine = null;
	}

	/// <summary>
	/// Stores the new value in CurrentAvatar at once but restarts the half-second timer for
	/// ApplyStartingNumber, so during a drag only the final value reaches the feature. That later
	/// call passes update true because the stored number already matches.
	/// </summary>
	protected void ApplyStartingNumberSlider(Magic.Gui.Unity.Controls.Slider slider)
	{
		int startingNumber = Mathf.Clamp((int)slider.Value, 1, 99);

		if (CurrentAvatar.StartingNumber != startingNumber)
		{
			if (mStartingNumberRoutine != null)
			{
				StopCoroutine(mStartingNumberRoutine);
				mStartingNumberRoutine = null;
			}

			CurrentAvatar.StartingNumber = startingNumber;

			mStartingNumberRoutine = StartingNumberDelayRoutine();
			StartCoroutine(mStartingNumberRoutine);
		}

		LabelStartingNumber.A(CurrentAvatar.StartingNumber.ToString());
	}

	protected void ApplyStartingNumberSelection(AvatarFeatureDescriptor descriptor, bool cancel)
	{
		// Remembers whether a delayed apply was cancelled, so its work is still done by the call
		// below.
		bool applyPending = mStartingNumberRoutine != null;

		if (mStartingNumberRoutine != null)
		{
			StopCoroutine(mStartingNumberRoutine);
			mStartingNumberRoutine = null;
		}

		// On confirm, the current number is applied, forced only when a delayed apply was still
		// pending. On cancel, the saved number is restored, with a forced refresh when it differs
		// from what was being edited or a delayed apply was still pending.
		this.ApplyStartingNumber(cancel ? SavedAvatar.StartingNumber : CurrentAvatar.StartingNumber, applyPending || (cancel && !(SavedAvatar.StartingNumber == CurrentAvatar.StartingNumber)));
	}

	/// <summary>
	/// True once LoadAvatarScene has hidden the spinner canvas.
	/// </summary>
	private bool IsLoadingFinished
	{
		get
		{
			return CanvasSpinner != null && !CanvasSpinner.Visible;
		}
	}

	/// <summary>
	/// LoadStep / 6, clamped to 0..1; starting at -2, it reads 0 until LoadStep turns positive, and
	/// LoadStep 3 gives 0.5.
	/// </summary>
	private float LoadProgress
	{
		get
		{
			return Mathf.Clamp01(LoadStep / (float)LoadStepCount);
		}
	}

	/// <summary>
	/// The first call after the model is ready puts the clone on the options root's layer, keeps
	/// only the first LOD root rendered, and turns off alpha blending and the modulators, once.
	/// Every call while the model is ready commits pending edits and, when no feature is open,
	/// saves if the state key changed.
	/// </summary>
	public override void SetupSkierRendering()
	{
		base.SetupSkierRendering();

		if (IsModelReady && !IsSkierSetupDone)
		{
			SetLayerRecursively(SkierClone, OptionsRoot.layer);
			ApplyLodVisibility(SkierClone);

			GhostAlphaBlender alphaBlender = OptionsRoot.GetComponentInChildren<GhostAlphaBlender>();
			if (alphaBlender != null)
			{
				alphaBlender.enabled = false;
			}

			FeatureMapModulator[] modulators = SkierClone.GetComponentsInChildren<FeatureMapModulator>();
			if (modulators != null)
			{
				foreach (FeatureMapModulator modulator in modulators)
				{
					modulator.A(false);
				}
			}

			IsSkierSetupDone = true;
		}

		if (IsModelReady)
		{
			this.CommitAvatarSelection(false);

			if (CurrentFeature == null)
			{
				// While a feature is open, saving waits for CloseFeature.
				this.SaveAvatarAndProfile(false);
			}
		}
	}

	public override void ExitAvatarState()
	{
		// Saves once loading has finished, before anything is torn down, while CurrentAvatar and
		// Profiles are still valid.
		if (IsModelReady)
		{
			this.SaveAvatarAndProfile(true);
		}

		// Pairs with the State.b call for menu_avatar in OnLateEnable.
		State.O("menu_avatar");

		// Both coroutines are stopped before teardown, so they cannot touch the objects destroyed
		// below.
		if (mLoadRoutine != null)
		{
			StopCoroutine(mLoadRoutine);
			mLoadRoutine = null;
		}

		if (mStartingNumberRoutine != null)
		{
			StopCoroutine(mStartingNumberRoutine);
			mStartingNumberRoutine = null;
		}
		// Clean Up
		lock (mSyncRoot)
		{
			LastStepName = null;
			// LoadStep -2 matches the reset in OnLateEnable, so the next entry starts the progress
			// bar from zero.
			LoadStep = -2;

			this.mSkierSceneLoaded = false;
			this.mSkierCreated = false;
		}

		if (AvatarCamera != null)
		{
			AvatarCamera.enabled = false;
		}

		// Restores each camera and light to the enabled flag saved at the same index; destroyed
		// ones are skipped.
		for (int i = 0; i < DisabledCameras.Count; i++)
		{
			if (DisabledCameras[i] != null)
			{
				DisabledCameras[i].enabled = DisabledCameraStates[i];
			}
		}

		DisabledCameras.Clear();
		DisabledCameraStates.Clear();

		for (int i = 0; i < DisabledLights.Count; i++)
		{
			if (DisabledLights[i] != null)
			{
				DisabledLights[i].enabled = DisabledLightStates[i];
			}
		}

		DisabledLights.Clear();
		DisabledLightStates.Clear();

		// If OptionsRoot was never set, the scene root is looked up by name so that it is still
		// destroyed.
		if (OptionsRoot == null)
		{
			OptionsRoot = GameObject.Find("OptionsAvatar");
		}

		if (OptionsRoot != null)
		{
			Destroy(OptionsRoot);
			OptionsRoot = null;
		}

		AvatarCamera = null;
		IsModelReady = false;
		IsSkierSetupDone = false;

		aG();
		State.ar<MenuBarManager>().UnregisterState(this);
		base.ExitAvatarState();
	}

	/// <summary>
	/// Resolves the managers used by this state.
	/// </summary>
	public override void ResolveManagers()
	{
		base.ResolveManagers();

		Economy = State.ar<EconomyManager>();
		BillingManager = State.ar<IabManager>();
		Profiles = State.ar<ProfileManager>();
		AssetManager = State.ar<AssetReplacementManager>();
		// The edition is cast to XmlGameEdition, so the game arguments must carry an edition of
		// that type.
		Edition = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
	}

	public override void HandleStateEvent(object message, ref bool handled)
	{
		global::Data.Models.ProfileEvent loginStateEvent = message as global::Data.Models.ProfileEvent;
		ProfileManager.ProfileChangedEvent profileStateEvent = message as ProfileManager.ProfileChangedEvent;

		// Profile changes, login events with aSU 0 and feature unlocks only set a flag, and the
		// reload happens at the next CommitAvatarSelection; a bonus payload refreshes the lock
		// icons of the current cells at once.
		if (profileStateEvent != null || (loginStateEvent != null && loginStateEvent.aSU == 0))
		{
			this.mReloadRequested = true;
		}
		else if (message is StateGameLevelUp.FeatureUnlockedRequest)
		{
			this.mReloadRequested = true;
		}
		else if (message is EconomyManager.BonusPayload && Items != null)
		{
			foreach (AvatarItem avatarItem in Items)
			{
				avatarItem.RefreshBoughtState();
			}
		}

		base.HandleStateEvent(message, ref handled);
	}

	/// <summary>
	/// Initializes the avatar customizer.
	/// See <see cref="State.OnEnable()"/>.
	/// </summary>
	protected override void OnLateEnable()
	{
		base.OnLateEnable();

		// Sends the parent state's type name along with the menu_avatar call.
		var dict = new Dictionary<string, string>();
		dict.Add("parent", Parent.GetType().Name);
		State.b("menu_avatar", dict);

		lock (mSyncRoot)
		{
			LastStepName = null;
			LoadStep = -2;

			this.mSkierSceneLoaded = false;
			this.mSkierCreated = false;
		}

		// Starts the staged loader; ExitAvatarState stops it if the state is left before loading
		// ends.
		mLoadRoutine = this.LoadAvatarScene();
		StartCoroutine(mLoadRoutine);
	}

	public override void UpdateOrdered()
	{
		// The spinner and progress bar advance only while the spinner image is visible; the bar
		// width is the captured full width times LoadProgress.
		if (mSpinner != null && ImageSpinner != null && ImageSpinner.Visible)
		{
			mSpinner.Update();

			if (ImageProgress != null)
			{
				ImageProgress.b(mProgressBarRect.width * this.LoadProgress);
			}
		}

		// Input handling starts only once the descriptors, scroller and color picker exist, which
		// happens late in loading; until then the mouse state is reset.
		if (FeatureDescriptors != null && PageScroller != null && ColorPicker != null)
		{
			this.mWasMouseDown = this.mIsMouseDown;
			this.mIsMouseDown = Input.GetMouseButton(0);

			AvatarFeatureDescriptor descriptor = FeatureDescriptors[CustomAvatar.FeatureId.Dress];

			// While the dress screen is open, the picker is polled, and any difference from the
			// stored active color is applied through that color's descriptor.
			if (descriptor == CurrentFeature && !IsDisabledByModalState)
			{
				ColorPicker.Update();

				descriptor = FeatureDescriptors[ActiveDressColorFeature];

				if ((Color)CurrentAvatar.GetFeature(ActiveDressColorFeature) != ColorPicker.A())
				{
					descriptor.SwitchTo(descriptor, ColorPicker.A());
				}
			}

			// On the press frame, one control claims the gesture: over the brightness slider both
			// ColorPicker.ayu and PageScroller.aYC are cleared, when ColorPicker.B() holds only
			// aYC is cleared, and for the listed scroller touch states only ayu is cleared.
			// Release sets both again.
			if (mIsMouseDown && !this.mWasMouseDown)
			{
				if (SliderBrightness != null && SliderBrightness.HasMouse())
				{
					ColorPicker.ayu = false;
					PageScroller.aYC = false;
				}
				else if (ColorPicker.B())
				{
					PageScroller.aYC = false;
				}
				else if (((global::i.AppServices)PageScroller).B() == global::i.AppServices.TouchState.UpperLeft || ((global::i.AppServices)PageScroller).B() == global::i.AppServices.TouchState.Lower || ((global::i.AppServices)PageScroller).B() == default(global::i.AppServices.TouchState))
				{
					ColorPicker.ayu = false;
				}
			}
			else if (!mIsMouseDown && this.mWasMouseDown)
			{
				PageScroller.aYC = true;
				ColorPicker.ayu = true;
			}

			// Paging is frozen while a modal state is active.
			if (!this.IsDisabledByModalState)
			{
				PageScroller.Update();
			}

			// The tap handler is attached here, one update after FinishPageLayout, and
			// ClearVariationItems detaches it again.
			if (NeedsLayoutRefresh)
			{
				PageScroller.axr = this.SelectItemAtPoint;
				NeedsLayoutRefresh = false;
			}

			Vector2 touchPosition = Control.PointerPosition();

			// Hover is recomputed for every cell from the pointer position on each call.
			foreach (AvatarItem avatarItem in Items)
			{
				avatarItem.Over = avatarItem.Button != null && avatarItem.Button.GetScreenRect().Contains(touchPosition);
			}
		}
		else
		{
			this.mWasMouseDown = false;
			this.mIsMouseDown = false;
		}
	}

	/// <summary>
	/// Tap handler for the page scroller. It finds the cell whose button contains the point:
	/// tapping a new cell moves the selection and applies its variation, while tapping the selected
	/// cell again starts a purchase if it is an unowned in-app item. For such items the menu bar
	/// then shows the coin button instead of OK.
	/// </summary>
	protected void SelectItemAtPoint(Control control, Vector2 point)
	{
		if (this.IsDisabledByModalState)
		{
			return;
		}

		if (control != null)
		{
			AvatarItem avatarItem = Items.Find(delegate(AvatarItem item)
			{
				return item.Button != null && item.Button.GetScreenRect().Contains(point);
			});

			if (avatarItem != null)
			{
				var prevAvatarItem = this.SelectedItem;

				if (avatarItem != prevAvatarItem)
				{
					if (prevAvatarItem != null)
					{
						prevAvatarItem.Selected = false;
					}

					this.SelectedItem = avatarItem;
					this.SelectedItem.Selected = true;

					if (CurrentFeature.SwitchTo != null)
					{
						CurrentFeature.SwitchTo(CurrentFeature, SelectedItem.Variation);
					}
					else
					{
						global::Client.Logger.a(LogCat.GUI, "mCurrentFeatureDescriptor.SwitchTo() not implemented/set: " + avatarItem.AvatarFeatureDescriptor.FeatureId, null);
					}
				}
				else
				{
					this.SelectedItem.Selected = true;

					if (this.SelectedItem.InAppItem != null)
					{
						this.OnPurchaseRequested();
					}
				}

				UpdateConfirmButtons(true, this.SelectedItem.InAppItem != null);
			}
		}
	}

	protected Ghosts.SkiSettings CreateUserConfigSnapshot()
	{
		// Copies the game mode, track and weather from the user config into a new SkiSettings.
		XmlUserConfig config = State.ar<UserConfigManager>().Config;
		return new Ghosts.SkiSettings(config.GameMode, config.TrackName, (Weather)config.Weather);
	}

	/// <summary>
	/// Returns the flag name for the current profile location or INT if this is not known.
	/// </summary>
	protected string GetProfileFlag()
	{
		// With locations, the flag comes from the player's profile location, otherwise from the
		// edition; an empty result, including the one left by a null edition, falls back to INT.
		string sRet = string.Empty;
		XmlAppEdition mEditionConfig = State.ar<GameArgumentsBase>().Edition;
		if (mEditionConfig != null)
		{
			if (mEditionConfig.Locations.Length > 0)
			{
				sRet = mEditionConfig.GetLocationFlag(State.ar<ProfileManager>().CurrentProfile.Player.Location);
			}
			else
			{
				sRet = mEditionConfig.Flag;
			}
		}

		sRet = (sRet.Length > 0) ? sRet : "INT";

		return sRet;
	}

	protected XmlInAppItem FindInAppItem(string p_economyId)
	{
		// Returns null for an empty id, with billing off, or for an owned item, so a non-null
		// result is an item that is listed and not yet owned.
		if (string.IsNullOrEmpty(p_economyId) || Edition.InAppBilling == false || IsItemOwned(p_economyId) == true)
		{
			return null;
		}

		return InAppItems.Find(delegate(XmlInAppItem item)
		{
			return item.Id == p_economyId;
		});
	}

	/// <summary>
	/// Returns if the feature is owned or if it can be acquired without in app payment.
	/// </summary>
	/// <returns><c>true</c>, if in app item was avaiable, <c>false</c> otherwise.</returns>
	/// <param name="p_feature">P_feature.</param>
	public bool IsFeatureFree(CustomAvatar.FeatureId p_feature)
	{
		if (FeatureDescriptors != null && FeatureDescriptors.ContainsKey(p_feature))
		{
			AvatarFeatureDescriptor descriptor = FeatureDescriptors[p_feature];
			// The feature's current value, as text, becomes the index into EconomyId; features
			// without economy ids, and indices beyond the list, count as free.
			int index = global::Client.Logger.A(CurrentAvatar.GetFeature(p_feature).ToString(), 0, 10);

			if (descriptor.Feature != null && descriptor.Feature.EconomyId != null && descriptor.Feature.EconomyId.Count > 0 && index < descriptor.Feature.EconomyId.Count)
			{
				return (FindInAppItem(descriptor.Feature.EconomyId[index]) == null);
			}
		}

		return true;
	}

	/// <summary>
	/// Initializes a avatar feature settings page with grid controls (item buttons).
	/// </summary>
	/// <param name="descriptor">Avatar feature descriptor.</param>
	/// <param name="rows">Rows per page.</param>
	protected void PopulateVariationItems(AvatarFeatureDescriptor descriptor, int rows)
	{
		// Example: 4 cells per row and 3 rows give ItemsPerPage 12, so variation 14 lands on page
		// 1 at column 14 % 4 = 2 and row 14 / 4 % 3 = 0.
		ItemsPerPage = ItemsPerRow * rows;
		PageRowCount = rows;
		// The current value is cast to int, so only index-valued features can use this grid.
		int selectedItemIndex = (int)CurrentAvatar.GetFeature(descriptor.FeatureId);

		for (int i = 0; i < descriptor.NumVariations; i++)
		{
			AvatarItem avatarItem = new StateGameAvatar.AvatarItem(this, CanvasOneVariation);

			Canvas canvasPage = this.GetOrCreatePage(i / ItemsPerPage);

			// Setup the item
			avatarItem.SetupBehavior(descriptor, i, i % ItemsPerRow, i / ItemsPerRow % PageRowCount,
				selectedItemIndex == i);

			// Add avatar item to gui and reference list
			((Control)canvasPage).AddChild((Control)avatarItem.Canvas);
			Items.Add(avatarItem);
		}

		// Layout, the dots strip and scrolling to the selection run after every cell exists.
		FinishPageLayout();
	}

	/// <summary>
	/// Initializes a avatar feature settings page with three rows of items.
	/// </summary>
	/// <param name="descriptor">Avatar feature descriptor.</param>
	protected void PopulateStartingNumberItems(AvatarFeatureDescriptor descriptor)
	{
		PopulateVariationItems(descriptor, 3);
	}

	/// <summary>
	/// Post-loading action registered in StepLoadSkierScene: it keeps the SkierScene object alive
	/// across scene loads and releases the first wait loop in LoadAvatarScene.
	/// </summary>
	protected bool KeepSkierSceneAlive()
	{
		GameObject initScene = GameObject.Find("SkierScene");

		// Make it not to be destroyed while our level loads
		DontDestroyOnLoad(initScene);

		// Tell them that we're done
		lock (mSyncRoot)
		{
			mSkierSceneLoaded = true;
		}

		return true;
	}

	/// <summary>
	/// Finishes the layout of the variation pages and selects the current item.
	/// </summary>
	protected void FinishPageLayout()
	{
		NeedsLayoutRefresh = true;

		// The dots strip shows 0.1 of its texture width per page, e.g. three pages show 0.3.
		Rect rect = ImageDots.UvRect;
		rect.width = PageCanvases.Count * 0.1f;
		ImageDots.A(rect);

		PageScroller.C();

		// The templates are hidden once they have been cloned; ClearVariationItems shows them
		// again for the next feature.
		CanvasOneVariation.Visible = false;
		CanvasOneVariationPage.Visible = false;
		CanvasSwipeContent.Visible = true;

		CanvasDots.Invalidate();

		LayoutVariationPages();

		// The selected cell is the one SetupBehavior marked from the current value; the scroller
		// moves to its page, and the menu bar shows the coin or OK button to match.
		SelectedItem = Items.Find(item => item.Selected);

		if (SelectedItem != null)
		{
			PageScroller.a(SelectedItem.Canvas.ControlParent);
			UpdateConfirmButtons(true, SelectedItem.InAppItem != null);
		}
	}

	/// <summary>
	/// A pending reload replaces this call's work. Otherwise, a true p or a countdown at 0 cancels
	/// any delayed starting-number apply (its value is already in CurrentAvatar), applies the whole
	/// avatar to the model and records the new state key; a positive countdown only ticks down.
	/// </summary>
	protected void CommitAvatarSelection(bool p = false)
	{
		if (mReloadRequested)
		{
			mReloadRequested = false;
			LoadAvatarFromProfile();
			SyncSelectedItem();
		}
		else
		{
			if (p || SaveCountdown == 0)
			{
				if (mStartingNumberRoutine != null)
				{
					StopCoroutine(mStartingNumberRoutine);
					mStartingNumberRoutine = null;
				}
				this.ActiveCustomizer.ApplyAppearance(CurrentAvatar);
				SaveCountdown = -1;
				CurrentStateKey = CurrentAvatar.ToString();
			}

			if (SaveCountdown >= 0)
			{
				SaveCountdown--;
			}
		}
	}

	protected void LayoutVariationPages()
	{
		// Pages sit side by side, each one page width to the right of the last. This method is
		// also the root control's LayoutChanged handler, so it runs again after every layout pass.
		float xMin = CanvasOneVariationPage.LocalRect.xMin;
		foreach (Magic.Gui.Unity.Controls.Canvas canvasPage in PageCanvases)
		{
			canvasPage.C(xMin);

			xMin += CanvasOneVariationPage.LocalRect.width;
		}

		foreach (AvatarItem avatarItem in Items)
		{
			avatarItem.LayoutFinished();
		}

		if (PageCanvases.Count > 0)
		{
			// Centres the dots strip by shifting it by half its unused width, e.g. width 200 with
			// a UV width of 0.3 shifts it by 70.
			float f = ImageDots.LocalRect.width * (1f - ImageDots.UvRect.width) * 0.5f;

			CanvasDots.C(CanvasDots.LocalRect.xMin + f);
			// Each row below three shortens the viewport and every page by one cell height and
			// moves the dots strip by the same amount, e.g. two rows of 90-high cells subtract 90.
			f = (3 - PageRowCount) * CanvasOneVariation.LocalRect.height;
			CanvasDots.c(CanvasDots.LocalRect.yMin - f);
			((Control)CanvasViewport).A(CanvasVariationChooser.LocalRect.height - f, false);

			foreach (Magic.Gui.Unity.Controls.Canvas canvasPage in PageCanvases)
			{
				((Control)canvasPage).A(canvasPage.LocalRect.height - f, false);
			}

			Image ImageBevel = CanvasDots.GetControlById<Image>("ImageBevel");
			if (ImageBevel != null)
			{
				ImageBevel.b(ImageBevel.LocalRect.width * ImageDots.UvRect.width);
			}
		}

		// These two are needed after the X and Y coordinates have changed to arrange their positions properly
		if (PageScroller != null)
		{
			PageScroller.A();
		}

		// Captured after layout, so the loading bar scales from the laid-out width.
		if (ImageProgress != null)
		{
			mProgressBarRect = ImageProgress.LocalRect;
		}
	}

	protected void ApplyLodVisibility(GameObject model) //Disables the LODs so only the first LOD root of each is rendered on the avatar customization scene
	{
		// Includes inactive children. Each Lod component is disabled, and the renderers under its
		// first root are enabled while those under every other root are disabled.
		Lod[] lods = model.GetComponentsInChildren<Lod>(true);
		for (int i = 0; i < lods.Length; i++)
		{
			lods[i].enabled = false;

			if (lods[i].LodRoot.Count >= 1)
				for (int j = 0; j < lods[i].LodRoot.Count; j++)
				{
					Renderer[] rend;

					rend = lods[i].LodRoot[j].GetComponentsInChildren<Renderer>(true);

					foreach (Renderer r in rend)
					{
						r.enabled = j == 0;
					}
				}
		}
	}

	/// <summary>
	/// Hands the selected cell's in-app item to the purchase state before this.aK is called with
	/// that state type.
	/// </summary>
	protected virtual void OnPurchaseRequested()
	{
		State.ar<StateGameBuyVirtualItem>().Item = SelectedItem.InAppItem;
		this.aK<StateGameBuyVirtualItem>();
	}

	protected void RandomizeAvatar()
	{
		if (this.IsDisabledByModalState)
		{
			return;
		}

		// Randomize all features, but no UI parts.
		if (CurrentFeature == null)
		{
			foreach (KeyValuePair<CustomAvatar.FeatureId, AvatarFeatureDescriptor> pair in FeatureDescriptors)
			{
				if (pair.Value.Randomize != null)
				{
					pair.Value.Randomize(pair.Value, false);
				}
			}
		}
		// Randomize the current feature
		else
		{
			if (CurrentFeature.Randomize != null)
			{
				// Unselect the current feature item.
				if (SelectedItem != null)
				{
					SelectedItem.Selected = false;
				}

				// Randomize the selected item and then choose it by his Variation number.
				CurrentFeature.Randomize(CurrentFeature, true);

				{
					// Finds the cell that matches the new value; with no cells, -1 matches nothing
					// and SelectedItem stays null.
					int variation = Items.Count > 0 ? (int)CurrentAvatar.GetFeature(CurrentFeature.FeatureId) : -1;
					SelectedItem = Items.Find(item => item.Variation == variation);
				}
			}

			// Randomize all sub-features.
			foreach (KeyValuePair<CustomAvatar.FeatureId, AvatarFeatureDescriptor> pair in FeatureDescriptors)
			{
				if (pair.Value.Randomize != null && pair.Value.MainCanvas == CurrentFeature.SecondaryCanvas)
				{
					pair.Value.Randomize(pair.Value, true);
				}
			}

			// Select the random value(s).
			if (SelectedItem != null)
			{
				SelectedItem.Selected = true;

				PageScroller.a(SelectedItem.Canvas.ControlParent);

				UpdateConfirmButtons(true, SelectedItem.InAppItem != null);
			}
		}

		// Forces the next CommitAvatarSelection to apply the randomized avatar at once.
		if (SaveCountdown > 0)
		{
			SaveCountdown = 0;
		}
	}

	/// <summary>
	/// Removes all variation items and pages.
	/// </summary>
	protected void ClearVariationItems()
	{
		// The tap handler is detached first, so cells that are being removed can no longer be hit.
		PageScroller.axr = null;

		foreach (AvatarItem avatarItem in Items)
		{
			avatarItem.Canvas.Remove();
		}

		Items.Clear();

		foreach (Magic.Gui.Unity.Controls.Canvas canvasPage in PageCanvases)
		{
			canvasPage.Remove();
		}

		PageCanvases.Clear();

		SelectedItem = null;

		CanvasOneVariation.Visible = true;
		CanvasOneVariationPage.Visible = true;
	}

	//Saves the avatar and the profile when the customization changed
	public virtual void SaveAvatarAndProfile(bool forceSave = false)
	{
		// Without force, a save happens only when the last applied state key differs from the
		// saved one, so edits still waiting in SaveCountdown are not saved yet.
		if (forceSave || SavedStateKey != CurrentStateKey)
		{
			global::App.Automation.AppServices.a().A(CurrentAvatar);
			Profiles.aM();

			SavedStateKey = CurrentStateKey;
			RefreshFeatureButtons();
		}
	}

	/// <summary>
	/// Sets the menu bar active or inactive while showing the proper buttons.
	/// </summary>
	protected void UpdateConfirmButtons(bool isActive = true, bool shopButtonShown = false)
	{
		// Coin and OK swap visibility only when activating; the menu bar registers or unregisters
		// only on a real visibility change, so repeated calls do not register twice.
		if (isActive)
		{
			ButtonCoin.Visible = shopButtonShown;
			ButtonOkay.Visible = !shopButtonShown;
		}

		if (CanvasMenuBar.Visible == isActive)
		{
			return;
		}

		CanvasMenuBar.Visible = isActive;
		if (isActive)
		{
			State.ar<MenuBarManager>().RegisterState(this);
		}
		else
		{
			State.ar<MenuBarManager>().UnregisterState(this);
		}
	}

	/// <summary>
	/// Activates model p and deactivates the others, reapplying LOD visibility to the one shown; a
	/// p outside the model array hides every model.
	/// </summary>
	protected void ShowSkierModel(int p)
	{
		if (ActiveSkierSetup == null)
		{
			return;
		}

		for (int i = 0; i < ActiveSkierSetup.Models.Length; i++)
		{

			GameObject model = ActiveSkierSetup.Models[i].gameObject;

			if (i == p)
			{
				ApplyLodVisibility(model);
			}

			model.SetActive(i == p);
		}
	}

	/// <summary>
	/// Clamps to 1..99. When the number changed or update is set, it stores the number, arms
	/// SaveCountdown, passes update to the feature, shows the patch variation selected by f.A() and
	/// updates the front-page label.
	/// </summary>
	protected void ApplyStartingNumber(int n, bool update)
	{
		n = Mathf.Clamp(n, 1, 99);

		if (CurrentAvatar.StartingNumber != n || update)
		{
			SaveCountdown = 1;

			this.CurrentAvatar.StartingNumber = n;

			CustomAvatar.AvatarFeature f = FeatureDescriptors[CustomAvatar.FeatureId.StartingNumber].Feature;

			if (f != null)
			{
				f.A(update);

				Image patchControl = CanvasStartingNumber.GetControlById<Image>("ImageStartingNumber");

				if (patchControl != null && f.Patches.Count > 0)
				{
					patchControl.A(f.Patches[0].Variations[f.A()]);
				}
			}
			if (LabelStartingNumberFrontPage != null)
			{
				LabelStartingNumberFrontPage.A(CurrentAvatar.StartingNumber.ToString());
			}
		}
	}

	/// <summary>
	/// Visually update owned items
	/// </summary>
	public void RefreshAllItems()
	{
		foreach (AvatarItem avatarItem in Items)
		{
			avatarItem.RefreshBoughtState();
		}

		// Random candidates are recomputed as well, since ownership decides which variations a
		// random pick may choose.
		foreach (AvatarFeatureDescriptor descriptor in from f in FeatureDescriptors.Values where f.Feature != null select f)
		{
			descriptor.RefreshRandomlySelectables(this);
		}
	}

	/// <summary>
	/// Changes the value of the user configuration's avatar feature.
	/// </summary>
	/// <param name="featureId">Feature to change.</param>
	/// <param name="c">Value to change for the feature.</param>
	protected virtual void SetDressColorValue(CustomAvatar.FeatureId featureId, Color c)
	{
		// Update the feature value & marking the customization as modified.
		if ((Color)CurrentAvatar.GetFeature(featureId) != c)
		{
			CurrentAvatar.SetFeature(featureId, c);
			SaveCountdown = 1;
		}

		// The customizers are updated on every call, even when the value did not change;
		// DressColor1 feeds Color0 and any other id feeds Color1.
		if (DressCustomizers != null)
		{
			foreach (DressCustomizer customizerNode in DressCustomizers)
			{
				if (featureId == CustomAvatar.FeatureId.DressColor1)
				{
					customizerNode.Color0 = c;
				}
				else
				{
					customizerNode.Color1 = c;
				}
			}
		}
	}

	protected virtual void LoadAvatarFromProfile() // Updates all features to match profile States
	{
		global::App.Automation.AppServices.a().A();

		XmlProfile profile = Profiles.CurrentProfile;
		// Works on a copy of CurrentAvatar that the app services fill using VariationCounts, so
		// each SwitchTo below compares against the old current value and marks the features that
		// changed.
		Ghosts.AvatarCustomization check = new Ghosts.AvatarCustomization(CurrentAvatar);

		global::App.Automation.AppServices.a().A(ref check, VariationCounts);

		// The flag is stored as a location id and is converted here into a FlagNames index.
		check.Flag = GetFlagIndexByLocationId(global::App.Automation.AppServices.a().B());

		IEnumerable<AvatarFeatureDescriptor> checks = from e in FeatureDescriptors
		select e.Value into feature where (feature.SwitchTo != null)
		select feature;

		// Every descriptor with a SwitchTo receives its value, including the jersey, whose
		// SwitchTo is SetJerseyNumber.
		foreach (AvatarFeatureDescriptor feature in checks)
		{
			feature.SwitchTo(feature, check.GetFeature(feature.FeatureId));
		}

		// The jersey is then recomputed from the player's nickname and applied on top of the
		// loaded value.
		CurrentAvatar.UpdateJersey(profile.Player.Nickname, (StateWorldLeaders) null);
		this.SetJerseyNumber(FeatureDescriptors[CustomAvatar.FeatureId.Jersey], CurrentAvatar.Jersey);

		if (DressCustomizers != null)
		{
			foreach (DressCustomizer customizerNode in DressCustomizers)
			{
				customizerNode.Color0 = CurrentAvatar.DressColor1;
				customizerNode.Color1 = CurrentAvatar.DressColor2;
				customizerNode.ColorblendTexture = CurrentAvatar.Dress;
			}
		}

		this.ApplyStartingNumber(CurrentAvatar.StartingNumber, true);

		// Both keys are set equal, so the reload itself does not count as an unsaved change; the
		// forced commit then applies it to the model.
		SavedStateKey = CurrentStateKey = CurrentAvatar.ToString();

		CommitAvatarSelection(true);
	}

	protected void SyncSelectedItem() // Updates Highlights to represent current defaults after randomize (and updates feature)
	{
		if (CurrentFeature == null)
		{
			return;
		}

		// The value is used directly as an index into Items, so it must be below Items.Count,
		// which holds when cells were built for 0..NumVariations-1 in order.
		int i = (int)CurrentAvatar.GetFeature(CurrentFeature.FeatureId);
		AvatarItem avatarItem = Items[i];

		if (avatarItem != null)
		{
			var prevAvatarItem = this.SelectedItem;

			if (avatarItem != prevAvatarItem)
			{
				if (prevAvatarItem != null)
				{
					prevAvatarItem.Selected = false;
				}

				this.SelectedItem = avatarItem;
				this.SelectedItem.Selected = true;
				this.SelectedItem.RefreshBoughtState();

				if (CurrentFeature.SwitchTo != null)
				{
					CurrentFeature.SwitchTo(CurrentFeature, SelectedItem.Variation);
				}
				else
				{
					global::Client.Logger.a(LogCat.GUI, "mCurrentFeatureDescriptor.SwitchTo() not implemented/set: " + avatarItem.AvatarFeatureDescriptor.FeatureId, null);
				}
			}

			UpdateConfirmButtons(true, this.SelectedItem.InAppItem != null);
		}
	}

	/// <summary>
	/// Creates pages up to index p on demand, passing CanvasContentPage0, 1, … to each clone and
	/// adding it to the swipe content; asking for page 2 with no pages yet creates three.
	/// </summary>
	protected Canvas GetOrCreatePage(int p)
	{
		while (PageCanvases.Count <= p)
		{
			Magic.Gui.Unity.Controls.Canvas canvasPage = (Magic.Gui.Unity.Controls.Canvas)CanvasOneVariationPage.b(true);

			canvasPage.a("CanvasContentPage" + PageCanvases.Count);
			PageCanvases.Add(canvasPage);

			((Control)CanvasSwipeContent).AddChild((Control)canvasPage);
		}

		return PageCanvases[p];
	}

	/// <summary>
	/// Each yield waits until the end of a frame through Step, spreading the loading over several
	/// frames and advancing the progress counter; CompleteAvatarCustomization runs between
	/// preparing the controls and waiting for the scene.
	/// </summary>
	private IEnumerator LoadAvatarScene() // Loads the scene step by step while the spinner is shown
	{
		yield return Step("first dummy");

		yield return StepLoadGui();

		yield return StepLoadSkierScene();

		yield return StepPrepareControls();

		CompleteAvatarCustomization();

		yield return Step("CollectEconomyItemsForLaterUse");

		// Polls once per frame until KeepSkierSceneAlive reports the skier scene as loaded.
		bool sceneLoaded;
		do
		{
			lock (mSyncRoot)
			{
				sceneLoaded = mSkierSceneLoaded;
			}

			if (!sceneLoaded)
			{
				yield return Step("mSemaphoreSkierSceneLoaded");
			}
		}
		while (!sceneLoaded);

		yield return StepSetupScene();

		bool skierCreated;
		do
		{
			lock (mSyncRoot)
			{
				skierCreated = mSkierCreated;
			}

			if (!skierCreated)
			{
				yield return Step("mSemaphoreSkierCreated");
			}
		}
		while (!skierCreated);

		yield return StepSetupFeatureDescriptors();

		// The same step name twice in a row advances LoadStep only once, because Step ignores a
		// repeated name.
		yield return Step("UpdateModelFromProfile");

		LoadAvatarFromProfile();

		yield return Step("UpdateModelFromProfile");


		// Clean up and shows the look
		UpdateConfirmButtons(false, false);
		CanvasSpinner.Visible = false;

		ImageBackground.Visible = true;

		CanvasMain.Visible = true;
		ButtonRandomize.Visible = true;

		mSpinner.a();

		mLoadRoutine = null;

		// Brings the clone back from the offset 100 units up where CreateSkierClone parked it.
		SkierClone.transform.localPosition = Vector3.zero;

		SkierAnimation.GetComponent<Animation>()["finish_win"].weight = 1f;
		SkierAnimation.GetComponent<Animation>()["finish_win"].enabled = true;
		SkierAnimation.Play("finish_win");

		Transform plane = OptionsRoot.transform.FindChild("SkierPlane");
		if (plane != null)
		{
			plane.gameObject.SetActive(true);
		}

		// From here on, SetupSkierRendering commits edits and ExitAvatarState saves.
		IsModelReady = true;
	}

	/// <summary>
	/// Buttons whose Tag holds no descriptor are skipped inside UpdateFeatureButton.
	/// </summary>
	private void RefreshFeatureButtons()
	{
		Button[] buttons = new Button[] { ButtonHelmet, ButtonBoots, ButtonGloves, ButtonSkiSticksBindings, ButtonGoggles, ButtonDress, ButtonStartingNumber, ButtonSkinTone, ButtonFlag };
		foreach (Button button in buttons)
		{
			if (button != null)
			{
				this.UpdateFeatureButton(button);
			}
		}
	}

	/// <summary>
	/// Clones SkierModel under OptionsAvatar/SkierPosition, parked 100 units up until loading ends,
	/// then caches the setup and customizer, switches materials and collects the dress customizers.
	/// Each missing piece logs an error and returns early, leaving the later fields unset.
	/// </summary>
	private void CreateSkierClone()
	{
		string skierModelName = "SkierModel";
		string instanceName = "OptionsAvatarSkier";

		GameObject skierModelObject = GameObject.Find(skierModelName);
		if (skierModelObject == null)
		{
			global::Client.Logger.Error("Could not find skier model", null);
			return;
		}

		SkierClone = Instantiate(skierModelObject) as GameObject;

		if (SkierClone == null)
		{
			global::Client.Logger.Error("Could not instantiate skier '" + skierModelName + "'", null);
			return;
		}

		Transform positionObject = OptionsRoot.transform.Find("SkierPosition");
		if (positionObject == null)
		{
			global::Client.Logger.Error("SkierPositions not found", null);
			return;
		}

		GameObject skierPosition = positionObject.gameObject;
		SkierClone.name = instanceName + "Model";
		SkierClone.transform.parent = skierPosition.transform;
		SkierClone.transform.localPosition = Vector3.up * 100.0f;
		SkierClone.transform.localRotation = Quaternion.identity;

		// Cache the skier model setup and customizer scripts
		ActiveSkierSetup = SkierClone.GetComponent<SkierSetup>();
		if (ActiveSkierSetup == null)
		{
			global::Client.Logger.Error("Could not find SkierSetupScript", null);
			return;
		}

		ActiveCustomizer = SkierClone.GetComponentInChildren<CustomAvatar.AvatarCustomizer>();
		if (ActiveCustomizer == null)
		{
			global::Client.Logger.Error("Could not find AvatarCustomizerScript", null);
			return;
		}

		MaterialSwitcher[] materialSwitchers = SkierClone.GetComponentsInChildren<MaterialSwitcher>();
		if (materialSwitchers != null)
		{
			foreach (MaterialSwitcher switcher in materialSwitchers)
			{
				// The customizer material is used only when dress customization is enabled and a
				// fourth material is present.
				if (Edition.DressCustomization && switcher.Materials.Length > 3 && switcher.Materials[3] != null)
				{
					switcher.A(MaterialSwitcher.EMaterial.CUSTOMIZER, true);
				}
			}
		}

		// The animation on the child named Skier, or null if there is none.
		SkierAnimation = SkierClone.GetComponentsInChildren<Animation>().Where(animation => animation.gameObject.name == "Skier").FirstOrDefault();

		FeatureMapModulator[] modulators = SkierClone.GetComponentsInChildren<FeatureMapModulator>();
		if (modulators != null)
		{
			foreach (FeatureMapModulator modulator in modulators)
			{
				modulator.A(false);
			}
		}

		// Searched under OptionsRoot, which now contains the clone.
		DressCustomizers = OptionsRoot.GetComponentsInChildren<DressCustomizer>();
	}

	private int GetLocationIdByFlag(string flag)
	{
		// Get the location Id from the Flag name
		XmlAppLocation matchingLocation = State.ar<GameArgumentsBase>().Edition.Locations.FirstOrDefault(
			location => location.Flag == flag);

		global::Client.Logger.Assert(matchingLocation != null, "Such a flag name was found in the appearance that this edition does not contain: " + flag);

		return matchingLocation.Id;
	}

	private int GetFlagIndexByLocationId(int locationId)
	{
		XmlAppLocation matchingLocation = State.ar<GameArgumentsBase>().Edition.Locations.FirstOrDefault(
			location => location.Id == locationId);

		global::Client.Logger.Assert(matchingLocation != null, "Such a flag id was found in the profile that this edition does not contain: " + locationId);

		// Returns the flag's position in FlagNames, which follows location order, or -1 if the
		// flag is absent.
		return FlagNames.IndexOf(matchingLocation.Flag);
	}

	/// <summary>
	/// Sets the layer of the object and all its children.
	/// </summary>
	private void SetLayerRecursively(GameObject target, int layer)
	{
		target.layer = layer;
		for (int i = 0; i < target.transform.childCount; i++)
		{
			SetLayerRecursively(target.transform.GetChild(i).gameObject, layer);
		}
	}

	/// <summary>
	/// Activates the OptionsAvatar root, then turns off every camera and light on a layer other
	/// than the avatar camera's, recording their earlier state for ExitAvatarState.
	/// </summary>
	private YieldInstruction StepSetupScene()
	{
		OptionsRoot = GameObject.Find("OptionsAvatar");

		if (OptionsRoot == null)
		{
			global::Client.Logger.Error("Root Scene Node not found.", null);
			// Returning null makes the coroutine wait one frame without advancing LoadStep.
			return null;
		}

		OptionsRoot.SetActive(true);

		Transform cameraParentObject = OptionsRoot.transform.Find("OptionsAvatarCamera");
		AvatarCamera = cameraParentObject.gameObject.GetComponent<Camera>();
		if (AvatarCamera == null)
		{
			global::Client.Logger.Error("OptionsAvatarCamera not found.", null);
			return null;
		}

		Object[] cameras = Object.FindObjectsOfType(typeof(Camera));
		foreach (object cameraObject in cameras)
		{
			Camera cam = cameraObject as Camera;
			if (cam != null && cam.gameObject.layer != AvatarCamera.gameObject.layer)
			{
				DisabledCameras.Add(cam);
				DisabledCameraStates.Add(cam.enabled);

				cam.enabled = false;
			}
		}

		AvatarCamera.enabled = true;

		Object[] lights = Object.FindObjectsOfType(typeof(Light));
		foreach (object lightObject in lights)
		{
			Light light = lightObject as Light;
			if (light != null && light.gameObject.layer != AvatarCamera.gameObject.layer)
			{
				DisabledLights.Add(light);
				DisabledLightStates.Add(light.enabled);

				light.enabled = false;
			}
		}

		CreateSkierClone();

		lock (mSyncRoot)
		{
			this.mSkierCreated = true;
		}

		return Step("StepCreateSkierClone");
	}

	private YieldInstruction StepLoadGui()
	{
		// One edition id uses its own GUI template set; every other edition uses default.
		List<string> templates = new List<string>() { Edition.Id == "CH_BRAVELOR_MAIN_MOBILE" ? "CH_BRAVELOR" : "default" };

		base.A((global::Client.GuiLayout)GuiReader.A(this, "StateGameAvatar", templates));
		((Control)(object)RootControl).LayoutChanged = LayoutVariationPages;
		RootControl.PerformLayout();

		// The spinner animates ImageSpinner until LoadAvatarScene calls mSpinner.a().
		mSpinner = new global::i.LoadingSpinner(ImageSpinner);
		mSpinner.Start();

		return Step("StepLoadGui");
	}

	private YieldInstruction StepLoadSkierScene()
	{
		// The skier scene is loaded only if no SkierScene object exists yet; in either case
		// KeepSkierSceneAlive runs as the post-loading action InitScene.
		this.LoadSceneBundle("OptionsAvatar", true);

		// Load the skier level only, if the init scene doesn't do it by itself
		GameObject initScene = GameObject.Find("SkierScene");
		if (!initScene)
		{
			this.LoadSceneBundle("Skier", true);
		}

		this.AddPostLoadingAction("InitScene", new global::K.PostLoadingAction(KeepSkierSceneAlive));

		return Step("StepLoadSkierScene");
	}

	private YieldInstruction StepPrepareControls()
	{
		ColorPicker = new global::i.ColorPicker(ImageColorWheel, ImageColorPicker, SliderBrightness, CanvasWheelActiveArea, null);
		ColorPicker.ayU.Set(0.098f, 0.745f);

		CurrentFeature = null;

		CanvasVariationChooser.Visible = false;
		CanvasSwipeContent.Visible = false;
		CanvasOneVariation.Visible = false;

		// OK and Cancel share one handler, which tells them apart by button.
		ButtonCancel.OnAction = ButtonOkay.OnAction = OnConfirmOrCancelPressed;
		ButtonCoin.OnAction = OnCoinPressed;
		ButtonRandomize.OnAction = OnRandomizePressed;

		return Step("StepPrepareTheControls");
	}

	/// <summary>
	/// Loads Textures/Avatar/&lt;FeatureId&gt;/&lt;name&gt;.png into ImageButton&lt;FeatureId&gt;
	/// on the main canvas. The name is the looked-up value, with negative values becoming 0; the
	/// flag button uses the profile flag and skin tone uses value * 2 + PlayerModel. The starting
	/// number button only has its image made visible.
	/// </summary>
	private void UpdateFeatureButton(Button o) //Updates the image of an avatar feature button from the current customization
	{
		AvatarFeatureDescriptor descriptor = (AvatarFeatureDescriptor)o.Tag;
		if (descriptor == null)
		{
			return;
		}

		int lookupFeatureId = global::App.Automation.AppServices.a().A(descriptor.FeatureId);
		if (lookupFeatureId < 0)
		{
			lookupFeatureId = 0;
		}

		Magic.Gui.Unity.Controls.Image imageDressColor = this.CanvasMain.FindAll<Magic.Gui.Unity.Controls.Image>("ImageButton" + descriptor.FeatureId).FirstOrDefault();
		if (imageDressColor != null)
		{
			imageDressColor.Visible = true;
			string imageName = lookupFeatureId.ToString();

			if (o == ButtonFlag)
			{
				imageName = GetProfileFlag();

				Magic.Gui.Unity.Controls.Image backgroundImageControl = CanvasMain.GetControlById<Image>("ImageFlagBackground");
				backgroundImageControl.Visible = true;
			}
			else if (o == ButtonSkinTone)
			{
				imageName = (lookupFeatureId * 2 + CurrentAvatar.PlayerModel).ToString();
			}
			else if (o == ButtonStartingNumber)
			{
				return;
			}
			global::Client.Logger.A(LogCat.GUI, "featureId " + descriptor.FeatureId + " value " + imageName);
			imageDressColor.A(GuiHelper.LoadTexture(this, "Textures/Avatar/" + descriptor.FeatureId.ToString(string.Empty) + "/" + imageName + ".png", true));
		}
		else
		{
			global::Client.Logger.LogWarning(LogCat.GUI, "Image belonging to avatar button " + o.Id.ToString() + " not set in flashbuilder", null);
		}
	}

	/// <summary>
	/// Requests if a specific item was aquired (is owned).
	/// </summary>
	/// <returns><c>true</c>, if the item was owned, <c>false</c> otherwise.</returns>
	/// <param name="p_economyId">Economy identifier.</param>
	private bool IsItemOwned(string p_economyId)
	{
		// With billing off everything counts as owned. With billing on, an empty id is not owned,
		// and until the inventory is initialized and present every item reads as not owned.
		if (Edition.InAppBilling == false)
		{
			return true;
		}
		if (string.IsNullOrEmpty(p_economyId))
		{
			return false;
		}

		if (Economy.InventoryInitialized == false)
		{
			global::Client.Logger.a(LogCat.STATE, "Inventory not initialized yet!", null);
		}
		else if (BillingManager.Inventory != null)
		{
			return BillingManager.Inventory.A().Get(p_economyId) > 0;
		}
		else
		{
			global::Client.Logger.a(LogCat.STATE, "mIabManager.Inventory == null", null);
		}
		return false;
	}

	/// <summary>
	/// Counts the loading steps to observe the loading progress.
	/// </summary>
	/// <returns>The next processing step.</returns>
	/// <param name="p_reason">Called from (the name of the step).</param>
	private YieldInstruction Step(string p_reason = null)
	{
		// A repeated non-null reason is counted once, so two Step("UpdateModelFromProfile") calls
		// in a row raise LoadStep by 1, while null reasons always count. Every call returns a wait
		// for the end of the frame.
		if (LastStepName != p_reason || p_reason == null)
		{
			LastStepName = p_reason;
			LoadStep++;
		}

		return new WaitForEndOfFrame();
	}

	/// <summary>
	/// This opens a new canvas for the avatar customization buttons, aka. the onPress handler of the avatar trait buttons.
	/// </summary>
	/// <param name="o">The button which fired the event.</param>
	private void OnFeatureButtonPressed(Button o)
	{
		// The descriptor comes from the Tag set in StepSetupFeatureDescriptors.
		this.OpenFeature((AvatarFeatureDescriptor)o.Tag);
	}

	private void OnDressColorButtonPressed(Button o)
	{
		this.SelectDressColorButton(o);
	}

	private void OnFemalePressed(Button o)
	{
		this.SelectGender(o);
	}

	private void OnMalePressed(Button o)
	{
		this.SelectGender(o);
	}

	private void OnStartingNumberButtonPressed(Button o)
	{
		this.AdjustStartingNumber(o);
	}

	private void OnStartingNumberSliderChanged(Magic.Gui.Unity.Controls.Slider o)
	{
		this.ApplyStartingNumberSlider(o);
	}

	private void OnConfirmOrCancelPressed(Button o)
	{
		// Cancel is detected by identity with ButtonCancel; any other button confirms.
		this.CloseFeature(this.CurrentFeature, o == this.ButtonCancel);
	}

	private void OnCoinPressed(Button o)
	{
		this.OnPurchaseRequested();
	}

	private void OnRandomizePressed(Button o)
	{
		RandomizeAvatar();
	}

	#endregion               // #region Methods
}
