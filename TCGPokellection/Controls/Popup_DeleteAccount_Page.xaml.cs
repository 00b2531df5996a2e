/*
 * Confirmation popup for deleting the signed-in account. It binds to itself, sizes itself from the
 * app window, and exposes a command that runs the deletion. A PageBusy flag blocks repeat taps
 * while validation, a loading popup and the account controller's delete call run. On success it
 * logs the activity and navigates back; on failure it only re-enables the command.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using DataLibrary;
using InputKit.Shared.Validations;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TCGPokellection.Controls;

public partial class Popup_DeleteAccount_Page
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

    public ICommand DeleteAccount_Command => new Command(async () => await DeleteAccount());

    public Popup_DeleteAccount_Page()
    {
        InitializeComponent();

        BindingContext = this;

        Init();
    }

    void Init()
    {
        PopupWidth = App.app_controller.WindowWidth - 20;

        // Takes one sixth off the window height, so a 600-unit window gives a 500 max popup height
        // and a 250 max content height.
        PopupHeightMax = App.app_controller.WindowHeight - (App.app_controller.WindowHeight / 6);

        ContentHeightMax = PopupHeightMax / 2;
    }

    async Task DeleteAccount()
    {
        // Guards against a second tap starting another deletion while one is still awaiting.
        if (PageBusy)
            return;

        PageBusy = true;

        // The email is read before the delete call, so the logged activity uses the address from
        // before deletion.
        var user_email = App.account_controller.User.Email;

        if (!Delete_Entry.IsValid)
        {
            Delete_Entry.DisplayValidation();

            // Cleared on both failure paths so the user can retry; on success it stays set because
            // the popup closes.
            PageBusy = false;

            return;
        }

        var loading = new Popup_LoadingPage();

        Application.Current.MainPage.ShowPopup(loading);

        if(await App.account_controller.DeleteAccount())
        {
            loading.Close();

            this.Close();

            App.app_controller.SaveActivity(ACTIVITIES.Account_Deleted, user_email ?? "");

            await Shell.Current.GoToAsync("..");
        }
        else
        {
            loading.Close();

            PageBusy = false;
        }
    }
}
