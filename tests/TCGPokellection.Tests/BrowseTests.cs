// The browse pages (sets, expansions) driven on the stand-in phone with the sample data.
using DataLibrary.Models;
using Phone;
using Syncfusion.Maui.ListView;
using TCGPokellection.Views;
using Xunit;

namespace TCGPokellection.Tests;

/// <summary>Reads what a list view and its rows show.</summary>
static class Screen
{
    /// <summary>The page's first list view.</summary>
    public static SfListView List(Page page) => Host.FindAll<SfListView>(page)[0];

    /// <summary>The list view's item views whose item is a T, in order.</summary>
    public static List<View> Rows<T>(SfListView list) =>
        ((Grid)((ScrollView)list.Content).Content).Children.OfType<View>().Where(v => v.BindingContext is T).ToList();

    /// <summary>Texts of the labels below root that are on screen, joined with " | ".</summary>
    public static string Text(Element root) =>
        string.Join(" | ", Host.FindAll<Label>(root).Where(label => Visible(label, root)).Select(label => label.Text));

    /// <summary>
    /// Walks from the element up to and including root, stopping at root's parent; any hidden
    /// ancestor on the way makes the label count as hidden. For example, a label with IsVisible
    /// true inside a hidden row gives false.
    /// </summary>
    static bool Visible(Element element, Element root)
    {
        // If root is not an ancestor of the element, the loop runs until e is null and checks
        // every ancestor.
        for (var e = element; e != null && e != root.Parent; e = e.Parent)
            if (e is VisualElement { IsVisible: false }) return false;
        return true;
    }
}

/// <summary>
/// Runs in the Database collection, one test at a time, because Collect and the connection switches
/// change shared state.
/// </summary>
[Collection("Database")]
public class BrowseTests : AppTest
{
    /// <summary>
    /// Each of these names is both a set and an expansion of that set, as the cards in Collect
    /// show.
    /// </summary>
    const string SV = "Scarlet & Violet", SWSH = "Sword & Shield";

    /// <summary>Owns 2 Koraidon ex (2.50), a Meowscarada ex (3.00), a booster box (a product) and a Zacian V (1.20).</summary>
    static Task Collect() => Ui(() =>
    {
        // Expected values: the SV expansion is 2 × 2.50 = 5.00 and Paldea Evolved is 3.00, so the
        // SV set is 8.00. SWSH is 1.20, and the total shown is 9.20.
        var account = App.account_controller;
        account.AddCardToCollection_Device(new CardsModel { tcg_cards_id = 4, CardSet = SV, CardExpansion = SV, tcg_cards_price_market = 2.50f }, 2);
        account.AddCardToCollection_Device(new CardsModel { tcg_cards_id = 7, CardSet = SV, CardExpansion = "Paldea Evolved", tcg_cards_price_market = 3.00f });
        // This card is marked as a product, and none of the expected expansion or set values
        // include its 120.
        account.AddCardToCollection_Device(new CardsModel { tcg_cards_id = 6, CardSet = SV, CardExpansion = SV, tcg_cards_price_market = 120f, tcg_cards_is_product = 1 });
        account.AddCardToCollection_Device(new CardsModel { tcg_cards_id = 11, CardSet = SWSH, CardExpansion = SWSH, tcg_cards_price_market = 1.20f });
    });

    /// <summary>The value shown at the right of the page's title bar.</summary>
    static string TitleValue(Page page) => Host.FindAll<Label>((View)Shell.GetTitleView(page)).Last().Text;

    /// <summary>
    /// Taps the row whose bound set has this name, then waits for the expansions page that the tap
    /// opens.
    /// </summary>
    static async Task<ExpansionsPage> TapSet(SetsPage page, string name)
    {
        await Ui(() => Host.Tap(Screen.Rows<SetsModel>(Screen.List(page)).Single(r => ((SetsModel)r.BindingContext).set_name == name)));
        return await Page<ExpansionsPage>();
    }

    [Fact]
    public async Task SetsPage_ShowsEachSetsCollectionValue_AndTotal_WhenNavigatedTo()
    {
        var page = await Start();
        await Collect();

        // Leaving for the lists page and coming back makes the sets page refresh on navigation
        // after Collect has added the cards.
        await Ui(() => Shell.Current.GoToAsync("//ListsPage"));
        await Page<ListsPage>();
        await Ui(() => Shell.Current.GoToAsync("//SetsPage"));
        // Waiting on the page instance as well as the total keeps the test from reading the value
        // before the sets page is current again.
        await Until(() => Shell.Current.CurrentPage == page && page.TotalCollectionValue == "$9.20");

        // Each row's text joins its visible labels: release date, expansion count and value. SV's
        // 8.00 and SWSH's 1.20 add up to the 9.20 shown in the title.
        Assert.Equal(new[] { "Released on March 31, 2023. | 3 expansions | $8.00", "Released on February 07, 2020. | 1 expansions | $1.20" },
            await Ui(() => Screen.Rows<SetsModel>(Screen.List(page)).Select(Screen.Text).ToList()));
        Assert.Equal("$9.20", await Ui(() => TitleValue(page)));
    }

    [Fact]
    public async Task SetsPage_Offline_ShowsRetryAndAlert_RetryOnlineLoadsSets()
    {
        // Cleared before starting, so the Network Error alert found below comes from this offline
        // start.
        Host.Dialogs.Clear();
        var page = await Start(online: false);
        try
        {
            var retry = await Ui(() => page.FindByName<VerticalStackLayout>("RetrySection"));
            Assert.True(await Ui(() => retry.IsVisible));
            await Until(() => Host.Dialogs.Any(d => d.StartsWith("alert 'Network Error'")));
            // No rows load while offline; only the retry section is shown.
            Assert.Empty(await Ui(() => Screen.Rows<SetsModel>(Screen.List(page))));

            Connection(up: true);
            // The retry section holds exactly one button, and Single fails if that changes.
            await Ui(() => Host.Click(Host.FindAll<Button>(retry).Single()));

            // The loading indicator must be hidden, the retry section hidden and both sets loaded,
            // all at the same time.
            await Until(() => !page.FindByName<View>("LoadingIndicator").IsVisible && !retry.IsVisible && page.Sets.Count == 2);
            Assert.Equal(new[] { SV, SWSH }, await Ui(() => Screen.Rows<SetsModel>(Screen.List(page)).Select(r => ((SetsModel)r.BindingContext).set_name).ToList()));
        }
        finally { Connection(up: true); }
    }

    [Fact]
    public async Task TapSet_OpensItsExpansions_WithCardCounts_ComingSoon_AndValues_TapLogoOpensCards()
    {
        var sets = await Start();
        await Collect();

        var page = await TapSet(sets, SV);
        // Three expansions, one of them not yet released; the 8.00 total is the SV value worked
        // out in Collect.
        await Until(() => page.Expansions.Count == 3 && !page.PageBusy && page.TotalCollectionValue == "$8.00");

        Assert.Equal(SV, await Ui(() => page.CurrentSet.set_name));
        var rows = await Ui(() => Screen.Rows<ExpansionsModel>(Screen.List(page)));
        // Future Frontier comes first, matching the newest-first order of the catalogue download.
        Assert.Equal(new[] { "Future Frontier", "Paldea Evolved", SV }, rows.Select(r => ((ExpansionsModel)r.BindingContext).tcg_sets_name_display));
        var texts = await Ui(() => rows.Select(Screen.Text).ToList());
        // The unreleased expansion shows the coming-soon label, no cards and no value, and its
        // text ends with the expansion's name, which the released rows' texts do not include.
        Assert.StartsWith("COMING SOON | 0 cards | $0.00 | ", texts[0]);
        Assert.EndsWith(" | Future Frontier", texts[0]);
        Assert.Equal(new[] { "2 cards | $3.00", "4 cards | $5.00" }, texts.Skip(1));
        Assert.Equal("$8.00", await Ui(() => TitleValue(page)));

        // The first image in the Paldea Evolved row is its logo, and tapping it opens that
        // expansion's cards.
        await Ui(() => Host.Tap(Host.FindAll<Image>(rows[1])[0]));
        var cards = await Page<CardsPage>();
        await Until(() => cards.Cards.Count == 2);
        Assert.Equal("Paldea Evolved", await Ui(() => cards.Title));
        Assert.Equal(new[] { 7, 8 }, cards.Cards.Select(c => c.tcg_cards_id));
    }

    [Fact]
    public async Task ExpansionsPage_Offline_ShowsRetryAndAlert_RetryOnlineLoadsExpansions_WithTheirValues()
    {
        var sets = await Start();
        await Collect();
        Host.Dialogs.Clear();
        try
        {
            // The sets page has already loaded online; the connection drops only before the set is
            // tapped, so only the expansions load fails.
            Connection(up: false);
            var page = await TapSet(sets, SWSH);
            var retry = await Ui(() => page.FindByName<VerticalStackLayout>("RetrySection"));
            await Until(() => retry.IsVisible && Host.Dialogs.Any(d => d.StartsWith("alert 'Network Error'")));
            Assert.Empty(page.Expansions);

            Connection(up: true);
            await Ui(() => Host.Click(Host.FindAll<Button>(retry).Single()));

            await Until(() => page.Expansions.Count == 1 && !page.FindByName<View>("LoadingIndicator").IsVisible && page.TotalCollectionValue == "$1.20");
            Assert.False(await Ui(() => retry.IsVisible));
            // The SWSH row shows 2 cards and the 1.20 value of the card collected in Collect.
            Assert.StartsWith("2 cards | $1.20", await Ui(() => Screen.Text(Screen.Rows<ExpansionsModel>(Screen.List(page)).Single())));
            Assert.Equal("$1.20", await Ui(() => TitleValue(page)));
        }
        finally { Connection(up: true); }
    }
}
