// Stand-in for CommunityToolkit.Maui: Toast, a short message; headless it is printed and recorded.
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration
    {
        Short,
        Long
    }

    public interface IToast
    {
        string Text { get; }
        ToastDuration Duration { get; }
        double TextSize { get; }
        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Toast : IToast
    {
        static readonly List<string> shown = new();

        /// <summary>Texts of every toast shown so far, oldest first (a snapshot).</summary>
        public static IReadOnlyList<string> ShownTexts
        {
            get { lock (shown) return shown.ToArray(); }
        }

        Toast(string text, ToastDuration duration, double textSize)
        {
            Text = text;
            Duration = duration;
            TextSize = textSize;
        }

        public string Text { get; }
        public ToastDuration Duration { get; }
        public double TextSize { get; }

        public static IToast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new Toast(text ?? string.Empty, duration, textSize);

        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            lock (shown) shown.Add(Text);
            Console.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }
}
