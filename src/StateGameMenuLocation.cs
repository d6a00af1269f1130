using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using System.Linq;
using UnityEngine;
using System;
using Magic.Game.Common.Profile;
using App.Ui;
using Client;

public class StateGameMenuLocation : State
{
  /// <summary>
  /// Alpha value of an active item.
  /// </summary>
  protected const float ActiveAlpha = 1f;

  /// <summary>
  /// Alpha value of an inactive item.
  /// </summary>
  protected const float InactiveAlpha = 0.3f;

  [OptionalField]
  public Button ButtonOk;

  [OptionalField]
  public Button ButtonCancel;

  [OptionalField]
  public Canvas CanvasContent;

  public Canvas CanvasFlags;
  public Canvas CanvasDots;

  public Canvas CanvasModeSwipe;
  public Canvas CanvasPage;
  public Canvas CanvasSwipeContent;

  public Image ImageDots;

  /// <summary>
  /// List to store all swipeable content pages.
  /// </summary>
  protected List<Canvas> pageCanvases;
  private List<LocationItem> flagCanvasList = new List<LocationItem>();
  private SwipeController swipeController;

  /// <summary>
  /// Value to store if the location was chosen.
  /// </summary>
  protected bool isLocationChosen;
  protected XmlProfile profile;
  private int selectedLocation;

  /// <summary>
  /// Predicator to get final page.
  /// </summary>
  private static Predicate<Canvas> PagingFindPage;

  /// <summary>
  /// Condition to check if radio button is fully selected.
  /// </summary>
  private static Func<RadioButton, bool> PagingIsSelected;

  public override void Close()
  {
    GetManager<UserConfigManager>().SaveConfig();
    GetManager<MenuBarManager>().UnregisterState(this);
    base.Close();
  }

  /// <summary>
  /// Event function Open() triggered by state machine.
  /// </summary>
  public override void Open()
  {
    base.Open();

    // Add option menu
    this.IsModal = true;
    GetManager<MenuBarManager>().RegisterState(this);

    // Just store this value and go over to game menu main no matter of what.
    var configManager = GetManager<UserConfigManager>();
    var config = configManager.Config as XmlGameUserConfig;
    // Set before anything else, so the picker counts as done even if the player cancels or the
    // edition has no locations.
    config.LocationChosen = true;

    // Initialize members
    this.isLocationChosen = true;
    this.profile = GetManager<ProfileManager>().CurrentProfile;
    this.selectedLocation = this.profile.Player.Location;
    var edition = GetManager<GameArgumentsBase>().Edition;
    // With no locations there is nothing to pick and the state closes at once.
    if (edition.Locations.Length > 0)
    {
      // Read Configuration and set up GUI
      this.Initialize((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.Load(this, "StateGameMenuLocation"));

      if (this.ButtonOk != null)
      {
        this.ButtonOk.ClickDelegate = this.ClickButtonOk;
      }

      if (this.ButtonCancel != null)
      {
        this.ButtonCancel.ClickDelegate = this.ClickButtonCancel;
      }

      this.Initialize(true);
      RootControl.UpdateOrdered();
    }
    else
    {
      this.Dismiss();
    }
  }

  /// <summary>
  /// Solves all paging elements and updates them for new window size.
  /// </summary>
  protected void UpdatePageLayout()
  {
    for (var i = 0; i < this.pageCanvases.Count; i++)
    {
      var page = this.pageCanvases[i];
      // Pages are laid out side by side one width apart, e.g. a page 800 wide places page 2 at X
      // 1600.
      page.X = i * page.GlobalRectangle.width;
    }

    // Select current page.
    var button = this.flagCanvasList.Find(this.CheckSelected);
    // Marks the radio button of the saved profile location, so the page that holds it can be found
    // below.
    if (button != null)
    {
      button.RadioButton.Selected = true;
    }

    // Place paging control in middle if no avatar.
    var diff = this.ImageDots.GlobalRectangle.width * (1f - this.ImageDots.LocalRectangle.width) * 0.5f;
    this.CanvasDots.X = this.CanvasDots.GlobalRectangle.xMin + diff;

    // Update paging.
    this.swipeController.A();

    // Focus pages.
    if (PagingFindPage == null)
    {
      PagingFindPage = GetPage;
    }

    var swipePage = this.pageCanvases.Find(PagingFindPage);
    // Scrolls to the page with a selected radio button, or to the first page when none is
    // selected.
    this.swipeController.a(swipePage != null ? swipePage : this.pageCanvases[0]);
  }

  /// <summary>
  /// Event function UpdateOrdered, triggered by Unity.
  /// </summary>
  public override void UpdateOrdered()
  {
    // Update paging control.
    if (this.swipeController != null && this.CanvasContent != null && this.CanvasContent.Enabled && !this.IsDisabledByModalState)
    {
      this.swipeController.Update();
    }

    base.UpdateOrdered();
  }

  /// <summary>
  /// Store current location and dissmiss the window.
  /// </summary>
  protected void ConfirmLocation()
  {
    App.Automation.AppServices.a().A(this.selectedLocation);
    this.Dismiss();
  }

  /// <summary>
  /// Initializes this window including all elements. Defines callbacks.
  /// </summary>
  /// <param name="reset">Select radio button.</param>
  private void Initialize(bool reset)
  {
    this.CanvasPage.Enabled = false;
    // Flags per page equals the number of Image controls in the template page; a template with
    // none makes this zero and breaks the page count.
    var count = this.CanvasPage.GetAllControlsByType<Image>().Count;
    this.pageCanvases = new List<Canvas>();
    this.flagCanvasList = new List<LocationItem>();

    var locations = GetManager<GameArgumentsBase>().Edition.Locations;
    // Rounds up, so 23 locations at 10 per page give 3 pages, the last holding 3 flags.
    var countPages = (int)Math.Ceiling(locations.Length / (float)count);

    for (var j = 0; j < countPages; j++)
    {
      var pageCount = j;

      // The template is disabled and duplicated, so only the copies are shown.
      var page = (Canvas)this.CanvasPage.Duplicate();
      this.CanvasSwipeContent.Add(page);
      page.Enabled = true;
      page.Name = "Content" + pageCount;

      for (var i = 0; i < count; i++)
      {
        var index = i + (pageCount * count);
        if (index < locations.Length)
        {
          var flagItem = this.CreateItem(i);
          flagItem.Image = page.GetControlById<Image>("ImageFlag" + i);
          flagItem.Option = locations[index];
          if (flagItem.Image != null)
          {
            flagItem.Image.BoxCollider.Enabled = true;
            flagItem.Image.Texture = AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/Avatar/Flag/" + locations[index].Flag + ".png", true) as Texture2D;
          }

          // OK radio button
          var radioButton = page.GetControlById<RadioButton>("RadioButtonFlag" + i);
          if (radioButton != null)
          {
            flagItem.RadioButton = radioButton;
            // The lambda captures the flagItem of this pass, so each button selects its own
            // location id.
            radioButton.ClickDelegate = clicked => { this.selectedLocation = flagItem.Option.Id; };
          }

          this.flagCanvasList.Add(flagItem);
        }
        else
        {
          // Only the last page runs out of locations, so stopping here leaves its remaining slots
          // empty.
          break;
        }
      }

      this.pageCanvases.Add(page);
    }

    this.swipeController = new SwipeController(this.CanvasModeSwipe, global::i.AppServices.iB.aYi, SwipeController.SwipeMode.Paged);
    var rect = this.ImageDots.LocalRectangle;
    // Each page adds a tenth to the dots width, capped at full width from 10 pages on.
    rect.width = Mathf.Clamp01(this.pageCanvases.Count * 0.1f);
    this.ImageDots.Rectangle = rect;
    // Layout is redone on every resize, because page positions depend on the current page width.
    this.RootControl.LayoutChanged = this.UpdatePageLayout;
  }

  /// <summary>
  /// Creates a new flag element.
  /// </summary>
  protected virtual LocationItem CreateItem(int index)
  {
    return new LocationItem();
  }

  /// <summary>
  /// Button OK clicked.
  /// </summary>
  private void ClickButtonOk(Button button)
  {
   this.ConfirmLocation();
  }

  /// <summary>
  /// Button cancel clicked.
  /// </summary>
  private void ClickButtonCancel(Button button)
  {
    this.Dismiss();
  }

  /// <summary>
  /// Predicator to check paging.
  /// </summary>
  /// <param name="input">An instance of type Control.</param>
  /// <returns>True if page is selected.</returns>
  private bool CheckSelected(LocationItem input)
  {
    // Compares with the stored profile location, not with the pending choice in selectedLocation.
    return input.Option.Id == this.profile.Player.Location;
  }

  /// <summary>
  /// Predicator to find final page.
  /// </summary>
  /// <param name="input">An instance of type Canvas.</param>
  /// <returns>True if final page.</returns>
  private static bool GetPage(Canvas input)
  {
    var list = input.GetAllControlsByType<RadioButton>();
    if (PagingIsSelected == null)
    {
      PagingIsSelected = GetSelected;
    }

    return list.FirstOrDefault(PagingIsSelected) != null;
  }

  /// <summary>
  /// Predicator to check radio buttons.
  /// </summary>
  /// <param name="input">An instance of type RadioButton.</param>
  /// <returns>True if control could be a paging element.</returns>
  private static bool GetSelected(RadioButton input)
  {
    var isSelected = true;
    return input.Selected == isSelected;
  }

  /// <summary>
  /// Class to store loaded flag objects.
  /// </summary>
  protected class LocationItem
  {
    /// <summary>
    /// Avatar image object.
    /// </summary>
    public Image Image;

    /// <summary>
    /// Holder of current option.
    /// </summary>
    public XmlAppLocation Option;

    /// <summary>
    /// Radio button accociated with this item.
    /// </summary>
    public RadioButton RadioButton;

    /// <summary>
    /// Adopt alpha alue if activated or deactivated.
    /// </summary>
    /// <param name="selected">True if activated.</param>
    public virtual void Item_Selected(bool selected = true)
    {
      // The active value is written as 1, not ActiveAlpha; Image must be set or this throws.
      this.Image.Color.a = selected ? 1 : StateGameMenuLocation.InactiveAlpha;
    }
  }
}
