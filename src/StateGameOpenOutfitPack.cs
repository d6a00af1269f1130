/*
 * Opens an outfit pack the player owns and shows what it gave. Open detaches the shared top bar,
 * loads the layout and wires the buttons; SetSelectedItem must run first, because Open reads the
 * pack's Id. OnLateEnable consumes one pack, draws random unowned items that carry an "avatar"
 * parameter (coins fill any shortfall), transfers them into the inventory and builds swipeable
 * reward pages before laying them out. Open More repeats that step while packs remain, Buy goes to
 * the purchase screen, and RestoreTopBar hands the top bar back to its earlier parent.
 */
using System;
using System.Collections.Generic;
using Log = Client.Logger;
using Client;
using Game2;
using BuildConfiguration;
using K;
using App.Ui;
using App.Experience;
using UnityEngine;
using Object = UnityEngine.Object;
using System.Runtime.CompilerServices;
using System.Linq;
using Gui = Magic.Gui.Unity;

public class StateGameOpenOutfitPack : StateGameMenuBar
{
    public class ItemHolder
    {
        public XmlInAppItem Item;
    }

    protected EconomyManager Economy;

    protected IabManager Billing;

    /// <summary>
    /// The pack being opened; Open, RefreshPackState and GrantRewards all read its Id, and
    /// ClearPages resets it to null.
    /// </summary>
    private XmlInAppItem selectedItem;

    /// <summary>
    /// One entry per built slide; BuildRewardPages replaces the whole list, removing the old
    /// canvases first.
    /// </summary>
    private List<StateGameLevelUp.RewardPage> pages;

    /// <summary>
    /// Parent the top bar had before Open took it, kept so RestoreTopBar can give it back; null
    /// when the top bar was not taken.
    /// </summary>
    private State topBarParent;

    /// <summary>
    /// Enabled state of the top bar's avatar button at Open, restored in RestoreTopBar.
    /// </summary>
    private bool avatarButtonVisible;

    /// <summary>
    /// Created in OnLateEnable only when null, so ClearPages setting it to null forces a fresh
    /// controller next time.
    /// </summary>
    private SwipeController swipe;

    public Magic.Gui.Unity.Controls.Button ButtonOk;
    public Magic.Gui.Unity.Controls.Button ButtonOpenMore;
    public Magic.Gui.Unity.Controls.Button ButtonBuy;

    public Magic.Gui.Unity.Controls.Canvas CanvasMain;
    public Magic.Gui.Unity.Controls.Canvas CanvasDots;
    public Magic.Gui.Unity.Controls.Canvas CanvasGetMore;
    public Magic.Gui.Unity.Controls.Canvas CanvasPage;
    public Magic.Gui.Unity.Controls.Canvas CanvasSwipe;
    public Magic.Gui.Unity.Controls.Canvas CanvasSwipeContent;

    public Magic.Gui.Unity.Controls.Image ImageDots;

    public Magic.Gui.Unity.Controls.Label LabelHeadline;
    public Magic.Gui.Unity.Controls.Label LabelCoinValue;

    public Magic.Gui.Unity.Controls.Text Text;

    public StateGameOpenOutfitPack()
    {
    }

    protected override void LayoutSwipe()
    {
        base.LayoutSwipe();
        if(this.swipe == null)
        {
            return;
        }

        // Places the slides side by side: slide i starts at i times the slide width, so with a
        // width of 400 the third slide sits at 800.
        for(int i = 0; i < this.pages.Count; i++)
        {
            StateGameLevelUp.RewardPage item = this.pages[i];
            item.Canvas.C((item.Canvas.LocalRect.width * ((float) i)));
        }

        CanvasSwipe.Visible = true;
        // The dots image shows only a UV fraction of its width; half the unused part shifts the
        // strip so the visible dots are centred. Width 200 with UV width 0.3 gives 200 × 0.7 × 0.5
        // = 70.
        float unusedDotWidthHalf = ImageDots.LocalRect.width * (1 - ImageDots.UvRect.width) * 0.5f;
        CanvasDots.C((((CanvasSwipe.LocalRect.center.x - (CanvasDots.LocalRect.width * 0.5f)) + unusedDotWidthHalf)));
        // A single page needs no page indicator.
        CanvasDots.Visible = pages.Count > 1;
        this.swipe.A();
        this.swipe.a(0);
    }

    public override void OnBuyResult(ControlNode anControlNode)
    {
        base.OnBuyResult(anControlNode);
        // Only a successful purchase from the buy screen changes the pack count, so only that
        // refreshes the buttons.
        if(anControlNode is StateGameBuyVirtualItem)
        {
            StateGameBuyVirtualItem dk = anControlNode as StateGameBuyVirtualItem;
            if(dk.Success)
            {
                RefreshPackState();
            }
        }
    }

    public override void RestoreTopBar()
    {
        State.ar<MenuBarManager>().UnregisterState(this);

        if(topBarParent != null)
        {
            // Hands the top bar back only when Open actually took it from a parent.
            topBarParent.d(State.ar<StateTopBar>());
            State.ar<StateTopBar>().ButtonAvatar.SetEnabled((bool) avatarButtonVisible);
        }

        base.RestoreTopBar();
    }

    public override void Open()
    {
        base.Open();

        IsModal = true;

        State.ar<MenuBarManager>().RegisterState(this);

        // Reset so a top bar that is not taken this time is never returned to a stale parent.
        topBarParent = null;
        if(State.ar<StateTopBar>().au())
        {
            topBarParent = State.ar<StateTopBar>().Parent as State;
            avatarButtonVisible = State.ar<StateTopBar>().ButtonAvatar.IsEnabled;
            State.ar<StateTopBar>().b();
        }

        Economy = State.ar<EconomyManager>();
        Billing = State.ar<IabManager>();

        A(Magic.Gui.Unity.Reader.GuiReader.A(this, "StateGameOpenOutfitPack"));

        // Each layout change re-runs LayoutSwipe, so the slides and dots follow the new sizes.
        RootControl.LayoutChanged = this.LayoutSwipe;

        ArticleText item = new ArticleText(selectedItem);
        LabelHeadline.A(item.Title());

        string text = (Localizer.C(Text.TextKey));

        // The localized text may hold "%item%", which is replaced by the pack's title.
        text = text.Replace("%item%", item.Title());

        Text.A(text);

        ButtonOk.OnAction = this.OnOkClicked;
        // Kept hidden here; RefreshPackState decides its visibility from the pack count.
        ButtonOpenMore.Visible = false;
        ButtonOpenMore.OnAction = this.OnOpenMoreClicked;
        ButtonBuy.OnAction = this.OnBuyClicked;
        CanvasMain.Visible = false;
        CanvasSwipe.Visible = false;
        CanvasPage.Visible = false;
        CanvasDots.Visible = false;
        // Needs selectedItem set, as it reads its Id.
        this.RefreshPackState();
    }

    protected override void OnLateEnable()
    {
        base.OnLateEnable();

        CanvasMain.Visible = true;
        // Opens one pack as soon as the screen is enabled, which builds the pages that the dot
        // sizing and LayoutSwipe below iterate.
        this.PurchaseSelected();
        if(this.swipe == null)
        {
            this.swipe = new SwipeController(CanvasSwipe, global::i.AppServices.iB.aYi, SwipeController.SwipeMode.Paged);
            this.swipe.axs = false;
        }

        Rect unusedDotRect = ImageDots.UvRect;
        // One tenth of the strip per page, capped at the full width: 3 pages give 0.3, and 10 or
        // more give 1.
        unusedDotRect.width = Mathf.Clamp01(this.pages.Count * 0.1f);
        ImageDots.A(unusedDotRect);
        LayoutSwipe();
    }

    public override void ClearPages()
    {
        selectedItem = null;

        if(this.pages != null && this.pages.Count > 0)
        {
            foreach (var slide in this.pages)
            {
                slide.Canvas.Remove();
            }
        }

        // Dropped so the next OnLateEnable builds a controller for the new slides.
        this.swipe = null;

        base.ClearPages();
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
        // The swipe is only driven while no modal state blocks this one and the content is shown.
        if(!IsDisabledByModalState && this.swipe != null && CanvasContent != null && CanvasContent.Visible)
        {
            this.swipe.Update();
        }
    }

    [SpecialName]
    public void SetSelectedItem(XmlInAppItem anXmlInAppItem)
    {
        selectedItem = anXmlInAppItem;
    }

    /// <summary>
    /// Hands the pack to the purchase screen; nothing happens without a selected pack.
    /// </summary>
    protected void OpenBuyScreen()
    {
        if (selectedItem != null)
        {
            State.ar<StateGameBuyVirtualItem>().Item = selectedItem;
            this.aK<StateGameBuyVirtualItem>();
        }
    }

    protected void RefreshIfOwned()
    {
        // Opens another pack only while the inventory still holds one, then lays out the rebuilt
        // pages.
        if(selectedItem != null && Billing.Inventory.GetItems().Get(selectedItem.Id) > 0)
        {
            this.PurchaseSelected();
            if(this.swipe != null)
            {
                this.swipe.C();
            }
            this.LayoutSwipe();
        }
    }


    protected void PurchaseSelected()
    {
        // Only items the economy reports as outfit packs are opened.
        if(selectedItem != null &&  Economy.IsOutfitPackArticle(selectedItem))
        {
            if (Billing.Inventory.ConsumeItem(selectedItem.Id, 1))
            {
                // The pack's "items" parameter, passed through Log.A, sets how many rewards are
                // drawn.
                GrantRewards(Log.A(selectedItem.Parameters["items"], 0, 10));
                RefreshPackState();

                // A bonus payload labelled with the pack's Id is passed to ControlNode.A after
                // each opened pack.
                EconomyManager.BonusPayload freeBundle = new EconomyManager.BonusPayload() { Label = selectedItem.Id };
                ControlNode.A(freeBundle, true);
            }
            else
            {
                // Consuming failed, so the pages and the selection are cleared.
                this.ClearPages();
            }
        }
    }

    protected void GrantRewards(int aQuantity)
    {
        InAppInventory inventory = Billing.Inventory;
        // Candidates are configured items carrying an "avatar" parameter that the player does not
        // own yet.
        List<XmlInAppItem> allUnlocks = AppConfigStore.GetSection<XmlInAppBilling>().GetItems().FindAll(it => it.HasParameter("avatar"));
        allUnlocks.RemoveAll(it => inventory.HasItem(it.Id));
        // Duplicate Ids in the config are reduced to their first entry, so no item can be drawn
        // twice.
        List<XmlInAppItem> possibilities = allUnlocks.GroupBy(it => it.Id).Select(it => it.First()).ToList();
        List<XmlItemRef> givenItems = new List<XmlItemRef>();
        int amountItemsCanBeGiven = Mathf.Min(possibilities.Count, aQuantity);

        for (int i = 0; i < amountItemsCanBeGiven; i++)
        {
            // Each draw removes the chosen item, so a pack never repeats a reward.
            int index = UnityEngine.Random.Range(0, possibilities.Count);
            var randomItem = possibilities[index];

            givenItems.Add(new XmlItemRef(randomItem));

            possibilities.RemoveAt(index);
        }

        if (amountItemsCanBeGiven < aQuantity)
        {
            // Not enough items available, fill up reward with coins.
            int coinsToGive = aQuantity - amountItemsCanBeGiven;
            // Coin entries split the pack's price by the full reward count, using integer
            // division. Price 500 and 5 rewards with only 3 candidates give 2 coin entries of 100
            // each.
            int coinProfit = Economy.GetItemPrice(selectedItem.Id).ca;
            int singleCoinQuantity = Mathf.FloorToInt(coinProfit/aQuantity);
            for (int i = 0; i < coinsToGive; i++)
            {
                var item = new XmlItemRef();
                item.Id = "c";
                item.Quantity = singleCoinQuantity;
                givenItems.Add(item);
            }
        }

        foreach (XmlItemRef item in givenItems)
        {
            Log.A(LogCat.GAMEPLAY, "Got reward: " + item.Item.Id + " quantity: " + item.Quantity);
            // A non-consumable the player already owns is not transferred again.
            if (item.Item.Type == XmlInAppArticle.ArticleTypes.NonConsumable && inventory.HasItem((string)item.Id))
            {
                Log.A(LogCat.GAMEPLAY, "already got nonConsumable reward '" + item.Id + "', skipping");
                continue;
            }
            // Rewards move from the pack's Id into the inventory.
            inventory.TransferItem(selectedItem.Id, 0, item.Id, item.Quantity, false);
        }

        // We need to make sure the bundles are stored persistent so the avatar bundle is available to the dress up state
        if (givenItems.Count > 0)
        {
            inventory.Save();
        }

        // Pages are built even from an empty list, which leaves no slides.
        BuildRewardPages(givenItems);
    }

    /// <summary>
    /// Fills copies of the CanvasPage template with reward slots and collects them into swipeable
    /// pages.
    /// </summary>
    protected void BuildRewardPages(List<XmlItemRef> aItemList)
    {
        if(this.pages != null && this.pages.Count > 0)
        {
            foreach (var slide in this.pages)
            {
                slide.Canvas.Remove();
            }
        }

        this.pages = new List<StateGameLevelUp.RewardPage>();

        // The template's CanvasReward slots decide how many rewards fit on one page.
        int numAvailable = CanvasPage.FindAll<Magic.Gui.Unity.Controls.Canvas>("CanvasReward").Count;
        // Five rewards with three slots per page need two pages.
        int numNeeded = Mathf.CeilToInt(aItemList.Count / (float)numAvailable);
        for(int i = 0; i < numNeeded; i++)
        {
            Magic.Gui.Unity.Controls.Canvas slide = CanvasPage.b(true);
            CanvasSwipeContent.AddChild(slide);
            slide.Visible = true;
            slide.a("Content" + i);
            // Rewards left for this page, capped at the slot count: page 1 of the example above
            // gets min(3, 5 − 3) = 2.
            int slidesLeft = Math.Min(numAvailable, (aItemList.Count - (i * numAvailable)));
            List<Magic.Gui.Unity.Controls.Canvas> canvasList = slide.FindAll<Magic.Gui.Unity.Controls.Canvas>("CanvasReward");
            int infoIndex = 0;
            // A lone reward goes into the second slot instead of the first.
            if(aItemList.Count == 1)
            {
                infoIndex = 1;
            }
            List<StateGameLevelUp.RewardEntry> rewards = new List<StateGameLevelUp.RewardEntry>();
            for(int j = 0; j < slidesLeft; j++)
            {
                int index = (i * numAvailable) + j;
                XmlItemRef rewardRef = aItemList[index];
                // The used slot is removed below, so the same index always picks the next free
                // slot.
                Magic.Gui.Unity.Controls.Canvas infoNode = canvasList[infoIndex];
                var reward = new StateGameLevelUp.RewardEntry(rewardRef);
                var imageReward = infoNode.GetControlById<Gui.Controls.Image>("ImageReward");

                // Falls back to the shop image when the item has no image at index 1.
                string itemTextureName = rewardRef.Item.GetImage(1);
                if(string.IsNullOrEmpty(itemTextureName))
                {
                    itemTextureName = rewardRef.Item.ShopImage;
                }

                imageReward.A(AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/" + itemTextureName, true) as Texture2D);
                var isAvatar = Economy.g(rewardRef.Id);
                var isCoin = rewardRef.Item.Id == "c";
                var labelCount = infoNode.GetControlById<Gui.Controls.Label>("LabelCount");
                labelCount.A(rewardRef.Quantity + "x");
                var buttonInfo = infoNode.GetControlById<Gui.Controls.Button>("ButtonInfo");

                var itemDescription = string.Empty;
                if (isCoin)
                {
                    itemDescription = Localizer.C("Coins");
                }
                else if (isAvatar)
                {
                    // The first three characters of the Id are the localization key for an avatar
                    // reward.
                    var avatarType = rewardRef.Item.Id.Substring(0, 3);
                    itemDescription = Localizer.C(avatarType);
                }
                else
                {
                    itemDescription = Localizer.C("StateGameShop.TextTitle." + rewardRef.Item.Id);
                }

                buttonInfo.OnAction = delegate(Gui.Controls.Button obj)
                {
                    string text = (Localizer.C("StateGameLevelUp.Toast"));
                    string itemText = string.Concat(rewardRef.Quantity, "x ", itemDescription);
                    text = text.Replace("%item%", itemText);
                    // An open toast is closed before the new one opens with this reward's text.
                    if(State.ar<StateToast>().au())
                    {
                        State.ar<StateToast>().b();
                    }
                    aK<StateToast>().Text.A(text);
                };

                var buttonUse = infoNode.GetControlById<Gui.Controls.Button>("ButtonUse");
                // Only rewards flagged by Economy.g, and not already equipped, offer a use button.
                buttonUse.Visible = isAvatar && ! IsRewardEquipped(reward);
                buttonUse.OnAction = delegate(Gui.Controls.Button obj)
                {
                    if(reward.HasFeature())
                    {
                        // NOTE: our outfit ids are given as 'outXXX', but we only want the numerical part
                        int avatarId = Log.A(rewardRef.Id.Remove(0, 3), -1, 10);
                        // The value derived from the Id after its first three characters must be
                        // positive; otherwise only a log entry is written.
                        if(avatarId > 0)
                        {
                            global::App.Automation.AppServices.a().A(reward.Feature, avatarId);
                            State.ar<ProfileManager>().aM();
                        }
                        else
                        {
                            Log.a(LogCat.GAMEPLAY, "can't attach reward item " + rewardRef.Id);
                        }
                        buttonUse.Visible = false;
                        this.ShowOtherAttachButtons(reward);
                    }
                };

                // Whatever stays in canvasList after the loop is unused and gets hidden.
                canvasList.RemoveAt(infoIndex);

                reward.ButtonAttach = buttonUse;
                rewards.Add(reward);
            }
            foreach (Magic.Gui.Unity.Controls.Canvas unusedCanvas in canvasList)
            {
                unusedCanvas.Visible = false;
            }

            // Each page keeps its slide and its entries, so LayoutSwipe and ShowOtherAttachButtons
            // can reach them.
            var dkItem = new StateGameLevelUp.RewardPage(slide, rewards);
            this.pages.Add(dkItem);
        }
    }

    /// <summary>
    /// Compares the number derived from the reward Id after its first three characters with the id
    /// now equipped for the reward's feature.
    /// </summary>
    private bool IsRewardEquipped(StateGameLevelUp.RewardEntry aReward)
    {
        int equippedBenjaminSkinId = global::App.Automation.AppServices.a().A(aReward.Feature);

        int index = Log.A(aReward.ItemRef.Id.Remove(0, 3), -1, 10);
        return index == equippedBenjaminSkinId;
    }

    private void ShowOtherAttachButtons(StateGameLevelUp.RewardEntry aEquippedItemReward)
    {
        // Flattens every entry with a feature across all pages.
        var buttonAttachList = pages.SelectMany(x => x.Entries, (x, y) => new Pair<StateGameLevelUp.RewardPage, StateGameLevelUp.RewardEntry>(x, y)).Where(z => z.a().HasFeature()).Select(w => w.a()).ToList();
        // The entry just equipped keeps its button hidden.
        buttonAttachList.RemoveAll( x => x.ItemRef.Id.Equals(aEquippedItemReward.ItemRef.Id));
        if (buttonAttachList.Count > 0)
        {
            // Only entries of the same feature get their button back, since equipping one replaces
            // the others in that slot.
            buttonAttachList.RemoveAll(x => !(x.Feature == aEquippedItemReward.Feature));
        }

        foreach (var button in buttonAttachList)
        {
            button.ButtonAttach.Visible = true;
        }

        // Each equip sends a FeatureUnlockedRequest for the reward's feature.
        ControlNode.A(new StateGameLevelUp.FeatureUnlockedRequest() { Feature = aEquippedItemReward.Feature }, true);
    }

    private void RefreshPackState()
    {
        // Open More is offered while packs remain; Get More is offered once none are left.
        bool hasPack = Billing.Inventory.GetItems().Get(selectedItem.Id) > 0;
        ButtonOpenMore.Visible = hasPack;
        CanvasGetMore.Visible = ! hasPack;

        int coinProfit = Economy.GetItemPrice(selectedItem.Id).ca;

        // Shows the pack's coin price, formatted through the economy.
        LabelCoinValue.A(Economy.GetItemPrice(coinProfit, false));

        if(! hasPack)
        {
            var allUnlocks = AppConfigStore.GetSection<XmlInAppBilling>().GetItems().FindAll(it => it.HasParameter("avatar"));
            allUnlocks.RemoveAll(it => Billing.Inventory.HasItem(it.Id));
            int numAvailable = allUnlocks.Count;
            int totalNum = Log.A(selectedItem.Parameters["items"], 0, 10);
            // When fewer unowned avatar items remain than one pack gives, both options are hidden,
            // so no more packs can be bought or opened here.
            if (numAvailable < totalNum)
            {
                Log.A(LogCat.IN_APP_PURCHASE, "disabling buyMore button so the player cannot infinitely purchase packs");
                CanvasGetMore.Visible = false;
                ButtonOpenMore.Visible = false;
            }
        }
    }

    private void OnOkClicked(Magic.Gui.Unity.Controls.Button aButton)
    {
        // Closing clears the pages (OnExit); cleared alone, the screen would stay with every button dead.
        this.Close();
    }

    /// <summary>
    /// Opens the next pack in place, without leaving the screen.
    /// </summary>
    private void OnOpenMoreClicked(Magic.Gui.Unity.Controls.Button aButton)
    {
        this.RefreshIfOwned();
    }

    private void OnBuyClicked(Magic.Gui.Unity.Controls.Button aButton)
    {
        this.OpenBuyScreen();
    }
}
