/*
 * Sends a "facebookconnect" request with "fbid" and "fbname" parameters, keeping copies of both
 * values so callers can read them back through the public getters. The base constructor gets a
 * null state.
 */
using i;

namespace Game2
{
	public class FacebookConnectRequest : INetworkRequest
	{
		private string facebookName;

		private string facebookId;

		public FacebookConnectRequest(string fb_uid, string fb_name) : base(null, "facebookconnect")
		{
			// The left/value pair is reused for both parameters, so each stored field is set from
			// the same value that is sent.
			string left = "fbid";
			string value = fb_uid;
			this.SetFacebookId(value);
			base.A(left, value);
			left = "fbname";
			value = fb_name;
			this.SetFacebookName(value);
			base.A(left, value);
		}

		public string GetFacebookId()
		{
			return this.facebookId;
		}

		private void SetFacebookId(string id)
		{
			this.facebookId = id;
		}

		public string GetFacebookName()
		{
			return this.facebookName;
		}

		private void SetFacebookName(string name)
		{
			this.facebookName = name;
		}

		public override bool A()
		{
			return this.e();
		}
	}
}
