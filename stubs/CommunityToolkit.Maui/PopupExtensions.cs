// Stand-in for CommunityToolkit.Maui: showing popups over a page, and the list of popups on screen.
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views;

public static class PopupExtensions
{
    static readonly List<Popup> open = new();

    /// <summary>The popups on screen now, in the order they were shown (last = topmost).
    /// A snapshot: showing or closing later does not change a list already read.</summary>
    public static IReadOnlyList<Popup> OpenPopups
    {
        get { lock (open) return open.ToArray(); }
    }

    /// <summary>Shows the popup over the page and returns at once.</summary>
    public static void ShowPopup(this Page page, Popup popup) => Show(page, popup);

    /// <summary>Shows the popup over the page; completes with the result it is closed with
    /// (null when closed without one).</summary>
    public static Task<object?> ShowPopupAsync(this Page page, Popup popup) => Show(page, popup).Task;

    static TaskCompletionSource<object?> Show(Page page, Popup popup)
    {
        var shown = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        popup.Shown = shown;
        popup.Host = page;
        // The page becomes the popup's parent: bindings, resources and Window resolve through it.
        // Navigation is untouched, so Shell.Current.CurrentPage stays the page.
        page.AddLogicalChild(popup);
        lock (open) open.Add(popup);
        Console.WriteLine($"[popup] shown {popup.GetType().Name}");
        return shown;
    }

    internal static void Dismiss(Popup popup, object? result)
    {
        var shown = popup.Shown;
        if (shown == null)
            return;
        popup.Shown = null;
        var page = popup.Host;
        popup.Host = null;
        lock (open) open.Remove(popup);
        page?.RemoveLogicalChild(popup);
        Console.WriteLine($"[popup] closed {popup.GetType().Name}");
        shown.TrySetResult(result);
    }
}
