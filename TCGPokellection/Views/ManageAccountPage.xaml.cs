/*
 * Account and settings page that binds to itself and mirrors the signed-in user and two display
 * preferences held by shared app controllers. Each time the page appears it reloads those values
 * from the controllers. The toggle commands copy the bound values back to the controller and then
 * await its set calls. The sign-in and account-creation popups lead into each other through the
 * action they return, and a "success" action refreshes the page.
 */
using CommunityToolkit.Maui.Views;
using DataLibrary.Controllers;
using DataLibrary.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Controls.Shapes;
using System.Text.Json;
using TCGPokellection.Controls;

namespace TCGPokellection.Views;

public partial class ManageAccountPage : ContentPage
{
	private bool page_busy = false;
	private bool user_logged_in = false;
	private DataLibrary.Models.UserModel user = new DataLibrary.Models.UserModel();
	private bool show_variants = false;
	private bool fade_cards = false;

	/// <summary>
	/// Each setter raises change notification with the property name, so bindings update; the
	/// string must match the property name exactly.
	/// </summary>
	public bool PageBusy { get => page_busy; set { page_busy = value; OnPropertyChanged("PageBusy"); } }
	public bool UserLoggedIn { get => user_logged_in; set { user_logged_in = value; OnPropertyChanged("UserLoggedIn"); } }
	public DataLibrary.Models.UserModel User { get => user; set { user = value; OnPropertyChanged("User"); } }
	public bool ShowVariants { get => show_variants; set { show_variants = value; OnPropertyChanged("ShowVariants"); } }
	public bool FadeCards { get => fade_cards; set { fade_cards = value; OnPropertyChanged("FadeCards"); } }


	/// <summary>
	/// Being expression-bodied, each of these properties builds a new Command on every read.
	/// </summary>
	public System.Windows.Input.ICommand ShowPopup_SignInOrCreateAccount_Command => new Command(() => { ShowPopup_SignInOrCreateAccount("signin"); });
	public System.Windows.Input.ICommand GoTo_AccountPage_Command => new Command(async () => { await GoTo_AccountPage(); });
	public System.Windows.Input.ICommand Toggle_ShowVariants_Command => new Command(async () => { await Toggle_ShowVariants(); });
	public System.Windows.Input.ICommand Toggle_FadeCards_Command => new Command(async () => { await Toggle_FadeCards(); });
	public System.Windows.Input.ICommand SendEmail_Command => new Command(async () => { await SendEmail(); });

	public ManageAccountPage()
	{
		InitializeComponent();

		BindingContext = this;
	}
	private void Init()
	{
		// A user Id above zero counts as signed in; zero or less means no one is signed in.
		UserLoggedIn = App.account_controller.User.Id > 0;
		User = App.account_controller.User;
		ShowVariants = App.app_controller.ShowVariants;
		FadeCards = App.app_controller.ShowFadedImagesOverCardsNotInCollection;
	}
	private async void ShowPopup_SignInOrCreateAccount(string action)
	{
		// Starts as an empty object rather than null, and keeps that value if the action matches
		// neither case.
		object? result = new { };
		switch (action)
		{
			case "create_account":
				Popup_CreateAccount_Page create_account_popup = new Popup_CreateAccount_Page();
				result = await this.ShowPopupAsync(create_account_popup);
				break;
			case "signin":
				Popup_Signin_Page signin_popup = new Popup_Signin_Page();
				result = await this.ShowPopupAsync(signin_popup);
				break;
		}

		if (result != null)
		{
			// Read as dynamic so any returned object exposing an Action member works; the member
			// is resolved at run time.
			var res = result as dynamic;
			if (res.Action != null)
			{
				string? popup_action = res.Action as string;
				switch (popup_action)
				{
					case "success":
						Init();
						break;
					case "goto_create_account":
						// Reopens the other popup after this one closes, letting the user switch
						// back and forth between signing in and creating an account.
						ShowPopup_SignInOrCreateAccount("create_account");
						break;
					case "goto_signin":
						ShowPopup_SignInOrCreateAccount("signin");
						break;
				}
			}
		}
	}
	private async Task GoTo_AccountPage()
	{
		await Shell.Current.GoToAsync(nameof(AccountPage), true);
	}
	private async Task Toggle_ShowVariants()
	{
		// Copies the page's current bound value to the controller, then awaits Set_ShowVariants.
		App.app_controller.ShowVariants = ShowVariants;
		await App.app_controller.Set_ShowVariants();
	}
	private async Task Toggle_FadeCards()
	{
		App.app_controller.ShowFadedImagesOverCardsNotInCollection = FadeCards;
		await App.app_controller.Set_ShowFadedCards();
	}
	private async Task SendEmail()
	{
		// If the device cannot compose email, the command does nothing.
		if (Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
		{
			string subject = "TCG POKELLECTION - Questions/Concerns";
			string[] recipients = new[] { "support@studio.example", "contact@studio.example" };

			var message = new EmailMessage
			{
				Subject = subject,
				BodyFormat = EmailBodyFormat.PlainText,
				To = new List<string>(recipients)
			};

			await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message);
		}
	}



	protected override void OnAppearing()
	{
		base.OnAppearing();

		// Runs on every appearance, so the page reflects controller changes made on other pages or
		// in popups.
		Init();
	}
	protected override bool OnBackButtonPressed()
	{
		// Back toggles the flyout instead of navigating; returning true marks the press as
		// handled.
		Shell.Current.FlyoutIsPresented = !Shell.Current.FlyoutIsPresented;
		return true;
	}
}
