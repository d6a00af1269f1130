/*
 * Starts a native tracking session and forwards named actions to it. TrackEvent sends only after
 * StartSession has run; otherwise it passes a message to Logger.b and returns.
 */
using Client;

public class HasOffersPluginManager : PluginManager
{
	private bool sessionStarted;

	protected override string GetPluginName()
	{
		return "HasOffersPlugin";
	}

	public override void Setup()
	{
	}

	public void StartSession(string advertiserId, string conversionKey)
	{
		// EnableDebugMode has to go out before StartSession, and it is only sent when
		// Logger.A(LogCat.TRACKING) returns true.
		if (Logger.A(LogCat.TRACKING))
		{
			base.Execute("EnableDebugMode", new string[0]);
		}
		base.Execute("StartSession", new string[]
		{
			advertiserId,
			conversionKey
		});
		this.sessionStarted = true;
	}

	public void TrackEvent(string eventName)
	{
		if (!this.sessionStarted)
		{
			Logger.b("hasoffers session not started", null);
			return;
		}
		Logger.A(LogCat.TRACKING, "HasOffers tracked event: " + eventName);
		base.Execute("TrackAction", new string[]
		{
			eventName
		});
	}
}
