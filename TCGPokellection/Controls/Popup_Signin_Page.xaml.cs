/*
 * Shows a sign-in popup sized from the app window. On success it signs the user in, saves the user
 * to the device and loads collection and list data before closing. Four commands route to actions
 * that share PageBusy, and each action checks that flag first so a second tap during a run is
 * ignored. Closing depends on the Shell page underneath: ManageAccountPage gets a string result,
 * while elsewhere this popup opens follow-up popups itself.
 */
using CommunityToolkit.Maui.Views;
using System.Windows.Input;
using TCGPokellection.Views;

namespace TCGPokellection.Controls;

public partial class Popup_Signin_Page : Popup
{
    /// <summary>
    /// Signin clears this only on failure, ContinueAsGuest always clears it, and the two navigation
    /// actions leave it set because they close the popup.
    /// </summary>
    bool page_busy = false;
    public bool PageBusy 
    { 
        get => page_busy; 
        set { page_busy = value; OnPropertyChanged(); } 
    }
    double popup_width;
    public double PopupWidth
    {
        get => popup_width;
        set { popup_width = value; OnPropertyChanged(); }
    }
    double popup_height_max;
    public double PopupHeightMax
    {
        get => popup_height_max;
        set { popup_height_max = value; OnPropertyChanged(); }
    }
    double content_height_max;
    public double ContentHeightMax
    {
        get => content_height_max;
        set { content_height_max = value; OnPropertyChanged(); }
    }
    public Popup_Signin_Page()
	{
		InitializeComponent();
        // Markup bindings resolve against this popup's own properties, including the sizes set in
        // Init.
        BindingContext = this;
        Init();
	}

    void Init()
    {
        // A window 400 wide and 900 tall gives width 380, height cap 750 (900 minus 900/6) and
        // content cap 375.
        PopupWidth = App.app_controller.WindowWidth - 20;
        PopupHeightMax = App.app_controller.WindowHeight - (App.app_controller.WindowHeight / 6);
        ContentHeightMax = (PopupHeightMax / 2);
    }

    bool Validate()
    {
        // Both entries are checked without stopping at the first failure, so every invalid entry
        // shows its message at once.
        bool is_valid = true;
        if (!Email_Entry.IsValid)
        {
            is_valid = false;
            Email_Entry.DisplayValidation();
        }
        if (!Password_Entry.IsValid)
        {
            is_valid = false;
            Password_Entry.DisplayValidation();
        }
        return is_valid;
    }

    async Task Signin()
    {
        if (PageBusy) { return; }
        PageBusy = true;
        // The flag is cleared here so the user can correct the fields and tap again.
        if (!Validate())
        {
            PageBusy = false;
            return;
        }
        Popup_LoadingPage loading = new Popup_LoadingPage();
        Application.Current.MainPage.ShowPopup(loading);
        // Trimming keeps surrounding spaces, typed or pasted, out of the email and password sent.
        bool signin_success = await App.account_controller.Signin_EmailPassword(Email_Entry.Text.Trim(), Password_Entry.Text.Trim());
        if (signin_success)
        {
            // The save and both loads run one after another, each awaited, before any close.
            await App.account_controller.SaveUser_ToDevice();
            await App.account_controller.LoadCollection_FromDB();
            await App.account_controller.LoadLists_FromDB();
            PopupResult<string> result = new PopupResult<string>("success");
            App.app_controller.SaveActivity(DataLibrary.ACTIVITIES.Login, (App.account_controller.User.Email ?? ""));
            // How the popup closes depends on the page beneath: ManageAccountPage receives a
            // "success" result, SetsPage refreshes its collection value, and any other page just
            // closes it.
            Page current_page = Shell.Current.CurrentPage;
            if (current_page.GetType() == typeof(ManageAccountPage))
            {
                await this.CloseAsync(result);
            }
            else if (current_page.GetType() == typeof(SetsPage))
            {
                (current_page as SetsPage).UpdateCollectionValue();
                Close();
            }
            else
            {
                Close();
            }
        }
        else
        {
            await Application.Current.MainPage.DisplayAlert("Error", "Something went wrong, please try again later", "Okay");
            // The flag is cleared only on this path; on success the popup closes with it still
            // set.
            PageBusy = false;
        }
        // The loading popup shown before the sign-in call is closed here after both the success
        // and failure paths.
        loading.Close();
    }

    async Task ContinueAsGuest()
    {
        if (PageBusy) { return; }
        PageBusy = true;
        // DisplayAlert returns true only for "Okay"; "Cancel" leaves the popup open, and the flag
        // is cleared either way.
        bool result = await Shell.Current.CurrentPage.DisplayAlert("Guest Account", $"Guest accounts store collection data locally, meaning that clearing the cache or data could result in the loss of all your collection information. To prevent this, we recommend creating a free account!", "Okay", "Cancel");
        if (result)
        {
            Close();
        }
        PageBusy = false;
    }

    void GoTo_CreateAccountPage()
    {
        if (PageBusy) { return; }
        PageBusy = true;
        // On ManageAccountPage the caller receives "goto_create_account" and handles the navigation;
        // elsewhere this popup opens the create-account popup itself.
        if (Shell.Current.CurrentPage.GetType() == typeof(ManageAccountPage))
        {
            PopupResult<string> result = new PopupResult<string>("goto_create_account");
            Close(result);
        }
        else
        {
            Popup_CreateAccount_Page page = new Popup_CreateAccount_Page();
            Application.Current.MainPage.ShowPopup(page);
            Close();
        }
    }

    void GoTo_ForgotPasswordPage()
    {
        if (PageBusy) { return; }
        PageBusy = true;
        Popup_ForgotPassword_Page page = new Popup_ForgotPassword_Page();
        Application.Current.MainPage.ShowPopup(page);
        Close();
    }

    /// <summary>
    /// Each property builds a new Command on every read; the first two await their async actions.
    /// </summary>
    public ICommand Signin_Command => new Command(async () => await Signin());
    public ICommand ContinueAsGuest_Command => new Command(async () => await ContinueAsGuest());
    public ICommand GoTo_CreateAccount_Command => new Command(GoTo_CreateAccountPage);
    public ICommand GoTo_ForgotPasswordPage_Command => new Command(GoTo_ForgotPasswordPage);
}
