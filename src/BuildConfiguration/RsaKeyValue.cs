using System.Globalization;
using System.Numerics;

namespace BuildConfiguration
{
	/// <summary>
	/// A number of an RSA key (exponent or modulus), given as big-endian unsigned bytes or as digits
	/// in base 10 or 16.
	/// </summary>
	public class RsaKeyValue
	{
		public BigInteger Value;

		public int BitLength { get { return (int)this.Value.GetBitLength(); } }

		public RsaKeyValue(byte[] bigEndian)
		{
			this.Value = new BigInteger(bigEndian, true, true);
		}

		public RsaKeyValue(string digits, int radix)
		{
			this.Value = radix == 16
				? BigInteger.Parse("0" + digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture)
				: BigInteger.Parse(digits, CultureInfo.InvariantCulture);
		}
	}
}
