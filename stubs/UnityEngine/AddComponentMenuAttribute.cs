// Stand-in for the Unity engine: the editor menu path under which a component is listed.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public sealed class AddComponentMenuAttribute : Attribute
	{
		public readonly string componentMenu;

		public AddComponentMenuAttribute(string menuName)
		{
			componentMenu = menuName;
		}
	}
}
