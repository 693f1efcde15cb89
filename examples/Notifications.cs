using System;
using System.Threading.Tasks;
using ChannelNotificationsTask;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.UI.Notifications;

static partial class Example
{
	/// <summary>
	/// The host's part of one notifications run: make the task, run it, wait for its deferral,
	/// then print the status setting and every toast shown.
	/// </summary>
	static async Task Notifications()
	{
		RykenTube.YouTube.Host = StandIn;
		Console.WriteLine("Local folder: " + ApplicationData.Current.LocalFolder.Path);
		var instance = new BackgroundTaskInstance();
		new NotificationsBackgroundTask().Run(instance);
		await instance.Deferral.Completed;
		Console.WriteLine("Status: " + myTube.SharedSettings.NotificationsStatus);
		foreach (var toast in ToastNotifier.Shown)
			Console.WriteLine("Toast: " + toast.Content.OuterXml);
		if (ToastNotifier.Shown.Count == 0)
			Console.WriteLine("No toast shown");
	}
}
