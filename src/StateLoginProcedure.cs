/*
 * Drives login as a chain of child states: a version check, a network login, then a second run of
 * the same transfer state with queued profile commands, and finally the terms screen or Finish.
 * Callers set Nickname and EncodedPassword, and optionally EditData or WasRegister, before
 * entering. Start checks them, and HandleNodeResult advances as each child reports back. The
 * transfer's batch tells the two runs apart: empty means only the login ran, non-empty means
 * queued commands ran and their results go to the current profile. HadError is true from Start and
 * is cleared only when online data is applied or a registration succeeds, and Finish announces the
 * profile only then.
 */
using System;

using UnityEngine;

using Magic.Game.Common.Profile;
using Magic.Gui.Unity.Controls;

public class StateLoginProcedure
  : State
{
  /// <summary>
  /// StateMenuLogin reads this in its own Finish after this state has returned.
  /// </summary>
  public bool HadError
  {
    get
    {
      return mHadError;
    }
    private set
    {
      mHadError = value;
    }
  }
  /// <summary>
  /// When set, a successful login opens StateMenuRegister in edit mode instead of loading profile
  /// data.
  /// </summary>
  public bool EditData;
  public string Nickname;
  public string EncodedPassword;
  /// <summary>
  /// Marks a login that follows a registration: the default profile is renamed instead of being
  /// looked up by name, and no data transfer follows.
  /// </summary>
  public bool WasRegister;

  private bool mHadError;
  /// <summary>
  /// Set by ClearState so that the next Enter calls Start.
  /// </summary>
  private bool mRestart;


  public override void HandleNodeResult(ControlNode commandNode)
  {
    base.HandleNodeResult(commandNode);
    if (commandNode is StateCheckVersion)
    {
      StateCheckVersion state_result = commandNode as StateCheckVersion;
      if (state_result.CanPlayOnline)
      {
        // Credentials go to the transfer state before it is entered, and its result comes back
        // here with an empty batch.
        FindCommandObject<StateNetworkTransfer>().Login(Nickname, EncodedPassword);
        TransitionTo<StateNetworkTransfer>();
      }
      else
      {
        Client.Logger.Error(LogCat.MENU, "Can't login because check version failed");
      }
      return;
    }
    else if (commandNode is StateMenuRegister)
    {
      Finish();
      return;
    }
    else if (!(commandNode is StateNetworkTransfer))
    {
      return;
    }

    StateNetworkTransfer state_network = commandNode as StateNetworkTransfer;

    // A non-empty batch carries the commands queued below and is handed to ApplyServerProfile.
    if (state_network.IsBatchEmpty())
    {
      if (!state_network.HadError)
      {
        if (EditData)
        {
          FindCommandObject<StateMenuRegister>().Register = false;
          TransitionTo<StateMenuRegister>();
          return;
        }
        else
        {
          ProtocolClient proto = FindCommandObject<StateNetworkTransfer>().Protocol;

          ProfileManager mgr = FindCommandObject<ProfileManager>();
          var profile = FindCommandObject<ProfileManager>().CurrentProfile;

          // A registration made from the default profile turns that profile into the new account,
          // so locally kept settings, controls and track list carry over. Otherwise a stored
          // profile with this name is reused or created.
          if (WasRegister && profile.IsDefaultProfile)
          {
            mgr.EditCurrentProfile(proto.Nickname, proto.Password);

            // profile doesn't contain online data, so we mark everything
            // as unsaved, so properties are saved online after login
            profile.Settings.OnlineSaved = false;
            profile.Controls.OnlineSaved = false;
            profile.TrackList.OnlineSaved = false;
          }
          else
          {
            profile = FindCommandObject<ProfileManager>().CreateOrGetByName(proto.Nickname, proto.Password);
          }

          // Social data and the terms flag are copied on every successful login, before either
          // branch ends the step.
          profile.Player.SocialId = proto.SocialId;
          profile.Player.SocialNetworkType = proto.SocialNetworkType;
          profile.Player.SocialName = proto.SocialName;
          profile.Player.ShowAgb = proto.HasAgbUpdate;

          // After registration no data is fetched or uploaded, and HadError is cleared at once.
          if (WasRegister)
          {
            OnRegisterSuccess();
            return;
          }

          // upload offline player data
          if (!profile.IsDefaultProfile && !profile.Player.OnlineSaved)
          {
            state_network.AddCommand(new Game2.PlayerCommand());
          }

          // get settings, controls and/or progress (also when nothing else is queued: an empty batch
          // would come straight back here)
          if (profile.IsDefaultProfile || profile.Controls.OnlineSaved != false || profile.Settings.OnlineSaved != false || state_network.IsBatchEmpty())
          {
            state_network.AddCommand(new Data.Models.PropertiesCommand());
          }

          // The hook runs before the same transfer state is entered again with the queued
          // commands.
          OnTransferDone(state_network);
          TransitionTo(state_network);
        }
      }
      else
      {
        // A failed login finishes with HadError still true from Start, so no profile change is
        // announced.
        Finish();
      }
    }
    else
    {
      ApplyServerProfile(state_network);
    }
  }

  public override void ClearState()
  {
    // The next entry runs the procedure again from Start (the framework starts a state once).
    mRestart = true;
    EncodedPassword = null;
    Nickname = null;
    EditData = false;
    WasRegister = false;

    base.ClearState();
  }

  public override void Enter()
  {
    base.Enter();
    if (mRestart)
    {
      mRestart = false;
      Start();
    }
  }

  public override void Start()
  {
    base.Start();

    // Failure is assumed until a later step proves success, so every early Finish counts as an
    // error.
    HadError = true;

    if (string.IsNullOrEmpty(Nickname) || string.IsNullOrEmpty(EncodedPassword))
    {
      Client.Logger.Error(LogCat.MENU, "LoginProcedure is missing nickname and/or password");
      Finish();
    }
    else
    {
      TransitionTo<StateCheckVersion>();
    }
  }

  // handle default behaviour
  public override void Finish()
  {
    if (!HadError)
    {
      ControlNode.PostNotification(new ProfileManager.ProfileChangedEvent
      {
        HasValidProfile = true,
        WasRegistration = WasRegister
      }, true);

      // The queue's sync actions run again for the logged-in player (the economy's fetches its inventory).
      FindCommandObject<StateQueueManager>().PerformSync();
    }

    base.Finish();
  }

  /// <summary>
  /// Override point for adding commands to the batch before the second transfer runs.
  /// </summary>
  protected virtual void OnTransferDone(StateNetworkTransfer o)
  {
  }

  protected virtual void ApplyServerProfile(StateNetworkTransfer o)
  {
    ProfileManager _mgr_p = FindCommandObject<ProfileManager>();
    var profile = _mgr_p.CurrentProfile;

    // Present only if it was queued for upload. Its returned location is stored and the player is
    // marked as saved online.
    Game2.PlayerCommand location = o.FindCommand<Game2.PlayerCommand>();

    if (location != null && !o.HadError)
    {
      profile.Player.Location = location.Location;
      profile.Player.OnlineSaved = true;
    }

    Data.Models.PropertiesCommand properties = o.FindCommand<Data.Models.PropertiesCommand>();

    // clients can have a 0.2.5 profile in the local prefs without player.ini
    // (comes from the initial (very first) profile or from the older versions)
    // if they run into an error while logging in
    // we will be creating a new profile using the stored nick and password , 
    // so we shouldn't mark it as valid yet!
    HadError = !ApplyOnlineData(o, properties);

    OnLoginDataReceived();
  }


  protected virtual void OnRegisterSuccess()
  {
    HadError = false;
    OnLoginDataReceived();
  }

  // common code for login and register operations
  public static bool ApplyOnlineData(StateNetworkTransfer state_network_transfer, Data.Models.PropertiesCommand login_data)
  {
    // Returns false when no properties were requested or the transfer failed. The profile is still
    // written whenever properties exist, even after an error.
    if (login_data != null)
    {
      ProfileManager pMgr = FindCommandObject<ProfileManager>();
      var mProfile = pMgr.CurrentProfile;
      if (!state_network_transfer.HadError)
      {
        XmlDictionary<string> settings = ParseProperty(Property.APPEARANCE, login_data);
        if (settings != null)
        {
          mProfile.Settings = settings;
        }

        XmlDictionary<string> controls = ParseProperty(Property.CONTROLS, login_data);
        if (controls != null)
        {
          mProfile.Controls = controls;
        }

        string progress;
        if (login_data.Properties.TryGetValue(Property.PROGRESS, out progress))
        {
          mProfile.Progress.FromServerString(progress, mProfile.Player.Nickname);
          ControlNode.PostNotification(new Data.Models.ProfileEvent
          {
            ChangedType = Property.PROGRESS
          }, true);
        }


        // A dictionary not replaced by server data keeps its flag, but a null flag becomes false.
        if (!mProfile.Controls.OnlineSaved.HasValue)
        {
          mProfile.Controls.OnlineSaved = false;
        }

        if (!mProfile.Settings.OnlineSaved.HasValue)
        {
          mProfile.Settings.OnlineSaved = false;
        }
      }

      FindCommandObject<ProfileManager>().WriteCurrentProfile();
      return !state_network_transfer.HadError;
    }

    return false;
  }
  private static XmlDictionary<string> ParseProperty(Property type, Data.Models.PropertiesCommand state)
  {
    string properties_string;
    XmlDictionary<string> data = null;
    if (state.Properties.TryGetValue(type, out properties_string))
    {
      // Values starting with "<?xml" are not deserialized and yield null, so the caller keeps the
      // profile's current dictionary. A parsed one is marked as saved online, and a ProfileEvent
      // for that property is posted.
      if (!properties_string.StartsWith("<?xml"))
      {
        data = XmlDictionary<string>.Deserialize(properties_string, null);
      }
      
      if (data != null)
      {
        data.OnlineSaved = true;
        ControlNode.PostNotification(new Data.Models.ProfileEvent
        {
          ChangedType = type
        }, true);
      }
    }

    return data;
  }
  private void OnLoginDataReceived()
  {
    var current_profile = FindCommandObject<ProfileManager>().CurrentProfile;

    // With the terms flag set, the terms screen is entered with AgbChanged, and this state does
    // not finish here.
    if (current_profile.Player.ShowAgb)
    {
      FindCommandObject<StateMenuAgb>().AgbChanged = FindCommandObject<ProfileManager>().CurrentProfile.Player.ShowAgb;
      TransitionTo(FindCommandObject<StateMenuAgb>());
    }
    else
    {
      Finish();
    }
  }
}
