/*
 * A plane stored as a normal and a distance along that normal, with a signed-distance test and a
 * side test for points.
 */
using System.Xml.Serialization;
using AchievementsAndAds;

namespace Physics
{
	public class Plane2
	{
        public double Distance;

        public Direction3 Normal;

        public Plane2(Plane2 other)
        {
            Normal = other.Normal;
            Distance = other.Distance;
        }

        public Plane2(Direction3 normal, double distance)
        {
            Normal = normal;
            Distance = distance;
        }

        /// <summary>
        /// Distance is Direction3.B of the normal and the point, which SignedDistance subtracts
        /// again, so the given point lies on the plane with signed distance 0.
        /// </summary>
        public Plane2(Direction3 normal, Direction3 point)
        {
            Normal = normal;
            Distance = Direction3.B(normal, point);
        }

        public double SignedDistance(Direction3 point)
        {
            double distance = Direction3.B(Normal, point) - Distance;
            return distance;
        }

        /// <summary>
        /// Returns -1, 1 or 0 from the sign of SignedDistance with no tolerance, so only an exact
        /// zero counts as on the plane.
        /// </summary>
        public int Side(Direction3 point)
        {
            double distance = this.SignedDistance(point);
            if (distance < 0.0)
            {
                return -1;
            }
            if (distance > 0.0)
            {
                return 1;
            }
            return 0;
        }
	}
}
