/*
 * Schedules local reminder notifications for upcoming card-set releases and one repeating reminder
 * for inactivity, and exposes helpers to schedule, cancel and check pending notifications by id.
 * Creating the service starts both scheduling routines without awaiting them, so they run in the
 * background and log failures through the controller instead of throwing. Every scheduling request
 * goes through ScheduleNotification, which skips any id that is already pending. Before checking,
 * IsNotificationScheduled first cancels pending entries for that id whose notify time has passed,
 * so a stale entry does not block a new one.
 */
using DataLibrary.Controllers;
using DataLibrary;
using Plugin.LocalNotification.AndroidOption;
using Plugin.LocalNotification;
using DataLibrary.Models;

namespace DataLibrary.Services
{
    public class NotificationService
    {
        #region Variables
        private AppController app_controller;
        /// <summary>
        /// Each service instance creates its own data access object, and only Notification_NewSets
        /// uses it.
        /// </summary>
        private DataAccess data_access = new DataAccess();
        #endregion
        #region Constructor
        public NotificationService(AppController appController)
        {
            app_controller = appController;
            // Neither call is awaited because both are async void, so the constructor returns
            // before any query or scheduling finishes.
            Notification_NewSets();
            Notification_ScheduleInactive();
        }
        #endregion
        #region Methods
        private async void Notification_NewSets()
        {
            try
            {
                // Only sets whose publish time is later than the current time are selected, so
                // sets that have already been released get no reminders.
                var sql_new_sets = "SElECT * FROM tcg_sets WHERE tcg_sets_published > NOW();";
                var params_new_sets = new { };

                // The synchronous LoadData call runs on a worker thread so the caller's thread is
                // not blocked while the query runs.
                var new_sets = await Task.Run(() => data_access.LoadData<SetsModel, dynamic>(sql_new_sets, params_new_sets));

                foreach (var set in new_sets)
                {
                    // Images are downloaded one set at a time, and both reminders for a set use
                    // the same saved file path.
                    var localImagePath = await app_controller.DownloadAndSaveImageAsync(set.tcg_sets_image_logo, set.tcg_sets_name_display);

                    // Schedule notification for 1 week before
                    var notification1week = new NotificationRequest
                    {
                        NotificationId = set.tcg_sets_id * 10 + 7,
                        Title = set.tcg_sets_name_display ?? "",
                        Subtitle = $"Releases on {set.tcg_sets_published:MMMM dd yyyy}!",
                        Description = $"{set.tcg_sets_name_display} drops in one week!",
                        BadgeNumber = 1,
                        CategoryType = NotificationCategoryType.Reminder,
                        Image = new NotificationImage
                        {
                            FilePath = localImagePath
                        },
                        Schedule = new NotificationRequestSchedule
                        {
                            NotifyTime = set.tcg_sets_published.AddDays(-7) // Notify 7 days before
                        },
                        Android = new AndroidOptions
                        {
                            Color = new AndroidColor
                            {
                                Argb = int.Parse("FF00F09F", System.Globalization.NumberStyles.HexNumber)
                            },
                            IconSmallName = new AndroidIcon
                            {
                                ResourceName = "notification_icon"
                            }
                        }
                    };

                    // ScheduleNotification is async void and is not awaited, so the loop moves on
                    // before the pending-list check and Show have completed.
                    ScheduleNotification(notification1week);

                    // Schedule notification for 1 day before
                    var notification1day = new NotificationRequest
                    {
                        NotificationId = set.tcg_sets_id * 10 + 1,
                        Title = set.tcg_sets_name_display ?? "",
                        Subtitle = $"Releases on {set.tcg_sets_published:MMMM dd yyyy}!",
                        Description = $"{set.tcg_sets_name_display} drops tomorrow! Are you ready to Collect 'Em All!?",
                        BadgeNumber = 1,
                        CategoryType = NotificationCategoryType.Reminder,
                        Image = new NotificationImage
                        {
                            FilePath = localImagePath
                        },
                        Schedule = new NotificationRequestSchedule
                        {
                            NotifyTime = set.tcg_sets_published.AddDays(-1) // Notify 1 day before
                        },
                        Android = new AndroidOptions
                        {
                            Color = new AndroidColor
                            {
                                Argb = int.Parse("FF00F09F", System.Globalization.NumberStyles.HexNumber)
                            },
                            IconSmallName = new AndroidIcon
                            {
                                ResourceName = "notification_icon"
                            }
                        }
                    };
                    ScheduleNotification(notification1day);
                }
            }
            catch (Exception ex)
            {
                // An exception from the query or the image download ends the loop, so sets after
                // the failing one are not scheduled.
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }
        /// <summary>
        /// Schedules one repeating reminder under the fixed id 3. This id cannot clash with the set
        /// ids, which always end in 7 or 1.
        /// </summary>
        private async void Notification_ScheduleInactive()
        {
            try
            {
                // Delay to allow app start up first
                await Task.Delay(1000);

                // The first reminder fires three days after this run, then every three days. A
                // pending id 3 with a future time is kept as it is, so a new launch does not push
                // it back.
                var notificationInactive = new NotificationRequest
                {
                    NotificationId = 3,
                    Title = "Your Pokémon Collection Misses You!",
                    Description = "It’s been a few days. Have you added any new cards? Let’s keep that collection growing!",
                    BadgeNumber = 1,
                    CategoryType = NotificationCategoryType.Status,
                    Schedule = new NotificationRequestSchedule
                    {
                        NotifyTime = DateTime.Now.AddDays(3),
                        RepeatType = NotificationRepeat.TimeInterval,
                        NotifyRepeatInterval = TimeSpan.FromDays(3)
                    },
                    Android = new AndroidOptions
                    {
                        Color = new AndroidColor
                        {
                            Argb = int.Parse("FF00F09F", System.Globalization.NumberStyles.HexNumber)
                        },
                        IconSmallName = new AndroidIcon
                        {
                            ResourceName = "notification_icon"
                        }
                    }
                };

                ScheduleNotification(notificationInactive);
            }
            catch (Exception ex)
            {
                app_controller.SaveActivity(ACTIVITIES.Error, ex.Message ?? "");
            }
        }
        /// <summary>
        /// Asks for permission when notifications are disabled, but the result is not checked. The
        /// method then tries to show the notification either way.
        /// </summary>
        public async void ScheduleNotification(NotificationRequest notification)
        {
            // Ensure permission is granted
            if (!await LocalNotificationCenter.Current.AreNotificationsEnabled())
            {
                await LocalNotificationCenter.Current.RequestNotificationPermission();
            }

            // Check if the notification is already scheduled
            if (await IsNotificationScheduled(notification.NotificationId))
            {
                // An id that is already pending is left unchanged, so the new request's content
                // and time are dropped.
                return;
            }

            await LocalNotificationCenter.Current.Show(notification);
        }
        /// <summary>
        /// Does nothing unless the id is still pending after entries that are already past have
        /// been cleared.
        /// </summary>
        public async Task CancelNotification(int notificationId)
        {
            // Check if the notification is already scheduled
            if (!await IsNotificationScheduled(notificationId))
            {
                return;
            }

            LocalNotificationCenter.Current.Cancel(notificationId);
        }
        public async Task<bool> IsNotificationScheduled(int notificationId)
        {
            // Clearing first means an entry whose time has passed counts as not scheduled, which
            // lets ScheduleNotification replace it.
            await ClearPastNotifications(notificationId);
            return (await LocalNotificationCenter.Current.GetPendingNotificationList())
                .Any(n => n.NotificationId == notificationId);
        }
        public async Task ClearPastNotifications(int notificationId)
        {
            // The filter matches only the given id and a NotifyTime earlier than the current time,
            // so pending entries for other ids are never touched.
            var pastNotifications = (await LocalNotificationCenter.Current.GetPendingNotificationList())
                .Where(n => n.NotificationId == notificationId && n.Schedule.NotifyTime < DateTime.Now);

            foreach (var pastNotification in pastNotifications)
            {
                LocalNotificationCenter.Current.Cancel(pastNotification.NotificationId);
            }
        }
        #endregion
    }
}
