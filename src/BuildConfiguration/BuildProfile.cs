/*
 * Holds one build profile as public fields and maps them to and from a sectioned settings file
 * through BuildConfigFile. The constructor reads the sections general, gui, debug, build,
 * runtimeflags, unchangedbundles and logcategories. Save writes the same keys into a fresh file
 * and can then pass the profile to an XmlLocalSettingsDialogApp. Runtime flags come from the
 * RuntimeFlags.FeatureToggles enum: names sharing the text before their first underscore form a
 * group, FlagGroupIndices maps each flag to its group, and FlagGroupStates summarizes each group.
 * Log categories come from the LogCat enum.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Client;

namespace BuildConfiguration {
  public class BuildProfile {
    /// <summary>
    /// Stays StandaloneWindows when the file's platform value matches no MagicBuildTarget name.
    /// </summary>
    public MagicBuildTarget Platform = MagicBuildTarget.StandaloneWindows;

    public string PackageName;

    public List<string> UnchangedBundles = new List<string>();

    /// <summary>
    /// This 1 and the true initial values below last only when append skips reading; when the file
    /// is read, an absent key sets them to 0 or false.
    /// </summary>
    public int EditorMainBundleVersion = 1;

    public bool DebugBorder;

    public bool DebugText;

    public bool HideGui;

    public bool HudBorder;

    public string SimulateInvalidBundles;

    public float SimulateLoadDelay;

    public float SimulateNetworkDelay;

    public int GameServer;

    public int UpdateServer;

    public bool EnableUpdateManager = true;

    public bool UseOnlineDlcs = true;

    public bool CreateNewVersion;

    public bool MandatoryVersion = true;

    public bool Obfuscate;

    public int ObfuscationType;

    public string VersionPath;

    public int BundleLevel;

    public int BundleSelection;

    public bool DevBuild;

    public bool EmptyBundles;

    public bool EmulationBuild;

    public bool KioskMode;

    public bool Profiling;

    public bool EnableLodRenderers;

    public int TextureAtlasSize;

    public bool MainVersionChanged = true;

    /// <summary>
    /// One entry per FeatureToggles value, in enum order; null until the constructor reads a file
    /// or SetRuntimeFlags runs.
    /// </summary>
    public XmlRuntimeFlagSetting[] RuntimeFlagSettings;

    /// <summary>
    /// Save iterates this directly, so it must not be set to null.
    /// </summary>
    public XmlLogCatSetting[] LogCatSettings = new XmlLogCatSetting[0];

    /// <summary>
    /// One state per flag group: 0 when every flag in the group is on, 1 when every flag is off, 2
    /// when mixed.
    /// </summary>
    public int[] FlagGroupStates;

    /// <summary>
    /// Group index for each FeatureToggles name, in enum order; Save passes it to
    /// ApplyBuildSettings.
    /// </summary>
    public int[] FlagGroupIndices;

    public bool SkipAssetCheck;

    public bool ValidateBundles;

    public bool AllowPartialBuild;

    public bool ForceRebuild;

    public bool ShowWarnings;

    public bool CleanOutput;

    public bool PreferCache;

    public bool StrictMode;

    public bool VerboseLogging;

    public bool AutoSave;

    public bool LegacyMode;

    /// <summary>
    /// File this profile is read from and saved to; GetProfileName derives the name from it.
    /// </summary>
    private string profilePath;

    /// <summary>
    /// The group arrays are set up before the append check, so every profile has them; with append,
    /// every group starts at state 1 and nothing is read.
    /// </summary>
    public BuildProfile(string uri, bool append = false) {
      profilePath = uri;
      List<string> flags = GetFlagGroupNames(typeof(RuntimeFlags.FeatureToggles));
      FlagGroupStates = new int[flags.Count];
      FlagGroupIndices = GetFlagGroupIndices();
      for (int e = 0; e < flags.Count; e += 1) {
        FlagGroupStates[e] = 1;
      }
      BundleSelection = 0;
      if (append) {
        return;
      }
      BuildConfigFile data = new BuildConfigFile(uri, append: false);
      string pl = data.GetValue("general", "platform");
      Array valuesp = Enum.GetValues(typeof(MagicBuildTarget));
      bool foundp = false;
      // The file value must equal an enum name exactly, including case, as Save writes it with
      // Platform.ToString(); a missing value is null, never matches and is logged.
      for (int i = 0; i < valuesp.GetLength(0); i += 1) {
        if (valuesp.GetValue(i).ToString().Equals(pl)) {
          Platform = (MagicBuildTarget)i;
          foundp = true;
        }
      }
      if (!foundp) {
        Logger.Error("could not parse platform" + pl, null);
      }
      PackageName = data.GetValue("general", "package");
      // Keys come back upper-cased from BuildConfigFile, so bundle names lose their original case
      // on reload.
      string[] ubs = data.GetKeysInSection("unchangedbundles");
      UnchangedBundles.Clear();
      UnchangedBundles.AddRange(ubs);
      EditorMainBundleVersion = data.GetInt("general", "editormainbundleversion");
      DebugBorder = data.GetBool("gui", "debugborder");
      DebugText = data.GetBool("gui", "debugtext");
      HideGui = data.GetBool("gui", "hide");
      HudBorder = data.GetBool("gui", "hudborder");
      SimulateInvalidBundles = data.GetValue("debug", "simulateinvalidbundles");
      SimulateLoadDelay = data.GetFloat("debug", "simulateloaddelay");
      SimulateNetworkDelay = data.GetFloat("debug", "simulatenetworkdelay");
      GameServer = data.GetInt("general", "gameserver");
      UpdateServer = data.GetInt("general", "updateserver");
      EnableUpdateManager = data.GetBool("general", "enableupdatemanager");
      UseOnlineDlcs = data.GetBool("general", "useonlinedlcs");
      CreateNewVersion = data.GetBool("build", "createnewversion");
      MandatoryVersion = data.GetBool("build", "mandatoryversion");
      Obfuscate = data.GetBool("build", "obfuscate");
      ObfuscationType = data.GetInt("build", "obfuscatetype");
      VersionPath = data.GetValue("build", "versionpath");
      BundleLevel = data.GetInt("build", "bundlelevel");
      BundleSelection = data.GetInt("build", "bundleselection");
      DevBuild = data.GetBool("build", "devbuild");
      EmptyBundles = data.GetBool("build", "emptybundles");
      EmulationBuild = data.GetBool("build", "emulationbuild");
      KioskMode = data.GetBool("build", "kioskmode");
      Profiling = data.GetBool("build", "profiling");
      EnableLodRenderers = data.GetBool("build", "enablelodrenderers");
      TextureAtlasSize = data.GetInt("build", "textureatlassize");
      MainVersionChanged = data.GetBool("build", "mainversionchanged");
      // Flag names are enum names; the lookup in [runtimeflags] ignores case because
      // BuildConfigFile upper-cases keys.
      valuesp = Enum.GetValues(typeof(RuntimeFlags.FeatureToggles));
      RuntimeFlagSettings = new XmlRuntimeFlagSetting[valuesp.Length];
      for (int i = 0; i < valuesp.Length; i += 1) {
        RuntimeFlagSettings[i] = new XmlRuntimeFlagSetting();
        RuntimeFlagSettings[i].Flag = valuesp.GetValue(i).ToString();
        RuntimeFlagSettings[i].Value = data.GetBool("runtimeflags", RuntimeFlagSettings[i].Flag);
      }
      // For each group, scan the flags whose name starts with the group name, record the group per
      // flag and derive the state. Example: group Net with Net_A true and Net_B false leaves all1
      // and all2 false, giving state 2; both true gives 0.
      for (int i = 0; i < FlagGroupStates.Length; i += 1) {
        bool all1 = true;
        bool all2 = true;
        for (int j = 0; j < RuntimeFlagSettings.Length; j += 1) {
          if (RuntimeFlagSettings[j].Flag.StartsWith(flags[i])) {
            all1 = all1 && RuntimeFlagSettings[j].Value;
            all2 = all2 && !RuntimeFlagSettings[j].Value;
            // Indexed by j, which matches enum name order because Enum.GetValues and Enum.GetNames
            // share one order.
            FlagGroupIndices[j] = i;
          }
        }
        FlagGroupStates[i] = 2;
        if (all1) {
          FlagGroupStates[i] = 0;
        }
        else {
          if (all2) {
            FlagGroupStates[i] = 1;
          }
        }
      }
      valuesp = Enum.GetValues(typeof(LogCat));
      // The first LogCat value is skipped, so the array is one shorter than the enum; values [V0,
      // V1, V2] give settings for V1 and V2.
      LogCatSettings = new XmlLogCatSetting[valuesp.Length - 1];
      for (int i = 0; i < valuesp.Length - 1; i += 1) {
        LogCatSettings[i] = new XmlLogCatSetting();
        LogCatSettings[i].LogCat = valuesp.GetValue(i + 1).ToString();
        LogCatSettings[i].Value = data.GetBool("logcategories", LogCatSettings[i].LogCat);
      }
    }

    public string GetProfileName() {
      // Name starts after the last slash, so "a/b/c.txt" gives "c".
      int scrambleName = profilePath.LastIndexOfAny(new char[] {
      '/', 
      '\\'
      }) + 1;
      if (scrambleName < 1) {
        scrambleName = 0;
      }
      int extension = profilePath.LastIndexOf('.');
      // A dot at the name's start, in a directory or none means the whole rest is used, e.g. ".cfg" stays ".cfg".
      if (extension <= scrambleName) {
        extension = profilePath.Length;
      }
      // Example: "C:\p\dev.cfg" starts at 5 with the dot at 8, giving Substring(5, 3) = "dev".
      string name = profilePath.Substring(scrambleName, extension - scrambleName);
      return (name);
    }

    /// <summary>
    /// Rebuilds the whole array: flags in the given set become true and all others false;
    /// FlagGroupStates is not recomputed.
    /// </summary>
    public void SetRuntimeFlags(IEnumerable<RuntimeFlags.FeatureToggles> flags) {
      Array valuesp = Enum.GetValues(typeof(RuntimeFlags.FeatureToggles));
      RuntimeFlagSettings = new XmlRuntimeFlagSetting[valuesp.Length];
      for (int i = 0; i < valuesp.Length; i += 1) {
        RuntimeFlagSettings[i] = new XmlRuntimeFlagSetting();
        RuntimeFlagSettings[i].Flag = valuesp.GetValue(i).ToString();
        if (flags.Contains((RuntimeFlags.FeatureToggles)valuesp.GetValue(i))) {
          RuntimeFlagSettings[i].Value = true;
        }
      }
    }

    public bool GetRuntimeFlag(string flag) {
      // Exact, case-sensitive match on the enum name; an unknown name gives false.
      // RuntimeFlagSettings must be non-null here, or Where throws ArgumentNullException.
      return RuntimeFlagSettings.Where(r => flag.Equals(r.Flag)).Select(r => r.Value).FirstOrDefault();
    }

    public bool GetLogCategory(string log) {
      foreach (XmlLogCatSetting r in LogCatSettings) {
        // Case-sensitive match; null entries are skipped, and an unknown name gives false.
        if (r != null && r.LogCat.Equals(log)) {
          return r.Value;
        }
      }
      return false;
    }

    /// <summary>
    /// A group name is the text before the first underscore, so "Net_Sync" gives "Net"; names
    /// without an underscore form no group. Groups keep first-seen order, which fixes the indices
    /// used by FlagGroupStates and FlagGroupIndices.
    /// </summary>
    public List<string> GetFlagGroupNames(Type enm) {
      string[] names = Enum.GetNames(enm);
      List<string> cats = new List<string>();
      foreach (string name in names) {
        int last = name.IndexOf("_");
        if (last < 0) {
          continue;
        }
        string cat = name.Substring(0, last);
        if (!cats.Contains(cat)) {
          cats.Add(cat);
        }
      }
      return (cats);
    }

    /// <summary>
    /// Each name gets the position of its group in GetFlagGroupNames; a name without an underscore
    /// keeps 0, which is also the first group's index.
    /// </summary>
    public int[] GetFlagGroupIndices() {
      string[] cats = GetFlagGroupNames(typeof(RuntimeFlags.FeatureToggles)).ToArray();
      string[] names = Enum.GetNames(typeof(RuntimeFlags.FeatureToggles));
      int[] result = new int[names.Length];
      for (int c = 0; c < cats.Length; c += 1) {
        string cat = cats[c];
        for (int n = 0; n < names.Length; n += 1) {
          string name = names[n];
          if (name.StartsWith(cat + "_")) {
            result[n] = c;
          }
        }
      }
      return (result);
    }

    public void Save(bool save = true) {
      // append: true skips reading, so the file is rewritten with only these keys, and entries in
      // the old file that are not set here are dropped.
      BuildConfigFile data = new BuildConfigFile(profilePath, append: true);
      data.SetValue("general", "platform", Platform.ToString());
      data.SetValue("general", "package", PackageName);
      // Each bundle is stored as a key with value True; only the keys are read back.
      foreach (string ub in UnchangedBundles) {
        data.SetValue("UnchangedBundles", ub, value: true);
      }
      data.SetValue("general", "editormainbundleversion", EditorMainBundleVersion);
      data.SetValue("gui", "debugborder", DebugBorder);
      data.SetValue("gui", "debugtext", DebugText);
      data.SetValue("gui", "hide", HideGui);
      data.SetValue("gui", "hudborder", HudBorder);
      data.SetValue("debug", "simulateinvalidbundles", SimulateInvalidBundles);
      data.SetValue("debug", "simulateloaddelay", SimulateLoadDelay);
      data.SetValue("debug", "simulatenetworkdelay", SimulateNetworkDelay);
      data.SetValue("general", "gameserver", GameServer);
      data.SetValue("general", "updateserver", UpdateServer);
      data.SetValue("general", "enableupdatemanager", EnableUpdateManager);
      data.SetValue("general", "useonlinedlcs", UseOnlineDlcs);
      data.SetValue("build", "createnewversion", CreateNewVersion);
      data.SetValue("build", "mandatoryversion", MandatoryVersion);
      data.SetValue("build", "obfuscate", Obfuscate);
      data.SetValue("build", "obfuscatetype", ObfuscationType);
      data.SetValue("build", "versionpath", VersionPath);
      data.SetValue("build", "bundlelevel", BundleLevel);
      data.SetValue("build", "bundleselection", BundleSelection);
      data.SetValue("build", "devbuild", DevBuild);
      data.SetValue("build", "emptybundles", EmptyBundles);
      data.SetValue("build", "emulationbuild", EmulationBuild);
      data.SetValue("build", "kioskmode", KioskMode);
      data.SetValue("build", "profiling", Profiling);
      data.SetValue("build", "enablelodrenderers", EnableLodRenderers);
      data.SetValue("build", "textureatlassize", TextureAtlasSize);
      data.SetValue("build", "mainversionchanged", MainVersionChanged);
      // A null array and null entries are skipped; a profile created with append has a null array
      // until SetRuntimeFlags runs.
      if (RuntimeFlagSettings != null) {
        foreach (XmlRuntimeFlagSetting flg in RuntimeFlagSettings) {
          if (flg == null) {
            continue;
          }
          data.SetValue("runtimeflags", flg.Flag, flg.Value);
        }
      }
      foreach (XmlLogCatSetting log in LogCatSettings) {
        if (log == null) {
          continue;
        }
        data.SetValue("logcategories", log.LogCat, log.Value);
      }
      data.Save();
      // With save false only the file is written; otherwise the XmlLocalSettingsDialogApp from
      // ConfigSectionHost.A is updated by ApplyBuildSettings and passed back to
      // ConfigSectionHost.A.
      if (save) {
        XmlLocalSettingsDialogApp settings = ConfigSectionHost.A<XmlLocalSettingsDialogApp>();
        settings.ApplyBuildSettings(this, FlagGroupIndices);
        ConfigSectionHost.A(settings);
      }
    }

    public void ApplyProfile(string path) {
    }
  }
}
