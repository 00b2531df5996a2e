// Stand-in for CommunityToolkit.Maui: StatusBarBehavior and EventToCommandBehavior.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CommunityToolkit.Maui.Behaviors;

/// <summary>Holds the status bar colour a page asks for (there is no status bar headless).</summary>
public class StatusBarBehavior : Behavior<Page>
{
    /// <summary>
    /// The stub only stores the colour and changes nothing on screen, unlike the toolkit, which
    /// applies it to the platform status bar.
    /// </summary>
    public static readonly BindableProperty StatusBarColorProperty =
        BindableProperty.Create(nameof(StatusBarColor), typeof(Color), typeof(StatusBarBehavior), Colors.Transparent);

    public Color StatusBarColor
    {
        get => (Color)GetValue(StatusBarColorProperty);
        set => SetValue(StatusBarColorProperty, value);
    }
}

/// <summary>
/// Runs <see cref="Command"/> each time the attached element raises the event named
/// <see cref="EventName"/>. Takes the element's BindingContext as its own, so Command can be bound.
/// </summary>
public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
            propertyChanged: (b, o, n) => ((EventToCommandBehavior)b).Resubscribe());

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    static readonly MethodInfo onEventMethod =
        typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic)!;

    VisualElement? element;
    EventInfo? eventInfo;
    Delegate? handler;

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    public ICommand Command
    {
        get => (ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        element = bindable;
        BindingContext = bindable.BindingContext;
        bindable.BindingContextChanged += OnElementBindingContextChanged;
        Resubscribe();
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        Unsubscribe();
        bindable.BindingContextChanged -= OnElementBindingContextChanged;
        element = null;
        BindingContext = null;
        base.OnDetachingFrom(bindable);
    }

    void OnElementBindingContextChanged(object? sender, EventArgs e) => BindingContext = element?.BindingContext;

    void Resubscribe()
    {
        Unsubscribe();
        if (element == null || string.IsNullOrEmpty(EventName))
            return;
        eventInfo = element.GetType().GetRuntimeEvent(EventName)!;
        handler = Delegate.CreateDelegate(eventInfo.EventHandlerType!, this, onEventMethod);
        eventInfo.AddEventHandler(element, handler);
    }

    void Unsubscribe()
    {
        if (eventInfo != null && handler != null && element != null)
            eventInfo.RemoveEventHandler(element, handler);
        eventInfo = null;
        handler = null;
    }

    /// <summary>
    /// The event's own args always go to the command as its parameter.
    /// </summary>
    void OnEvent(object? sender, EventArgs e)
    {
        var command = Command;
        if (command != null && command.CanExecute(e))
            command.Execute(e);
    }
}
