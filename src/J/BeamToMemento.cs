using Controls;

namespace J
{
	/// <summary>
	/// Message sent when a board has been beamed to a new place; mW is that board.
	/// </summary>
	public class BeamToMemento
	{
		public BoardPhysics mW;
	}
}
