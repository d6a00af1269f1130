// Stand-in for the Unity engine: names a component that must sit on the same game object.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponentAttribute : Attribute
	{
		public readonly Type m_Type0;

		public RequireComponentAttribute(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
