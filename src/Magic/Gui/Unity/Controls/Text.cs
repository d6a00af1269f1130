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
			this.sizedByLines = other.sizedByLines;
		}

		/// <summary>The height of one line of a text that sizes itself.</summary>
		public const float LineHeight = 24f;

		private bool sizedByLines;

		/// <summary>A text block whose layout gives no height takes the height of its lines (as mx:Text measures itself).</summary>
		public override void Load()
		{
			base.Load();
			this.sizedByLines = this.Model != null && this.Model.Attributes["height"] == null;
		}

		protected override void OnTextChanged()
		{
			if (this.sizedByLines)
			{
				this.SetHeight(this.Text.Length == 0 ? 0f : this.Text.Split('\n').Length * LineHeight);
			}
		}

		/// <summary>The text shown (an item title, for instance).</summary>
		public string GetItemId() { return this.Text; }
	}
}
