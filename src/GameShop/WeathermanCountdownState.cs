/*
 * Drives a shop panel for a weather-track article in one of three states: owned (shows its
 * weather), buyable now, or waiting on a countdown. The constructor works out ownership and
 * availability once and sets ShowCountdown when the article is neither owned nor available.
 * ShowPurchaseToast and TryBuy let the base purchase flow run only when it is available; otherwise
 * a click shows an info toast. Update refreshes the countdown text on each call.
 */
using App.Experience;
using Client;
using System;
using UnityEngine;

namespace GameShop
{
	public class WeathermanCountdownState : ShopItemState
	{
		// UI
		private Magic.Gui.Unity.Controls.Canvas CanvasWeather;
		private Magic.Gui.Unity.Controls.Canvas CanvasNotAvailable;
		private string Countdown;
		private Magic.Gui.Unity.Controls.Label LabelCountdown;
		private Magic.Gui.Unity.Controls.Label LabelWeatherValue;
		
		// private
		private bool ShowCountdown;
		private bool IsCurrentlyAvailable;
		private string TrackId;
		
		// constructor
		public WeathermanCountdownState(State State, Magic.Gui.Unity.Controls.Canvas RootControl, XmlInAppItem InAppItem)
			: base(State, RootControl, InAppItem)
		{
			// get ui
			LabelCountdown = RootCanvas.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelCountdown");
			CanvasNotAvailable = RootCanvas.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasNotAvailable");
			CanvasWeather = RootCanvas.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasWeather");
			LabelWeatherValue = RootCanvas.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelWeatherValue");
			
			CanvasNotAvailable.Visible = false;

			// get data
			TrackId = GetArticle().Parameters["track"];
			EconomyManager EconomyManager = State.GetService<EconomyManager>();

			bool Received = State.GetService<StateServerTimeManager>().Received;
			bool Owned = ((ArticlePanelBase)this).IsOwned();
			// Until server time has been received, the track counts as unavailable. For example,
			// not owned and Received false gives IsCurrentlyAvailable false and ShowCountdown
			// true, so the countdown is shown.
			IsCurrentlyAvailable = !Owned && Received ? EconomyManager.Weatherman.IsAvailable(TrackId) : false;
			ShowCountdown = !Owned && !IsCurrentlyAvailable;
			
			CanvasWeather.Visible = Owned;

			if (CanvasWeather.Visible) {
				// display weather
				XmlTrackActivatorEntry Weather = EconomyManager.Weatherman.GetByTrackId(TrackId);
				// The numeric WeatherId is cast to the Weather enum, and its name is used as the
				// localization key.
				string WeatherType = ((Magic.Game.Common.User.Weather)Weather.WeatherId).ToString();
				LabelWeatherValue.Text = Localizer.Translate(WeatherType);
			}
			Countdown = Localizer.Translate("StateGameShop.WeathermanCountdown");
		}
		
		public override void ShowArticle()
		{
			base.ShowArticle();
			
			// show the confirm button
			ConfirmButton.Visible = true;
		}
		
		// when user clicks item
		protected override void ShowPurchaseToast()
		{
			if (((ArticlePanelBase)this).IsOwned())
				return;

			if (IsCurrentlyAvailable) {
				// let the base class handle the click
				base.ShowPurchaseToast();
			} else {
				// display toast instead
				StateToast Toast = State.GetService<StateToast>();
				// While a toast is already active, the click does nothing, so repeated clicks do
				// not stack messages.
				if (!Toast.IsActive()) {
					string Message = Localizer.Translate("StateGameShop.Toast.WeathermanInfo");
					Message = Message.Replace("%item%", TitleText.GetItemId());
					OwnerState.AddChild(Toast);
					Toast.Text.Text = Message;
				}
			}
		}
		
		// when the user tries to buy
		protected override void TryBuy()
		{
			if (((ArticlePanelBase)this).IsOwned())
				return;

			if (!IsCurrentlyAvailable)
				return;
			
			base.TryBuy();
		}
		
		// when this view has changed
		public override void Update()
		{
			base.Update();
			
			// update ui
			CreditsCanvas.Visible = IsCurrentlyAvailable;
			BuyItemButton.Visible = IsCurrentlyAvailable;
			CanvasNotAvailable.Visible = ShowCountdown;
			
			if (LabelCountdown != null && ShowCountdown) {
				string Countdown = Economy.Weatherman.GetTimeUntilAvailable(TrackId);
				// The local Countdown hides the field, so this.Countdown reaches the localized
				// template stored in the constructor.
				string Value = this.Countdown.Replace("%countdown%", Countdown);
				LabelCountdown.Text = Value;
				
				// check available
				ShowCountdown = !string.IsNullOrEmpty(Countdown);
			}
		}
	}
}
