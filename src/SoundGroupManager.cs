using System.Collections.Generic;
using Client;

/// <summary>
/// Volume per sound group, the device mute and the priority the sound sources play at.
/// </summary>
public class SoundGroupManager : State
{
	public enum SoundGroup
	{
		MUSIC,
		AMBIENCE,
		PLAYER
	}

	private readonly Dictionary<SoundGroup, float> volumes = new Dictionary<SoundGroup, float>();

	private bool muted;

	/// <summary>Lowest priority a sound source may play at (lower is more important).</summary>
	public int GlobalPriority { get; set; }

	public void setVolume(SoundGroup group, float volume)
	{
		this.volumes[group] = volume;
		Logger.A(LogCat.DEFAULT, "sound group " + group + " volume " + volume);
	}

	/// <summary>Mutes or unmutes every group (the device's mute switch).</summary>
	public void SetMuted(bool mute)
	{
		this.muted = mute;
		Logger.A(LogCat.DEFAULT, "sound " + (this.muted ? "muted" : "unmuted"));
	}

	public void a(SoundGroup group, float volume) { this.setVolume(group, volume); }
	public void D(bool mute) { this.SetMuted(mute); }
}
