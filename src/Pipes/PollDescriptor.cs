namespace Pipes
{
	/// <summary>
	/// A descriptor set for select (fd_set: 1024 bits in 64-bit words).
	/// </summary>
	public class PollDescriptor
	{
		public readonly ulong[] Bits = new ulong[16];

		/// <summary>Empties the set.</summary>
		public void A()
		{
			System.Array.Clear(this.Bits, 0, this.Bits.Length);
		}

		/// <summary>Adds the descriptor.</summary>
		public void B(int fd)
		{
			this.Bits[fd / 64] |= 1UL << (fd % 64);
		}
	}
}
