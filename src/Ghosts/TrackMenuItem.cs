/*
 * Builds and drives one entry in a track-selection menu: it finds its controls on a per-track
 * canvas, decides whether the track is locked, and shows practice or tournament details, weather
 * choices and a play button. The usual order is construction, BindControls, then
 * UpdateUnlockState. UpdateUnlockState loads the qualifier and tournament entries and the
 * competition rank, chooses a lock state, computes the tournament state from the entry dates and
 * redraws the panels. LockState, TournamentStatus, IsQualified and the two activator entries are
 * shared state that the display methods read, so the redraws only make sense after
 * UpdateUnlockState or UpdateTournamentState has set them. Weather radio clicks and the play
 * button write the choice for this track back to the user config.
 */
using Client;
using Game2;
using System;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

namespace Ghosts
{
	/// <summary>
	/// The static Profiles and RaceNewGameState fields are shared by every instance and are
	/// reassigned each time an item is constructed.
	/// </summary>
	public class TrackMenuItem
	{
		public Button ButtonPlay;

		public Canvas Canvas;

		public Canvas CanvasInfo;

		public Canvas CanvasInfoTournamentLocked;

		public Canvas CanvasInfoTournamentUnlocked;

		public Canvas CanvasLocked;

		public Canvas CanvasWeatherSelection;

		public Image ImageWeather;

		public bool IsQualified;

		public XmlTrackActivatorEntry QualifierEntry;

		/// <summary>
		/// Starts as Locked because that is the first enum member, so a new item counts as locked
		/// until something unlocks it or it is owned.
		/// </summary>
		public TrackMenuItem.TrackLockState LockState;

		public XmlTrackActivatorEntry TournamentEntry;

		public global::Data.Models.CompetitionRank CompetitionRank;

		protected static ProfileManager Profiles;

		protected static StateGameRaceNewGame RaceNewGameState;

		protected Button RankingButton;

		protected XmlGameUserConfig UserConfig;

		protected bool IsInitialized;

		protected EconomyManager Economy;

		protected XmlGameEdition Edition;

		protected Image BackgroundImage;

		protected Image TitleBackgroundImage;

		protected Image TournamentTitleImage;

		protected Image TournamentBackgroundImage;

		protected Image TournamentBorderImage;

		private Image trackImage;

		/// <summary>
		/// Set to true only at the end of UpdateUnlockState, once the lock and tournament states
		/// have been worked out.
		/// </summary>
		private bool resolved;

		/// <summary>
		/// Fixed at construction from the user config race type. It chooses between the practice
		/// panel and the tournament panel in RefreshDisplay.
		/// </summary>
		private bool isRaceMode;

		protected Label ActivationDateLabel;

		protected Label InfoLabel;

		protected Label NameLabel;

		protected Label StartDateLabel;

		protected bool IsActive;

		protected Action<TrackMenuItem> SelectionCallback;

		protected RadioButton IceWeatherButton;

		protected RadioButton SnowWeatherButton;

		protected RadioButton SunWeatherButton;

		/// <summary>
		/// Holds the integer that each weather branch pairs with its radio button. It is persisted
		/// per track and copied into the config when play is clicked.
		/// </summary>
		private int selectedWeather;

		protected State GameState;

		protected Text TournamentInfoText;

		protected Text UnlockText;

		/// <summary>
		/// Localized once in BindControls so that UpdateCountdown can reuse it instead of looking
		/// it up again on every call.
		/// </summary>
		private string runningInfoTemplate;

		protected XmlAppTrack Track;

		/// <summary>
		/// Starts as NOTSTARTED. UpdateTournamentState replaces it, using UNKNOWN whenever no
		/// tournament applies.
		/// </summary>
		public global::Data.Models.TournamentRequest.TournamentState TournamentStatus = global::Data.Models.TournamentRequest.TournamentState.NOTSTARTED;

		public TrackMenuItem(State parentState, Canvas rootCanvas, XmlAppTrack track, Action<TrackMenuItem> onClick)
		{
			// Only stores references and reads the config. No control is touched until
			// BindControls runs, and RefreshDisplay returns false until then.
			this.GameState = parentState;
			this.Track = track;
			this.Canvas = rootCanvas;
			this.IsInitialized = false;
			this.SelectionCallback = onClick;
			this.UserConfig = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;
			this.isRaceMode = (this.UserConfig.RaceType == (int)global::Data.Models.TournamentRequest.RaceType.RACE);
			this.Edition = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
			TrackMenuItem.RaceNewGameState = State.ar<StateGameRaceNewGame>();
			TrackMenuItem.Profiles = State.ar<ProfileManager>();
		}

		public int TrackId() => this.Track.Id;

		public bool IsResolved() => this.resolved;

		public string TrackName() => this.Track.Name;

		/// <summary>
		/// False whenever the runtime flag is on, because that flag unlocks every track. Otherwise
		/// it is true for time-unlocked tracks that have no enabled qualifier entry yet.
		/// </summary>
		public virtual bool IsAwaitingUnlock()
		{
			return !global::Client.Logger.IsEnabled(global::RuntimeFlags.FeatureToggles.aie) && (this.TrackSetting().IsUnlockedOverTime() && (this.QualifierEntry == null || !this.QualifierEntry.IsEnabled));
		}

		/// <summary>
		/// GetCachedTrackData and d return the same Track.Setting object as TrackSetting; nothing
		/// is cached here.
		/// </summary>
		public XmlTrackSetting TrackSetting() => this.Track.Setting;
		public XmlTrackSetting GetCachedTrackData() => this.TrackSetting();
		public XmlTrackSetting d() => this.TrackSetting();

		public override string ToString()
		{
			return this.TrackName();
		}

		/// <summary>
		/// A track is purchasable only if it is premium or early access and the shop section also
		/// has an article under the track's name.
		/// </summary>
		public virtual bool IsPurchasable()
		{
			return (this.TrackSetting().IsPremium() || this.TrackSetting().IsEarlyAccess()) && global::BuildConfiguration.AppConfigStore.GetSection<XmlShop>().HasArticleForThisApp(this.TrackName());
		}

		/// <summary>
		/// Must run before UpdateUnlockState and the display methods, because they use the control
		/// fields assigned here without checking for null.
		/// </summary>
		public virtual void BindControls()
		{
			this.Canvas.Visible = true;
			this.Economy = State.ar<EconomyManager>();
			this.BackgroundImage = this.Canvas.GetControlById<Image>("ImageBg");
			this.TitleBackgroundImage = this.Canvas.GetControlById<Image>("ImageBgTitle");
			this.TournamentTitleImage = this.Canvas.GetControlById<Image>("ImageBgTitleTournament");
			this.TournamentBackgroundImage = this.Canvas.GetControlById<Image>("ImageBgTournament");
			this.TournamentBorderImage = this.Canvas.GetControlById<Image>("ImageBorderTournament");
			// The normal background is shown and the tournament images are hidden until
			// UpdateBackgrounds learns that a tournament is running.
			this.BackgroundImage.Visible = (this.TitleBackgroundImage.Visible = true);
			this.TournamentTitleImage.Visible = (this.TournamentBackgroundImage.Visible = (this.TournamentBorderImage.Visible = false));
			this.CanvasLocked = this.Canvas.GetControlById<Canvas>("CanvasLocked");
			this.ButtonPlay = this.Canvas.GetControlById<Button>("ButtonPlay");
			this.CanvasWeatherSelection = this.Canvas.GetControlById<Canvas>("CanvasWeatherSelection");
			this.CanvasInfo = this.Canvas.GetControlById<Canvas>("CanvasInfo");
			this.CanvasInfoTournamentLocked = this.Canvas.GetControlById<Canvas>("CanvasInfoTournamentLocked");
			this.CanvasInfoTournamentUnlocked = this.Canvas.GetControlById<Canvas>("CanvasInfoTournamentUnlocked");
			this.ImageWeather = this.Canvas.GetControlById<Image>("ImageWeather");
			this.TournamentInfoText = this.Canvas.GetControlById<Text>("TextTournamentInfo");
			this.UnlockText = this.Canvas.GetControlById<Text>("TextUnlock");
			this.RankingButton = this.Canvas.GetControlById<Button>("ButtonRanking");
			this.InfoLabel = this.Canvas.GetControlById<Label>("LabelInfo");
			this.StartDateLabel = this.Canvas.GetControlById<Label>("LabelStartDate");
			// Builds the key by adding ".Running" to the info text's own TextKey.
			this.runningInfoTemplate = Localizer.C(((Control)this.TournamentInfoText).TextKey + ".Running");
			this.CanvasWeatherSelection.Visible = false;
			this.CanvasInfoTournamentLocked.Visible = false;
			this.CanvasInfoTournamentUnlocked.Visible = false;
			this.ImageWeather.Visible = false;
			this.CanvasLocked.Visible = false;
			this.SunWeatherButton = this.Canvas.GetControlById<RadioButton>("RadioButtonSun");
			this.SnowWeatherButton = this.Canvas.GetControlById<RadioButton>("RadioButtonSnow");
			this.IceWeatherButton = this.Canvas.GetControlById<RadioButton>("RadioButtonIce");
			((Control)this.SunWeatherButton).a(this.SunWeatherButton.Id + this.TrackName());
			((Control)this.SnowWeatherButton).a(this.SnowWeatherButton.Id + this.TrackName());
			((Control)this.IceWeatherButton).a(this.IceWeatherButton.Id + this.TrackName());
			// Adding the track name gives each item's three radio buttons a group name of their
			// own, separate from the groups of other items' buttons.
			this.SunWeatherButton.GroupName += this.TrackName();
			this.SnowWeatherButton.GroupName += this.TrackName();
			this.IceWeatherButton.GroupName += this.TrackName();
			this.SunWeatherButton.OnAction = new Action<Button>(this.OnSunClicked);
			this.SnowWeatherButton.OnAction = new Action<Button>(this.OnSnowClicked);
			this.IceWeatherButton.OnAction = new Action<Button>(this.OnIceClicked);
			// Sun is used when the config has no stored weather for this track name.
			Weather weather = Weather.SUN;
			if (this.UserConfig.TrackWeather.Dictionary.ContainsKey(this.TrackName()))
			{
				weather = (Weather)this.UserConfig.TrackWeather[this.TrackName()];
			}
			// Any stored value other than ICE or SNOW falls to the sun button. Each branch also
			// records the integer that the matching click handler stores.
			switch (weather)
			{
			case Weather.ICE:
				this.IceWeatherButton.B(true);
				this.selectedWeather = 2;
				break;
			case Weather.SNOW:
				this.SnowWeatherButton.B(true);
				this.selectedWeather = 4;
				break;
			default:
				this.SunWeatherButton.B(true);
				this.selectedWeather = 3;
				break;
			}
			((Control)this.ButtonPlay).a("ButtonPlay" + this.TrackName());
			this.ButtonPlay.OnAction = new Action<Button>(this.OnPlayClicked);
			string displayName = Localizer.C(this.Track.Name);
			this.NameLabel = this.Canvas.GetControlById<Label>("LabelName");
			this.NameLabel.A(displayName);
			this.ActivationDateLabel = this.Canvas.GetControlById<Label>("LabelActivationDate");
			this.ActivationDateLabel.A(string.Empty);
			this.trackImage = this.Canvas.GetControlById<Image>("ImageTrack");
			// For example, an empty UnityTrack and the name "Alpine" load
			// "Gui/Textures/MapAlpine.png".
			string mapName = string.IsNullOrEmpty(this.Track.UnityTrack) ? this.Track.Name : this.Track.UnityTrack;
			this.trackImage.A(AssetBundleManager.LoadAssetWithDependencies(this.GameState, "Gui/Textures/Map" + mapName + ".png", true) as UnityEngine.Texture2D);
			this.IsInitialized = true;
		}

		/// <summary>
		/// Formats with the "g" short date and time pattern, using a culture built from the
		/// edition's culture and the user's language.
		/// </summary>
		public static string FormatDateTime(DateTime date)
		{
			string language = State.ar<UserConfigManager>().Config.Language;
			string culture = State.ar<GameArgumentsBase>().Edition.Culture;
			CultureInfo cultureProvider = LocaleUtility.CreateCulture(culture, language);
			return date.ToString("g", cultureProvider);
		}

		/// <summary>
		/// Needs both rank fields to be positive, otherwise it returns the placeholder. The first
		/// field is divided by 1000 and split into minutes and seconds. For example, 83456 with
		/// rank 5 gives 83.456 s, which is 1 minute and 23.456 s, so the result is "1:23.456 (5.)".
		/// </summary>
		public static string FormatRank(global::Data.Models.CompetitionRank rank)
		{
			if (rank != null && rank.aSY > 0 && rank.aSx > 0)
			{
				int v = rank.aSY;
				float seconds = (float)v / 1000f;
				int minutes = (int)(seconds / 60f);
				seconds -= minutes * 60;
				string timeText = minutes + ":" + seconds.ToString("00.000");
				string rankText = "(" + rank.aSx + ".)";
				return timeText + " " + rankText;
			}
			return "--:--.---";
		}

		/// <summary>
		/// Requires BindControls first. It reloads the entries and rank, then chooses the lock: the
		/// runtime flag always unlocks, an enabled entry unlocks only if the track is owned, and
		/// every other case goes through ApplyLockState. After that it recomputes the tournament
		/// state, redraws and marks the item resolved.
		/// </summary>
		public virtual void UpdateUnlockState()
		{
			this.LoadEntries();
			this.TournamentInfoText.Visible = false;
			if (global::Client.Logger.IsEnabled(global::RuntimeFlags.FeatureToggles.aie))
			{
				global::Client.Logger.A(LogCat.TRACK_ACTIVATION, "Unlocking " + this.TrackName() + " because of runtime flag");
				this.ShowUnlocked();
			}
			else if ((this.QualifierEntry != null && this.QualifierEntry.IsEnabled) || (this.TournamentEntry != null && this.TournamentEntry.IsEnabled))
			{
				if (this.IsOwned())
				{
					global::Client.Logger.A(LogCat.TRACK_ACTIVATION, "Unlocking " + this.TrackName() + " because it is owned");
					this.ShowUnlocked();
				}
				else
				{
					global::Client.Logger.A(LogCat.TRACK_ACTIVATION, "Locking " + this.TrackName() + " because it is not owned");
					this.ApplyLockState();
				}
			}
			else
			{
				// This branch only picks the reason that is logged; every path through it ends in
				// ApplyLockState.
				if (this.QualifierEntry == null || !this.QualifierEntry.IsEnabled)
				{
					global::Client.Logger.A(LogCat.TRACK_ACTIVATION, string.Concat(new string[]
					{
						"Locking ",
						this.TrackName(),
						" because qualifier entry null or disabled"
					}));
				}
				else if (this.TournamentEntry == null || !this.TournamentEntry.IsEnabled)
				{
					global::Client.Logger.A(LogCat.TRACK_ACTIVATION, string.Concat(new string[]
					{
						"Locking ",
						this.TrackName(),
						" because tournament entry not valid or disabled"
					}));
				}
				else
				{
					global::Client.Logger.A(LogCat.TRACK_ACTIVATION, "Locking " + this.TrackName() + " because fuck you, thats why");
				}
				this.ApplyLockState();
			}
			this.UpdateTournamentState();
			this.RefreshDisplay();
			this.resolved = true;
		}

		/// <summary>
		/// IsQualified and CompetitionRank are cleared first so that LoadCompetitionRank starts
		/// from a clean state. LoadCompetitionRank leaves them cleared when there is no tournament
		/// entry.
		/// </summary>
		public void LoadEntries()
		{
			this.IsQualified = false;
			this.CompetitionRank = null;
			this.QualifierEntry = this.FindActivatorEntry(this.UserConfig.GameMode, this.TrackId(), true);
			this.TournamentEntry = this.FindActivatorEntry(this.UserConfig.GameMode, this.TrackId(), false);
			this.LoadCompetitionRank();
		}

		public bool IsLocked()
		{
			return !this.IsUnlocked();
		}

		/// <summary>
		/// Works only when in-app billing is on; otherwise it throws NotSupportedException. A
		/// default track that is missing from the inventory is granted through TransferItem from
		/// "freeTrack" and then reported as owned, so this check can change the inventory.
		/// </summary>
		public static bool CheckOwnership(XmlAppTrack track)
		{
			if (((XmlGameEdition)State.ar<GameArgumentsBase>().Edition).InAppBilling)
			{
				InAppInventory inventory = State.ar<Game>().IabManager.Inventory;
				bool owned = inventory.GetItems().Get(track.Name) > 0;
				if (track.Setting.IsDefault() && !owned)
				{
					State.ar<Game>().IabManager.Inventory.TransferItem("freeTrack", 0, track.Name, 1, true);
					owned = true;
				}
				return owned;
			}
			throw new NotSupportedException("no inapp billing is not supported for track.IsOwned");
		}

		public bool IsOwned()
		{
			return TrackMenuItem.CheckOwnership(this.Track);
		}

		public bool IsParallel()
		{
			return ((XmlGameEdition)State.ar<GameArgumentsBase>().Edition).IsParallelTrack(this.TrackName());
		}

		/// <summary>
		/// Ownership always unlocks. Otherwise the track depends on LockState, which only
		/// ShowUnlocked and ShowLocked set within this code.
		/// </summary>
		public bool IsUnlocked()
		{
			return this.IsOwned() || this.LockState == TrackMenuItem.TrackLockState.Unlocked;
		}

		/// <summary>
		/// Because IsUnlocked also reads LockState, an item that ShowUnlocked has already unlocked
		/// stays unlocked here even if it is not owned.
		/// </summary>
		protected void ApplyLockState()
		{
			if (this.IsUnlocked())
			{
				this.ShowUnlocked();
			}
			else
			{
				this.ShowLocked();
			}
		}

		protected void ShowLocked()
		{
			// The activation date comes from the qualifier entry's start. The label is only made
			// visible for tracks that unlock over time.
			if (this.QualifierEntry != null)
			{
				DateTime localStartDate = this.QualifierEntry.LocalStartDate;
				this.ActivationDateLabel.A(TrackMenuItem.FormatDateTime(localStartDate));
			}
			this.LockState = TrackMenuItem.TrackLockState.Locked;
			this.CanvasLocked.Visible = true;
			((Control)this.ButtonPlay).SetEnabled(true);
			this.ActivationDateLabel.Visible = this.TrackSetting().IsUnlockedOverTime();
			this.ImageWeather.Visible = false;
			this.CanvasWeatherSelection.Visible = false;
		}

		protected string GetPremiumText()
		{
			string text = Localizer.C("StateMenuTrackSelection.TextPremium");
			text = text.Replace("%track%", Localizer.C(this.TrackName()));
			// "%c%" is filled with a value read from EconomyManager.GetItemPrice for the track
			// name, and "%track%" with the localized track name.
			return text.Replace("%c%", string.Empty + this.Economy.GetItemPrice(this.TrackName()).ca);
		}

		protected virtual void ShowUnlocked()
		{
			this.LockState = TrackMenuItem.TrackLockState.Unlocked;
			this.CanvasLocked.Visible = false;
			this.ActivationDateLabel.Visible = false;
			// The fixed weather icon and the weather picker are shown as alternatives: a running
			// tournament shows the icon, and any other status shows the picker.
			this.ImageWeather.Visible = (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.ISRUNNING);
			this.CanvasWeatherSelection.Visible = !this.ImageWeather.Visible;
			((Control)this.ButtonPlay).SetEnabled(true);
		}

		/// <summary>
		/// Returns false without drawing until BindControls has run. In race mode only the practice
		/// panel is drawn, otherwise the tournament panel.
		/// </summary>
		public virtual bool RefreshDisplay()
		{
			if (!this.IsInitialized)
			{
				return false;
			}
			this.UpdateBackgrounds();
			if (this.isRaceMode)
			{
				this.UpdatePracticeInfo();
			}
			else
			{
				this.UpdateTournamentInfo2();
			}
			return true;
		}

		/// <summary>
		/// Outside race mode, with a tournament entry, the state comes from the entry's local
		/// dates: before the start it is NOTSTARTED, from the start up to but not including the end
		/// it is ISRUNNING, and after that ISOVER. An id listed as over forces ISOVER. In race
		/// mode, or without an entry, it stays UNKNOWN.
		/// </summary>
		public virtual void UpdateTournamentState()
		{
			global::Data.Models.TournamentRequest.TournamentState tournamentState = global::Data.Models.TournamentRequest.TournamentState.UNKNOWN;
			TrackMenuItem.TrackLockState lockState = this.LockState;
			if (!this.isRaceMode && this.TournamentEntry != null)
			{
				if (TrackMenuItem.RaceNewGameState.TournamentsThatAreOver.Contains(this.TournamentEntry.Id))
				{
					tournamentState = global::Data.Models.TournamentRequest.TournamentState.ISOVER;
				}
				else
				{
					DateTime now = DateTime.Now;
					DateTime localStartDate = this.TournamentEntry.LocalStartDate;
					DateTime localEndDate = this.TournamentEntry.LocalEndDate;
					if (now < localStartDate)
					{
						tournamentState = global::Data.Models.TournamentRequest.TournamentState.NOTSTARTED;
					}
					else if (now >= localStartDate && now < localEndDate)
					{
						tournamentState = global::Data.Models.TournamentRequest.TournamentState.ISRUNNING;
						if (this.IsQualified)
						{
							// The countdown text is only written for a qualified player and only
							// while time is left.
							TimeSpan timeSpan = this.TournamentEntry.LocalEndDate - now;
							if (timeSpan.TotalSeconds >= 0.0 && this.TournamentInfoText != null)
							{
								string text = Localizer.C(((Control)this.TournamentInfoText).TextKey + ".Running");
								text = text.Replace("%time%", this.FormatRemainingTime(timeSpan));
								this.TournamentInfoText.A(text);
							}
						}
					}
					else
					{
						tournamentState = global::Data.Models.TournamentRequest.TournamentState.ISOVER;
					}
				}
			}
			bool unlocked = this.IsOwned();
			// A time-unlocked track opens once the current time passes the qualifier start. This
			// check only runs while the local copy of the lock state is Locked.
			if (this.TrackSetting().IsUnlockedOverTime() && this.QualifierEntry != null)
			{
				DateTime qualifierStartDate = this.QualifierEntry.LocalStartDate;
				bool startReached;
				if (lockState == TrackMenuItem.TrackLockState.Locked)
				{
					DateTime now2 = DateTime.Now;
					startReached = (now2 > qualifierStartDate);
				}
				else
				{
					startReached = false;
				}
				unlocked |= startReached;
			}
			if (unlocked)
			{
				lockState = TrackMenuItem.TrackLockState.Unlocked;
				this.ShowUnlocked();
			}
			// The display is only redrawn if the tournament status or the lock state differs from
			// the stored values.
			bool changed = false;
			changed |= (tournamentState != this.TournamentStatus);
			changed |= (lockState != this.LockState);
			Logger.A(LogCat.TRACK_ACTIVATION, this.TrackName() + " setting qstate to " + lockState);
			this.LockState = lockState;
			this.TournamentStatus = tournamentState;
			if (changed)
			{
				Logger.A(LogCat.TRACK_ACTIVATION, "UpdateTrackStatus, state of " + this.TrackName() + " changed");
				this.RefreshDisplay();
			}
		}

		/// <summary>
		/// Refreshes the running countdown from the cached template. Nothing is written unless the
		/// tournament is running, the player is qualified and the remaining time is not negative.
		/// </summary>
		public virtual void UpdateCountdown()
		{
			if (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.ISRUNNING && this.IsQualified)
			{
				TimeSpan timeSpan = this.TournamentEntry.LocalEndDate - DateTime.Now;
				if (timeSpan.TotalSeconds >= 0.0 && this.TournamentInfoText != null)
				{
					string text = this.runningInfoTemplate.Replace("%time%", this.FormatRemainingTime(timeSpan));
					this.TournamentInfoText.A(text);
				}
			}
		}

		/// <summary>
		/// Both tournament canvases are hidden first, and then the one matching the lock state is
		/// shown, so each call starts from a known layout.
		/// </summary>
		protected virtual bool UpdateTournamentInfo2()
		{
			if (!this.IsInitialized)
			{
				return false;
			}
			this.CanvasInfoTournamentLocked.Visible = (this.CanvasInfoTournamentUnlocked.Visible = false);
			if (this.TournamentEntry != null)
			{
				this.CanvasInfo.Visible = false;
				this.CanvasInfoTournamentUnlocked.Visible = this.IsUnlocked();
				this.CanvasInfoTournamentLocked.Visible = this.IsLocked();
				this.ImageWeather.Visible = (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.ISRUNNING);
				this.CanvasWeatherSelection.Visible = (this.IsUnlocked() && !this.ImageWeather.Visible);
				// SNOW and ICE have their own icons; every other weather id gets the sun icon.
				Weather weather = (Weather)this.TournamentEntry.WeatherId;
				switch (weather)
				{
				case Weather.SNOW:
					this.ImageWeather.A(AssetBundleManager.LoadAssetWithDependencies(this.GameState, "Gui/Textures/IconSnow.png", true) as UnityEngine.Texture2D);
					break;
				case Weather.ICE:
					this.ImageWeather.A(AssetBundleManager.LoadAssetWithDependencies(this.GameState, "Gui/Textures/IconIce.png", true) as UnityEngine.Texture2D);
					break;
				default:
					this.ImageWeather.A(AssetBundleManager.LoadAssetWithDependencies(this.GameState, "Gui/Textures/IconSun.png", true) as UnityEngine.Texture2D);
					break;
				}
				// Assigning OnAction replaces the handler, so calling this repeatedly does not
				// stack up handlers on the info buttons.
				Button infoButton = this.CanvasInfoTournamentLocked.GetControlById<Button>("ButtonInfo");
				infoButton.OnAction = new Action<Button>(this.OnLockedInfoClicked);
				infoButton = this.CanvasInfoTournamentUnlocked.GetControlById<Button>("ButtonInfo");
				infoButton.OnAction = new Action<Button>(this.OnUnlockedInfoClicked);
				if (this.CanvasInfoTournamentLocked.Visible)
				{
					this.StartDateLabel.A(TrackMenuItem.FormatDateTime(this.TournamentEntry.LocalStartDate));
				}
				// The info label shows the start date before the tournament and the formatted rank
				// while it runs or after it is over. For UNKNOWN both texts are cleared.
				if (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.NOTSTARTED)
				{
					if (this.IsLocked())
					{
						this.TournamentInfoText.A(string.Empty);
					}
					else if (this.IsQualified)
					{
						this.TournamentInfoText.A(Localizer.C(((Control)this.TournamentInfoText).TextKey + ".Qualified"));
					}
					else
					{
						this.TournamentInfoText.A(Localizer.C(((Control)this.TournamentInfoText).TextKey + ".NotQualified"));
					}
					DateTime localStartDate = this.TournamentEntry.LocalStartDate;
					this.InfoLabel.A(TrackMenuItem.FormatDateTime(localStartDate));
				}
				else if (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.ISRUNNING)
				{
					if (!this.IsQualified)
					{
						string text = Localizer.C(((Control)this.TournamentInfoText).TextKey + ".NotQualified");
						this.TournamentInfoText.A(text);
					}
					this.InfoLabel.A(TrackMenuItem.FormatRank(this.CompetitionRank));
				}
				else if (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.ISOVER)
				{
					this.TournamentInfoText.A(Localizer.C(((Control)this.TournamentInfoText).TextKey + ".Over"));
					this.InfoLabel.A(TrackMenuItem.FormatRank(this.CompetitionRank));
				}
				else if (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.UNKNOWN)
				{
					this.TournamentInfoText.A(string.Empty);
					this.InfoLabel.A(string.Empty);
				}
			}
			if (this.IsLocked())
			{
				Logger.A(LogCat.TRACK_ACTIVATION, "UpdateTournamentInfo(): current track " + this.TrackName() + " locked");
				((Control)this.ButtonPlay).SetEnabled(true);
			}
			else
			{
				Logger.A(LogCat.TRACK_ACTIVATION, "UpdateTournamentInfo(): " + this.TrackName() + " is unlocked");
				((Control)this.ButtonPlay).SetEnabled(true);
				if (this.QualifierEntry == null)
				{
					Logger.A(LogCat.TRACK_ACTIVATION, "current track " + this.TrackName() + " QualifierEntry is null");
				}
			}
			// The unlock text replaces "%date%" with the qualifier start and "%track%" with the
			// localized name. It is shown only for locked, time-unlocked tracks, and the
			// tournament text is shown only when the unlock text is hidden.
			bool unlocksOverTime = this.TrackSetting().IsUnlockedOverTime();
			if (this.QualifierEntry != null)
			{
				string unlockText = Localizer.C(((Control)this.UnlockText).TextKey);
				unlockText = unlockText.Replace("%date%", TrackMenuItem.FormatDateTime(this.QualifierEntry.LocalStartDate));
				unlockText = unlockText.Replace("%track%", Localizer.C(this.TrackName()));
				this.UnlockText.A(unlockText);
			}
			this.UnlockText.Visible = (unlocksOverTime && this.IsLocked());
			this.TournamentInfoText.Visible = (this.TrackSetting().HasTournament() && !this.UnlockText.Visible);
			// The ranking button is enabled only when the localized "EditionRankingUrl" is not
			// empty.
			string rankingUrl = Localizer.Get("EditionRankingUrl", string.Empty);
			if (string.IsNullOrEmpty(rankingUrl))
			{
				((Control)this.RankingButton).SetEnabled(false);
			}
			else
			{
				((Control)this.RankingButton).SetEnabled(true);
				this.RankingButton.OnAction = new Action<Button>(this.OnRankingClicked);
			}
			return true;
		}

		/// <summary>
		/// The default profile never has a rank or qualification. Otherwise the rank is looked up
		/// by the tournament entry id, and IsQualified is true only when a rank is found and its
		/// aSw flag is set. The redraw at the end returns early if the controls are not bound yet.
		/// </summary>
		public void LoadCompetitionRank()
		{
			bool isDefaultProfile = State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile;
			if (isDefaultProfile)
			{
				this.CompetitionRank = null;
				this.IsQualified = false;
			}
			else
			{
				if (this.TournamentEntry != null)
				{
					Dictionary<int, global::Data.Models.CompetitionRank> competitionRanks = State.ar<GameDataManager>().CompetitionRanks;
					if (competitionRanks != null)
					{
						competitionRanks.TryGetValue(this.TournamentEntry.Id, out this.CompetitionRank);
					}
					this.IsQualified = (this.CompetitionRank != null && this.CompetitionRank.aSw);
				}
				this.RefreshDisplay();
			}
		}

		/// <summary>
		/// UpdatePracticeInfo returns at once outside race mode, so only the panel for the current
		/// mode changes.
		/// </summary>
		public void Refresh()
		{
			this.NameLabel.A(Localizer.C(this.TrackName()));
			this.UpdateTournamentInfo2();
			this.UpdatePracticeInfo();
		}

		/// <summary>
		/// Returns the first entry that matches the mode, the track id and the qualifier flag, or
		/// null if none does. Because of this, an entry id that appears twice can only ever find
		/// its first match.
		/// </summary>
		private XmlTrackActivatorEntry FindActivatorEntry(GameMode mode, int trackId, bool isQualifier)
		{
			return this.UserConfig.TrackActivation.GetDecoded().Tracks.FirstOrDefault((XmlTrackActivatorEntry entry) => entry.RaceClass == (int)mode && entry.TrackId == trackId && entry.IsQualifier == isQualifier);
		}

		/// <summary>
		/// "%nick%" becomes the player's nickname, or stays empty for the default profile.
		/// "%compId%" prefers the id of a running tournament, falls back to the qualifier id, and
		/// is otherwise empty. The url is passed by reference before the placeholders are replaced,
		/// so any change made to it there is kept.
		/// </summary>
		private void OpenRanking()
		{
			string url = Localizer.Get("EditionRankingUrl", string.Empty);
			string nickname = string.Empty;
			string competitionId = string.Empty;
			XmlProfile currentProfile = TrackMenuItem.Profiles.CurrentProfile;
			if (!currentProfile.IsDefaultProfile)
			{
				nickname = currentProfile.Player.Nickname;
			}
			if (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.ISRUNNING && this.TournamentEntry != null)
			{
				competitionId = this.TournamentEntry.Id.ToString();
			}
			else if (this.QualifierEntry != null)
			{
				competitionId = this.QualifierEntry.Id.ToString();
			}
			State.ar<WebViewPluginManager>().A(ref url);
			url = url.Replace("%nick%", nickname);
			url = url.Replace("%compId%", competitionId);
			this.GameState.aK<WebViewPluginManager>().J(url);
		}

		/// <summary>
		/// Returns quietly if the controls are not bound. The normal and tournament background sets
		/// are always shown as opposites, depending on whether a tournament is running.
		/// </summary>
		private void UpdateBackgrounds()
		{
			if (this.BackgroundImage == null)
			{
				return;
			}
			this.BackgroundImage.Visible = (this.TitleBackgroundImage.Visible = (this.TournamentStatus != global::Data.Models.TournamentRequest.TournamentState.ISRUNNING));
			this.TournamentTitleImage.Visible = (this.TournamentBackgroundImage.Visible = (this.TournamentBorderImage.Visible = (this.TournamentStatus == global::Data.Models.TournamentRequest.TournamentState.ISRUNNING)));
		}

		/// <summary>
		/// For example, 3725 seconds gives 62 minutes and 1 hour, so 2 minutes are left over, and
		/// 3725 − 3600 − 120 leaves 5 seconds: "1:02:05". Hours are not padded, and fractions of a
		/// second are cut off.
		/// </summary>
		private string FormatRemainingTime(TimeSpan t)
		{
			int seconds = (int)t.TotalSeconds;
			int minutes = seconds / 60;
			int hours = minutes / 60;
			minutes -= hours * 60;
			seconds -= hours * 3600 + minutes * 60;
			return string.Concat(new object[]
			{
				hours,
				":",
				minutes.ToString("00"),
				":",
				seconds.ToString("00")
			});
		}

		/// <summary>
		/// A locked track shows the unlock date if it unlocks over time and has a qualifier,
		/// otherwise the premium text if it is premium. Any other locked track leaves both texts
		/// hidden. An unlocked track shows title and text keys built from the weather enum name of
		/// selectedWeather.
		/// </summary>
		private void UpdatePracticeInfo()
		{
			if (!this.isRaceMode)
			{
				return;
			}
			this.CanvasInfo.Visible = true;
			this.CanvasInfoTournamentLocked.Visible = (this.CanvasInfoTournamentUnlocked.Visible = false);
			Label titleLabel = this.CanvasInfo.GetControlById<Label>("LabelTitle");
			Text infoText = this.CanvasInfo.GetControlById<Text>("TextInfo");
			titleLabel.Visible = false;
			infoText.Visible = false;
			if (this.IsLocked())
			{
				if (this.TrackSetting().IsUnlockedOverTime() && this.QualifierEntry != null)
				{
					titleLabel.Visible = false;
					infoText.Visible = true;
					string text = Localizer.C("StateMenuTrackSelection.TextUnlock");
					text = text.Replace("%track%", Localizer.C(this.TrackName()));
					text = text.Replace("%date%", TrackMenuItem.FormatDateTime(this.QualifierEntry.LocalStartDate));
					infoText.A(text);
					return;
				}
				if (this.TrackSetting().IsPremium())
				{
					titleLabel.Visible = false;
					infoText.Visible = true;
					infoText.A(this.GetPremiumText());
					return;
				}
			}
			else
			{
				titleLabel.Visible = true;
				infoText.Visible = true;
				titleLabel.A(Localizer.C("StateMenuTrackSelection.InfoPractice.Title." + (Weather)this.selectedWeather));
				infoText.A(Localizer.C("StateMenuTrackSelection.InfoPractice.Text." + (Weather)this.selectedWeather));
			}
		}

		/// <summary>
		/// The choice is stored in the per-track weather map, so BindControls restores it the next
		/// time the item is built.
		/// </summary>
		private void OnSunClicked(Button button)
		{
			this.UserConfig.TrackWeather[this.TrackName()] = (this.selectedWeather = 3);
			this.UpdatePracticeInfo();
		}

		private void OnSnowClicked(Button button)
		{
			this.UserConfig.TrackWeather[this.TrackName()] = (this.selectedWeather = 4);
			this.UpdatePracticeInfo();
		}

		private void OnIceClicked(Button button)
		{
			this.UserConfig.TrackWeather[this.TrackName()] = (this.selectedWeather = 2);
			this.UpdatePracticeInfo();
		}

		/// <summary>
		/// The track name and weather are written into the config before the callback runs, so the
		/// callback can read them from there.
		/// </summary>
		private void OnPlayClicked(Button button)
		{
			this.UserConfig.TrackName = this.TrackName();
			this.UserConfig.Weather = this.selectedWeather;
			if (this.SelectionCallback != null)
			{
				this.SelectionCallback(this);
			}
		}

		/// <summary>
		/// The tournament entry is handed to the tournament info state before aK is called with
		/// that type.
		/// </summary>
		private void OnLockedInfoClicked(Button button)
		{
			State.ar<StateGameMenuTournamentInfo>().Entry = this.TournamentEntry;
			this.GameState.aK<StateGameMenuTournamentInfo>();
		}

		private void OnUnlockedInfoClicked(Button button)
		{
			State.ar<StateGameMenuTournamentInfo>().Entry = this.TournamentEntry;
			this.GameState.aK<StateGameMenuTournamentInfo>();
		}

		private void OnRankingClicked(Button button)
		{
			this.OpenRanking();
		}

		/// <summary>
		/// Locked is the first member and therefore the default value of a new LockState field.
		/// </summary>
		public enum TrackLockState
		{
			Locked,
			Unlocked
		}
	}
}
