/*
 * Shows the expansions of one card set, chosen through Shell query parameters, along with what the
 * device's collection is worth in each expansion. ApplyQueryAttributes sets CurrentSet, can run
 * LoadData, and then recomputes the collection values. LoadData checks connectivity, waits until
 * OnNavigatedTo has run, and downloads the expansions on a background thread. Without a connection
 * it shows the retry section, whose command runs the load again. PageBusy keeps loads and
 * navigation from overlapping, and the constructor shows or removes the banner ad based on the
 * restored purchase state.
 */
using DataLibrary;
using DataLibrary.Models;
using Plugin.MauiMTAdmob.Controls;
using Syncfusion.Maui.ListView;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace TCGPokellection.Views;

public partial class ExpansionsPage : ContentPage, IQueryAttributable
{
    private ObservableCollection<ExpansionsModel> expansions = new ObservableCollection<ExpansionsModel>();
    private SetsModel current_set = new SetsModel();
    /// <summary>
    /// Zero formatted as currency in the current culture, so the total shows before any
    /// calculation.
    /// </summary>
    private string total_collection_value = $"{0:C}";
    /// <summary>
    /// Set only by OnNavigatedTo; LoadData polls it, but only when a connection exists.
    /// </summary>
    bool page_fully_visible = false;

    public ExpansionsPage()
	{
		InitializeComponent();
        // The page is its own binding context, so the XAML binds directly to Expansions,
        // CurrentSet, TotalCollectionValue and ItemWidth.
        BindingContext = this;
        HandleAds();
    }

    public bool PageBusy
    {
        get => page_busy;
        set
        {
            page_busy = value;
            OnPropertyChanged(nameof(PageBusy));
        }
    }
    private bool page_busy;

    /// <summary>
    /// Runs as async void from the constructor, so the page can appear before purchases are
    /// restored and the ad decision is made.
    /// </summary>
    public async void HandleAds()
    {
        await App.app_controller.RestoreIAP();

        if (App.app_controller.IAP_AdsRemoved)
        {
            AdContainer.IsVisible = false;
            AdContainer.IsEnabled = false;
            // Removes any banner that an earlier call added.
            AdContainer.Clear();
        }
        else
        {
            AdContainer.IsVisible = true;
            AdContainer.IsEnabled = true;

            MTAdView adView = new MTAdView
            {
                AdsId = App.app_controller.admob_bannerID_Android,
                AdSize = Plugin.MauiMTAdmob.Extra.BannerSize.SmartBanner,
            };
            AdContainer.Add(adView);

            //track
            App.app_controller.SaveActivity(ACTIVITIES.Advertisement_Banner, "Page: ExpansionsPage");
        }
    }

    public ObservableCollection<ExpansionsModel> Expansions
    {
        get => expansions;
        set
        {
            expansions = value;
            OnPropertyChanged(nameof(Expansions));
        }
    }

    public SetsModel CurrentSet
    {
        get => current_set;
        set
        {
            current_set = value;
            OnPropertyChanged(nameof(CurrentSet));
        }
    }

    public string TotalCollectionValue
    {
        get => total_collection_value;
        set
        {
            total_collection_value = value;
            OnPropertyChanged(nameof(TotalCollectionValue));
        }
    }

    public double ItemWidth
    {
        // Half the window width minus 12; a 400-wide window gives 188.
        get => App.app_controller.WindowWidth / 2 - 12;
    }

    public async Task LoadData()
    {
        if (PageBusy)
        {
            return;
        }
        PageBusy = true;

        LoadingIndicator.IsVisible = true;

        //Check for connection
        var (has_connection, title, message, button) = await App.app_controller.IsConnectedToInternet();
        // Polls every 10 ms and only ends once OnNavigatedTo sets the flag.
        while (!page_fully_visible && has_connection)
        {
            await Task.Delay(10);
        }
        if (!has_connection)
        {
            LoadingIndicator.IsVisible = false;
            RetrySection.IsVisible = true;
            // Null alert texts become empty strings so DisplayAlert always gets values.
            await DisplayAlert(title ?? "", message ?? "", button ?? "" );
            PageBusy = false;
            return;
        }

        // Replaces the whole collection through the property setter, which raises the change
        // notification for the list.
        Expansions = await Task.Run(() => { return App.app_controller.Download_SelectedSetsExpansions(CurrentSet.set_name); });

        LoadingIndicator.IsVisible = false;
        PageBusy = false;
    }

    /// <summary>
    /// Each read of this property builds a new Command.
    /// </summary>
    public ICommand GoTo_CardsPage_Command => new Command<ExpansionsModel>(async(expansion)=> { await GoTo_CardsPage(expansion); });

    private async Task GoTo_CardsPage(ExpansionsModel expansion)
    {
        if (PageBusy)
        {
            return;
        }
        PageBusy = true;

        Dictionary<string, object> parameters = new()
        {
            ["set"] = CurrentSet,
            ["expansion"] = expansion,
            ["load_data"] = true
        };
        
        await Shell.Current.GoToAsync(nameof(CardsPage), true, parameters);

        // Runs only after GoToAsync has completed.
        App.app_controller.AdActionClicked(1);
        PageBusy = false;
    }

    /// <summary>
    /// For each expansion, adds market price times quantity over owned cards that match its display
    /// name and the set name and are not products. Two matching cards at 1.50 with quantity 2 give
    /// 6.00. Owned cards from expansions missing from the list count toward neither figure.
    /// </summary>
    private void UpdateCollectionValue()
    {
        float total = 0f;

        foreach (var expansion in Expansions)
        {
            var owned = App.account_controller.DeviceCollection
                .Where(x => x.card.CardExpansion == expansion.tcg_sets_name_display && x.card.CardSet == CurrentSet.set_name && x.card.tcg_cards_is_product == 0).ToList();

            if (owned.Any())
            {
                float expansion_value = 0;
                foreach (var owned_card in owned)
                {
                    expansion_value += owned_card.card.tcg_cards_price_market * owned_card.Quantity;
                    total += owned_card.card.tcg_cards_price_market * owned_card.Quantity;
                }
                expansion.Display_TotalCollectionValue = $"{expansion_value:C}";
            }
            else
            {
                expansion.Display_TotalCollectionValue = $"{0:C}";
            }
        }

        TotalCollectionValue = $"{total:C}";
    }

    public ICommand NoNetworkTryReload_Command => new Command(async () => { await NoNetworkTryReload(); });

    private async Task NoNetworkTryReload()
    {
        RetrySection.IsVisible = false;
        LoadingIndicator.IsVisible = true;

        // Waits one second before calling LoadData again.
        await Task.Delay(1000);
        await LoadData();
        UpdateCollectionValue();
    }


    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The query must contain both keys, or the indexer throws; "load_expansion_data" must hold
        // a bool for the cast to succeed.
        CurrentSet=query["set"] as SetsModel;

        if ((bool)query["load_expansion_data"])
        {
            await LoadData();
        }
        
        UpdateCollectionValue();
        // Clears PageBusy even when no load ran.
        PageBusy = false;
    }

    

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Releases the wait loop in LoadData.
        page_fully_visible = true;
    }
}
