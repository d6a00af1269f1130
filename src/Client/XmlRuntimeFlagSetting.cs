using ProtoBuf;

namespace Client
{
	/// <summary>One runtime flag of a build profile and whether it is on.</summary>
	[ProtoContract]
	public class XmlRuntimeFlagSetting
	{
		[ProtoMember(1, IsRequired = true)]
		public string Flag;

		[ProtoMember(2, IsRequired = true)]
		public bool Value;
	}
}
