using System;
using System.Collections.Generic;

using Magic.Game.Common.Profile;
using UnityEngine;

using Magic.Gui.Unity.Controls;

public class StateMenuCredits
  : State
{
  public Magic.Gui.Unity.Controls.Text TextRevision;
  public Magic.Gui.Unity.Controls.Button ButtonBack;
  public Magic.Gui.Unity.Controls.Button ButtonFbPage;
  public Magic.Gui.Unity.Controls.Button ButtonWeb;
  public Magic.Gui.Unity.Controls.Button ButtonMail;

  [OptionalField(new MagicPlatform[] { })]
  public Magic.Gui.Unity.Controls.Button ButtonAgb;
  public Magic.Gui.Unity.Controls.Canvas CanvasClickArea;

  private LinkedList<Magic.Gui.Unity.Controls.Text> mTexts;
  private float mModify;
  private float mScrollSpeed;

  public override void Enter()
  {
    LoadWindow( Magic.Gui.Unity.Reader.GuiReader.Read( this, "StateMenuCredits", null ) );

    string revision = FindCommandObject<ApplicationArguments>().BuildInfo.SvnRevision;

    string fbUrl = Client.Localizer.Get("FacebookUrl");
    string siteUrl = Client.Localizer.Get("WebsiteUrl");

    FindCommandObject<WebViewPluginManager>().EncodeUrlToCountryCode( ref fbUrl );
    FindCommandObject<WebViewPluginManager>().EncodeUrlToCountryCode( ref siteUrl);

    // AGB
    if ( ButtonAgb != null )
    {
      string url = Client.Localizer.Get( "AgbUrl" );
      FindCommandObject<WebViewPluginManager>().EncodeUrlToCountryCode( ref url );
      ButtonAgb.ClickHandler = button => FindCommandObject<WebViewPluginManager>().OpenUrl( url );
    }
    
    // Back buttons
    ButtonBack.ClickHandler    = button => Finish( PreviousState );
    ButtonFbPage.ClickHandler = button => FindCommandObject<WebViewPluginManager>().OpenUrl( fbUrl );
    ButtonWeb.ClickHandler    = button => FindCommandObject<WebViewPluginManager>().OpenUrl( siteUrl );
    ButtonMail.ClickHandler = button => SendFeedbackMail();

    // build an update string if v1
    string version = revision;
    if (FindCommandObject<UpdateManager>().IsUpdated())
    {
      version += " v" + FindCommandObject<UpdateManager>().ClientVersion;
    }
    if (Client.Logger.IsFeatureEnabled(RuntimeFlags.FeatureToggles.ANDROID_LICENSING))
    {
      version += "\n" + Client.Logger.GetLicenseStore().GetName();
    }
    TextRevision.SetText( version );
	  
    Control control = RootControl as Control;
    if ( control != null )
    {
      mTexts = new LinkedList<Magic.Gui.Unity.Controls.Text>();
      mTexts.AddFirst(control.GetControlById<Magic.Gui.Unity.Controls.Text>("Text"));

      control.LayoutChanged = UpdateText;
    }

    mModify = 0.0f;
    mScrollSpeed = Screen.height * 0.1f;

    UpdateText();
  }

  public override void HandleBackRequest( ref bool done )
  {
    // webview handles it itself
    if (!FindCommandObject<WebViewPluginManager>().IsActive())
    {
      done = true;
      Finish( PreviousState );
    }
    else
    {
      done = false;
    }
  }

  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    if (!FindCommandObject<WebViewPluginManager>().IsActive())
    {
      mModify += Time.deltaTime * mScrollSpeed;
      UpdateText();
    }

    // webview handles it itself
    if ( Input.GetMouseButtonDown( 0 ) && CanvasClickArea.Contains() && !FindCommandObject<WebViewPluginManager>().IsActive())
    {
      Finish( PreviousState );
    }
  }

  protected virtual void OnClosed()
  {
  }

  private void UpdateText()
  {
    bool visible = false;
    
    foreach ( Magic.Gui.Unity.Controls.Text text in mTexts )
    {
      // + 0.5f for pixel-perfect not exactly bottom
      text.SetTop( Screen.height - mModify + 0.5f );
      visible |= text.GetBounds().y + text.GetBounds().height > 0;
    }

    // return to previous screen if there are no more text controls visible
    if ( !visible )
    {
      Finish( PreviousState );
    }
  }

  public static void SendFeedbackMail()
  {
    #if !UNITY_EDITOR
    string buildTarget = Enum.GetName( typeof( MagicBuildTarget ), Client.Logger.GetBuildTarget() );

    string body = Client.Localizer.Get( "FeedbackBody." + buildTarget, Client.Localizer.Get("FeedbackBody") );
    string subject = Client.Localizer.Get("FeedbackSubject");
    string mail = Client.Localizer.Get( "FeedbackMail", string.Empty );

    body = body.Replace( "%product%", FindCommandObject<ApplicationArguments>().Package.ProductIdentifier );
    body = body.Replace("%platform%", buildTarget);
    body = body.Replace( "%device%", Client.DeviceInfo.GetDeviceModel() );
    body = body.Replace( "%version%", FindCommandObject<UpdateManager>().ClientVersion.ToString());

    // escape, replace + with %20 for email encoding
    body = WWW.EscapeURL(body);
    subject = WWW.EscapeURL(subject);
    body = body.Replace("+", "%20");
    subject = subject.Replace("+", "%20");

    string mailTo = "mailto:" + mail + "?subject=" + subject + "&body=" + body;

    Client.Logger.Info(LogCat.DEFAULT, "triggering send mail " + mailTo, null);

    Application.OpenURL(mailTo);
    #endif
  }
}
