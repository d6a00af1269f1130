using System;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>A button drawn with GUI.Button; a click on it (while visible and enabled) calls OnAction.</summary>
	public class Button : TextControl
	{
		/// <summary>The click handler; the other handler names below are this one field.</summary>
		public Action<Button> OnAction;

		/// <summary>What the caller attaches to the button (the item it opens, for instance).</summary>
		public object Tag;

		/// <summary>Shown under the button while the pointer is over it.</summary>
		public string TooltipText;

		protected Button(State state, XmlNode node, string styleName)
			: base(state, node, styleName)
		{
		}

		public Button(State state, XmlNode node)
			: this(state, node, "button")
		{
		}

		public Button(Button other)
			: base(other)
		{
			this.OnAction = other.OnAction;
			this.Tag = other.Tag;
			this.TooltipText = other.TooltipText;
		}

		/// <summary>The label is a string-table key (default "&lt;layout&gt;.&lt;id&gt;"); the button shows its text.</summary>
		public override void Load()
		{
			base.Load();
			this.Text = global::Client.Localizer.Get(this.TextId);
		}

		public override void Draw()
		{
			base.Draw();
			if (GUI.Button(this.screenRect, this.Text, this.CurrentStyle))
			{
				this.Press();
			}
			if (!string.IsNullOrEmpty(this.TooltipText) && Event.current != null && this.screenRect.Contains(Event.current.mousePosition))
			{
				GUI.Label(new Rect(this.screenRect.x, this.screenRect.y + this.screenRect.height, this.screenRect.width, this.screenRect.height), this.TooltipText);
			}
		}

		/// <summary>What a click does: calls the handler.</summary>
		public virtual void Press()
		{
			if (this.OnAction != null)
			{
				this.OnAction(this);
			}
		}

		// Other names of OnAction.
		public Action<Button> ClickCallback { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> Click { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> Callback { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> CallBack { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> callback { get { return OnAction; } set { OnAction = value; } }
		public System.Action<Button> Action { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> ClickDelegate { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> ClickHandler { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> OnButtonClick { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> OnClick { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> OnClicked { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> PressedHandler { get { return OnAction; } set { OnAction = value; } }
		public Action<Button> Tap { get { return OnAction; } set { OnAction = value; } }
		public void MPress() { Press(); }
		public void Tooltip(string text) { TooltipText = text; }
		public void b(float? x) { if (x.HasValue) SetX(x.Value); }
	}
}
