/*
 * Adds alternate names on top of the weather-track calendar; every member is one call into an
 * inherited member or the localizer, so behaviour and state stay WeatherMan's own.
 */
namespace Magic.Game.Common.User
{
	/// <summary>
	/// The economy's name for the weather-track calendar (App.Automation.WeatherMan); each name
	/// here forwards to the member that does the work.
	/// </summary>
	public class Weatherman : App.Automation.WeatherMan
	{
		public string C(string trackName) { return GetWeatherName(trackName); }
		public string GetWeatherString(string trackName) { return GetWeatherName(trackName); }
		/// <summary>
		/// The title is looked up in the localizer with the track name as key, without touching the
		/// calendar.
		/// </summary>
		public string GetTrackTitle(string trackName) { return Client.Localizer.C(trackName); }
		public XmlTrackActivatorEntry GetByTrackId(string trackName) { return FindTrack(trackName); }
		public XmlInAppArticle GetItem(string trackName) { return FindArticle(trackName); }
		public string GetTimeUntilAvailable(string trackName) { return GetTimeRemaining(trackName); }
		/// <summary>
		/// True whenever FindTrack yields any entry, whatever its weather.
		/// </summary>
		public bool HasWeather(string trackName) { return FindTrack(trackName) != null; }
		public bool IsAvailable(string trackName) { return CanPurchaseTrack(trackName); }
		public bool IsPurchased(string trackName) { return IsTrackOwned(trackName); }
		public void OnNotification(object message) { OnMessage(message); }
		public void TriggerWeatherStateMessage() { ProcessNextChange(); }
	}
}
