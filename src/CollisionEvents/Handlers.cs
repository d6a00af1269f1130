using Signals;

namespace CollisionEvents
{
	/// <summary>Asked for each pair whose bounds overlap; false skips the pair.</summary>
	public delegate bool CollidedHandler(Instrument first, Instrument second);

	/// <summary>Asked for each detected contact; may change point and normal; false drops the contact.</summary>
	public delegate bool CollisionTestHandler(Instrument first, Instrument second, ref Series point, ref Series normal, double penetration);

	/// <summary>Told about each accepted contact with a point on each body.</summary>
	public delegate void ResolvedHandler(Instrument first, Instrument second, Series point1, Series point2, Series normal, double penetration);

	/// <summary>Asked for each ray hit; false ignores that body.</summary>
	public delegate bool RayFilter(Instrument body, Series normal, double fraction);
}
