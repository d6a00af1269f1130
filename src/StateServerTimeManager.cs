/*
 * Stores the last server time received with duel requests or competition calendar replies and
 * projects the current server time from it. Set records the time, its UTC form, the
 * device-minus-server offset and a realtime stamp, then sets Received and broadcasts
 * ServerTimeChanged. The Current properties add the realtime elapsed since that stamp.
 */
using System;
using ProtoBuf;


public class StateServerTimeManager : State
{
	public bool Received;
	
	public DateTime ServerTimeLocal;
	public DateTime ServerTimeUtc;
	public double RealtimeSinceLastCheck;
	
	public long ServerTimeDiffMs;
	
	
	
	/// <summary>
	/// Projected server time, calculated by Realtime.
	/// </summary>
	/// <value>
	/// The current server time utc.
	/// </value>
	public DateTime CurrentServerTimeUtc
	{
		get 
		{ 
			// For example, a time set at realtime 100 s and read at 160 s comes out 60 s later
			// than ServerTimeUtc.
			double diffInSeconds = Client.Logger.GetRealtime() - RealtimeSinceLastCheck;

			DateTime diffSinceServerAnswers = ServerTimeUtc.AddSeconds(diffInSeconds);
						
			return diffSinceServerAnswers; 
		}
	}

	
	public DateTime CurrentServerTime
	{
		get
		{
			double diffInSeconds = Client.Logger.GetRealtime() - RealtimeSinceLastCheck;
						
			DateTime diffSinceServerAnswersLocal = ServerTimeLocal.AddSeconds(diffInSeconds);
			
			return diffSinceServerAnswersLocal;
		}
	}
	
	
	
	public void ApplyServerTimeMessage(Data.Models.FriendDuelRequest p)
	{
		Set(p.ServerTime);
	}

	public void ApplyServerTimeReply(Game2.CommandGetCompetitionCalendar p)
	{
		Set(p.ServerTime);
	}

	void Set(DateTime time)
	{
		ServerTimeLocal = time;
		ServerTimeUtc = ServerTimeLocal.ToUniversalTime();
		
		// Ticks are 100 ns, so dividing by 10000 gives milliseconds. The value is positive when
		// the device clock is ahead.
		ServerTimeDiffMs = (System.DateTime.Now.Ticks-ServerTimeLocal.Ticks)/10000;
		
		RealtimeSinceLastCheck = Client.Logger.GetRealtime();
		Received = true;
		
		ControlNode.Broadcast(new ServerTimeChanged(), true);
	}

	public class ServerTimeChanged
	{
	}
}
