/// <summary>The race camera views; the mobile names are the same views.</summary>
public class CameraTypes
{
	public enum CameraType
	{
		CAM_FIRST_PERSON,
		CAM_THIRD_PERSON,
		CAM_REPLAY,
		CAM_VR,
		FirstPerson = CAM_FIRST_PERSON,
		ThirdPerson = CAM_THIRD_PERSON,
		VR = CAM_VR
	}
}
