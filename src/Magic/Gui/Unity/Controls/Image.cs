/*
 * Draws a texture, loaded from the layout's "source" attribute, inside the control's screen rect,
 * tinted by the control's colour. Loading also caps the control's size at the texture's pixel
 * size. The one-line members at the end forward to Texture, UvRect, SetWidth, SetRotation or
 * Color, or return the image itself.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>A texture ("source" in the layout) drawn with GUI.DrawTexture.</summary>
	public class Image : Control
	{
		public Texture2D Texture;

		/// <summary>The part of the texture shown, in texture units (0..1); the drawn rect is cut to it.</summary>
		public Rect UvRect = new Rect(0f, 0f, 1f, 1f);

		public Image(State state, XmlNode node)
			: base(state, node, null)
		{
		}

		public Image(Image other)
			: base(other)
		{
			this.Texture = other.Texture;
			this.UvRect = other.UvRect;
		}

		public override void Load()
		{
			base.Load();
			// Without a layout node nothing is loaded and Texture keeps its value.
			if (this.Model == null)
			{
				return;
			}
			string source;
			GuiReader.GetString(this.Model, "source", out source, string.Empty);
			this.Texture = GuiHelper.LoadTexture(this.State, source);
			if (this.Texture != null)
			{
				this.SetMaxSize(this.Texture.width, this.Texture.height);
			}
		}

		public override void Draw()
		{
			base.Draw();
			if (this.Texture != null)
			{
				// GUI.color is global, so it is restored to keep later controls untinted.
				Color old = GUI.color;
				GUI.color = this.Color;
				Rect r = this.screenRect;
				// Example: screen rect (100, 50, 200, 100) and UvRect (0.5, 0, 0.5, 1) draw at
				// (200, 50, 100, 100), with the whole texture stretched into the right half.
				GUI.DrawTexture(new Rect(r.x + r.width * this.UvRect.x, r.y + r.height * this.UvRect.y, r.width * this.UvRect.width, r.height * this.UvRect.height), this.Texture);
				GUI.color = old;
			}
		}

		public float Alpha
		{
			get { return this.Color.a; }
			set { this.Color.a = value; }
		}

		// Other names of the members above.
		public void A(Texture2D texture) { Texture = texture; }
		public void SetTexture(Texture2D texture) { Texture = texture; }
		public void setTexture(Texture2D texture) { Texture = texture; }
		public Rect GetUvRect() { return UvRect; }
		/// <summary>
		/// Hides the base GetRect and returns UvRect, not the control's rect.
		/// </summary>
		public new Rect GetRect() { return UvRect; }
		public Rect GetRectTransform() { return UvRect; }
		public Rect LocalRectangle { get { return UvRect; } }
		public void SetUvRect(Rect uv) { UvRect = uv; }
		public void A(Rect uv) { UvRect = uv; }
		public void SetRect(Rect uv) { UvRect = uv; }
		public void SetRectTransform(Rect uv) { UvRect = uv; }
		public Rect Rectangle { set { UvRect = value; } }
		public void b(float width) { SetWidth(width); }
		public void SetWidght(float width) { SetWidth(width); }
		public void SetRectSize(float width) { SetWidth(width); }
		public void a(float degrees, bool aboutCentre) { SetRotation(degrees, aboutCentre); }
		public ref Color LocalColor { get { return ref Color; } }
		public Image Modifier { get { return this; } }
		public Image ButtonMesh { get { return this; } }
		public Image BoxCollider { get { return this; } }
	}

}
