// Stand-in for the device's local notifications: Show adds a request to the pending list (and
// prints it), Cancel removes requests by id, and permission is granted once asked for. Nothing
// is delivered.
using Plugin.LocalNotification.AndroidOption;

namespace Plugin.LocalNotification
{
    public enum NotificationCategoryType
    {
        Reminder,
        Status
    }

    public enum NotificationRepeat
    {
        No,
        TimeInterval
    }

    public class NotificationImage
    {
        public string FilePath { get; set; }
    }

    public class NotificationRequestSchedule
    {
        public DateTime? NotifyTime { get; set; }
        public NotificationRepeat RepeatType { get; set; }
        public TimeSpan? NotifyRepeatInterval { get; set; }
    }

    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Description { get; set; }
        public int BadgeNumber { get; set; }
        public NotificationCategoryType CategoryType { get; set; }
        public NotificationImage Image { get; set; } = new();
        public NotificationRequestSchedule Schedule { get; set; } = new();
        public AndroidOptions Android { get; set; } = new();
    }

    public class NotificationCenter
    {
        private readonly List<NotificationRequest> pending = new();
        private bool enabled;

        public Task<bool> AreNotificationsEnabled()
        {
            return Task.FromResult(enabled);
        }

        public Task<bool> RequestNotificationPermission()
        {
            // Always grants without asking anyone, unlike the plugin, which shows the system
            // permission prompt. Before this call AreNotificationsEnabled gives false, instead of
            // the device's setting.
            enabled = true;
            return Task.FromResult(true);
        }

        public Task<bool> Show(NotificationRequest request)
        {
            // Requests only sit in this list. They are never shown or removed when their time
            // comes, unlike the plugin, which schedules system notifications.
            lock (pending)
                pending.Add(request);
            Console.WriteLine($"[notifications] #{request.NotificationId} \"{request.Title}\" at {request.Schedule?.NotifyTime}");
            return Task.FromResult(true);
        }

        public bool Cancel(params int[] notificationIds)
        {
            lock (pending)
                return pending.RemoveAll(n => notificationIds.Contains(n.NotificationId)) > 0;
        }

        public Task<IList<NotificationRequest>> GetPendingNotificationList()
        {
            lock (pending)
                return Task.FromResult<IList<NotificationRequest>>(pending.ToList());
        }
    }

    public static class LocalNotificationCenter
    {
        public static NotificationCenter Current { get; } = new NotificationCenter();
    }
}

namespace Plugin.LocalNotification.AndroidOption
{
    public class AndroidColor
    {
        public int Argb { get; set; }
    }

    public class AndroidIcon
    {
        public string ResourceName { get; set; }
    }

    public class AndroidOptions
    {
        public AndroidColor Color { get; set; } = new();
        public AndroidIcon IconSmallName { get; set; } = new();
    }
}
