// Stand-in server, video site area: a video's look-up, watch page, video info and streams, from the
// videos added to Site.cs. Streams answer only to the video's signature; a ciphered video shows a
// signature scrambled so that CipherAlgorithm (the mobile service's GetCipher) puts it right, and
// has no video info. Not the real site.
using System;
using System.Linq;
using System.Text.Json;

namespace StandIn
{
	public partial class Server
	{
		static readonly (string itag, string stream, string type)[] Formats = { ("140", "audio", "audio/mp4"), ("18", "360p", "video/mp4") };

		/// <summary>Applies CipherAlgorithm, step by step, as GetCipher describes it.</summary>
		string Unscramble(string scrambled)
		{
			var chars = scrambled.ToList();
			foreach (var step in CipherAlgorithm.Split(' '))
			{
				int n = step.Length > 1 ? int.Parse(step.Substring(1)) : 0;
				if (step[0] == 'r')
					chars.Reverse();
				else if (step[0] == 's')
					chars.RemoveRange(0, n);
				else
					(chars[0], chars[n % chars.Count]) = (chars[n % chars.Count], chars[0]);
			}
			return string.Concat(chars);
		}

		string StreamMap(Video v)
		{
			return string.Join(",", Formats.Where(f => v.Streams.Contains(f.stream)).Select(f =>
				"itag=" + f.itag + "&type=" + Uri.EscapeDataString(f.type)
				+ "&url=" + Uri.EscapeDataString(Url + "videoplayback?id=" + Uri.EscapeDataString(v.Id) + "&itag=" + f.itag)
				+ (v.Ciphered ? "&s=" + v.Scrambled : "&sig=" + v.Signature)));
		}

		partial void AddVideos()
		{
			handlers.Add(r =>
			{
				var id = r["video_id"] ?? r["v"] ?? r["id"];
				if (id == null || !new[] { "/feeds/videos.xml", "/watch", "/get_video_info", "/videoplayback" }.Contains(r.Path))
					return null;
				var v = FindVideo(id);
				if (v == null)
					return new Response(404, "No such video", "text/plain");
				switch (r.Path)
				{
					case "/feeds/videos.xml":
						return new Response(200, "<feed xmlns=\"http://www.w3.org/2005/Atom\">" + AtomEntry(v) + "</feed>", "application/atom+xml");
					case "/watch":
						return new Response(200, "<html><script>var ytplayer = {\"args\":{\"url_encoded_fmt_stream_map\":"
							+ JsonSerializer.Serialize(StreamMap(v)) + "}};</script></html>", "text/html");
					case "/get_video_info":
						return new Response(200, v.Ciphered ? "status=fail&reason=" + Uri.EscapeDataString("This video's streams need the watch page")
							: "status=ok&url_encoded_fmt_stream_map=" + Uri.EscapeDataString(StreamMap(v)), "application/x-www-form-urlencoded");
					default:
						bool listed = Formats.Any(f => f.itag == r["itag"] && v.Streams.Contains(f.stream));
						return listed && r["signature"] == v.Signature ? new Response(200, "stream of " + v.Id, "audio/mp4")
							: new Response(403, "Wrong or missing signature", "text/plain");
				}
			});
		}
	}
}
