using CommunityToolkit.Maui.Views;
using DataLibrary;
using System.Threading.Tasks;

namespace TCGPokellection;

public partial class InitializationPage : ContentPage
{

	bool rotate_logo = true;

	/// <summary>
	/// Startup page: spins the logo while Init runs the launch sequence, then navigates to the sets
	/// page unless the version check fails.
	/// </summary>
	public InitializationPage()
	{
		InitializeComponent();
		BindingContext = this;

		RotateAppLogo();
		Init();
	}

	private async void Init()
	{
		App.app_controller.SaveActivity(ACTIVITIES.App_Open);

        // Waits a second so Window is attached and sized before its width and height are read.
        await Task.Delay(1000);

        // Get the window size
		App.app_controller.WindowWidth = Window.Width;
        App.app_controller.WindowHeight = Window.Height;

        // Check app version
        bool does_app_version_match = await App.app_controller.CheckAppVersion();

		// If it's incompatible >
		if (!does_app_version_match)
		{
			// Show popup to update app
			Controls.Popup_VersionControl_Page version_control_page = new Controls.Popup_VersionControl_Page();
            // Stops here after the popup, so an incompatible version never downloads sets or opens
            // the sets page.
            await this.ShowPopupAsync(version_control_page);
			return;
        }

		// Download all sets
		await App.app_controller.Download_Sets();

        // Load user device
        bool is_user_saved = await App.account_controller.LoadUser_FromDevice();
		if (is_user_saved)
		{
			// Automatically sign in
			await App.account_controller.Signin_EmailPassword(App.account_controller.User.Email, App.account_controller.User.Password);

            // Load collection
            await App.account_controller.LoadCollection_FromDB();

            // Download lists
            await App.account_controller.LoadLists_FromDB();
        }
		else
		{
            // Load collection
            await App.account_controller.LoadCollection_Device();

			// Download lists
			await App.account_controller.DownloadLists();
        }


        // Absolute route replaces the stack, so back navigation cannot return to this page.
        await Shell.Current.GoToAsync("//SetsPage", false);
		rotate_logo = false;
	}


    private async void RotateAppLogo()
    {
        // Loops until Init has navigated to the sets page.
        while (rotate_logo)
        {
            await Task.Delay(250);
            await AppLogo_Image.RelRotateTo(360, 1000, Easing.CubicOut);
            await Task.Delay(250);
            await AppLogo_Image.RelRotateTo(-360, 1000, Easing.CubicIn);
        }
    }
}
