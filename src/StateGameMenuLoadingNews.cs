using System.Xml;
using System;
using System.Collections.Generic;
using UnityEngine;
using Client;

public class StateGameMenuLoadingNews : State
{
  /// <summary>
  /// The callback to call when loading news is finished.
  /// </summary>
  public NewsLoadedHandler OnNewsLoaded;

  /// <summary>
  /// Holds the news website instance.
  /// </summary>
  private WWW www;

  /// <summary>
  /// The start value of the news website loading.
  /// </summary>
  private float timerStart = 0f;

  /// <summary>
  /// Constructor to instanciate members.
  /// </summary>
  public StateGameMenuLoadingNews()
  {
    this.www = null;
    this.timerStart = 0f;
  }

  /// <summary>
  /// The maximum count of news that could be displayed.
  /// </summary>
  public static int MAX_NEWS_COUNT = 10;

  /// <summary>
  /// The maximum duration to wait on connection to the news website before stopping load states.
  /// </summary>
  public static float TIMEOUT_S = 10f;

  /// <summary>
  /// The current news items to display, maximum is MAX_NEWS_COUNT.
  /// </summary>
  public List<NewsItem> NewsItems { get; private set; }

  /// <summary>
  /// Unity Event function Update().
  /// </summary>
  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    // Load news from website
    if (this.www != null)
    {
      // Loading succeeded
      if (this.www.isDone)
      {
        // The callback only fires on success; on an error or a timeout the state just dismisses
        // itself.
        if (this.www.error == null)
        {
          // Log
          Logger.Log(LogCat.STATE, string.Format("StateGameMenuLoadingNews.UpdateOrdered(): loading finished"));

          // Parse news
          this.ParseNews();

          // Execute callback
          if (this.OnNewsLoaded != null)
          {
            this.OnNewsLoaded();
          }
        }
        else
        {
          // Log
          Logger.Log(LogCat.STATE, string.Format("StateGameMenuLoadingNews.UpdateOrdered(): an error occurred ({0})", this.www.error));
        }

        // Close state
        this.Dismiss();
      }
      // Loading takes too long
      else if (Logger.GetTimestamp() > this.timerStart + TIMEOUT_S)
      {
        // Log
        Logger.Log(LogCat.STATE, string.Format("StateGameMenuLoadingNews.UpdateOrdered(): timed out"));

        // Close state
        this.Dismiss();
      }
    }
  }

  /// <summary>
  /// Loads the news for given URL.
  /// </summary>
  /// <param name="url">The news feed URL</param>
  public void Load(string url)
  {
    this.www = new WWW(url);
    this.timerStart = Logger.GetTimestamp();
    Logger.Log(LogCat.STATE, string.Format("StateGameMenuLoadingNews.Load({0})", url));
  }

  /// <summary>
  /// Parses the website news.
  /// </summary>
  public void ParseNews()
  {
    var xml = new XmlDocument();
    // With no resolver, the document cannot fetch external DTDs or entities while it loads.
    xml.XmlResolver = null;
    this.NewsItems = new List<NewsItem>();

    try
    {
      // Lazy check for ATOM content
      var content = this.www.text;
      var atomString = "<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\">";

      // If no atom header, try to replace database encoding error
      if (!content.StartsWith(atomString, true, null))
      {
        content = "<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><channel><item><title>" + "StateMenuMain.NewsContentError".Localize() + "</title><link>" + "WebsiteUrl".Localize() + "</link></item></channel></rss>";
      }

      // Load string to XML doc
      xml.LoadXml(content);

      // Retrieve news items
      var items = xml.GetElementsByTagName("item");

      // Parse news items
      for (var i = 0; i < Math.Min(MAX_NEWS_COUNT, items.Count); i++)
      {
        // Create next news item
        var node = items[i];
        var newsItem = new NewsItem();
        newsItem.Title = string.Empty;
        newsItem.URL = string.Empty;

        var titleNode = node.SelectSingleNode("title");
        if (titleNode == null)
        {
          Logger.LogWarning(LogCat.STATE, "StateGameMenuLoadNews: no title node in entry " + i);
          continue;
        }

        newsItem.Title = titleNode.InnerText;

        var linkNode = node.SelectSingleNode("link");
        if (linkNode == null)
        {
          Logger.LogWarning(LogCat.STATE, "StateGameMenuLoadNews: no link node in entry " + i);
          continue;
        }

        newsItem.URL = linkNode.InnerText;

        this.NewsItems.Add(newsItem);
      }
    }
    catch (XmlException e)
    {
      Logger.LogError(LogCat.STATE, "StateGameMenuLoadNews: XML Exception (" + e.Message + ")", e);
    }
  }

  /// <summary>
  /// Delegate called when the news loading process has finished.
  /// </summary>
  public delegate void NewsLoadedHandler();

  public class NewsItem
  {
    public string Title;

    public string URL;
    public string Url => URL;
  }

}
