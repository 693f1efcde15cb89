// Stand-in server, video site area: channels and their uploads as callers add them, served as the
// site's uploads feed (Atom, newest first). Not the real site.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace StandIn
{
	public class Video
	{
		public string Id, Title, Channel, Author;
		public DateTimeOffset Published;
		/// <summary>The streams it has ("audio", "360p") and whether its signatures are scrambled.</summary>
		public string[] Streams;
		public bool Ciphered;
		/// <summary>The signature its streams answer to, and the scrambled form the watch page shows.</summary>
		public string Signature, Scrambled;
	}

	public partial class Server
	{
		/// <summary>Every video added, newest first.</summary>
		public readonly List<Video> Videos = new List<Video>();

		/// <summary>Adds a video as the newest upload of its channel.</summary>
		public Video AddVideo(string channel, string author, string id, string title, string streams = "audio,360p", bool ciphered = false)
		{
			var video = new Video { Id = id, Title = title, Channel = channel, Author = author, Published = DateTimeOffset.Now, Streams = streams.Split(','), Ciphered = ciphered };
			video.Scrambled = string.Concat(Enumerable.Range(0, 8).Select(_ => Guid.NewGuid().ToString("N")));
			video.Signature = ciphered ? Unscramble(video.Scrambled) : video.Scrambled;
			lock (Videos)
				Videos.Insert(0, video);
			return video;
		}

		public Video FindVideo(string id)
		{
			lock (Videos)
				return Videos.FirstOrDefault(v => v.Id == id);
		}

		partial void AddSite()
		{
			handlers.Add(r =>
			{
				if (r.Path == "/standin/video" && r.Method == "POST")
					return new Response(200, AtomEntry(AddVideo(r["channel"], r["author"], r["id"], r["title"], r["streams"] ?? "audio,360p", r["ciphered"] == "true")), "application/atom+xml");
				if (r.Path != "/feeds/videos.xml" || r["channel_id"] == null)
					return null;
				List<Video> uploads;
				lock (Videos)
					uploads = Videos.Where(v => v.Channel == r["channel_id"]).ToList();
				if (uploads.Count == 0)
					return new Response(404, "No such channel", "text/plain");
				return new Response(200, "<feed xmlns=\"http://www.w3.org/2005/Atom\" xmlns:yt=\"http://www.youtube.com/xml/schemas/2015\" xmlns:media=\"http://search.yahoo.com/mrss/\">"
					+ "<title>" + SecurityElement.Escape(uploads[0].Author) + "</title>" + string.Concat(uploads.Select(AtomEntry)) + "</feed>", "application/atom+xml");
			});
		}

		string AtomEntry(Video v)
		{
			return "<entry xmlns=\"http://www.w3.org/2005/Atom\" xmlns:yt=\"http://www.youtube.com/xml/schemas/2015\" xmlns:media=\"http://search.yahoo.com/mrss/\">"
				+ "<yt:videoId>" + SecurityElement.Escape(v.Id) + "</yt:videoId><yt:channelId>" + SecurityElement.Escape(v.Channel) + "</yt:channelId>"
				+ "<title>" + SecurityElement.Escape(v.Title) + "</title><author><name>" + SecurityElement.Escape(v.Author) + "</name></author>"
				+ "<published>" + v.Published.ToString("o") + "</published>"
				+ "<media:group><media:thumbnail url=\"" + Url + "vi/" + Uri.EscapeDataString(v.Id) + "/hqdefault.jpg\" width=\"480\" height=\"360\"/></media:group></entry>";
		}
	}
}
