using Magic.Framework;
using Magic.Gui.Unity.Controls;

namespace Magic
{
	/// <summary>
	/// The state as the GUI sees it: its root control and whether a modal state blocks it.
	/// Every game state derives from it through global::State.
	/// </summary>
	public class State : ControlNode
	{
		/// <summary>The root control of the state's GUI layout, set when the layout is read.</summary>
		public Control RootControl { get; set; }

		private bool isModal;

		/// <summary>Set on a state shown modally; it blocks the input of the states outside it.</summary>
		public bool IsModal
		{
			get { return this.isModal; }
			set
			{
				this.isModal = value;
				this.OnModalChanged();
			}
		}

		/// <summary>Called after IsModal is set.</summary>
		protected virtual void OnModalChanged()
		{
		}

		/// <summary>True while an active modal state, entered later and not containing this one, is shown.</summary>
		public bool IsDisabledByModalState
		{
			get
			{
				global::State modal = global::State.TopModalState();
				if (modal == null)
				{
					return false;
				}
				for (ControlNode node = this; node != null; node = node.parentNode)
				{
					if (node == modal)
					{
						return false;
					}
				}
				return true;
			}
		}

		public static T Current<T>() where T : class
		{
			return ServiceRegistry.Get<T>();
		}

		public static T GetIM<T>() where T : class
		{
			return ServiceRegistry.Get<T>();
		}
	}
}
