/*
 * A popup for creating an account. It validates three entries and passes the trimmed email and
 * password to App.account_controller.CreateAccount. On success it saves the user to the device,
 * loads the collection and lists from the database, shows a toast, records an activity and closes
 * with "success". Layout limits are computed once from the app's window size. PageBusy stops a
 * second command from starting while one is running. GoTo_SigninPage closes the popup with
 * "goto_signin" instead.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using DataLibrary;
using System.Windows.Input;
namespace TCGPokellection.Controls;
public partial class Popup_CreateAccount_Page : Popup
{
	public Popup_CreateAccount_Page()
	{
		InitializeComponent();
		BindingContext = this;

		Init();
	}

	private double popup_width;
    public double PopupWidth
    {
        set { popup_width = value; OnPropertyChanged(nameof(PopupWidth)); }
        get { return popup_width; }
    }

	private double popup_height_max = 0;
	public double PopupHeightMax
	{
		set { popup_height_max = value; OnPropertyChanged(nameof(PopupHeightMax)); }
		get { return popup_height_max; }
	}

	private double content_height_max = 0;
    public double ContentHeightMax
    {
        set { content_height_max = value; OnPropertyChanged(nameof(ContentHeightMax)); }
        get { return content_height_max; }
    }

	private bool page_busy;
    public bool PageBusy
    {
        set { page_busy = value; OnPropertyChanged(nameof(PageBusy)); }
        get { return page_busy; }
    }

    private void Init()
    {
        PopupWidth = App.app_controller.WindowWidth - 20;
        // The height limit is five sixths of the window. A 900 window gives 900 − 150 = 750, and
        // ContentHeightMax becomes 375.
        PopupHeightMax = App.app_controller.WindowHeight - (App.app_controller.WindowHeight / 6);
        ContentHeightMax = PopupHeightMax / 2;
    }

    /// <summary>
    /// All three entries are checked without stopping early, so every invalid entry shows its
    /// message.
    /// </summary>
    private bool Validate()
    {
        bool valid = true;

        if (!Email_Entry.IsValid)
        {
            valid = false;
            Email_Entry.DisplayValidation();
        }

        if (!Password_Entry.IsValid)
        {
            valid = false;
            Password_Entry.DisplayValidation();
        }

        if (!ConfirmPassword_Entry.IsValid)
        {
            valid = false;
            ConfirmPassword_Entry.DisplayValidation();
        }

        return valid;
    }

    private async Task CreateAccount()
    {
        if (PageBusy) { return; }
        PageBusy = true;

        if (!Validate())
        {
            // The busy flag is cleared so the user can correct the entries and try again.
            PageBusy = false;
            return;
        }

        var loading = new Popup_LoadingPage();
        // The loading popup is closed at the end of both branches.
        Application.Current.MainPage.ShowPopup(loading);

        if (await App.account_controller.CreateAccount(Email_Entry.Text.Trim(), Password_Entry.Text.Trim()))
        {
            await App.account_controller.SaveUser_ToDevice();
            await App.account_controller.LoadCollection_FromDB();
            await App.account_controller.LoadLists_FromDB();
            await Toast.Make("Account successfully created!", textSize: 14).Show();
            var result = new PopupResult<string>("success");

            App.app_controller.SaveActivity(ACTIVITIES.Account_Created, 
                                            $"{App.account_controller.User.Email}");
            
            await CloseAsync(result);
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert("Error", "Something went wrong, please try again later", "Okay");
            // After a failure, the popup stays open and can be retried.
            PageBusy = false;
        }

        loading.Close();
    }

    private void GoTo_SigninPage()
    {
        if (PageBusy)
        {
            return;
        }

        PageBusy = true;
        var result = new PopupResult<string>("goto_signin");
		// PageBusy stays true here because the popup is closing.
		Close(result);
    }

    //Commands
    public ICommand CreateAccount_Command => new Command(async () => 
    { 
        // The expression-bodied property builds a new Command on every read.
        await CreateAccount();
    });

    /// <summary>
    /// This also builds a new Command on each read.
    /// </summary>
    public ICommand GoTo_SigninPage_Command => new Command(() => 
    { GoTo_SigninPage(); });
};
