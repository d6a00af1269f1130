using UnityEngine;

/// <summary>
/// Base of the project's components: Unity calls Awake and Start by name, subclasses override them.
/// </summary>
public class MagicBehaviour : MonoBehaviour
{
	public virtual void Awake()
	{
	}

	public virtual void Start()
	{
	}
}
