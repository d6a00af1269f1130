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
	private readonly Dictionary<SoundGroup, float> baseLevels = new Dictionary<SoundGroup, float>();
	private readonly Dictionary<SoundGroup, float> userVolumes = new Dictionary<SoundGroup, float>();

	private bool muted;

	/// <summary>Lowest priority a sound source may play at (lower is more important).</summary>
	public int GlobalPriority { get; set; }

	/// <summary>The group's base level (the game's); it plays at the base level times the user's volume.</summary>
	public void setVolume(SoundGroup group, float volume)
	{
		this.baseLevels[group] = volume;
		this.Apply(group);
	}

	/// <summary>The user's volume of the group (the settings'; 0 is off).</summary>
	public void a(SoundGroup group, float volume)
	{
		this.userVolumes[group] = volume;
		this.Apply(group);
	}

	private void Apply(SoundGroup group)
	{
		float level, user;
		float volume = (this.baseLevels.TryGetValue(group, out level) ? level : 1f)
			* (this.userVolumes.TryGetValue(group, out user) ? user : 1f);
		this.volumes[group] = volume;
		Logger.A(LogCat.DEFAULT, "sound group " + group + " volume " + volume);
	}

	/// <summary>Mutes or unmutes every group (the device's mute switch).</summary>
	public void SetMuted(bool mute)
	{
		this.muted = mute;
		Logger.A(LogCat.DEFAULT, "sound " + (this.muted ? "muted" : "unmuted"));
	}

	public void D(bool mute) { this.SetMuted(mute); }
}
