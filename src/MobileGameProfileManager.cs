/*
 * Grants and announces the "bo" bonus coins only once two events have both arrived: a successful
 * profile change and a billing context. Two pending flags track these events, and either one can
 * arrive first. A failed profile change clears both flags. A successful change whose cache did not
 * succeed clears only the billing flag, so billing must be reported again before coins are shown.
 */
using System;
using Client;
using Magic.Framework;

public class MobileGameProfileManager : ProfileManager
{
  private bool                            GiftCoinsCacheSuccessEventIsPending;
  private bool                            InApBillinInitializedEventIsPending;

  public override void HandleEvent(object sender, ref bool consumed)
  {
    base.HandleEvent(sender, ref consumed);

    if (sender is ProfileManager.ProfileChangedEvent)
    {
      var accountCached = sender as ProfileManager.ProfileChangedEvent;

      if (accountCached.Success)
      {
        if(!accountCached.CacheSuccess)
        {
          InApBillinInitializedEventIsPending = false;
        }

        GiftCoinsCacheSuccessEventIsPending = true;
        ShowGiftCoins();
      }
      else
      {
        GiftCoinsCacheSuccessEventIsPending = false;
        InApBillinInitializedEventIsPending = false;
      }
    }
    else if (sender is IabManager.BillingContext)
    {
      InApBillinInitializedEventIsPending = true;
      ShowGiftCoins();
    }
  }

  private void ShowGiftCoins()
  {
    // Both pending flags must be set before anything is granted.
    if (GiftCoinsCacheSuccessEventIsPending
      && InApBillinInitializedEventIsPending)
    {
      // Coins are not available in default profile

      if (!State.GetState<ProfileManager>().CurrentProfile.IsDefaultProfile)
      {
        ShowBogoCoinOffer();
      }
    }
  }

  private void ShowBogoCoinOffer()
  {
    // The grant happens here, and the popup is queued only for a positive amount. The localized
    // message has its %x% placeholder replaced by that amount, so a grant of 50 puts 50 where %x%
    // stood.
    int giftCoinGiftAmount = State.GetState<EconomyManager>()
      .GrantBonusForItem("bo");

    if(giftCoinGiftAmount > 0)
    {
      var param = new StateNotificationPopup.NotificationEntry();

      param.message = "StateNotificationPopup.TextDesc.GiftOnlineUser".Tr();
      param.message = param.message.Replace(
        "%x%", giftCoinGiftAmount.ToString());
      param.iconName = "StateNotificationPopup.IconPath.GiftOnlineUser".Tr();

      State.GetState<StateNotificationPopup>().Enqueue(param);
    }
  }
}
