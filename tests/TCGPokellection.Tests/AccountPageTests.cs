// The account and settings page (flyout route //ManageAccountPage) and the account page its Edit
// button opens: totals, sign-out, delete account, download and upload.
using CommunityToolkit.Maui.Views;
using Phone;
using TCGPokellection.Controls;
using TCGPokellection.Views;
using Xunit;

namespace TCGPokellection.Tests;

/// <summary>
/// Shares the Database collection, so these tests never run alongside the other database tests and
/// can change the shared rows and device storage one test at a time.
/// </summary>
[Collection("Database")]
public class AccountPageTests : UserTest
{
    static async Task<ManageAccountPage> Settings()
    {
        await Ui(() => Shell.Current.GoToAsync("//ManageAccountPage"));
        return await Page<ManageAccountPage>();
    }

    /// <summary>
    /// Reaches the account page only through the settings page's Edit button, so every test that
    /// uses it passes through the settings page first.
    /// </summary>
    static async Task<AccountPage> Account()
    {
        var settings = await Settings();
        await Ui(() => Click(settings, "Edit"));
        return await Page<AccountPage>();
    }

    /// <summary>Taps the settings page's sign-in button; the sign-in popup it opens (the sets page
    /// may have one open already).</summary>
    static async Task<Popup_Signin_Page> SignInPopup(ManageAccountPage page)
    {
        // Counts the sign-in popups already open before the tap, so the wait looks for one more
        // than before rather than for any; Last() then picks the popup this tap added.
        int shown = PopupExtensions.OpenPopups.OfType<Popup_Signin_Page>().Count();
        await Ui(() => Click(page, "Sign-in/Create Account"));
        await Until(() => PopupExtensions.OpenPopups.OfType<Popup_Signin_Page>().Count() == shown + 1);
        return PopupExtensions.OpenPopups.OfType<Popup_Signin_Page>().Last();
    }

    [Fact]
    public async Task Settings_SignedOut_ButtonSignsIn_ThenShowsEmailAndMemberSince_AndEditOpensTheAccountPage()
    {
        var account = await Stocked();
        try
        {
            await Start();
            var page = await Settings();
            var popup = await SignInPopup(page);

            // The fields are filled and Sign In is clicked in one UI-thread call, so the fields
            // hold their text when Sign In reads them.
            await Ui(() => { Field(popup, "Email_Entry").Text = account.User.Email; Field(popup, "Password_Entry").Text = Password; Click(popup, "Sign In"); });
            // Both conditions must hold: the popup closing alone does not show that the sign-in
            // succeeded.
            await Until(() => !Open(popup) && page.UserLoggedIn);
            // A default DateTime would mean no creation time was loaded, and the Member since
            // check would then compare a meaningless date.
            var created = App.account_controller.User.Created;
            Assert.NotEqual(default, created);
            await ShowsAccount(page, account.User.Email, created);

            await Ui(() => Click(page, "Edit"));
            var account_page = await Page<AccountPage>();
            Assert.Equal(account.User.Email, account_page.User.Email);
        }
        finally { await account.DeleteAccount(); }
    }

    static async Task ShowsAccount(ManageAccountPage page, string email, DateTime created)
    {
        // Keeps labels that are visible and whose direct parent is visible. Unlike Screen.Text, it
        // checks only one level up, so a label hidden by a grandparent would still count.
        var labels = await Ui(() => Host.FindAll<Label>(page).Where(l => l.IsVisible && l.Parent is VisualElement { IsVisible: true }).Select(l => l.Text).ToList());
        Assert.Contains(email, labels);
        // The MMM dd, yyyy pattern pads the day to two digits, so the 5th of a month shows as 05.
        Assert.Contains($"Member since: {created:MMM dd, yyyy}", labels);
    }

    [Fact]
    public async Task Settings_SignedOut_CreateAccountFromTheSignInPopup_ThenShowsTheNewAccount()
    {
        // No controller for the new account is held, so cleanup removes the account by this email.
        string email = NewEmail();
        try
        {
            await Start();
            var page = await Settings();
            var signin = await SignInPopup(page);
            // The create-account popup opens from a text link inside the sign-in popup, not from
            // the settings page.
            await Ui(() => TapText(signin, "No account yet? Create one"));
            var popup = await Shown<Popup_CreateAccount_Page>();

            await Ui(() => { Field(popup, "Email_Entry").Text = email; Field(popup, "Password_Entry").Text = Password; Field(popup, "ConfirmPassword_Entry").Text = Password; Click(popup, "Create Account"); });
            await Until(() => !Open(popup) && page.UserLoggedIn);
            await ShowsAccount(page, email, App.account_controller.User.Created);
        }
        finally { await Remove(email); }
    }

    [Fact]
    public async Task Settings_SwitchesAreSavedToTheDeviceAndApp_AndTheContactEmailComposesAMail()
    {
        await Start();
        var page = await Settings();
        var switches = await Ui(() => Host.FindAll<Switch>(page));
        // On a freshly wiped device the first switch (variants) is on and the second (faded
        // images) is off.
        Assert.Equal((true, false), await Ui(() => (switches[0].IsToggled, switches[1].IsToggled)));

        await Ui(() => { switches[0].IsToggled = false; switches[1].IsToggled = true; });
        // Polls storage up to 100 times at 50 ms (about 5 s) until both keys hold the new strings;
        // the assert after it shows the values if they never arrive.
        for (int i = 0; i < 100 && (await Stored("ShowVariants") != "false" || await Stored("ShowFadedCards") != "true"); i++) await Task.Delay(50);
        Assert.Equal(("false", "true"), (await Stored("ShowVariants"), await Stored("ShowFadedCards")));
        // The change must also reach the running app controller, not only storage.
        Assert.Equal((false, true), (App.app_controller.ShowVariants, App.app_controller.ShowFadedImagesOverCardsNotInCollection));

        // The contact row is the only horizontal stack with a gesture recognizer, and Single fails
        // if the page gains another.
        await Ui(() => Host.Tap(Host.FindAll<HorizontalStackLayout>(page).Single(v => v.GestureRecognizers.Count > 0)));
        await Until(() => Phone.Device.EmailsComposed.Count == 1);
        Assert.Contains("support@studio.example", Phone.Device.EmailsComposed[0].To);
    }

    [Fact]
    public async Task AccountPage_ShowsCollectionTotals_AndSignOutOnceConfirmedClearsTheDevice()
    {
        var account = await SignedInStart();
        try
        {
            var page = await Account();
            await Until(() => page.CollectionTotalCount == "2" && page.CollectionTotalValue == "$5.00");
            // Cleared so that Alerted only sees the dialog raised by this Sign Out.
            Host.Dialogs.Clear();

            // No answer is queued yet, so the confirmation alert goes unconfirmed and the same
            // user stays signed in.
            await Ui(() => Click(page, "Sign Out"));
            await Until(() => Alerted("Sign Out") && !page.PageBusy);
            Assert.Equal(account.User.Id, App.account_controller.User.Id);

            // Queuing Confirm before the second click makes the next alert answer yes.
            Answer("Confirm");
            await Ui(() => Click(page, "Sign Out"));
            var settings = await Page<ManageAccountPage>();
            await Until(() => !settings.UserLoggedIn);
            // -1 is the signed-out user id, and the device collection and lists are emptied as
            // well.
            Assert.Equal((-1, 0, 0), (App.account_controller.User.Id, App.account_controller.DeviceCollection.Count, App.account_controller.Lists.Count));
            // new string[3] holds three nulls, so all three storage keys must be removed rather
            // than set to empty text.
            Assert.Equal(new string[3], new[] { await Stored("user"), await Stored("DeviceCollection"), await Stored("my_lists") });
        }
        finally { await account.DeleteAccount(); }
    }

    [Fact]
    public async Task AccountPage_DeleteAccount_RunsOnlyOnceDELETEIsTyped_AndRemovesTheAccountAndItsRows()
    {
        var account = await SignedInStart();
        try
        {
            var page = await Account();
            // Delete Account is a toolbar item on this page, not a button in its content.
            await Ui(() => Host.Click(page.ToolbarItems.Single(t => t.Text == "Delete Account")));
            var popup = await Shown<Popup_DeleteAccount_Page>();

            // Lowercase text must not count: the popup stays open and the account's three row
            // counts stay unchanged.
            await Ui(() => { Field(popup, "Delete_Entry").Text = "delete"; Click(popup, "Delete Account"); });
            Assert.True(Open(popup));
            Assert.Equal("1|1|1", await Rows(account.User.Id));

            // Only the exact uppercase word runs the deletion, after which the app returns to the
            // settings page.
            await Ui(() => { Field(popup, "Delete_Entry").Text = "DELETE"; Click(popup, "Delete Account"); });
            await Page<ManageAccountPage>();
            Assert.False(Open(popup));
            Assert.Equal("0|0|0", await Rows(account.User.Id));
            // A new controller must fail to sign in with the old password, which shows the login
            // itself is gone.
            Assert.False(await NewAccountController().Signin_EmailPassword(account.User.Email, Password));
            Assert.Null(await Stored("user"));
        }
        finally { await Remove(account.User.Email); }
    }

    [Fact]
    public async Task AccountPage_Download_ReloadsFromTheDatabase_AndUpload_SavesToIt()
    {
        var account = await SignedInStart();
        // A single anonymous object supplies @Id to every SQL statement below.
        object id = new { account.User.Id };
        try
        {
            var page = await Account();
            // Changes the stored rows behind the app: the quantity 2 becomes 3 and the list Binder
            // becomes Folder, so only a real download can bring these values onto the device.
            Db.SaveData_ReturnId("UPDATE users_collections c JOIN users_lists l USING (UserId) SET c.Collection = REPLACE(c.Collection, '\"Quantity\":2', '\"Quantity\":3'), l.Lists = REPLACE(l.Lists, 'Binder', 'Folder') WHERE UserId = @Id", id);
            await Ui(() => Click(page, "Download My Data"));
            // The download shows a loading popup, and that popup closing marks the end of the
            // download.
            await Until(() => !PopupExtensions.OpenPopups.OfType<Popup_LoadingPage>().Any());
            Assert.Contains("\"Quantity\":3", await Stored("DeviceCollection"));
            Assert.Contains("Folder", await Stored("my_lists"));
            // The total count goes from 2 to 3 because the collection entry's quantity went from 2
            // to 3.
            await Until(() => page.CollectionTotalCount == "3" && App.account_controller.Lists.Single().Name == "Folder");

            // Blanking both rows means that anything found afterwards must have been written by
            // Upload.
            Db.SaveData_ReturnId("UPDATE users_collections c JOIN users_lists l USING (UserId) SET c.Collection = '[]', l.Lists = '[]' WHERE UserId = @Id", id);
            await Ui(() => Click(page, "Upload My Data"));
            // The query joins the collection and the lists into one text, which must contain both
            // the raised quantity and the new list name.
            await DbHas("SELECT CONCAT(Collection, Lists) FROM users_collections c JOIN users_lists l USING (UserId) WHERE UserId = @Id", id, "\"Quantity\":3", "Folder");
        }
        finally { await account.DeleteAccount(); }
    }
}
