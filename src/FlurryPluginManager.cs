/*
 * Forwards analytics calls to a native plugin after registering itself as the tracking listener on
 * State. Every tracking call checks sessionStarted, which only OnStartSession sets; otherwise the
 * call is dropped without a message. Each forwarded call is first written to Logger.B as a
 * readable description, then passed to Execute as a command name with string arguments. Event
 * parameters are flattened into one comma-separated string by FormatParameters.
 */
using System.Collections.Generic;
using System.IO;
using Client;

public class FlurryPluginManager : PluginManager, eQ
{
	public const string MENU_REGISTER = "menu_register";

	/// <summary>
	/// False until OnStartSession runs. It gates every other tracking method and is reset by
	/// RegisterTrackingListener.
	/// </summary>
	private bool sessionStarted;

	protected override string GetPluginName()
	{
		return "FlurryPlugin";
	}

	/// <summary>
	/// The session flag is reset even when another listener is already registered; in that case
	/// this instance does not become the listener.
	/// </summary>
	public override void RegisterTrackingListener()
	{
		this.sessionStarted = false;
		if (State.TrackingListener != null)
		{
			Logger.a(LogCat.TRACKING, "FlurryPluginManager: ControlNode.TrackingListener already set", null);
			return;
		}
		State.TrackingListener = this;
	}

	public void OnNodeDetached(ControlNode node)
	{
	}

	public void OnNodeAttached(ControlNode node)
	{
	}

	/// <summary>
	/// The parameter dictionary is sent as a single flattened string, which is empty when
	/// parameters is null.
	/// </summary>
	public void LogEvent(string eventName, Dictionary<string, string> parameters = null)
	{
		if (this.sessionStarted)
		{
			string text = this.FormatParameters(parameters);
			Logger.B(LogCat.TRACKING, string.Concat(new string[]
			{
				"FlurryPluginManager.LogEvent(",
				eventName,
				",",
				text,
				")"
			}), null);
			base.Execute("logEvent", new string[]
			{
				eventName,
				text
			});
		}
	}

	/// <summary>
	/// Uses the same gating and parameter format as LogEvent, but is sent as logTimedEvent;
	/// EndTimedEvent takes only the name.
	/// </summary>
	public void LogTimedEvent(string eventName, Dictionary<string, string> parameters = null)
	{
		if (this.sessionStarted)
		{
			string text = this.FormatParameters(parameters);
			Logger.B(LogCat.TRACKING, string.Concat(new string[]
			{
				"FlurryPluginManager.LogTimedEvent(",
				eventName,
				",",
				text,
				")"
			}), null);
			base.Execute("logTimedEvent", new string[]
			{
				eventName,
				text
			});
		}
	}

	public void EndTimedEvent(string eventName)
	{
		if (this.sessionStarted)
		{
			Logger.B(LogCat.TRACKING, "FlurryPluginManager.EndTimedEvent(" + eventName + ")", null);
			base.Execute("endTimedEvent", new string[]
			{
				eventName
			});
		}
	}

	public void OnError(string errorId, string message, string errorClass)
	{
		if (this.sessionStarted)
		{
			Logger.B(LogCat.TRACKING, string.Concat(new string[]
			{
				"FlurryPluginManager.OnError(",
				errorId,
				", ",
				message,
				", ",
				errorClass,
				")"
			}), null);
			base.Execute("onError", new string[]
			{
				errorId,
				message,
				errorClass
			});
		}
	}

	/// <summary>
	/// This is the only tracking method that runs without a started session. It sets the flag
	/// before forwarding the key, so tracking calls made afterwards are forwarded.
	/// </summary>
	public void OnStartSession(string apiKey)
	{
		this.sessionStarted = true;
		Logger.B(LogCat.TRACKING, "FlurryPluginManager.OnStartSession(" + apiKey + ")", null);
		base.Execute("onStartSession", new string[]
		{
			apiKey
		});
	}

	public void OnPageView()
	{
		if (this.sessionStarted)
		{
			Logger.B(LogCat.TRACKING, "FlurryPluginManager.onPageView()", null);
			base.Execute("onPageView", new string[0]);
		}
	}

	public void SetAge(int age)
	{
		if (this.sessionStarted)
		{
			Logger.B(LogCat.TRACKING, "FlurryPluginManager.SetAge(" + age + ")", null);
			base.Execute("setAge", new string[]
			{
				age.ToString()
			});
		}
	}

	public void SetGender(string gender)
	{
		if (this.sessionStarted)
		{
			Logger.B(LogCat.TRACKING, "FlurryPluginManager.SetGender(" + gender + ")", null);
			base.Execute("setGender", new string[]
			{
				gender
			});
		}
	}

	public void SetUserId(string userId)
	{
		if (this.sessionStarted)
		{
			Logger.B(LogCat.TRACKING, "FlurryPluginManager.SetUserId(" + userId + ")", null);
			base.Execute("setUserId", new string[]
			{
				userId
			});
		}
	}

	/// <summary>
	/// Writes each pair as key,value with commas between pairs, in dictionary enumeration order, so
	/// {a:1, b:2} gives "a,1,b,2". A null or empty dictionary gives an empty string.
	/// </summary>
	private string FormatParameters(Dictionary<string, string> parameters)
	{
		if (parameters == null)
		{
			return string.Empty;
		}
		string result;
		using (StringWriter stringWriter = new StringWriter())
		{
			bool first = true;
			foreach (KeyValuePair<string, string> keyValuePair in parameters)
			{
				if (!first)
				{
					stringWriter.Write(",");
				}
				stringWriter.Write(keyValuePair.Key);
				stringWriter.Write(",");
				stringWriter.Write(keyValuePair.Value);
				first = false;
			}
			result = stringWriter.ToString();
		}
		return result;
	}
}
