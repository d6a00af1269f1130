using System.Collections.Generic;
using System.Linq;

using Client;
using Magic_Application.DlcBundles;
using static Magic_Application.DlcBundles.OneBundleBuildSetup;
using UnityEngine;
using Logger = Client.Logger;

namespace Magic_Application
{
    /// <summary>
    /// The manager class for our DLCs. Stores setup, available DLCs, and already loaded DLCs.
    /// </summary>
    public class DlcManager : State
    {
        /// <summary>The version file base to check for updated game contents.</summary>
        public const string VERSION_FILE_BASE_URL = "http://updater-3d.games.example";
        public const string VERSION_FILE_BASE_URL_DEVELOPER = "http://203.0.113.8:8000/versions";

        /// <summary>The root folder for all DLCs. Our file paths/urls are constructed therefore.</summary>
        public const string DLC_ROOT_FOLDER = "DLC/";

        /// <summary>The version file contents (downloaded).</summary>
        private static string mVersionFile;

        /// <summary>The applied app package configuration.</summary>
        private static XmlAppPackage edition;
        /// <summary>The target platform this game is running on.</summary>
        private static MagicBuildTarget platform;
        /// <summary>The selected locale for this run.</summary>
        private static string locale;

        /// <summary>All available <see cref="XmlWrapper"/>s for the selected <see cref="Platform"/>, <see cref="Edition"/> and <see cref="Locale"/>.</summary>
        private static Dictionary<string, XmlWrapper> availableDlcs;
        /// <summary>Load states of the DLC ids.</summary>
        private static Dictionary<string, LoadState> loadedDlcs;

        /// <summary>Flag: Are we set up?</summary>
        private static bool mReady;

        /// <summary>Returns the update base url for the selected update server, or empty.</summary>
        public static string UpdateBaseUrl
        {
            get
            {
                // The -updateserver argument points the update server at this machine.
                if (!string.IsNullOrEmpty(Logger.Param("-updateserver")))
                {
                    return Logger.Param("-updateserver").TrimEnd('/') + "/";
                }
                ApplicationArguments appArgs = ar<ApplicationArguments>();
                switch (Logger.GetUpdateServer())
                {
                    case MagicUpdateServer.DEV:
                        // DEV has no live or test segment. With GameId 42, LIVE gives the base
                        // plus "/42/live/".
                        return VERSION_FILE_BASE_URL_DEVELOPER + "/" + appArgs.GameId + "/";
                    case MagicUpdateServer.LIVE:
                        return VERSION_FILE_BASE_URL + "/" + appArgs.GameId + "/live/";
                    case MagicUpdateServer.TEST:
                        return VERSION_FILE_BASE_URL + "/" + appArgs.GameId + "/test/";
                    default:
                        Logger.ReportUnexpected();
                        // For an unknown server this returns empty, so VersionFileUrl becomes just
                        // "VersionFile.xml".
                        return string.Empty;
                }
            }
        }

        /// <summary>Returns the current bundle download url based on the selected update server.</summary>
        public static string BundleDownloadUrl
        {
            get
            {
                // The assertion comes first because a null Edition would throw on the property
                // access below.
                Logger.Assert(Edition != null, "Edition is still null!");
                // The update server named by -updateserver serves the bundles too.
                if (!string.IsNullOrEmpty(Logger.Param("-updateserver")))
                {
                    return UpdateBaseUrl.TrimEnd('/');
                }
                switch (Logger.GetUpdateServer())
                {
                    case MagicUpdateServer.DEV:
                        return Edition.BundleUrlDev;
                    case MagicUpdateServer.LIVE:
                    // LIVE and TEST share one bundle url and differ only in the version file path.
                    case MagicUpdateServer.TEST:
                        return Edition.BundleUrlLiveAndTest;
                    default:
                        Logger.ReportUnexpected();
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the url of the version file on the date servers.
        /// </summary>
        public static string VersionFileUrl
        {
            get { return UpdateBaseUrl + "VersionFile.xml"; }
        }

        /// <summary>
        /// Returns the path to the version file inside the Assets folder.
        /// </summary>
        public static string VersionFilePath
        {
            get { return "Assets/DLC/VersionFile.xml"; }
        }

        /// <summary>Returns if we should use our ONLINE DLC feature.</summary>
        public static bool UseOnlineDlcs
        {
            // Outside the editor this is always true. In the editor it follows the setting.
            get { return !UnityEngine.Application.isEditor || Logger.GetSettings().GsUseOnlineDlcs; }
        }

        /// <summary>Checks if the given id is a path inside the DLC root folder.</summary>
        public static bool IsDlcPath(string id)
        {
            // DLC_ROOT_FOLDER is non-empty here, so ids must start with "DLC/". An empty root
            // would accept any non-empty id.
            return !string.IsNullOrEmpty(id) && (string.IsNullOrEmpty(DLC_ROOT_FOLDER) || id.StartsWith(DLC_ROOT_FOLDER));
        }

        /// <summary>The current <see cref="XmlAppPackage"/>.</summary>
        public static XmlAppPackage Edition
        { get { return edition; } private set { edition = value; } }
        /// <summary>The selected platform build target.</summary>
        public static MagicBuildTarget Platform
        { get { return platform; } private set { platform = value; } }
        /// <summary>The selected locale (ISO2 code).</summary>
        public static string Locale
        { get { return locale; } private set { locale = value; } }

        /// <summary>Dictionary of available full &lt;DLC id&gt; - &lt;<see cref="XmlWrapper"/>&gt; mapping (based on Application Id, Platform and Locale).</summary>
        public static Dictionary<string, XmlWrapper> AvailableDlcs
        { get { return availableDlcs; } private set { availableDlcs = value; } }

        /// <summary>Dictionary of DLC ids and their <see cref="LoadState"/>.</summary>
        public static Dictionary<string, LoadState> LoadedDlcs
        { get { return loadedDlcs; } private set { loadedDlcs = value; } }

        /// <summary>Returns if the <see cref="DlcManager"/> is ready for operation.</summary>
        public static bool Ready
        { get { return mReady; } private set { mReady = value; } }

        #region Superclass
        /// <summary>
        /// Sets up the<see cref="DlcManager"/> to our default values.
        /// </summary>
        public void Initialize(string language)
        {
            // By now the app args must be filled
            Edition = ar<ApplicationArguments>().Package;
            Platform = Logger.C();
            // This throws if language is null. Uppercasing keeps it comparable with the wrapper
            // locales.
            Locale = language.ToUpper();

            // No version file has arrived yet at this point, so Ready stays false until
            // SetVersionXml runs Setup again.
            Setup();
            StartCoroutine(DownloadVersionFile());
        }

        /// <summary>Fetches the version file from the update server and sets it; without one no DLC is available.</summary>
        private System.Collections.IEnumerator DownloadVersionFile()
        {
            WWW download = new WWW(VersionFileUrl);
            yield return download;
            if (download.error != null)
            {
                Logger.LogWarning(LogCat.DLC, "no version file at " + VersionFileUrl + ": " + download.error, null);
                yield break;
            }
            SetVersionXml(download.text);
        }
        #endregion

        /// <summary>Returns a <see cref="XmlWrapper"/> matching the Application Id, Locale and <see cref="Platform"/>. 
        /// If not found any other combination are checked.</summary>
        /// <param name="wrappers">The list to look in.</param>
        /// <param name="dlcId">The dlc id to search for, e.g. "GameData".</param>
        private static XmlWrapper GetAvailableWrapper(IEnumerable<XmlWrapper> wrappers, string dlcId)
        {
            // Select package from given list
            IEnumerable<XmlWrapper> list = wrappers.Where(x => x.Id.Equals(dlcId));
            // Edition must already be assigned, so Initialize has to run before any lookup or this
            // throws.
            var appId = Edition.GameSettings.PackageId;
            // Comparisons below are case-sensitive, and Locale is uppercased in Initialize, so
            // wrapper locales only match if they are uppercase too.
            var localeEmpty = string.IsNullOrEmpty(Locale) || Locale.Equals(CountryCodes.ISO2_NoLocale);

            // Check if we have a package matching our locale & Platform
            XmlWrapper wrapper;

            // First pass: the locale must be set and neither empty nor the no-locale code, and the
            // wrapper must match both Locale and the edition exactly. For example, Locale "DE" and
            // PackageId "X" pick the wrapper with Locale "DE" and Edition "X".
            if ((wrapper = list.FirstOrDefault(x => !localeEmpty && string.Equals(x.Locale, Locale) && string.Equals(x.Edition, appId))) != null)
            {
                Logger.B(LogCat.DLC, "Locale & Edition & ID & platform matches: " + wrapper + " (localeEmpty = " + localeEmpty + ")", null);
                return wrapper;
            }
            // Second pass: this applies only when this run has no locale, and it takes the wrapper
            // that also has no locale for this edition.
            if ((wrapper = list.FirstOrDefault(x => localeEmpty && string.IsNullOrEmpty(x.Locale) && string.Equals(x.Edition, appId))) != null)
            {
                Logger.B(LogCat.DLC, "Edition & ID & platform matches: " + wrapper + " (localeEmpty = " + localeEmpty + ")", null);
                return wrapper;
            }
            // This is the last resort: it takes the first wrapper with the id in list order, even
            // if its locale or edition differs. Setup has already filtered by platform, so the
            // "platform" in these logs holds.
            if ((wrapper = list.FirstOrDefault()) != null)
            {
                Logger.B(LogCat.DLC, "ID & platform matches: " + wrapper + " (localeEmpty = " + localeEmpty + ")", null);
                return wrapper;
            }
            return null;
        }

        /// <summary>
        /// Given a bundle id, the <see cref="Edition"/> and <see cref="Locale"/> it returns the chain of bundle names.
        /// </summary>
        /// <param name="uniqueId">The bundle unique id.</param>
        /// <param name="edition">The selected app package.</param>
        /// <param name="locale">The selected locale (ISO2 code).</param>
        public static string[] BuildPathChain(string uniqueId, string edition, string locale)
        {
            var result = new string[3];
            // The chain grows from general to specific. For example, ("GameData", "Full", "DE")
            // gives "DLC/GameData", "DLC/GameData.Full" and "DLC/GameData.Full.DE".
            result[0] = DLC_ROOT_FOLDER + uniqueId;
            // An empty edition or locale adds no dot, so the later entries then repeat the
            // previous one.
            result[1] = result[0] + (string.IsNullOrEmpty(edition) ? string.Empty : ("." + edition));
            result[2] = result[1] + (string.IsNullOrEmpty(locale) ? string.Empty : ("." + locale));
            return result;
        }

        /// <summary>
        /// When the VersionFile has been received, store the information and prepares the available package list.
        /// </summary>
        /// <param name="versionFile">Version file ascii contents.</param>
        internal void SetVersionXml(string versionFile)
        {
            mVersionFile = versionFile;
            // Every new version file rebuilds AvailableDlcs from scratch.
            Setup();
        }

        /// <summary>Sets up the <see cref="AvailableDlcs"/> and <see cref="LoadedDlcs"/>.</summary>
        private static void Setup()
        {
            // Ready is cleared first so readers see the manager as not ready while AvailableDlcs
            // is rebuilt. AvailableDlcs is replaced each time, but LoadedDlcs is kept so load
            // states survive a rebuild.
            Ready = false;
            AvailableDlcs = new Dictionary<string, XmlWrapper>();
            if (LoadedDlcs == null)
            {
                LoadedDlcs = new Dictionary<string, LoadState>();
            }
            // Both values are required. Without either one, AvailableDlcs stays empty and Ready
            // stays false.
            if (!string.IsNullOrEmpty(mVersionFile) && !string.IsNullOrEmpty(Locale))
            {
                // Read all wrappers from the given file
                VersionFile versionFile = VersionFile.FromXmlString(mVersionFile);
                List<XmlWrapper> xmlPackages;
                if (versionFile != null)
                {
                    // Entries with no edition are shared by every edition, and only the current
                    // platform is kept.
                    xmlPackages = versionFile.XmlBundles
                                      .Where(x => string.IsNullOrEmpty(x.Edition) || Edition.GameSettings.PackageId.Equals(x.Edition))
                                      .Where(x => x.Platform == Platform)
                                      .ToList();
                }
                else
                {
                    // A version file that fails to parse still ends with Ready set to true, but
                    // with no DLCs.
                    xmlPackages = new List<XmlWrapper>();
                }

                // Get unique DLC ids and the selected List<XmlWrapper> for the subsets:
                // Platform, Game, Locale
                List<XmlWrapper> selectedPackages = xmlPackages;

                // Select package from given list
                var dlcIds = selectedPackages.Select(x => x.Id).Distinct();
                foreach (var dlcId in dlcIds)
                {
                    // Add cannot hit a duplicate key because the ids are distinct. Each id comes
                    // from the list, so the lookup finds at least the fallback.
                    AvailableDlcs.Add(dlcId, GetAvailableWrapper(selectedPackages, dlcId));
                }
                Ready = true;
                ControlNode.Broadcast(new DlcNotice { Refresh = true }, true);

                // DefaultIfEmpty keeps Aggregate from throwing when there are no DLCs.
                Logger.B(LogCat.DLC, "Locale: " + Locale +
                        "\nAvailableDlcs:\n> " + AvailableDlcs.Select(x => x.Value.ToString())
                                                     .DefaultIfEmpty(string.Empty)
                                                     .Aggregate((o, n) => o + "\n> " + n), null);
            }
        }

        /// <summary>
        /// Internal update function. Set a <see cref="LoadState"/> relative to the dlc entry (by `identifier`).
        /// </summary>
        /// <param name="status">The new status (or remove entry).</param>
        /// <param name="dlcId">.Id from the <see cref="XmlWrapper"/>.</param>
        internal void SetLoadedDlc(LoadState status, string dlcId)
        {
            if (LoadedDlcs == null)
            {
                LoadedDlcs = new Dictionary<string, LoadState>();
            }
            // Unloaded is stored as the absence of the entry, so a missing id reads as not loaded.
            if (status == LoadState.Unloaded)
            {
                LoadedDlcs.Remove(dlcId);
            }
            else
            {
                LoadedDlcs[dlcId] = status;
            }
            ControlNode.Broadcast(new DlcNotice { BundleName = dlcId }, true);
        }

        /// <summary>
        /// Unloaded must remain a valid state because SetLoadedDlc maps it to removal.
        /// </summary>
        public enum LoadState
        {
            Unloaded,

            Loading,
            Loaded,
            Failed,
        }
    }
}
