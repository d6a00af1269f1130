/*
 * Sends a "creategroup" request whose group name travels as Base64 of its UTF-8 bytes, so any
 * characters in the name reach the server as plain ASCII.
 */
using System.Text;
using System;
using Client;
using i;

namespace Game2
{
	public class CreateGroupRequest : INetworkRequest
	{
		public bool GroupExists;

		public int GroupId;

		public CreateGroupRequest(State guiState, string groupName) : base(guiState, "creategroup")
		{
			string value = Convert.ToBase64String(Encoding.UTF8.GetBytes(groupName));
			base.A("groupname", value);
		}

		public override bool A()
		{
			if (this.e())
			{
                Logger.G("error: " + this.B());
				// ERROR_GROUP_EXISTS is turned into success: GroupExists is set, ERROR_OK is
				// passed to a() and true is returned, so callers check GroupExists rather than the
				// return value.
				if (this.B() == INetworkRequest.ErrorCodes.ERROR_GROUP_EXISTS)
				{
                    Logger.G("set group exists");
					this.GroupExists = true;
					this.a(INetworkRequest.ErrorCodes.ERROR_OK);
					return true;
				}
				return false;
			}
			// Reached only on the non-error path; the new id is read from the response field named
			// "0".
			this.A("0", out this.GroupId);
			return true;
		}
	}
}
