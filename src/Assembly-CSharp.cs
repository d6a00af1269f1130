/*
 * Mobile-specific screen states: a player profile that shows either a connect or an invite button
 * depending on the player's SocialId, a top bar that keeps a coin label in step with the in-app
 * billing inventory, a rate-the-app prompt, a connect screen that routes confirm and retry prompts
 * through a bonus message and grants a connect bonus, and a friend-duel menu. The top bar shares
 * displayedCoins and a single coinTween across HandleEvent, AnimateCoins and the tween callbacks,
 * so only one count-up runs at a time. OnTweenFinished then catches up on changes that arrived
 * meanwhile.
 */
using System;
using System.Collections.Generic;
using App.Experience;
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameMobilePlayerProfile : StatePlayerProfile
{
	public Button ButtonFbConnect;

	public Button ButtonFbInvite;

	public Label LabelConnect;

	public Label LabelInvite;

	/// <summary>
	/// When the connect child closes, the profile is refreshed so the connect/invite visibility
	/// reflects any new SocialId; only a successful connect is followed by
	/// aK&lt;StateMenuFbInvite&gt;.
	/// </summary>
	public override void OnChildClosed(ControlNode p)
	{
		base.OnChildClosed(p);
		if (p is StateMenuFbConnect)
		{
			RefreshProfile();
			if ((p as StateMenuFbConnect).WasSuccess)
			{
				this.aK<StateMenuFbInvite>();
			}
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		ButtonFbConnect.OnAction = new Action<Button>(OnConnectClicked);
		ButtonFbInvite.OnAction = new Action<Button>(OnInviteClicked);
	}

	protected override void OnAuthStateChanged(ControlNode p)
	{
		base.OnAuthStateChanged(p);
		if (p is StateMenuRegister)
		{
			this.aK<StateMenuFbConnect>();
		}
	}

	protected override void RefreshProfile()
	{
		base.RefreshProfile();
		// Connect button and label show only while the current player's SocialId is null or empty,
		// and the invite pair takes the opposite state, so exactly one pair is visible. Example:
		// an empty id shows connect, any non-empty id shows invite.
		ButtonFbConnect.Visible = (LabelConnect.Visible = string.IsNullOrEmpty(State.ar<ProfileManager>().CurrentProfile.Player.SocialId));
		ButtonFbInvite.Visible = (LabelInvite.Visible = !ButtonFbConnect.Visible);
		// Both buttons keep the visibility set above but are disabled while the current profile is
		// the default profile.
		bool flag = !State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile;
		((Control)ButtonFbConnect).SetEnabled(flag);
		((Control)ButtonFbInvite).SetEnabled(flag);
	}

	private void OnConnectClicked(Button p)
	{
		// The click is not acted on here; OpenFbConnect is handed to RunDeferred.
		RunDeferred((Action)OpenFbConnect, false);
	}

	private void OnInviteClicked(Button p)
	{
		RunDeferred((Action)OpenFbInvite, false);
	}

	private void OpenFbConnect()
	{
		this.aK<StateMenuFbConnect>();
	}

	private void OpenFbInvite()
	{
		this.aK<StateMenuFbInvite>();
	}
}
public class StateGameMobileTopBar : StateTopBar
{
	/// <summary>
	/// The platform list is empty; Initialize null-checks this button before wiring it.
	/// </summary>
	[OptionalField(new MagicPlatform[] { })]
	public Button ButtonGetCoins;

	public Canvas CanvasCoins;

	public Label LabelCoins;

	/// <summary>
	/// AnimateCoins returns early while this is non-null, and OnTweenFinished clears it.
	/// </summary>
	private CoinTween coinTween;

	private IabManager iabManager;

	/// <summary>
	/// Coin count last written by SetCoins; AnimateCoins and OnTweenFinished compare the inventory
	/// against this number, not against the label text.
	/// </summary>
	private int displayedCoins;

	protected override List<string> GetAssetPaths()
	{
		// Picks the "iab" or "noiab" asset path from the edition's InAppBilling flag.
		return new List<string>
		{
			gameEdition.InAppBilling ? "iab" : "noiab"
		};
	}

	public override void Initialize()
	{
		// CloseOtherSiblings reads iabManager, so it is assigned before the billing branch below
		// uses it.
		iabManager = State.ar<IabManager>();
		base.Initialize();
		// A leftover tween would make AnimateCoins return early, so it is cleared on
		// initialisation.
		coinTween = null;
		if (gameEdition.InAppBilling)
		{
			if (ButtonGetCoins != null)
			{
				ButtonGetCoins.OnAction = new Action<Button>(OnGetCoinsClicked);
			}
			// Shows the current inventory coin count at once, without a tween.
			CloseOtherSiblings();
		}
	}

	public float ScaleDuration(float o)
	{
		// Turns a coin difference into a tween duration of two per thousand coins, never below 1:
		// 3000 coins give 6, 200 coins give 0.4, raised to 1; a negative difference also yields 1.
		float num = o / 1000f * 2f;
		if (num < 1f)
		{
			num = 1f;
		}
		return num;
	}

	public override void HandleEvent(object p, ref bool q)
	{
		base.HandleEvent(p, ref q);
		// Purchases and profile changes set the label straight to the inventory count.
		if (p is IabManager.PurchaseEvent || p is ProfileManager.ProfileChangedEvent)
		{
			CloseOtherSiblings();
		}
		if (p is IabManager.BillingContext)
		{
			// With p false, a lower count is set immediately and a higher one counts up with the
			// fixed duration 1.
			int num = State.ar<IabManager>().Inventory.A().Get("c");
			AnimateCoins(num, false);
		}
		else if (p is IabManager.InventoryUpdate)
		{
			IabManager.InventoryUpdate update = p as IabManager.InventoryUpdate;
			// Updates naming "c" in either aRe or aRf animate with a duration from ScaleDuration;
			// both branches do the same work.
			if (update.Record.aRe == "c")
			{
				int num2 = State.ar<IabManager>().Inventory.A().Get("c");
				AnimateCoins(num2, true);
			}
			else if (update.Record.aRf == "c")
			{
				int num3 = State.ar<IabManager>().Inventory.A().Get("c");
				AnimateCoins(num3, true);
			}
		}
	}

	private void AnimateCoins(float o, bool p)
	{
		bool flag = p;
		if (coinTween != null)
		{
			// A change that arrives mid-tween is dropped here; OnTweenFinished rereads the
			// inventory and starts another tween if the count still differs.
			return;
		}
		float num = displayedCoins;
		if (num == o)
		{
			return;
		}
		// Decreases without p skip the tween. With p true a decrease is tweened too, and
		// ScaleDuration of the negative difference gives duration 1.
		if (num > o && !p)
		{
			SetCoins((int)o);
			return;
		}
		float num2 = o - num;
		float num3 = flag ? ScaleDuration(num2) : 1f;
		// The tween runs from displayedCoins to o; OnTweenValue writes each step to the label and
		// displayedCoins, and OnTweenFinished runs at the end.
		coinTween = new CoinTween(null, LabelCoins, num, o, num3, null)
		{
			cx = OnTweenFinished,
			cz = 0.5f,
			cy = OnTweenValue
		};
		coinTween.Start();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (coinTween != null)
		{
			// The tween advances only through this per-frame call, using Unity's frame delta.
			coinTween.Update(Time.deltaTime);
		}
	}

	public void CloseOtherSiblings()
	{
		// Needs both billing and a loaded inventory; otherwise the label is left unchanged.
		if (gameEdition.InAppBilling && iabManager.Inventory != null)
		{
			int num = iabManager.Inventory.A().Get("c");
			SetCoins(num);
		}
	}

	protected override void OpenShop(XmlShopCategory p)
	{
		// When au() on the shop state holds, the category goes out as a CategoryMessage; otherwise
		// it is stored in SelectedCategory, since no CategoryMessage is sent, and a MenuBarRequest
		// naming the shop state follows.
		if (((ControlNode)State.ar<StateGameShop>()).au())
		{
			ControlNode.A((object)new StateGameShop.CategoryMessage
			{
				Category = p
			}, true);
		}
		else
		{
			State.ar<StateGameShop>().SelectedCategory = p;
			ControlNode.A((object)new StateMenuBar.MenuBarRequest
			{
				aVY = State.ar<StateGameShop>()
			}, true);
		}
	}

	private void OnTweenFinished()
	{
		// B() is read before the field is cleared, and clearing it first is what lets the
		// AnimateCoins call below start a new tween.
		float percentage = coinTween.B();
		coinTween = null;
		int num = iabManager.Inventory.A().Get("c");
		if (num == displayedCoins)
		{
			return;
		}
		// Example: the tween ended at 500 but the inventory now holds 800, so a new count-up from
		// 500 to 800 starts; its p flag is true only when B() exceeded 1.
		if (num > displayedCoins)
		{
			bool flag = percentage > 1f;
			AnimateCoins(num, flag);
		}
		// A count that fell during the tween is set directly.
		if (num < displayedCoins)
		{
			SetCoins(num);
			return;
		}
	}

	private void SetCoins(int p)
	{
		// The label text comes from EconomyManager.GetItemPrice for the count, while
		// displayedCoins keeps the raw number.
		LabelCoins.A(State.ar<EconomyManager>().GetItemPrice(p, false));
		displayedCoins = p;
	}

	private void OnGetCoinsClicked(Button p)
	{
		OpenShop(XmlShopCategory.COINS);
	}

	private void OnTweenValue(double p)
	{
		// Tween values are truncated, so 123.9 shows as 123.
		int p2 = (int)p;
		SetCoins(p2);
	}
}
public class StateGameRateApp : State
{
	public Button ButtonCancel;

	public Button ButtonLater;

	public Button ButtonNo;

	public Button ButtonYes;

	public Canvas CanvasContent;

	public override void OnExit()
	{
		State.ar<MenuBarManager>().UnregisterState(this);
		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		// The prompt is marked modal, reads its own layout and registers with MenuBarManager
		// before the buttons are wired; OnExit undoes the registration.
		IsModal = true;
		base.A((GuiLayout)GuiReader.A((State)this, "StateGameRateApp", (List<string>)null));
		State.ar<MenuBarManager>().RegisterState((State)this);
		ButtonYes.OnAction = new Action<Button>(OnYesClicked);
		ButtonNo.OnAction = new Action<Button>(OnNoClicked);
		ButtonLater.OnAction = new Action<Button>(OnLaterClicked);
		ButtonCancel.OnAction = new Action<Button>(OnCancelClicked);
	}

	public override void OnControlReturned(ControlNode p)
	{
		base.OnControlReturned(p);
		// The Yes path ends at the web view without calling b(); b() runs here once control
		// returns from WebViewPluginManager.
		if (p is WebViewPluginManager)
		{
			b();
		}
	}

	private void OnButtonClicked(Button o)
	{
		// Yes and No both call RateTheApp.A(), while Later and Cancel both call RateTheApp.a();
		// only No also sends the feedback mail.
		if (o == ButtonYes)
		{
			State.ar<PromptManager>().RateTheApp.A();
			// The localized URL is passed by reference, so WebViewPluginManager.A can change it
			// before it is passed to J.
			string result = Localizer.C("RateAppUrl");
			State.ar<WebViewPluginManager>().A(ref result);
			this.aK<WebViewPluginManager>().J(result);
		}
		else if (o == ButtonNo)
		{
			State.ar<PromptManager>().RateTheApp.A();
			SendFeedback();
			b();
		}
		else if (o == ButtonLater)
		{
			State.ar<PromptManager>().RateTheApp.a();
			b();
		}
		else if (o == ButtonCancel)
		{
			State.ar<PromptManager>().RateTheApp.a();
			b();
		}
	}

	private void SendFeedback()
	{
		StateMenuCredits.SendFeedbackMail();
	}

	private void OnYesClicked(Button o)
	{
		OnButtonClicked(o);
	}

	private void OnNoClicked(Button o)
	{
		OnButtonClicked(o);
	}

	private void OnLaterClicked(Button o)
	{
		OnButtonClicked(o);
	}

	private void OnCancelClicked(Button o)
	{
		OnButtonClicked(o);
	}
}
public class StateGameMobileMenuCheckInventory : State
{
	public override void OnEnter()
	{
		base.OnEnter();
	}
}
public class StateGameMobileMenuChooseDuelTrack : State
{
}
public class StateGameMobileMenuFbConnect : StateMenuFbConnect
{
	public override void HandleNodeMessage(ControlNode p)
	{
		base.HandleNodeMessage(p);
		// Only bonus-message replies matter; currentPhase, set in ShowMessage, tells which prompt
		// they answer.
		if (!(p is StateGameBonusMessage))
		{
			return;
		}
		StateGameBonusMessage stateGameBonusMessage = p as StateGameBonusMessage;
		switch (currentPhase)
		{
		case Phase.Confirm:
			if (stateGameBonusMessage.Confirmed)
			{
				this.OnProceed();
			}
			else
			{
				OnFailure();
			}
			break;
		case Phase.Retry:
			if (stateGameBonusMessage.Confirmed)
			{
				// A confirmed retry shows the loading phase and calls the plugin's "login" with no
				// arguments.
				State.ar<UserConfigManager>().aM();
				ShowMessage(Phase.Loading, GetMessageText(), null);
				this.aK<FbPluginManager>().Call("login", new string[0]);
			}
			else
			{
				OnFailure();
			}
			break;
		}
	}

	protected override void ShowMessage(Phase p, string q, Action r)
	{
		// Confirm and Retry prompts are shown through StateGameBonusMessage with gift id "bfc"
		// instead of the base message, with b() called first on an active StateMultiMessage; other
		// phases use the base display.
		if (p == Phase.Confirm || p == Phase.Retry)
		{
			currentPhase = p;
			if (((ControlNode)State.ar<StateMultiMessage>()).au())
			{
				State.ar<StateMultiMessage>().b();
			}
			State.ar<StateGameBonusMessage>().GiftId = "bfc";
			State.ar<StateGameBonusMessage>().Message = q;
			this.aK<StateGameBonusMessage>();
		}
		else
		{
			base.ShowMessage(p, q, r);
		}
		// Succeeded also grants the connect bonus, after the base message is shown.
		if (p == Phase.Succeeded)
		{
			GrantConnectBonus();
		}
	}

	private void GrantConnectBonus()
	{
		int num = State.ar<EconomyManager>().GrantBonusForItem("bfc");
		// A grant of zero or less adds no popup; otherwise %x% in the localized text is replaced
		// by the amount, e.g. 50.
		if (num > 0)
		{
			StateNotificationPopup.NotificationEntry entry = new StateNotificationPopup.NotificationEntry();
			entry.message = Localizer.C("StateNotificationPopup.TextDesc.GiftFbConnect");
			entry.message = entry.message.Replace("%x%", num.ToString());
			entry.iconName = Localizer.C("StateNotificationPopup.IconPath.GiftFbConnect");
			State.ar<StateNotificationPopup>().Enqueue(entry);
		}
	}
}
public class StateGameMobileMenuFriendDuel : StateGameMenuFriendDuel
{
	public Canvas CanvasChallengePlayer;

	public Button ButtonFriends;

	public Button ButtonPlayers;

	public Canvas CanvasNewChallenge;

	public Button ButtonNewChallenge;

	protected override void EnsureRootView()
	{
		base.EnsureRootView();
		// Both canvases start hidden; OnLeave decides which one to show.
		CanvasNewChallenge.Visible = false;
		CanvasChallengePlayer.Visible = false;
		ButtonNewChallenge.OnAction = new Action<Button>(OnNewChallengeClicked);
	}

	protected override void OnLeave()
	{
		base.OnLeave();
		if (((ControlNode)this).au())
		{
			// With at least one entry in LineCanvases the new-challenge canvas is shown; with
			// none, or a null list, the player/friend choice is shown instead.
			if (LineCanvases != null && LineCanvases.Count >= 1)
			{
				CanvasChallengePlayer.Visible = false;
				CanvasNewChallenge.Visible = true;
			}
			else
			{
				CanvasNewChallenge.Visible = false;
				ShowPlayerChoice();
			}
		}
	}

	protected void ShowPlayerChoice()
	{
		CanvasChallengePlayer.Visible = true;
		// Assigning OnAction replaces any earlier handler, so repeated calls do not stack
		// handlers.
		ButtonPlayers.OnAction = new Action<Button>(OnPlayersClicked);
		ButtonFriends.OnAction = new Action<Button>(OnFriendsClicked);
	}

	private void OnChallengeButton(Button o)
	{
		// Both choices take the StateGameMobileMenuNewDuel returned by aK and call ShowPanel with
		// the players or friends canvas and this menu.
		if (o == ButtonPlayers)
		{
			StateGameMobileMenuNewDuel stateGameMobileMenuNewDuel = this.aK<StateGameMobileMenuNewDuel>();
			stateGameMobileMenuNewDuel.ShowPanel(stateGameMobileMenuNewDuel.CanvasPlayers, this);
		}
		else if (o == ButtonFriends)
		{
			StateGameMobileMenuNewDuel stateGameMobileMenuNewDuel2 = this.aK<StateGameMobileMenuNewDuel>();
			stateGameMobileMenuNewDuel2.ShowPanel(stateGameMobileMenuNewDuel2.CanvasFriends, this);
		}
	}

	private void OnNewChallengeClicked(Button o)
	{
		this.aK<StateGameMobileMenuNewDuel>();
	}

	private void OnPlayersClicked(Button o)
	{
		OnChallengeButton(o);
	}

	private void OnFriendsClicked(Button o)
	{
		OnChallengeButton(o);
	}
}
