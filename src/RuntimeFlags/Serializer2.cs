using System.IO;

namespace RuntimeFlags
{
	public static class Serializer2
	{
		/// <summary>
		/// Reads a protobuf object; null when the bytes do not hold one.
		/// </summary>
		public static T A<T>(byte[] data) where T : class
		{
			if (data == null)
			{
				return null;
			}
			try
			{
				using (MemoryStream stream = new MemoryStream(data))
				{
					return ProtoBuf.Serializer.Deserialize<T>(stream);
				}
			}
			catch (ProtoBuf.ProtoException)
			{
				return null;
			}
			catch (EndOfStreamException)
			{
				return null;
			}
		}

		internal static byte[] Write<T>(T value)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				ProtoBuf.Serializer.Serialize(stream, value);
				return stream.ToArray();
			}
		}
	}
}
