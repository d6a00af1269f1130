/*
 * Keeps a list of rule items without duplicates: Register ignores an item already held, Unregister
 * removes it, and GetItems hands out the live list, not a copy.
 */
using System.Collections.Generic;

namespace Signals
{
	/// <summary>
	/// Holds the constraints that rules register.
	/// </summary>
	public class Engine
	{
		private readonly List<IRuleItem> items = new List<IRuleItem>();

		public List<IRuleItem> GetItems()
		{
			return items;
		}

		public void Register(IRuleItem item)
		{
			if (!items.Contains(item))
			{
				items.Add(item);
			}
		}

		public void Unregister(IRuleItem item)
		{
			items.Remove(item);
		}
	}
}
