/*
 * Drives an expansion's cards page the way a user reaches it, through the sets and expansions
 * pages, and checks how tapping a card's icon or row changes the collection and lists. The helpers
 * find rows by the item bound to them, so tests pick cards by id rather than by position. A cards
 * page counts as open only once its cards have loaded. The ShowVariants setting on the app
 * controller decides which card variants the page lists.
 */
using CommunityToolkit.Maui.Views;
using DataLibrary.Models;
using Phone;
using TCGPokellection.Controls;
using TCGPokellection.Views;
using Xunit;

namespace TCGPokellection.Tests;

[Collection("Database")]
public class CardsPageTests : AppTest
{
    /// <summary>A row of the page's list, found by its item.</summary>
    static View Row<T>(Page page, Func<T, bool> match) =>
        Screen.Rows<T>(Screen.List(page)).First(v => match((T)v.BindingContext));

    /// <summary>Taps the set, then the expansion, as a person would from the sets page.</summary>
    static async Task<CardsPage> OpenCards(string set, string expansion)
    {
        // Starts from the sets page route, so the path is the same whatever page a test was on
        // before.
        await Ui(() => Shell.Current.GoToAsync("//SetsPage"));
        var sets = await Page<SetsPage>();
        await Until(() => sets.Sets.Any());
        await Ui(() => Host.Tap(Row<SetsModel>(sets, s => s.set_name == set)));
        var expansions = await Page<ExpansionsPage>();
        // Waits for the expansions to load and for the page to stop being busy, so the tap lands
        // on a loaded row.
        await Until(() => expansions.Expansions.Any() && !expansions.PageBusy);
        // The expansion's first image, its logo, is what opens the cards page.
        await Ui(() => Host.Tap(Host.FindAll<Image>(Row<ExpansionsModel>(expansions, e => e.tcg_sets_name_display == expansion)).First()));
        var cards = await Page<CardsPage>();
        await Until(() => cards.Cards.Any());
        return cards;
    }

    /// <summary>
    /// The collection icon is the last Border in the card's row that carries a gesture recognizer.
    /// </summary>
    static Task TapIcon(CardsPage page, int card_id) =>
        Ui(() => Host.Tap(Host.FindAll<Border>(Row<CardsModel>(page, c => c.tcg_cards_id == card_id)).Last(b => b.GestureRecognizers.Any())));

    [Fact]
    public async Task CardsPage_ShowsExpansionCards_IconAddsToCollection_AndCardReachesList()
    {
        await Start();
        // A list must exist before the row tap; without one no add-to-list popup appears, as the
        // last test shows.
        await App.account_controller.CreateList(new ListModel { Id = "binder", Name = "Binder" });
        var page = await OpenCards("Scarlet & Violet", "Scarlet & Violet");

        // With ShowVariants at its default of on, all four cards are listed.
        Assert.Equal(new[] { 1, 2, 3, 4 }, page.Cards.Select(c => c.tcg_cards_id));
        Assert.Contains("4 cards being shown below", await Ui(() => Host.FindAll<Label>(page).Select(l => l.Text).ToList()));

        // One tap adds the card to the device collection as a single entry and switches its icon.
        await TapIcon(page, 4);
        Assert.Equal(4, Assert.Single(App.account_controller.DeviceCollection).card.tcg_cards_id);
        Assert.Equal("icon_in_collection.png", page.Cards.Single(c => c.tcg_cards_id == 4).CollectionIconSource);

        // Queued before the row tap, so the sheet that the tap shows is answered with the Binder
        // list.
        Answer("Binder");
        await Ui(() => Host.Tap(Row<CardsModel>(page, c => c.tcg_cards_id == 4)));
        var popup = await Shown<Popup_AddCardToListPage>();
        await Until(() => !popup.PageBusy);
        await Ui(() => Host.Click(Host.FindAll<Button>(popup).First(b => b.Text == "Save")));
        await Until(() => App.account_controller.Lists[0].Cards.Count == 1);
        var entry = App.account_controller.Lists[0].Cards[0];
        // Saving adds the card with quantity 1 in Near_Mint condition.
        Assert.Equal((4, 1, CardCondition.Near_Mint), (entry.Card.tcg_cards_id, entry.Quantity, entry.Condition));

        var expansions = await OpenExpansions("Scarlet & Violet");
        // Card 4's market value of 2.50 shows up as both the expansion's and the set's collection
        // value.
        Assert.Equal("$2.50", expansions.Expansions.Single(e => e.tcg_sets_name_display == "Scarlet & Violet").Display_TotalCollectionValue);
        Assert.Equal("$2.50", expansions.TotalCollectionValue);
    }

    static async Task<ExpansionsPage> OpenExpansions(string set)
    {
        await Ui(() => Shell.Current.GoToAsync("//SetsPage"));
        var sets = await Page<SetsPage>();
        await Ui(() => Host.Tap(Row<SetsModel>(sets, s => s.set_name == set)));
        var expansions = await Page<ExpansionsPage>();
        await Until(() => expansions.Expansions.Any() && !expansions.PageBusy);
        return expansions;
    }

    [Fact]
    public async Task Variants_HiddenWhenSettingOff_ShownAndMarkedWhenOn()
    {
        await Start();
        // Set before the page opens, so card 2, a variant, is left out of the cards it loads.
        App.app_controller.ShowVariants = false;
        var page = await OpenCards("Scarlet & Violet", "Scarlet & Violet");
        Assert.Equal(new[] { 1, 3, 4 }, page.Cards.Select(c => c.tcg_cards_id));
        Assert.DoesNotContain(page.Cards, c => c.ShowSubType);

        App.app_controller.ShowVariants = true;
        page = await OpenCards("Scarlet & Violet", "Scarlet & Violet");
        // With variants on, only the variant card 2 is marked with its sub-type, and the expansion
        // still counts 4 cards.
        Assert.Equal(new[] { 2 }, page.Cards.Where(c => c.ShowSubType).Select(c => c.tcg_cards_id));
        Assert.Equal(4, page.Expansion_CardCount);
    }

    [Fact]
    public async Task SecondIconTap_RemovesCard_AndWithoutListsNothingIsAdded()
    {
        await Start();
        var page = await OpenCards("Sword & Shield", "Sword & Shield");

        await TapIcon(page, 11);
        // The second tap removes what the first tap added.
        await TapIcon(page, 11);
        Assert.Empty(App.account_controller.DeviceCollection);
        Assert.False(page.Cards.Single(c => c.tcg_cards_id == 11).IsInCollection);

        await Ui(() => Host.Tap(Row<CardsModel>(page, c => c.tcg_cards_id == 11)));
        // With no lists the sheet still opens, but no add-to-list popup follows and no list is
        // created.
        await Until(() => Host.Dialogs.Any(d => d.StartsWith("sheet 'Add to list'")));
        Assert.DoesNotContain(PopupExtensions.OpenPopups, p => p is Popup_AddCardToListPage);
        Assert.Empty(App.account_controller.Lists);
    }
}
