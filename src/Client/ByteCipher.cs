using System;
using System.Security.Cryptography;

namespace Client
{
	/// <summary>
	/// The symmetric cipher of stored and sent game data (inventory, dictionaries, duel streams,
	/// sale records): AES in CBC mode with PKCS7 padding under the given key (16, 24 or 32 bytes; any
	/// other length is first hashed to 32 bytes with SHA-256). Each output starts with its random
	/// 16-byte IV; Decrypt(Encrypt(x)) gives x back.
	/// </summary>
	public class ByteCipher
	{
		private const int IvSize = 16;

		private readonly byte[] key;

		public ByteCipher(byte[] key)
		{
			if (key.Length == 16 || key.Length == 24 || key.Length == 32)
			{
				this.key = (byte[])key.Clone();
			}
			else
			{
				this.key = SHA256.HashData(key);
			}
		}

		/// <summary>Enciphers data from offset to its end.</summary>
		public byte[] Encrypt(byte[] data, int offset)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = this.key;
				aes.GenerateIV();
				byte[] body = aes.EncryptCbc(new ReadOnlySpan<byte>(data, offset, data.Length - offset), aes.IV, PaddingMode.PKCS7);
				byte[] result = new byte[ByteCipher.IvSize + body.Length];
				Buffer.BlockCopy(aes.IV, 0, result, 0, ByteCipher.IvSize);
				Buffer.BlockCopy(body, 0, result, ByteCipher.IvSize, body.Length);
				return result;
			}
		}

		/// <summary>Deciphers what Encrypt gave, read from offset; throws CryptographicException on bad data.</summary>
		public byte[] Decrypt(byte[] data, int offset)
		{
			if (data.Length - offset < ByteCipher.IvSize)
			{
				throw new CryptographicException("ByteCipher: data too short");
			}
			using (Aes aes = Aes.Create())
			{
				aes.Key = this.key;
				ReadOnlySpan<byte> iv = new ReadOnlySpan<byte>(data, offset, ByteCipher.IvSize);
				ReadOnlySpan<byte> body = new ReadOnlySpan<byte>(data, offset + ByteCipher.IvSize, data.Length - offset - ByteCipher.IvSize);
				return aes.DecryptCbc(body, iv, PaddingMode.PKCS7);
			}
		}
	}
}
