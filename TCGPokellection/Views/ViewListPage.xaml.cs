/*
 * Shows one saved card list as a page that loads cards in batches and can sort, rename, delete and
 * copy the list. The page is its own binding context: a ListModel arrives through Shell query
 * attributes as FullList, and List holds the prefix of FullList's cards that has been added to the
 * list view so far. TryLoadMoreCards moves cards from FullList into List in batches, and Sort
 * reorders FullList.Cards, clears List and refills it. PageBusy keeps the rename, delete,
 * detail-popup and paging actions from running while another of them is running. Totals come from
 * the matching entry in App.account_controller.Lists, found by Id, rather than from the page's own
 * copy.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;

using DataLibrary.Models;

using Firebase.Auth;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;

using Plugin.MauiMTAdmob.Controls;

using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;

using Syncfusion.Maui.ListView;
using TCGPokellection.Controls;
using DataLibrary;

namespace TCGPokellection.Views;

public partial class ViewListPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// Each property setter raises OnPropertyChanged so that XAML bindings on this page refresh.
    /// This works because the page is its own BindingContext.
    /// </summary>
    public bool PageBusy { get => page_busy; set { page_busy = value; OnPropertyChanged(nameof(PageBusy)); } }
    public ListModel List { get => list; set { list = value; OnPropertyChanged(nameof(List)); } }
    public ListModel FullList { get => full_list; set { full_list = value; OnPropertyChanged(nameof(FullList)); } }
    public float TotalListValue { get => total_list_value; set { total_list_value = value; OnPropertyChanged(nameof(TotalListValue)); } }
    public int TotalListCount { get => total_list_count; set { total_list_count = value; OnPropertyChanged(nameof(TotalListCount)); } }
    public bool NoMoreResults { get => no_more_results; set { no_more_results = value; OnPropertyChanged(nameof(NoMoreResults)); } }
    /// <summary>
    /// A new Command is built on every read of the property. It calls TryLoadMoreCards, which does
    /// nothing while PageBusy is set.
    /// </summary>
    public ICommand TryLoadMoreCards_Command { get {
            return new Command(() =>
            {
                TryLoadMoreCards();
            });
        } 
    }

    public ICommand ViewCardDetails_Command
    {
        get
        {
            // Gets the tapped ListCardsModel as the command parameter and opens its detail popup.
            return new Command<ListCardsModel>(async (ListCardsModel card) =>
            {
                await ViewCardDetails(card);
            });
        }
    }

    /// <summary>
    /// These strings must match the case labels in Sort exactly. A selected label that matches no
    /// case leaves the order unchanged.
    /// </summary>
    string[] sort_options = new string[] { "Name: A to Z", "Name: Z to A", "Quantity: Low to High","Quantity: High to Low",
    "Condition: Best to Worse","Condition: Worst to Best", "Price: Low to High","Price: High to Low"};
    ListModel list = new ListModel();
    ListModel full_list = new ListModel();
    bool page_busy;
    float total_list_value;
    int total_list_count;
    bool no_more_results;
    /// <summary>
    /// Batch size for TryLoadMoreCards. Each call appends at most this many cards to List.
    /// </summary>
    int amount_of_cards_to_load = 25;

    public ViewListPage()
	{
		InitializeComponent();
		// Setting the page as its own binding context lets the XAML bind straight to PageBusy,
		// List, the totals and the commands.
		BindingContext = this;

        CardList_SFListView.ItemTemplate = new DataTemplate(CreateCardListItem);
        CardList_SFListView.FooterTemplate = CreateFooterTemplate();
    }

	/// <summary>
	/// Runs after ApplyQueryAttributes has set FullList. It adds the toolbar items, fills the title
	/// and totals, then loads the first batch of cards.
	/// </summary>
	async Task Init()
	{
        LoadingIndicator.IsVisible = true;
        SetupToolbarItems();

        Title = FullList.Name;
        SortOptionSelected_Label.Text = "Select an Option";

        // GetListValue is async void and is not awaited here. TotalListValue is updated whenever
        // its background database update finishes, which may be after Init returns.
        GetListValue();
        GetListCount();
        await Task.Delay(500);
        
        if (FullList.Cards.Count == 0)
            NothingFound_Label.IsVisible = true;

        // PageBusy is cleared before TryLoadMoreCards because that method returns at once while
        // the flag is set.
        PageBusy = false;
        LoadingIndicator.IsVisible = false;
        TryLoadMoreCards();
    }
    async void GetListValue()
    {
        // The values are recomputed on a worker thread. They are then read from the stored list
        // with the same Id, not from FullList.
        await Task.Run(() => App.account_controller.UpdateListValues_FromDB(FullList));
        TotalListValue = App.account_controller.Lists.FirstOrDefault(x => x.Id == FullList.Id).Display_ListValue; 
    }
    void GetListCount()
    {
        TotalListCount = App.account_controller.Lists.FirstOrDefault(x => x.Id == FullList.Id).Display_ListCount; 
    }

    /// <summary>
    /// Appends the next batch from FullList, starting at List's current count. For example, with 60
    /// cards in FullList and 50 in List, the loop adds indexes 50 to 59 and stops at i = 10. List
    /// then holds all 60, so NoMoreResults becomes true.
    /// </summary>
    public void TryLoadMoreCards()
    {
        if (PageBusy)
            return;
        PageBusy = true;
        NoMoreResults = false;

        int current_list_count = List.Cards.Count;

        for (int i = 0; i < amount_of_cards_to_load; i++)
        {
            if (current_list_count +i >= FullList.Cards.Count)
                break;
            List.Cards.Add(FullList.Cards[current_list_count + i]);
        }

        PageBusy = false;

        // Uses >= so an empty FullList also reports no more results.
        if (List.Cards.Count >= FullList.Cards.Count)
            NoMoreResults = true;
    }
    /// <summary>
    /// Adds four secondary toolbar items, which are the same actions that iOS_MenuOptions offers in
    /// an action sheet.
    /// </summary>
    void SetupToolbarItems()
    {
        var info_item = new ToolbarItem
        {
            Text = "Info",
            Order = ToolbarItemOrder.Secondary
        };
        info_item.Clicked += Info_ToolbarItem_Clicked;
        ToolbarItems.Add(info_item);

        var rename_item = new ToolbarItem
        {
            Text = "Rename",
            Order = ToolbarItemOrder.Secondary
        };
        rename_item.Clicked += Rename_ToolbarItem_Clicked;
        ToolbarItems.Add(rename_item);

        var copy_item = new ToolbarItem
        {
            Text = "Copy To Clipboard",
            Order = ToolbarItemOrder.Secondary
        };
        copy_item.Clicked += CopyToClipboard_ToolbarItem_Clicked;
        ToolbarItems.Add(copy_item);

        var delete_item = new ToolbarItem
        {
            Text = "Delete",
            Order = ToolbarItemOrder.Secondary
        };
        delete_item.Clicked += Delete_ToolbarItem_Clicked;
        ToolbarItems.Add(delete_item);

    }


    /// <summary>
    /// Shows the same four actions as an action sheet. A null result or "Cancel" does nothing.
    /// </summary>
    async Task iOS_MenuOptions()
    {
        string[] options = new string[] { "Info", "Rename", "Copy To Clipboard", "Delete" };
        string selection = await DisplayActionSheet("", "Cancel", null, options);

        if (!string.IsNullOrEmpty(selection) && selection != "Cancel")
        {
            switch (selection)
            {
                case "Info":
                    await ShowInfoPage();
                    break;
                case "Rename":
                    await RenameList();
                    break;
                case "Copy To Clipboard":
                    await CopyListToClipboard();
                    break;
                case "Delete":
                    await DeleteList();
                    break;
            }
        }
    }
    /// <summary>
    /// Runs on each navigation to the page. When ads are off the container is cleared, and
    /// otherwise its banner is replaced by a new one.
    /// </summary>
    public async void HandleAds()
    {
        // Purchases are restored first so the IAP_AdsRemoved check below sees the restored state.
        await App.app_controller.RestoreIAP();

        if (App.app_controller.IAP_AdsRemoved)
        {
            AdContainer.IsVisible = false;
            AdContainer.IsEnabled = false;

            AdContainer.Clear();
        }
        else
        {
            AdContainer.IsVisible = true;
            AdContainer.IsEnabled = true;

            // A fresh banner always uses the Android banner id. Clearing the container first keeps
            // it to a single ad view.
            MTAdView ad = new MTAdView()
            {
                AdsId = App.app_controller.admob_bannerID_Android,
                AdSize = Plugin.MauiMTAdmob.Extra.BannerSize.SmartBanner,
            };
            AdContainer.Clear();
            AdContainer.Add(ad);

            // Records that a banner was shown, tagged with this page's name.
            App.app_controller.SaveActivity(ACTIVITIES.Advertisement_Banner, $"Page: {nameof(ViewListPage)}");
        }
    }

    async Task RenameList()
    {
        if (PageBusy)
            return;
        PageBusy = true;

        // The prompt limits input to 30 characters and starts with the current name. Cancel or an
        // empty entry leaves the name unchanged.
        var list_name = await DisplayPromptAsync("Rename List", "Enter a new name for the list.", "Rename", "Cancel", "", 30, null, FullList.Name);
        if (!string.IsNullOrEmpty(list_name))
        {
            // Names are checked with exact, case-sensitive equality against every stored list.
            // Submitting the list's own current name also finds a match and shows the alert.
            if (App.account_controller.Lists.FirstOrDefault(x => x.Name == list_name) == null)
            {
                FullList.Name = list_name;
                // The name is written to both FullList and the matching stored list before
                // SaveLists persists the stored lists.
                App.account_controller.Lists.Where(x => x.Id == FullList.Id).FirstOrDefault().Name = list_name;

                await App.account_controller.SaveLists();

                Title = FullList.Name;
            }
            else
                await DisplayAlert("Uh-Oh!", $"You already have a list named '{list_name}'. List names must be unique!", "Close");
        }

        // Called whenever the prompt was shown, whether or not the rename happened.
        App.app_controller.AdActionClicked(1);
        PageBusy = false;
    }

    async Task DeleteList()
    {
        if (PageBusy)
            return;
        PageBusy = true;

        // Only a confirmed delete removes the list and pops back one level in Shell navigation.
        if (await DisplayAlert("Delete List", "Are you sure you want to delete this list?", "Delete", "Cancel"))
        {
            await App.account_controller.DeleteList(FullList);
            await Microsoft.Maui.Controls.Shell.Current.GoToAsync("..", true);
        }
        App.app_controller.AdActionClicked(1);
        PageBusy = false;
    }

    async Task CopyListToClipboard()
    {
        // Every card in FullList is copied, not only those already paged into List.
        if (FullList == null || FullList.Cards.Count == 0)
        {
            await Toast.Make("Nothing to copy", CommunityToolkit.Maui.Core.ToastDuration.Short).Show();
            return;
        }

        StringBuilder sb = new StringBuilder();
        // Output looks like "TOTAL: 3 cards - $4.50", then one line per card in the form quantity,
        // name, condition abbreviation with spaces removed, then set and expansion. The currency
        // symbol depends on the current culture's "C" format.
        sb.AppendLine($"TOTAL: {FullList.Display_ListCount} cards - {FullList.Display_ListValue:C}");
        foreach (ListCardsModel item in FullList.Cards)
            sb.AppendLine($"{item.Quantity} {item.Card.tcg_CardsPage_DisplayName} ({item.Display_Condition_Abbreviation.Replace(" ", "")}) - {item.Card.CardSet}: {item.Card.CardExpansion}");

        await Clipboard.SetTextAsync(sb.ToString());
        App.app_controller.AdActionClicked(1);
    }

    /// <summary>
    /// Opens the add/edit popup for one card and waits for its result. Only a bool true result
    /// refreshes the totals and prunes List.
    /// </summary>
    async Task ViewCardDetails(ListCardsModel listCard)
    {
        if (PageBusy)
            return;
        PageBusy = true;

        App.app_controller.AdActionClicked(1);

        var card_popup = new Popup_AddCardToListPage(FullList, listCard, false);
        var result = await this.ShowPopupAsync(card_popup);
        // A dismissed popup or a non-bool result skips the refresh, but the selection is still
        // cleared below.
        if (result is bool success)
        {
            if (success)
            {
                GetListValue();
                GetListCount();

                // After a successful edit, the card is taken off the page only when the stored
                // list has no card with the same card id and condition. That covers a card removed
                // in the popup; an entry merged into the edited card has left FullList and goes too.
                if(App.account_controller.Lists.Where(x => x.Id == FullList.Id).FirstOrDefault().Cards.Where(x => x.Card.tcg_cards_id == listCard.Card.tcg_cards_id && x.Condition == listCard.Condition).FirstOrDefault() == null)
                    List.Cards.Remove(listCard);
                // Contains compares references, so any entry in List that the edit dropped from
                // FullList is removed. ToList takes a snapshot first so the collection is not
                // changed while it is being enumerated.
                foreach (var merged in List.Cards.Where(x => !FullList.Cards.Contains(x)).ToList())
                    List.Cards.Remove(merged);
            }
        }
        // Clearing the selection lets the same card be tapped again.
        CardList_SFListView.SelectedItem = null;
        PageBusy = false;
    }    
    async Task ShowInfoPage()
    {
        var popup = new Popup_ListInfoPage();

        await this.ShowPopupAsync(popup);

    }

    /// <summary>
    /// List is emptied first. FullList.Cards is then replaced with a newly ordered collection, and
    /// TryLoadMoreCards refills List from the start with the first batch in the new order.
    /// </summary>
    async Task Sort(string sort_option)
    {
        List.Cards.Clear();

        await Task.Run(() =>
        {
            // resorted_list is the same object as FullList, so the new Cards collection is
            // assigned to FullList itself. Assigning it back raises PropertyChanged.
            ListModel resorted_list = FullList;

            switch (sort_option)
            {
                case "Name: A to Z":
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderBy(x => x.Card.tcg_CardsPage_DisplayName).ToList());
                    break;

                case "Name: Z to A":
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderByDescending(x => x.Card.tcg_CardsPage_DisplayName).ToList());
                    break;

                case "Quantity: Low to High":
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderBy(x => x.Quantity).ToList());
                    break;

                case "Quantity: High to Low":
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderByDescending(x => x.Quantity).ToList());
                    break;

                case "Condition: Best to Worse":
                    // "Best to Worse" orders by the Condition value descending and "Worst to Best"
                    // orders it ascending.
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderByDescending(x => x.Condition).ToList());
                    break;

                case "Condition: Worst to Best":
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderBy(x => x.Condition).ToList());
                    break;

                case "Price: Low to High":
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderBy(x => x.Display_CardValue).ToList());
                    break;

                case "Price: High to Low":
                    resorted_list.Cards = new ObservableCollection<ListCardsModel>(resorted_list.Cards.OrderByDescending(x => x.Display_CardValue).ToList());
                    break;
            }

            FullList = resorted_list;
        });

        TryLoadMoreCards();
    }

    async Task ChangeSortOption()
    {
        var selection = await DisplayActionSheet("Sort Options", "Cancel", null, sort_options);
        // Picking the option already shown in the label does nothing, so the list is not re-sorted
        // needlessly.
        if (!string.IsNullOrEmpty(selection) && selection != "Cancel" && SortOptionSelected_Label.Text != selection)
        {
            Popup_LoadingPage popup_loading = new Popup_LoadingPage();
            // The loading popup stays open while sorting and is closed after Sort completes.
            this.ShowPopup(popup_loading);
            await Task.Delay(250);

            SortOptionSelected_Label.Text = selection;
            await Sort(selection);

            await popup_loading.CloseAsync();
        }
    }

    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Expects a "list" key in the navigation query. The as cast leaves FullList null if the
        // value is not a ListModel.
        FullList = query["list"] as ListModel;


        await Init();
    }
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        HandleAds();
    }

    // EVENTS
    private async void Info_ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await ShowInfoPage();
    }

    private async void Rename_ToolbarItem_Clicked(object sender, EventArgs e)
    {
         await RenameList();
    }

    private async void Delete_ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await DeleteList();
    }

    private async void CopyToClipboard_ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await CopyListToClipboard();
    }

    private async void iOS_Menu_ToolbarItem_Clicked(object sender, EventArgs e)
    {
        await iOS_MenuOptions();
    }

    private async void Sort_Tapped(object sender, TappedEventArgs e)
    {
        await ChangeSortOption();
    }
}
