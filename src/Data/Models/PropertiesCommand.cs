using System;
using System.Collections.Generic;
using i;
using Magic.Game.Common.Profile;

namespace Data.Models
{
	/// <summary>
	/// "getproperties": the profile parts the server keeps ("setproperty" saves them). Named
	/// results: the property name (APPEARANCE, CONTROLS, TRACKLIST, PROGRESS) gives its text.
	/// </summary>
	public class PropertiesCommand : INetworkRequest
	{
		public Dictionary<Property, string> Properties = new Dictionary<Property, string>();

		public PropertiesCommand() : base(null, "getproperties")
		{
		}

		public override bool ReadResponse()
		{
			this.Properties = new Dictionary<Property, string>();
			if (this.HasError())
			{
				return false;
			}
			foreach (KeyValuePair<string, string> pair in this.GetNamedResults())
			{
				Property property;
				if (Enum.TryParse(pair.Key, out property))
				{
					this.Properties[property] = pair.Value;
				}
			}
			return true;
		}
	}
}
