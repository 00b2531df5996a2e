// Stand-in for UraniumUI.Material: PickerField, a titled picker over a list of items.
using System.Collections;
using Microsoft.Maui.Controls;

namespace UraniumUI.Material.Controls;

/// <summary>A Picker (title = Title) whose items, index and item are this field's.</summary>
public class PickerField : ContentView
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(nameof(Title), typeof(string), typeof(PickerField), string.Empty);

    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(PickerField));

    /// <summary>
    /// Only the index is exposed and bound two-way in this stub; UraniumUI's PickerField also has a
    /// bindable SelectedItem, which is absent here.
    /// </summary>
    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(PickerField), -1, BindingMode.TwoWay);

    public PickerField()
    {
        var picker = new Picker();
        picker.SetBinding(Picker.TitleProperty, new Binding(nameof(Title), source: this));
        picker.SetBinding(Picker.ItemsSourceProperty, new Binding(nameof(ItemsSource), source: this));
        picker.SetBinding(Picker.SelectedIndexProperty, new Binding(nameof(SelectedIndex), BindingMode.TwoWay, source: this));
        Content = picker;
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public IList ItemsSource
    {
        get => (IList)GetValue(ItemsSourceProperty);
        set => SetValue(ItemsSourceProperty, value);
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }
}
