/*
 * Returns the 20-byte SHA-1 digest of data, creating and disposing a hasher on every call.
 */
using System.Security.Cryptography;

namespace Client
{
	public class Sha1Hasher
	{
		public byte[] ComputeHash(byte[] data)
		{
			using (SHA1 sha1 = SHA1.Create())
			{
				return sha1.ComputeHash(data);
			}
		}
	}
}
