using System;
using System.Collections.Generic;

/// <summary>
/// More of State: the app lock, scene instance lookup, waiting for managers, track ids by name.
/// </summary>
public partial class State
{
	/// <summary>
	/// Makes the entered state modal (every state outside it loses its input and back key) or ends
	/// that; closing the state ends it too.
	/// </summary>
	public void SetModal(bool modal)
	{
		IsModal = modal && active;
	}

	/// <summary>A state entered and set modal is the top modal state until it is set back or closed.</summary>
	protected override void OnModalChanged()
	{
		modalStack.Remove(this);
		if (IsModal && active)
		{
			modalStack.Add(this);
		}
	}

	/// <summary>Adds every object of type T that exists in the scene now to the list.</summary>
	public void FindInstances<T>(List<T> found) where T : UnityEngine.Object
	{
		foreach (UnityEngine.Object instance in UnityEngine.Object.FindObjectsOfType(typeof(T)))
		{
			found.Add((T)instance);
		}
	}

	/// <summary>
	/// Adds the manager T to the observed list and calls ready with it once it has started (checked
	/// on each frame update of this state). The framework has no failure path, so failed is kept
	/// for the callers' signature only.
	/// </summary>
	public void ObserveAllRequestedManagers<T>(List<T> observed, Action<T> ready, Action<T> failed) where T : class
	{
		T manager = ar<T>();
		if (!observed.Contains(manager))
		{
			observed.Add(manager);
		}
		ControlNode node = manager as ControlNode;
		if (node == null || node.IsInitialized())
		{
			ready(manager);
			return;
		}
		Timer.Delayed(delegate { ObserveAllRequestedManagers(observed, ready, failed); }, 0.0);
	}

	/// <summary>The id of the edition's track with the given name; false when there is none.</summary>
	public bool FromString(string trackName, out int trackId)
	{
		trackId = ar<GameArgumentsBase>().GetTrackIdByName(trackName);
		return trackId >= 0;
	}
}
