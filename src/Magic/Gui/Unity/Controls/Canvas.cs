using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>A container: its children are placed relative to it, moved by its scroll position.</summary>
	public class Canvas : Control
	{
		private Vector2 scrollPosition;

		public Canvas(State state, XmlNode node)
			: base(state, node, null)
		{
		}

		public Canvas(Canvas other)
			: base(other)
		{
			this.scrollPosition = other.scrollPosition;
		}

		/// <summary>How far the content is scrolled: children move up and left by it.</summary>
		public Vector2 ScrollPosition
		{
			get { return this.scrollPosition; }
			set
			{
				this.scrollPosition = value;
				this.Invalidate();
			}
		}

		// Other names of ScrollPosition, and the clone typed as a canvas.
		public Vector2 Offset { get { return ScrollPosition; } set { ScrollPosition = value; } }
		public Vector2 MGetScreenOffset() { return ScrollPosition; }
		public void MSetScreenOffset(float y) { ScrollPosition = new Vector2(ScrollPosition.x, y); }
		public new Canvas b(bool deep) { return (Canvas)Clone(deep); }

		protected override Vector2 ChildOrigin()
		{
			return new Vector2(this.screenRect.x - this.scrollPosition.x, this.screenRect.y - this.scrollPosition.y);
		}
	}
}
