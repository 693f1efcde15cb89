// Example `dlna`: the DLNA library (LanbeLix), each of its calls once, against the stand-in renderer.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanbeLix;
using LanbeLix.Clients;
using LanbeLix.Devices;
using LanbeLix.Server.Http;

static partial class Example
{
	/// <summary>
	/// A casting device that is not a DLNADevice; Play is called with it below, and an
	/// InvalidOperationException from that call is caught and printed.
	/// </summary>
	class OtherDevice : CastingDevice { }

	static async Task Dlna()
	{
		// The SSDP search goes to the stand-in renderer instead of the multicast group.
		var standIn = new Uri(StandIn);
		DLNAClient.SSDPAddress = standIn.Host;
		DLNAClient.SSDPPort = standIn.Port.ToString();
		var client = new DLNAClient();
		// The token cancels the search after three seconds.
		var devices = await client.GetAvailableDevices(new CancellationTokenSource(TimeSpan.FromSeconds(3)).Token);
		foreach (DLNADevice d in devices)
			Console.WriteLine("found: " + d + " (" + d.Id + ", " + d.DLNADOC + ")\n  ConnectionManager " + d.ConnectionManagerUri +
				"\n  AVTransport " + d.AVTransportUri + "\n  RenderingControl " + d.RenderingControlUri);
		// With no device found, both the DLNA calls and the HTTP server part are skipped.
		if (devices.Length == 0)
			return;
		var device = devices[0];
		var media = new MediaInfo { Uri = new Uri(StandIn + "video.mp4"), Title = "A video", MIME = "video/mp4" };
		Console.WriteLine("SetMedia: " + await client.SetMedia(media, device));
		Console.WriteLine("Play: " + await client.Play(device));
		Console.WriteLine("GetTransportInfo: " + (await client.GetTransportInfo(device)).State);
		Console.WriteLine("Pause: " + await client.Pause(device));
		Console.WriteLine("Stop: " + await client.Stop(device));
		var info = await client.GetTransportInfo(device);
		Console.WriteLine("GetTransportInfo: " + info.State + ", " + info.Status);
		// GetProtocolInfo takes a DLNADevice, so the first device is cast; a found device of
		// another kind would throw InvalidCastException here.
		Console.WriteLine("GetProtocolInfo: " + string.Join(" | ", await client.GetProtocolInfo((DLNADevice)device)));
		try { await client.Play(new OtherDevice { Name = "not DLNA" }); }
		catch (InvalidOperationException e) { Console.WriteLine("Play on a non-DLNA device: " + e.Message); }

		var server = new HttpServer();
		await server.Start(DLNAClient.Port);
		using (var tcp = new TcpClient("127.0.0.1", DLNAClient.Port))
		{
			var stream = tcp.GetStream();
			stream.Write(Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
			// ReadToEnd waits until the server closes the connection, so this line blocks for as
			// long as it stays open.
			Console.WriteLine("HttpServer answered:\n" + new StreamReader(stream).ReadToEnd().TrimEnd());
		}
		Console.WriteLine("HttpServer on http://127.0.0.1:" + DLNAClient.Port + "/ (Enter stops it)");
		Console.ReadLine();
		server.Stop();
	}
}
