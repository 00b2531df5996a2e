// Stand-in for CommunityToolkit.Maui: InvertedBoolConverter, usable as a resource or as {toolkit:InvertedBoolConverter}.
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace CommunityToolkit.Maui.Converters;

/// <summary>true -> false and false -> true, both ways.</summary>
[AcceptEmptyServiceProvider]
public class InvertedBoolConverter : IValueConverter, IMarkupExtension<InvertedBoolConverter>
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => Invert(value);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Invert(value);

    static object? Invert(object? value) => value is bool b ? !b : BindableProperty.UnsetValue;

    public InvertedBoolConverter ProvideValue(IServiceProvider serviceProvider) => this;

    object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => this;
}
