using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using TCGPokellection.ViewModels;
using DataLibrary.Models;
using Syncfusion.Maui.ListView.Helpers;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Graphics.Text;

namespace TCGPokellection.Views;

public partial class ViewListPage : ContentPage, IQueryAttributable
{
    public ViewListPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Expects a List&lt;string&gt; under "list": ["List", id] loads a saved list, ["Set", a, b]
    /// loads a set's cards. Anything else under "list" is ignored. Chips are set only after the
    /// download finishes so they reflect the loaded filters.
    /// </summary>
    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("list", out object list))
        {
            var data = list as List<string>;
            if (data == null) return;

            // An empty list throws here, and async void lets the exception escape to the UI
            // thread.
            if (data[0] == "List")
            {
                await ((ViewListPageViewModel)BindingContext).DownloadListAsync(data[1]);
                SetChips();
            }
            else if (data[0] == "Set")
            {
                await ((ViewListPageViewModel)BindingContext).DownloadCardsAsync(data[1], data[2]);
                SetChips();
            }
        }
    }

    /// <summary>
    /// The footer label is visible only while the bound NoMoreResults is true.
    /// </summary>
    private DataTemplate CreateFooterTemplate()
    {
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

            label.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(NoMoreResults)));
            // Light theme uses Primary_lightTheme, dark theme uses Primary.
            label.SetAppThemeColor(Label.TextColorProperty,
                (Color)Application.Current.Resources["Primary_lightTheme"],
                (Color)Application.Current.Resources["Primary"]);

            grid.Children.Add(label);
            return grid;
        });
    }

    /// <summary>
    /// Each filter chip and its layout are hidden when the filter is "All". The chip text is still
    /// updated so it is current when shown.
    /// </summary>
    private void SetChips()
    {
        var data = (ViewListPageViewModel)BindingContext;

        if (data != null) {
            // A null or empty name hides the chip and restores placeholder text.
            if (data.Name != string.Empty && data.Name != null)
            {
                this.ListNameChip.Text = data.Name;
                this.ListNameChip.IsVisible = true;
            }
            else
            {
                this.ListNameChip.Text = "List name";
                this.ListNameChip.IsVisible = false;
            }

            this.TypeFilterChip.Text = $"Type: {data.TypeFilter}";

            if (data.TypeFilter != "All")
            {
                this.TypeFilterChip.IsVisible = true;
                this.TypeFilterLayout.IsVisible = true;
            }
            else
            {
                this.TypeFilterChip.IsVisible = false;
                this.TypeFilterLayout.IsVisible = false;
            }

            this.ColorFilterChip.Text = $"Color: {data.ColorFilter}";

            if (data.ColorFilter != "All")
            {
                this.ColorFilterChip.IsVisible = true;
                this.ColorFilterLayout.IsVisible = true;
            }
            else
            {
                this.ColorFilterChip.IsVisible = false;
                this.ColorFilterLayout.IsVisible = false;
            }

            this.AttributeFIlterChip.Text = $"Attribute: {data.AttributeFilter}";

            if (data.AttributeFilter != "All")
            {
                this.AttributeFIlterChip.IsVisible = true;
                this.AttributeFilterLayout.IsVisible = true;
            }
            else
            {
                this.AttributeFIlterChip.IsVisible = false;
                this.AttributeFilterLayout.IsVisible = false;
            }
        }
    }
}
