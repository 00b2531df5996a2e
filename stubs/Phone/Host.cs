// Stand-in for the phone's host: what the platform layer does for a MAUI app on a phone (the
// window and page handlers, creating the Shell's root pages as it navigates, showing alerts,
// prompts and action sheets), for running the app headless. Alerts, prompts and action sheets are
// printed and answered from the replies a caller queued, else cancelled.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace Phone;

public static class Host
{
    /// <summary>Answers for the next alerts, prompts and action sheets, in order.</summary>
    public static ConcurrentQueue<string> Replies { get; } = new();
    /// <summary>Every alert, prompt and action sheet shown, as printed.</summary>
    public static ConcurrentQueue<string> Dialogs { get; } = new();
    static IMauiContext context;

    /// <summary>Builds the app as the phone does and opens its window on the UI thread.</summary>
    public static Task<Window> Start(Func<MauiApp> createApp)
    {
        Device.Install();
        return Device.Run(() =>
        {
            var app = createApp();
            context = new MauiContext(new Services(app.Services));
            var application = app.Services.GetRequiredService<IApplication>();
            var app_handler = new AppHandler();
            app_handler.SetMauiContext(context);
            ((Application)application).Handler = app_handler;
            var window = (Window)application.CreateWindow(new ActivationState(context));
            var handler = new WindowHandler();
            handler.SetMauiContext(context);
            window.Handler = handler;
            // Every page gets its handler as it joins the window, pushed pages too.
            window.DescendantAdded += (s, e) => { if (e.Element is Page page) Attach(page); };
            if (window.Page is Shell shell)
            {
                shell.Navigated += (s, e) => Show(shell);
                shell.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Shell.CurrentItem)) Show(shell); };
                Show(shell);
            }
            else
                Attach(window.Page);
            return window;
        });
    }

    /// <summary>Waits until the condition, read on the UI thread, holds.</summary>
    public static async Task Until(Func<bool> condition, int timeout_ms = 20000)
    {
        var end = DateTime.Now.AddMilliseconds(timeout_ms);
        while (!await Device.Run(condition))
        {
            if (DateTime.Now > end) throw new TimeoutException("The phone never showed what was awaited.");
            await Task.Delay(20);
        }
    }

    /// <summary>Taps a view: each of its tap recognizers fires as a finger would fire it.</summary>
    public static void Tap(View view)
    {
        var send = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
            send.Invoke(tap, new object[] { view, null });
    }

    public static void Click(Button button) => ((IButton)button).Clicked();
    public static void Click(ToolbarItem item) => ((IMenuItemController)item).Activate();

    /// <summary>All elements of the type below root in the visual tree, in order.</summary>
    public static List<T> FindAll<T>(IVisualTreeElement root) where T : class
    {
        var found = new List<T>();
        foreach (var child in root.GetVisualChildren())
        {
            if (child is T match) found.Add(match);
            found.AddRange(FindAll<T>(child));
        }
        return found;
    }

    /// <summary>Shell leaves a root page uncreated without a platform: create it and give it a handler.</summary>
    static void Show(Shell shell)
    {
        if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
            content.GetOrCreateContent();
        Attach(shell);
        Attach(shell.CurrentPage);
        Console.WriteLine($"[page] {shell.CurrentState?.Location} {shell.CurrentPage?.GetType().Name}");
    }

    static void Attach(Page page)
    {
        if (page == null || page.Handler != null) return;
        var handler = new PageHandler();
        handler.SetMauiContext(context);
        page.Handler = handler;
        // A phone falls back to the app's context for views of a page that left (animations of a
        // popped page go on); here a restart leaves the app briefly without one: keep the page's.
        HandlerProperties.SetDisconnectPolicy(page, HandlerDisconnectPolicy.Manual);
    }

    static Task<string> Answer(string shown)
    {
        Dialogs.Enqueue(shown);
        var reply = Replies.TryDequeue(out var r) ? r : null;
        Console.WriteLine($"[dialog] {shown} -> {reply ?? "(cancel)"}");
        return Task.FromResult(reply);
    }

    class AppHandler : ElementHandler<IApplication, object>
    {
        public AppHandler() : base(ElementMapper) { }
        protected override object CreatePlatformElement() => new();
    }

    class WindowHandler : ElementHandler<IWindow, object>
    {
        public WindowHandler() : base(ElementMapper) { }
        protected override object CreatePlatformElement() => new();
    }

    class PageHandler : ViewHandler<IView, object>
    {
        public PageHandler() : base(ViewMapper) { }
        protected override object CreatePlatformView() => new();
    }

    /// <summary>The phone's animations are switched off (its "remove animations" setting): each one
    /// jumps to its end on the UI thread. MAUI's own ticker here would run them on timer threads.</summary>
    class StillTicker : Ticker
    {
        public StillTicker() => SystemEnabled = false;
    }

    /// <summary>The app's services, plus the platform's animations and its answers to alerts, prompts
    /// and action sheets.</summary>
    class Services(IServiceProvider inner) : IServiceProvider, IKeyedServiceProvider
    {
        readonly IAnimationManager animations = new AnimationManager(new StillTicker());
        public object GetService(Type serviceType) => serviceType == typeof(IAnimationManager) ? animations : inner.GetService(serviceType);
        public object GetRequiredKeyedService(Type serviceType, object serviceKey) => GetKeyedService(serviceType, serviceKey)
            ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}.");
        public object GetKeyedService(Type serviceType, object serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => (Func<Page, AlertArguments, Task<bool>>)(async (page, a) =>
            {
                string reply = await Answer($"alert '{a.Title}': {a.Message} [{a.Accept}/{a.Cancel}]");
                return reply != null && reply == a.Accept;
            }),
            "Microsoft.Maui.Controls.DisplayActionSheet" => (Func<Page, ActionSheetArguments, Task<string>>)(async (page, a) =>
                await Answer($"sheet '{a.Title}': {string.Join(" | ", a.Buttons)} [{a.Cancel}]") ?? a.Cancel),
            "Microsoft.Maui.Controls.DisplayPrompt" => (Func<Page, PromptArguments, Task<string>>)((page, a) =>
                Answer($"prompt '{a.Title}': {a.Message} [{a.Accept}/{a.Cancel}]")),
            _ => (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey)
        };
    }
}
