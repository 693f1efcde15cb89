using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LanbeLix;
using LanbeLix.Clients;
using LanbeLix.Devices;
using LanbeLix.Server.Http;
using Xunit;

namespace Tests
{
	public class DlnaTests
	{
		static readonly DLNAClient client = new DLNAClient();
		/// <summary>
		/// Assigned by the ??= in Renderer, so the first test to ask starts discovery and later
		/// callers await the same task.
		/// </summary>
		static Task<DLNADevice> renderer;
		static TimeSpan discoveryTime;

		// Discovery runs once, with a token that cancels only after 30 s; the other
		// tests drive the device it found.
		static Task<DLNADevice> Renderer() => renderer ??= Task.Run(async () =>
		{
			// These statics must be set before GetAvailableDevices, which sends its search to this
			// address and port.
			DLNAClient.SSDPAddress = "127.0.0.1";
			DLNAClient.SSDPPort = StandInServer.Server.Port.ToString();
			var watch = System.Diagnostics.Stopwatch.StartNew();
			var devices = await client.GetAvailableDevices(new CancellationTokenSource(30000).Token);
			discoveryTime = watch.Elapsed;
			// Single throws if discovery found no device or more than one.
			return (DLNADevice)devices.Single();
		});

		class Echo : HttpServer
		{
			/// <summary>
			/// Hands back the parsed request as the response, so the reply shows what the server
			/// parsed.
			/// </summary>
			protected override Task<HttpMessage> Respond(HttpMessage message) => Task.FromResult(message);
		}

		static async Task<string> Ask(HttpServer server, string request)
		{
			await server.Start(DLNAClient.Port);
			try
			{
				using var tcp = new TcpClient("127.0.0.1", DLNAClient.Port);
				var stream = tcp.GetStream();
				stream.Write(Encoding.ASCII.GetBytes(request));
				// Closing the send side marks the end of the request; ReadToEnd then returns once
				// the server closes the connection.
				tcp.Client.Shutdown(SocketShutdown.Send);
				return new StreamReader(stream).ReadToEnd();
			}
			finally { server.Stop(); }
		}

		[Fact]
		public async Task DiscoveryFindsTheRendererAndItsServices()
		{
			var d = await Renderer();
			// Discovery must take between 5 and 10 s, well short of the 30 s cancellation in
			// Renderer.
			Assert.InRange(discoveryTime.TotalSeconds, 5, 10);
			Assert.Equal("Stand-in renderer, StandIn Plain renderer", d.ToString());
			Assert.StartsWith("uuid:", d.Id);
			Assert.Equal("DMR-1.50", d.DLNADOC);
			Assert.Equal(StandInServer.Server.Url + "dlna/ConnectionManager", d.ConnectionManagerUri.ToString());
			Assert.Equal(StandInServer.Server.Url + "dlna/AVTransport", d.AVTransportUri.ToString());
		}

		[Fact]
		public async Task CastSequenceDrivesTheTransportState()
		{
			var d = await Renderer();
			Assert.True(await client.SetMedia(new MediaInfo { Uri = new Uri("http://127.0.0.1/v.mp4"), Title = "V", MIME = "video/mp4" }, d));
			Assert.True(await client.Play(d));
			Assert.Equal(TransportState.Playing, (await client.GetTransportInfo(d)).State);
			Assert.True(await client.Pause(d));
			// After Pause the reported state reads back as None, not a paused state.
			Assert.Equal(TransportState.None, (await client.GetTransportInfo(d)).State);
			Assert.True(await client.Stop(d));
			Assert.Equal(TransportState.Stopped, (await client.GetTransportInfo(d)).State);
		}

		[Theory]
		[InlineData("Play")]
		[InlineData("Pause")]
		[InlineData("Stop")]
		public async Task ASoapFaultRaises(string action)
		{
			var d = await Renderer();
			// Media set with an empty MediaInfo; each transport action that follows must throw,
			// with a message naming the action and the status code.
			Assert.True(await client.SetMedia(new MediaInfo(), d));
			// Any action other than Play or Pause maps to Stop.
			Func<CastingDevice, Task<bool>> call = action == "Play" ? client.Play : action == "Pause" ? client.Pause : client.Stop;
			var e = await Assert.ThrowsAsync<Exception>(() => call(d));
			Assert.Equal(action + " failed with error code InternalServerError", e.Message);
		}

		[Theory]
		[InlineData("a;b;c,d", "a;b;c|d")]
		[InlineData("a;b;c", "a|b|c")]
		public async Task GetProtocolInfoSplitsOnCommasElseSemicolons(string sink, string expected)
		{
			var d = await Renderer();
			// "a;b;c,d" contains a comma, so it splits only there into "a;b;c" and "d"; "a;b;c"
			// has none and splits on each semicolon.
			StandInServer.Server.DlnaSink = sink;
			Assert.Equal(expected, string.Join("|", await client.GetProtocolInfo(d)));
		}

		[Theory]
		[InlineData("GET /x HTTP/1.1\r\nHost: a\r\n\r\n")]
		[InlineData("")]
		public async Task HttpServerAnswersARequest(string request)
		{
			// An empty request gets the same fixed 200 reply as a full GET.
			Assert.Equal("HTTP/1.1 200\r\nHello:GoodDay\r\nContent-Length:0\r\n\r\n",
				await Ask(new HttpServer(), request));
		}

		[Fact]
		public async Task HttpServerParsesMethodAndHeadersUpToALineWithoutColon()
		{
			// The echoed start line drops the path, the repeated X keeps its last value 2, and
			// parsing stops at "no colon", so Y:3 is absent.
			Assert.Equal("POST HTTP/1.1\r\nHost: a\r\nX:2\r\nContent-Length:0\r\n\r\n",
				await Ask(new Echo(), "POST /x HTTP/1.1\r\nHost: a\r\nX:1\r\nX:2\r\nno colon\r\nY:3\r\n\r\n"));
		}

		[Theory]
		[InlineData(0, 100, "GET /a HTTP/1.1 200\r\nA:1\r\nContent-Length:0\r\n\r\n")]
		[InlineData(4, 6, "/a HTT")]
		[InlineData(44, 10, "\r\n")]
		[InlineData(50, 10, "")]
		public async Task HttpMessageReadClipsToTheHeader(int offset, int length, string expected)
		{
			var m = new HttpMessage { Method = "GET", Path = "/a", StatusCode = "200" };
			m.AddHeader("A", "0");
			// The second AddHeader with the same name replaces the first, so only A:1 is
			// serialized.
			m.AddHeader("A", "1");
			Assert.Equal(expected, Encoding.UTF8.GetString(await m.Read(offset, length)));
		}
	}
}
