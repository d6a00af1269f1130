/*
 * Connects to a native audio plugin: InitializePlugin sends an Init command, and the plugin's
 * replies arrive in Callback as semicolon-separated strings. A "sound" reply whose status is
 * "muted" or "unmuted" updates DeviceIsMuted. When SetSoundGroupManagerMute is true, that flag is
 * then passed to D on the SoundGroupManager that State.ar returns.
 */
using System;
using System.Collections.Generic;
using Client;

public class AudioPluginManager : PluginManager
{
	public bool SetSoundGroupManagerMute = true;

	private bool deviceIsMuted;

	/// <summary>
	/// Maps reply keywords to switch indices. It is built lazily on the first callback and shared
	/// by all instances.
	/// </summary>
	private static Dictionary<string, int> callbackIndices;

	protected override string GetPluginName()
	{
		return "AudioPlugin";
	}

	public bool DeviceIsMuted
	{
		get
		{
			return this.deviceIsMuted;
		}
		private set
		{
			this.deviceIsMuted = value;
		}
	}

	protected void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			base.ReturnParams = message.Split(new char[] { ';' });
		}
		if (base.ReturnParams.Length > 0)
		{
			string text = base.ReturnParams[0];
			if (text != null)
			{
				int index;
				if (AudioPluginManager.callbackIndices == null)
				{
					AudioPluginManager.callbackIndices = new Dictionary<string, int>(1)
					{
						{
							"sound",
							0
						}
					};
				}
				if (AudioPluginManager.callbackIndices.TryGetValue(text, out index))
				{
					if (index == 0)
					{
						if (base.ReturnParams[1].Equals("muted") || base.ReturnParams[1].Equals("unmuted"))
						{
							this.DeviceIsMuted = base.ReturnParams[1].Equals("muted");
						}
						// This runs after any "sound" reply, even one with a different status, so
						// the last known mute state is passed on again.
						if (this.SetSoundGroupManagerMute && State.ar<SoundGroupManager>() != null)
						{
							State.ar<SoundGroupManager>().D(this.DeviceIsMuted);
						}
					}
				}
			}
		}
		else
		{
			Logger.B("empty callback", null);
		}
	}

	public bool InitializePlugin(int value)
	{
		base.Execute("Init", new string[]
		{
			value.ToString()
		});
		return false;
	}
}
