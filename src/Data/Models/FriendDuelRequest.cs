using System;
using System.Globalization;
using i;

namespace Data.Models
{
	/// <summary>"servertime": the server's clock. Result 0 = UTC milliseconds since 1970.</summary>
	public class FriendDuelRequest : INetworkRequest
	{
		/// <summary>The server time, as a local time.</summary>
		public DateTime ServerTime;

		public FriendDuelRequest(State state) : base(state, "servertime")
		{
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			string text;
			long value;
			this.ReadResult(0, out text);
			long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
			this.ServerTime = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
			return true;
		}
	}
}
