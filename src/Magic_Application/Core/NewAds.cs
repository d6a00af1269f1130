using System.Xml.Serialization;
using ProtoBuf;

namespace Magic_Application.Core
{
	/// <summary>
	/// The app config's ad groups whose textures DLC packs replace on scene renderers.
	/// </summary>
	public class NewAds
	{
		[ProtoContract]
		[XmlType("XmlAppSectionAds")]
		public class XmlAppSectionAds : XmlSection
		{
			[ProtoMember(1)]
			[XmlArray]
			[XmlArrayItem("AdGroup")]
			public XmlAdGroup[] AdGroups = new XmlAdGroup[0];
		}

		/// <summary>One ad: the texture file its renderers show (matched by file name).</summary>
		[ProtoContract]
		[XmlType("NewAdGroup")]
		public class XmlAdGroup
		{
			[ProtoMember(1)]
			[XmlAttribute]
			public string TextureFileResource;
		}
	}
}
