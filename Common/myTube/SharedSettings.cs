/*
 * Keeps typed values in the app's local settings under each property's own name, so the app and
 * its background tasks read the same values. A stored value that is missing or of another type
 * reads as the property's default.
 */
using System;
using Windows.Storage;

namespace myTube
{
    /// <summary>
    /// Settings the app and its background tasks share, kept in the local settings.
    /// </summary>
    public static class SharedSettings
    {
        private static T Get<T>(string key, T defaultValue)
        {
            var value = ApplicationData.Current.LocalSettings.Values[key];
            // An unset key reads as null, which fails the type test, so an unset
            // NotificationsOnlyOnWifi, for example, gives false.
            return value is T t ? t : defaultValue;
        }

        private static void Set(string key, object value)
        {
            // Assigning replaces any value stored under the key, whatever its type.
            ApplicationData.Current.LocalSettings.Values[key] = value;
        }

        public static bool NotificationsOnlyOnWifi
        {
            get { return Get(nameof(NotificationsOnlyOnWifi), false); }
            set { Set(nameof(NotificationsOnlyOnWifi), value); }
        }

        public static string NotificationsStatus
        {
            get { return Get<string>(nameof(NotificationsStatus), null); }
            set { Set(nameof(NotificationsStatus), value); }
        }

        public static DateTimeOffset BackgroundAudioTaskLastStartedAt
        {
            get { return Get(nameof(BackgroundAudioTaskLastStartedAt), DateTimeOffset.MinValue); }
            set { Set(nameof(BackgroundAudioTaskLastStartedAt), value); }
        }

        public static string LastBackgroundAudioLog
        {
            get { return Get<string>(nameof(LastBackgroundAudioLog), null); }
            set { Set(nameof(LastBackgroundAudioLog), value); }
        }
    }
}
