using System.Security;
using RykenTube;
using Windows.UI.Notifications;

namespace myTube
{
    public enum ToastActivationType
    {
        Foreground,
        Background
    }

    /// <summary>
    /// A button on a toast: its text, the arguments it hands back and how it activates the app.
    /// </summary>
    public class ToastAction
    {
        public ToastAction(string content, string arguments, ToastActivationType activationType)
        {
            Content = content;
            Arguments = arguments;
            ActivationType = activationType;
        }

        public ToastAction(string content, URLConstructor arguments, ToastActivationType activationType)
            : this(content, arguments.ToString(), activationType)
        {
        }

        public string Content { get; }
        public string Arguments { get; }
        public ToastActivationType ActivationType { get; }
    }

    public static class ToastHelper
    {
        /// <summary>
        /// A toast with the image, the two text lines, the arguments it launches with and its
        /// action buttons.
        /// </summary>
        public static ToastNotification CreateToast(string image, string title, string text, TileArgs args, params ToastAction[] actions)
        {
            string actionsXml = "";
            foreach (var action in actions)
                actionsXml += $"<action content=\"{SecurityElement.Escape(action.Content)}\" arguments=\"{SecurityElement.Escape(action.Arguments)}\" activationType=\"{action.ActivationType.ToString().ToLowerInvariant()}\"/>";
            var xml = new Windows.Data.Xml.Dom.XmlDocument();
            xml.LoadXml($"<toast launch=\"{SecurityElement.Escape(args.ToString())}\"><visual><binding template=\"ToastGeneric\">"
                + $"<image placement=\"appLogoOverride\" src=\"{SecurityElement.Escape(image ?? "")}\"/>"
                + $"<text>{SecurityElement.Escape(title)}</text><text>{SecurityElement.Escape(text)}</text>"
                + $"</binding></visual><actions>{actionsXml}</actions></toast>");
            return new ToastNotification(xml);
        }
    }
}
