/*
 * Resolves the game's launch settings, version hash and edition. In Dev builds without local
 * deployment, OnEnter replaces the game settings with values from the watchdog stub, or with
 * command-line parameters gated by a -magic value; if neither applies, it logs a message and quits
 * outside the editor. VersionHash depends on the build target: a fixed value under local
 * deployment, the stored hash in Dev builds, and otherwise game id, client version and package
 * template id joined by dots. SetEdition looks the edition up in the app config, and the two track
 * lookups search that edition.
 */
using System.Linq;
using BuildConfiguration;
using Client;
using RuntimeFlags;
using UnityEngine;
using Logger = Client.Logger;

public class GameArgumentsBase : ApplicationArguments
{
    public XmlAppEdition Edition;
    bool mValidVersionHash;
    string mVersionHash;

    /// <summary>
    /// Outside Dev builds this is always true; only Dev builds use the stored flag, which OnEnter
    /// sets when a version hash comes from the command line.
    /// </summary>
    public bool ValidVersionHash 
    {
        get
        {             
            return Logger.GetBuildTarget() == MagicBuildTarget.Dev ? mValidVersionHash : true;
        }

        set
        {
            mValidVersionHash = value;
        }
    }

    public string VersionHash 
    { 
        get
        {           
            // The local deployment toggle takes precedence over every build target and yields a
            // fixed hash.
            if(Logger.HasFlag(FeatureToggles.ENABLE_LOCAL_DEPLOYMENT))
            {
                return "developer.1.developer";
            }
            
            if(Logger.GetBuildTarget() == MagicBuildTarget.Dev)
            {
                // In Dev builds the stored hash is returned only while it is marked valid;
                // otherwise the result is an empty string.
                return ValidVersionHash ? mVersionHash : string.Empty;
            }

            // Example: GameId "g", client version "3" and package template id "p" give "g.3.p".
            return GameId + "." 
                + GetManager<UpdateManager>().ClientVersion + "." 
                + PackageTemplateId;
        }

        set
        {
            // Outside Dev builds writes are ignored, because the getter derives the hash instead.
            if(Logger.GetBuildTarget() == MagicBuildTarget.Dev)
            {
                mVersionHash = value;
            }
        }
    }

    public override void OnEnter()
    {
        // Only Dev builds without local deployment replace the game settings here; all other
        // builds keep whatever the base handling provides.
        if(Logger.GetBuildTarget() == MagicBuildTarget.Dev && !Logger.HasFlag(FeatureToggles.ENABLE_LOCAL_DEPLOYMENT))
        {
            var watchdog = GetManager<StateWatchdog>();
            if(watchdog.WatchdogStub != null)
            {
                Logger.LogInfo("get watchdog info...");

                var gameNameString = watchdog.WatchdogStub.GetValueAsString("game");
                var editionString = watchdog.WatchdogStub.GetValueAsString("edition");
                var installationIdString = watchdog.WatchdogStub.GetValueAsString("installation");
                var languageString = watchdog.WatchdogStub.GetValueAsString("language");
                var connectionString = watchdog.WatchdogStub.GetValueAsString("testserver");
                
                Logger.LogInfo("watchdoginfo: gamid=" + gameNameString 
                       + " edition=" + editionString + " installationid:" 
                       + installationIdString + " language:" + languageString
                       + " testserver:" + connectionString);
                
                // The edition string is used both as the package id and as the only entry in
                // Editions.
                GameSettings = new XmlGameSettings();
                GameSettings.PackageId = editionString;
                ((XmlGameSettings)GameSettings).GameId = gameNameString;
                GameSettings.Editions = new string[1];
                GameSettings.Editions[0] = editionString;
                
                int port;
                // A test server value that parses as an integer overrides the game server port; an
                // empty or non-numeric value leaves the port as it is.
                if(!string.IsNullOrEmpty(connectionString) && int.TryParse(connectionString, out port))
                {
                    Logger.GetXmlGameSettings().GsServer = port;
                }
            }
            else
            {
                // Without a watchdog, launch parameters are accepted only when -magic is present
                // and equals the decoded key.
                var magicParam = Logger.Param("-magic");
                var key = new byte[]{ 0x00, 0x00 };
                if (!string.IsNullOrEmpty(magicParam) && magicParam == Logger.DecodeKey(key) ) 
                {
                    var editionParam = Logger.Param("-edition");
                    var gameNameParam = Logger.Param("-game");
                    var versionHashParam = Logger.Param("-versionhash");
                    var connectionParam = Logger.Param("-testserver");

                    GameSettings = new XmlGameSettings();
                    GameSettings.PackageId = editionParam;
                    ((XmlGameSettings)GameSettings).GameId = gameNameParam;
                    GameSettings.Editions = new string[1];
                    GameSettings.Editions[0] = editionParam;
                    // Marking the hash valid first makes the Dev getter return the -versionhash
                    // value instead of an empty string.
                    GetManager<GameArgumentsBase>().ValidVersionHash = true;
                    GetManager<GameArgumentsBase>().VersionHash = versionHashParam;

                    int port;
                    if (!string.IsNullOrEmpty(connectionParam) && int.TryParse(connectionParam, out port) ) 
                    {
                        Logger.GetXmlGameSettings().GsServer = port;
                    }
                }
                else
                {
                    Logger.Log("Please start the Application with the Updater. Exiting ...");
                    // In the editor nothing is quit, and execution continues with the existing
                    // settings.
                    if(!Application.isEditor)
                    {
                        GameSettings = new XmlGameSettings();
                        Application.Quit();
                    }
                }
            }
        }
        
        // Runs after any replacement above, and GameId is then copied from the settings; that cast
        // throws if the settings object is not an XmlGameSettings.
        base.OnEnter();

        GameId = ((XmlGameSettings)GameSettings).GameId;
        
    }

    /// <summary>
    /// Returns the id of the first track in the current edition whose name matches, or -1 if none
    /// does; Edition must already be set.
    /// </summary>
    public int GetTrackIdByName(string trackName)
    {
        foreach(var track in Edition.GetTracks().Where(t => t.Name == trackName)) 
        {
            return track.Id;
        }

        return -1;
    }

    /// <summary>
    /// Returns the name of the first track with this id, or an empty string if no track has it.
    /// </summary>
    public string GetTrackNameById(int trackId)
    {
        foreach(var track in Edition.GetTracks().Where(t => t.Id == trackId)) 
        {
            return track.Name;
        }

        return string.Empty;
    }

    /// <summary>
    /// Each failure calls MagicApplication.Exit with a reason. The empty-name and missing-section
    /// cases also return early, while an unknown edition leaves Edition null.
    /// </summary>
    public void SetEdition(string edition)
    {
        if(string.IsNullOrEmpty(edition))
        {
            MagicApplication.Exit("can not set empty edition");
            return;
        }

        var editionsSection = AppConfigStore.GetSection<XmlAppSectionEditions>();
        if( editionsSection == null )
        {
            MagicApplication.Exit("could not obtain XmlAppSectionEditions");
            return;
        }

        Edition = editionsSection.GetEdition(edition);

        if( Edition == null )
        {
            MagicApplication.Exit("Edition " + edition + " specified in GameSettings for package " + Package.TemplateId + " is not defined");
        }
    }
}
