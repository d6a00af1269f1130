/*
 * Base for packet types that load from, size, reset and serialize to byte arrays. The helpers read
 * and write 16-bit values at a running offset and advance it by two bytes.
 */
namespace App.Ui
{
	public abstract class PacketSerializer
	{
		protected int ReadUInt16(byte[] packet, ref int offset)
		{
			ushort s = System.BitConverter.ToUInt16(packet, offset);
			offset += sizeof(ushort);

			return s;
		}
		
		/// <summary>
		/// The int is cast to ushort, so only its low 16 bits are written; for example, 65537 is
		/// stored as 1.
		/// </summary>
		protected void WriteUInt16(ref byte[] packet, ref int offset, int enum32Value)
		{
			byte[] bytes = System.BitConverter.GetBytes((ushort)enum32Value);
			packet[offset] = bytes[0];
			packet[offset + 1] = bytes[1];
			offset += sizeof(ushort);
		}
		
		public abstract void Load(byte[] rBytes);
		
		public abstract int GetSize();
		
		public abstract void Reset();
		
		public abstract byte[] Serialize();
	}
}
