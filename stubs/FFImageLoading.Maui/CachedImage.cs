// Stand-in for FFImageLoading.Maui: CachedImage, an Image with loading options (placeholder, delay, downsampling).
using Microsoft.Maui.Controls;

namespace FFImageLoading.Maui;

/// <summary>
/// An Image (Source, Aspect, ... are Image's) that also carries the loading options. Headless no
/// pixels are loaded, so the options are held for whoever renders it.
/// </summary>
public class CachedImage : Image
{
    public static readonly BindableProperty DownsampleToViewSizeProperty =
        BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

    public static readonly BindableProperty LoadingPlaceholderProperty =
        BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));

    public static readonly BindableProperty LoadingDelayProperty =
        BindableProperty.Create(nameof(LoadingDelay), typeof(int), typeof(CachedImage), 0);

    /// <summary>Decode the image at the view's size rather than at full size.</summary>
    public bool DownsampleToViewSize
    {
        get => (bool)GetValue(DownsampleToViewSizeProperty);
        set => SetValue(DownsampleToViewSizeProperty, value);
    }

    /// <summary>Shown while Source loads; a string converts to a file image source.</summary>
    [System.ComponentModel.TypeConverter(typeof(ImageSourceConverter))]
    public ImageSource LoadingPlaceholder
    {
        get => (ImageSource)GetValue(LoadingPlaceholderProperty);
        set => SetValue(LoadingPlaceholderProperty, value);
    }

    /// <summary>Milliseconds to wait before loading starts.</summary>
    public int LoadingDelay
    {
        get => (int)GetValue(LoadingDelayProperty);
        set => SetValue(LoadingDelayProperty, value);
    }
}
