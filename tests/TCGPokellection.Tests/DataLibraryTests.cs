// DataLibrary's public calls against the sample database (stubs/db/sample.sql), made through the
// controllers as the app makes them.
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using DataLibrary;
using DataLibrary.Controllers;
using DataLibrary.Models;
using DataLibrary.Services;
using Firebase.Auth;
using Microsoft.Maui.Storage;
using Plugin.InAppBilling;
using Plugin.LocalNotification;
using Plugin.MauiMTAdmob;
using Xunit;

namespace TCGPokellection.Tests;

/// <summary>
/// Test classes marked Collection("Database") share this definition, so xUnit runs them one at a
/// time and never alongside other collections, since they share the database and device storage.
/// </summary>
[CollectionDefinition("Database", DisableParallelization = true)]
public class DatabaseCollection { }

/// <summary>Installs the phone's device part and wipes what it stores before each test.</summary>
public abstract class DbTest
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with the device installed
    /// and its stored data wiped.
    /// </summary>
    protected DbTest()
    {
        Phone.Device.Install();
        Phone.Device.Clear();
    }

    /// <summary>
    /// A single DataAccess is shared by all tests, which use it to read and change rows directly.
    /// </summary>
    protected static readonly DataAccess Db = new();

    protected static async Task Until(Func<bool> done)
    {
        // Polls up to 200 times with 50 ms pauses (about 10 s), then checks once more so that a
        // condition met only at the end still passes.
        for (int i = 0; i < 200 && !done(); i++) await Task.Delay(50);
        Assert.True(done(), "condition not reached within 10 s");
    }

    /// <summary>
    /// Returns the first column of the first row as text, or null when the query finds no rows.
    /// </summary>
    protected static async Task<string> DbText(string sql, object args) => (await Db.LoadData<string, object>(sql, args)).FirstOrDefault();

    /// <summary>
    /// Each call builds a new controller with its own AppController unless one is passed in.
    /// </summary>
    protected static AccountController NewAccountController(AppController app = null) =>
        new(new FirebaseAuthClient(new FirebaseAuthConfig { ApiKey = "test", AuthDomain = "localhost" }), app ?? new AppController());

    protected static string NewEmail() => $"{Guid.NewGuid():N}@test.example";

    /// <summary>A controller whose new account was just created (and its database rows).</summary>
    protected static async Task<AccountController> SignedUp(string email = null)
    {
        var account = NewAccountController();
        // Every account made here gets the password secret-1, so any other password must fail to
        // sign in.
        Assert.True(await account.CreateAccount(email ?? NewEmail(), "secret-1"));
        return account;
    }

    /// <summary>
    /// Only the id, product id and sub-type are set; the prices keep their defaults.
    /// </summary>
    protected static CardsModel Card(int id, string subType = "Holofoil", int productId = 0) =>
        new() { tcg_cards_id = id, tcg_cards_product_id = productId, tcg_cards_subType = subType };

    protected static int FreePort()
    {
        // Port 0 lets the system choose a free port, which is read from the endpoint before the
        // listener stops.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A local web server answering every request with the body.</summary>
    protected static HttpListener Serve(byte[] body, out string url)
    {
        url = $"http://127.0.0.1:{FreePort()}/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Answers every request with the same body, whatever its path, until the listener stops.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                try
                {
                    // GetContextAsync fails once the listener is stopped or disposed, and the
                    // catch then ends the loop.
                    var context = await listener.GetContextAsync();
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
                catch { return; }
            }
        });
        return listener;
    }
}

[Collection("Database")]
public class CatalogueTests : DbTest
{
    /// <summary>
    /// A new AppController for each test, since xUnit creates a new class instance per test.
    /// </summary>
    readonly AppController app;

    public CatalogueTests() => app = new AppController();

    /// <summary>
    /// Expansions come newest first; the unreleased one has no cards and is the only coming-soon
    /// entry.
    /// </summary>
    [Theory]
    [InlineData("Scarlet & Violet", "Future Frontier|Paldea Evolved|Scarlet & Violet", "0|2|4", "True|False|False")]
    public async Task Download_SelectedSetsExpansions_ListsShownExpansions_NewestFirst(string set, string names, string counts, string comingSoon)
    {
        var expansions = await app.Download_SelectedSetsExpansions(set);
        Assert.Equal(names, string.Join("|", expansions.Select(e => e.tcg_sets_name_display)));
        Assert.Equal(counts, string.Join("|", expansions.Select(e => e.total_cards)));
        Assert.Equal(comingSoon, string.Join("|", expansions.Select(e => e.ComingSoon)));
    }

    [Fact]
    public async Task Download_SelectedExpansionsCards_OrdersByCardNumber_WithoutProductsOrCodeCards()
    {
        // Two cards share card number 1: the Normal and Reverse Holofoil variants of product
        // 500001. Products and code cards are left out, so four cards remain.
        var cards = await app.Download_SelectedExpansionsCards(3001, "Scarlet & Violet", "Scarlet & Violet");
        Assert.Equal(new[] { 1, 1, 81, 125 }, cards.Select(c => c.CardNumber));
        Assert.Equal(new[] { 1, 2, 3, 4 }, cards.Select(c => c.tcg_cards_id).Order());
        Assert.Equal(new[] { "Normal", "Reverse Holofoil" }, cards.Where(c => c.tcg_cards_product_id == 500001).Select(c => c.tcg_cards_subType).Order());
        Assert.All(cards, c => Assert.Equal(("Scarlet & Violet", "Scarlet & Violet"), (c.CardSet, c.CardExpansion)));
    }

    [Fact]
    public async Task Download_Products_CountsSealedProductsPerSet()
    {
        await app.Download_Products();
        Assert.Equal(new[] { "Scarlet & Violet:2", "Sword & Shield:1" }, app.Products.Select(p => $"{p.set_name}:{p.set_number_of_products}"));
    }

    [Fact]
    public async Task Download_Products_BySet_ListsTheSetsProducts_LatestModifiedFirst()
    {
        var products = await app.Download_Products_BySet("Scarlet & Violet");
        // Card 9 was modified later than card 6, so it comes first.
        Assert.Equal(new[] { 9, 6 }, products.Select(p => p.tcg_cards_id));
        Assert.Equal(new[] { "Paldea Evolved", "Scarlet & Violet" }, products.Select(p => p.CardExpansion));
    }

    [Theory]
    [InlineData("Sprigatito", 2)]   // name: the variant pair
    [InlineData("Paldea", 3)]       // expansion name, its product included
    [InlineData("Code Card", 0)]    // code cards are never found
    public async Task Download_SearchResults_FindsByNameSetNumberRarityOrSubType(string search, int expected)
    {
        // The count query and the result list must agree for the same search.
        Assert.Equal(expected.ToString(), await app.Download_SearchResults_TotalCount(search));
        Assert.Equal(expected, (await app.Download_SearchResults(search, 0, 20)).Count);
    }

    [Fact]
    public async Task Download_SearchResults_PagesWithOffsetAndLimit()
    {
        var first = await app.Download_SearchResults("Holofoil", 0, 5);
        var rest = await app.Download_SearchResults("Holofoil", 5, 5);
        // Holofoil matches seven cards: five on the first page and two at offset 5, with no card
        // on both pages.
        Assert.Equal((5, 2), (first.Count, rest.Count));
        Assert.Empty(first.Select(c => c.tcg_cards_id).Intersect(rest.Select(c => c.tcg_cards_id)));
    }

    [Theory]
    [InlineData(1.5f, true)]
    public async Task CheckAppVersion_IsUpToDateUnlessTheLatestVersionIsHigher(float latest, bool upToDate)
    {
        // Sets the latest version in the database; the finally restores 1.5 so other tests see the
        // usual value.
        await Db.LoadData<dynamic, object>("UPDATE tcg_api SET tcg_api_currentAppVersion = @latest", new { latest });
        try { Assert.Equal(upToDate, await app.CheckAppVersion()); }
        finally { await Db.LoadData<dynamic, object>("UPDATE tcg_api SET tcg_api_currentAppVersion = 1.5", new { }); }
    }

    [Fact]
    public async Task Get_TCGPlayerAffiliateLink_ReadsTheLink()
    {
        Assert.Equal("https://partner.example.com/tcg?utm_campaign=affiliate", await app.Get_TCGPlayerAffiliateLink());
    }

    [Fact]
    public async Task RestoreIAP_RemovesAdsOnlyWhenTheProductWasBought()
    {
        // The billing implementation here exposes AddPurchase and ClearPurchases to add and remove
        // purchases. The finally clears them for later tests.
        var billing = (InAppBillingImplementation)CrossInAppBilling.Current;
        await app.RestoreIAP();
        Assert.False(app.IAP_AdsRemoved);
        billing.AddPurchase(app.RemoveAdsProductId);
        try
        {
            await app.RestoreIAP();
            Assert.True(app.IAP_AdsRemoved);
            // A product id that was never bought is reported as not purchased.
            Assert.False(await app.WasItemPurchased("another_product"));
        }
        finally { billing.ClearPurchases(); }
    }

    [Fact]
    public async Task AdActionClicked_ShowsAnInterstitialAtTheTriggerCountFromTheDatabase()
    {
        // The trigger count is a non-public property read through reflection; if the name does not
        // match, GetProperty returns null and the test fails.
        var trigger = typeof(AppController).GetProperty("TotalActionsClicked_TriggerAd", BindingFlags.NonPublic | BindingFlags.Instance);
        app.SetAdTrigger();
        // SetAdTrigger loads the count without being awaited, so the test waits until it reaches
        // 3.
        await Until(() => (int)trigger.GetValue(app) == 3);
        int shown = CrossMauiMTAdmob.Current.InterstitialsShown;

        // Two clicks stay below the trigger of 3; the third click shows one interstitial.
        app.AdActionClicked();
        app.AdActionClicked();
        Assert.Equal(shown, CrossMauiMTAdmob.Current.InterstitialsShown);
        app.AdActionClicked();
        Assert.Equal(shown + 1, CrossMauiMTAdmob.Current.InterstitialsShown);
    }

    [Fact]
    public async Task Images_AreDownloaded_AndSavedInTheCacheFolder()
    {
        byte[] image = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
        // Disposing the server at the end of the test stops its answering loop.
        using var server = Serve(image, out string url);
        Assert.Equal(image, await app.GetImageAsByteArray(url + "logo.png"));

        // The image is written under the cache folder with the given name, and its full path is
        // returned.
        string path = await app.DownloadAndSaveImageAsync(url + "logo.png", "logo_test.png");
        Assert.Equal(Path.Combine(FileSystem.CacheDirectory, "logo_test.png"), path);
        Assert.Equal(image, File.ReadAllBytes(path));
        // A fresh port with no server behind it makes the download fail, and the call returns an
        // empty path rather than throwing.
        Assert.Equal("", await app.DownloadAndSaveImageAsync($"http://127.0.0.1:{FreePort()}/x.png", "missing.png"));
    }

    [Fact]
    public async Task SaveActivity_StoresTheHashedDeviceIdAppVersionEventAndText()
    {
        string text = Guid.NewGuid().ToString("N");
        // The text is a new GUID, so the row can be found by it alone; SaveActivity is not
        // awaited, hence the wait.
        app.SaveActivity(ACTIVITIES.Login, text);
        string row = null;
        await Until(() => (row = DbText("SELECT CONCAT_WS('|', Uid, AppId, Version, Activity) FROM activities WHERE Description = @text", new { text }).Result) != null);

        string deviceId = Android.Provider.Settings.Secure.GetString(null, Android.Provider.Settings.Secure.AndroidId);
        // The expected Uid is the lowercase hex SHA-256 of the device's Android id taken as UTF-8
        // bytes; the row then holds app id 1, version 1.5 and the activity name.
        string uid = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(deviceId))).ToLowerInvariant();
        Assert.Equal($"{uid}|1|1.5|Login", row);
    }

    [Fact]
    public async Task NotificationService_SchedulesReminders_ForExpansionsPublishedInTheFuture()
    {
        // The service schedules reminders when it is constructed; only its effect on the pending
        // notifications is checked.
        _ = new NotificationService(app);
        IList<NotificationRequest> pending = null;
        // Future Frontier (tcg_sets_id 105): a week before (id 1057), a day before (id 1051); the inactive reminder (id 3).
        await Until(() => new[] { 1057, 1051, 3 }.All(id => (pending = LocalNotificationCenter.Current.GetPendingNotificationList().Result).Any(n => n.NotificationId == id)));
        // The two reminder times differ by six days, a week and a day before the same release.
        Assert.Equal(new DateTime(2099, 5, 25), pending.Single(n => n.NotificationId == 1057).Schedule.NotifyTime);
        Assert.Equal(new DateTime(2099, 5, 31), pending.Single(n => n.NotificationId == 1051).Schedule.NotifyTime);
        // The day-before reminder carries the expansion's name as its title.
        Assert.Equal("Future Frontier", pending.Single(n => n.NotificationId == 1051).Title);
    }
}

[Collection("Database")]
public class AccountTests : DbTest
{
    [Fact]
    public async Task Signin_EmailPassword_RefusesAWrongPassword()
    {
        string email = NewEmail();
        var account = await SignedUp(email);
        Assert.False(await NewAccountController().Signin_EmailPassword(email, "wrong-password"));
        await account.DeleteAccount();
    }

    [Fact]
    public async Task SendForgotPasswordLink_LogsAnUnknownEmail()
    {
        string email = NewEmail();
        // An unknown email does not throw; it shows up only as an Error activity that names the
        // email.
        await NewAccountController().SendForgotPasswordLink(email);
        await Until(() => DbText("SELECT Description FROM activities WHERE Activity = 'Error' AND Description LIKE CONCAT('%', @email, '%')", new { email }).Result != null);
    }

    [Fact]
    public async Task Lists_AreSavedToTheDeviceAndDatabase_AndLoadedBack()
    {
        var account = await SignedUp();
        var list = new ListModel { Id = "list-1", Name = "Binder" };
        try
        {
            Assert.True(await account.CreateList(list));
            // Creating the list reaches the database later, so the test waits for the row to
            // mention Binder.
            await Until(() => DbText("SELECT Lists FROM users_lists WHERE UserId = @Id", new { account.User.Id }).Result?.Contains("Binder") == true);
            var entry = new ListCardsModel { Card = Card(7), Quantity = 2, Condition = CardCondition.Near_Mint };
            await account.AddCardToList(list, entry);
            // Adding a card saves the list again, and its JSON then holds card id 7.
            await Until(() => DbText("SELECT Lists FROM users_lists WHERE UserId = @Id", new { account.User.Id }).Result.Contains("\"tcg_cards_id\":7"));

            var other = NewAccountController();
            // Sharing the User lets a second controller load the same lists from the database.
            other.User = account.User;
            await other.LoadLists_FromDB();
            // Display_ListCount sums quantities, so one entry of 2 gives 2.
            Assert.Equal(("Binder", 2), (other.Lists.Single().Name, other.Lists.Single().Display_ListCount));
            var guest = NewAccountController();
            // The guest controller has no User set, yet it is expected to receive card 7 through
            // DownloadLists.
            await guest.DownloadLists();
            Assert.Equal(7, guest.Lists.Single().Cards.Single().Card.tcg_cards_id);

            await account.RemoveCardFromList(list, entry);
            Assert.Empty(account.Lists.Single().Cards);
            await account.DeleteList(list);
            Assert.Empty(account.Lists);
        }
        finally { await account.DeleteAccount(); }
    }

    [Fact]
    public async Task UpdateListValues_FromDB_RefreshesPricesOncePerDay()
    {
        var list = new ListModel { Cards = { new ListCardsModel { Card = Card(4), Quantity = 2, Condition = CardCondition.Near_Mint }, new ListCardsModel { Card = Card(3), Quantity = 1 } } };
        await NewAccountController().UpdateListValues_FromDB(list);
        // Card 4 receives its market price of 2.5; card 3 has no price and receives -1.
        Assert.Equal((2.5f, -1f), (list.Cards[0].Card.tcg_cards_price_market, list.Cards[1].Card.tcg_cards_price_market));
        // Only card 4 counts, 2.5 × 2 = 5, and card 3's -1 adds nothing.
        Assert.Equal(5f, list.Display_ListValue);
        Assert.True(list.HasBeenUpdatedToday);
    }

    [Fact]
    public async Task UpdateAllListData_AppliesPricesByProductIdAndSubType()
    {
        var account = NewAccountController();
        // Both entries share product 500001 and differ only by sub-type, so each must get the
        // prices for its own sub-type.
        var normal = new ListCardsModel { Card = Card(1, "Normal", 500001), Quantity = 1 };
        var reverse = new ListCardsModel { Card = Card(2, "Reverse Holofoil", 500001), Quantity = 1, Condition = CardCondition.Lightly_Played };
        account.Lists.Add(new ListModel { Name = "Variants", Cards = { normal, reverse } });
        await account.UpdateAllListData();
        Assert.Equal((0.25f, 0.75f), (normal.Card.tcg_cards_price_market, reverse.Card.tcg_cards_price_market));
        // The low and high prices are copied too, not only the market price.
        Assert.Equal((0.5f, 1f), (reverse.Card.tcg_cards_price_low, normal.Card.tcg_cards_price_high));
    }

    [Fact]
    public async Task UpdateAllListData_LogsADatabaseError_InsteadOfThrowing()
    {
        var app = new AppController();
        // The connection setting is swapped only while the controller is built, so the controller
        // points at an unused port while Db still reaches the real database.
        string setting = Environment.GetEnvironmentVariable("TCG_DB_CONNECTION");
        Environment.SetEnvironmentVariable("TCG_DB_CONNECTION", $"Server=127.0.0.1;Port={FreePort()};Database=tcg_pokellection;User ID=tcg;Password=tcg;");
        AccountController account;
        try { account = NewAccountController(app); }
        finally { Environment.SetEnvironmentVariable("TCG_DB_CONNECTION", setting); }
        const string errors = "SELECT COUNT(*) FROM activities WHERE Activity = 'Error' AND Description LIKE 'Unable to connect%'";
        // Errors logged before this test are counted first, so only a new one satisfies the wait.
        int before = int.Parse(await DbText(errors, new { }));
        account.Lists.Add(new ListModel { Name = "Variants", Cards = { new ListCardsModel { Card = Card(1, "Normal", 500001), Quantity = 1 } } });

        // The call must return normally; the failure shows up only as a logged Error.
        await account.UpdateAllListData();
        await Until(() => int.Parse(DbText(errors, new { }).Result) > before);
        // Nothing was read, so the price stays at 0.
        Assert.Equal(0f, account.Lists[0].Cards[0].Card.tcg_cards_price_market);
    }
}
