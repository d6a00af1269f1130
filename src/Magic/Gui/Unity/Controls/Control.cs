using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A node of a state's GUI: an id, a rect relative to its parent (in screen pixels), visibility
	/// and enabled flags, and its children. The root is drawn by its state; each control draws
	/// itself, then its children in order, so later children lie on top.
	/// </summary>
	public class Control : global::Client.GuiLayout
	{
		public Control Parent;
		public readonly List<Control> Childs = new List<Control>();
		public string Id = string.Empty;
		public State State;
		public XmlNode Model;
		public GUIStyle CurrentStyle;

		/// <summary>The height the layout asks for ("preferredHeight"), when it gives one.</summary>
		public float? PreferredHeight;

		/// <summary>A frozen control keeps its screen rect through layout passes.</summary>
		public bool Frozen;

		/// <summary>Rotation in degrees about the control's centre.</summary>
		public float Rotation;

		/// <summary>Called after every layout pass of the tree (first draw, screen resize, PerformLayout).</summary>
		public Action LayoutChanged;

		protected Rect localRect;
		protected Rect screenRect;
		protected Color defaultColor = Color.white;
		private Color color = Color.white;
		private bool visible = true;
		private bool enabled = true;
		private bool layoutPending = true;
		private int layoutWidth;
		private int layoutHeight;

		protected Control(State state, XmlNode node, string styleName)
		{
			this.State = state;
			this.Model = node;
			this.CurrentStyle = string.IsNullOrEmpty(styleName) ? new GUIStyle() : GuiHelper.GetStyle(styleName);
			if (!string.IsNullOrEmpty(styleName))
			{
				this.defaultColor = this.color = this.CurrentStyle.normal.textColor;
			}
		}

		/// <summary>A copy of the control and of its subtree, not yet attached to a parent.</summary>
		protected Control(Control other)
		{
			this.State = other.State;
			this.Model = other.Model;
			this.LayoutName = other.LayoutName;
			this.Id = other.Id;
			this.CurrentStyle = new GUIStyle(other.CurrentStyle);
			this.localRect = other.localRect;
			this.screenRect = other.screenRect;
			this.defaultColor = other.defaultColor;
			this.color = other.color;
			this.visible = other.visible;
			this.enabled = other.enabled;
			this.PreferredHeight = other.PreferredHeight;
			this.Frozen = other.Frozen;
			this.Rotation = other.Rotation;
		}

		/// <summary>
		/// A copy of this control (same type, id and rect), with copies of its children when deep,
		/// detached from any parent.
		/// </summary>
		public Control Clone(bool deep)
		{
			Control copy = (Control)Activator.CreateInstance(this.GetType(), this);
			if (deep)
			{
				foreach (Control child in this.Childs)
				{
					copy.AddChild(child.Clone(true));
				}
			}
			return copy;
		}

		/// <summary>A deep copy put into this control's parent, after it.</summary>
		public Control AddChildAndReplaceTemplate(bool deep)
		{
			Control copy = this.Clone(deep);
			if (this.Parent != null)
			{
				this.Parent.AddChild(copy);
			}
			return copy;
		}

		// ---- attributes from the layout ------------------------------------------------------

		/// <summary>Reads the common attributes of the layout element: id, rect, visible, enabled, color.</summary>
		public virtual void Load()
		{
			if (this.Model == null)
			{
				return;
			}
			GuiReader.GetString(this.Model, "id", out this.Id, string.Empty);
			float? x, y, width, height;
			GuiReader.GetFloat(this.Model, "x", out x);
			GuiReader.GetFloat(this.Model, "y", out y);
			GuiReader.GetFloat(this.Model, "width", out width);
			GuiReader.GetFloat(this.Model, "height", out height);
			this.localRect = new Rect(x ?? 0f, y ?? 0f, width ?? 0f, height ?? 0f);
			GuiReader.GetBool(this.Model, "visible", out this.visible, true);
			GuiReader.GetBool(this.Model, "enabled", out this.enabled, true);
			string colorText;
			GuiReader.GetString(this.Model, "color", out colorText, string.Empty);
			this.defaultColor = this.color = GuiHelper.ParseColorOrDefault(colorText, this.color);
			GuiReader.GetFloat(this.Model, "preferredHeight", out this.PreferredHeight);
		}

		/// <summary>Gives the control at least this size where the layout set none.</summary>
		public void SetMaxSize(int width, int height)
		{
			if (this.localRect.width <= 0f)
			{
				this.localRect.width = width;
			}
			if (this.localRect.height <= 0f)
			{
				this.localRect.height = height;
			}
		}

		// ---- tree ----------------------------------------------------------------------------

		public Canvas ControlParent
		{
			get { return this.Parent as Canvas; }
		}

		/// <summary>The top of the tree this control belongs to.</summary>
		public Control ParentRoot
		{
			get
			{
				Control root = this;
				while (root.Parent != null)
				{
					root = root.Parent;
				}
				return root;
			}
		}

		public void AddChild(Control child)
		{
			if (child.Parent != null)
			{
				child.Parent.Childs.Remove(child);
			}
			child.Parent = this;
			this.Childs.Add(child);
			this.ParentRoot.layoutPending = true;
		}

		/// <summary>Takes the control out of its parent.</summary>
		public void Remove()
		{
			if (this.Parent != null)
			{
				this.Parent.Childs.Remove(this);
				this.Parent.ParentRoot.layoutPending = true;
				this.Parent = null;
			}
		}

		/// <summary>All controls of the type in the subtree, this one included, in tree order.</summary>
		public List<T> GetAllControlsByType<T>() where T : Control
		{
			List<T> found = new List<T>();
			this.Collect(found);
			return found;
		}

		private void Collect<T>(List<T> found) where T : Control
		{
			T self = this as T;
			if (self != null)
			{
				found.Add(self);
			}
			foreach (Control child in this.Childs)
			{
				child.Collect(found);
			}
		}

		/// <summary>The first control of the type with the id in the subtree, or null.</summary>
		public T GetControlById<T>(string id) where T : Control
		{
			return this.GetAllControlsByType<T>().FirstOrDefault(c => c.Id == id);
		}

		public List<T> GetControlsById<T>(string id) where T : Control
		{
			return this.GetAllControlsByType<T>().Where(c => c.Id == id).ToList();
		}

		// ---- flags ---------------------------------------------------------------------------

		public bool Visible
		{
			get { return this.visible; }
			set { this.visible = value; }
		}

		/// <summary>Visible and every parent visible.</summary>
		public bool IsVisibleInTree
		{
			get { return this.visible && (this.Parent == null || this.Parent.IsVisibleInTree); }
		}

		public virtual void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}

		public bool IsEnabled
		{
			get { return this.enabled && (this.Parent == null || this.Parent.IsEnabled); }
		}

		/// <summary>True when the control shows but takes no input: disabled, or its state is blocked by a modal one.</summary>
		protected bool IsRenderingDisabled
		{
			get { return this.State != null && !this.State.IsActive(); }
		}

		/// <summary>Shown and taking input.</summary>
		public bool Active
		{
			get { return this.visible && this.enabled; }
			set { this.visible = this.enabled = value; }
		}

		/// <summary>The key of the control's text in the string tables; its id for controls without text.</summary>
		public virtual string TextKey
		{
			get { return this.Id; }
		}

		/// <summary>Text colour, or tint of an image; callers may change single channels (Color.a = 0).</summary>
		public ref Color Color
		{
			get { return ref this.color; }
		}

		// ---- rects ---------------------------------------------------------------------------

		/// <summary>Position and size relative to the parent.</summary>
		public ref Rect LocalRect
		{
			get { return ref this.localRect; }
		}

		/// <summary>Position and size on the screen, as of the last layout pass.</summary>
		public Rect ScreenRect
		{
			get { return this.screenRect; }
		}

		public void SetX(float x)
		{
			this.localRect.x = x;
			this.Invalidate();
		}

		public void SetY(float y)
		{
			this.localRect.y = y;
			this.Invalidate();
		}

		public void SetWidth(float width)
		{
			this.localRect.width = width;
			this.Invalidate();
		}

		public void SetHeight(float height)
		{
			this.localRect.height = height;
			this.Invalidate();
		}

		/// <summary>Recomputes the screen rects of this subtree now.</summary>
		public void Invalidate()
		{
			this.UpdateScreenRect();
		}

		/// <summary>Screen rect from the parent's; a canvas moves its children by its scroll position.</summary>
		private void UpdateScreenRect()
		{
			if (this.Frozen)
			{
				return;
			}
			Vector2 origin = this.Parent == null ? Vector2.zero : this.Parent.ChildOrigin();
			this.screenRect = new Rect(origin.x + this.localRect.x, origin.y + this.localRect.y, this.localRect.width, this.localRect.height);
			this.OnLayout();
			foreach (Control child in this.Childs)
			{
				child.UpdateScreenRect();
			}
		}

		/// <summary>Layout hook, run when the control's screen rect has been set.</summary>
		protected virtual void OnLayout()
		{
		}

		/// <summary>Where the children's (0, 0) lies on the screen.</summary>
		protected virtual Vector2 ChildOrigin()
		{
			return new Vector2(this.screenRect.x, this.screenRect.y);
		}

		/// <summary>Lays out the tree from its root and tells the root's LayoutChanged.</summary>
		public void PerformLayout()
		{
			Control root = this.ParentRoot;
			root.layoutPending = false;
			root.layoutWidth = Screen.width;
			root.layoutHeight = Screen.height;
			root.UpdateScreenRect();
			if (root.LayoutChanged != null)
			{
				root.LayoutChanged();
			}
		}

		/// <summary>True when the point (GUI coordinates) lies in the control's screen rect.</summary>
		public bool Contains(Vector2 point)
		{
			return this.screenRect.Contains(point);
		}

		/// <summary>True when the mouse or the first touch is over the visible control.</summary>
		public bool Contains()
		{
			return this.IsVisibleInTree && this.Contains(PointerPosition());
		}

		/// <summary>Mouse or first touch in GUI coordinates (origin top left).</summary>
		public static Vector2 PointerPosition()
		{
			Vector2 p = Input.touchCount > 0 ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			return new Vector2(p.x, Screen.height - p.y);
		}

		// ---- frame ---------------------------------------------------------------------------

		/// <summary>Lays out the tree when needed (new tree, added controls, screen resized).</summary>
		public virtual void Update()
		{
			Control root = this.ParentRoot;
			if (root.layoutPending || root.layoutWidth != Screen.width || root.layoutHeight != Screen.height)
			{
				root.PerformLayout();
			}
			else
			{
				root.UpdateScreenRect();
			}
			foreach (Control child in this.Childs.ToArray())
			{
				child.UpdateChild();
			}
		}

		/// <summary>Per frame work of a child control (below the root).</summary>
		protected virtual void UpdateChild()
		{
			foreach (Control child in this.Childs.ToArray())
			{
				child.UpdateChild();
			}
		}

		/// <summary>Draws the visible subtree; called by the state in every GUI pass.</summary>
		public void DrawTree()
		{
			if (this.Parent == null)
			{
				this.Update();
			}
			if (!this.visible)
			{
				return;
			}
			bool oldEnabled = GUI.enabled;
			Color oldColor = GUI.color;
			this.Draw();
			foreach (Control child in this.Childs.ToArray())
			{
				child.DrawTree();
			}
			GUI.enabled = oldEnabled;
			GUI.color = oldColor;
		}

		/// <summary>Draws the control itself; sets GUI.enabled for its input and its colour for the style.</summary>
		public virtual void Draw()
		{
			GUI.enabled = this.IsEnabled && (this.State == null || !this.State.IsDisabledByModalState);
			this.CurrentStyle.normal.textColor = this.color;
		}

		/// <summary>True once the tree has been laid out and nothing asks for a new pass.</summary>
		public bool IsLaidOut
		{
			get { return !this.ParentRoot.layoutPending; }
		}

		/// <summary>The style the control draws with.</summary>
		protected GUIStyle ToGuiStyle(GUIStyle style)
		{
			return style;
		}

		/// <summary>Controls of the type in the subtree whose id starts with the prefix.</summary>
		public List<T> FindAll<T>(string idPrefix) where T : Control
		{
			return this.GetAllControlsByType<T>().Where(c => c.Id.StartsWith(idPrefix, StringComparison.Ordinal)).ToList();
		}

		/// <summary>The first child canvas, or null.</summary>
		public Canvas GetCanvasFirst()
		{
			return this.Childs.OfType<Canvas>().FirstOrDefault();
		}

		public void SetRotation(float degrees, bool aboutCentre)
		{
			this.Rotation = degrees;
		}

		/// <summary>True when the control takes input: enabled and its state not blocked by a modal one.</summary>
		public bool GlobalCanInteract
		{
			get { return this.IsEnabled && (this.State == null || !this.State.IsDisabledByModalState); }
		}

		/// <summary>Shows the texts of every state's GUI below the node in the current language again.</summary>
		public static void Relocalize(ControlNode root)
		{
			State state = root as State;
			if (state != null && state.RootControl != null)
			{
				foreach (LabelLocalized label in state.RootControl.GetAllControlsByType<LabelLocalized>())
				{
					label.Set(global::Client.Localizer.Get(label.TextId));
				}
				foreach (Button button in state.RootControl.GetAllControlsByType<Button>())
				{
					button.Set(global::Client.Localizer.Get(button.TextId));
				}
			}
			foreach (ControlNode child in root.ChildList)
			{
				Relocalize(child);
			}
		}

		/// <summary>True when the pointer is over the visible control.</summary>
		public bool HasMouse()
		{
			return this.Contains();
		}

		// ---- other names the callers use for the members above -----------------------------

		public bool IsVisible { get { return Visible; } set { Visible = value; } }
		public bool Visibility { get { return Visible; } set { Visible = value; } }
		public bool MVisible { get { return Visible; } set { Visible = value; } }
		public bool VisibleGroup { get { return Visible; } set { Visible = value; } }
		public void SetVisible(bool visible) { Visible = visible; }
		public void FadeActive(bool visible) { Visible = visible; }
		public float? Transition { get { return Visible ? 1f : 0f; } }

		public bool Enabled { get { return IsEnabled; } set { SetEnabled(value); } }
		public bool Enable { get { return IsEnabled; } }
		public void AllowInput(bool enabled) { SetEnabled(enabled); }
		public void ToggleControl(bool enabled) { SetEnabled(enabled); }

		public bool IsActive { get { return Active; } set { Active = value; } }
		public void MSetActive(bool active) { Active = active; }
		public bool HasController() { return Active; }

		public string Name { get { return Id; } set { Id = value; } }
		public string Uid { get { return Id; } }
		public string GetName() { return Id; }
		public void SetName(string id) { Id = id; }
		public void SetUid(string id) { Id = id; }
		public void RenameControl(string id) { Id = id; }
		public void a(string id) { Id = id; }

		public void InvalidateAppearance() { Invalidate(); }
		public void UpdateOrdered() { Update(); }

		public void Add(Control child) { AddChild(child); }
		public void AddControl(Control child) { AddChild(child); }
		public List<Control> Controls { get { return Childs; } }
		public void Destroy() { Remove(); }
		public Control Duplicate() { return Clone(true); }
		public List<T> GetControlsByName<T>(string id) where T : Control { return GetControlsById<T>(id); }

		public Rect GetRect() { return LocalRect; }
		public Rect GetLocalRect() { return LocalRect; }
		public Rect LocalTransform { get { return LocalRect; } }
		public Rect GetCurrentRect() { return ScreenRect; }
		public Rect GetScreenRect() { return ScreenRect; }
		public Rect GlobalRectangle { get { return ScreenRect; } }
		public Rect GetFrame() { return ScreenRect; }
		public Rect GetBounds() { return ScreenRect; }
		public Vector2 GetPosition() { return new Vector2(localRect.x, localRect.y); }
		public float Height { get { return localRect.height; } }
		public float AnchorOffset { get { return localRect.y; } }
		// The x, y, width and height the layout declares (null where it gives none), whatever the control was moved to since.
		public float? L() { return ModelValue("x"); }
		public float? Q() { return ModelValue("y"); }
		public float? r() { return ModelValue("width"); }
		public float? J() { return ModelValue("height"); }
		private float? ModelValue(string name) { float? value; GuiReader.GetFloat(this.Model, name, out value); return value; }
		public float X { get { return localRect.x; } set { SetX(value); } }
		public float Y { get { return localRect.y; } set { SetY(value); } }
		public void C(float? x) { if (x.HasValue) SetX(x.Value); }
		public void A(float height, bool animate) { SetHeight(height); }
		public void SetXMin(float x) { SetX(x); }
		public void c(float? y) { if (y.HasValue) SetY(y.Value); }
		public void SetTop(float y) { SetY(y); }
		public void SetPositionY(float y) { SetY(y); }
		public void SetAnchorOffset(float y) { SetY(y); }

		public void SetColor(Color color) { Color = color; }

		public Action OnLayoutChanged { get { return LayoutChanged; } set { LayoutChanged = value; } }

		public override string ToString()
		{
			return this.GetType().Name + " " + this.Id + " " + this.localRect;
		}
	}
}
