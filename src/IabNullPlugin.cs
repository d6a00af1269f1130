/*
 * Completes billing commands with no native call. Execute clears ReturnParams, sets BGb to
 * Logger.J() plus the GsSimulateNetworkDelay setting, and stores the reply from ExecuteCommand in
 * BGC.
 */
using System.Collections.Generic;
using Client;
using Testing;

public class IabNullPlugin : IabPlugin
{
	private static Dictionary<string, int> commandIndices;

	public override void Initialize(IBillingListener listener)
	{
		base.BfF = listener;
	}

	public override void Execute(string command, params string[] args)
	{
		this.BGb = Logger.J() + Logger.h().GsSimulateNetworkDelay;
		this.ReturnParams = null;
		this.ExecuteCommand(command, out this.BGC, args);
	}

	protected override string ExecuteCommand(string command, out string result, params string[] args)
	{
		// The reply defaults to the command name plus ';', so "purchase" gives "purchase;". Init
		// and getProducts both become "getProducts;".
		result = command + ";";
		string text = command;
		if (text != null)
		{
			int index;
			if (IabNullPlugin.commandIndices == null)
			{
				IabNullPlugin.commandIndices = new Dictionary<string, int>(2)
				{
					{
						IabPlugin.METHOD_INIT,
						0
					},
					{
						IabPlugin.METHOD_GETPRODUCTS,
						0
					}
				};
			}
			if (IabNullPlugin.commandIndices.TryGetValue(text, out index))
			{
				if (index == 0)
				{
					result = "getProducts;";
				}
			}
		}
		return result;
	}
}
