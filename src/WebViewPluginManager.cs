using Client;

/// <summary>
/// Opens web pages (store page, web ranking, credits links, terms, news) through the web view
/// plugin, and fills the placeholders of the URLs it is given.
/// </summary>
public class WebViewPluginManager : PluginManager
{
	protected override string GetPluginName()
	{
		return "WebViewPlugin";
	}

	/// <summary>Puts the player's language in place of %lang% and trims the URL.</summary>
	public void ConvertUrl(ref string url)
	{
		if (url != null)
		{
			url = url.Replace("%lang%", Localizer.Language).Trim();
		}
	}

	/// <summary>Opens the page in the web view.</summary>
	public void OpenUrl(string url)
	{
		Logger.A(LogCat.WEB, "opening url " + url);
		base.Execute("Open", url);
	}

	/// <summary>Sends a message (such as "Open") to the web view.</summary>
	public void InvokeMessage(string message, string[] args)
	{
		base.Execute(message, args);
	}

	/// <summary>The web view reports its page closed: the manager closes, and its caller's return path runs.</summary>
	protected override void Callback(string message)
	{
		base.Callback(message);
		if (this.HasReturnParams() && this.ReturnParams[0] == "close")
		{
			base.Close();
		}
	}

	public void A(ref string url) { this.ConvertUrl(ref url); }
	public void EncodeUrlToCountryCode(ref string url) { this.ConvertUrl(ref url); }
	public void ParseBuildUrl(ref string url) { this.ConvertUrl(ref url); }
	public void ReplaceUrlWithCacheUrl(ref string url) { this.ConvertUrl(ref url); }
	public void J(string url) { this.OpenUrl(url); }
	public void LogUrl(string url) { this.OpenUrl(url); }
}
