using System.Xml;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>A localised text block (may hold several lines).</summary>
	public class Text : LabelLocalized
	{
		public Text(State state, XmlNode node)
			: base(state, node, "label")
		{
		}

		public Text(Text other)
			: base(other)
		{
		}

		/// <summary>The text shown (an item title, for instance).</summary>
		public new string I() { return this.Text; }
		public string GetItemId() { return this.Text; }
	}
}
