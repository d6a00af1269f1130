using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using Client;

/// <summary>
/// One bundle of the bundle section. The subtypes keep their protobuf subtype ids (asset 1000,
/// dlc 1001, scene 1002).
/// </summary>
[ProtoContract]
[ProtoInclude(1000, typeof(XmlAppAssetBundle))]
[ProtoInclude(1001, typeof(XmlAppDlcBundle))]
[ProtoInclude(1002, typeof(XmlAppSceneBundle))]
public class XmlAppBundle
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Id;

	/** Id of the bundle this one needs loaded first. */
	[XmlAttribute]
	[ProtoMember(2)]
	public string Dependency;

	/** Build targets this bundle exists for; none listed means every target. */
	[XmlArray]
	[XmlArrayItem("Platform")]
	[ProtoMember(3)]
	public MagicBuildTarget[] Platforms;

	public bool IsPlatformSupported(MagicBuildTarget buildTarget)
	{
		return Platforms == null || Platforms.Length == 0 || Platforms.ContainsTarget(buildTarget);
	}
}


/** Bundle made of scenes. */
[XmlType("SceneBundle")]
[ProtoContract]
public class XmlAppSceneBundle : XmlAppBundle
{
	[XmlArray]
	[XmlArrayItem("Scene")]
	[ProtoMember(1)]
	public XmlAppSceneImport[] Scenes;

	/** The bundle's scene with this id, or null. */
	public XmlAppSceneImport GetSceneImport(string sceneId)
	{
		return Scenes == null ? null : Scenes.FirstOrDefault(a => a.GetSceneId().Equals(sceneId));
	}
}


/** A source folder whose assets go into an asset bundle. */
[ProtoContract]
public class XmlAppAssetBundleDirectory
{
	[XmlText]
	[ProtoMember(1)]
	public string Directory;

	[XmlAttribute]
	[ProtoMember(2)]
	public bool NoSubdirectories;
}


[ProtoContract(Name="4")]
[XmlType("AppSectionBundles")]
public class XmlAppSectionBundles : XmlSection
{
	[XmlArray]
	[XmlArrayItem(typeof(XmlAppAssetBundle))]
	[XmlArrayItem(typeof(XmlAppDlcBundle))]
	[XmlArrayItem(typeof(XmlAppSceneBundle))]
	[ProtoMember(1)]
	public XmlAppBundle[] Bundles;

	/** The bundle with this id that exists for the build target, or null. */
	public XmlAppBundle GetBundle(MagicBuildTarget buildTarget, string id)
	{
		if (Bundles == null)
		{
			return null;
		}
		return Bundles.FirstOrDefault(a => a.Id == id && a.IsPlatformSupported(buildTarget));
	}
}


/** When a preprocessor script or file mapping runs during a build. */
public enum PreprocessStage
{
	BEFORE_NORMAL
}


/** Kind of a server entry in a package's server list. */
public enum ServerType
{
	DEFAULT
}
