using System.Xml;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A button that stays pressed; pressing one unpresses the others of its "groupName" in the
	/// same tree, then calls the click handler.
	/// </summary>
	public class RadioButton : Button
	{
		public string GroupName = string.Empty;
		private bool selected;

		public RadioButton(State state, XmlNode node)
			: base(state, node, "button")
		{
		}

		public RadioButton(RadioButton other)
			: base(other)
		{
			this.GroupName = other.GroupName;
			this.selected = other.selected;
		}

		public override void Load()
		{
			base.Load();
			GuiReader.GetString(this.Model, "groupName", out this.GroupName, string.Empty);
			GuiReader.GetBool(this.Model, "selected", out this.selected, false);
		}

		public bool Selected
		{
			get { return this.selected; }
			set
			{
				this.selected = value;
				if (value)
				{
					foreach (RadioButton other in this.ParentRoot.GetAllControlsByType<RadioButton>())
					{
						if (other != this && other.GroupName == this.GroupName)
						{
							other.selected = false;
						}
					}
				}
			}
		}

		public override void Press()
		{
			this.Selected = true;
			base.Press();
		}

		public override void Draw()
		{
			// Drawn as a button whose text marks the pressed one.
			string text = this.Text;
			this.Text = (this.selected ? "(*) " : "( ) ") + text;
			base.Draw();
			this.Text = text;
		}

		// Other names of Selected.
		public bool IsToggled { get { return Selected; } set { Selected = value; } }
		public bool IsChecked() { return Selected; }
		public bool MGetPressed() { return Selected; }
		public void SetPressed(bool pressed) { Selected = pressed; }
		public void Check(bool pressed) { Selected = pressed; }
		public void B(bool pressed) { Selected = pressed; }
		public void LocalSet(bool pressed) { Selected = pressed; }
	}
}
