/*
 * Checks the framework-free helpers in isolation: the seeded multiply-with-carry generator, HSV
 * conversion and interpolation, and scalar and vector Bezier evaluation. Each test builds its
 * inputs inline and asserts exact values or ranges, so the tests share no state.
 */
using Client;
using i;
using Runtime.Splines;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// First-commit helpers that need no framework: the seeded random, colour conversion and curves.
	public class FoundationTests
	{
		[Fact]
		public void SeededRandomRepeatsItsSequenceAndCopiesState()
		{
			var a = new MultiplyWithCarryRandom(42);
			// The same seed must yield the same first value, and a neighbouring seed must not.
			var b = new MultiplyWithCarryRandom(42);
			var other = new MultiplyWithCarryRandom(43);
			uint first = a.NextUInt();
			Assert.Equal(first, b.NextUInt());
			Assert.NotEqual(first, other.NextUInt());

			for (int n = 0; n < 1000; n++)
			{
				// The bounds -3 and 4 allow values only from -3 to 3, so the upper bound is
				// exclusive.
				int v = a.NextIntInRange(-3, 4);
				Assert.InRange(v, -3, 3);
				Assert.InRange(a.NextDouble(), 0.0, 1.0);
			}
			// After CopyFrom, b continues exactly where a is, whatever b drew before.
			b.CopyFrom(a);
			Assert.Equal(a.NextUInt(), b.NextUInt());
		}

		[Fact]
		public void HsvColorRoundTripsThroughRgb()
		{
			var green = new HsvColor(new Color(0f, 1f, 0f, 1f));
			// Pure green lies at 120 of 360 degrees, which is 1/3 on the 0..1 hue scale.
			Assert.Equal(1f / 3f, green.Hue, 4);
			Assert.Equal(1f, green.Saturation, 4);

			var source = new Color(0.8f, 0.2f, 0.5f, 0.25f);
			Color back = HsvColor.ToRgb(new HsvColor(source));
			Assert.Equal(source.r, back.r, 4);
			Assert.Equal(source.g, back.g, 4);
			Assert.Equal(source.b, back.b, 4);
			Assert.Equal(source.a, back.a, 4);

			// Hue interpolation takes the short way round the wheel.
			var lerped = HsvColor.Lerp(new HsvColor(350f / 360f, 1, 1), new HsvColor(10f / 360f, 1, 1), 0.5f);
			// The long way round would put the midpoint of 350 and 10 degrees at 180, which is
			// 0.5.
			Assert.True(lerped.Hue < 0.01f || lerped.Hue > 0.99f);
		}

		[Fact]
		public void BezierHitsEndPointsAndClampsT()
		{
			Vector3 p0 = new Vector3(0, 0, 0), p1 = new Vector3(1, 2, 0), p2 = new Vector3(3, 2, 0), p3 = new Vector3(4, 0, 0);
			Assert.Equal(p0, Bezier.CubicInterpolation(p0, p1, p2, p3, 0f));
			Assert.Equal(p3, Bezier.CubicInterpolation(p0, p1, p2, p3, 1f));
			// A t of 2 lies beyond the curve and must clamp to the end point.
			Assert.Equal(p3, Bezier.CubicInterpolation(p0, p1, p2, p3, 2f));
			// Evenly spaced control values make the cubic linear, so t = 0.5 lands halfway between
			// 0 and 3.
			Assert.Equal(1.5f, Bezier.CubicInterpolation(0f, 1f, 2f, 3f, 0.5f), 4);
			// The derivative is 2(1-t)(p1-p0) + 2t(p2-p1); at t = 0.5 that reduces to p2 - p0,
			// which is (2,0,0).
			Assert.Equal(new Vector3(2, 0, 0), Bezier.QuadraticFirstDerivative(p0, p1, new Vector3(2, 0, 0), 0.5f));
		}
	}
}
