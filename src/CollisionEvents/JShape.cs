using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// A convex shape described by its support mapping, in its own frame.
	/// </summary>
	public interface JShape
	{
		/// <summary>The point of the shape farthest along direction.</summary>
		void SupportMapping(ref Series direction, out Series result);

		/// <summary>A point inside the shape.</summary>
		void SupportCenter(out Series center);
	}
}
