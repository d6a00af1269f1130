/*
 * Extends the base racing state with mobile touch handling, the tilt camera and a one-time
 * notification about the analyzer purchase. EnterRace sets m_UnlockedSkiAnalyzer from the in-app
 * inventory and hands it straight to CheckPopupForAnalyzerPackageUnlock, which clears it after
 * use; ExitRace clears it too. The control hint opens as a child for live races and is removed
 * before pausing or starting. Each frame, UpdateOrdered turns the HUD's touch result into a pause,
 * a camera switch or a replay speed step, then runs the base update.
 */
using App.Automation;
using Client;
using Controls;
using Ghosts;
using Magic;
using Magic.Game.Common;
using Physics;
using UnityEngine;

/// <summary>
/// Mobile race racing state.
/// </summary>
public class StateGameMobileRaceRacing : StateGameRaceRacing
{
	#region fields

	/// <summary>
    /// Indicator of the reset state done parameter.
    /// </summary>
    private bool m_IsResetDone;

	/// <summary>
	/// Hud reference.
	/// </summary>
	private MobileHud m_MobileHud = null;

    /// <summary>
	/// Should check if analyzer was bought.
	/// </summary>
	private bool m_UnlockedSkiAnalyzer;
	
	#endregion

	#region methods

	/// <inheritdoc />
    protected override void Pause()
    {
        // The hint is opened as a child in EnterRace for live races, so it is closed here before
        // the pause state appears.
        if (FindChild(node => node is StateGameMobileRaceControlHint) != null)
        {
            RemoveChildImmediately(State.GetManager<StateGameMobileRaceControlHint>());
        }

        base.Pause();
    }

	/// <summary>
	/// Shows a notification when the analyzer package is unlocked.
	/// </summary>
	private void CheckPopupForAnalyzerPackageUnlock()
	{
		// True only when in-app billing is enabled and the inventory held the item when the race
		// was entered.
		if (m_UnlockedSkiAnalyzer)
		{
			RaceGameData playerData = null;
			// The first entry that does not override rank is taken as the player's. If no entry
			// qualifies, no popup is queued but the flag is still cleared below.
			for (int index = 0; index < raceMode.RaceInfo.GetEntryCount(); index++)
			{
				var entry = raceMode.RaceInfo.GetEntry(index);
				if (!entry.OverridesRank)
				{
					playerData = entry.RaceData;
					break;
				}
			}

			if (playerData != null && playerData.GetTrack() != null)
			{
				int skiType = playerData.GetTrack().SkiType;
				int skiLength = playerData.GetTrack().SkiLength;
				int skiModel = playerData.GetTrack().SkiModel;
				// The order is type, model, length: type 2, model 5 and length 180 give "2-5-180".
				string skiText = skiType + "-" + skiModel + "-" + skiLength;
				string entrantName = playerData.Entrant.Name;
				var popup = State.GetManager<StateNotificationPopup>();
				var notification = new StateNotificationPopup.NotificationEntry();
				notification.message = Localizer.GetText("StateNotificationPopup.TextDesc.Decryptor");
				notification.message = notification.message.Replace("%name%", Localizer.GetText(entrantName));
				notification.message = notification.message.Replace("%ski%", skiText);
				notification.iconName = Localizer.GetText("StateNotificationPopup.IconPath.Decryptor");
				popup.Enqueue(notification);
			}

			// Cleared so that each EnterRace shows the popup at most once.
			m_UnlockedSkiAnalyzer = false;
		}
	}

	/// <inheritdoc />
	public override void ExitRace()
	{
		m_UnlockedSkiAnalyzer = false;
		
		base.ExitRace();
	}

	/// <inheritdoc />
	public override void EnterRace()
	{
		base.EnterRace();

		// Reset first, so a value from an earlier race cannot carry over when billing is disabled
		// and the inventory is not checked.
		m_UnlockedSkiAnalyzer = false;
		
		bool iabEnabled = ((XmlGameEdition)State.GetManager<GameArgumentsBase>().Edition).InAppBilling;
		if (iabEnabled)
			m_UnlockedSkiAnalyzer = State.GetManager<IabManager>().Inventory.HasItem("SkiAnalyzer");
		
		CheckPopupForAnalyzerPackageUnlock();

		// UpdateOrdered calls CheckFinished on this reference without a null check, so it relies
		// on the Hud manager being a MobileHud.
		m_MobileHud = State.GetManager<Hud>() as MobileHud;
		var state = raceMode.LiveControls as LiveRaceControls;
		// Tilt is enabled only for LiveRaceControls that have camera tilt on and accelerometer
		// steering, and never in a replay.
		if (state != null && state.CameraTilt() && state.ResetSending() is AccelerometerSteering)
		{
			var tilt = raceMode.RaceWorld.Camera.GetComponentInChildren<MobileTiltCam>();

			if (tilt != null && !raceMode.IsReplay)
			{
				tilt.Enabled = true;
			}
		}
		
		if (!raceMode.IsReplay)
		{
			GotoState<StateGameMobileRaceControlHint>();
		}

		if(raceMode.IsReplay)
		{
			// Replays start at the second entry of speedSteps, and the HUD speed label shows that
			// value followed by "x".
			speedIndex = 1;
			var hudReference = State.GetManager<Hud>() as MobileHud;
			hudReference.ReplayView.TextSpeed.text = speedSteps[speedIndex] + "x";
		}
	}

	/// <inheritdoc />
	protected override void ChangeSpeed(bool faster)
	{
		// While the time scale is zero, replay speed requests are ignored and the base speed index
		// stays unchanged.
		if (Time.timeScale == 0f)
			return;
		
		base.ChangeSpeed(faster);
	}

	/// <inheritdoc />
	public override void HandleBackRequest(object eventId, ref bool unregister)
	{
		base.HandleBackRequest(eventId, ref unregister);
		
		// After the options screen closes, tilt is re-evaluated from the current steering and
		// camera-tilt settings, so a change made there takes effect at once.
		if (eventId is StateGameMobileOptions.OptionsCloseRequest && raceMode != null && raceMode.LiveControls != null)
		{
			var userControlState = raceMode.LiveControls as LiveRaceControls;
			var tilt = raceMode.RaceWorld.Camera.GetComponentInChildren<MobileTiltCam>();
			if (tilt != null && !raceMode.IsReplay)
			{
				var enabled = userControlState.ResetSending() is AccelerometerSteering &&
				              userControlState.CameraTilt();
				tilt.Enabled = enabled;
			}
		}
	}

	/// <inheritdoc />
	public override void StartRace()
	{
		if (FindChild(node => node is StateGameMobileRaceControlHint) != null)
		{
			RemoveChildImmediately(State.GetManager<StateGameMobileRaceControlHint>());
		}

        base.StartRace();
	}

	/// <inheritdoc />
	public override void UpdateOrdered()
	{
		if (Application.isEditor)
		{
			// Editor-only restart on R. The flag is set on the restart frame and cleared on the
			// next frame that does not restart, so one key press causes one restart.
			if (!raceMode.IsReplay && Input.GetKeyDown(KeyCode.R) && !m_IsResetDone)
			{
				m_IsResetDone = true;
				Restart();
				return;
			}

			m_IsResetDone = false;
		}

		// Only one touch target is acted on per frame; any other result does nothing.
		switch(m_MobileHud.CheckFinished())
		{
			case MobileHud.TouchTarget.RightPanel:
				Pause();
				break;
			case MobileHud.TouchTarget.CameraButton:
				// Flips the stored first-person setting. When it becomes false, the camera is VR
				// on a head-mounted display and third person otherwise. The new value is written
				// back to the config.
				var cameraView = !userConfig.FirstPerson;
				raceMode.RaceWorld.SetCamera(cameraView ?  CameraTypes.CameraType.FirstPerson : (MagicApplication.IsHmd() ? CameraTypes.CameraType.VR : CameraTypes.CameraType.ThirdPerson));
				userConfig.FirstPerson = cameraView;
				break;
			case MobileHud.TouchTarget.ReplayNext:
				ChangeSpeed(true);
				break;
			case MobileHud.TouchTarget.ReplayPrevious:
				ChangeSpeed(false);
				break;
		}

		base.UpdateOrdered();
	}
	#endregion
}
