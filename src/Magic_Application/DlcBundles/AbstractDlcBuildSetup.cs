/*
 * Describes DLC bundle builds and their record in an XML version file. OneBundleBuildSetup carries
 * the inputs and results of building one bundle. Its nested XmlWrapper keeps the fields that
 * identify the bundle, so they can be written into VersionFile and read back, and the download URL
 * and table of contents are derived from them on demand. OutputPath sets the relative location of
 * a bundle file, and the URL is built from it, so both follow the same layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Client;
using ProtoBuf;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Magic_Application.DlcBundles
{
    public class OneBundleBuildSetup
    {
        public const string TOC_FILENAME = "ToC.txt";

        public XmlAppPackage Edition;
        public string Locale;
        public XmlAppDlcBundleImport DlcBundleImport;
        public XmlAppDlcBundle DlcBundle;
        public MagicBuildTarget Target;
        public int SvnRevision;

        public FileInfo OutputFile;
        public uint BundleCrc;

        /// <summary>
        /// AssetInfo declares no Equals or GetHashCode, so keys compare by reference.
        /// </summary>
        public Dictionary<AssetInfo, int> Contents;

        public string[] ToC;
        public Object ToCFile;

        public bool TestBuild;

        [XmlType]
        [Serializable]
        public class XmlWrapper
        {
            /// <summary>
            /// Excluded from XML, so a wrapper read back from a version file has no Setup.
            /// </summary>
            [XmlIgnore]
            public OneBundleBuildSetup Setup;

            [XmlAttribute] public MagicBuildTarget Platform;
            [XmlAttribute] public string Edition;
            [XmlAttribute] public string Locale;
            [XmlAttribute] public int Revision;
            [XmlAttribute] public string Id;
            [XmlAttribute] public uint Crc;

            private string mUrl;

            public XmlWrapper()
            {
            }

            public XmlWrapper(OneBundleBuildSetup setup)
            {
                Setup    = setup;
                Id       = setup.DlcBundle.Id;
                Revision = setup.SvnRevision;
                Platform = setup.Target;
                Crc      = setup.BundleCrc;
                // A missing edition is stored as an empty string, the same value EqualsSetup
                // compares with, and this also drops the edition folder from the output path.
                Edition  = setup.Edition != null ? setup.Edition.GameSettings.PackageId : string.Empty;
                Locale   = setup.Locale;
            }

            public bool EqualsSetup(OneBundleBuildSetup setup)
            {
                // Matches on Id, revision, platform and edition only; locale and Crc are not
                // compared.
                return setup != null && Id       == setup.DlcBundle.Id && Revision == setup.SvnRevision &&
                       Platform == setup.Target && Edition == (setup.Edition != null ? setup.Edition.GameSettings.PackageId : string.Empty);
            }

            public string BundleUrl
            {
                get
                {
                    // Built once and cached, so later changes to the fields do not alter a URL
                    // already read.
                    if (string.IsNullOrEmpty(mUrl))
                    {
                        mUrl = DlcManager.BundleDownloadUrl + "/" + OutputPath(Platform.ToString(), Edition, Revision, Id, Locale);
                    }

                    return mUrl;
                }
            }

            public override string ToString()
            {
                return string.Format("Platform: {0} Edition: {1} Locale: {2} Revision: {3} Id: {4} Crc: {5}", Platform, Edition, Locale, Revision,
                                     Id, Crc);
            }

            private string[] mToC;

            public string[] ToC
            {
                get
                {
                    if (mToC == null)
                    {
                        // Loaded on first access and then parsed, which replaces the raw entries
                        // with the names before any '|'.
                        mToC = State.Get<AssetBundleManager>().GetDlcBundleContent(Id, true);
                        UpdateToCDict();
                    }

                    return mToC;
                }
            }

            private Dictionary<string, string> mToCDict;

            internal Dictionary<string, string> ToCDict
            {
                get
                {
                    // Returns null until ToC has been read, because parsing needs the raw entries.
                    UpdateToCDict();
                    return mToCDict;
                }
            }

            private void UpdateToCDict()
            {
                if (mToCDict == null && mToC != null)
                {
                    mToCDict = new Dictionary<string, string>();
                    foreach (var item in mToC)
                    {
                        // Each entry is a name, optionally followed by '|' and a value: 'a|b' maps
                        // a to b, 'a' maps a to null, and a repeated name keeps its last value.
                        var split = item.Split('|');
                        mToCDict[split[0]] = split.Length > 1 ? split[1] : null;
                    }

                    // Replacing the raw list with the keys also drops repeated names, and because
                    // mToCDict is now set, this runs only once.
                    mToC = mToCDict.Keys.ToArray();
                }
            }
        }

        internal static string OutputPath(string platform, string edition, int revision, string id, string locale)
        {
            // Edition 'E', revision 12, id 'pack' and locale 'de' give
            // platform/E/DLC/12/pack.de.unity3d; an empty edition omits its folder, and an empty
            // or '--' locale omits the suffix.
            return platform + "/" + (string.IsNullOrEmpty(edition) ? string.Empty : edition + "/") + "DLC/" + revision + "/" + id +
                   (string.IsNullOrEmpty(locale) || locale == "--" ? string.Empty : "." + locale) + ".unity3d";
        }
    }

    [ObfuscatorSkipNamespace]
    [XmlRoot]
    [Serializable]
    public class VersionFile
    {
        public const string FILENAME = "VersionFile.xml";

        [XmlType]
        [Serializable]
        public class NodeCreationData
        {
            [XmlAttribute] public string Project;
            [XmlAttribute] public string Date;
            [XmlAttribute] public string Time;
        }

        [ProtoIgnore]
        public NodeCreationData CreationData;

        /// <summary>
        /// Serialized as a Bundles element holding one Bundle element per wrapper.
        /// </summary>
        [XmlArray("Bundles")]
        [XmlArrayItem("Bundle")]
        [ProtoIgnore]
        public List<OneBundleBuildSetup.XmlWrapper> XmlBundles;

        public static VersionFile FromXmlString(string p)
        {
            VersionFile result = null;
            try
            {
                // Any parse failure is logged and yields null, so callers must check the result.
                result = XmlTools.LoadXmlFromString(p, typeof(VersionFile)) as VersionFile;
            }
            catch (Exception)
            {
                Logger.Error(LogCat.DLC, "DlcManager version file couldn't be factored from the given string");
            }

            return result;
        }
    }

    public class AssetInfo
    {
        public FileInfo FileSystemInfo;
        public string RelativeFilePath;
        public Object Asset;
        public bool Deleted;
    }
}
