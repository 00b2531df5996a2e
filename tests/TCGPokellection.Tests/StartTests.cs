/*
 * Tests of app startup, driven through the AppTest base: each test launches or starts the app,
 * waits for pages or popups, reads controls on the UI thread through Ui, and checks the results
 * against the UI, the controllers and database rows. Covered cases are a signed-out start, the
 * logo animation stopping, restoring a saved user and the version gate.
 */
using DataLibrary.Models;
using Phone;
using Device = Phone.Device;
using TCGPokellection.Controls;
using Xunit;

namespace TCGPokellection.Tests;

/// <summary>
/// Sharing the "Database" collection keeps these tests from running in parallel with the others in
/// it, since they read and change the same tables.
/// </summary>
[Collection("Database")]
public class StartTests : AppTest
{
    [Fact]
    public async Task Start_ReachesSetsPage_ShowingSampleSets_AndSignInForSignedOutUser()
    {
        var page = await Start();

        // Each VerticalStackLayout in the list is one set row, and its labels are joined with " |
        // " so that a whole row compares as one string.
        var rows = await Ui(() => Host.FindAll<VerticalStackLayout>(Screen.List(page))
            .Select(row => string.Join(" | ", Host.FindAll<Label>(row).Select(x => x.Text))).ToList());
        Assert.Equal(new[] { "Released on March 31, 2023. | 3 expansions | $0.00", "Released on February 07, 2020. | 1 expansions | $0.00" }, rows);
        Assert.Equal("$0.00", page.TotalCollectionValue);
        await Shown<Popup_Signin_Page>();
        // The newest activity row may hold either value, so the test does not depend on which of
        // the two was logged last.
        Assert.Contains(await DbText("SELECT Activity FROM activities ORDER BY Id DESC LIMIT 1", new { }), new[] { "App_Open", "Advertisement_Banner" });
    }

    [Fact]
    public async Task Start_StopsSpinningTheLogo_OnceOnTheSetsPage()
    {
        await Launch();
        var logo = Named<Image>(await Page<InitializationPage>(), "AppLogo_Image");
        await Page<TCGPokellection.Views.SetsPage>();
        // After a one-second wait, rotation is sampled five times 150 ms apart, and a single
        // distinct value shows the logo no longer turns.
        await Task.Delay(1000);
        var turns = new List<double>();
        for (int i = 0; i < 5; i++, await Task.Delay(150))
            turns.Add(await Ui(() => logo.Rotation));
        Assert.Single(turns.Distinct());
    }

    [Fact]
    public async Task Start_SignsSavedUserIn_AndLoadsCollectionAndListsFromDatabase()
    {
        var account = await SignedUp();
        account.AddCardToCollection_Device(new CardsModel { tcg_cards_id = 4, CardSet = "Scarlet & Violet", tcg_cards_price_market = 2.5f });
        await account.CreateList(new ListModel { Id = "l1", Name = "Binder" });
        await account.SaveUser_ToDevice();
        // Polls up to 100 times at 50 ms (about 5 s) until the stored collection holds card 4, so
        // the database copy exists before the device is wiped.
        for (int i = 0; i < 100 && (await DbText("SELECT Collection FROM users_collections WHERE UserId = @Id", new { account.User.Id }))?.Contains("\"tcg_cards_id\":4") != true; i++)
            await Task.Delay(50);
        // With the device cleared and only the user saved again, start must load the collection
        // and the lists from the database.
        Device.Clear();
        await account.SaveUser_ToDevice();

        var page = await Start();

        await Until(() => App.account_controller.DeviceCollection.Count == 1 && page.TotalCollectionValue == "$2.50");
        Assert.Equal(account.User.Id, App.account_controller.User.Id);
        Assert.Equal("Binder", Assert.Single(App.account_controller.Lists).Name);
        Assert.DoesNotContain(CommunityToolkit.Maui.Views.PopupExtensions.OpenPopups, x => x is Popup_Signin_Page);
    }

    [Fact]
    public async Task VersionGate_NewerVersion_ShowsUpdatePopup_StopsStart_AndButtonOpensStoreLink()
    {
        // Raising the current version to 1.6 makes the running app outdated, and the finally block
        // restores 1.5 so that later tests start normally.
        Db.SaveData_ReturnId("UPDATE tcg_api SET tcg_api_currentAppVersion = 1.6", new { });
        try
        {
            await Launch();
            var popup = await Shown<Popup_VersionControl_Page>();
            await Ui(() => Host.Click(Host.FindAll<Button>(popup).Single()));

            await Until(() => Device.BrowserOpened.Count == 1);
            Assert.Equal(App.app_controller.AppDownloadLink, Device.BrowserOpened[0].ToString());
            Assert.IsType<InitializationPage>(await Ui(() => Shell.Current.CurrentPage));
            // Startup stayed on InitializationPage and loaded no sets.
            Assert.Empty(App.app_controller.Sets);
        }
        finally
        {
            Db.SaveData_ReturnId("UPDATE tcg_api SET tcg_api_currentAppVersion = 1.5", new { });
        }
    }
}
