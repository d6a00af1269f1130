using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;
using BuildConfiguration;
using Client;

/** Defines a collection of assets that should always be loaded together. */
[XmlType("AssetBundle")]
[ProtoContract]
public class XmlAppAssetBundle : XmlAppBundle
{
    /// <summary>
    /// Each Directory item lists a source folder whose assets belong to this bundle.
    /// </summary>
    [XmlArray("Files")]
    [XmlArrayItem("Directory")]
    [ProtoMember(1)]
    public XmlAppAssetBundleDirectory[] Directories;
}


/// <summary>
/// This type adds no fields. The protobuf subtype id 1001 is what distinguishes it from a plain
/// bundle, so that id must not change.
/// </summary>
[XmlType("DlcBundle")]
[ProtoContract]
public class XmlAppDlcBundle : XmlAppBundle
{
}


/** Load a scene definition. */
[ProtoContract]
public class XmlAppSceneImport
{
    [XmlAttribute("Id")]
    [ProtoMember(2)]
    public string SceneId;

    [XmlText()]
    [ProtoMember(1)]
    public string ResourcePath;

    /// <summary>
    /// Returns the last path segment, so "Scenes/Main/Start" gives "Start". A path with no slash is
    /// returned whole, and a path that ends in a slash gives an empty string.
    /// </summary>
    public string GetResourceId()
    {
        string resource_path = GetResourcePath();
        int path_index = resource_path.LastIndexOf('/');
        if (path_index < 0)
        {
            return resource_path;
        }
        return resource_path.Substring(path_index + 1);
    }

    /// <summary>
    /// Path and scene id stand in for each other, so either the XML text or the Id attribute alone
    /// is enough to define a scene.
    /// </summary>
    public string GetResourcePath()
    {
        return ResourcePath ?? SceneId;
    }

    public string GetSceneId()
    {
        return SceneId ?? ResourcePath;
    }
}


/// <summary>
/// The short protobuf contract names identify each section type in stored data, so they must stay
/// stable.
/// </summary>
[ProtoContract(Name="6")]
[XmlType("AppSectionDependencies")]
public class XmlAppSectionDependencies : XmlSection
{
	[XmlArray()]
	[XmlArrayItem("Dependency")]
	[ProtoMember(1)]
	public string[] Dependencies;

	[XmlArrayItem("AlchemyDependency")]
	[XmlArray()]
	[ProtoMember(2)]
	public string[] AlchemyDependencies;
}


[ProtoContract(Name="7")]
[XmlType("AppSectionDeviceHardware")]
public class XmlAppSectionDeviceHardware : XmlSection
{
	[XmlArray()]
	[ProtoMember(1)]
	public XmlHardwareDevice[] Devices;

	/// <summary>
	/// Unlike GetQualityByDevice, this has no guard for a missing Devices array, and it returns
	/// null when no model matches.
	/// </summary>
	public XmlHardwareDevice GetDevice(string model)
	{
		model = model.ToLower();
		return Devices.Where(a => a.Model.ToLower().Equals(model)).FirstOrDefault();
	}
}


/** model infos */
[ProtoContract]
[XmlType("Device")]
public class XmlHardwareDevice
{
	[XmlAttribute]
	[ProtoMember(1)]
	public float Diagonal;

	[XmlAttribute]
	[ProtoMember(2)]
	public string Model;
}


[ProtoContract(Name="8")]
[XmlType("AppSectionDeviceQuality")]
public class XmlAppSectionDeviceQuality : XmlSection
{
	[XmlArray()]
	[ProtoMember(1)]
	public XmlAppQualityByDevice[] Devices;

	[XmlArray()]
	[ProtoMember(2)]
	public XmlAppQualityBySpecs[] Specs;

	/// <summary>
	/// Models are compared without case, and the first matching Device entry wins. A null model
	/// argument, or an entry without a Model, throws.
	/// </summary>
	public XmlAppQuality GetQualityByDevice(string model)
	{
		if (Devices == null) return null;
		
		model = model.ToLower();
		return Devices.Where(a => a.Model.ToLower().Equals(model))
			.Select(a => a.Quality)
			.FirstOrDefault();
	}

	public XmlAppQuality GetQualityBySpecs(string cpu, int cpufreq, int width, int height)
	{
		if (Specs == null) return null;

		// A device qualifies by pixel count, not by each side. A 1920x1080 screen gives 2073600,
		// so a 1280x720 spec (921600) passes the CPU branch, while a 2560x1440 spec does not.
		int resolationLimit = width * height;
		XmlAppQuality highestLimit = null;
		// Specs are tried in array order and the first entry that matches ends the loop, so the
		// order of Spec elements in the XML decides which quality is returned. Null means no entry
		// matched.
		foreach (XmlAppQualityBySpecs limit in Specs)
		{
			int limitResolution = limit.Width * limit.Height;
			// A CPU entry matches when the device CPU string contains the configured text. A cpu
			// argument of null throws here as soon as an entry has a Cpu value.
			if (!string.IsNullOrEmpty(limit.Cpu) && cpu.Contains(limit.Cpu) && limitResolution <= resolationLimit)
			{
				if (highestLimit == null || limit.Quality.Level < highestLimit.Level)
				{
					highestLimit = limit.Quality;
					break;
				}
			}
			else if (limit.CpuFreq > 0 && cpufreq > 0 && limit.CpuFreq < cpufreq)
			{
				if (highestLimit == null || limit.Quality.Level > highestLimit.Level)
				{
					highestLimit = limit.Quality;
					break;
				}
			}
		}

		return highestLimit;
	}
}


[ProtoContract]
[XmlType("Quality")]
public class XmlAppQuality
{
	/// <summary>
	/// A value of -1 means no frame limit is set.
	/// </summary>
	[XmlAttribute]
	[ProtoMember(1)]
	public int FpsLimit = -1;

	/** Quality level, non defined levels can be settings dependent. */
	[XmlAttribute]
	[ProtoMember(2)]
	public int Level;
}


[XmlType("Device")]
[ProtoContract]
public class XmlAppQualityByDevice
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Model;

	[ProtoMember(2)]
	public XmlAppQuality Quality;
}


[ProtoContract]
[XmlType("Spec")]
public class XmlAppQualityBySpecs
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Cpu;

	/** in MHz */
	[XmlAttribute]
	[ProtoMember(2)]
	public int CpuFreq;

	[XmlAttribute]
	[ProtoMember(3)]
	public string Gfx;

	/** resolution width times height */
	[XmlAttribute]
	[ProtoMember(4)]
	public int Height;

	[ProtoMember(5)]
	public XmlAppQuality Quality;

	/** resolution width times height */
	[XmlAttribute]
	[ProtoMember(6)]
	public int Width;
}


[ProtoContract(Name="5")]
[XmlType("AppSectionPackages")]
public class XmlAppSectionPackages : XmlSection
{
	[XmlArray()]
	[ProtoMember(1)]
	public XmlAppPackage[] Packages;

	/// <summary>
	/// Package ids can carry a suffix after the last dot, so "game.android" is looked up as
	/// template "game". A dot at index 0 is kept, because the id would otherwise become empty.
	/// </summary>
	public XmlAppPackage GetPackageTemplate(MagicBuildTarget buildTarget, string packageId)
	{
		// we need to use the template-ID
		int lastSeperator = packageId.LastIndexOf('.');
		if (lastSeperator > 0)
		{
			packageId = packageId.Remove(lastSeperator);
		}
		// A package must list the build target in Platforms and have a matching TemplateId. That
		// calls GameSettings.PackageId, so a package without GameSettings throws during the
		// search.
		return Packages.Where(a => ArrayExtensions.ContainsTarget(a.Platforms, buildTarget) && a.TemplateId.Equals(packageId)).FirstOrDefault();
	}
}


[ProtoContract]
public class XmlAppBundleImport
{
	public enum DeployType
	{
		/// <summary>
		/// DEFAULT is not a real delivery mode. GetDeployType always replaces it with a
		/// platform-dependent value.
		/// </summary>
		DEFAULT = 0,
		/** Bundle is cache as well as all its dependencies (recursive) */
		PRECACHED = 1,
		/** Bundle is loaded on demand, cache not necessary */
		ONDEMAND = 2,
		/** Bundle is linked with local file, only manually disbaled dependencies are downloaded */
		LOCALFILE = 3
	}
	
	[XmlText]
	[ProtoMember(1)]
	public string Id;

	[XmlAttribute("DeployType")]
	[ProtoMember(2)]
	public XmlAppBundleImport.DeployType Type = XmlAppBundleImport.DeployType.DEFAULT;

	/// <summary>
	/// This is compared against the highest included level chosen in the build settings.
	/// </summary>
	[XmlAttribute("BundleLevel")]
	[ProtoMember(3)]
	public int BundleLevel = 0;

	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget)
	{
		XmlAppSectionBundles bundles = AppConfigStore.GetSection<XmlAppSectionBundles>();
		return bundles.GetBundle(buildTarget, Id);
	}

	/// <summary>
	/// An explicit DeployType in the XML always wins. Only DEFAULT is resolved per platform:
	/// streamed web and unknown targets load on demand, desktop standalone links local files, and
	/// every other target precaches.
	/// </summary>
	public XmlAppBundleImport.DeployType GetDeployType(MagicBuildTarget buildTarget)
	{
		if (Type != DeployType.DEFAULT)
		{
			// this can be overwritten on a build basis
			return Type;
		}

		if (buildTarget == MagicBuildTarget.UNKNOWN || buildTarget == MagicBuildTarget.WebPlayerStreamed)
		{
			return XmlAppBundleImport.DeployType.ONDEMAND;
		}
		if (buildTarget == MagicBuildTarget.StandaloneWindows || buildTarget == MagicBuildTarget.StandaloneOSXIntel || buildTarget == MagicBuildTarget.StandaloneLinux)
		{
			return XmlAppBundleImport.DeployType.LOCALFILE;
		}
		return XmlAppBundleImport.DeployType.PRECACHED;
	}
}


[ProtoContract]
public class XmlAppDlcBundleImport
{
	[XmlText]
	[ProtoMember(1)]
	public string Id;
}


[ProtoContract]
[XmlType("PreprocessorScript")]
public class XmlAppPreprocessorScript
{
	/** script arguments */
	[XmlAttribute()]
	[ProtoMember(1)]
	public string Args;
	[XmlAttribute()]
	[ProtoMember(2)]
	public string FileName;
	/** list of platforms valid for this script */
	[XmlArray()]
	[XmlArrayItem("Platform")]
	[ProtoMember(3)]
	public MagicBuildTarget[] Platforms;
	[XmlAttribute()]
	[ProtoMember(4)]
	public PreprocessStage Stage = PreprocessStage.BEFORE_NORMAL;
}


[ProtoContract]
[XmlType("FileMapping")]
public class XmlAppFileMapping 
{
	public enum FileMappingType
	{
		// copy file/directory to destination, clean destination if it would hide another mapping
		COPY_AND_CLEAN,
		// copies and overwrites any existing file
		OVERWRITE_EXISTING,
		// apply as patch - currently only works on json files and changes only plain textual value fields (floats, int, strings, bools...)
		PATCH,
		RAWFILE_COPY_AND_CLEAN
	}
	
	/* Only build folder structures that contain that platfrom. */
	[XmlArray()]
	[XmlArrayItem("Platform")]
	[ProtoMember(1)]
	public MagicBuildTarget[] Platforms;

	/* If the file should be overwritten, try to find content in source or the reference string before you take it from resources directory. */
	[XmlAttribute()]
	[ProtoMember(2)]
	public string Reference;

	/* Temporary source folder/file. */
	[XmlAttribute()]
	[ProtoMember(3)]
	public string Source;

	[XmlAttribute()]
	[ProtoMember(4)]
	public PreprocessStage Stage;

	[XmlAttribute()]
	[ProtoMember(5)]
	public string Target;

	[XmlAttribute()]
	[ProtoMember(6)]
	public XmlAppFileMapping.FileMappingType Type;
}


[ProtoContract]
[XmlType("Server")]
public class XmlAppServer
{
	[XmlAttribute()]
	[ProtoMember(1)]
	public ServerType Type;

	[XmlText()]
	[ProtoMember(2)]
	public string UrlList;
}


[XmlType("AndroidSettings")]
[ProtoContract]
public class XmlAppAndroidSettings
{
	[ProtoMember(1)]
    public string Keystore;
	[ProtoMember(2)]
    public string KeystoreAlias;
	[ProtoMember(3)]
    public string KeystorePassword;
}


[ProtoContract]
[XmlType("Preprocessing")]
public class XmlAppPreprocessing
{
	[XmlArray()]
	[ProtoMember(1)]
	public XmlAppFileMapping[] FileMappings;

	[XmlArray()]
	[XmlArrayItem("Script")]
	[ProtoMember(2)]
	public XmlAppPreprocessorScript[] Scripts;
}


[ProtoContract]
public class XmlBuildConstant
{
	public enum ECondition
	{
		/// <summary>
		/// ALWAYS applies the constant to every build, and DEVBUILD only to development builds.
		/// </summary>
		ALWAYS = 			0,
		DEVBUILD =		    1,
	}

	[XmlAttribute()]
	[ProtoMember(1)]
	public ECondition Condition;

	/** which string replace with the constant*/
	[XmlAttribute()]
	[ProtoMember(2)]
	public string Id;

	/** what replace the string with */
	[XmlAttribute()]
	[ProtoMember(3)]
	public string Value;
}


[ProtoContract]
[XmlType("Package")]
public class XmlAppPackage
{
	[ProtoMember(1)]
	public XmlAppAndroidSettings AndroidSettings;

	/** List of defintions */
	[XmlArray()]
	[XmlArrayItem("BuildConstant")]
	[ProtoMember(2)]
	public XmlBuildConstant[] BuildConstants;

	/** Secondary content url to override value in settings file */
	[XmlAttribute()]
	[ProtoMember(3)]
	public string BundleUrlLiveAndTest;

	/** Content url for Dev-Builds */
	[XmlAttribute()]
	[ProtoMember(4)]
	public string BundleUrlDev;

	/** Bundle selection */
	[XmlArray()]
	[XmlArrayItem("Bundle")]
	[ProtoMember(5)]
	public XmlAppBundleImport[] Bundles;

	/** new style dlcs */
	[XmlArray()]
	[XmlArrayItem("DlcBundle")]
	[ProtoMember(13)]
    public XmlAppDlcBundleImport[] DlcBundles;

	/** Runtime settings that overwrite the playersettings.xml */
	[ProtoMember(6)]
	public XmlGameSettingsBase GameSettings;

	/** build only for this platforms. UNKNOWN = all */
	[XmlArray()]
	[XmlArrayItem("Platform")]
	[ProtoMember(7)]
	public MagicBuildTarget[] Platforms;

	/** preprocessing options, e.g. rebuild directory structures or invoke build pipeline */
	[ProtoMember(8)]
	public XmlAppPreprocessing Preprocessing;

	/** unique platform identifier */
	[ProtoMember(9)]
	public string ProductIdentifier;

	/** display name of product, mobile platforms only */
	[ProtoMember(10)]
	public string ProductName;

	/** scene selection */
	[XmlArray()]
	[XmlArrayItem("Scene")]
	[ProtoMember(11)]
    public XmlAppSceneImport[] Scenes;

	/** list of servers*/
    [XmlArray()]
	[XmlArrayItem("Server")]
    [ProtoMember(12)]
    public XmlAppServer[] Servers;

	/// <summary>
	/// The template id is the PackageId taken from GameSettings, which GetPackageTemplate compares
	/// against the shortened package id.
	/// </summary>
	public string TemplateId
	{
		get { return GameSettings.PackageId; }
	}

	/// <summary>
	/// Returns the bundles whose resolved deploy type passes the predicate and whose BundleLevel is
	/// at most bundleLevel. With level 2, bundles at 0, 1 and 2 are included and a bundle at 3 is
	/// left out.
	/// </summary>
	public System.Collections.Generic.IEnumerable<XmlAppBundle> GetBundles(MagicBuildTarget buildTarget, Predicate<XmlAppBundleImport.DeployType> predicate, int bundleLevel)
	{
		List<XmlAppBundle> bundles = new List<XmlAppBundle>();
		
		if (Bundles == null)
		{
			return bundles;
		}
		
		XmlAppSectionBundles xmlAppSectionBundles = AppConfigStore.GetSection<XmlAppSectionBundles>();

		/** loop through all selected bundles and add them to the array */
		foreach (XmlAppBundleImport selection in Bundles.Where(a => predicate(a.GetDeployType(buildTarget)) && a.BundleLevel <= bundleLevel))
		{
			// Ids that are missing from the bundle section are logged and skipped rather than
			// failing, so the result can be shorter than the selection.
			XmlAppBundle bundle = xmlAppSectionBundles.GetBundle(buildTarget, selection.Id);
			if (bundle == null)
			{
				Client.Logger.LogWarning(LogCat.BUILD, "bundle " + selection.Id + " not defined in SectionBundles", null);
				continue;
			}
			bundles.Add(bundle);
		}

		return bundles;
	}
}


[ProtoContract]
public class XmlGameSettingsBase
{
	/** Game edition */
	[XmlArray()]
	[XmlArrayItem("Edition")]
	[ProtoMember(1)]
	public string[] Editions;

	/** ID of template to use */
	[XmlAttribute()]
	[ProtoMember(2)]
	public string PackageId;

	/** Game instance ID. */
	[XmlAttribute()]
	[ProtoMember(3)]
	public string GameId;

	/// <summary>
	/// An edition is only implied when exactly one is listed. With none or several, the caller must
	/// choose, and null is returned.
	/// </summary>
	public string GetDefaultEdition()
	{
		if (Editions == null || Editions.Length != 1) return null;
		return Editions[0];		
	}
}


[ProtoContract()]
[XmlType("ApplicationSettings")]
public class XmlLocalSettingsApp
{
	/** Create new Version number for each bundle. */
	[ProtoMember(2)]
	public bool BsBuildCreateNewVersion;

	/** Check all bundles for up-to-datedness and build if different from existing version. */
	[XmlElement("BsBuildBundles")]
	[ProtoMember(19)]
	public bool ObsoleteBsBuildBundles = false;

	/** Obfuscate bundle content. */
	[ProtoMember(4)]
	public bool BsBuildObfuscate;

	/** Obfuscation Type (fast or security) **/
	[ProtoMember(22)]
	public int BsBuildObfuscateType;
	/** Always increase the version number even if nothing changed. */
	[ProtoMember(3, IsRequired=true)]
	public bool BsBuildMandatoryVersion = true;

	/** Append build number to content url. */
	[ProtoMember(5)]
	public string BsBuildVersionPath;

	/** Highest bundle level that is included. */
	[ProtoMember(18, IsRequired=true)]
	public int BsBundleLevel;

	/** Bundle selection. */
	[ProtoMember(1, IsRequired=true)]
	public int BsBundleSelection;

	/** Use online release server for download, only works in Editor build. 
	 * @deprecated test and live server using same url */
	[ProtoMember(6)]
	public bool BsDevBuild;

	/** Skip build of bundles with size zero.*/
	[ProtoMember(7)]
	public bool BsEmptyBundles;

	/** Toggles the emulation build, extracts icons.zip and copies audio */
	[ProtoMember(8)]
	public bool BsEmulationBuild;
	
	/** kiosk mode hides the top/bottom hud bars */
	[ProtoMember(23)]
	public bool BsKioskMode;

	/** Toggles LOD-renderers on or off*/
	[ProtoMember(20)]
	public bool BsEnableLodRenderers;

	/** Toggles profiling. */
	[ProtoMember(9)]
	public bool BsProfiling;

	/** Applies the atlas size setting at run-time*/
	[ProtoMember(21)]
	public int BsTextureAtlasSize;

	/** Create a new version when the main package changed. */
	[ProtoMember(10, IsRequired=true)]
	public bool BsVersionWithChangedMainPackage = true;

	/** List of selected debug log channels (names)*/
	[ProtoMember(12)]
	public bool[] GsLogCategories;

	/** enable update manager */
	[ProtoMember(11, IsRequired=true)]
	public bool GsEnableUpdateManager = true;

    /** Toggle DLC handling between offline and online bundle verison handling */
    [ProtoMember(24, IsRequired = true)]
    public bool GsUseOnlineDlcs = true;

    /** runtime flags (no names) */
	[ProtoMember(13)]
	public bool[] GsRuntimeFlags;

	/** enabled runtime groups */
	[ProtoMember(14)]
	public int[] GsRuntimeGroups;

	/** list available servers*/
	[ProtoMember(15, IsRequired=true)]
	public int GsServer;

	/** list available update servers */
	[ProtoMember(16, IsRequired=true)]
	public int GsUpdateServer;

    [ProtoMember(17)]
    public int[] RuntimeFlagsGroup; 

    /// <summary>
    /// Editor sessions start with the update manager and online DLCs off, game server 1, update
    /// server 0 and every bundle level up to 99 included. Fields marked IsRequired are written even
    /// when they hold these values.
    /// </summary>
    public XmlLocalSettingsApp()
    {
        if (Application.isEditor)
        {
            GsEnableUpdateManager = false;
            GsUseOnlineDlcs = false;
            GsUpdateServer = 0;
            GsServer = 1;
            BsBundleLevel = 99;
        }
    }

	/** Read editor build profile values. */
	public void ApplyBuildConfig(BuildProfile settingsUser, int[] runtimeFlagsGroup)
	{
        this.RuntimeFlagsGroup = runtimeFlagsGroup;

		BsBundleSelection 			= settingsUser.BundleSelection;
		BsBuildCreateNewVersion 	= settingsUser.CreateNewVersion;
		BsBuildMandatoryVersion 	= settingsUser.MandatoryVersion;
		BsBuildObfuscate			= settingsUser.Obfuscate;
		BsEmulationBuild			= settingsUser.EmulationBuild;
		BsKioskMode					= settingsUser.KioskMode;
		BsProfiling					= settingsUser.Profiling;
		BsDevBuild					= settingsUser.DevBuild;
		BsVersionWithChangedMainPackage	= settingsUser.MainVersionChanged;
		BsBuildVersionPath			= settingsUser.VersionPath;
		BsEmptyBundles				= settingsUser.EmptyBundles;
		BsBundleLevel				= settingsUser.BundleLevel;

		GsEnableUpdateManager 		= settingsUser.EnableUpdateManager;
        GsUseOnlineDlcs             = settingsUser.UseOnlineDlcs;
		GsRuntimeGroups				= settingsUser.FlagGroupStates;
		GsServer					= settingsUser.GameServer;
		GsUpdateServer				= settingsUser.UpdateServer;
		BsEnableLodRenderers		= settingsUser.EnableLodRenderers;
		BsTextureAtlasSize			= settingsUser.TextureAtlasSize;

		// log channels
		Array names		= Enum.GetValues(typeof(LogCat));
		GsLogCategories = new bool[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			GsLogCategories[i] = settingsUser.GetLogCategory(names.GetValue(i).ToString());
		}

		// runtime flags
		names = Enum.GetValues(typeof(RuntimeFlags.FeatureToggles));
		GsRuntimeFlags = new bool[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			GsRuntimeFlags[i] = settingsUser.GetRuntimeFlag(names.GetValue(i).ToString());
		}
	}

	/// <summary>
	/// The array is rebuilt when it is missing, when its length no longer matches the enum, or when
	/// the caller asks for it. Otherwise flags that are already set stay on, because this method
	/// only ever sets flags to true.
	/// </summary>
	public void SetRuntimeFlags(IEnumerable<RuntimeFlags.FeatureToggles> enabledFlags, bool disableAllOther = false)
	{
		Array flags = Enum.GetValues(typeof(RuntimeFlags.FeatureToggles));
		if (disableAllOther || GsRuntimeFlags == null || GsRuntimeFlags.Length != flags.Length)
		{
			GsRuntimeFlags = new bool[flags.Length];
		}

		for (int i = 0; i < flags.Length; i++)
		{
			if (enabledFlags.Contains((RuntimeFlags.FeatureToggles) flags.GetValue(i)))
			{
				GsRuntimeFlags[i] = true;
			}
		}
	}
}


/** Stores settings that need to persist between Editor sessions. */
[XmlType("ProjectSectionApplication")]
[ProtoContract(Name="a")]
public class XmlLocalSettingsDialogApp : XmlSection
{
	// Current platform
	[ProtoMember(2, IsRequired = true)]
	public MagicBuildTarget BsPlatform = MagicBuildTarget.StandaloneWindows;

	/* @deprecated first reserved index was 9 - but states seem to be overwritten when switching on consoles */
	[ProtoMember(1)]
	public bool[] BsAndroidBuildSubtarget;

	/** Current package used for building / upload */
	[ProtoMember(3)]
	public string BsSelectedPackage;

	/** Build tab is visible in asset pipeline dialog. */
	[ProtoMember(4)]
	public bool BsToggleBuild;
	
	/** Bundles outside this list will not be build by default */
	[XmlArray()]
	[ProtoMember(9, IsRequired = true)]
	public List<string> BsUnchangedBundles = new List<string>();
	
	/** Build tab is visible in asset pipeline dialog. */
	[ProtoMember(5)]
	public bool BsToggleChangedBundles;

	/** Load active scene */
	[ProtoMember(6)]
	public bool BsToggleLoading;

	[ProtoMember(7, IsRequired = true)]
	public bool BsTogglePackage = true;

	/** Show PC / mobile / Android buttons */
	[ProtoMember(8)]
	public bool BsTogglePlatform;

	/**
	 * XmlLocalSettingsApp BsSettingsUser is now loaded from XmlLocalSettingsApp
	 * this var is just here for backwards compatibility to support platform switching
	 */
	[ProtoMember(10)]
	public string BuildConfig;

	/// <summary>
	/// This starts at 1 and is overwritten from the build profile each time the build settings are
	/// applied.
	/// </summary>
	[ProtoMember(12, IsRequired = true)]
	public int GsEditorMainBundleVersion = 1;

	/** GUI environment caption: show subsystem borders */
	[ProtoMember(13)]
	public bool GsGuiDebugBorder;

	/** show debugging texts */
	[ProtoMember(14)]
	public bool GsGuiDebugText;

	/** GUI environment caption: hide all controls */
	[ProtoMember(15)]
	public bool GsGuiHide;

	/** For error handling: Randomly append a broken bundle definition when downloading info.xml. */
	[ProtoMember(16)]
	public string GsSimulateInvalidBundles;

	/** Add a fixed delay to bundle loading. */
	[ProtoMember(17)]
	public float GsSimulateLoadDelay;

	/** Add a fixed delay for downloading stuff from server. */
	[ProtoMember(18)]
	public float GsSimulateNetworkDelay;

	/** GUI environment tree: enabled debug GUI windows */
	[ProtoMember(19)]
	public bool GsToggleGui;

	/** LogCat debug window: list of LogCategories */
	[ProtoMember(20)]
	public bool GsToggleLogCategories;

	/** LogCat debug window: list of RuntimeFlags */
	[ProtoMember(21)]
	public bool GsToggleRuntimeFlags;

	/// <summary>
	/// The nested settings are created eagerly, so ApplyBuildSettings can call into them without a
	/// null check. In the editor, that construction also applies the editor defaults.
	/// </summary>
	[ProtoMember(22)]
	public XmlLocalSettingsApp Settings = new XmlLocalSettingsApp();

	/** GUI environment tree: fold whole build settings section */
	[ProtoMember(23)]
	public bool ToggleBuildSettings;

	/** GUI environment tree: not used, yet */
	[ProtoMember(24)]
	public bool ToggleGameSettings;

	/** GUI environment caption: show HUD borders */
	[ProtoMember(25)]
	public bool GsHudDebugBorder;

	/** GUI asset pipeline: show scene optimizations */
	[ProtoMember(26)]
	public bool ToggleBuildSceneOptimizations;

	/** GUI asset pipeline: show dev options*/
	[ProtoMember(27)]
	public bool ToggleBuildDevOptions;

	/** Apply XmlLocalSettingsApp */
	public void ApplyBuildSettings(BuildProfile settings, int[] runtimeFlagsGroup)
	{
		// The nested settings are applied first and the dialog-only state second. Both read from
		// the same profile, so there is no other ordering dependency.
		Settings.ApplyBuildConfig(settings, runtimeFlagsGroup);

		// all release relevant states are moved to class XmlLocalSettingsApp, so never again store state(s) of the debug menue
		BsPlatform			= settings.Platform;
		BsSelectedPackage	= settings.PackageName;
		// This keeps the profile's list instance rather than copying it, so later changes to the
		// profile list show up here.
		BsUnchangedBundles	= settings.UnchangedBundles;

		// psd management
		GsEditorMainBundleVersion	= settings.EditorMainBundleVersion;

		// debug gui handling
		GsGuiDebugBorder			= settings.DebugBorder;
		GsGuiDebugText				= settings.DebugText;
		GsGuiHide					= settings.HideGui;
		GsHudDebugBorder			= settings.HudBorder;

		// error simulation options
		GsSimulateInvalidBundles	= settings.SimulateInvalidBundles;
		GsSimulateLoadDelay			= settings.SimulateLoadDelay;
		GsSimulateNetworkDelay		= settings.SimulateNetworkDelay;
	}
}


[XmlType("LogCatSetting")]
public class XmlLogCatSetting
{

	[ProtoMember(1, IsRequired = true)]
	public string LogCat;

	[ProtoMember(2, IsRequired = true)]
	public bool Value;
}
