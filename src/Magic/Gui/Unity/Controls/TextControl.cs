using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>A control showing a text: labels, buttons and text fields.</summary>
	public class TextControl : Control
	{
		public string Text = string.Empty;

		/// <summary>The text as the layout gives it: for localised controls a string-table key.</summary>
		public string TextId = string.Empty;

		protected TextControl(State state, XmlNode node, string styleName)
			: base(state, node, styleName)
		{
		}

		protected TextControl(TextControl other)
			: base(other)
		{
			this.Text = other.Text;
			this.TextId = other.TextId;
		}

		/// <summary>Reads the text ("text", or "label" on buttons) besides the common attributes.</summary>
		public override void Load()
		{
			base.Load();
			if (this.Model == null)
			{
				return;
			}
			string text;
			GuiReader.GetString(this.Model, "text", out text, null);
			if (text == null)
			{
				GuiReader.GetString(this.Model, "label", out text, string.Empty);
			}
			this.Text = text;
			this.TextId = string.IsNullOrEmpty(text) ? this.LayoutName + "." + this.Id : text;
			string align;
			GuiReader.GetString(this.Model, "textAlign", out align, string.Empty);
			this.CurrentStyle.alignment = align == "center" ? TextAnchor.UpperCenter : TextAnchor.UpperLeft;
		}

		public override string TextKey
		{
			get { return this.TextId; }
		}

		public string GetText()
		{
			return this.Text;
		}

		public void Set(string text)
		{
			this.Text = text ?? string.Empty;
			this.OnTextChanged();
		}

		/// <summary>Called after the text is set.</summary>
		protected virtual void OnTextChanged()
		{
		}

		public void SetTextColor(Color color)
		{
			this.Color = color;
		}

		public Color TextColor
		{
			get { return this.Color; }
		}

		// Other names of Set.
		public void SetText(string text) { Set(text); }
		public void setText(string text) { Set(text); }
		public void MSetText(string text) { Set(text); }
		public void A(string text) { Set(text); }
		public void A(Color color) { SetTextColor(color); }

		// ---- focus and key navigation between text fields ------------------------------------

		protected virtual bool IsDraggable
		{
			get { return true; }
		}

		protected bool NavigationSupported
		{
			get { return GuiHelper.IsNavigationEnabled(); }
		}

		protected virtual void RequestFocus()
		{
			GUIUtility.keyboardControl = 0;
		}

		protected virtual void HandleFocusLost()
		{
			GUI.FocusControl(string.Empty);
		}

		/// <summary>Up and down arrows move the focus to the previous or next text control of the tree.</summary>
		protected void HandleKeyInput(KeyCode key)
		{
			List<TextControl> fields = this.ParentRoot.GetAllControlsByType<TextControl>().FindAll(c => c.GetType() == this.GetType() && c.IsVisibleInTree && c.IsEnabled);
			int index = fields.IndexOf(this);
			int next = key == KeyCode.UpArrow ? index - 1 : index + 1;
			if (index < 0 || next < 0 || next >= fields.Count)
			{
				return;
			}
			this.HandleFocusLost();
			fields[next].RequestFocus();
		}

		/// <summary>Layout hook: a text control that submits with a button finds it once the tree stands.</summary>
		protected virtual void ResolveEnterButton(int width, int height, bool hasWidth)
		{
		}

		protected override void OnLayout()
		{
			this.ResolveEnterButton((int)this.localRect.width, (int)this.localRect.height, this.localRect.width > 0f);
		}
	}
}
