/*
 * A popup with the shared window-based sizing that offers one action, opening the app download
 * link in the browser. The busy flag guards that action so repeated taps while the browser opens
 * are ignored.
 */
using CommunityToolkit.Maui.Views;
using System.Windows.Input;

namespace TCGPokellection.Controls;

public partial class Popup_VersionControl_Page : Popup
{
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
    /// <summary>
    /// Returns a new Command on each read; the lambda awaits OpenDownloadPage, so the busy guard
    /// covers the whole call.
    /// </summary>
    public ICommand OpenDownloadPage_Command => new Command(async () => await OpenDownloadPage());
    public Popup_VersionControl_Page()
	{
		InitializeComponent();
        BindingContext = this;
        Init();
	}

    void Init()
    {
        PopupWidth = App.app_controller.WindowWidth - 20;
        PopupHeightMax = App.app_controller.WindowHeight - (App.app_controller.WindowHeight / 6);
        ContentHeightMax = (PopupHeightMax / 2);
    }

    async Task OpenDownloadPage()
    {
        if (PageBusy) { return; }
        PageBusy = true;
        await Browser.OpenAsync(App.app_controller.AppDownloadLink);
        // The flag is cleared once the OpenAsync task completes, so the link can be opened again.
        PageBusy = false;
    }
}
