using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A node of the application's state tree: children, activity and message delivery.
/// The root is the running MagicApplication.
/// </summary>
public class ControlNode : MagicBehaviour
{
	internal ControlNode parentNode;
	internal readonly List<ControlNode> children = new List<ControlNode>();
	internal bool active;

	/// <summary>The root of the tree (the application).</summary>
	public static State Root
	{
		get { return MagicApplication.Instance; }
	}

	public static State aR()
	{
		return Root;
	}

	/// <summary>The bundle loader (its at() cancels the loading in progress).</summary>
	public static AssetBundleManager aez
	{
		get { return State.ar<AssetBundleManager>(); }
	}

	public List<ControlNode> ChildList
	{
		get { return children; }
	}

	/// <summary>True while the node is entered in the tree.</summary>
	public virtual bool IsActive()
	{
		return active;
	}

	public bool au()
	{
		return IsActive();
	}

	/// <summary>Adds the node as a child and enters it.</summary>
	public void AddChild(object node)
	{
		State state = node as State;
		if (state != null)
		{
			state.EnterUnder((State)this);
		}
	}

	public void d(object node)
	{
		AddChild(node);
	}

	// A node argument converts better to ControlNode than to bool or object.
	public void d(ControlNode node)
	{
		AddChild(node);
	}

	/// <summary>
	/// d(true)/d(false): a flag whose meaning the node type gives (busy on states, shown on menu
	/// bars). Declared here beside d(ControlNode) so that d(node) never binds to it through Unity's
	/// Object-to-bool conversion.
	/// </summary>
	public virtual void d(bool flag)
	{
	}

	/// <summary>
	/// Sends a message to every active node of the tree, parents before children. Delivery stops
	/// once a node marks it handled, unless toAll is set.
	/// </summary>
	public static void Broadcast(object message, bool toAll)
	{
		if (Root != null)
		{
			// An escape binding is the back key (the key itself is sent as one).
			if (message is Client.EscapeKeyBinding)
			{
				Root.HandleBackKey();
			}
			Root.Deliver(message, toAll);
		}
	}

	public static void BroadcastAll(object message, bool toAll)
	{
		Broadcast(message, true);
	}

	public static void PostNotification(object message, bool toAll)
	{
		Broadcast(message, toAll);
	}

	public static void A(object message, bool toAll)
	{
		Broadcast(message, toAll);
	}

	public static void CheckBackward(object message, bool toAll)
	{
		Broadcast(message, toAll);
	}

	public static void Add(object message, bool toAll)
	{
		Broadcast(message, toAll);
	}

	/// <summary>True once the node has started (a state: its first entry has run its set-up).</summary>
	public virtual bool IsInitialized()
	{
		State state = this as State;
		return state == null || state.started;
	}

	public static void DispatchEvent(object message)
	{
		Broadcast(message, true);
	}

	public static void __Bounce(object message)
	{
		Broadcast(message, true);
	}

	internal bool Deliver(object message, bool toAll)
	{
		bool handled = false;
		State state = this as State;
		if (state != null && active)
		{
			state.ReceiveMessage(message, ref handled);
		}
		foreach (ControlNode child in children.ToArray())
		{
			if (handled && !toAll)
			{
				break;
			}
			if (child.Deliver(message, toAll))
			{
				handled = true;
			}
		}
		return handled;
	}

	/// <summary>Calls back with this node on the first frame update at or after the given real time.</summary>
	public void A(Action<ControlNode> callback, float after)
	{
		Root.Timer.Delayed(delegate { callback(this); }, Math.Max(0.0, after - Time.realtimeSinceStartup));
	}

	public virtual void OnDestroy()
	{
		State state = this as State;
		if (state != null && active)
		{
			state.Close();
		}
	}
}
