using CustomAvatar;
using Ghosts;
using UnityEngine;

namespace App.Automation
{
	/// <summary>
	/// The current profile's appearance: the avatar features kept in its settings (one entry per
	/// feature name, as AvatarCustomization reads them) and the player's location. Each change marks
	/// the part for the next server sync.
	/// </summary>
	public class ProfileAppearance
	{
		private static XmlDictionary<string> Settings
		{
			get { return State.ar<ProfileManager>().CurrentProfile.Settings; }
		}

		/// <summary>
		/// Brings the stored jersey up to date with the world leaders.
		/// </summary>
		public void Refresh()
		{
			AvatarCustomization avatar = new AvatarCustomization(Settings);
			if (avatar.UpdateJersey(State.ar<ProfileManager>().CurrentProfile.Player.Nickname))
			{
				SetFeature(FeatureId.Jersey, avatar.Jersey);
			}
		}

		public void A()
		{
			Refresh();
		}

		/// <summary>
		/// The stored value of a feature, -1 when there is none.
		/// </summary>
		public int GetFeature(FeatureId id)
		{
			string text;
			int value;
			if (Settings.Dictionary.TryGetValue(id.ToString(), out text) && int.TryParse(text, out value))
			{
				return value;
			}

			return -1;
		}

		public int A(FeatureId id)
		{
			return GetFeature(id);
		}

		public void SetFeature(FeatureId id, int value)
		{
			Store(id, value.ToString());
		}

		public void A(FeatureId id, int value)
		{
			SetFeature(id, value);
		}

		/// <summary>
		/// Stores every feature of the avatar.
		/// </summary>
		public void A(AvatarCustomization avatar)
		{
			for (FeatureId id = FeatureId.Dress; id < FeatureId.Count; ++id)
			{
				object value = avatar.GetFeature(id);
				Store(id, value is Color ? ColorToString((Color)value) : value.ToString());
			}
		}

		/// <summary>
		/// Copies the stored features into the avatar (features with no entry keep their value),
		/// clamping each to the variations counted for it where the count is above 0.
		/// </summary>
		public void A(ref AvatarCustomization avatar, AvatarCustomization variationCounts)
		{
			XmlDictionary<string> settings = Settings;
			AvatarCustomization stored = new AvatarCustomization(settings);
			for (FeatureId id = FeatureId.Dress; id < FeatureId.Count; ++id)
			{
				if (!settings.Dictionary.ContainsKey(id.ToString()))
				{
					continue;
				}

				object value = stored.GetFeature(id);
				int count = variationCounts != null && variationCounts.GetFeature(id) is int counted ? counted : 0;
				if (value is int && count > 0)
				{
					value = Mathf.Clamp((int)value, 0, count - 1);
				}

				avatar.SetFeature(id, value);
			}
		}

		/// <summary>
		/// The player's location id.
		/// </summary>
		public int B()
		{
			return State.ar<ProfileManager>().CurrentProfile.Player.Location;
		}

		/// <summary>
		/// Sets the player's location and saves the profile when it changed.
		/// </summary>
		public void A(int location)
		{
			ProfileManager profiles = State.ar<ProfileManager>();
			if (profiles.CurrentProfile.Player.Location == location)
			{
				return;
			}

			profiles.CurrentProfile.Player.Location = location;
			profiles.CurrentProfile.Player.OnlineSaved = false;
			profiles.Save();
		}

		private static void Store(FeatureId id, string text)
		{
			XmlDictionary<string> settings = Settings;
			string old;
			if (settings.Dictionary.TryGetValue(id.ToString(), out old) && old == text)
			{
				return;
			}

			settings[id.ToString()] = text;
			settings.OnlineSaved = false;
		}

		/// <summary>
		/// A colour as six hex digits RRGGBB, the form XmlProfile.ColorFromString reads.
		/// </summary>
		private static string ColorToString(Color color)
		{
			Color32 c = color;
			return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
		}
	}
}
