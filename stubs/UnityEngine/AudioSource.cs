// Stand-in for the Unity engine: a sound source; it only keeps whether it plays (no sound is made).
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public bool isPlaying { get; private set; }

		public void Play()
		{
			this.isPlaying = true;
		}

		public void Pause()
		{
			this.isPlaying = false;
		}

		public void Stop()
		{
			this.isPlaying = false;
		}
	}
}
