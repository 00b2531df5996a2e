/*
 * Shows the list of card sets and opens the expansions page for a tapped set. After a delay and a
 * passing internet check, it loads the sets from the app controller. A PageBusy flag keeps loading
 * and navigation from overlapping, and each appearance clears it. On navigation to the page, and
 * on the account controller's price-update event, it recomputes per-set and total collection
 * values, then restores purchases to decide whether a banner ad is shown.
 */
using CommunityToolkit.Maui.Views;
using DataLibrary;
using DataLibrary.Models;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TCGPokellection.Controls;

namespace TCGPokellection.Views;

public partial class SetsPage : ContentPage
{
	#region Variables (Page)
	private bool page_busy = false;
	public bool PageBusy
	{
		get { return page_busy; }
		set { page_busy = value; OnPropertyChanged(nameof(PageBusy)); }
	}

	private ObservableCollection<SetsModel> sets = new();
	public ObservableCollection<SetsModel> Sets
	{
		get { return sets; }
		set { sets = value; OnPropertyChanged(nameof(Sets)); }
	}
	#endregion

	#region Variables (Display_)
	/// <summary>
	/// An auto-property, so UpdateCollectionValue must raise the change notification itself.
	/// </summary>
	public string TotalCollectionValue { get; set; } = $"{0.0f:C}";

	public double ItemWidth
	{
		// Read from the current window width each time, with no change notification.
		get { return App.app_controller.WindowWidth - 12; }
	}
	#endregion

	#region Commands
	/// <summary>
	/// A new Command is built on every read of this property.
	/// </summary>
	public ICommand GoTo_ExpansionPage_Command => new Command<SetsModel>(async (SetsModel set) => await GoTo_ExpansionPage(set));
	public ICommand NoNetworkTryReload_Command => new Command(async () => await NoNetworkTryReload());
	#endregion

	#region Constructor
	public SetsPage()
	{
		InitializeComponent();
		BindingContext = this;

		LoadData();

		// An Id of zero or less counts as signed out; the popup is not awaited, so the constructor
		// carries on.
		if (App.account_controller.User.Id <= 0)
		{
			Popup_Signin_Page popup_signin = new();
			this.ShowPopupAsync(popup_signin);
		}

		App.account_controller.CollectionPricesUpdated_Event += CollectionPricesUpdated;
	}

	private void CollectionPricesUpdated(object? sender, EventArgs e)
	{
		UpdateCollectionValue();
	}
	#endregion

	#region Methods (Public)
	public void FlyoutChanged(bool flyout_visible)
	{
		AdContainer.IsVisible = !flyout_visible;
	}

	public async void HandleAds()
	{
		// Awaited first so IAP_AdsRemoved reflects restored purchases before the banner is shown
		// or removed.
		await App.app_controller.RestoreIAP();

		if (App.app_controller.IAP_AdsRemoved)
		{
			AdContainer.IsVisible = false;
			AdContainer.IsEnabled = false;
			AdContainer.Clear();
		}
		else
		{
			AdContainer.IsVisible = true;
			AdContainer.IsEnabled = true;

			Plugin.MauiMTAdmob.Controls.MTAdView ad = new()
			{
				AdsId = App.app_controller.admob_bannerID_Android,
				AdSize = Plugin.MauiMTAdmob.Extra.BannerSize.SmartBanner
			};

			AdContainer.Clear();
			AdContainer.Add(ad);

			App.app_controller.SaveActivity(ACTIVITIES.Advertisement_Banner, "Page: SetsPage");
		}
	}

	/// <summary>
	/// Runs as async void, unawaited by the constructor and by NoNetworkTryReload, so callers
	/// continue before the sets arrive.
	/// </summary>
	public async void LoadData()
	{
		await Task.Delay(App.app_controller.PageLoadDelayTimer);

		if(PageBusy)
		{
			return;
		}

		PageBusy = true;

		var connection_status = await App.app_controller.IsConnectedToInternet();
		// Clears PageBusy before returning so the retry path can run LoadData again.
		if (!connection_status.isConnected)
		{
			LoadingIndicator.IsVisible = false;
			RetrySection.IsVisible = true;
			await DisplayAlert(connection_status.errorTitle ?? "", connection_status.errorMsg ?? "", connection_status.errorBtn ?? "");

			PageBusy = false;
			return;
		}

		// Replaces the whole collection so the Sets setter raises a change notification.
		Sets = new(App.app_controller.Sets);

		LoadingIndicator.IsVisible = false;

		PageBusy = false;
	}

	private async Task GoTo_ExpansionPage(SetsModel set)
	{
		if(PageBusy)
		{
			return;
		}

		PageBusy = true;

		await Shell.Current.GoToAsync(nameof(ExpansionsPage), true, new Dictionary<string, object>
		{
			{ nameof(set), set },
			{ "load_expansion_data", true },
		});
		// Runs only after the navigation task completes.
		App.app_controller.AdActionClicked(1);

		PageBusy = false;
	}

	public void UpdateCollectionValue()
	{
		float total_value = 0f;

		foreach (SetsModel set in App.app_controller.Sets)
		{
			// Cards match a set by set name, and products are left out. For example, cards priced
			// 1.50 × 2 and 3.00 × 1 give a set value of 6.00, which is also added to the total.
			var device_collection = App.account_controller.DeviceCollection.Where(x => x.card.CardSet == set.set_name && x.card.tcg_cards_is_product == 0).ToList();
			if(device_collection.Any())
			{
				float set_value = 0f;

				foreach(var device_collection_card in device_collection)
				{
					set_value += device_collection_card.card.tcg_cards_price_market * device_collection_card.Quantity;
					total_value += device_collection_card.card.tcg_cards_price_market * device_collection_card.Quantity;
				}

				set.Display_TotalCollectionValue = $"{set_value:C}";
			}
			else
			{
				set.Display_TotalCollectionValue = $"{0f:C}";
			}
		}

		TotalCollectionValue = $"{total_value:C}";
		OnPropertyChanged(nameof(TotalCollectionValue));
	}

	private async Task NoNetworkTryReload()
	{
		RetrySection.IsVisible = false;
		LoadingIndicator.IsVisible = true;

		// LoadData adds its own PageLoadDelayTimer wait after this one.
		await Task.Delay(1000);

		LoadData();
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();

		// Clears any busy state left from an earlier load or navigation, so taps work again.
		PageBusy = false;
	}

	protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);

		UpdateCollectionValue();
		HandleAds();
	}

    protected override bool OnBackButtonPressed()
    {
        Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;

        // Returning true consumes the press, so back toggles the flyout instead of leaving the
        // page.
        return true;
    }
    #endregion
}
