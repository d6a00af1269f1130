using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Ui
{
	/// <summary>
	/// Scrolls a canvas by dragging along its axis. Paged: the content is a row of pages (the
	/// child canvases, or the children of a single content canvas) and a drag goes to the next or
	/// previous page; Vertical: the content scrolls freely within its height. A tap without a
	/// drag reports the page under the pointer.
	/// </summary>
	public class SwipeController : global::i.AppServices
	{
		public enum SwipeMode
		{
			Paged,
			Vertical
		}

		/// <summary>A drag of this share of a page goes to the next page.</summary>
		private const float PageThreshold = 0.15f;

		/// <summary>Pixels the pointer must move before a press counts as a drag.</summary>
		private const float DragThreshold = 8f;

		private readonly Canvas canvas;
		private readonly SwipeMode mode;
		private readonly List<Canvas> pages = new List<Canvas>();
		private int currentPage;
		private float position;
		private float target;
		private bool pressed;
		private bool dragging;
		private Vector2 pressPoint;
		private float pressPosition;

		/// <summary>Whether dragging past the last page goes on to the first.</summary>
		public bool IsLooping = true;

		/// <summary>Whether the user can drag it.</summary>
		public bool IsManual = true;

		/// <summary>Called with the new and the previous page index.</summary>
		public Action<int, int> PageChanged;

		/// <summary>Called on a tap with the page under the pointer and the pointer position.</summary>
		public Action<Control, Vector2> TapHandler;

		public SwipeController(Canvas canvas, global::i.AppServices.TouchState direction, SwipeMode mode) : base(direction)
		{
			this.canvas = canvas;
			this.mode = mode;
			Rebuild();
		}

		public bool axs { get { return IsLooping; } set { IsLooping = value; } }
		public bool aYC { get { return IsManual; } set { IsManual = value; } }
		public Action<int, int> axS { get { return PageChanged; } set { PageChanged = value; } }
		public Action<Control, Vector2> axr { get { return TapHandler; } set { TapHandler = value; } }

		public int CurrentPage
		{
			get { return currentPage; }
		}

		public int PageCount
		{
			get { return pages.Count; }
		}

		private bool Vertical
		{
			get { return mode == SwipeMode.Vertical || B() == global::i.AppServices.TouchState.Vertical; }
		}

		/// <summary>Reads the pages again (after the caller laid them out) and shows the current one.</summary>
		public void Rebuild()
		{
			pages.Clear();
			List<Canvas> children = canvas.Childs.FindAll(c => c is Canvas).ConvertAll(c => (Canvas)c);
			if (children.Count == 1 && children[0].Childs.Exists(c => c is Canvas))
			{
				children = children[0].Childs.FindAll(c => c is Canvas).ConvertAll(c => (Canvas)c);
			}
			pages.AddRange(children);
			currentPage = Mathf.Clamp(currentPage, 0, Math.Max(0, pages.Count - 1));
			target = mode == SwipeMode.Paged ? PageOffset(currentPage) : Mathf.Clamp(target, 0f, MaxOffset());
			Apply(target);
		}

		public void A() { Rebuild(); }
		public void Refresh() { Rebuild(); }
		public void RecalcPageModels() { Rebuild(); }
		public void InitializeSwipe() { Rebuild(); }
		public void Start() { Rebuild(); }

		/// <summary>Forgets the pages and scrolls back to the start, before the pages are built anew.</summary>
		public void C()
		{
			pages.Clear();
			currentPage = 0;
			target = 0f;
			pressed = dragging = false;
			Apply(0f);
		}

		/// <summary>Back to the first page at once.</summary>
		public void Reset()
		{
			SetPage(0);
		}

		/// <summary>Shows the page at once.</summary>
		public void SetPage(int page)
		{
			ChangePage(page);
			target = PageOffset(currentPage);
			Apply(target);
		}

		public void a(int page) { SetPage(page); }
		public void SetCurrentPage(int page) { SetPage(page); }

		/// <summary>Shows the page that is or holds the canvas at once.</summary>
		public void SelectControl(Canvas page)
		{
			SetPage(IndexOf(page));
		}

		public void a(Canvas page) { SelectControl(page); }

		/// <summary>Scrolls to the page that is or holds the canvas.</summary>
		public void StartAnimation(Canvas page)
		{
			ChangePage(IndexOf(page));
			target = PageOffset(currentPage);
		}

		/// <summary>Follows the pointer and moves the content toward its place; call once a frame.</summary>
		public void Update()
		{
			bool down = Input.GetMouseButton(0) || Input.touchCount > 0;
			Vector2 point = Control.PointerPosition();
			if (down && !pressed)
			{
				pressed = IsManual && canvas.IsVisibleInTree && canvas.ScreenRect.Contains(point);
				dragging = false;
				pressPoint = point;
				pressPosition = position;
			}
			else if (down && pressed)
			{
				float moved = Vertical ? pressPoint.y - point.y : pressPoint.x - point.x;
				dragging = dragging || Math.Abs(moved) > DragThreshold;
				if (dragging)
				{
					target = pressPosition + moved;
					Apply(target);
				}
			}
			else if (!down && pressed)
			{
				pressed = false;
				if (dragging)
				{
					Release(position - pressPosition);
				}
				else if (TapHandler != null)
				{
					TapHandler(PageAt(pressPoint), pressPoint);
				}
				dragging = false;
			}
			if (!pressed && position != target)
			{
				float step = (target - position) * Mathf.Clamp01(10f * Time.deltaTime);
				Apply(Math.Abs(target - position) < 0.5f ? target : position + step);
			}
		}

		private void Release(float moved)
		{
			if (mode != SwipeMode.Paged)
			{
				target = Mathf.Clamp(position, 0f, MaxOffset());
				return;
			}
			float size = PageSize();
			int page = currentPage;
			if (size > 0f && Math.Abs(moved) > size * PageThreshold)
			{
				page += moved > 0f ? 1 : -1;
			}
			if (IsLooping && pages.Count > 0)
			{
				page = (page + pages.Count) % pages.Count;
			}
			ChangePage(page);
			target = PageOffset(currentPage);
		}

		private void ChangePage(int page)
		{
			page = Mathf.Clamp(page, 0, Math.Max(0, pages.Count - 1));
			int previous = currentPage;
			currentPage = page;
			if (page != previous && PageChanged != null)
			{
				PageChanged(page, previous);
			}
		}

		private int IndexOf(Canvas page)
		{
			for (int i = 0; i < pages.Count; i++)
			{
				for (Control c = page; c != null; c = c.Parent)
				{
					if (c == pages[i])
					{
						return i;
					}
				}
			}
			return currentPage;
		}

		private Canvas PageAt(Vector2 point)
		{
			foreach (Canvas page in pages)
			{
				if (page.IsVisibleInTree && page.ScreenRect.Contains(point))
				{
					return page;
				}
			}
			return canvas;
		}

		private float PageStart(Canvas page)
		{
			return Vertical ? page.LocalRect.y : page.LocalRect.x;
		}

		private float PageOffset(int page)
		{
			return pages.Count == 0 ? 0f : PageStart(pages[page]) - PageStart(pages[0]);
		}

		private float PageSize()
		{
			return Vertical ? canvas.LocalRect.height : canvas.LocalRect.width;
		}

		private float MaxOffset()
		{
			float end = 0f;
			foreach (Canvas page in pages)
			{
				end = Math.Max(end, Vertical ? page.LocalRect.y + page.LocalRect.height : page.LocalRect.x + page.LocalRect.width);
			}
			return Math.Max(0f, end - PageSize() - (pages.Count > 0 ? PageStart(pages[0]) : 0f));
		}

		private void Apply(float offset)
		{
			position = offset;
			canvas.ScrollPosition = Vertical ? new Vector2(0f, offset) : new Vector2(offset, 0f);
		}
	}
}
