// The lists pages (lists, view list) and the card popup driven on the stand-in phone.
using System.Text.Json;
using CommunityToolkit.Maui.Alerts;
using DataLibrary.Models;
using Microsoft.Maui.Storage;
using Phone;
using Device = Phone.Device;
using TCGPokellection.Controls;
using TCGPokellection.Views;
using Xunit;

namespace TCGPokellection.Tests;

/// <summary>
/// Tests in the same xUnit collection never run in parallel with each other, so only one of them
/// uses the shared database and the device storage at a time.
/// </summary>
[Collection("Database")]
public class ListTests : AppTest
{
    /// <summary>
    /// Every entry gets this as its set; most entries also get it as their expansion, so copied
    /// lines read "Scarlet &amp; Violet: Scarlet &amp; Violet" unless the expansion differs, as it
    /// does for card 7.
    /// </summary>
    const string SV = "Scarlet & Violet";

    /// <summary>
    /// Ids 1, 3, 4 and 7 map to fixed cards; any other id becomes "Card {id}" with a market price
    /// of 1. The number is padded to at least three digits, so 1030 stays "1030". A given price
    /// replaces the card's market price in the entry.
    /// </summary>
    static ListCardsModel Entry(int id, int quantity = 1, CardCondition condition = CardCondition.Near_Mint, float? price = null)
    {
        var (name, number, expansion, market) = id switch
        {
            1 => ("Sprigatito", "001/198", SV, 0.25f),
            3 => ("Miraidon ex", "081/198", SV, -1f),
            4 => ("Koraidon ex", "125/198", SV, 2.50f),
            7 => ("Meowscarada ex", "015/193", "Paldea Evolved", 3.00f),
            _ => ($"Card {id}", $"{id:000}", SV, 1f),
        };
        return new ListCardsModel
        {
            Card = new CardsModel { tcg_cards_id = id, tcg_cards_name = name, tcg_cards_cardNumber = number, CardSet = SV, CardExpansion = expansion, tcg_cards_price_market = price ?? market },
            Quantity = quantity,
            Condition = condition,
        };
    }

    /// <summary>
    /// The id is derived from the name, so two lists given the same name would also share an id.
    /// </summary>
    static ListModel NewList(string name, params ListCardsModel[] cards) => new() { Id = $"id_{name}", Name = name, Cards = new(cards) };

    /// <summary>Keeps the lists on the device as a guest's, starts the app and opens My Lists from the flyout.</summary>
    static async Task<ListsPage> GoToLists(params ListModel[] lists)
    {
        var account = NewAccountController();
        account.Lists = lists.ToList();
        // The lists are saved before the app starts, so the app finds them on the device when it
        // loads.
        await account.SaveLists();
        await Start();
        await Ui(() => Shell.Current.GoToAsync("//ListsPage"));
        return await Page<ListsPage>();
    }

    /// <summary>
    /// Waits until the page is idle and a row with the list's name is shown, taps the first such
    /// row, then waits for the list page to finish loading under that title. The test fails with a
    /// timeout if any of these never happens.
    /// </summary>
    static async Task<ViewListPage> Open(ListsPage lists, string name)
    {
        // Tapping before the rows are bound would find no row, because the page may still be
        // loading its lists.
        await Until(() => !lists.PageBusy && Screen.Rows<ListModel>(Screen.List(lists)).Any(r => ((ListModel)r.BindingContext).Name == name));
        await Ui(() => Host.Tap(Screen.Rows<ListModel>(Screen.List(lists)).First(r => ((ListModel)r.BindingContext).Name == name)));
        var page = await Page<ViewListPage>();
        // The title alone is not enough: the cards load after navigation, so the loading indicator
        // and the busy flag must also clear before rows can be read.
        await Until(() => page.Title == name && !page.FindByName<View>("LoadingIndicator").IsVisible && !page.PageBusy);
        return page;
    }

    /// <summary>
    /// Only the first list is opened; the other lists exist so that their names are taken.
    /// </summary>
    static async Task<ViewListPage> OpenList(params ListModel[] lists) => await Open(await GoToLists(lists), lists[0].Name);

    /// <summary>Each shown card row as "quantity name".</summary>
    static Task<List<string>> CardRows(ViewListPage page) => Ui(() => Screen.Rows<ListCardsModel>(Screen.List(page))
        .Select(r => string.Join(" ", Host.FindAll<Label>(r).Take(2).Select(l => l.Text))).ToList());

    /// <summary>The total value and card count shown at the top right.</summary>
    static Task<string> Totals(ViewListPage page) => Ui(() =>
        Screen.Text(((Grid)page.FindByName<Label>("SortOptionSelected_Label").Parent.Parent.Parent).Children.OfType<VerticalStackLayout>().Last()));

    /// <summary>
    /// Single throws when no toolbar item, or more than one, has that text.
    /// </summary>
    static Task Click(ViewListPage page, string item) => Ui(() => Host.Click(page.ToolbarItems.Single(x => x.Text == item)));

    /// <summary>
    /// Reads the JSON the app keeps under "my_lists", so assertions check what was saved to the
    /// device and not only what is in memory.
    /// </summary>
    static async Task<List<ListModel>> DeviceLists() => JsonSerializer.Deserialize<List<ListModel>>(await SecureStorage.GetAsync("my_lists"));

    /// <summary>
    /// Counts every time the prompt with this title was shown, whether it was answered or not.
    /// </summary>
    static int Prompts(string title) => Host.Dialogs.Count(d => d.StartsWith($"prompt '{title}'"));

    [Fact]
    public async Task CreateList_AsksName_RefusesTakenOrCancelled_AndTapOpensIt()
    {
        // Cleared so that the prompt counts start at zero for this test.
        Host.Dialogs.Clear();
        var page = await GoToLists();
        var create = await Ui(() => Host.FindAll<Button>(page).Single(b => b.Text == "Create List"));
        Assert.True(await Ui(() => page.FindByName<Label>("NothingFound_Label").IsVisible));

        // Three rounds: the first "Binder" creates the list, the second is refused because the
        // name is taken, and the third prompt gets no answer. Waiting for n prompts makes sure
        // each click's prompt is handled before the next click.
        foreach (var (answer, n) in new[] { ("Binder", 1), ("Binder", 2), (null, 3) })
        {
            // An answer is queued only for the first two rounds.
            if (answer != null) Answer(answer);
            await Ui(() => Host.Click(create));
            await Until(() => Prompts("Create New List") == n && !page.PageBusy);
        }

        // Only one list survives the three rounds, both in memory and on the device.
        Assert.Equal("Binder", Assert.Single(App.account_controller.Lists).Name);
        Assert.Equal("Binder", Assert.Single(await DeviceLists()).Name);
        Assert.Equal(new[] { "Binder" }, await Ui(() => Screen.Rows<ListModel>(Screen.List(page)).Select(Screen.Text).ToList()));
        Assert.False(await Ui(() => page.FindByName<Label>("NothingFound_Label").IsVisible));

        var view = await Open(page, "Binder");
        // The view page holds the controller's own list object, so edits made on the page change
        // the stored list itself.
        Assert.Same(App.account_controller.Lists[0], view.FullList);
    }

    [Fact]
    public async Task ViewList_Shows25Cards_LoadMoreShowsRest_AndEndOfResults()
    {
        // 30 cards, ids 1001 to 1030, which is more than the 25 rows shown at first.
        var page = await OpenList(NewList("Binder", Enumerable.Range(1001, 30).Select(id => Entry(id)).ToArray()));
        var list = await Ui(() => Screen.List(page));
        var end = await Ui(() => Host.FindAll<Label>(list).Single(l => l.Text == "End of Results"));

        Assert.Equal(25, (await CardRows(page)).Count);
        Assert.False(await Ui(() => end.IsVisible));

        // Moving the scroll position is what asks the page for its next batch of rows.
        await Ui(() => ((ScrollView)list.Content).SetScrolledPosition(0, 1));

        // The remaining 5 rows are added after the first 25, so the list now holds all 30.
        await Until(() => Screen.Rows<ListCardsModel>(list).Count == 30);
        // The last row is card 1030, so the rows keep the list's order after paging.
        Assert.Equal("1x Card 1030 1030", (await CardRows(page))[29]);
        Assert.True(await Ui(() => end.IsVisible));
    }

    [Fact]
    public async Task ViewList_ShowsValueWithDatabasePrices_AndCount_AndSortsByPrice()
    {
        var page = await OpenList(NewList("Binder", Entry(1), Entry(3), Entry(7, 2, price: 0.01f), Entry(4)));

        // The expected $8.75 is 0.25 + 2 × 3.00 + 2.50. Card 7 counts at 3.00 each and not at the
        // 0.01 stored in its entry, and card 3 adds nothing. The count of 5 adds up the quantities
        // 1 + 1 + 2 + 1.
        await Until(() => page.TotalListValue > 8);
        Assert.Equal("$8.75 | 5 cards", await Totals(page));
        // Before sorting, the rows keep the order in which the cards were added to the list.
        Assert.Equal(new[] { "1x Sprigatito 001/198", "1x Miraidon ex 081/198", "2x Meowscarada ex 015/193", "1x Koraidon ex 125/198" }, await CardRows(page));

        // Queued as the choice for the dialog that the tap on the sort control opens.
        Answer("Price: High to Low");
        // The tap goes to the label's grandparent view and not to the label itself.
        await Ui(() => Host.Tap((View)page.FindByName<Label>("SortOptionSelected_Label").Parent.Parent));

        // The label changes before the rows are re-sorted, so the test also waits for the loading
        // popup to close.
        await Until(() => page.FindByName<Label>("SortOptionSelected_Label").Text == "Price: High to Low" && Screen.Rows<ListCardsModel>(Screen.List(page)).Count == 4
            && !CommunityToolkit.Maui.Views.PopupExtensions.OpenPopups.OfType<Popup_LoadingPage>().Any());
        // Ordered by price from high to low: Meowscarada at 3.00, Koraidon at 2.50, Sprigatito at
        // 0.25, and Miraidon, which adds nothing to the value, last.
        Assert.Equal(new[] { "2x Meowscarada ex 015/193", "1x Koraidon ex 125/198", "1x Sprigatito 001/198", "1x Miraidon ex 081/198" }, await CardRows(page));
    }

    [Fact]
    public async Task ViewList_InfoPopup_OpensAndCloses()
    {
        var page = await OpenList(NewList("Binder"));
        // An empty list shows the nothing-found label instead of rows.
        Assert.True(await Ui(() => page.FindByName<Label>("NothingFound_Label").IsVisible));

        await Click(page, "Info");
        var info = await Shown<Popup_ListInfoPage>();
        await Ui(() => Host.Click(Host.FindAll<Button>(info).Single(b => b.Text == "Close")));

        // The popup counts as closed only once it has left the toolkit's set of open popups.
        await Until(() => !CommunityToolkit.Maui.Views.PopupExtensions.OpenPopups.Contains(info));
    }

    [Fact]
    public async Task ViewList_Rename_RefusesTakenName_SavesNewName()
    {
        // Cleared so that the alert check cannot match an alert from an earlier test.
        Host.Dialogs.Clear();
        var page = await OpenList(NewList("Binder", Entry(4)), NewList("Trades"));

        // "Trades" is the name of the second list, so this rename must be refused and the title
        // must stay "Binder".
        Answer("Trades");
        await Click(page, "Rename");
        await Until(() => Host.Dialogs.Any(d => d.StartsWith("alert 'Uh-Oh!': You already have a list named 'Trades'")) && !page.PageBusy);
        Assert.Equal("Binder", await Ui(() => page.Title));

        Answer("Favourites");
        await Click(page, "Rename");
        await Until(() => page.Title == "Favourites" && !page.PageBusy);

        // The renamed list keeps its place ahead of "Trades" in memory and in the saved JSON.
        Assert.Equal(new[] { "Favourites", "Trades" }, App.account_controller.Lists.Select(l => l.Name));
        Assert.Equal(new[] { "Favourites", "Trades" }, (await DeviceLists()).Select(l => l.Name));
    }

    [Fact]
    public async Task ViewList_CopyToClipboard_CopiesCards_EmptyListToastsNothingToCopy()
    {
        // Three lists: one with two entries in different conditions, one empty, and one with 26
        // cards, one more than a page.
        var lists = await GoToLists(NewList("Binder", Entry(7, 2), Entry(4, 1, CardCondition.Moderately_Played)), NewList("Empty"),
            NewList("Big", Enumerable.Range(1001, 26).Select(id => Entry(id)).ToArray()));
        var page = await Open(lists, "Binder");

        await Click(page, "Copy To Clipboard");
        await Until(() => Device.ClipboardText != null);
        // The header gives the card count and the value. Each entry then becomes "quantity name
        // number (condition) - set: expansion", with the condition shortened, for example
        // Near_Mint to NM and Moderately_Played to MP.
        Assert.Equal("TOTAL: 3 cards - $7.50\n2 Meowscarada ex 015/193 (NM) - Scarlet & Violet: Paldea Evolved\n"
            + "1 Koraidon ex 125/198 (MP) - Scarlet & Violet: Scarlet & Violet\n", Device.ClipboardText);

        // ".." returns to the lists page so that another list can be opened.
        await Ui(() => Shell.Current.GoToAsync(".."));
        page = await Open(lists, "Empty");
        // The number of toasts shown so far is taken first, so the wait below sees only the new
        // toast.
        int toasts = Toast.ShownTexts.Count;
        await Click(page, "Copy To Clipboard");
        await Until(() => Toast.ShownTexts.Count > toasts);
        Assert.Equal("Nothing to copy", Toast.ShownTexts[^1]);
        // Copying an empty list leaves the clipboard as it was after the Binder copy.
        Assert.StartsWith("TOTAL: 3 cards", Device.ClipboardText);

        // A list longer than one page is copied whole, before the rest is paged in.
        await Ui(() => Shell.Current.GoToAsync(".."));
        page = await Open(lists, "Big");
        await Click(page, "Copy To Clipboard");
        // The clipboard still holds the Binder text until this copy lands.
        await Until(() => !Device.ClipboardText.StartsWith("TOTAL: 3 cards"));
        // 26 cards at 1.00 each give $26.00. The last line is card 1026, which was not among the
        // first 25 rows, so the copy covers every card in the list.
        Assert.StartsWith("TOTAL: 26 cards - $26.00\n1 Card 1001 1001 (NM)", Device.ClipboardText);
        Assert.EndsWith("1 Card 1026 1026 (NM) - Scarlet & Violet: Scarlet & Violet\n", Device.ClipboardText);
    }

    [Fact]
    public async Task ViewList_Delete_AfterConfirm_RemovesListAndGoesBack()
    {
        var page = await OpenList(NewList("Binder", Entry(4)));

        // Queued as the answer to the delete confirmation.
        Answer("Delete");
        await Click(page, "Delete");

        // After the delete, the app navigates back to the lists page on its own.
        var lists = await Page<ListsPage>();
        await Until(() => lists.Lists.Count == 0);
        Assert.Empty(App.account_controller.Lists);
        Assert.Empty(await DeviceLists());
        Assert.True(await Ui(() => lists.FindByName<Label>("NothingFound_Label").IsVisible));
    }

    // ---- card popup (Popup_AddCardToListPage) opened by tapping a card row ----

    static async Task<Popup_AddCardToListPage> TapCard(ViewListPage page, int index)
    {
        // The index counts the rows in the order shown, not the list's stored order.
        await Ui(() => Host.Tap(Screen.Rows<ListCardsModel>(Screen.List(page))[index]));
        var popup = await Shown<Popup_AddCardToListPage>();
        // The popup loads its data after it appears, so it is used only once it is no longer busy.
        await Until(() => !popup.PageBusy);
        return popup;
    }

    /// <summary>
    /// "+" and "-" are labels that act as quantity steppers, so they are tapped rather than
    /// clicked.
    /// </summary>
    static Task TapLabel(Popup_AddCardToListPage popup, string text) => Ui(() => Host.Tap(Host.FindAll<Label>(popup).Single(l => l.Text == text)));
    /// <summary>
    /// Only visible buttons count, so hidden buttons with the same text do not make Single throw.
    /// </summary>
    static Task Press(Popup_AddCardToListPage popup, string text) => Ui(() => Host.Click(Host.FindAll<Button>(popup).Single(b => b.Text == text && b.IsVisible)));

    /// <summary>
    /// Also waits for the page to stop being busy, because the page applies the popup's result
    /// after the popup closes.
    /// </summary>
    static async Task Closed(ViewListPage page, Popup_AddCardToListPage popup) =>
        await Until(() => !CommunityToolkit.Maui.Views.PopupExtensions.OpenPopups.Contains(popup) && !page.PageBusy);

    /// <summary>
    /// Each entry is written as "quantity id condition", joined by ", " in list order, for example
    /// "2 7 Near_Mint".
    /// </summary>
    static string Stored(ListModel list) => string.Join(", ", list.Cards.Select(c => $"{c.Quantity} {c.Card.tcg_cards_id} {c.Condition}"));

    [Fact]
    public async Task CardPopup_EditQuantity_SavesToList()
    {
        var page = await OpenList(NewList("Binder", Entry(7)));

        var popup = await TapCard(page, 0);
        // The popup edits the list's own entry object, not a separate copy.
        Assert.Same(page.FullList.Cards[0], popup.Card);
        await TapLabel(popup, "+");
        await TapLabel(popup, "+");
        await TapLabel(popup, "-");
        // Starting from 1: +1 gives 2, +1 gives 3, and -1 gives 2.
        Assert.Equal(2, popup.Quantity);
        await Press(popup, "Save");
        await Closed(page, popup);

        // 2 copies of card 7 at 3.00 each give a count of 2 and a value of 6.
        await Until(() => page.TotalListCount == 2 && page.TotalListValue == 6);
        Assert.Equal(new[] { "2x Meowscarada ex 015/193" }, await CardRows(page));
        Assert.Equal("$6.00 | 2 cards", await Totals(page));
        Assert.Equal("2 7 Near_Mint", Stored((await DeviceLists())[0]));
    }

    [Fact]
    public async Task CardPopup_ConditionChange_MovesEntry_OrMergesWithSameCondition()
    {
        // Three entries: card 4 in Near_Mint, card 7 in Near_Mint twice, and card 7 in
        // Lightly_Played once.
        var page = await OpenList(NewList("Binder", Entry(4), Entry(7, 2), Entry(7, 1, CardCondition.Lightly_Played)));

        var popup = await TapCard(page, 0);
        // The picker index is set from the enum's integer value, which assumes the picker lists
        // the conditions in CardCondition order.
        await Ui(() => Named<UraniumUI.Material.Controls.PickerField>(popup, "Condition_Picker").SelectedIndex = (int)CardCondition.Moderately_Played);
        await Press(popup, "Save");
        await Closed(page, popup);
        // No other card 4 entry has the new condition, so the entry only changes its condition and
        // keeps its place.
        Assert.Equal("1 4 Moderately_Played, 2 7 Near_Mint, 1 7 Lightly_Played", Stored(App.account_controller.Lists[0]));

        // Row 1 is card 7 in Near_Mint with quantity 2. Moving it to Lightly_Played matches the
        // existing Lightly_Played entry, so the two merge into one entry of 2 + 1 = 3.
        popup = await TapCard(page, 1);
        await Ui(() => Named<UraniumUI.Material.Controls.PickerField>(popup, "Condition_Picker").SelectedIndex = (int)CardCondition.Lightly_Played);
        await Press(popup, "Save");
        await Closed(page, popup);

        Assert.Equal("1 4 Moderately_Played, 3 7 Lightly_Played", Stored(App.account_controller.Lists[0]));
        Assert.Equal("1 4 Moderately_Played, 3 7 Lightly_Played", Stored((await DeviceLists())[0]));
        Assert.Equal(new[] { "1x Koraidon ex 125/198", "3x Meowscarada ex 015/193" }, await CardRows(page));
    }

    [Fact]
    public async Task CardPopup_QuantityZero_ShowsRemove_WhichRemovesCard()
    {
        var page = await OpenList(NewList("Binder", Entry(7), Entry(4)));

        var popup = await TapCard(page, 0);
        await TapLabel(popup, "-");
        // At a quantity of 0, Save gives way to Remove, leaving only Cancel and Remove visible.
        Assert.Equal(new[] { "Cancel", "Remove" }, await Ui(() => Host.FindAll<Button>(popup).Where(b => b.IsVisible).Select(b => b.Text).ToList()));
        await Press(popup, "Remove");
        await Closed(page, popup);

        // Both the rows and the count must drop to one before the row texts are read.
        await Until(() => Screen.Rows<ListCardsModel>(Screen.List(page)).Count == 1 && page.TotalListCount == 1);
        Assert.Equal(new[] { "1x Koraidon ex 125/198" }, await CardRows(page));
        Assert.Equal("1 4 Near_Mint", Stored((await DeviceLists())[0]));
    }
}
