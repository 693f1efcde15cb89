// Stand-in server (stubs/): plays every remote party the parts talk to, on 127.0.0.1 only. It is
// not the real video site, cloud backends, sign-in service or renderer: each area (its own
// partial file) keeps in memory what callers add and answers from that alone.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace StandIn
{
	/// <summary>One request as the handlers see it.</summary>
	public class Request
	{
		public string Method, Path, Body;
		public NameValueCollection Query, Headers;
		public string this[string key] => Query[key];
	}

	/// <summary>What a handler answers; null from a handler means "not mine".</summary>
	public class Response
	{
		public int Status;
		public string ContentType;
		public byte[] Body;
		public Response(int status, string body, string contentType = "application/json")
		{
			Status = status;
			Body = Encoding.UTF8.GetBytes(body ?? "");
			ContentType = contentType;
		}
	}

	public partial class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly List<Func<Request, Response>> handlers = new List<Func<Request, Response>>();
		public int Port { get; }
		public string Url => "http://127.0.0.1:" + Port + "/";

		// Each area adds its handlers (and any other listener) in its own partial file.
		partial void AddCloud();
		partial void AddSite();
		partial void AddVideos();
		partial void AddSignIn();
		partial void AddDlna();
		partial void StopDlna();

		Server(int port)
		{
			Port = port;
			AddCloud();
			AddSite();
			AddVideos();
			AddSignIn();
			AddDlna();
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(Loop);
		}

		/// <summary>Starts the server on the port, or on a free one when port is 0.</summary>
		public static Server Start(int port = 0)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			return new Server(port);
		}

		async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch { return; }
				_ = Task.Run(() => Serve(context));
			}
		}

		void Serve(HttpListenerContext context)
		{
			var r = context.Request;
			var request = new Request
			{
				Method = r.HttpMethod,
				Path = r.Url.AbsolutePath,
				Query = r.QueryString,
				Headers = r.Headers,
				Body = new StreamReader(r.InputStream, Encoding.UTF8).ReadToEnd()
			};
			Response response = null;
			try
			{
				foreach (var handler in handlers)
					if ((response = handler(request)) != null)
						break;
				response ??= new Response(404, "No such path: " + request.Path, "text/plain");
			}
			catch (Exception e)
			{
				response = new Response(500, e.Message, "text/plain");
			}
			context.Response.StatusCode = response.Status;
			context.Response.ContentType = response.ContentType;
			context.Response.ContentLength64 = response.Body.Length;
			try
			{
				context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
				context.Response.Close();
			}
			catch { }
		}

		public void Dispose()
		{
			StopDlna();
			listener.Close();
		}

		static void Main(string[] args)
		{
			var server = Start(args.Length > 0 ? int.Parse(args[0]) : 5080);
			Console.WriteLine("Stand-in server listening on " + server.Url + " (Ctrl+C to stop)");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
