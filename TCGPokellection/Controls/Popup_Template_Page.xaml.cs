/*
 * Gives a popup the shared sizing setup: it binds to itself and derives a width and two height
 * caps from the app window. Each property raises a change notification when it is set.
 */
using CommunityToolkit.Maui.Views;

namespace TCGPokellection.Controls;

public partial class Popup_Template_Page : Popup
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
    public Popup_Template_Page()
	{
		InitializeComponent();
        BindingContext = this;
        Init();
    }

    void Init()
    {
        PopupWidth = App.app_controller.WindowWidth - 20;
        PopupHeightMax = App.app_controller.WindowHeight - (App.app_controller.WindowHeight / 6);
        // The content cap is half the popup cap, so a 900-tall window gives 750 and then 375.
        ContentHeightMax = (PopupHeightMax / 2);
    }
}
