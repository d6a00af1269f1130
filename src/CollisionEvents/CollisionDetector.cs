/*
 * Decides whether two convex shapes, each given as a support mapping plus an orientation and
 * position, overlap by searching the Minkowski difference shape2 minus shape1 for the origin.
 * Detect picks an interior point v0 from the two centers. It then finds a portal triangle v1, v2,
 * v3 that the ray from v0 to the origin passes through. Finally it pushes that portal outwards
 * with new support points until the portal passes the origin or stops moving. Every support query
 * goes through SupportWorld, so shapes only answer in their local space.
 */
using AchievementsAndAds;
using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// Overlap test of two convex shapes by Minkowski portal refinement.
	/// </summary>
	public static class CollisionDetector
	{
		/// <summary>
		/// Bounds each of the two search loops; Tolerance is the smallest advance of the portal
		/// along its normal that still counts as progress.
		/// </summary>
		private const int MaxIterations = 34;
		private const double Tolerance = 1e-6;

		/// <summary>World point of shape farthest along the world direction.</summary>
		internal static void SupportWorld(JShape shape, ref DoubleMatrix3 orientation, ref Series position, ref Series direction, out Series result)
		{
			Series local;
			// Rotates the direction into local space with the transpose, which equals the inverse
			// only when orientation is orthonormal.
			Series.TransposedTransform(ref direction, ref orientation, out local);
			shape.SupportMapping(ref local, out result);
			Series.Transform(ref result, ref orientation, out result);
			Series.Add(ref result, ref position, out result);
		}

		/// <summary>
		/// True when the shapes overlap; then point is a contact point, normal the unit direction
		/// pointing from the second shape towards the first and penetration the depth along it.
		/// </summary>
		public static bool Detect(JShape shape1, JShape shape2, ref DoubleMatrix3 orientation1, ref DoubleMatrix3 orientation2, ref Series position1, ref Series position2, out Series point, out Series normal, out double penetration)
		{
			point = Series.Zero;
			normal = Series.Zero;
			penetration = 0.0;

			Series v01;
			Series v02;
			shape1.SupportCenter(out v01);
			Series.Transform(ref v01, ref orientation1, out v01);
			v01 = v01 + position1;
			shape2.SupportCenter(out v02);
			Series.Transform(ref v02, ref orientation2, out v02);
			v02 = v02 + position2;

			Series v0 = v02 - v01;
			// Coincident centers give no direction to search along, so v0 is nudged off the
			// origin.
			if (v0.LengthSquared() < 1e-20)
			{
				v0 = new Series(1e-5, 0.0, 0.0);
			}

			Series mn = v0;
			normal = -v0;
			Series v11, v12;
			SupportWorld(shape1, ref orientation1, ref position1, ref mn, out v11);
			SupportWorld(shape2, ref orientation2, ref position2, ref normal, out v12);
			Series v1 = v12 - v11;
			// The farthest point towards the origin does not reach past it, so a separating plane
			// exists.
			if (Series.Dot(ref v1, ref normal) <= 0.0)
			{
				return false;
			}

			Series.Cross(ref v1, ref v0, out normal);
			// v1 is parallel to v0 and lies on the other side of the origin, so the origin is on
			// the segment v0-v1 and the contact comes from that segment alone.
			if (normal.LengthSquared() < 1e-20)
			{
				normal = v1 - v0;
				normal.Normalize();
				point = (v11 + v12) * 0.5;
				Series depth = v12 - v11;
				penetration = Series.Dot(ref depth, ref normal);
				return true;
			}

			mn = -normal;
			Series v21, v22;
			SupportWorld(shape1, ref orientation1, ref position1, ref mn, out v21);
			SupportWorld(shape2, ref orientation2, ref position2, ref normal, out v22);
			Series v2 = v22 - v21;
			if (Series.Dot(ref v2, ref normal) <= 0.0)
			{
				return false;
			}

			Series temp1 = v1 - v0;
			Series temp2 = v2 - v0;
			Series.Cross(ref temp1, ref temp2, out normal);
			// Swaps v1 and v2 so the normal of the triangle v0, v1, v2 points from v0 towards the
			// origin side.
			if (Series.Dot(ref normal, ref v0) > 0.0)
			{
				Series swap = v1; v1 = v2; v2 = swap;
				swap = v11; v11 = v21; v21 = swap;
				swap = v12; v12 = v22; v22 = swap;
				normal = -normal;
			}

			Series v3 = Series.Zero, v31 = Series.Zero, v32 = Series.Zero;
			int phase1 = 0;
			bool hit = false;
			while (true)
			{
				if (phase1++ > MaxIterations)
				{
					return false;
				}
				mn = -normal;
				SupportWorld(shape1, ref orientation1, ref position1, ref mn, out v31);
				SupportWorld(shape2, ref orientation2, ref position2, ref normal, out v32);
				v3 = v32 - v31;
				if (Series.Dot(ref v3, ref normal) <= 0.0)
				{
					return false;
				}

				Series.Cross(ref v1, ref v3, out temp1);
				// The origin lies outside the face v0, v1, v3, so v3 replaces v2 and the search
				// repeats with that face's normal.
				if (Series.Dot(ref temp1, ref v0) < 0.0)
				{
					v2 = v3; v21 = v31; v22 = v32;
					temp1 = v1 - v0;
					temp2 = v3 - v0;
					Series.Cross(ref temp1, ref temp2, out normal);
					continue;
				}
				Series.Cross(ref v3, ref v2, out temp1);
				if (Series.Dot(ref temp1, ref v0) < 0.0)
				{
					v1 = v3; v11 = v31; v12 = v32;
					temp1 = v3 - v0;
					temp2 = v2 - v0;
					Series.Cross(ref temp1, ref temp2, out normal);
					continue;
				}

				int phase2 = 0;
				while (true)
				{
					phase2++;
					temp1 = v2 - v1;
					temp2 = v3 - v1;
					Series.Cross(ref temp1, ref temp2, out normal);
					// A portal of zero area ends the search with true, and no contact point is
					// computed.
					if (normal.LengthSquared() < 1e-30)
					{
						return true;
					}
					normal.Normalize();
					// The origin on or behind the portal plane means the shapes overlap;
					// refinement continues only to improve the contact data.
					if (Series.Dot(ref normal, ref v1) >= 0.0)
					{
						hit = true;
					}

					mn = -normal;
					Series v41, v42;
					SupportWorld(shape1, ref orientation1, ref position1, ref mn, out v41);
					SupportWorld(shape2, ref orientation2, ref position2, ref normal, out v42);
					Series v4 = v42 - v41;
					temp1 = v4 - v3;
					double delta = Series.Dot(ref temp1, ref normal);
					penetration = Series.Dot(ref v4, ref normal);

					// Stops when the new support point barely moves the portal, when it does not
					// reach past the origin, or when the iteration cap is hit.
					if (delta <= Tolerance || penetration <= 0.0 || phase2 > MaxIterations)
					{
						if (hit)
						{
							Series c;
							Series.Cross(ref v1, ref v2, out c);
							// These are barycentric weights of the origin in the tetrahedron v0 to
							// v3; if they do not sum to a positive value, the weights of the
							// portal triangle projected along normal are used instead.
							double b0 = Series.Dot(ref c, ref v3);
							Series.Cross(ref v3, ref v2, out c);
							double b1 = Series.Dot(ref c, ref v0);
							Series.Cross(ref v0, ref v1, out c);
							double b2 = Series.Dot(ref c, ref v3);
							Series.Cross(ref v2, ref v1, out c);
							double b3 = Series.Dot(ref c, ref v0);
							double sum = b0 + b1 + b2 + b3;
							if (sum <= 0.0)
							{
								b0 = 0.0;
								Series.Cross(ref v2, ref v3, out c);
								b1 = Series.Dot(ref c, ref normal);
								Series.Cross(ref v3, ref v1, out c);
								b2 = Series.Dot(ref c, ref normal);
								Series.Cross(ref v1, ref v2, out c);
								b3 = Series.Dot(ref c, ref normal);
								sum = b1 + b2 + b3;
							}
							double inverse = 1.0 / sum;
							// Applies the weights to the support points of both shapes and halves
							// the sum, which places the contact midway between the two surfaces.
							point = (v01 * b0 + v11 * b1 + v21 * b2 + v31 * b3 + v02 * b0 + v12 * b1 + v22 * b2 + v32 * b3) * (inverse * 0.5);
						}
						return hit;
					}

					Series.Cross(ref v4, ref v0, out temp1);
					double side = Series.Dot(ref temp1, ref v1);
					// The plane through v0, v4 and the origin decides which portal vertex v4
					// replaces, so that the ray from v0 to the origin still passes through the new
					// portal.
					if (side >= 0.0)
					{
						side = Series.Dot(ref temp1, ref v2);
						if (side >= 0.0)
						{
							v1 = v4; v11 = v41; v12 = v42;
						}
						else
						{
							v3 = v4; v31 = v41; v32 = v42;
						}
					}
					else
					{
						side = Series.Dot(ref temp1, ref v3);
						if (side >= 0.0)
						{
							v2 = v4; v21 = v41; v22 = v42;
						}
						else
						{
							v1 = v4; v11 = v41; v12 = v42;
						}
					}
				}
			}
		}
	}
}
