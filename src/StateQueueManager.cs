using System;
using System.Collections.Generic;

/// <summary>
/// Runs queued states one after another as its children. A sync pass (PerformSync) first calls
/// every registered sync action, which queue the states of the pass; when the queue runs empty the
/// post-process actions are called, and what they queue runs next.
/// </summary>
public class StateQueueManager : State
{
	private readonly List<Action<StateQueueManager>> syncActions = new List<Action<StateQueueManager>>();
	private readonly List<Action<StateQueueManager>> postProcessActions = new List<Action<StateQueueManager>>();
	private readonly Queue<object> queue = new Queue<object>();
	private State running;
	private bool postProcessed = true;

	/// <summary>Registers an action called at the start of each sync pass.</summary>
	public void QueueSyncAction(Action<StateQueueManager> action)
	{
		if (!syncActions.Contains(action))
		{
			syncActions.Add(action);
		}
	}

	public void A(Action<StateQueueManager> action) { QueueSyncAction(action); }

	public void RemoveSyncAction(Action<StateQueueManager> action)
	{
		syncActions.Remove(action);
	}

	public void a(Action<StateQueueManager> action) { RemoveSyncAction(action); }

	/// <summary>Registers an action called each time the queue has run empty.</summary>
	public void AddToPostProcessActions(Action<StateQueueManager> action)
	{
		postProcessActions.Add(action);
	}

	/// <summary>Queues a state to run, or an action to call when its turn comes.</summary>
	public void Enqueue(object item)
	{
		queue.Enqueue(item);
		postProcessed = false;
	}

	public void Enqueue(Action<StateQueueManager> action) { Enqueue((object)action); }
	public void QueueSyncAction(State state) { Enqueue(state); }
	public new void a(State state) { Enqueue(state); }

	/// <summary>Starts a sync pass: every sync action queues its work.</summary>
	public void PerformSync()
	{
		postProcessed = false;
		foreach (Action<StateQueueManager> action in syncActions.ToArray())
		{
			action(this);
		}
	}

	public void aH() { PerformSync(); }

	/// <summary>Queues the point events of the profile again with a new sync pass.</summary>
	public void AddPointsGenerationEvents()
	{
		PerformSync();
	}

	/// <summary>Drops what is still queued and stops the running state.</summary>
	public void EndQueue()
	{
		queue.Clear();
		postProcessed = true;
		State current = running;
		running = null;
		if (current != null)
		{
			current.Close();
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		RunNext();
	}

	public override void OnStateResult(ControlNode child)
	{
		base.OnStateResult(child);
		if (child == running)
		{
			running = null;
		}
	}

	private void RunNext()
	{
		// What an item queues again waits for the next frame.
		int budget = queue.Count + 1;
		while (running == null && budget-- > 0)
		{
			if (queue.Count == 0)
			{
				if (postProcessed)
				{
					return;
				}
				postProcessed = true;
				foreach (Action<StateQueueManager> action in postProcessActions.ToArray())
				{
					action(this);
				}
				if (queue.Count == 0)
				{
					return;
				}
			}
			object item = queue.Dequeue();
			Action<StateQueueManager> call = item as Action<StateQueueManager>;
			if (call != null)
			{
				call(this);
				continue;
			}
			State state = item as State;
			if (state != null)
			{
				running = state;
				AddState(state);
				if (!state.IsActive() && running == state)
				{
					running = null;
				}
			}
		}
	}
}
