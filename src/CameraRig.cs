using Controls;
using Magic.Game.Common.User;

/// <summary>
/// The race camera's behaviour for one race, made from its mode and race type: after a crash it
/// puts the following camera back behind the skier; on a missed gate it holds the camera there
/// for a moment so the gate stays in view (not on parallel tracks, where both lanes are shown).
/// </summary>
public class CameraRig
{
	/// <summary>Seconds the camera stays at a missed gate.</summary>
	public const float MissedGateHold = 1.5f;

	public GameMode Mode { get; private set; }

	public RaceType RaceType { get; private set; }

	public bool Parallel { get; private set; }

	/// <summary>Whether the camera is put back behind the skier after a crash.</summary>
	public bool ResetOnCrash { get; private set; }

	public static CameraRig Create(GameMode gameMode, RaceType raceType, bool parallel, bool resetOnCrash)
	{
		CameraRig rig = new CameraRig();
		rig.Mode = gameMode;
		rig.RaceType = raceType;
		rig.Parallel = parallel;
		rig.ResetOnCrash = resetOnCrash;
		return rig;
	}

	public void Reset()
	{
		TargetCameraBase camera = FindCamera();
		if (ResetOnCrash && camera != null)
		{
			camera.Reset();
		}
	}

	public void Apply(CameraCommand command)
	{
		TargetCameraBase camera = FindCamera();
		if (!Parallel && camera != null)
		{
			camera.B(MissedGateHold);
		}
	}

	private static TargetCameraBase FindCamera()
	{
		ModeGameRace mode = State.Get<ModeGameRace>();
		if (mode.RaceWorld == null || mode.RaceWorld.TargetCamera == null)
		{
			return null;
		}
		return mode.RaceWorld.TargetCamera.GetComponent<TargetCameraBase>();
	}
}
