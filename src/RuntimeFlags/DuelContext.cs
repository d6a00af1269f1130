using System.Collections.Generic;
using AchievementsAndAds;

namespace RuntimeFlags
{
	/// <summary>
	/// A path through the track as a line of points: the racing line of a lane, a route segment
	/// after the finish. Positions are looked up by distance along the path, or by the parameter
	/// 0..1 (distance divided by the length).
	/// </summary>
	public class DuelContext
	{
		private readonly List<DoubleVector3> points;
		private readonly double[] distances;

		public DuelContext( IList<DoubleVector3> points )
		{
			this.points = new List<DoubleVector3>( points );
			distances = new double[this.points.Count];
			for ( int i = 1; i < this.points.Count; i++ )
			{
				distances[i] = distances[i - 1] + ( this.points[i] - this.points[i - 1] ).Length();
			}
		}

		/// <summary>The length of the path.</summary>
		public double C()
		{
			return distances.Length > 0 ? distances[distances.Length - 1] : 0.0;
		}

		public DoubleVector3 GetPosition( double distance )
		{
			int i = SegmentAt( distance );
			if ( i < 0 )
			{
				return points.Count > 0 ? points[0] : DoubleVector3.Zero;
			}
			double length = distances[i + 1] - distances[i];
			double t = length > 0.0 ? ( distance - distances[i] ) / length : 0.0;
			t = t < 0.0 ? 0.0 : ( t > 1.0 ? 1.0 : t );
			return points[i] + ( points[i + 1] - points[i] ) * t;
		}

		public DoubleVector3 a( double distance )
		{
			return GetPosition( distance );
		}

		public double GetParameter( double distance )
		{
			double length = C();
			return length > 0.0 ? distance / length : 0.0;
		}

		public double b( double distance )
		{
			return GetParameter( distance );
		}

		public DoubleVector3 B( double parameter )
		{
			return GetPosition( parameter * C() );
		}

		/// <summary>The unit direction of the path at the parameter; returns the distance there.</summary>
		public double GetDirection( out DoubleVector3 direction, double parameter )
		{
			double distance = parameter * C();
			int i = SegmentAt( distance );
			direction = i < 0 ? DoubleVector3.Zero : points[i + 1] - points[i];
			if ( direction.Length() > 0.0 )
			{
				direction.Normalize();
			}
			return distance;
		}

		public double A( out DoubleVector3 direction, double parameter )
		{
			return GetDirection( out direction, parameter );
		}

		/// <summary>The distance along the path of the point closest to position.</summary>
		public double a( DoubleVector3 position, bool flat )
		{
			return A( position, 0.0, C(), flat );
		}

		/// <summary>
		/// The distance of the point closest to position, searched between two distances. With
		/// flat the height is left out of the comparison.
		/// </summary>
		public double A( DoubleVector3 position, double from, double to, bool flat )
		{
			double best = from;
			double bestSquare = double.MaxValue;
			for ( int i = 0; i + 1 < points.Count; i++ )
			{
				if ( distances[i + 1] < from || distances[i] > to )
				{
					continue;
				}
				DoubleVector3 start = points[i];
				DoubleVector3 segment = points[i + 1] - start;
				DoubleVector3 offset = position - start;
				if ( flat )
				{
					segment.Y = 0.0;
					offset.Y = 0.0;
				}
				double square = segment.SquareLength();
				double t = square > 0.0 ? ( offset.X * segment.X + offset.Y * segment.Y + offset.Z * segment.Z ) / square : 0.0;
				t = t < 0.0 ? 0.0 : ( t > 1.0 ? 1.0 : t );
				double distance = distances[i] + t * ( distances[i + 1] - distances[i] );
				if ( distance < from || distance > to )
				{
					distance = distance < from ? from : to;
					t = ( distances[i + 1] - distances[i] ) > 0.0 ? ( distance - distances[i] ) / ( distances[i + 1] - distances[i] ) : 0.0;
				}
				DoubleVector3 gap = offset - segment * t;
				double gapSquare = gap.SquareLength();
				if ( gapSquare < bestSquare )
				{
					bestSquare = gapSquare;
					best = distance;
				}
			}
			return best;
		}

		/// <summary>The segment that holds the distance, clamped to the path; -1 with fewer than two points.</summary>
		private int SegmentAt( double distance )
		{
			if ( points.Count < 2 )
			{
				return -1;
			}
			for ( int i = 0; i + 1 < points.Count; i++ )
			{
				if ( distance <= distances[i + 1] )
				{
					return i;
				}
			}
			return points.Count - 2;
		}
	}
}
