using System.Collections.Generic;

namespace Client
{
	/// <summary>
	/// Runs the application's init states one after another; LoadingFinished is set once the last
	/// one has closed, and this state closes itself.
	/// </summary>
	public class StateInit : State
	{
		public string[] States = new string[0];

		private readonly Queue<string> pending = new Queue<string>();

		public bool LoadingFinished { get; private set; }

		public override void OnEnter()
		{
			base.OnEnter();
			LoadingFinished = false;
			pending.Clear();
			foreach (string name in States)
			{
				pending.Enqueue(name);
			}
			EnterNext();
		}

		public override void OnStateResult(ControlNode child)
		{
			base.OnStateResult(child);
			if (active && children.Count == 0)
			{
				EnterNext();
			}
		}

		private void EnterNext()
		{
			while (pending.Count > 0)
			{
				System.Type type = System.Type.GetType(pending.Dequeue());
				if (type != null)
				{
					AddState((State)Magic.Framework.ServiceRegistry.Get(type));
					if (children.Count > 0)
					{
						return;
					}
				}
			}
			LoadingFinished = true;
			Close();
		}
	}
}
