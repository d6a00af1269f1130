/*
 * Keeps one config section of type TType, stored in a per-type XML file or, in web player builds,
 * in PlayerPrefs under the type name. OnEnter loads the stored copy unless DisableAutoLoad was
 * called. The first read of Config then does one of two things: a stored config gets missing
 * values merged in from the app's default section and is saved; if nothing was stored, the default
 * section is cloned, or a new TType is used as a fallback. OnExit saves again once the loading
 * state reports that loading has finished.
 */
using System;
using System.IO;
using BuildConfiguration;
using Client;
using UnityEngine;
using Logger = Client.Logger;

public class GameConfigManager<TType> : State where TType : XmlSection, new()
{
    protected TType config;
    /// <summary>
    /// True until the first read of Config; while it is true, a config loaded from storage still
    /// needs merging with the defaults.
    /// </summary>
    bool mConfigIsLocal = true;
    bool mDirty;

    public TType Config 
    { 
        get 
        { 
            if(config == null)
            {
                //create default local config the first time this is accessed
                LoadDefaultConfig();
                if(config == null)
                {
                    Logger.DebugLog(typeof(TType).Name + ": fallback to empty config");
                    config = new TType();
                }
                // A default or empty config is neither merged nor saved on this first read, and
                // later reads return it directly.
                mConfigIsLocal = false;
            }
            else if(mConfigIsLocal)
            {
                mConfigIsLocal = false;

                // Example: a stored config that lacks a field set in the default section gets that
                // field copied in, while fields that are already set locally are kept.
                if(config != null)
                {
                    // update local config with missing properties from default config
                    MergeData(config, AppConfigStore.GetSection<TType>());
                }

                // Saving right away writes the merged result back to the same backend it was
                // loaded from.
                SaveConfig();
            }
            return config; 
        } 
        set
        {
            config = value;
        }
    }

    public override void OnExit() 
    {
        if(GetManager<StateInit>().LoadingFinished)
        {
            GetManager<AdManagerIga>().EnableAutoReload(true);
            SaveConfig();
        }
        
        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        InitConfig();
    }

    public void SaveConfig()
    {
        if(UsePlayerPrefsBackend())
        {
            SaveToPlayerPrefs();
        }
        else
        {
            // Reading Config here may first run the one-time merge, which saves once by itself
            // before this write.
            XmlTools.SaveXml(XmlFileName() + ".xml", Config);
        }
    }

    public void DisableAutoLoad()
    {
        // With this flag set, InitConfig skips loading, so the first read of Config builds the
        // config from the defaults unless one was assigned directly.
        mDirty = true;
    }

    /// <summary>
    /// Recursively merges public instance fields declared on the runtime type, skipping
    /// NonSerialized fields. A null field in the sink takes the source value, and a non-null field
    /// is merged one level deeper; inherited fields are not visited because of DeclaredOnly.
    /// </summary>
    static void MergeData(object sink, object source)
    {
        // A null on either side, or differing runtime types, stops the merge for that value and
        // leaves the sink untouched.
        if(sink == null || source == null || sink.GetType() != source.GetType())
        {
            return;
        }

        var bFlags = System.Reflection.BindingFlags.Instance
                       | System.Reflection.BindingFlags.DeclaredOnly
                       | System.Reflection.BindingFlags.Public;
        
        foreach(var fi in sink.GetType().GetFields(bFlags))
        {
            if(!fi.IsNotSerialized)
            {
                var local = fi.GetValue(sink);
                var fromDefault = fi.GetValue(source);
                if(fromDefault != null)
                {
                    if(local == null)
                    {
                        fi.SetValue(sink, fromDefault);
                    }
                    else
                    {
                        MergeData(local, fromDefault);
                    }
                }
            }
        }
    }

    string XmlFileName()
    {
        // In the editor the name has no directory prefix; elsewhere it is placed under the
        // writeable path. The name is the XML type name of TType.
        return (Application.isEditor ? string.Empty : Logger.GetWriteablePath() + "/") + XmlTools.GetXmlTypeName(typeof(TType));
    }

    protected void InitConfig()
    {
        if(mDirty)
        {
            return;
        }

        if(UsePlayerPrefsBackend())
        {
            LoadFromPlayerPrefs();
        }
        else
        {
            LoadFromXml();
        }
    }

    void LoadDefaultConfig()
    {
        config = XmlTools.Clone(AppConfigStore.GetSection<TType>());
        // A null result leaves config null, so the Config getter falls back to a new TType.
        if(config == null)
        {
            Logger.Log("Failed to load default config");
        }
    }

    void LoadFromXml()
    {
        var filename = XmlFileName() + ".xml";
        // If the file is missing, config is left unchanged, and the first read of Config builds it
        // from the defaults.
        if(File.Exists(filename))
        {
            // The as cast turns a document of another type into null.
            config = XmlTools.LoadXml(filename, null, true) as TType;
        }
    }

    void LoadFromPlayerPrefs()
    {
        var xml = PlayerPrefs.GetString(typeof(TType).Name, string.Empty);
        
        // An absent or empty PlayerPrefs entry leaves config unchanged.
        if (!string.IsNullOrEmpty(xml))
        {
            config = XmlTools.LoadXmlFromString(xml, null, true, null) as TType;
        }
    }

    void SaveToPlayerPrefs()
    {
        try
        {
            PlayerPrefs.SetString(typeof(TType).Name, XmlTools.SaveXml(Config));
            PlayerPrefs.Save();
        }
        catch (Exception ex)
        {
            // Exceptions from serializing or saving are logged and not rethrown.
            Logger.LogException("Failed to save " + typeof(TType).Name + " to PlayerPrefs", ex);
        }
    }

    bool UsePlayerPrefsBackend()
    {
        // Only web player builds use the PlayerPrefs backend; all other builds use XML files.
        return Application.isWebPlayer;
    }
}
