using UnityEngine;

namespace Magic.Gui.Unity.Controls.Events
{
	/// <summary>A tap at a point of a control's content (CanvasScroller.InteractivePointClick).</summary>
	public delegate void PointClickHandler(Vector2 point);
}
