/*
 * Draws its Text in its screen rect with GUI.Label and the current style; built from a layout node
 * it uses the "label" style name, while subclasses pass their own.
 */
using System.Xml;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>A text drawn with GUI.Label.</summary>
	public class Label : TextControl
	{
		protected Label(State state, XmlNode node, string styleName)
			: base(state, node, styleName)
		{
		}

		public Label(State state, XmlNode node)
			: this(state, node, "label")
		{
		}

		public Label(Label other)
			: base(other)
		{
		}

		public override void Draw()
		{
			base.Draw();
			GUI.Label(this.screenRect, this.Text, this.CurrentStyle);
		}
	}
}
