// Stand-in for the Unity engine: marks a component whose updates also run in the editor.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class ExecuteInEditModeAttribute : Attribute
	{
	}
}
