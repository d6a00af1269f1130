/// <summary>
/// Values the game takes from its arguments (ApplicationArguments.GetValue): a command-line
/// parameter "-NAME value", else the selected package's build constant with the key's name.
/// </summary>
public enum GameArgumentKey
{
	/// <summary>The base URL of the wallet (store purchase) server.</summary>
	WALLET_URL
}
