using Client;
using Game2;
using Ghosts;
using i;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Mobile version of state that allows one to replay user's training ghost. Also allows one to switch on/off
/// various other ghosts.
/// </summary>
public class StateGameMobileRaceGhostTraining : StateGameRaceGhostTraining
{
	#region Fields

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Button ButtonDelete = null;

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Button ButtonReplayOwnGhost = null;

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Canvas CanvasShowGhost = null;

	/// <summary>
	/// Helper component for the Toggle control for showing ghost.
	/// </summary>
	private GhostToggleControl m_ToggleShowGhost = null;

	/// <summary>
	/// Persitent Config, which holds game settings.
	/// </summary>
	protected XmlGameUserConfig userConfig;

	/// <summary>
	/// Instance of user data's profile.
	/// </summary>
	protected XmlGameOfflineProfile offlineProfile;

	/// <summary>
	/// Instance of the current ModeGame.
	/// </summary>
	protected ModeGameRace raceMode;

	/// <summary>
	/// Flag, telling us if we should show ghost.
	/// </summary>
	protected bool showGhost;

	#endregion

	#region Methods

	/// <inheritdoc />
	public override void SaveGhostSettings()
	{
		// Before initialization userConfig is null, so only the base settings are saved.
		if (userConfig != null)
		{
			userConfig.ShowGhost = showGhost;
			State.GetManager<UserConfigManager>().Save();
		}
		
		base.SaveGhostSettings();
	}

	/// <inheritdoc />
	public override void InitializeGhostTraining()
	{
		base.InitializeGhostTraining();
		
		raceMode = State.GetManager<ModeGameRace>();
		
		LoadXmlData(GuiReader.ReadPopulateGui(this, "StateGameRaceGhostTraining"));
		// This is a hard cast, so a config of another type throws here, unlike the checked cast in
		// SaveGhostSettings.
		userConfig = (XmlGameUserConfig)(State.GetManager<UserConfigManager>().Config);

		m_ToggleShowGhost = new GhostToggleControl(this.CanvasShowGhost, this.OnToggleShowGhost);
		this.ButtonReplayOwnGhost.OnClicked = ButtonReplayOwnGhost_Clicked;
		this.ButtonDelete.OnClicked = ButtonDelete_Clicked;
		
		showGhost = userConfig.ShowGhost;
		m_ToggleShowGhost.SetToggleValue(showGhost);
		
		var trackName = raceMode.CurrentTrackName;
		var weather = raceMode.CurrentWeather;
		var gameMode = raceMode.CurrentGameMode;
		var ghost = string.Empty;

		offlineProfile = (XmlGameOfflineProfile) State.GetManager<OfflineProfileManager>().CurrentProfile;
		// A training ghost is stored per track, weather and game mode; a missing ghost or empty
		// data disables delete, replay and the show toggle.
		var trainingGhost = offlineProfile.GetTrainingGhost(trackName, weather, gameMode);
		if (trainingGhost != null)
			ghost = trainingGhost.Data;
		var hasGhost = !string.IsNullOrEmpty(ghost);
		m_ToggleShowGhost.SetEnabled(hasGhost);
		this.ButtonDelete.SetEnabled(hasGhost);
		this.ButtonReplayOwnGhost.SetEnabled(hasGhost);
		this.CanvasShowGhost.SetEnabled(!string.IsNullOrEmpty(ghost));
	}

	/// <summary>
	/// Called when the delete ghost was clicked.
	/// </summary>
	private void OnDeleteButtonClicked()
	{
		var trackName = raceMode.CurrentTrackName;
		var weather = raceMode.CurrentWeather;
		var gameMode = raceMode.CurrentGameMode;
		
		// After removal the controls are disabled directly, without reloading the profile.
		offlineProfile.RemoveTrainingGhost(trackName, weather, gameMode);

		var hasGhost = false;
		this.ButtonDelete.SetEnabled(hasGhost);
		m_ToggleShowGhost.SetEnabled(hasGhost);
		this.ButtonReplayOwnGhost.SetEnabled(hasGhost);
		this.CanvasShowGhost.SetEnabled(false);
	}

	/// <summary>
	/// Called when using user's training ghost button was clicked.
	/// </summary>
	private void OnReplayOwnGhostButtonClicked()
	{
		var trackName = raceMode.CurrentTrackName;
		var weather = raceMode.CurrentWeather;
		var gameMode = raceMode.CurrentGameMode;
		var ghost = string.Empty;

		var trainingGhost = offlineProfile.GetTrainingGhost(trackName, weather, gameMode);
		if (trainingGhost != null)
			ghost = trainingGhost.Data;

		// Wraps the local data in the server ghost type so one replay path serves both. Empty data
		// fails to load and shows the invalid ghost error.
		var storedGhost = new GhostRequest.GhostData
		                  {
			                  Data = ghost
		                  };
		GetGhostDataAndBeginReplay(storedGhost);
	}

	/// <summary>
	/// Called when the toggle for enabling/disabling ghost was clicked.
	/// </summary>
	private void OnButtonShowGhostClicked()
	{
		showGhost = !showGhost;
	}

	/// <summary>
	/// Retrieve the ghost data and begin replaying it.
	/// </summary>
	/// <param name="serverGhost">Ghost to replay.</param>
	private void GetGhostDataAndBeginReplay(GhostRequest.GhostData serverGhost)
	{
		var restoredGhostPacked = State.GetManager<StateGameRaceStartReplay>();
		if (RaceGameData.TryLoad(serverGhost.Data, out restoredGhostPacked.ReplayData))
		{
			restoredGhostPacked.IsSingleGhostReplay = true;
			raceMode.StopReplaying();
			raceMode.ChangeState(restoredGhostPacked);
			return;
		}

		GotoState<StateError>().Text.Set(Localizer.GetText("StateGameRaceGhost.InvalidGhost"));
	}

	/// <summary>
	/// Called, when GhostToggleControl counterpart called the Action for showing ghost.
	/// </summary>
	private void OnToggleShowGhost()
	{
		OnButtonShowGhostClicked();
	}

	/// <summary>
	/// Called when the replay own ghost button was clicked.
	/// </summary>
	/// <param name="button">Which button was clicked.</param>
	private void ButtonReplayOwnGhost_Clicked(Button button)
	{
		OnReplayOwnGhostButtonClicked();
	}

	/// <summary>
	/// Called when the delete button was clicked.
	/// </summary>
	/// <param name="button">Which button was clicked.</param>
	private void ButtonDelete_Clicked(Button button)
	{
		OnDeleteButtonClicked();
	}
	#endregion
}
