// Stand-in for the Unity engine: marks a private field that Unity saves with the object.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class SerializeFieldAttribute : Attribute
	{
	}
}
