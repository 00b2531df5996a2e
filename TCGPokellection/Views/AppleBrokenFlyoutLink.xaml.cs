/*
 * A page that, each time it appears, navigates straight to the SetsPage route.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;

namespace TCGPokellection.Views;

public partial class AppleBrokenFlyoutLink : ContentPage
{
	public AppleBrokenFlyoutLink()
	{
		InitializeComponent();

		BindingContext = this;
	}

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The // prefix makes the route absolute, and false skips the transition animation.
        await Shell.Current.GoToAsync("//SetsPage", false);
    }
}
