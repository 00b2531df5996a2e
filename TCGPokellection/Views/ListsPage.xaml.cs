/*
 * Shows the account's saved lists, lets the user create a list by name or open one on a detail
 * page, and manages a banner ad area. Each time the page appears, the bound Lists collection is
 * rebuilt from the account controller. CreateList and OpenList share the PageBusy flag so
 * overlapping actions are ignored. Ads are set up once from the constructor after purchases are
 * restored, and the back button toggles the flyout instead of leaving the page.
 */
namespace TCGPokellection.Views;

using DataLibrary.Models;
using DataLibrary;

using System.Collections.ObjectModel;
using System.Windows.Input;

using Plugin.MauiMTAdmob;
using Plugin.MauiMTAdmob.Controls;
using Plugin.MauiMTAdmob.Extra;

public partial class ListsPage : ContentPage
{
    /// <summary>
    /// OpenList sets this flag but never clears it; it is reset by Init when the page appears
    /// again.
    /// </summary>
    bool page_busy = false;
    public bool PageBusy { get => page_busy; set { page_busy = value; OnPropertyChanged(nameof(PageBusy)); } }





    ObservableCollection<ListModel> lists = new ObservableCollection<ListModel>();
    /// <summary>
    /// The setter swaps the whole collection and raises a change notification, so bound views pick
    /// up each fresh copy built by Init.
    /// </summary>
    public ObservableCollection<ListModel> Lists { get => lists; set { lists = value; OnPropertyChanged(nameof(Lists)); } }






    public ICommand OpenList_Command => new Command<ListModel>(async (ListModel list) => { await OpenList(list); });














    public ListsPage()
	{
		InitializeComponent();
        // XAML bindings to PageBusy, Lists and OpenList_Command resolve against this page.
        BindingContext = this;

        // HandleAds is async void, so the constructor returns before the ad area is decided.
        HandleAds();
    }
    private void Init()
    {
        NothingFound_Label.IsVisible = false;

        Lists = new ObservableCollection<ListModel>(App.account_controller.Lists);

        if (Lists.Count == 0) { NothingFound_Label.IsVisible = true; }
      
        PageBusy = false;
    }


    public void FlyoutChanged(bool flyout_visible)
    {

        if (flyout_visible) { AdContainer.IsVisible = false; } 
        else { AdContainer.IsVisible = true; }

    }

    public async void HandleAds()
    {
        await App.app_controller.RestoreIAP();

        if (App.app_controller.IAP_AdsRemoved)
        {
            AdContainer.IsVisible = false;
            AdContainer.IsEnabled = false;
            // Removes any banner already added, so no ad stays in the container.
            AdContainer.Clear();
        }
        else if (!App.app_controller.IAP_AdsRemoved)
        {
            AdContainer.IsVisible = true;
            AdContainer.IsEnabled = true;

            // Create a new AdView instance with the AdMob banner ID and ad size
            MTAdView myAdView = new MTAdView
            {
                AdsId = App.app_controller.admob_bannerID_Android,
                AdSize = BannerSize.SmartBanner,
            };

            // Add the AdView to the AdContainer Grid
            AdContainer.Add(myAdView);

            //Save activity log
            App.app_controller.SaveActivity(ACTIVITIES.Advertisement_Banner, "Page: ListsPage");
        }

    }

    #region Commands
    private async Task CreateList()
    {
        if (PageBusy) { return; }
        PageBusy = true;

        // Use DisplayPromptAsync to prompt the user for input
        string result = await DisplayPromptAsync(
            "Create New List",                    // Title of the prompt
            "Enter a name for your list.",        // Message
            "Create",                            // Accept button text
            "Cancel",                            // Cancel button text
            "",                                  // Placeholder text
            30);                                 // Max length

        // A null result means Cancel was chosen, and an empty string means the name was left
        // blank; neither creates a list.
        if (result != null && !string.IsNullOrEmpty(result))
        {
            // The Id joins unpadded date and time parts with the name, so a minute of 5 appears as
            // "5", not "05".
            ListModel list = new ListModel
            {
                Id = $"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now.Hour}_{DateTime.Now.Minute}_{DateTime.Now.Second}_{result}",
                Name = result,
            };
            // The page reloads only when the controller reports that the list was created.
            if (await App.account_controller.CreateList(list)) { Init(); }
        }

        // This runs whether the prompt was accepted or cancelled.
        App.app_controller.AdActionClicked(1);
        PageBusy = false;
    }

    private async Task OpenList(ListModel list)
    {

        if (PageBusy) { return; }
        PageBusy = true;

        // ViewListPage receives the tapped list under the key "list".
        await Shell.Current.GoToAsync(nameof(ViewListPage), true,
               new Dictionary<string, object>
               {
                        ["list"] = list
               });

    }

    #endregion




    protected override void OnAppearing()
    {

        base.OnAppearing();
        // Running Init on every appearance refreshes the lists after returning from a detail page
        // and clears PageBusy.
        Init();
    }






    protected override void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);





	}






    protected override bool OnBackButtonPressed()
    {

        Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;
        // Returning true consumes the back press, so the page stays open.
        return true;
    }




    private async void CreateList_Button_Clicked(object sender, EventArgs e)
    {

        await CreateList();
    }
}
