using System;
using Magic.Game.Common.Profile;

/// <summary>
/// Keeps the player profiles (XmlProfiles, saved as an XML file in the writeable data path): the
/// default profile used while nobody is logged in and one profile per account. Switching the
/// current profile broadcasts ProfileChangedEvent2; logins and deletions broadcast
/// ProfileChangedEvent.
/// </summary>
public class ProfileManager : GameConfigManager<XmlProfiles>
{
	/// <summary>The default profile's nickname, a localization key.</summary>
	public const string DefaultNickname = "ProfileManager.DefaultNickname";

	/// <summary>The current profile was logged in, registered, converted or removed.</summary>
	public class ProfileChangedEvent
	{
		public bool HasValidProfile;
		public bool WasRegistration;
		/// <summary>The profile came from this device's saved profiles.</summary>
		public bool CacheSuccess;
		/// <summary>The current profile's nickname changed.</summary>
		public bool Changed;
		public bool FacebookDisconnected;
		public bool FacebookImportSuccess;
		public bool ProfileConversionSuccess;

		public bool Success
		{
			get { return HasValidProfile; }
		}
	}

	/// <summary>Another profile became the current one.</summary>
	public class ProfileChangedEvent2
	{
	}

	private XmlProfiles Profiles
	{
		get
		{
			if (config == null)
			{
				SelectDefaultProfile();
			}
			return config;
		}
	}

	public XmlProfile CurrentProfile
	{
		get
		{
			XmlProfiles profiles = Profiles;
			if (profiles.CurrentProfile >= 0 && profiles.CurrentProfile < profiles.ProfilList.Count)
			{
				return profiles.ProfilList[profiles.CurrentProfile];
			}
			return profiles.DefaultProfile;
		}
	}

	/// <summary>
	/// Loads the saved profiles now (entering the manager later keeps them) and makes sure there
	/// is a default profile; the last current profile stays selected.
	/// </summary>
	public void SelectDefaultProfile()
	{
		InitConfig();
		DisableAutoLoad();
		if (config == null)
		{
			config = new XmlProfiles();
		}
		if (config.DefaultProfile == null)
		{
			config.DefaultProfile = NewProfile(DefaultNickname, string.Empty, true);
		}
		if (config.CurrentProfile >= config.ProfilList.Count)
		{
			config.CurrentProfile = -1;
		}
	}

	/// <summary>The account profile with this nickname (made if there is none) becomes the current one.</summary>
	public XmlProfile CreateOrGetByName(string nickname, string password)
	{
		XmlProfile profile = Profiles.ProfilList.Find(p => string.Equals(p.Player.Nickname, nickname, StringComparison.OrdinalIgnoreCase));
		if (profile == null)
		{
			profile = NewProfile(nickname, password, false);
			Profiles.ProfilList.Add(profile);
		}
		profile.Player.Password = password;
		Select(profile);
		return profile;
	}

	/// <summary>
	/// Gives the current profile a nickname and password. The default profile becomes an account
	/// profile with all its data, and a new default profile takes its place.
	/// </summary>
	public void EditCurrentProfile(string nickname, string password)
	{
		XmlProfile profile = CurrentProfile;
		bool renamed = profile.Player.Nickname != nickname;
		bool converted = profile.IsDefaultProfile;
		if (converted)
		{
			ConvertDefaultProfile();
		}
		if (renamed)
		{
			// The inventory is keyed by the nickname as well: re-keyed first, so no state reading it on the event below reloads it under the new name.
			State.ar<IabManager>().Inventory.RenameInventory(nickname);
		}
		Rename(profile, nickname);
		profile.Player.Password = password;
		SaveConfig();
		ControlNode.PostNotification(new ProfileChangedEvent { HasValidProfile = true, Changed = renamed, CacheSuccess = true, ProfileConversionSuccess = converted }, true);
	}

	/// <summary>Binds the current profile to the server account; a default profile becomes an account profile.</summary>
	public void BindCurrentProfile(string userId, string serverId)
	{
		XmlProfile profile = CurrentProfile;
		if (profile.IsDefaultProfile)
		{
			ConvertDefaultProfile();
		}
		profile.Player.UserId = userId;
		profile.Player.ServerId = serverId;
	}

	/// <summary>
	/// After a login to the server account: the profile bound to it (made if there is none)
	/// becomes the current one and takes the nickname and password the server answered.
	/// </summary>
	public void Login(string userId, string serverId)
	{
		XmlProfile profile = Profiles.ProfilList.Find(p => p.Player.UserId == userId && p.Player.ServerId == serverId);
		bool cached = profile != null;
		if (profile == null)
		{
			profile = NewProfile(string.Empty, string.Empty, false);
			profile.Player.UserId = userId;
			profile.Player.ServerId = serverId;
			Profiles.ProfilList.Add(profile);
		}
		J.ProtocolClient protocol = State.ar<StateNetworkTransfer>().Protocol;
		if (protocol != null)
		{
			// The current profile's inventory is keyed by the nickname too (see EditCurrentProfile).
			if (profile == CurrentProfile && profile.Player.Nickname != protocol.Nickname)
			{
				State.ar<IabManager>().Inventory.RenameInventory(protocol.Nickname);
			}
			Rename(profile, protocol.Nickname);
			profile.Player.Password = protocol.Password;
		}
		Select(profile);
		ControlNode.PostNotification(new ProfileChangedEvent { HasValidProfile = true, CacheSuccess = cached }, true);
	}

	/// <summary>Switches to the account profile with this social network id; false when there is none.</summary>
	public bool SelectBySocialId(string socialId)
	{
		XmlProfile profile = Profiles.ProfilList.Find(p => !string.IsNullOrEmpty(socialId) && p.Player.SocialId == socialId);
		if (profile == null)
		{
			return false;
		}
		Select(profile);
		ControlNode.PostNotification(new ProfileChangedEvent { HasValidProfile = true, CacheSuccess = true }, true);
		return true;
	}

	/// <summary>The profile with this nickname (the default profile included), or null.</summary>
	public XmlProfile GetXMLProfileByNickName(string nickname)
	{
		if (string.Equals(Profiles.DefaultProfile.Player.Nickname, nickname, StringComparison.OrdinalIgnoreCase))
		{
			return Profiles.DefaultProfile;
		}
		return Profiles.ProfilList.Find(p => string.Equals(p.Player.Nickname, nickname, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Removes the profile (the default profile is reset instead) and saves. When it was the
	/// current one, the first remaining account profile, else the default profile, takes over.
	/// </summary>
	public void Delete(XmlProfile profile)
	{
		XmlProfile current = CurrentProfile;
		if (profile.IsDefaultProfile)
		{
			Profiles.DefaultProfile = NewProfile(DefaultNickname, string.Empty, true);
		}
		else
		{
			Profiles.ProfilList.Remove(profile);
		}
		if (current == profile)
		{
			Select(Profiles.ProfilList.Count > 0 ? Profiles.ProfilList[0] : Profiles.DefaultProfile);
		}
		else
		{
			Profiles.CurrentProfile = Profiles.ProfilList.IndexOf(current);
		}
		SaveConfig();
		// A profile connected to the social network leaves it with its deletion.
		bool disconnected = profile.Player.SocialNetworkType == 2 && !string.IsNullOrEmpty(profile.Player.SocialId);
		ControlNode.PostNotification(new ProfileChangedEvent { HasValidProfile = !CurrentProfile.IsDefaultProfile, CacheSuccess = true, FacebookDisconnected = disconnected }, true);
	}

	public void DeleteCurrentProfile()
	{
		Delete(CurrentProfile);
	}

	public void Save()
	{
		// Nothing loaded means nothing changed.
		if (config != null)
		{
			SaveConfig();
		}
	}

	public void WriteCurrentProfile() { Save(); }

	public void aM() { Save(); }

	public void a(string userId, string serverId) { BindCurrentProfile(userId, serverId); }

	public new bool j(string socialId) { return SelectBySocialId(socialId); }

	private void ConvertDefaultProfile()
	{
		XmlProfile profile = Profiles.DefaultProfile;
		profile.IsDefault = false;
		Profiles.ProfilList.Add(profile);
		Profiles.CurrentProfile = Profiles.ProfilList.Count - 1;
		Profiles.DefaultProfile = NewProfile(DefaultNickname, string.Empty, true);
	}

	/// <summary>The progress dictionaries are keyed by the nickname, so they are re-keyed with it.</summary>
	private static void Rename(XmlProfile profile, string nickname)
	{
		if (profile.Player.Nickname != nickname)
		{
			profile.Player.Nickname = nickname;
			profile.Progress.OnRenamed(nickname);
		}
	}

	private void Select(XmlProfile profile)
	{
		XmlProfile previous = CurrentProfile;
		Profiles.CurrentProfile = Profiles.ProfilList.IndexOf(profile);
		if (previous != profile)
		{
			ControlNode.PostNotification(new ProfileChangedEvent2(), true);
		}
	}

	private static XmlProfile NewProfile(string nickname, string password, bool isDefault)
	{
		XmlProfile profile = new XmlGameProfile();
		profile.IsDefault = isDefault;
		profile.Player.Nickname = nickname;
		profile.Player.Password = password;
		return profile;
	}
}
