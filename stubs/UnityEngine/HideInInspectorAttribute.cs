// Stand-in for the Unity engine: keeps a field out of the inspector (the editor draws nothing here).
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class HideInInspectorAttribute : Attribute
	{
	}
}
