// Stand-in (stubs/) for a DLNA media renderer on the network: a plain device, no real product. It
// answers an SSDP search for a MediaRenderer on UDP 127.0.0.1 (the HTTP server's port number) with
// the LOCATION of its description, serves that description and answers the SOAP actions of its
// ConnectionManager and AVTransport services, keeping its own transport state.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace StandIn
{
	public partial class Server
	{
		const string renderer = "urn:schemas-upnp-org:device:MediaRenderer:1";
		UdpClient ssdp;
		readonly string udn = "uuid:" + Guid.NewGuid();
		string media = "", state = "NO_MEDIA_PRESENT";
		/// <summary>The renderer's Sink protocol list, as GetProtocolInfo answers it.</summary>
		public string DlnaSink = "http-get:*:video/mp4:*,http-get:*:video/mpeg:*,http-get:*:audio/mpeg:*";

		partial void AddDlna()
		{
			ssdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
			Task.Run(AnswerSearches);
			handlers.Add(r => r.Path == "/dlna/description.xml" ? new Response(200, Description(), "text/xml")
				: r.Method == "POST" && r.Path.StartsWith("/dlna/") ? Soap(r.Path.Substring(6), XElement.Parse(r.Body), r.Headers["SOAPAction"]) : null);
		}

		partial void StopDlna() => ssdp.Dispose();

		async Task AnswerSearches()
		{
			while (true)
			{
				UdpReceiveResult m;
				try { m = await ssdp.ReceiveAsync(); }
				catch (Exception) { return; }
				var search = Encoding.UTF8.GetString(m.Buffer);
				if (!search.StartsWith("M-SEARCH") || !search.Contains(renderer))
					continue;
				var answer = Encoding.UTF8.GetBytes("HTTP/1.1 200 OK\r\nCACHE-CONTROL: max-age=1800\r\nEXT:\r\nLOCATION: " + Url +
					"dlna/description.xml\r\nST: " + renderer + "\r\nUSN: " + udn + "::" + renderer + "\r\n\r\n");
				await ssdp.SendAsync(answer, answer.Length, m.RemoteEndPoint);
			}
		}

		string Description() =>
			"<root xmlns=\"urn:schemas-upnp-org:device-1-0\" xmlns:dlna=\"urn:schemas-dlna-org:device-1-0\">" +
			"<specVersion><major>1</major><minor>0</minor></specVersion><device><deviceType>" + renderer + "</deviceType>" +
			"<friendlyName>Stand-in renderer</friendlyName><manufacturer>StandIn</manufacturer><modelName>Plain renderer</modelName>" +
			"<UDN>" + udn + "</UDN><dlna:X_DLNADOC>DMR-1.50</dlna:X_DLNADOC><serviceList>" +
			string.Concat(new[] { "ConnectionManager", "AVTransport" }.Select(s => "<service><serviceType>urn:schemas-upnp-org:service:" + s +
				":1</serviceType><serviceId>urn:upnp-org:serviceId:" + s + "</serviceId><controlURL>/dlna/" + s + "</controlURL></service>")) +
			"</serviceList></device></root>";

		/// <summary>
		/// One SOAP action, named in the service's namespace by the body and the SOAPAction header;
		/// an action of another service, or a transition the state does not allow, gets a UPnP fault.
		/// </summary>
		Response Soap(string service, XElement envelope, string soapAction)
		{
			var action = envelope.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
			var ns = "urn:schemas-upnp-org:service:" + service + ":1";
			var name = action.Name.NamespaceName == ns && soapAction?.Trim('"') == ns + "#" + action.Name.LocalName ? action.Name.LocalName : "";
			var result = "";
			switch (name)
			{
				case "GetProtocolInfo": result = new XElement("Source") + new XElement("Sink", DlnaSink).ToString(); break;
				case "GetTransportInfo":
					result = "<CurrentTransportState>" + state + "</CurrentTransportState><CurrentTransportStatus>OK</CurrentTransportStatus><CurrentSpeed>1</CurrentSpeed>";
					break;
				case "SetAVTransportURI":
					media = action.Element("CurrentURI")?.Value ?? "";
					state = media == "" ? "NO_MEDIA_PRESENT" : "STOPPED";
					break;
				case "Play" when media != "": state = "PLAYING"; break;
				case "Pause" when state == "PLAYING": state = "PAUSED_PLAYBACK"; break;
				case "Stop" when media != "": state = "STOPPED"; break;
				default:
					var (code, text) = name == "Play" || name == "Pause" || name == "Stop" ? (701, "Transition not available") : (401, "Invalid Action");
					return Envelope(500, "<s:Fault><faultcode>s:Client</faultcode><faultstring>UPnPError</faultstring><detail><UPnPError xmlns=" +
						"\"urn:schemas-upnp-org:control-1-0\"><errorCode>" + code + "</errorCode><errorDescription>" + text + "</errorDescription></UPnPError></detail></s:Fault>");
			}
			return Envelope(200, "<u:" + name + "Response xmlns:u=\"urn:schemas-upnp-org:service:" + service + ":1\">" + result + "</u:" + name + "Response>");
		}

		static Response Envelope(int status, string body) => new Response(status, "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" " +
			"s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body>" + body + "</s:Body></s:Envelope>", "text/xml; charset=\"utf-8\"");
	}
}
