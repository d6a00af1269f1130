using System.Xml;
using Client;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A label whose layout text is a localisation key (default "&lt;layout&gt;.&lt;id&gt;"); it shows
	/// the key's text from Client.Localizer until code sets another text.
	/// </summary>
	public class LabelLocalized : Label
	{
		protected LabelLocalized(State state, XmlNode node, string styleName)
			: base(state, node, styleName)
		{
		}

		public LabelLocalized(State state, XmlNode node)
			: base(state, node)
		{
		}

		public LabelLocalized(LabelLocalized other)
			: base(other)
		{
		}

		public override void Load()
		{
			base.Load();
			this.Text = Localizer.Get(this.TextId);
		}

		public string GetTextId()
		{
			return this.TextId;
		}
	}
}
