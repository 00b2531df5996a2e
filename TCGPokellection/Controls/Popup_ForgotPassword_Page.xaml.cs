/*
 * Popup that asks for an email address and sends a password-reset link to it, sized from the app
 * window. Its command passes through a busy guard, Validate, a loading popup and the account
 * controller's send call. Afterwards it closes itself and shows a toast naming the trimmed
 * address.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using InputKit.Shared.Validations;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TCGPokellection.Controls;

public partial class Popup_ForgotPassword_Page
{
    bool page_busy;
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

    public ICommand SendLink_Command => new Command(async () => await SendLink());

    public Popup_ForgotPassword_Page()
    {
        InitializeComponent();

        BindingContext = this;

        Init();
    }

    void Init()
    {
        PopupWidth = App.app_controller.WindowWidth - 20;

        PopupHeightMax = App.app_controller.WindowHeight - (App.app_controller.WindowHeight / 6);

        ContentHeightMax = PopupHeightMax / 2;
    }

    bool Validate()
    {
        var result = true;

        // A result flag is collected instead of returning early, so every invalid entry shows its
        // message; here Email_Entry is the only entry.
        if (!Email_Entry.IsValid)
        {
            result = false;

            Email_Entry.DisplayValidation();
        }

        return result;
    }

    async Task SendLink()
    {
        if (PageBusy)
            return;

        PageBusy = true;

        if(!Validate())
        {
            PageBusy = false;

            return;
        }

        var loading = new Popup_LoadingPage();

        Application.Current.MainPage.ShowPopup(loading);

        // No result is checked here, so the popup closes and the success toast appears once the
        // awaited call completes.
        await App.account_controller.SendForgotPasswordLink(Email_Entry.Text.Trim());

        loading.Close();

        this.Close();

        await Toast.Make("Forgot password link sent to " + Email_Entry.Text.Trim(),
                       CommunityToolkit.Maui.Core.ToastDuration.Long,
                       14).Show();

        // The flag is reset only after the close and the toast, so taps during those awaits are
        // still ignored.
        PageBusy = false;
    }
}
