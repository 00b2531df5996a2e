// Stand-in for Syncfusion.Maui.ListView: SfListView, an items view that builds one view per item
// (header, items in SpanCount columns, footer) inside a ScrollView, with tap selection and load-more.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.ListView;

/// <summary>
/// Visual tree: SfListView -> ScrollView -> Grid -> [header view], one view per item (its
/// BindingContext is the item), [Load More button], [footer view]. Header and footer share the
/// list view's BindingContext. Each item view carries a TapGestureRecognizer whose Command selects
/// its item (CommandParameter = the item).
/// </summary>
public class SfListView : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null,
        (lv, o, n) => lv.OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
    public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate), null, Rebuild);
    public static readonly BindableProperty HeaderTemplateProperty = Create(nameof(HeaderTemplate), typeof(DataTemplate), null, Rebuild);
    public static readonly BindableProperty FooterTemplateProperty = Create(nameof(FooterTemplate), typeof(DataTemplate), null, Rebuild);
    public static readonly BindableProperty ItemsLayoutProperty = Create(nameof(ItemsLayout), typeof(ItemsLayout), null,
        (lv, o, n) => lv.OnItemsLayoutChanged((ItemsLayout)o, (ItemsLayout)n));
    public static readonly BindableProperty ItemSizeProperty = Create(nameof(ItemSize), typeof(double), 48d, Relayout);
    public static readonly BindableProperty ItemSpacingProperty = Create(nameof(ItemSpacing), typeof(Thickness), new Thickness(0), Relayout);
    public static readonly BindableProperty ScrollBarVisibilityProperty = Create(nameof(ScrollBarVisibility), typeof(ScrollBarVisibility), ScrollBarVisibility.Default,
        (lv, o, n) => lv.ApplyScrollOptions());
    public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), typeof(ItemsLayoutOrientation), ItemsLayoutOrientation.Vertical,
        (lv, o, n) => { lv.ApplyScrollOptions(); lv.Relayout(); });
    public static readonly BindableProperty AutoFitModeProperty = Create(nameof(AutoFitMode), typeof(AutoFitMode), AutoFitMode.None, Relayout);
    public static readonly BindableProperty SelectionModeProperty = Create(nameof(SelectionMode), typeof(ListViewSelectionMode), ListViewSelectionMode.Single,
        (lv, o, n) => lv.OnSelectionModeChanged());
    public static readonly BindableProperty SelectionBackgroundProperty = Create(nameof(SelectionBackground), typeof(Color), null, null);
    public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay);
    public static readonly BindableProperty SelectionChangedCommandProperty = Create(nameof(SelectionChangedCommand), typeof(ICommand), null, null);
    public static readonly BindableProperty SelectionChangedCommandParameterProperty = Create(nameof(SelectionChangedCommandParameter), typeof(object), null, null);
    public static readonly BindableProperty LoadMoreCommandProperty = Create(nameof(LoadMoreCommand), typeof(ICommand), null, null);
    public static readonly BindableProperty LoadMoreCommandParameterProperty = Create(nameof(LoadMoreCommandParameter), typeof(object), null, null);
    public static readonly BindableProperty LoadMoreOptionProperty = Create(nameof(LoadMoreOption), typeof(LoadMoreOption), LoadMoreOption.None, Rebuild);

    static BindableProperty Create(string name, Type type, object defaultValue, Action<SfListView, object, object> changed) =>
        BindableProperty.Create(name, type, typeof(SfListView), defaultValue,
            propertyChanged: changed == null ? null : (b, o, n) => changed((SfListView)b, o, n));

    static void Rebuild(SfListView lv, object o, object n) => lv.Rebuild();
    static void Relayout(SfListView lv, object o, object n) => lv.Relayout();

    readonly ScrollView scrollView;
    readonly Grid itemsGrid;
    readonly Command selectItemCommand;
    readonly List<View> itemViews = new();
    View headerView;
    View footerView;
    Button loadMoreButton;
    INotifyCollectionChanged observedSource;

    public SfListView()
    {
        selectItemCommand = new Command(OnItemTapped);
        itemsGrid = new Grid();
        scrollView = new ScrollView { Content = itemsGrid };
        scrollView.Scrolled += OnScrolled;
        Content = scrollView;
        ApplyScrollOptions();
    }

    public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    /// <summary>A DataTemplate or DataTemplateSelector; its view gets the item as BindingContext.</summary>
    public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
    public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
    public DataTemplate FooterTemplate { get => (DataTemplate)GetValue(FooterTemplateProperty); set => SetValue(FooterTemplateProperty, value); }
    /// <summary>Null means a linear layout (one item per line).</summary>
    public ItemsLayout ItemsLayout { get => (ItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }
    /// <summary>Size of each item along the scroll direction when AutoFitMode is None.</summary>
    public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }
    public Thickness ItemSpacing { get => (Thickness)GetValue(ItemSpacingProperty); set => SetValue(ItemSpacingProperty, value); }
    public ScrollBarVisibility ScrollBarVisibility { get => (ScrollBarVisibility)GetValue(ScrollBarVisibilityProperty); set => SetValue(ScrollBarVisibilityProperty, value); }
    public ItemsLayoutOrientation Orientation { get => (ItemsLayoutOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }
    public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
    /// <summary>Colour behind a selected item (held; the item view's own background is left alone).</summary>
    public Color SelectionBackground { get => (Color)GetValue(SelectionBackgroundProperty); set => SetValue(SelectionBackgroundProperty, value); }
    public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
    /// <summary>The selected items (Multiple mode keeps several; the other modes at most one).</summary>
    public ObservableCollection<object> SelectedItems { get; } = new();
    /// <summary>Runs with SelectionChangedCommandParameter after a tap changed the selection.</summary>
    public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }
    public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }
    public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }
    public object LoadMoreCommandParameter { get => GetValue(LoadMoreCommandParameterProperty); set => SetValue(LoadMoreCommandParameterProperty, value); }
    public LoadMoreOption LoadMoreOption { get => (LoadMoreOption)GetValue(LoadMoreOptionProperty); set => SetValue(LoadMoreOptionProperty, value); }

    bool Vertical => Orientation != ItemsLayoutOrientation.Horizontal;
    int Span => Math.Max(1, ItemsLayout?.Span ?? 1);

    // ---- items ----

    void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
    {
        if (observedSource != null)
            observedSource.CollectionChanged -= OnCollectionChanged;
        observedSource = newSource as INotifyCollectionChanged;
        if (observedSource != null)
            observedSource.CollectionChanged += OnCollectionChanged;
        Rebuild();
    }

    void OnItemsLayoutChanged(ItemsLayout oldLayout, ItemsLayout newLayout)
    {
        if (oldLayout != null)
            oldLayout.PropertyChanged -= OnLayoutPropertyChanged;
        if (newLayout != null)
            newLayout.PropertyChanged += OnLayoutPropertyChanged;
        Relayout();
    }

    void OnLayoutPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => Relayout();

    void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (Dispatcher != null && Dispatcher.IsDispatchRequired)
        {
            // Rebuilding from the source later is right whatever the change was.
            Dispatcher.Dispatch(Rebuild);
            return;
        }
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= itemViews.Count:
                var index = e.NewStartingIndex;
                foreach (var item in e.NewItems)
                    InsertItemView(index++, item);
                break;
            case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= itemViews.Count:
                for (int i = 0; i < e.OldItems.Count; i++)
                    RemoveItemView(e.OldStartingIndex);
                DropSelectionNotIn(ItemsSource);
                break;
            case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0 && e.NewStartingIndex + e.NewItems.Count <= itemViews.Count:
                for (int i = 0; i < e.NewItems.Count; i++)
                {
                    RemoveItemView(e.NewStartingIndex + i);
                    InsertItemView(e.NewStartingIndex + i, e.NewItems[i]);
                }
                DropSelectionNotIn(ItemsSource);
                break;
            case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.OldStartingIndex < itemViews.Count && e.NewStartingIndex >= 0 && e.NewStartingIndex < itemViews.Count:
                var moved = itemViews[e.OldStartingIndex];
                RemoveItemView(e.OldStartingIndex);
                itemViews.Insert(e.NewStartingIndex, moved);
                itemsGrid.Children.Insert(FirstItemChild + e.NewStartingIndex, moved);
                break;
            default:
                Rebuild();
                return;
        }
        Relayout();
    }

    void InsertItemView(int index, object item)
    {
        var view = CreateItemView(item);
        itemViews.Insert(index, view);
        itemsGrid.Children.Insert(FirstItemChild + index, view);
    }

    // The grid's children are kept in display order: header, items, load-more button, footer.
    int FirstItemChild => headerView == null ? 0 : 1;

    void RemoveItemView(int index)
    {
        var view = itemViews[index];
        itemViews.RemoveAt(index);
        itemsGrid.Children.Remove(view);
    }

    View CreateItemView(object item)
    {
        var template = ItemTemplate;
        if (template is DataTemplateSelector selector)
            template = selector.SelectTemplate(item, this);
        var view = template == null ? new Label { Text = item?.ToString() } : AsView(template.CreateContent());
        view.BindingContext = item;
        view.GestureRecognizers.Add(new TapGestureRecognizer { Command = selectItemCommand, CommandParameter = item });
        return view;
    }

    static View AsView(object content) => content switch
    {
        View view => view,
        ViewCell cell => cell.View,
        _ => throw new InvalidOperationException($"SfListView templates must make a View, not {content?.GetType().Name ?? "null"}")
    };

    /// <summary>Makes every view again from the templates and the current items.</summary>
    void Rebuild()
    {
        if (itemsGrid == null)
            return;
        itemsGrid.Children.Clear();
        itemViews.Clear();
        headerView = HeaderTemplate == null ? null : AsView(HeaderTemplate.CreateContent());
        footerView = FooterTemplate == null ? null : AsView(FooterTemplate.CreateContent());
        loadMoreButton = LoadMoreOption == LoadMoreOption.Manual ? new Button { Text = "Load More", Command = new Command(RunLoadMore) } : null;

        if (headerView != null)
            itemsGrid.Children.Add(headerView);
        if (ItemsSource != null)
            foreach (var item in ItemsSource)
            {
                var view = CreateItemView(item);
                itemViews.Add(view);
                itemsGrid.Children.Add(view);
            }
        if (loadMoreButton != null)
            itemsGrid.Children.Add(loadMoreButton);
        if (footerView != null)
            itemsGrid.Children.Add(footerView);
        DropSelectionNotIn(ItemsSource);
        Relayout();
    }

    /// <summary>Places header, items (Span per line) and footer in the grid's lines.</summary>
    void Relayout()
    {
        if (itemsGrid == null)
            return;
        int span = Span;
        int itemLines = (itemViews.Count + span - 1) / span;
        int line = 0;
        var across = new List<GridLength>();
        for (int i = 0; i < span; i++)
            across.Add(GridLength.Star);
        var along = new List<GridLength>();
        var itemLength = AutoFitMode == AutoFitMode.None && ItemSize > 0 ? new GridLength(ItemSize) : GridLength.Auto;

        if (headerView != null)
        {
            Place(headerView, line++, 0, span);
            along.Add(GridLength.Auto);
        }
        for (int i = 0; i < itemViews.Count; i++)
            Place(itemViews[i], line + i / span, i % span, 1);
        for (int i = 0; i < itemLines; i++)
            along.Add(itemLength);
        line += itemLines;
        foreach (var extra in new View[] { loadMoreButton, footerView })
            if (extra != null)
            {
                Place(extra, line++, 0, span);
                along.Add(GridLength.Auto);
            }

        var spacing = ItemSpacing;
        itemsGrid.Padding = spacing;
        itemsGrid.RowDefinitions.Clear();
        itemsGrid.ColumnDefinitions.Clear();
        if (Vertical)
        {
            itemsGrid.RowSpacing = spacing.Top + spacing.Bottom;
            itemsGrid.ColumnSpacing = spacing.Left + spacing.Right;
            foreach (var l in along) itemsGrid.RowDefinitions.Add(new RowDefinition(l));
            foreach (var l in across) itemsGrid.ColumnDefinitions.Add(new ColumnDefinition(l));
        }
        else
        {
            itemsGrid.ColumnSpacing = spacing.Left + spacing.Right;
            itemsGrid.RowSpacing = spacing.Top + spacing.Bottom;
            foreach (var l in along) itemsGrid.ColumnDefinitions.Add(new ColumnDefinition(l));
            foreach (var l in across) itemsGrid.RowDefinitions.Add(new RowDefinition(l));
        }
    }

    void Place(View view, int line, int position, int span)
    {
        if (Vertical)
        {
            Grid.SetRow(view, line);
            Grid.SetColumn(view, position);
            Grid.SetRowSpan(view, 1);
            Grid.SetColumnSpan(view, span);
        }
        else
        {
            Grid.SetColumn(view, line);
            Grid.SetRow(view, position);
            Grid.SetColumnSpan(view, 1);
            Grid.SetRowSpan(view, span);
        }
    }

    void ApplyScrollOptions()
    {
        if (scrollView == null)
            return;
        scrollView.Orientation = Vertical ? ScrollOrientation.Vertical : ScrollOrientation.Horizontal;
        scrollView.VerticalScrollBarVisibility = ScrollBarVisibility;
        scrollView.HorizontalScrollBarVisibility = ScrollBarVisibility;
    }

    // ---- selection ----

    void OnItemTapped(object item)
    {
        switch (SelectionMode)
        {
            case ListViewSelectionMode.None:
                return;
            case ListViewSelectionMode.Multiple:
                if (!SelectedItems.Remove(item))
                    SelectedItems.Add(item);
                SelectedItem = SelectedItems.Count == 0 ? null : SelectedItems[^1];
                break;
            case ListViewSelectionMode.SingleDeselect when Equals(SelectedItem, item):
                SelectedItems.Clear();
                SelectedItem = null;
                break;
            default:
                if (Equals(SelectedItem, item))
                    return; // already selected: nothing changes
                SelectedItems.Clear();
                SelectedItems.Add(item);
                SelectedItem = item;
                break;
        }
        // The parameter is read now, so a binding to SelectedItem already has the new item.
        var command = SelectionChangedCommand;
        var parameter = SelectionChangedCommandParameter;
        if (command != null && command.CanExecute(parameter))
            command.Execute(parameter);
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // SelectedItem set from outside (e.g. cleared by the page) sets the selection.
        if (propertyName == nameof(SelectedItem) && SelectionMode != ListViewSelectionMode.Multiple)
        {
            var selected = SelectedItem;
            if (selected == null)
                SelectedItems.Clear();
            else if (SelectedItems.Count != 1 || !Equals(SelectedItems[0], selected))
            {
                SelectedItems.Clear();
                SelectedItems.Add(selected);
            }
        }
    }

    void OnSelectionModeChanged()
    {
        if (SelectionMode == ListViewSelectionMode.None)
        {
            SelectedItems.Clear();
            SelectedItem = null;
        }
        else if (SelectionMode != ListViewSelectionMode.Multiple && SelectedItems.Count > 1)
        {
            var keep = SelectedItem;
            SelectedItems.Clear();
            if (keep != null)
                SelectedItems.Add(keep);
        }
    }

    void DropSelectionNotIn(IEnumerable source)
    {
        var items = source?.Cast<object>().ToList() ?? new List<object>();
        foreach (var gone in SelectedItems.Where(s => !items.Contains(s)).ToList())
            SelectedItems.Remove(gone);
        if (SelectedItem != null && !items.Contains(SelectedItem))
            SelectedItem = SelectedItems.Count == 0 ? null : SelectedItems[^1];
    }

    // ---- load more ----

    void OnScrolled(object sender, ScrolledEventArgs e)
    {
        if (LoadMoreOption is not (LoadMoreOption.Auto or LoadMoreOption.AutoOnScroll))
            return;
        bool atEnd = Vertical
            ? scrollView.ScrollY + scrollView.Height >= scrollView.ContentSize.Height
            : scrollView.ScrollX + scrollView.Width >= scrollView.ContentSize.Width;
        if (atEnd)
            RunLoadMore();
    }

    void RunLoadMore()
    {
        var command = LoadMoreCommand;
        var parameter = LoadMoreCommandParameter;
        if (command != null && command.CanExecute(parameter))
            command.Execute(parameter);
    }
}
