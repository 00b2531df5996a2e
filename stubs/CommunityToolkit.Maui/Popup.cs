// Stand-in for CommunityToolkit.Maui: Popup, a view shown over a page, closed with an optional result.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Views;

/// <summary>
/// A view shown over the page that shows it (see <see cref="PopupExtensions"/>). Its XAML content
/// goes to <see cref="ContentView.Content"/>. While shown, the page is its logical parent.
/// </summary>
public class Popup : ContentView
{
    public static readonly BindableProperty ColorProperty =
        BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    /// <summary>Colour drawn behind the popup's content.</summary>
    public Color Color
    {
        get => (Color)GetValue(ColorProperty);
        set => SetValue(ColorProperty, value);
    }

    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    // Set while shown; completed with the result given to Close/CloseAsync.
    internal TaskCompletionSource<object?>? Shown;
    internal Page? Host;

    /// <summary>Closes the popup; the awaited ShowPopupAsync returns <paramref name="result"/>.
    /// Closing a popup that is not shown does nothing.</summary>
    public void Close(object? result = null) => PopupExtensions.Dismiss(this, result);

    public Task CloseAsync(object? result = null)
    {
        PopupExtensions.Dismiss(this, result);
        return Task.CompletedTask;
    }
}

/// <summary>The result a popup closes with, e.g. new PopupResult&lt;string&gt;("success").</summary>
public class PopupResult<T>
{
    public PopupResult(T action) => Action = action;

    public T Action { get; }
}
