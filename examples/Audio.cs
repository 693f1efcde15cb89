using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using BackgroundAudio;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.Media;
using Windows.Media.Playback;
using Windows.Storage;

static partial class Example
{
	/// <summary>
	/// The host's and the foreground's part for the audio task: run it, then for each line on stdin
	/// send a JSON object as a message, fetch the cipher from the cloud and send it ("cipher"),
	/// press a transport button ("press Next"), end the media ("end") or set the Shuffle setting
	/// ("shuffle true"); print every message the task sends back and each stream the player opens.
	/// </summary>
	static async Task Audio()
	{
		RykenTube.YouTube.Host = StandIn;
		myTube.Cloud.Global.myTubeService = new Microsoft.WindowsAzure.MobileServices.MobileServiceClient(StandIn, "YOUR_APPLICATION_KEY");
		BackgroundMediaPlayer.MessageReceivedFromBackground += (sender, e) =>
			Console.WriteLine("From task: " + string.Join(", ", e.Data.Select(p => p.Key + "=" + p.Value)));
		BackgroundMediaPlayer.Current.MediaOpened += (player, e) => Console.WriteLine("Player opened " + player.Source);
		var instance = new BackgroundTaskInstance();
		new AudioPlayerTask().Run(instance);
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			var words = line.Split(' ');
			if (words[0] == "press")
				SystemMediaTransportControls.GetForCurrentView().Press(Enum.Parse<SystemMediaTransportControlsButton>(words[1]));
			else if (words[0] == "end")
				BackgroundMediaPlayer.Current.EndMedia();
			else if (words[0] == "shuffle")
				ApplicationData.Current.LocalSettings.Values["Shuffle"] = bool.Parse(words[1]);
			else if (words[0] == "cipher")
				BackgroundMediaPlayer.SendMessageToBackground(new ValueSet { { "cipher", await new myTube.Cloud.Clients.YouTubeClient().GetCipher() } });
			else if (line.StartsWith("{"))
			{
				var message = new ValueSet();
				foreach (var p in JsonDocument.Parse(line).RootElement.EnumerateObject())
					message[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : (object)p.Value.GetBoolean();
				BackgroundMediaPlayer.SendMessageToBackground(message);
			}
			await Task.Delay(1500);
		}
		instance.Cancel(BackgroundTaskCancellationReason.Terminating);
	}
}
