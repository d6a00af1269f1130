/*
 * Extends application start-up: Start adds the edition chooser as a child and registers
 * NativeToolsPluginManager under the root node. When a message arrives from the edition chooser,
 * the user's language is settled first and the thread culture is set after it, both from the
 * chosen edition's settings.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

using Magic.Game.Common.User;

/// <summary>
/// StateGameInitApplication class.
/// </summary>
public class StateGameInitApplication : StateInitApplication {
    public StateGameInitApplication() { }

    // Public:

    public override void OnStateMsg( ControlNode sender ) {
        base.OnStateMsg( sender );
        if (sender is StateGameEditionChooserBase) {
            CheckUserLanguage();
            UpdateCulture();
        }
    }

    public override void Start() {
        base.Start();

        // Creates the edition chooser.
        addChild<StateGameEditionChooserBase>();
        ControlNode.Root.addChild( State.Get<NativeToolsPluginManager>() );
    }
    
    // Private:

    private void UpdateCulture()
    {
        // On mobile devices outside the editor the culture is left untouched.
        if (Client.Logger.CurrentPlatform == MagicPlatform.MOBILE && !Application.isEditor)
        {
            return;
        }

        // Everything but dates and times follows en-GB. The date and time format comes from the
        // edition's culture, and an empty or unparsable culture name leaves en-GB unchanged, with
        // the bad name logged.
        var culture = new CultureInfo("en-GB");
        var cult = (CultureInfo) null;
        var info = State.Get<GameArgumentsBase> ().Edition.Culture;

        if ( !string.IsNullOrEmpty(info) ) {
            try {
				cult = new CultureInfo( info );
			} catch (System.Exception) {
				Client.Logger.LogError( "Error: could not set culture info: " + info );
			}
        }
            
        if ( cult != null ) {
            culture.DateTimeFormat = cult.DateTimeFormat;
        }

        // Only the current thread's culture and UI culture are changed.
        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = culture;
    }

    private void CheckUserLanguage() {
        var userConfig = State.Get<UserConfigManager>().Config;
        if (!string.IsNullOrEmpty(userConfig.Language)) {
            return;
        }

        var deviceLanguage = Client.LocaleUtility.GetDefaultLanguage();
        var gameArgumentsLanguages = State.Get<GameArgumentsBase>().Edition.Languages;

        if (gameArgumentsLanguages.Length == 0) {
            Client.Logger.LogError("UserConfigManager: no languages defined for edition " +
                State.Get<GameArgumentsBase>().Edition);
            return;
        }

        var systemLanguage = Application.systemLanguage;
        string convertedSystemLanguage;
        // The system language is converted through the language code table. The device language is
        // used when there is no entry or when the converted code is not among the edition's
        // languages, and that fallback is not checked against the list.
        userConfig.Language = Client.LocaleUtility.GetLanguageCodes().TryGetValue(systemLanguage, out convertedSystemLanguage) ?
            convertedSystemLanguage : deviceLanguage;

        if (!gameArgumentsLanguages.Any(language => language.Equals(userConfig.Language))) {
            userConfig.Language = deviceLanguage;
        }
    }
}
