/*
 * Shows the terms text as pages and lets the user accept it before continuing. Enter loads the
 * matching localized entries, sorts them by key, and picks the window layout by whether any exist.
 * Optional controls are wired only when present. Toggling acceptance reveals Next, which replaces
 * this state with StateMenuRegister. Back deletes the current profile, returns to signup or just
 * finishes, depending on AgbChanged and the previous state.
 */
using System;
using Magic.Gui.Unity.Controls;
using System.Collections.Generic;

public class StateMenuAgb : State
{
  [OptionalField( new MagicPlatform[] { } )]
  public Canvas CanvasContent;
  [OptionalField( new MagicPlatform[] { } )]
  public Canvas CanvasText;
  [OptionalField( new MagicPlatform[] { } )]
  public Label LabelPages;
  public Text Text;
  /// <summary>
  /// Set by callers when an existing profile has to accept changed terms; it decides what Back and
  /// Next do.
  /// </summary>
  public bool AgbChanged;
  [OptionalField( new MagicPlatform[] { } )]
  public Button ButtonSave;
  [OptionalField( new MagicPlatform[] { } )]
  public Button ButtonMore;
  [OptionalField( new MagicPlatform[] { } )]
  public Button ButtonLess;
  public Button ButtonBack;
  public Button ButtonNext;
  public Image ImageAccepted;
  public Image ImageDeclined;
  public Button ButtonAccept;

  /// <summary>
  /// Starts at -1 before the first page, so that SwitchToPage(0) is not skipped as the current
  /// page.
  /// </summary>
  private int mCurrentPage;
  private List<KeyValuePair<string, string>> mTexts;
  private CanvasScroller mTextResizer;

  public override void Exit()
  {
    FindCommandObject<MenuBarManager>().UnregisterState( this );
    base.Exit();
  }

  public override void Enter()
  {
    base.Enter();

    IsModal = true;

    FindCommandObject<MenuBarManager>().RegisterState( this );

    mTexts = Client.Localizer.FindByPattern( "^StateMenuAgb.Text.\\d+" );
    // Keys compare as strings, so with ten or more pages Text.10 sorts before Text.2.
    mTexts.Sort( (key1, key2) => key1.Key.CompareTo( key2.Key ) );

    List<string> attrs = new List<string>();
    attrs.Add( mTexts.Count > 0 ? "pages" : "nopages" );

    LoadWindow( Magic.Gui.Unity.Reader.GuiReader.Read( this, "StateMenuAgb", attrs ) );

    ((Control) RootControl).LayoutChanged = UpdateText;

    if ( ButtonMore != null )
    {
      mCurrentPage = -1;
      SwitchToPage( 0 );

      ButtonMore.ClickHandler = OnMore;
      ButtonLess.ClickHandler = OnLess;

      if ( LabelPages != null && mTexts.Count == 1 )
      {
        LabelPages.SetText( "1/1" );
      }
    }

    if ( CanvasText != null )
    {
      mTextResizer = new CanvasScroller( CanvasText, AppServices.ResizingStrategy.ALWAYS );
    }

    if ( ButtonSave != null )
    {
      string path = Client.Localizer.Get( "AgbFile", string.Empty );
      ButtonSave.ClickHandler = OnSave;
      // Save is shown only if a file name is localized.
      ButtonSave.SetVisible( !string.IsNullOrEmpty( path ) );
    }

    ButtonBack.ClickHandler = OnBack;
    ButtonNext.ClickHandler = OnNext;
    ImageAccepted.Visible = false;
    ImageDeclined.Visible = true;
    ButtonAccept.ClickHandler = OnAccept;
    ButtonNext.SetVisible( false );
  }

  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    // The scroller updates only while the content is visible and no modal state disables this one.
    if ( mTextResizer != null && CanvasContent != null && CanvasContent.Visible && !IsDisabledByModalState )
    {
      mTextResizer.Update();
    }
  }

  private void UpdateText()
  {
    if ( mTextResizer != null )
    {
      mTextResizer.Refresh();
    }
  }

  private void SaveAgbFile()
  {
    string path = Client.Logger.GetDataPath() + "/" + Client.Localizer.Get( "AgbFile", string.Empty );
    Client.Logger.Info( LogCat.BUILD, path, null );

    // Copies the file to the desktop under the same name and confirms. Nothing happens if the file
    // or the desktop folder is missing.
    if ( Client.Logger.FileExists( path ) )
    {
      string target = Environment.GetFolderPath( Environment.SpecialFolder.Desktop );

      if ( !string.IsNullOrEmpty(target) )
      {
        // For a/b/terms.pdf, pos is 3 and the substring of length 13-3-1=9 is terms.pdf.
        int pos = path.LastIndexOf( "/" );
        string file_name = path.Substring( pos + 1, path.Length - pos - 1 );
        string target_path = target + "/" + file_name;

        Client.Logger.CopyFile( path, target_path, true );

        SwitchState<StateMessage>().Text.SetText( Client.Localizer.Get( "StateMenuAgb.Saved" ) );
      }
    }
  }

  private void SwitchToPage( int page )
  {
    if ( page == mCurrentPage )
    {
      return;
    }

    // Less on the first page and More on the last do nothing; with no pages, Text is never set.
    if ( page < 0 || page >= mTexts.Count )
    {
      return;
    }

    mCurrentPage = page;

    if ( LabelPages != null )
    {
      LabelPages.SetText( (mCurrentPage + 1) + "/" + mTexts.Count );
    }

    Text.SetText( mTexts[mCurrentPage].Value );

    CanvasText.Offset = UnityEngine.Vector2.zero;
  }
  

  private void OnMore( Button button )
  {
    SwitchToPage( mCurrentPage + 1 );
  }

  private void OnLess( Button button )
  {
    SwitchToPage( mCurrentPage - 1 );
  }

  private void OnSave( Button button )
  {
    SaveAgbFile();
  }

  private void OnBack( Button button )
  {
    // For a profile that has to accept changed terms, going back removes it and writes the result.
    if ( AgbChanged )
    {
      FindCommandObject<ProfileManager>().DeleteCurrentProfile();
      FindCommandObject<ProfileManager>().WriteCurrentProfile();
      Finish();
    }
    else if ( PreviousState is StateMenuSignup )
    {
      ReplaceState<StateMenuSignup>();
    }
    else
    {
      Finish();
    }
  }

  private void OnNext( Button button )
  {
    // Register is true for new sign-ups and false when an existing profile accepts changed terms.
    FindCommandObject<StateMenuRegister>().Register = !AgbChanged;
    ReplaceState<StateMenuRegister>();
  }

  private void OnAccept( Button button )
  {
    // Next's visibility holds the accepted state. Each click flips it, and both images follow.
    bool accepted = !ButtonNext.IsVisible;
    ButtonNext.SetVisible( accepted );
    ImageAccepted.Visible = accepted;
    ImageDeclined.Visible = !ImageAccepted.Visible;
  }
}
