using System;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;

[XmlType("Sale")]
[ProtoContract]
public class XmlInAppSale
{
	#region XML child attributes:________________________________________________
	/// <summary>
	/// Sale start as Unix timestamp in milliseconds (UTC); a negative value makes the sale run forever.
	/// </summary>
	[XmlAttribute][ProtoMember(1)]
	public long StartTimestampUtc;
	
	/// <summary>
	/// Running in hours (e.g. '1.5' means an hour and a halve)
	/// </summary>
	[XmlAttribute][ProtoMember(2)]
	public float DurationInHours;	// zero or less makes the sale run forever.
	
	/// <summary>
	/// Discount in percent (e.g. '50' means every item is half its price)
	/// </summary>
	[XmlAttribute][ProtoMember(3)]
	public int Discount;
	
	/// <summary>
	/// Discount in percent (e.g. '50' means every item is half its price)
	/// This field is only used if it is > 0 for badging
	/// </summary>
	[XmlAttribute][ProtoMember(4)]
	public int DiscountBadge;

    /// <summary>
    /// Hours before the sale ends at which an end notification is due; negative sends no notification.
    /// </summary>
    [XmlAttribute][ProtoMember(5)]
    public float SendEndNotificationBeforeStopInHours = -1.0f;

	#endregion

	/// <summary>
	/// Unix epoch. It is also used as the "no date" result for forever sales and when notifications
	/// are disabled.
	/// </summary>
	DateTime unixThreshold = new DateTime(1970, 1, 1, 0, 0, 0, 0);

	public DateTime EndDateLocal {
		get {
			return EndDateUtc.ToLocalTime();
		}
	}

	/// <summary>
	/// For a forever sale this returns the epoch, not a far-future date, so callers must check
	/// IsForever first.
	/// </summary>
	public DateTime EndDateUtc {
		get {
			if(IsForever()) {
				return unixThreshold;
			}
			
			// Truncated to whole seconds, e.g. 1.5 h gives 5400 s from the start.
			int durationInSeconds = (int)(DurationInHours * 3600);
			var utc= StartDateUtc.AddSeconds(durationInSeconds);
			return utc;
		}
	}

	/// <summary>
	/// Only used when SendEndNotificationBeforeStopInHours > 0.
	/// When the current time is greater then this date the notification will be shown.
	/// </summary>
	public DateTime EndNotificationDateLocal {
		get {
            if (SendEndNotificationBeforeStopInHours < 0.0f)
            {
                return unixThreshold;
            }
			// E.g. an end at 20:00 local with 2 hours gives 18:00 local. Zero hours gives the end
			// time itself.
			return EndDateLocal.AddHours(-SendEndNotificationBeforeStopInHours);
		}
	}
	
	public DateTime StartDateLocal {
		get {
			return StartDateUtc.ToLocalTime();
		}
	}
	
	public DateTime StartDateUtc {
		get {
			if(IsForever()) {
				return unixThreshold;
			}
			
			// The timestamp is read as milliseconds from the epoch, e.g. 86400000 gives the second
			// of January 1970.
			return unixThreshold.AddMilliseconds(StartTimestampUtc);
		}
	}
	
	public override string ToString()
	{
		return 
			"startUTC: " + StartDateUtc +
				" endUTC: " + EndDateUtc +
				" startLocal: " + StartDateLocal +
				" endLocal: " + EndDateLocal +
				" Duration: " + DurationInHours;
	}
	
	/// <summary>
	/// E.g. price 199 with Discount 25 gives 199 * 0.75 = 149.25, rounded to 149. Discount over 100
	/// gives a negative price.
	/// </summary>
	public int ApplyDiscount(int price)
	{
		float mod = 1 - (Discount * 0.01f);
		return Mathf.RoundToInt(price*mod);
	}
	
	/// <summary>
	/// A forever sale counts as running, but its end date is the epoch, so the countdown comes out
	/// negative.
	/// </summary>
	public TimeSpan GetCountdown(DateTime currentServerTimeUtc)
	{
		// Validation
		if (IsRunning(currentServerTimeUtc))
		{
			return EndDateUtc - currentServerTimeUtc;
		}
		return TimeSpan.Zero;
	}

	/// <summary>
	/// The badge value, when positive, is shown in place of the real discount.
	/// </summary>
	public int GetDiscountValue()
	{
		if(DiscountBadge > 0) {
			return DiscountBadge;
		}

		return Discount;
	}

    public bool HasEndNotificationExpired(DateTime currentServerTimeUtc)
    {
        if (SendEndNotificationBeforeStopInHours < 0.0f)
        {
            return true;
        }
        // Converts the local notification date back to UTC so it can be compared with server time.
        return currentServerTimeUtc >= EndNotificationDateLocal.ToUniversalTime();
    }

	public bool HasEnded(DateTime currentServerTimeUtc)
	{
		if (IsForever())
		{
			return false;
		}
		
		return currentServerTimeUtc > EndDateUtc;
	}
	
	/// <summary>
	/// Either a negative start or a non-positive duration makes the sale unbounded.
	/// </summary>
	public bool IsForever()
	{
		return StartTimestampUtc < 0 || DurationInHours <= 0;
	}
	
	public bool IsRunning(DateTime currentServerTimeUtc)
	{
		if (IsForever())
		{
			return true;
		}
		
		return currentServerTimeUtc >= StartDateUtc && currentServerTimeUtc <= EndDateUtc;
	}
	
	public bool StartsInFuture(DateTime currentServerTimeUtc)
	{
		if (IsForever())
		{
			return false;
		}
		
		return currentServerTimeUtc < StartDateUtc;
	}
}
