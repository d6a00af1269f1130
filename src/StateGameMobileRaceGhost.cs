using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Client;
using Game2;
using Ghosts;
using i;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Mobile version of state that allows one to choose a ghost to race against.
/// </summary>
public class StateGameMobileRaceGhost : StateGameRaceGhost
{
	#region Fields

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Button ButtonGhostType = null;

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Button ButtonReplay = null;

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Canvas CanvasSearch = null;

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Canvas CanvasShowGhost = null;

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public Label LabelGhostTypeValue = null;

	/// <summary>
	/// Part of UI for mobile version of this state.
	/// </summary>
	public TextInput TextInput = null;

	/// <summary>
	/// List of supported ghost modes.
	/// </summary>
	protected List<GhostRequest.GhostModes> ghostModes;

	/// <summary>
	/// Helper component for the Toggle control for showing ghost.
	/// </summary>
	private GhostToggleControl m_ToggleShowGhost = null;

	/// <summary>
	/// Current instance of the ModeGameRace.
	/// </summary>
	protected ModeGameRace raceMode;

	/// <summary>
	/// Flag, telling us whether we should show ghost or not.
	/// </summary>
	protected bool showGhost;

	/// <summary>
	/// Current ghost mode.
	/// </summary>
	protected GhostRequest.GhostModes ghostMode;

	/// <summary>
	/// Previous value of text for parameter.
	/// </summary>
	protected string lastGhostParam;

	#endregion
	
	#region Methods

	/// <inheritdoc />
	public override void OnTransferCompleted(ControlNode parent)
	{
		// Runs the base handling first; the ghost is then taken only from a transfer that finished
		// without error and carried a GhostRequest, so other transfers landing here start no
		// replay.
		base.OnTransferCompleted(parent);
		
		var stateWithResponse = parent as StateNetworkTransfer;
		if (stateWithResponse != null && !stateWithResponse.HadError)
		{
			var request = stateWithResponse.FindCommand<GhostRequest>();
			if (request != null)
			{
				GetGhostDataAndBeginReplay(request.Ghost);
			}
		}
	}

	/// <inheritdoc />
	public override void SaveGhostSettings()
	{
		// The cast is checked, so a config of another type skips the settings write, but the base
		// settings are still saved below.
		var persitentConfig = State.GetManager<UserConfigManager>().Config as XmlGameUserConfig;
		if (persitentConfig != null)
		{
			persitentConfig.ShowGhost = showGhost;
			// Mode and parameter are stored only while the search canvas is active; otherwise the
			// last saved choice stays in the config and in the race mode.
			if (this.CanvasSearch.IsActive)
			{
				persitentConfig.GhostMode = ghostMode.ToString();
				// An inactive text field stores an empty parameter, so modes without a parameter
				// never keep stale text from an earlier mode.
				persitentConfig.GhostParam = this.TextInput.IsActive
				                             ? this.TextInput.GetText()
					                         : string.Empty;
				
				raceMode.SingleGhostMode = ghostMode;
				raceMode.SingleGhostModeParameter = this.TextInput.IsActive
					                                      ? this.TextInput.GetText()
					                                      : string.Empty;
			}
			
			State.GetManager<UserConfigManager>().Save();
		}
		
		base.SaveGhostSettings();
	}

	/// <inheritdoc />
	public override void InitializeGhostControls()
	{
		base.InitializeGhostControls();

		// Entering this screen forces the start menu to begin a new game.
		State.GetManager<StateGameRaceStartMenu>().ForceNewGame = true;

		raceMode = State.GetManager<ModeGameRace>();

		// The order of this list is the order the type button cycles through, and it is also the
		// whitelist for the restored mode.
		ghostModes = new List<GhostRequest.GhostModes>
		                        {
			                        GhostRequest.GhostModes.NEXT,
			                        GhostRequest.GhostModes.BEST,
			                        GhostRequest.GhostModes.OWN,
			                        GhostRequest.GhostModes.RANK,
			                        GhostRequest.GhostModes.NAME,
									GhostRequest.GhostModes.TIME
		                        };

		LoadXmlData(GuiReader.ReadPopulateGui(this, "StateGameRaceGhost"));
		
		m_ToggleShowGhost = new GhostToggleControl(this.CanvasShowGhost, this.OnToggleShowGhost);
		this.ButtonGhostType.OnClicked = ButtonGhostType_Clicked;
		this.ButtonReplay.OnClicked = ButtonReplay_Clicked;
		
		var persitentConfig = (XmlGameUserConfig)(State.GetManager<UserConfigManager>().Config);
		showGhost = persitentConfig.ShowGhost;
		m_ToggleShowGhost.SetToggleValue(showGhost);

		// The mode held by the race mode wins; the saved config is used only when that mode is not
		// in the list, and an unparsable or unlisted saved value falls back to NEXT.
		if (ghostModes.Contains(raceMode.SingleGhostMode))
		{
			ghostMode = raceMode.SingleGhostMode;
		}
		else
		{
			var valueParsingSucceeded = Logger.TryParseEnum<GhostRequest.GhostModes>(persitentConfig.GhostMode, ref ghostMode);
			valueParsingSucceeded = valueParsingSucceeded && ghostModes.Contains(ghostMode);
			if (!valueParsingSucceeded)
			{
				ghostMode = GhostRequest.GhostModes.NEXT;
			}
		}
		
		this.LabelGhostTypeValue.Set(Localizer.GetText(LabelGhostTypeValue.GetName() + "." + ghostMode));
		
		this.TextInput.Set(persitentConfig.GhostParam);
		lastGhostParam = null;
		// Only NAME, RANK and TIME take a parameter. RANK accepts digits only, and TIME allows 3
		// to 7 characters so that "01:00.0" fits exactly.
		this.TextInput.IsActive = ghostMode == GhostRequest.GhostModes.NAME || ghostMode == GhostRequest.GhostModes.RANK ||
		                         ghostMode == GhostRequest.GhostModes.TIME;
		
		this.TextInput.Constraint = ghostMode == GhostRequest.GhostModes.RANK ? "digits" : string.Empty;
		this.TextInput.MaxChars = ghostMode == GhostRequest.GhostModes.TIME ? 7 : 13;
		this.TextInput.MinChars = ghostMode == GhostRequest.GhostModes.TIME ? 3 : 1;
	}

	/// <inheritdoc />
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// Validation reruns only when the text changes, not on every frame.
		if (lastGhostParam != this.TextInput.GetText())
		{
			lastGhostParam = this.TextInput.GetText();
			// Without a parameter field the replay button is always enabled.
			ButtonReplay.SetEnabled(!this.TextInput.IsActive || IsTimeCorrect());
		}
	}

	/// <summary>
	/// Called when Button for selecting ghost mode was clicked.
	/// </summary>
	private void OnButtonGhostTypeClicked()
	{
		// Steps to the next mode and wraps: after the last entry, TIME, the index equals Count and
		// becomes 0, giving NEXT. An unlisted mode gives FindIndex -1 + 1 = 0, which is also NEXT.
		var previousModeIndex = ghostModes.Count;
		var newModeIndex = ghostModes.FindIndex(CompareValues) + 1;
		newModeIndex = newModeIndex == previousModeIndex ? 0 : newModeIndex;
		ghostMode = ghostModes[newModeIndex];
		this.LabelGhostTypeValue.Set(Localizer.GetText(LabelGhostTypeValue.GetName() + "." + ghostMode));
		// Switching modes discards the typed text; TIME starts with a template that passes the
		// time pattern.
		this.TextInput.Set(ghostMode == GhostRequest.GhostModes.TIME ? "01:00.0" : string.Empty);
		lastGhostParam = null;
		this.TextInput.IsActive = ghostMode == GhostRequest.GhostModes.NAME || ghostMode == GhostRequest.GhostModes.RANK ||
		                         ghostMode == GhostRequest.GhostModes.TIME;
		
		this.TextInput.Constraint = ghostMode == GhostRequest.GhostModes.RANK ? "digits" : string.Empty;
		this.TextInput.MaxChars = ghostMode == GhostRequest.GhostModes.TIME ? 7 : 13;
		this.TextInput.MinChars = ghostMode == GhostRequest.GhostModes.TIME ? 3 : 1;
	}

	/// <summary>
	/// Called when Button for starting the ghost was clicked.
	/// </summary>
	private void OnReplayButtonClicked()
	{
		// A CurrentTournamentId of -1 means no tournament, so the request is built from track,
		// weather and game mode; otherwise it is built from the tournament id.
		var trainingId = raceMode.CurrentTournamentId;
		if (trainingId == -1)
		{
			State.GetManager<StateNetworkTransfer>().AddCommand(
				new GhostRequest(null, ghostMode, this.TextInput.GetText(),
					      raceMode.CurrentTrackId, (int)raceMode.CurrentWeather,
					      raceMode.CurrentGameMode));
		}
		else
		{
			State.GetManager<StateNetworkTransfer>().AddCommand(
				new GhostRequest(null, ghostMode, this.TextInput.GetText(),
					      trainingId, false));
		}
		
		// The reply arrives back in OnTransferCompleted.
		GotoState<StateNetworkTransfer>();
	}

	/// <summary>
	/// Called when the toggle for enabling/disabling ghost was clicked.
	/// </summary>
	private void OnButtonShowGhostClicked()
	{
		showGhost = !showGhost;
	}

	/// <summary>
	/// Retrieve the ghost from the server response and begin replaying it.
	/// </summary>
	/// <param name="serverGhost">Ghost retrieved from the server.</param>
	private void GetGhostDataAndBeginReplay(GhostRequest.GhostData serverGhost)
	{
		var restoredGhostPacked = State.GetManager<StateGameRaceStartReplay>();

		// Decodes straight into the replay state's data; if decoding fails, an error state opens
		// instead of a replay.
		if (RaceGameData.TryLoad(serverGhost.Data, out restoredGhostPacked.ReplayData))
		{
			restoredGhostPacked.IsSingleGhostReplay = true;
			// Any running replay is stopped before switching to the new one.
			raceMode.StopReplaying();
			raceMode.ChangeState(restoredGhostPacked);
			return;
		}

		GotoState<StateError>().Text.Set(Localizer.GetText("StateGameRaceGhost.InvalidGhost"));
	}

	/// <summary>
	/// Does the parameter value for ghost matches with the required pattern.
	/// </summary>
	/// <returns>True if parameter matches one of the selected ghost criterias. False otherwise.</returns>
	private bool IsTimeCorrect()
	{
		// Every active parameter must pass the length limits; only TIME must also match the
		// mm:ss.f pattern. Each digit group may be empty, and the unescaped dot matches any single
		// character.
		return TextInput.IsLengthValid() &&
			   (ghostMode != GhostRequest.GhostModes.TIME ||
			    Regex.IsMatch(this.TextInput.GetText(), "^\\d{0,2}:\\d{0,2}.\\d{0,1}$"));
	}

	/// <summary>
	/// Called, when GhostToggleControl counterpart called the Action for showing ghost.
	/// </summary>
	private void OnToggleShowGhost()
	{
		OnButtonShowGhostClicked();
	}

	/// <summary>
	/// Called when the ghost type button was clicked.
	/// </summary>
	/// <param name="button">Which button was clicked.</param>
	private void ButtonGhostType_Clicked(Button button)
	{
		OnButtonGhostTypeClicked();
	}

	/// <summary>
	/// Called when the replay button was clicked.
	/// </summary>
	/// <param name="button">Which button was clicked.</param>
	private void ButtonReplay_Clicked(Button button)
	{
		OnReplayButtonClicked();
	}

	/// <summary>
	/// Predicate, comparing elements in ghostModes list with ghostMode.
	/// </summary>
	/// <param name="mode">Searched element.</param>
	/// <returns>True if mode is equal to ghostMode, false otherwise.</returns>
	private bool CompareValues(GhostRequest.GhostModes mode)
	{
		return mode.Equals((object)ghostMode);
	}
	#endregion
}
