using UnityEngine;

namespace Magic.Game.Common.User
{
	/// <summary>
	/// A scene sound (menu or track music, countdown beeps, ski sound) played through the
	/// AudioSource on the same object: it starts when the object starts and can be stopped and
	/// started again.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class ScriptSoundGroup : MonoBehaviour
	{
		public AudioSource AudioSource
		{
			get { return this.GetComponent<AudioSource>(); }
		}

		/// <summary>Plays the sound unless it is already playing.</summary>
		public void Start()
		{
			if (!this.AudioSource.isPlaying)
			{
				this.AudioSource.Play();
			}
		}

		public void Stop()
		{
			this.AudioSource.Stop();
		}

		public void ag()
		{
			this.Stop();
		}
	}
}
