/*
 * Holds a read-only public key string and a validity flag set to false.
 */
namespace BuildConfiguration
{
	public class LicenseKeys
	{
		public static readonly string PublicKey = "YOUR_LICENSE_PUBLIC_KEY";

		public static readonly bool IsKeyValid = false;

		public LicenseKeys()
		{
		}
	}
}
