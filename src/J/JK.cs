namespace J
{
	/// <summary>
	/// Surface material of a collider: an id (ray hits report it, 1 marks an obstacle) and a friction value.
	/// </summary>
	public class JK
	{
		public int Bce;
		public double Friction;

		public JK(int id, double friction)
		{
			Bce = id;
			Friction = friction;
		}
	}
}
