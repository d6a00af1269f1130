using System.Collections.Generic;
using ProtoBuf;

namespace RuntimeFlags
{
	/// <summary>
	/// A bundle of live assets (named byte blobs) as the server sends it, protobuf-encoded.
	/// </summary>
	[ProtoContract]
	public class AssetArchive
	{
		[ProtoContract]
		public class Entry
		{
			[ProtoMember(1)]
			public string Name;

			[ProtoMember(2)]
			public byte[] Data;
		}

		[ProtoMember(1)]
		public List<Entry> Entries = new List<Entry>();

		/// <summary>
		/// The bytes of the named asset; null when the archive does not hold it.
		/// </summary>
		public byte[] A(string name)
		{
			foreach (Entry entry in this.Entries)
			{
				if (entry.Name == name)
				{
					return entry.Data;
				}
			}
			return null;
		}
	}
}
