namespace Testing
{
	/// <summary>
	/// Receives what a billing plugin's store sends back (IabManager); the fields are the store's
	/// ';'-separated message, its kind first.
	/// </summary>
	public interface IBillingListener
	{
		void OnInitializeResponse(string[] fields);

		void RefreshProducts(string[] fields);

		bool HandlePurchaseResponse(string[] fields);

		void HandleOpenPurchases(string[] fields);

		void HandleRestoredPurchases(string[] fields);

		void HandleErrorResponse(string[] fields);

		/// <summary>The store account name purchases are made for.</summary>
		string am();
	}
}
