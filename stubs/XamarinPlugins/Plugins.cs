// Stands in for Plugin.Badge, Plugin.LocalNotifications, Plugin.FirebasePushNotification and
// Plugin.Media: each device effect is printed as one line on Console.Out.
using System;

namespace Plugin.Badge
{
    public class CrossBadge
    {
        public static CrossBadge Current { get; } = new CrossBadge();

        public void ClearBadge() => Console.WriteLine("[badge] 0");
    }
}

namespace Plugin.LocalNotifications
{
    public class CrossLocalNotifications
    {
        public static CrossLocalNotifications Current { get; } = new CrossLocalNotifications();

        /// <summary>
        /// The id argument is ignored here, while Plugin.LocalNotifications uses it to identify the
        /// notification it shows.
        /// </summary>
        public void Show(string title, string body, int id = 0) => Console.WriteLine($"[notificacao] {title}: {body}");
    }
}

namespace Plugin.FirebasePushNotification
{
    public class CrossFirebasePushNotification
    {
        public static CrossFirebasePushNotification Current { get; } = new CrossFirebasePushNotification();

        public void Subscribe(string[] topics) => Console.WriteLine($"[push] inscrito: {string.Join(", ", topics)}");

        public void Subscribe(string topic) => Subscribe(new[] { topic });

        public void Unsubscribe(string topic) => Console.WriteLine($"[push] removido: {topic}");
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
    }
}
