using Magic.Gui.Unity.Controls.Events;
using UnityEngine;
using TouchState = i.AppServices.TouchState;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// Scrolls a canvas's content along one axis by dragging with the mouse or a finger, within the
	/// extent of its children. A press and release without a drag is a tap, given to
	/// InteractivePointClick in content coordinates.
	/// </summary>
	public class CanvasScroller : i.AppServices
	{
		private const float DragThreshold = 8f;

		public PointClickHandler InteractivePointClick;

		private readonly Canvas canvas;
		private bool pressed;
		private bool dragging;
		private Vector2 pressPoint;
		private Vector2 pressScroll;

		public CanvasScroller(Canvas canvas, TouchState direction)
			: base(direction)
		{
			this.canvas = canvas;
			this.Refresh();
		}

		/// <summary>The largest scroll: how far the children, and what they hold, reach past the canvas along the axis.</summary>
		private float MaxScroll()
		{
			float extent = 0f;
			foreach (Control child in this.canvas.Childs)
			{
				if (child.Visible)
				{
					extent = Mathf.Max(extent, this.Reach(child));
				}
			}
			Rect own = this.canvas.LocalRect;
			return Mathf.Max(0f, extent - (this.direction == TouchState.Horizontal ? own.width : own.height));
		}

		/// <summary>How far a control and its visible children reach along the axis, in its parent's coordinates.</summary>
		private float Reach(Control control)
		{
			Rect r = control.LocalRect;
			float start = this.direction == TouchState.Horizontal ? r.x : r.y;
			float reach = start + (this.direction == TouchState.Horizontal ? r.width : r.height);
			foreach (Control child in control.Childs)
			{
				if (child.Visible)
				{
					reach = Mathf.Max(reach, start + this.Reach(child));
				}
			}
			return reach;
		}

		/// <summary>Keeps the scroll position within the content (after the content changed).</summary>
		public void Refresh()
		{
			this.Scroll(this.direction == TouchState.Horizontal ? this.canvas.ScrollPosition.x : this.canvas.ScrollPosition.y);
		}

		/// <summary>Back to the start of the content.</summary>
		public void InitializeSwipe()
		{
			this.pressed = this.dragging = false;
			this.Scroll(0f);
		}

		private void Scroll(float along)
		{
			along = Mathf.Clamp(along, 0f, this.MaxScroll());
			this.canvas.ScrollPosition = this.direction == TouchState.Horizontal ? new Vector2(along, 0f) : new Vector2(0f, along);
		}

		/// <summary>Follows the pointer: per frame while the canvas shows.</summary>
		public void Update()
		{
			bool down = Input.touchCount > 0 || Input.GetMouseButton(0);
			Vector2 point = Control.PointerPosition();
			if (down && !this.pressed)
			{
				this.pressed = this.canvas.IsVisibleInTree && this.canvas.Contains(point);
				this.dragging = false;
				this.pressPoint = point;
				this.pressScroll = this.canvas.ScrollPosition;
			}
			else if (down && this.pressed)
			{
				Vector2 moved = point - this.pressPoint;
				float delta = this.direction == TouchState.Horizontal ? moved.x : moved.y;
				this.dragging |= Mathf.Abs(delta) > DragThreshold;
				if (this.dragging)
				{
					this.Scroll((this.direction == TouchState.Horizontal ? this.pressScroll.x : this.pressScroll.y) - delta);
				}
			}
			else if (!down && this.pressed)
			{
				this.pressed = false;
				if (!this.dragging && this.InteractivePointClick != null)
				{
					Rect r = this.canvas.ScreenRect;
					this.InteractivePointClick(this.pressPoint - new Vector2(r.x, r.y) + this.canvas.ScrollPosition);
				}
			}
		}

	}
}
