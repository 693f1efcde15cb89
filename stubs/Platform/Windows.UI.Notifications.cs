// Plain stand-in for the host's toasts (Windows.UI.Notifications): the notifier records each toast
// it is asked to show, so a run can print them.
using System.Collections.Generic;

namespace Windows.Data.Xml.Dom
{
    public class XmlDocument : global::System.Xml.XmlDocument { }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public ToastNotification(Windows.Data.Xml.Dom.XmlDocument content) { Content = content; }
        public Windows.Data.Xml.Dom.XmlDocument Content { get; }
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier() { return new ToastNotifier(); }
    }

    public class ToastNotifier
    {
        /// <summary>Every toast shown in this process, oldest first.</summary>
        public static readonly List<ToastNotification> Shown = new List<ToastNotification>();
        public void Show(ToastNotification toast) { lock (Shown) Shown.Add(toast); }
    }
}
