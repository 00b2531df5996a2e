// Stand-in for Syncfusion.Maui.ListView: SfListView, an items view that builds one view per item
// (header, items in SpanCount columns, footer) inside a ScrollView, with tap selection and load-more.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.ListView;

/// <summary>
/// Visual tree: SfListView -> ScrollView -> Grid -> [header view], one view per item (its
/// BindingContext is the item), [footer view]. Header and footer take the list view's
/// BindingContext. A tap on an item's view selects the item.
/// </summary>
public class SfListView : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null,
        (lv, n) => lv.OnItemsSourceChanged((IEnumerable)n));
    public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate), null, Rebuild);
    public static readonly BindableProperty HeaderTemplateProperty = Create(nameof(HeaderTemplate), typeof(DataTemplate), null, Rebuild);
    public static readonly BindableProperty FooterTemplateProperty = Create(nameof(FooterTemplate), typeof(DataTemplate), null, Rebuild);
    public static readonly BindableProperty ItemsLayoutProperty = Create(nameof(ItemsLayout), typeof(ItemsLayout), null, Rebuild);
    public static readonly BindableProperty ItemSizeProperty = Create(nameof(ItemSize), typeof(double), 48d, Rebuild);
    public static readonly BindableProperty ItemSpacingProperty = Create(nameof(ItemSpacing), typeof(Thickness), new Thickness(0), Rebuild);
    public static readonly BindableProperty AutoFitModeProperty = Create(nameof(AutoFitMode), typeof(AutoFitMode), AutoFitMode.None, Rebuild);
    /// <summary>
    /// Orientation and ScrollBarVisibility are only stored here and have no effect on the layout,
    /// unlike Syncfusion, which lays out and scrolls horizontally when asked.
    /// </summary>
    public static readonly BindableProperty ScrollBarVisibilityProperty = Create(nameof(ScrollBarVisibility), typeof(ScrollBarVisibility), ScrollBarVisibility.Default, null);
    public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), typeof(ItemsLayoutOrientation), ItemsLayoutOrientation.Vertical, null);
    public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), typeof(ListViewSelectionMode), ListViewSelectionMode.Single, null);
    /// <summary>
    /// Stored only, so selected items are never highlighted, unlike Syncfusion.
    /// </summary>
    public static readonly BindableProperty SelectionBackgroundProperty = Create(nameof(SelectionBackground), typeof(Color), null, null);
    public static readonly BindableProperty SelectedItemProperty = Create(nameof(SelectedItem), typeof(object), null, null);
    public static readonly BindableProperty SelectionChangedCommandProperty = Create(nameof(SelectionChangedCommand), typeof(ICommand), null, null);
    public static readonly BindableProperty SelectionChangedCommandParameterProperty = Create(nameof(SelectionChangedCommandParameter), typeof(object), null, null);
    public static readonly BindableProperty LoadMoreCommandProperty = Create(nameof(LoadMoreCommand), typeof(ICommand), null, null);
    public static readonly BindableProperty LoadMoreOptionProperty = Create(nameof(LoadMoreOption), typeof(LoadMoreOption), LoadMoreOption.None, null);

    static BindableProperty Create(string name, Type type, object defaultValue, Action<SfListView, object> changed) =>
        BindableProperty.Create(name, type, typeof(SfListView), defaultValue,
            propertyChanged: changed == null ? null : (b, o, n) => changed((SfListView)b, n));

    static void Rebuild(SfListView lv, object n) => lv.Rebuild();

    readonly ScrollView scrollView;
    readonly Grid itemsGrid = new();
    INotifyCollectionChanged observedSource;

    public SfListView()
    {
        scrollView = new ScrollView { Content = itemsGrid };
        scrollView.Scrolled += OnScrolled;
        Content = scrollView;
    }

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
    public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
    /// <summary>A GridLayout places SpanCount items on a line; without one, one item a line.</summary>
    public ItemsLayout ItemsLayout { get => (ItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
    /// <summary>Height of each line of items when AutoFitMode is None.</summary>
    public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
    public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
    public ScrollBarVisibility ScrollBarVisibility { get => (ScrollBarVisibility)GetValue(ScrollBarVisibilityProperty); set => SetValue(ScrollBarVisibilityProperty, value); }
    public ItemsLayoutOrientation Orientation { get => (ItemsLayoutOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    public Color SelectionBackground { get => (Color)GetValue(SelectionBackgroundProperty); set => SetValue(SelectionBackgroundProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    /// <summary>Runs with SelectionChangedCommandParameter after a tap selected an item.</summary>
    public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
    public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
    public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
    public LoadMoreOption LoadMoreOption { get => (LoadMoreOption)GetValue(LoadMoreOptionProperty); set => SetValue(LoadMoreOptionProperty, value); }

    void OnItemsSourceChanged(IEnumerable source)
    {
        if (observedSource != null)
            observedSource.CollectionChanged -= OnCollectionChanged;
        observedSource = source as INotifyCollectionChanged;
        if (observedSource != null)
            observedSource.CollectionChanged += OnCollectionChanged;
        // A new source starts with nothing selected.
        SelectedItem = null;
        Rebuild();
    }

    void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (Dispatcher.IsDispatchRequired)
            Dispatcher.Dispatch(Rebuild);
        else
            Rebuild();
    }

    /// <summary>Makes the header, a view per item (SpanCount to a line) and the footer anew.</summary>
    void Rebuild()
    {
        int span = Math.Max(1, (ItemsLayout as GridLayout)?.SpanCount ?? 1);
        // Every item view is created again on each rebuild and all are kept at once, unlike
        // Syncfusion, which virtualizes and reuses item views.
        itemsGrid.Clear();
        itemsGrid.RowDefinitions.Clear();
        itemsGrid.ColumnDefinitions.Clear();
        for (int i = 0; i < span; i++)
            itemsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        itemsGrid.Padding = ItemSpacing;
        itemsGrid.RowSpacing = ItemSpacing.Top + ItemSpacing.Bottom;
        itemsGrid.ColumnSpacing = ItemSpacing.Left + ItemSpacing.Right;

        AddLine(HeaderTemplate?.CreateContent() as View, span);
        var line = AutoFitMode == AutoFitMode.None ? new GridLength(ItemSize) : GridLength.Auto;
        int index = 0;
        foreach (var item in ItemsSource ?? Array.Empty<object>())
        {
            if (index % span == 0)
                itemsGrid.RowDefinitions.Add(new RowDefinition(line));
            var view = ItemTemplate?.CreateContent() as View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Select(item)) });
            itemsGrid.Add(view, index++ % span, itemsGrid.RowDefinitions.Count - 1);
        }
        AddLine(FooterTemplate?.CreateContent() as View, span);
    }

    void AddLine(View view, int span)
    {
        if (view == null)
            return;
        itemsGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        itemsGrid.Add(view, 0, itemsGrid.RowDefinitions.Count - 1);
        Grid.SetColumnSpan(view, span);
    }

    void Select(object item)
    {
        // Every mode other than None acts as single selection, so Multiple keeps one item and a
        // tap never deselects, unlike Syncfusion.
        if (SelectionMode == ListViewSelectionMode.None || Equals(SelectedItem, item))
            return;
        SelectedItem = item;
        // Read after the selection changed, so a binding to SelectedItem already holds the item.
        var parameter = SelectionChangedCommandParameter;
        if (SelectionChangedCommand?.CanExecute(parameter) == true)
            SelectionChangedCommand.Execute(parameter);
    }

    void OnScrolled(object sender, ScrolledEventArgs e)
    {
        // Only AutoOnScroll is handled. With Manual nothing loads, unlike Syncfusion, which shows
        // a load-more button.
        if (LoadMoreOption == LoadMoreOption.AutoOnScroll && scrollView.ScrollY + scrollView.Height >= scrollView.ContentSize.Height
            && LoadMoreCommand?.CanExecute(null) == true)
            LoadMoreCommand.Execute(null);
    }
}
