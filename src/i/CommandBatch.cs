using System.Collections.Generic;

namespace i
{
	/// <summary>The commands sent together in one transfer, in the order they were added.</summary>
	public class CommandBatch
	{
		private readonly List<INetworkRequest> commands = new List<INetworkRequest>();

		public void AddCommand(INetworkRequest command)
		{
			this.commands.Add(command);
		}

		public void A(INetworkRequest command)
		{
			this.AddCommand(command);
		}

		public INetworkRequest GetCommand(int index)
		{
			return this.commands[index];
		}

		public INetworkRequest A(int index)
		{
			return this.GetCommand(index);
		}

		public int GetCommandCount()
		{
			return this.commands.Count;
		}

		public int a()
		{
			return this.GetCommandCount();
		}

		/// <summary>The first error text a command of the batch got, or null.</summary>
		public string GetErrorMessage()
		{
			foreach (INetworkRequest command in this.commands)
			{
				if (command.HasError() && !string.IsNullOrEmpty(command.GetErrorString()))
				{
					return command.GetErrorString();
				}
			}
			return null;
		}
	}
}
