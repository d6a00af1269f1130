/*
 * Static entry points for the configuration stored at Assets/AppConfig under the name "AppConfig".
 * Each method only forwards to the object returned by ConfigManager.A(), naming AppConfigStore
 * either as the generic argument or as a Type. The save variants differ only in path, name, reload
 * flag and a trailing false argument.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace BuildConfiguration {
  public class AppConfigStore {
    public const string AppConfigPath = "Assets/AppConfig";

    public static bool IsLoaded() {
      return ConfigManager.A().a<AppConfigStore>();
    }

    public static void Save(bool reload = true) {
      ConfigManager.A().A<AppConfigStore>(AppConfigPath, "AppConfig", null, reload);
    }

    public static void Load() {
      ConfigManager.A().a<AppConfigStore>(AppConfigPath, "AppConfig", null, true);
    }

    public static T GetSection<T>() where T : XmlSection {
      return ConfigManager.A().A<T>(typeof(AppConfigStore));
    }

    public static bool HasSection<T>() where T : XmlSection {
      return ConfigManager.A().a<T>(typeof(AppConfigStore));
    }

    public static void SaveWithoutBackup(bool reload = true) {
      // Same call as Save, with a fifth argument of false added.
      ConfigManager.A().A<AppConfigStore>(AppConfigPath, "AppConfig", null, reload, false);
    }

    public static void SaveToPath(string overridePath, bool reload) {
      // Passes null where Save passes the name "AppConfig".
      ConfigManager.A().A<AppConfigStore>(overridePath, null, null, reload);
    }

    public static void SaveSection<T>(T section) where T : XmlSection {
      ConfigManager.A().A<AppConfigStore>(section);
    }
  }
}
