// Stand-in for the Unity engine: the listener whose master volume the game sets (nothing is played).
namespace UnityEngine
{
	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
