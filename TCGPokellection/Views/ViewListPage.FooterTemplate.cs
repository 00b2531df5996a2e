/*
 * Builds the data template for the list's footer: a grid with a single centred, bold "End of
 * Results" label whose colour follows the app theme.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using DataLibrary.Models;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Graphics.Text;

namespace TCGPokellection.Views;

public partial class ViewListPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// The footer label is visible only while the bound NoMoreResults is true.
    /// </summary>
    private DataTemplate CreateFooterTemplate()
    {
        // The factory runs each time the template's content is created, so every list gets its own
        // grid and label.
        return new DataTemplate(() =>
        {
            var grid = new Grid();

            var label = new Label
            {
                Text = "End of Results",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 40, 0, 0)
            };

            // The path resolves against the footer's BindingContext. That context must expose
            // NoMoreResults, or the label keeps its default visibility.
            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(NoMoreResults)));
            // Light theme uses Primary_lightTheme, dark theme uses Primary.
            label.SetAppThemeColor(Label.TextColorProperty,
                (Color)Application.Current.Resources["Primary_lightTheme"],
                (Color)Application.Current.Resources["Primary"]);

            grid.Children.Add(label);
            return grid;
        });
    }
}
