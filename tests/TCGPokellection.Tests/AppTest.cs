// Drives the app on the stand-in phone (stubs/Phone) as a person would: start, taps, answers.
using System.Net;
using System.Reflection;
using CommunityToolkit.Maui.Views;
using Phone;
using Device = Phone.Device;
using TCGPokellection.Views;
using Xunit;

namespace TCGPokellection.Tests;

public abstract class AppTest : DbTest, IDisposable
{
    static readonly string online_url;
    static readonly HttpListener online = Serve("ok"u8.ToArray(), out online_url);

    protected AppTest() => Device.Crashes.Clear();

    /// <summary>An exception that reached the phone's UI thread (a crash on a phone) fails the test.</summary>
    public void Dispose() => Assert.Empty(Device.Crashes);

    /// <summary>Opens the app anew and waits until the sets page has loaded.</summary>
    protected static async Task<SetsPage> Start(bool online = true)
    {
        await Launch(online);
        await Host.Until(() => Shell.Current.CurrentPage is SetsPage page && !page.PageBusy
            && !page.FindByName<View>("LoadingIndicator").IsVisible || page_retry_shown());
        return (SetsPage)await Ui(() => Shell.Current.CurrentPage);

        static bool page_retry_shown() => Shell.Current.CurrentPage is SetsPage page && page.FindByName<View>("RetrySection").IsVisible;
    }

    /// <summary>Opens the app anew: closes what the last run left open.</summary>
    protected static async Task Launch(bool online = true)
    {
        await Ui(() => { foreach (var popup in PopupExtensions.OpenPopups) popup.Close(); });
        Host.Replies.Clear();
        Connection(online);
        await Host.Start(MauiProgram.CreateMauiApp);
    }

    /// <summary>Puts the phone on line (the connection check answers) or off line.</summary>
    protected static void Connection(bool up) => Environment.SetEnvironmentVariable("TCG_CONNECTION_CHECK_URL", up ? online_url : "http://127.0.0.1:9/");

    protected static Task Ui(Action action) => Device.Run(action);
    protected static Task<T> Ui<T>(Func<T> func) => Device.Run(func);
    protected static Task Ui(Func<Task> func) => Device.Run(func);

    protected static Task Until(Func<bool> condition) => Host.Until(condition);

    protected static void Answer(params string[] replies)
    {
        foreach (var reply in replies) Host.Replies.Enqueue(reply);
    }

    /// <summary>The popup of that type on screen, once it shows.</summary>
    protected static async Task<T> Shown<T>() where T : Popup
    {
        await Until(() => PopupExtensions.OpenPopups.OfType<T>().Any());
        return PopupExtensions.OpenPopups.OfType<T>().Last();
    }

    /// <summary>A named element of a page or popup (the fields XAML generates).</summary>
    protected static T Named<T>(Element root, string name) =>
        (T)root.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(root);

    protected static async Task<T> Page<T>() where T : Page
    {
        await Until(() => Shell.Current.CurrentPage is T);
        return (T)await Ui(() => Shell.Current.CurrentPage);
    }

    protected static Task Run(System.Windows.Input.ICommand command, object parameter = null) => Ui(() => command.Execute(parameter));
}
