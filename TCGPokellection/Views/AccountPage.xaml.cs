/*
 * Shows the signed-in user's account page and binds the page to itself, so the XAML reads the
 * properties below. It shows a card count and a market value computed from the device collection.
 * It also offers sign-out, account deletion, and downloading or uploading the collection and lists
 * to the server. PageBusy blocks a second sign-out or delete while one is running. The sync
 * commands show a loading popup instead.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using TCGPokellection.Controls;

namespace TCGPokellection.Views;

public partial class AccountPage : ContentPage
{
    private bool page_busy = false;
    public bool PageBusy
    {
        get => page_busy;
        set
        {
            page_busy = value;
            OnPropertyChanged("PageBusy");
        }
    }

    private DataLibrary.Models.UserModel user = new DataLibrary.Models.UserModel();
    public DataLibrary.Models.UserModel User
    {
        get { return user; }
        set
        {
            user = value;
            OnPropertyChanged("User");
        }
    }

    private string collection_total_count = "0";
    public string CollectionTotalCount
    {
        get => collection_total_count; 
        set
        {
            collection_total_count = value;
            OnPropertyChanged("CollectionTotalCount");
        }
    }

    /// <summary>
    /// Starts as zero formatted as currency for the current culture, so the label has a value
    /// before CalculateData finishes.
    /// </summary>
    private string collection_total_value = $"{0:C}";
    public string CollectionTotalValue
    {
        get => collection_total_value;
        set
        {
            collection_total_value = value;
            OnPropertyChanged("CollectionTotalValue");
        }
    }

    /// <summary>
    /// Each read of these properties builds a new Command with no CanExecute, so re-entry is
    /// blocked only by the PageBusy checks inside the methods.
    /// </summary>
    public ICommand DeleteAccount_Command => new Command(async () => await DeleteAccount());
    public ICommand Signout_Command => new Command(async () => await Signout());

    public ICommand DownloadUserData_Command => new Command(async () => await DownloadUserData());
    public ICommand UploadUserData_Command => new Command(async () => await UploadUserData());

    public AccountPage()
	{
		InitializeComponent();
        BindingContext = this;

        Init();
    }
    private void Init()
    {
        User = App.account_controller.User;
        CalculateData();
    }

    /// <summary>
    /// Being async void, the constructor cannot await it, so the totals appear after the page is
    /// built. Example: quantities 2 and 3 at market prices 1.50 and 4.00 give count 5 and value
    /// 2*1.50 + 3*4.00 = 15.00.
    /// </summary>
    private async void CalculateData()
    {
        //Total cards in collection
        int collection_count = 0;
        //Total value of collection
        float collection_value = 0;
        await Task.Run(() =>
        {
            foreach (var c in App.account_controller.DeviceCollection)
            {
                collection_count += c.Quantity;
                collection_value += (c.Quantity * c.card.tcg_cards_price_market);
            }
        });

        //Update
        CollectionTotalCount = $"{collection_count}";
        CollectionTotalValue = $"{collection_value:C}";
    }

    private async Task DeleteAccount()
    {
        if (PageBusy)
            return;
        PageBusy = true;
        var delete_account_popup = new Popup_DeleteAccount_Page();
        await this.ShowPopupAsync(delete_account_popup);

        // Reached only after the popup closes, so delete and sign-out stay locked while it is
        // shown.
        PageBusy = false;
    }

    private async Task Signout()
    {
        if (PageBusy)
            return;
        PageBusy = true;
        if(await DisplayAlert("Sign Out", "Are you sure you want to sign out?", "Confirm", "Cancel"))
        {
            //Save activity with email/name
            var email = App.account_controller.User.Email;
            App.account_controller.Signout();
            App.app_controller.SaveActivity(DataLibrary.ACTIVITIES.Logout, email ?? "");

            // ".." pops one level off the Shell navigation stack.
            await Shell.Current.GoToAsync("..");
        }

        // Runs whether the user confirmed or cancelled, so both actions are re-enabled.
        PageBusy = false;
    }

    private async Task DownloadUserData()
    {
        //Show loading popup
        var loading = new Popup_LoadingPage();
        this.ShowPopup(loading);

        await Task.Delay(1000);

        //Reload lists/collection from server
        await App.account_controller.LoadCollection_FromDB();
        await App.account_controller.LoadLists_FromDB();

        //Save to device
        App.account_controller.SaveCollection_Device();
        await App.account_controller.SaveLists();
        CalculateData();

        loading.Close();
    }
    private async Task UploadUserData()
    {
        //Show loading popup
        var loading = new Popup_LoadingPage();
        this.ShowPopup(loading);

        await Task.Delay(1000);

        //Save to server
        await App.account_controller.SaveCollection_ToDB();
        await App.account_controller.SaveLists_ToDB();

        loading.Close();
    }
}
