using System;
using System.Threading.Tasks;
using myTube;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.UI.Notifications;
using Windows.UI.StartScreen;

static partial class Example
{
	/// <summary>
	/// The host's part of one tile update run: pin the tiles given ("ID" or "ID|ARGUMENTS"), set the
	/// roaming refresh token if given ("--token TOKEN"), create the task by its entry point as the
	/// host does, run it, wait for its deferral, then print its state, exceptions and each tile's
	/// last update.
	/// </summary>
	static async Task Tiles(string[] args)
	{
		RykenTube.YouTube.Host = StandIn;
		Console.WriteLine("Local folder: " + ApplicationData.Current.LocalFolder.Path);
		for (int i = 1; i < args.Length; i++)
		{
			if (args[i] == "--token")
			{
				ApplicationData.Current.RoamingSettings.Values["refreshToken"] = args[++i];
				continue;
			}
			var parts = args[i].Split('|', 2);
			await new SecondaryTile(parts[0]) { Arguments = parts.Length > 1 ? parts[1] : null }.RequestCreateAsync();
		}
		Helper.Logged += (sender, line) => Console.WriteLine("Log: " + line + " (state: " + ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"] + ")");
		var instance = new BackgroundTaskInstance();
		((IBackgroundTask)Activator.CreateInstance(Type.GetType("WindowsPhoneBackgroundTask.TileUpdateTask2, WindowsPhoneBackgroundTask"))).Run(instance);
		await instance.Deferral.Completed;
		Console.WriteLine("BackgroundTaskState: " + ApplicationData.Current.LocalSettings.Values["BackgroundTaskState"]);
		Console.WriteLine("BackgroundTaskExceptions: " + ApplicationData.Current.LocalSettings.Values["BackgroundTaskExceptions"]);
		foreach (var tile in await SecondaryTile.FindAllAsync())
			Console.WriteLine("Tile " + tile.TileId + ": " + (TileUpdater.LastUpdates.TryGetValue(tile.TileId, out var update) ? update.Content.OuterXml : "no update"));
	}
}
