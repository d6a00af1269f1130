using Magic.Game.Common.Profile;

/// <summary>
/// Keeps the device-only part of each profile (XmlOfflineProfiles, saved as an XML file in the
/// writeable data path). The current offline profile is the one of the current profile's
/// nickname, made on first use; the default profile has its own.
/// </summary>
public class OfflineProfileManager : GameConfigManager<XmlOfflineProfiles>
{
	private XmlOfflineProfiles Profiles
	{
		get
		{
			if (config == null)
			{
				InitConfig();
				if (config == null)
				{
					config = new XmlOfflineProfiles();
				}
			}
			return config;
		}
	}

	public XmlOfflineProfile DefaultProfile
	{
		get
		{
			if (Profiles.DefaultProfile == null)
			{
				Profiles.DefaultProfile = new XmlGameOfflineProfile { Nickname = ProfileManager.DefaultNickname, IsDefault = true };
			}
			return Profiles.DefaultProfile;
		}
	}

	public XmlOfflineProfile CurrentProfile
	{
		get
		{
			XmlProfile profile = State.ar<ProfileManager>().CurrentProfile;
			if (profile.IsDefaultProfile)
			{
				return DefaultProfile;
			}
			XmlOfflineProfile offline = Profiles.ProfilList.Find(p => p.Nickname == profile.Player.Nickname);
			if (offline == null)
			{
				offline = new XmlGameOfflineProfile { Nickname = profile.Player.Nickname };
				Profiles.ProfilList.Add(offline);
			}
			return offline;
		}
	}

	/// <summary>Drops unsaved changes: the profiles are read again from the saved file.</summary>
	public void RevertProfile()
	{
		config = null;
		InitConfig();
	}

	public void SaveProfile()
	{
		// Nothing loaded means nothing changed.
		if (config != null)
		{
			SaveConfig();
		}
	}

	public void SaveToFile() { SaveProfile(); }

	public void UnsafePersistCurrentProfile() { SaveProfile(); }

	public void aM() { SaveProfile(); }
}
