// Ads on the pages, the flyout, and SimplePopup.
using CommunityToolkit.Maui.Views;
using Phone;
using Plugin.InAppBilling;
using Plugin.MauiMTAdmob;
using Plugin.MauiMTAdmob.Controls;
using TCGPokellection.Controls;
using TCGPokellection.Views;
using Xunit;

namespace TCGPokellection.Tests;

/// <summary>
/// Shares the serial "Database" collection, so no two of these tests run at the same time.
/// </summary>
[Collection("Database")]
public class ShellTests : UserTest
{
    static Grid Ads(Page page) => Named<Grid>(page, "AdContainer");
    /// <summary>
    /// A banner counts as shown only when the container is visible and actually holds an ad view.
    /// </summary>
    static bool Banner(Page page) => Ads(page).IsVisible && Host.FindAll<MTAdView>(Ads(page)).Any();

    /// <summary>Taps the first set, waits for its expansions page, and goes back to the sets page.</summary>
    static async Task<ExpansionsPage> IntoExpansionsAndBack(SetsPage sets)
    {
        // Tapping while the sets page is still loading could miss the set tiles.
        await Until(() => !sets.PageBusy);
        // The first grid with a gesture recognizer is taken as the first set's tappable tile.
        await Ui(() => Host.Tap(Host.FindAll<Grid>(Screen.List(sets)).First(g => g.GestureRecognizers.Count > 0)));
        var expansions = await Page<ExpansionsPage>();
        await Ui(() => Shell.Current.GoToAsync(".."));
        await Page<SetsPage>();
        return expansions;
    }

    [Fact]
    public async Task Ads_BannersAndAnInterstitialAtTheTriggerWhileUnpaid_NoneOnceAdsAreBought()
    {
        var sets = await Start();
        await Until(() => Banner(sets));
        // The number of interstitials shown so far is recorded first, so only those shown during
        // this test are counted.
        int shown = CrossMauiMTAdmob.Current.InterstitialsShown;
        var expansions = await IntoExpansionsAndBack(sets);
        Assert.True(await Ui(() => Banner(expansions)));
        await IntoExpansionsAndBack(sets);
        // Two round trips in, still no interstitial; only the third one raises the count, by
        // exactly one.
        Assert.Equal(shown, CrossMauiMTAdmob.Current.InterstitialsShown);
        await IntoExpansionsAndBack(sets);
        await Until(() => CrossMauiMTAdmob.Current.InterstitialsShown == shown + 1);
        // Returning to the sets page leaves exactly one banner view in its container, not one per
        // visit.
        Assert.Single(await Ui(() => Host.FindAll<MTAdView>(Ads(sets)).ToList()));

        var billing = (InAppBillingImplementation)CrossInAppBilling.Current;
        // The finally block clears this purchase, so tests that run later start unpaid again.
        billing.AddPurchase(App.app_controller.RemoveAdsProductId);
        try
        {
            // Three round trips, the same number that brought up an interstitial before, yet the
            // count must stay the same.
            for (int i = 0; i < 3; i++)
            {
                expansions = await IntoExpansionsAndBack(sets);
                await Until(() => App.app_controller.IAP_AdsRemoved && !Ads(expansions).IsVisible && !Ads(sets).IsVisible);
                Assert.Empty(await Ui(() => Host.FindAll<MTAdView>(Ads(expansions)).Concat(Host.FindAll<MTAdView>(Ads(sets)))));
            }
            Assert.Equal(shown + 1, CrossMauiMTAdmob.Current.InterstitialsShown);
        }
        finally { billing.ClearPurchases(); }
    }

    [Fact]
    public async Task Flyout_HidesTheBannerOnTheSetsAndListsPages_BackTogglesIt_AndTheAppleLinkGoesToTheSetsPage()
    {
        var sets = await Start();
        await Until(() => Banner(sets));
        await Ui(() => Shell.Current.FlyoutIsPresented = true);
        Assert.False(await Ui(() => Ads(sets).IsVisible));
        await Ui(() => Shell.Current.FlyoutIsPresented = false);
        Assert.True(await Ui(() => Ads(sets).IsVisible));

        // With the flyout closed, back is reported as handled and opens the flyout, which hides
        // the banner.
        Assert.True(await Ui(() => sets.SendBackButtonPressed()));
        Assert.True(await Ui(() => Shell.Current.FlyoutIsPresented && !Ads(sets).IsVisible));
        // A second back closes the flyout again and brings the banner back.
        await Ui(() => sets.SendBackButtonPressed());
        Assert.True(await Ui(() => !Shell.Current.FlyoutIsPresented && Ads(sets).IsVisible));

        await Ui(() => Shell.Current.GoToAsync("//ListsPage"));
        var lists = await Page<ListsPage>();
        await Until(() => Banner(lists));
        await Ui(() => Shell.Current.FlyoutIsPresented = true);
        Assert.False(await Ui(() => Ads(lists).IsVisible));
        await Ui(() => Shell.Current.FlyoutIsPresented = false);
        Assert.True(await Ui(() => Ads(lists).IsVisible));

        await Ui(() => Shell.Current.GoToAsync("//AppleBrokenFlyoutLink"));
        await Until(() => Shell.Current.CurrentPage is SetsPage);
    }

    [Fact]
    public async Task SimplePopup_YesGivesTrue_NoGivesFalse()
    {
        var sets = await Start();
        foreach (var (button, expected) in new[] { ("Yes", true), ("No", false) })
        {
            var popup = new SimplePopup();
            // The popup is started on the UI thread, and its result is awaited only after a button
            // has been clicked.
            var result = await Ui<Task<object>>(() => sets.ShowPopupAsync(popup));
            await Ui(() => Click(popup, button));
            Assert.Equal(expected, await result);
            Assert.False(Open(popup));
        }
    }
}
