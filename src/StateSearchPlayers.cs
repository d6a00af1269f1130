using UnityEngine;
using System.Linq;
using Magic.Gui.Unity.Controls;

/// <summary>
/// State search players.
/// 
/// This State is used to display a number of players corresponding to a nickname pattern in a result
/// canvas. Upon pressing any of the result buttons, this state will be left.
/// 
/// The players can be obtained from SelectedPlayer (Read Only)
/// 
/// </summary>
public class StateSearchPlayers : State
{
	/// <summary>
	/// Gets or sets the pattern.
	/// </summary>
	/// <value>The pattern.</value>
	public string Pattern;

	/// <summary>
	/// Gets or sets the selected player.
	/// </summary>
	/// <value>The selected player.</value>
	public Game2.PlayerSearchCommand.PlayerEntry SelectedPlayer;

	/// <summary>
	/// The back button.
	/// </summary>
	public Magic.Gui.Unity.Controls.Button ButtonBack;
	
	/// <summary>
	/// The result canvas, containing a number of buttons for player selection.
	/// </summary>
	public Magic.Gui.Unity.Controls.Canvas CanvasResult;

	//Previous search - to match against in order not to include results from a previous search
	public System.Collections.Generic.List<string> ExistingNicks = new System.Collections.Generic.List<string>();
	
	public override void OnStateResult (ControlNode o)
	{
		base.OnStateResult (o);
		
		//Get search results
		StateNetworkTransfer state = o as StateNetworkTransfer;
		// On an error or a missing search command the state just closes with no selection.
		if(state != null && !state.HadError)
		{
			Game2.PlayerSearchCommand value = state.FindCommand<Game2.PlayerSearchCommand>();
			if(value != null && !value.e())
			{
				if(value.aRX != null)
				{
					//Remove own user name from result - prevents players from adding their own profile
					Game2.PlayerSearchCommand.PlayerEntry toRemove = value.aRX.Find(ShallBeFilteredOut);
					if(toRemove != null)
					{
						value.aRX.Remove(toRemove);
					}
					//Filter out nicknames that are already known
					for(int i=value.aRX.Count-1; i>=0; --i)
					{
						Game2.PlayerSearchCommand.PlayerEntry user = value.aRX[i];
						string alreadyExistingAsFriend = ExistingNicks.Find(delegate(string p) {
							return p.Equals(user.aRY, System.StringComparison.CurrentCultureIgnoreCase);
						});
						if(!string.IsNullOrEmpty(alreadyExistingAsFriend)) {
							value.aRX.Remove(user); //Remove search result - as this user is already a friend
						}
					}
					// An empty result opens an error state and keeps this state open.
					if(value.aRX.Count == 0)
					{
						aK<StateError>().Text.A(global::Client.Localizer.C("StateSearchPlayers.NotFound"));
						return;
					}
					// A single result is selected without showing any list.
					if(value.aRX.Count == 1) {
						SelectedPlayer = value.aRX[0];
					} else {
						//CreateResultCanvas with dynamic button entities for every entry in the result list
						CreateResultCanvas(value.aRX);
						return;
					}
				}
			}
		}
		b();
	}

	public override void OnExit ()
	{
		Pattern = string.Empty;
		ExistingNicks.Clear ();
		State.ar<MenuBarManager>().UnregisterState(this);
		base.OnExit ();
	}

	public override void OnEnter ()
	{
		base.OnEnter ();
		IsModal = true;
		State.ar<MenuBarManager>().RegisterState(this);
		SelectedPlayer = null;

		// Patterns shorter than three characters are rejected without sending a request.
		if(!string.IsNullOrEmpty(Pattern) && Pattern.Length >= 3)
		{
			Game2.PlayerSearchCommand command = new Game2.PlayerSearchCommand(this, Pattern);
			State.ar<StateNetworkTransfer>().AddCommand(command);
			d(State.ar<StateNetworkTransfer>());
		}
		else
		{
			aK<StateError>().Text.A(global::Client.Localizer.C("StateSearchPlayers.TooShortPattern"));
		}
	}

	private void CreateResultCanvas(System.Collections.Generic.List<Game2.PlayerSearchCommand.PlayerEntry> players)
	{
		//Create state UI - Read in Trigger Specific UI - Append Trigger Events
		base.A((global::Client.GuiLayout)Magic.Gui.Unity.Reader.GuiReader.A(this, "StateSearchPlayers", null));
		ButtonBack.OnAction = delegate(Magic.Gui.Unity.Controls.Button obj) {
			b();
		};

		System.Collections.Generic.List<Magic.Gui.Unity.Controls.Button> buttonSearchResults = CanvasResult.GetAllControlsByType<Magic.Gui.Unity.Controls.Button>().ToList ();
		//Number of possible actual results
		for (int resultItemIndex=0; resultItemIndex<buttonSearchResults.Count; resultItemIndex++) {
			// A copy per iteration gives each button handler its own index.
			int currentPlayerIndex = resultItemIndex;
			//Players and buttons available to display results
			if(currentPlayerIndex < players.Count)
			{
				buttonSearchResults[currentPlayerIndex].Visible = true;
				buttonSearchResults[currentPlayerIndex].A(players[currentPlayerIndex].aRY);
				buttonSearchResults[currentPlayerIndex].OnAction = delegate(Magic.Gui.Unity.Controls.Button obj) {
					SelectedPlayer = players[currentPlayerIndex];
					b();
				};
				
			}
			else
			{
				buttonSearchResults[resultItemIndex].Visible = false;
			}
		}
	}
	
	/// <summary>
	/// For filtering out the own player from search results
	/// </summary>
	/// <param name="o">the found player</param>
	/// <returns>true if and only if the found player carries the own nickname</returns>
	static bool ShallBeFilteredOut (Game2.PlayerSearchCommand.PlayerEntry o)
	{		
		//the own user should never be listed as possible friend of his/her own (prevents server error when trying to add own user as friend)
		return o.aRY == State.ar<ProfileManager>().CurrentProfile.Player.Nickname;
	}
}
