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
        Task Show();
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

        readonly string text;

        Toast(string text) => this.text = text;

        /// <summary>Headless, the duration and text size change nothing.</summary>
        public static IToast Make(string text, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new Toast(text ?? string.Empty);

        public Task Show()
        {
            lock (shown) shown.Add(text);
            Console.WriteLine($"[toast] {text}");
            return Task.CompletedTask;
        }
    }
}
