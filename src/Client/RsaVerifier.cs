using System;
using System.Numerics;
using BuildConfiguration;

namespace Client
{
	/// <summary>
	/// The raw RSA operation with a public key (block^exponent mod modulus), used to check signed
	/// data: a store signature (compared with the SHA-1 hash of the data) and the server's signed
	/// track calendar (blocks whose payload follows a zero byte). In the verifying direction
	/// (forEncryption false) a block is key-size bytes in and key-size minus one bytes out, the out
	/// block right-aligned with leading zeros.
	/// </summary>
	public class RsaVerifier
	{
		private readonly BigInteger exponent;

		private readonly BigInteger modulus;

		private readonly bool forEncryption;

		private readonly int bitSize;

		public RsaVerifier(RsaKeyValue exponent, RsaKeyValue modulus, bool forEncryption)
		{
			this.exponent = exponent.Value;
			this.modulus = modulus.Value;
			this.forEncryption = forEncryption;
			this.bitSize = modulus.BitLength;
		}

		/// <summary>Bytes of an input block.</summary>
		public int Size()
		{
			return this.forEncryption ? (this.bitSize - 1) / 8 : (this.bitSize + 7) / 8;
		}

		/// <summary>Bytes of an output block.</summary>
		public int OutSize()
		{
			return this.forEncryption ? (this.bitSize + 7) / 8 : (this.bitSize - 1) / 8;
		}

		public int GetBlockSize()
		{
			return this.OutSize();
		}

		/// <summary>Runs one block of Size() bytes from input at inOffset into OutSize() bytes of output at outOffset.</summary>
		public void Transform(byte[] input, int inOffset, byte[] output, int outOffset)
		{
			int length = Math.Min(this.Size(), input.Length - inOffset);
			BigInteger block = new BigInteger(new ReadOnlySpan<byte>(input, inOffset, length), true, true);
			if (block >= this.modulus)
			{
				throw new ArgumentException("RsaVerifier: block larger than the modulus");
			}
			byte[] result = BigInteger.ModPow(block, this.exponent, this.modulus).ToByteArray(true, true);
			int size = this.OutSize();
			int skip = Math.Max(0, result.Length - size);
			int pad = size - (result.Length - skip);
			Array.Clear(output, outOffset, pad);
			Buffer.BlockCopy(result, skip, output, outOffset + pad, result.Length - skip);
		}

		public void Decrypt(byte[] input, int inOffset, byte[] output, int outOffset)
		{
			this.Transform(input, inOffset, output, outOffset);
		}
	}
}
