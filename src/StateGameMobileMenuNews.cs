/*
 * Shows the news feed as one scrollable text block when the edition enables news. Initialize opens
 * a loading modal with BuildNewsText as its callback, then loads the translated news URL after the
 * web view manager swaps it for a cached one. BuildNewsText writes every item title into TextNews
 * and records one clickable rectangle per item. EvtNewsClicked hit-tests those rectangles to open
 * the matching item's URL in the web view.
 */
using System.Collections.Generic;
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameMobileMenuNews : State
{
  public Canvas                           CanvasContent;
  public Canvas                           CanvasNewsText;
  public Text                             TextNews;

  private XmlGameEdition                  GameEdition;
  private CanvasScroller                  _canvasSwipeController;
  private List<NewsLink>                  _newsLocators = new List<NewsLink>();

  public override void OnExit()
  {
    // Clearing the scroller stops UpdateOrdered from driving it after exit.
    _canvasSwipeController = null;

    base.OnExit();
  }

  public override void Initialize()
  {
    base.Initialize();

    GameEdition = State.GetState<GameArgumentsBase>().Edition 
      as XmlGameEdition;

    Show(GuiReader.Show(this, "StateMenuNews", null));
    RootControl.LayoutChanged = this.OnLayoutChanged;

    // The first child of the news canvas stays hidden until the text is built.
    if(CanvasNewsText != null && CanvasNewsText.GetCanvasFirst() != null)
    {
      CanvasNewsText.GetCanvasFirst().Visible = false;
    }

    if (GameEdition.NewsFeed)
    {
      ShowModalState<StateGameMenuLoadingNews>();
      var newsLoader = State.GetState<StateGameMenuLoadingNews>();
      newsLoader.OnNewsLoaded = this.BuildNewsText;
      string url = "StateMenuMain.NewsUrl".Tr();
      State.GetState<WebViewPluginManager>().ReplaceUrlWithCacheUrl(ref url);
      newsLoader.Load(url);
    }
  }

  public override void UpdateOrdered()
  {
    base.UpdateOrdered ();

    if (_canvasSwipeController != null 
      && CanvasContent != null && CanvasContent.Visible && !IsDisabledByModalState)
    {
 	    _canvasSwipeController.Update();
    }
  }

  protected void OnLayoutChanged()
  {
    UpdateNewsScrollPosition();
  }

  public void BuildNewsText()
  {
    var newsProcessor = State.GetState<StateGameMenuLoadingNews>();

    string contentText = string.Empty;
    UnityEngine.Rect nextRect = new UnityEngine.Rect();

    for (int i = 0; i < newsProcessor.NewsItems.Count; ++i)
    {
      // Each item's height is how much TextNews grew after its text was appended.
      float lastTextHeight = TextNews.GetRect().height;

      if(i > 0)
      {
        contentText += "\n";
      }

      contentText += newsProcessor.NewsItems[i].Title + "\n\n";

      TextNews.SetText(contentText);

      float newTextHeight = TextNews.GetRect().height;
      float textHeight = newTextHeight - lastTextHeight;

      if(i == 0)
      {
        nextRect = TextNews.GetRect();
      }
      // Rectangles stack: the first starts at TextNews's top, and each later one starts where the
      // previous ended. If the text grows to 40 and then to 90, item 0 spans y to y+40 and item 1
      // spans y+40 to y+90; its 50 includes the separating newline.
      nextRect.y = nextRect.y + (i == 0 ? 0 : nextRect.height);
      nextRect.height = textHeight;

      var locator = new NewsLink();
      locator.url = newsProcessor.NewsItems[i].Url;
      locator.bounds = nextRect;

      _newsLocators.Add(locator);
    }

    // The scroller is created only after the text is built, so scrolling and clicks start working
    // at that point.
    _canvasSwipeController = new CanvasScroller(CanvasNewsText, 
      AppServices.SwipeStyle.SwipeSpeedFactor);
    _canvasSwipeController.InteractivePointClick = this.EvtNewsClicked;

    CanvasNewsText.GetCanvasFirst().Visible = true;
    CanvasNewsText.InvalidateAppearance();

    UpdateNewsScrollPosition();
  }

  private void EvtNewsClicked(UnityEngine.Vector2 position)
  {
    for(int i = 0; i < _newsLocators.Count; ++i)
    {
      // The first rectangle that contains the click wins, and its URL is converted before the web
      // view opens it; a click outside every rectangle does nothing.
      if(_newsLocators[i].bounds.Contains(position))
      {
        string url = _newsLocators[i].url;
        FindCommandObject<WebViewPluginManager>().ConvertUrl(ref url);
        ShowModalState<WebViewPluginManager>().InvokeMessage("Open",
          new string[] { url });
        return;
      }
    }
  }

  private void UpdateNewsScrollPosition()
  {
    if (_canvasSwipeController != null)
    {
      _canvasSwipeController.InitializeSwipe();
    }
  }

  /// <summary>
  /// Pairs one news item's URL with the text area that opens it.
  /// </summary>
  private class NewsLink
  {
    public UnityEngine.Rect                 bounds;
    public string                           url;
  }
}
