/*
 * Loading popup shown during account operations; after a short delay it sizes its container grid
 * to the main display.
 */
using System;
using System.Threading.Tasks;

namespace TCGPokellection.Controls;

public partial class Popup_LoadingPage
{
    public Popup_LoadingPage()
    {
        InitializeComponent();

        BindingContext = this; 
        
        Init();
    }

    async void Init()
    {
        await Task.Delay(100);

        // MainDisplayInfo reports width and height in pixels, not device-independent units.
        Container_Grid.WidthRequest = DeviceDisplay.MainDisplayInfo.Width;

        Container_Grid.HeightRequest = DeviceDisplay.MainDisplayInfo.Height;
    }
}
