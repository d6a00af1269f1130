using AchievementsAndAds;
using Physics;
using ProtoBuf;

namespace J
{
	/// <summary>
	/// A gate of two flags (left and right) at a distance along the track spline.
	/// </summary>
	[ProtoContract(SkipConstructor = true)]
	public class Co
	{
		public enum FlagPassed
		{
			FLAG_NONE,
			FLAG_PASSED,
			FLAG_CRASHED_LEFT,
			FLAG_CRASHED_RIGHT,
			FLAG_MISSED_LEFT,
			FLAG_MISSED_RIGHT
		}

		/// <summary>Ground distance from a flag within which the skier hits it.</summary>
		private const double FlagRadius = 0.3;

		[ProtoMember(1)]
		public int Index;
		[ProtoMember(2)]
		private readonly DoubleVector3 left;
		[ProtoMember(3)]
		private readonly DoubleVector3 right;

		/// <summary>Distance of the gate along the track spline.</summary>
		[ProtoMember(4)]
		public double mz { get; set; }

		public Co(int index, DoubleVector3 left, DoubleVector3 right)
		{
			Index = index;
			this.left = left;
			this.right = right;
		}

		public DoubleVector3 A()
		{
			return left;
		}

		public DoubleVector3 a()
		{
			return right;
		}

		/// <summary>
		/// Judges the skier at this gate. With checkCrash, touching a flag gives a crash at any time.
		/// Once the skier's spline distance reaches the gate, the crossing point between the flags
		/// decides passed or missed (left / right). Returns false while nothing is decided; failed is
		/// true for every result but a pass.
		/// </summary>
		public bool A(SkierPhysic skier, bool checkCrash, out FlagPassed result, out bool failed)
		{
			result = FlagPassed.FLAG_NONE;
			failed = false;
			DoubleVector3 position = skier.GetHeading();
			if (checkCrash)
			{
				if (GroundDistance(position, left) < FlagRadius)
				{
					result = FlagPassed.FLAG_CRASHED_LEFT;
				}
				else if (GroundDistance(position, right) < FlagRadius)
				{
					result = FlagPassed.FLAG_CRASHED_RIGHT;
				}
				if (result != FlagPassed.FLAG_NONE)
				{
					failed = true;
					return true;
				}
			}
			if (skier.GetSplineDistance() < mz)
			{
				return false;
			}
			double ax = right.X - left.X;
			double az = right.Z - left.Z;
			double lengthSq = ax * ax + az * az;
			double t = lengthSq > 0.0 ? ((position.X - left.X) * ax + (position.Z - left.Z) * az) / lengthSq : 0.5;
			if (t < 0.0)
			{
				result = FlagPassed.FLAG_MISSED_LEFT;
			}
			else if (t > 1.0)
			{
				result = FlagPassed.FLAG_MISSED_RIGHT;
			}
			else
			{
				result = FlagPassed.FLAG_PASSED;
			}
			failed = result != FlagPassed.FLAG_PASSED;
			return true;
		}

		private static double GroundDistance(DoubleVector3 a, DoubleVector3 b)
		{
			double dx = a.X - b.X;
			double dz = a.Z - b.Z;
			return System.Math.Sqrt(dx * dx + dz * dz);
		}
	}
}
