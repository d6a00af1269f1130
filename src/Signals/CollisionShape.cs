namespace Signals
{
	/// <summary>
	/// Base of every shape a body in a collision world can have.
	/// </summary>
	public abstract class CollisionShape
	{
	}
}
