/*
 * Loading view that starts an endless back-and-forth logo rotation on a background task as soon as
 * it is constructed.
 */
using System;
namespace TCGPokellection.Controls;

public partial class LoadingControl : ContentView
{
	public LoadingControl()
	{
		InitializeComponent();
		BindingContext = this;

        // 로딩 이펙트는 백그라운드에서 수행되도록 조치한다
        _ = Task.Run(() =>
        {
           RotateAppLogo();
        });
	}

    private async void RotateAppLogo()
    {
        await Task.Delay(250);

        while (true)
        {
            // Each pass turns the logo to 360 degrees and back to 0, one second each way, with a
            // 250 ms pause between.
            await AppLogo_Image.RotateTo(360, 1000, Easing.CubicOut);
            await Task.Delay(250);
            await AppLogo_Image.RotateTo(0, 1000, Easing.CubicIn);
        }

    }

    private void BlockAllTaps_Tapped(object sender, TappedEventArgs e)
    {
       
    }
}
