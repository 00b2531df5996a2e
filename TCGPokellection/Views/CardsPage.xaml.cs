/*
 * Shows the cards of one expansion in a list view whose tiles are built in code. Navigation hands
 * in the set, the expansion and a load flag. LoadData then downloads the cards, marks repeated
 * product ids as variants, sets each card's owned state from the device collection and replaces
 * Cards, which also refreshes the header count. Tapping a tile's icon toggles ownership through
 * UpdateCollection. AddCardToList lets the user pick a list and opens a popup, with page_busy
 * turning away a second pick while one is open.
 */
using CommunityToolkit.Maui.Views;
using DataLibrary.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TCGPokellection.Controls;

namespace TCGPokellection.Views;

public partial class CardsPage : ContentPage, IQueryAttributable
{
    private ObservableCollection<CardsModel> cards = new();
    private SetsModel current_set = new();
    private ExpansionsModel current_expansion = new();
    private bool page_busy;

    /// <summary>
    /// Setting Cards raises changes for both Cards and Expansion_CardCount, so the header follows
    /// whole replacements; adding to or removing from the collection in place updates neither.
    /// </summary>
    public ObservableCollection<CardsModel> Cards
    {
        get => cards;
        set
        {
            cards = value;
            OnPropertyChanged(nameof(Cards));
            OnPropertyChanged(nameof(Expansion_CardCount));
        }
    }

    public int Expansion_CardCount => Cards.Count;

    // Three cards a row, with room for the tile margins.
    public double Card_3x3_Width => App.app_controller.WindowWidth / 3 - 8;

    public bool ShowFadedImagesOnCardsNotInCollection => App.app_controller.ShowFadedImagesOverCardsNotInCollection;

    /// <summary>
    /// Each get returns a new Command; tiles bind to it through the page and pass their own card as
    /// the parameter.
    /// </summary>
    public ICommand UpdateCollection_Command => new Command<CardsModel>(UpdateCollection);
    public ICommand AddCardToList_Command => new Command<CardsModel>(async (card) => await AddCardToList(card));

    public CardsPage()
    {
        InitializeComponent();
        BindingContext = this;

        // The header is the count label from CountLabel, bound through this page's BindingContext.
        Cards_SFListView.HeaderTemplate = new DataTemplate(CountLabel);
        Cards_SFListView.ItemTemplate = CreateCardGridItemTemplate();
    }

    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // The query must hold "set", "expansion" and "load_data"; a missing key or a non-bool flag
        // throws, and an expansion that is not an ExpansionsModel makes the title line throw.
        current_set = query["set"] as SetsModel;
        current_expansion = query["expansion"] as ExpansionsModel;
        Title = current_expansion.tcg_sets_name_display;

        // With the flag false the cards already on the page are kept.
        if ((bool)query["load_data"])
            await LoadData();
    }

    private async Task LoadData()
    {
        LoadingIndicator.IsVisible = true;

        var downloaded = await App.app_controller.Download_SelectedExpansionsCards(current_expansion.tcg_sets_group_id, current_set.set_name, current_expansion.tcg_sets_name_display);

        // A row whose product id came earlier is a variant of that card (another subType): it is
        // marked, and shown only while Show Variants is on.
        var products = new HashSet<int>();
        var shown = new ObservableCollection<CardsModel>();
        foreach (var card in downloaded)
        {
            // HashSet.Add returns false for a product id already seen. Example: product ids 7, 7,
            // 9 give ShowSubType false, true, false, and with Show Variants off only two cards are
            // shown.
            card.ShowSubType = !products.Add(card.tcg_cards_product_id);
            // Each card scans the whole device collection, so the cost grows with cards times
            // collection size.
            card.IsInCollection = App.account_controller.DeviceCollection.Any(x => x.card.tcg_cards_id == card.tcg_cards_id);
            if (App.app_controller.ShowVariants || !card.ShowSubType)
                shown.Add(card);
        }
        // Assigning one finished collection raises the change notifications once, not per card.
        Cards = shown;

        LoadingIndicator.IsVisible = false;
    }

    private void UpdateCollection(CardsModel card)
    {
        if (card.IsInCollection)
            App.account_controller.RemoveCardFromCollection_Device(card);
        else
            App.account_controller.AddCardToCollection_Device(card);

        // The flag is flipped after the device collection call, and its change notification also
        // swaps CollectionIconSource.
        card.IsInCollection = !card.IsInCollection;
    }

    private async Task AddCardToList(CardsModel card)
    {
        // page_busy keeps a second pick from opening while the action sheet or popup is still up.
        if (card == null || page_busy)
            return;
        page_busy = true;

        var lists = App.account_controller.Lists;
        string list_name = await DisplayActionSheet("Add to list", "Cancel", null, lists.Select(x => x.Name).ToArray());
        // With duplicate list names the first match is used; a returned name matching no list
        // opens no popup.
        var list = lists.FirstOrDefault(x => x.Name == list_name);
        if (list != null)
            await this.ShowPopupAsync(new Popup_AddCardToListPage(list, new ListCardsModel { Card = card, Quantity = 1 }, true));

        // Clearing the selection lets the same card be tapped again.
        Cards_SFListView.SelectedItem = null;
        page_busy = false;
    }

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
        // The bottom margin of 10 separates the count from the first row of cards.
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
