namespace Testing
{
	/// <summary>The calls IabManager makes on its store plugin.</summary>
	public interface IBillingPlugin
	{
		void Initialize(IBillingListener listener);

		void Refresh();

		void Resume();

		void Consume(string product);

		void SetKey(string key);

		void Reset();

		void Send(string name, string value);

		void Close();
	}
}
