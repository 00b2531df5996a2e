/*
 * Shows a yes/no popup that closes with a true or false result matching the clicked button.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;
using System;

namespace TCGPokellection.Controls;

public partial class SimplePopup : Popup
{
    public SimplePopup()
    {
        InitializeComponent();
    }

    /// <summary>
    /// CloseAsync hands this value to whoever awaits the popup's result.
    /// </summary>
    async void OnYesButton_Clicked(object? sender, System.EventArgs e) => await CloseAsync(true);
    async void OnNoButton_Clicked(object? sender, System.EventArgs e) => await CloseAsync(false);
}
