using UnityEngine;

/// <summary>
/// A scene sound (on the object's AudioSource) that plays once emitting is started and can be
/// paused and resumed one by one.
/// </summary>
public class SoundEmitter : MonoBehaviour
{
	private bool emitting;

	private bool paused;

	/// <summary>Set to true to start the sound (it starts on resume when paused).</summary>
	public bool StartEmitting
	{
		get
		{
			return this.emitting;
		}
		set
		{
			this.emitting = value;
			this.Apply();
		}
	}

	public void SetPaused(bool pause)
	{
		this.paused = pause;
		this.Apply();
	}

	private void Apply()
	{
		AudioSource source = this.GetComponent<AudioSource>();
		if (source == null)
		{
			return;
		}
		if (this.emitting && !this.paused)
		{
			source.Play();
		}
		else if (this.paused)
		{
			source.Pause();
		}
		else
		{
			source.Stop();
		}
	}
}
