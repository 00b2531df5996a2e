// Stand-in for UraniumUI.Material: TextField, a titled text entry that checks its text against validations.
using InputKit.Shared.Validations;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace UraniumUI.Material.Controls;

/// <summary>An Entry (placeholder = Title) over a label that shows the first failed validation.</summary>
public class TextField : ContentView
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(TextField), string.Empty);

    public static readonly BindableProperty IsPasswordProperty =
        BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(TextField), false);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(TextField), string.Empty, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((TextField)b).OnTextChanged());

    readonly Entry entry;
    readonly Label validationLabel;

    public TextField()
    {
        entry = new Entry();
        entry.SetBinding(Entry.PlaceholderProperty, new Binding(nameof(Title), source: this));
        entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
        entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));

        validationLabel = new Label { IsVisible = false, TextColor = Colors.Red, FontSize = 12 };

        Content = new VerticalStackLayout { Spacing = 2, Children = { entry, validationLabel } };
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public bool IsPassword
    {
        get => (bool)GetValue(IsPasswordProperty);
        set => SetValue(IsPasswordProperty, value);
    }

    public string Text
    {
        get => (string)GetValue(TextProperty);
        set => SetValue(TextProperty, value);
    }

    /// <summary>Rules the text must pass (filled from XAML's &lt;TextField.Validations&gt;).</summary>
    public IList<IValidation> Validations { get; } = new List<IValidation>();

    /// <summary>True when every validation passes for the current Text.</summary>
    public bool IsValid => FirstFailure() == null;

    /// <summary>The message the field shows now (empty when none is shown).</summary>
    public string ValidationMessage => validationLabel.IsVisible ? validationLabel.Text : string.Empty;

    /// <summary>Shows the first failing validation's message under the entry, or hides it when all pass.</summary>
    public void DisplayValidation()
    {
        var failed = FirstFailure();
        validationLabel.Text = failed?.Message ?? string.Empty;
        validationLabel.IsVisible = failed != null;
        OnPropertyChanged(nameof(ValidationMessage));
    }

    IValidation FirstFailure() => Validations.FirstOrDefault(v => !v.Validate(Text));

    void OnTextChanged()
    {
        // Once a message is shown, it follows the text as the user corrects it.
        if (validationLabel != null && validationLabel.IsVisible)
            DisplayValidation();
        OnPropertyChanged(nameof(IsValid));
    }
}
