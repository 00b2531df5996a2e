// The sign-in, create-account and forgot-password popups, driven from the sign-in popup the sets
// page opens for a signed-out user.
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using DataLibrary.Controllers;
using DataLibrary.Models;
using Microsoft.Maui.Storage;
using Phone;
using TCGPokellection.Controls;
using UraniumUI.Material.Controls;
using Xunit;

namespace TCGPokellection.Tests;

/// <summary>Helpers shared by the account, sign-in and shell tests.</summary>
public abstract class UserTest : AppTest
{
    /// <summary>
    /// Every account these tests sign up uses this password, and Remove signs in with it.
    /// </summary>
    protected const string Password = "secret-1";

    /// <summary>A new account whose collection (card 4, twice, $2.50 each) and list "Binder" are in
    /// the database; the device is wiped, so the app starts signed out.</summary>
    protected static async Task<AccountController> Stocked()
    {
        var account = await SignedUp();
        // 2 copies at 2.50 each, which is what the sign-in test later sees as a total of $5.00.
        account.AddCardToCollection_Device(new CardsModel { tcg_cards_id = 4, CardSet = "Scarlet & Violet", tcg_cards_price_market = 2.5f }, 2);
        await account.CreateList(new ListModel { Id = "l1", Name = "Binder" });
        // Joins the user's collection JSON and list JSON, then waits until both saves have reached
        // the database.
        await DbHas("SELECT CONCAT(Collection, Lists) FROM users_collections c JOIN users_lists l USING (UserId) WHERE UserId = @Id", new { account.User.Id }, "Binder", "\"Quantity\":2");
        // The device is wiped only after the rows are saved, so the app starts signed out while
        // the account still has its data.
        Phone.Device.Clear();
        return account;
    }

    /// <summary>Starts the app with the stocked account saved on the device, once its collection loaded.</summary>
    protected static async Task<AccountController> SignedInStart()
    {
        var account = await Stocked();
        // The user is saved on the device before the start, so the app begins signed in.
        await account.SaveUser_ToDevice();
        await Start();
        await Until(() => App.account_controller.DeviceCollection.Count == 1 && App.account_controller.Lists.Count == 1);
        // The start saves the collection back with the prices it fetched: let that save land first.
        await DbHas("SELECT Collection FROM users_collections WHERE UserId = @Id", new { account.User.Id }, "\"tcg_cards_price_low\":1.5");
        return account;
    }

    /// <summary>Waits (off the UI thread) until the query's text holds every part.</summary>
    protected static async Task<string> DbHas(string sql, object args, params string[] parts)
    {
        string text = null;
        for (int i = 0; i < 200 && !parts.All(p => text?.Contains(p) == true); i++)
        {
            if (i > 0) await Task.Delay(50);
            text = await DbText(sql, args);
        }
        Assert.All(parts, p => Assert.Contains(p, text ?? ""));
        return text;
    }

    protected static Task<string> Stored(string key) => SecureStorage.GetAsync(key);

    /// <summary>
    /// Gives "users|collections|lists" row counts for the id; "1|1|1" means one row in each table.
    /// </summary>
    protected static Task<string> Rows(int id) => DbText("SELECT CONCAT_WS('|', (SELECT COUNT(*) FROM users WHERE Id = @id), (SELECT COUNT(*) FROM users_collections WHERE UserId = @id), (SELECT COUNT(*) FROM users_lists WHERE UserId = @id))", new { id });

    /// <summary>Deletes the account (sign-in service and rows) if it still exists.</summary>
    protected static async Task Remove(string email)
    {
        // A fresh controller is used, and when sign-in fails, for example because the account no
        // longer exists, nothing is deleted.
        var account = NewAccountController();
        if (await account.Signin_EmailPassword(email, Password)) await account.DeleteAccount();
    }

    /// <summary>
    /// These helpers use Single, so they throw when no element, or more than one, matches the text.
    /// </summary>
    protected static void Click(Element root, string text) => Host.Click(Host.FindAll<Button>(root).Single(b => b.Text == text));
    protected static void TapText(Element root, string text) => Host.Tap(Host.FindAll<Label>(root).Single(l => l.Text == text));
    protected static TextField Field(Element popup, string name) => Named<TextField>(popup, name);
    protected static bool Open(Popup popup) => PopupExtensions.OpenPopups.Contains(popup);
    /// <summary>
    /// Matches the logged alert entries by their title only.
    /// </summary>
    protected static bool Alerted(string title) => Host.Dialogs.Any(d => d.StartsWith($"alert '{title}'"));
}

[Collection("Database")]
public class SignInTests : UserTest
{
    /// <summary>Starts signed out and taps the sign-in popup's link: the popup it opens, once the sign-in popup has closed.</summary>
    static async Task<T> FromSignIn<T>(string link) where T : Popup
    {
        // A signed-out start makes the sets page open the sign-in popup.
        await Start();
        var signin = await Shown<Popup_Signin_Page>();
        await Ui(() => TapText(signin, link));
        var popup = await Shown<T>();
        // The sign-in popup must already be closed once the linked popup shows.
        Assert.False(Open(signin));
        return popup;
    }

    [Fact]
    public async Task SignIn_RefusesEmptyFields_AlertsAWrongPassword_ThenLoadsTheUsersCollectionAndLists()
    {
        // The account is in the database but not on the device, so the app starts signed out.
        var account = await Stocked();
        try
        {
            var sets = await Start();
            var popup = await Shown<Popup_Signin_Page>();
            Host.Dialogs.Clear();

            // With empty fields, the click leaves the popup open and shows no dialog.
            await Ui(() => Click(popup, "Sign In"));
            Assert.True(Open(popup));
            Assert.Empty(Host.Dialogs);

            await Ui(() => { Field(popup, "Email_Entry").Text = account.User.Email; Field(popup, "Password_Entry").Text = "wrong"; Click(popup, "Sign In"); });
            await Until(() => Alerted("Error") && !popup.PageBusy);
            Assert.True(Open(popup));
            // A failed sign-in leaves the user id at -1, which is what the signed-out app holds.
            Assert.Equal(-1, App.account_controller.User.Id);

            await Ui(() => { Field(popup, "Password_Entry").Text = Password; Click(popup, "Sign In"); });
            // $5.00 is 2 × 2.50 for card 4, so this waits until the collection has been loaded
            // with its prices.
            await Until(() => !Open(popup) && App.account_controller.DeviceCollection.Count == 1 && sets.TotalCollectionValue == "$5.00");
            Assert.Equal(account.User.Id, App.account_controller.User.Id);
            Assert.Contains(account.User.Email, await Stored("user"));
            Assert.Equal(2, App.account_controller.DeviceCollection[0].Quantity);
            Assert.Equal("Binder", Assert.Single(App.account_controller.Lists).Name);
            // The loading popup opened during sign-in must be gone.
            Assert.DoesNotContain(PopupExtensions.OpenPopups, p => p is Popup_LoadingPage);
        }
        finally { await account.DeleteAccount(); }
    }

    [Fact]
    public async Task ContinueAsGuest_ClosesThePopupOnlyOnceConfirmed()
    {
        await Start();
        var popup = await Shown<Popup_Signin_Page>();
        Host.Dialogs.Clear();

        await Ui(() => Click(popup, "Continue as Guest"));
        // No answer is queued, so the guest confirmation is declined and the popup stays open.
        await Until(() => Alerted("Guest Account") && !popup.PageBusy);
        Assert.True(Open(popup));

        // "Okay" is queued to confirm, so the second click closes the popup.
        Answer("Okay");
        await Ui(() => Click(popup, "Continue as Guest"));
        await Until(() => !Open(popup));
        Assert.Equal(-1, App.account_controller.User.Id);
    }

    [Fact]
    public async Task CreateAccount_ChecksFields_AlertsATakenEmail_ThenCreatesTheAccountAndItsRows()
    {
        var taken = await SignedUp();
        string email = NewEmail();
        try
        {
            var popup = await FromSignIn<Popup_CreateAccount_Page>("No account yet? Create one");
            Host.Dialogs.Clear();

            // With empty fields, the click leaves the popup open and shows no dialog.
            await Ui(() => Click(popup, "Create Account"));
            Assert.True(Open(popup));
            Assert.Empty(Host.Dialogs);

            // The password passes its check, so its message stays empty while the email and the
            // confirmation both fail.
            await Ui(() => { Field(popup, "Email_Entry").Text = "not-an-email"; Field(popup, "Password_Entry").Text = Password; Field(popup, "ConfirmPassword_Entry").Text = "secret-2"; Click(popup, "Create Account"); });
            Assert.Equal(("Please enter a valid email", "", "Password does not match"),
                await Ui(() => (Field(popup, "Email_Entry").ValidationMessage, Field(popup, "Password_Entry").ValidationMessage, Field(popup, "ConfirmPassword_Entry").ValidationMessage)));

            await Ui(() => { Field(popup, "Email_Entry").Text = taken.User.Email; Field(popup, "ConfirmPassword_Entry").Text = Password; Click(popup, "Create Account"); });
            await Until(() => Alerted("Error") && !popup.PageBusy);
            Assert.True(Open(popup));
            // Only the one error alert was shown.
            Assert.Empty(Host.Dialogs.Skip(1));

            int toasts = Toast.ShownTexts.Count;
            await Ui(() => { Field(popup, "Email_Entry").Text = email; Click(popup, "Create Account"); });
            await Until(() => !Open(popup));
            // Exactly one new toast was shown for the created account.
            Assert.Equal("Account successfully created!", Assert.Single(Toast.ShownTexts.Skip(toasts)));
            int id = App.account_controller.User.Id;
            Assert.Equal(email, await DbText("SELECT Email FROM users WHERE Id = @id", new { id }));
            // Creating the account adds one row each in users, users_collections and users_lists.
            Assert.Equal("1|1|1", await Rows(id));
            Assert.Contains(email, await Stored("user"));
        }
        finally
        {
            await taken.DeleteAccount();
            // Remove is used here because the new account exists only if the test got far enough
            // to create it.
            await Remove(email);
        }
    }

    [Fact]
    public async Task ForgotPassword_ChecksTheEmail_ThenSendsTheLinkWithAToast()
    {
        var account = await SignedUp();
        try
        {
            var popup = await FromSignIn<Popup_ForgotPassword_Page>("Forgot password?");

            // An invalid email shows a validation message and keeps the popup open.
            await Ui(() => { Field(popup, "Email_Entry").Text = "not-an-email"; Click(popup, "Send Link"); });
            Assert.Equal("Please enter a valid email", await Ui(() => Field(popup, "Email_Entry").ValidationMessage));
            Assert.True(Open(popup));

            await Ui(() => { Field(popup, "Email_Entry").Text = account.User.Email; Click(popup, "Send Link"); });
            // The popup closes and the toast names the address the link was sent to.
            await Until(() => !Open(popup) && Toast.ShownTexts.Contains("Forgot password link sent to " + account.User.Email));
        }
        finally { await account.DeleteAccount(); }
    }
}
