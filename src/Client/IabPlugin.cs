using Testing;

namespace Client
{
	/// <summary>
	/// Base of the store plugins. Calls go to the store's native side; its ';'-separated answer
	/// (kind first) is handed to the billing listener (IabManager).
	/// </summary>
	public class IabPlugin : PluginManager, IBillingPlugin
	{
		public const string METHOD_INIT = "init";

		public const string METHOD_GETPRODUCTS = "getProducts";

		public const string METHOD_PURCHASE = "purchase";

		public const string METHOD_CONSUME_PURCHASES = "consumePurchases";

		public const string METHOD_RESTORE = "restore";

		public const string METHOD_TERMINATE = "terminate";

		/// <summary>The listener the store's answers go to.</summary>
		protected IBillingListener BfF { get; set; }

		/// <summary>A delayed answer and the time it is due (simulated network delay).</summary>
		protected string BGC;

		protected float BGb;

		/// <summary>The product being bought.</summary>
		protected string ProductId { get; private set; }

		protected override string GetPluginName()
		{
			return this.GetType().Name;
		}

		/// <summary>"id;type;id;type..." of the products to ask the store about.</summary>
		protected virtual string BuildProductList()
		{
			return string.Empty;
		}

		protected virtual string BuildFbObjectIds()
		{
			return string.Empty;
		}

		public virtual void Attach(IBillingListener listener)
		{
			this.BfF = listener;
		}

		public virtual void Initialize(IBillingListener listener)
		{
			this.BfF = listener;
			this.Execute(IabPlugin.METHOD_INIT, this.BuildProductList());
		}

		public virtual void FetchProductDetails()
		{
			this.Execute(IabPlugin.METHOD_GETPRODUCTS, this.BuildProductList());
		}

		public virtual void SetProductId(string value)
		{
			this.ProductId = value;
		}

		public virtual void Purchase(string id)
		{
			this.SetProductId(id);
			this.Execute(IabPlugin.METHOD_PURCHASE, id);
		}

		/// <summary>
		/// An answer made up in place of the store (the null store): result is the message, the
		/// return value what the call returns.
		/// </summary>
		protected virtual string ExecuteCommand(string command, out string result, params string[] args)
		{
			return this.HandleCommand(command, out result, args);
		}

		/// <summary>By default a made-up answer only echoes the command.</summary>
		protected virtual string HandleCommand(string command, out string result, params string[] args)
		{
			result = command + ";";
			return null;
		}

		/// <summary>
		/// Calls the store, whose answer reaches the game after the call (on a later frame, after the
		/// simulated network delay), as a store's message does.
		/// </summary>
		public override void Execute(string call, params string[] args)
		{
			this.BGb = Logger.J() + Logger.h().GsSimulateNetworkDelay;
			this.BGC = PluginManager.Send(this.GetPluginName(), call, args);
		}

		/// <summary>Hands a delayed answer to Callback once it is due.</summary>
		public override void UpdateOrdered()
		{
			base.UpdateOrdered();
			if (this.BGC != null && Logger.J() >= this.BGb)
			{
				string message = this.BGC;
				this.BGC = null;
				this.Callback(message);
			}
		}

		protected override void Callback(string message)
		{
			base.Callback(message);
			if (this.BfF == null || !this.HasReturnParams())
			{
				return;
			}
			string[] fields = this.ReturnParams.Length > 1 ? this.ReturnParams : new string[] { this.ReturnParams[0], string.Empty };
			switch (fields[0])
			{
			case IabPlugin.METHOD_INIT:
				this.BfF.OnInitializeResponse(fields);
				break;
			case IabPlugin.METHOD_GETPRODUCTS:
				this.BfF.RefreshProducts(fields);
				break;
			case IabPlugin.METHOD_PURCHASE:
				this.BfF.HandlePurchaseResponse(fields);
				break;
			case "openPurchases":
				this.BfF.HandleOpenPurchases(fields);
				break;
			case IabPlugin.METHOD_RESTORE:
				this.BfF.HandleRestoredPurchases(fields);
				break;
			case "error":
				this.BfF.HandleErrorResponse(fields);
				break;
			}
		}

		void IBillingPlugin.Refresh()
		{
			this.Execute("openPurchases");
		}

		void IBillingPlugin.Resume()
		{
			this.Execute("resume");
		}

		void IBillingPlugin.Consume(string product)
		{
			this.Execute(IabPlugin.METHOD_CONSUME_PURCHASES, product);
		}

		/// <summary>The product key StateIab.BuyProduct hands on: the store is asked to sell it.</summary>
		void IBillingPlugin.SetKey(string key)
		{
			this.Purchase(key);
		}

		/// <summary>StateIab.RestorePurchases: the store is asked for the purchases it restores.</summary>
		void IBillingPlugin.Reset()
		{
			this.Execute(IabPlugin.METHOD_RESTORE);
		}

		void IBillingPlugin.Send(string name, string value)
		{
			this.Execute(name, value);
		}

		void IBillingPlugin.Close()
		{
			this.Execute(IabPlugin.METHOD_TERMINATE);
		}
	}
}
