using System.Security.Cryptography;
using AchievementsAndAds;
using Api.Requests;
using Physics;
using Xunit;

namespace Game.Tests
{
	// The data cipher as the game's own codecs use it, and the double-precision math of the race world.
	public class CipherAndMathTests
	{
		[Fact]
		public void NicknameCodecRoundTripsOnlyForItsOwnPlayer()
		{
			var codec = new NicknameCodec("player-7", true);
			string sealedText = codec.Encode("coins=120;items=3");
			Assert.NotEqual("coins=120;items=3", sealedText);
			Assert.Equal("coins=120;items=3", codec.Decode(sealedText));
			Assert.Equal(string.Empty, codec.Decode(string.Empty));

			// Another player's key cannot read it back: it fails, or (when the padding happens to
			// look valid) gives other text.
			var other = new NicknameCodec("player-8", true);
			string read;
			try
			{
				read = other.Decode(sealedText);
			}
			catch (CryptographicException)
			{
				read = null;
			}
			Assert.NotEqual("coins=120;items=3", read);
		}

		[Fact]
		public void VectorsAndRotationsFollowTheRightHandRule()
		{
			var x = new DoubleVector3(1, 0, 0);
			var y = new DoubleVector3(0, 1, 0);
			var z = new DoubleVector3(0, 0, 1);
			Assert.Equal(z, DoubleVector3.Cross(x, y));
			Assert.Equal(0.0, DoubleVector3.Dot(x, y));

			// A quarter turn about Y takes Z to X; the inverse takes it back.
			Matrix3 turn = Matrix3.A(y, System.Math.PI / 2);
			DoubleVector3 turned = turn * z;
			Assert.Equal(1.0, turned.X, 9);
			Assert.Equal(0.0, turned.Z, 9);
			Assert.Equal(1.0, turn.A(), 9);
			DoubleVector3 back = turn.Inverse() * turned;
			Assert.Equal(1.0, back.Z, 9);
			Matrix3 product = turn * turn.Transpose();
			Assert.Equal(1.0, product.M11, 9);
			Assert.Equal(0.0, product.M13, 9);
		}

		[Fact]
		public void PlaneSidesAreMeasuredAlongTheNormal()
		{
			var plane = new Plane2(new Direction3(0, 1), new Direction3(4, 3));
			Assert.Equal(3.0, plane.Distance);
			Assert.Equal(2.0, plane.SignedDistance(new Direction3(5, 5)));
			Assert.Equal(1, plane.Side(new Direction3(-2, 5)));
			Assert.Equal(0, plane.Side(new Direction3(9, 3)));
			Assert.Equal(-1, plane.Side(new Direction3(0, 0)));
		}
	}
}
