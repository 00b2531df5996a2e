using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;

namespace TCGPokellection.Views;

public partial class CardsPage : ContentPage, IQueryAttributable
{
    Grid CountLabel()
    {
        Label label = new()
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
        };
        label.SetBinding
            ( Label.TextProperty
            , new Binding
              ( path: "Expansion_CardCount"
              , stringFormat: "{0} cards being shown below"
              )
            );
        // The first colour applies in light mode and the second in dark mode.
        label.SetAppTheme
            ( Label.TextColorProperty
            , FindResource("Primary_lightTheme")
            , FindResource("Primary")
            );
        // Phones get Micro and tablets Medium, while any other idiom keeps the label's default
        // size.
        label.FontSize = DeviceInfo.Idiom == DeviceIdiom.Phone
            ? Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            : DeviceInfo.Idiom == DeviceIdiom.Tablet
                ? Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                : label.FontSize;

        Grid mainStack = new Grid()
        {
            Children = 
                {label}
        };
        mainStack.Margin = new Thickness(0d, 0d, 0d, 10d);
        
        return mainStack;
    }

    /// <summary>
    /// Looks in the page's own resources first, then the application's, and returns null when
    /// neither has the key.
    /// </summary>
    object FindResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;

        return null;
    }
}
