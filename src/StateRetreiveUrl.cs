using System;
using UnityEngine;
using System.Linq;

public class StateRetreiveUrl : State
{
	public string Url;
	private WWW www;
	private string data = string.Empty;
	public Action<string> UrlReceivedCallback;

	/// <summary>
	/// Executed once on level loading.
	/// </summary>
	public override void OnEnter ()
	{
		base.OnEnter ();

		//add the appropriate parameters to identify the platform
		AppendQueryParameters(ref Url);

		global::Client.Logger.A(LogCat.MENU, "calling url: " + Url);

		data = string.Empty;
		www = new WWW(Url);
	}

	public void AppendQueryParameters(ref string url)
	{
		// Parameters are appended to any existing query, so the URL is changed in place and grows
		// each time the state is entered.
		if(url.Contains("?"))
		{url += "&";}
		else
		{url += "?";}

		url += "target=" + (global::Client.Logger.GetPlatform() == MagicPlatform.MOBILE ? "mobile" : "desktop");

		//language
		url += "&lang=" + State.ar<UserConfigManager>().Config.Language;

		//product identifier
		url += "&app=" + State.ar<ApplicationArguments>().Package.ProductIdentifier;

		//build target
		url += "&platform=" + Enum.GetName(typeof(MagicBuildTarget), global::Client.Logger.C());
	}

	/// <summary>
	/// Is automatically executed once every frame.
	/// </summary>
	public override void UpdateOrdered ()
	{
		base.UpdateOrdered ();

		if(www == null)
		{
			global::Client.Logger.G("www is null");
		}

		if(www != null && www.isDone)
		{
			// On error the callback receives an empty string.
			if(www.error == null)
			{
				data = www.text;
			}

			www.Dispose();
			www = null;
			Done ();
		}
	}

	private void Done ()
	{
		// The state is closed before the callback runs, so the callback may push a new state.
		b();

		if(UrlReceivedCallback != null)
			UrlReceivedCallback(data);
	}
}
