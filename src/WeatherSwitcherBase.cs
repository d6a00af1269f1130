/*
 * Base component whose ApplyWeather does nothing, so subclasses can override it.
 */
using Magic.Game.Common.User;
using UnityEngine;

[ObfuscatorSkipMonoBehaviourAttribute]
public class WeatherSwitcherBase : MonoBehaviour
{
	public virtual void ApplyWeather( Weather weather, ModeGameRace.GameQuality? quality, bool force = false)
	{
	}
}
