// Stand-in for Syncfusion.Maui.ListView: the list view's layout and option enums.
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.ListView;

public abstract class ItemsLayout : BindableObject
{
}

/// <summary>Places SpanCount items on each line.</summary>
public class GridLayout : ItemsLayout
{
    public static readonly BindableProperty SpanCountProperty =
        BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2);

    public int SpanCount
    {
        get => (int)GetValue(SpanCountProperty);
        set => SetValue(SpanCountProperty, value);
    }
}

public enum AutoFitMode
{
    /// <summary>Each item gets ItemSize.</summary>
    None,
    /// <summary>Each item is as tall as its content.</summary>
    DynamicHeight
}

/// <summary>What a tap on an item does: nothing, or select it.</summary>
public enum ListViewSelectionMode
{
    None,
    Single
}

public enum LoadMoreOption
{
    None,
    /// <summary>LoadMoreCommand runs when the list is scrolled to its end.</summary>
    AutoOnScroll
}
