// Stand-in for Syncfusion.Maui.ListView: the list view's layouts and option enums.
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.ListView;

/// <summary>How items are placed: <see cref="LinearLayout"/> (one per line) or <see cref="GridLayout"/>.</summary>
public abstract class ItemsLayout : BindableObject
{
    /// <summary>Items per line.</summary>
    internal abstract int Span { get; }
}

public class LinearLayout : ItemsLayout
{
    internal override int Span => 1;
}

public class GridLayout : ItemsLayout
{
    public static readonly BindableProperty SpanCountProperty =
        BindableProperty.Create(nameof(SpanCount), typeof(int), typeof(GridLayout), 2,
            validateValue: (b, v) => (int)v >= 1);

    /// <summary>Items per line (columns when vertical).</summary>
    public int SpanCount
    {
        get => (int)GetValue(SpanCountProperty);
        set => SetValue(SpanCountProperty, value);
    }

    internal override int Span => SpanCount;
}

public enum AutoFitMode
{
    /// <summary>Each item gets ItemSize.</summary>
    None,
    /// <summary>Each item is as tall as its content.</summary>
    Height,
    /// <summary>As Height, and follows its content's changes.</summary>
    DynamicHeight
}

/// <summary>What a tap on an item does to the selection.</summary>
public enum ListViewSelectionMode
{
    None,
    Single,
    /// <summary>As Single; tapping the selected item again clears the selection.</summary>
    SingleDeselect,
    Multiple
}

public enum LoadMoreOption
{
    None,
    /// <summary>A "Load More" button follows the items.</summary>
    Manual,
    /// <summary>LoadMoreCommand runs when the list is scrolled to its end.</summary>
    Auto,
    AutoOnScroll
}
