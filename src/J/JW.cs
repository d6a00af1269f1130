namespace J
{
	/// <summary>
	/// Suspension settings slot of a vehicle config; the wheels take their springs from JY.
	/// </summary>
	public class JW
	{
	}
}
