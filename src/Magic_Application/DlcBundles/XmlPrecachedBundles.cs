using System.Collections.Generic;
using System.Xml.Serialization;

namespace Magic_Application.DlcBundles
{
    /// <summary>
    /// The bundles and scenes a build ships precached (Assets/Resources/__PRECACHED_BUNDLES__.xml).
    /// </summary>
    [XmlType("PrecachedBundles")]
    public class XmlPrecachedBundles
    {
        [XmlArray]
        [XmlArrayItem("AssetBundle")]
        public List<string> AssetBundles = new List<string>();

        [XmlArray]
        [XmlArrayItem("Scene")]
        public List<XmlAppSceneImport> Scenes = new List<XmlAppSceneImport>();
    }

    /// <summary>The index of the asset names a bundle holds.</summary>
    [XmlType("AssetBundleContent")]
    public class XmlAssetBundleContent
    {
        [XmlArray]
        [XmlArrayItem("Name")]
        public string[] Names;
    }
}
