using System.Collections.Generic;
using i;

namespace Magic.Game.Common.Profile
{
	/// <summary>"setproperty": saves one profile property (its name and text) on the server.</summary>
	public class PropertySyncRequest : INetworkRequest
	{
		private readonly List<string> arguments;

		public PropertySyncRequest(Property property, string value) : base(null, "setproperty")
		{
			this.arguments = new List<string> { property.ToString(), value };
			this.AddParameter("property", property.ToString());
			this.AddParameter("value", value);
		}

		/// <summary>The property name, then its value.</summary>
		public List<string> GetArguments()
		{
			return this.arguments;
		}

		public List<string> GetPropertiesToSave()
		{
			return this.GetArguments();
		}
	}

	/// <summary>"setlocation": saves the player's location (flag index) on the server.</summary>
	public class LocationSyncRequest : INetworkRequest
	{
		public LocationSyncRequest(int location) : base(null, "setlocation")
		{
			this.AddParameter("location", location);
		}
	}
}
