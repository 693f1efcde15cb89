/*
 * Finds UPnP media renderers on the local network over SSDP and drives them with SOAP calls over
 * HTTP. GetAvailableDevices asks findIPAddresses for the LOCATION URLs that answer a multicast
 * M-SEARCH. It then fetches each device description and builds a DLNADevice holding the control
 * URIs of its ConnectionManager, AVTransport and RenderingControl services. SetMedia, Play, Pause,
 * Stop and GetTransportInfo post envelopes to the AVTransport URI, and GetProtocolInfo posts to
 * the ConnectionManager URI, so a device needs those URIs filled in (normally by discovery) before
 * it is controlled. Each request uses its own HttpClient, so per-call headers never carry over.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.Networking;
using Windows.Networking.Connectivity;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using Windows.Web.Http;
using Windows.Web.Http.Headers;
using Windows.Web.Http.Filters;
using LanbeLix.Devices;


namespace LanbeLix.Clients
{
	/// <summary>
	/// Casting client for DLNA renderers; every control method accepts a CastingDevice but throws
	/// InvalidOperationException unless it is a DLNADevice.
	/// </summary>
	public class DLNAClient : ICastingClient
	{
		/// <summary>
		/// Separators tried on the Sink list in GetProtocolInfo, in this order; the order decides
		/// which split is kept.
		/// </summary>
		const string protocolSplitTests = ",;";
		public const int Port = 43146;
		/// <summary>Where the SSDP search is sent: the UPnP multicast group and port.</summary>
		public static string SSDPAddress = "239.255.255.250", SSDPPort = "1900";
		/// <summary>
		/// DLNA protocolInfo strings that SetMedia writes as res entries of the DIDL-Lite metadata;
		/// all six are video/mp4, so a MIME type that is not a substring of them adds no res.
		/// </summary>
		static readonly string[] SupportedProtocols;
		const string FriendlyName = "myTube";
		static HttpClient client;
		static HttpBaseProtocolFilter HttpFilter;
		/// <summary>
		/// Builds the protocol table and a shared client whose default headers carry a UPnP/DLNA
		/// user agent and the DLNA friendly-name header.
		/// </summary>
		static DLNAClient()
		{
			SupportedProtocols = new string[6] {
				"http-get:*:video/mp4:DLNA.ORG_PN=MPEG4_P2_MP4_SP_AAC;DLNA.ORG_OP=01;DLNA.ORG_CI=0;DLNA.ORG_FLAGS=01100000000000000000000000000000",
				"http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AC3;DLNA.ORG_OP=01;DLNA.ORG_CI=0;DLNA.ORG_FLAGS=01100000000000000000000000000000",
				"http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_MPEG1_L3;DLNA.ORG_OP=01;DLNA.ORG_CI=0;DLNA.ORG_FLAGS=01100000000000000000000000000000",
				"http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_MP_SD_AAC_LC;DLNA.ORG_OP=01;DLNA.ORG_CI=0;DLNA.ORG_FLAGS=01100000000000000000000000000000",
				"http-get:*:video/mp4:DLNA.ORG_PN=AVC_MP4_BL_CIF15_AAC_520;DLNA.ORG_OP=01;DLNA.ORG_CI=0;DLNA.ORG_FLAGS=01100000000000000000000000000000",
				"http-get:*:video/mp4:DLNA.ORG_OP=01;DLNA.ORG_CI=0;DLNA.ORG_FLAGS=01100000000000000000000000000000"
			};
			HttpFilter = new HttpBaseProtocolFilter();
			client = new HttpClient();
			client.DefaultRequestHeaders.UserAgent.TryParseAdd("Microsoft-Windows/6.3 UPnP/1.0 Microsoft-DLNA DLNADOC/1.50");
			client.DefaultRequestHeaders.Add("FriendlyName.DLNA.ORG", FriendlyName);
		}
		/// <summary>
		/// Returns renderers found within the discovery window, one per UDN, in the order their
		/// locations arrived. A location whose fetch or parse fails, or that lacks a device, UDN or
		/// serviceList, is dropped without error.
		/// </summary>
		public async Task<CastingDevice[]> GetAvailableDevices(CancellationToken cancelToken)
		{
			var output = new List<CastingDevice>();
			var ips = await findIPAddresses(cancelToken);
			var deviceTasks = new List<Task<CastingDevice>>();
			foreach (var ip in ips)
			{
				// Each description is fetched on its own thread-pool task so slow devices are
				// fetched in parallel; a fault stays inside its task until awaited below.
				deviceTasks.Add(Task.Run<CastingDevice>(async () => 
				{
					using HttpClient client = new HttpClient();
					var xml = await client.GetStringAsync(new Uri(ip));
					var domain = ip;
					var slashSlash = ip.LastIndexOf("://");
					if (slashSlash != -1)
					{
						var slashIndex = ip.IndexOf("/", slashSlash + 3);
						if (slashIndex != -1)
						{
							domain = ip.Substring(0, slashIndex);
						}
					}
					domain = domain.Trim();
					if (!domain.EndsWith("/"))
					{
						domain += "/";
					}
					var element = XElement.Parse(xml);
					// The root's default namespace is read so the UPnP element names below match;
					// with no xmlns the names are looked up unqualified.
					var xmlnsAttribute = element.Attribute("xmlns");
					string xmlns = "";
					if (xmlnsAttribute != null)
					{
						xmlns = xmlnsAttribute.Value;
					}
					var device = element.Element(XName.Get("device", xmlns));
					var dlnans = "urn:schemas-dlna-org:device-1-0";
					if (device != null)
					{
						var dlnaDevice = new DLNADevice();
						var nameElement = device.Element(XName.Get("friendlyName", xmlns));
						if (nameElement != null)
						{
							dlnaDevice.Name = nameElement.Value;
						}
						else
						{
							// Without a friendlyName the base URL doubles as the display name.
							dlnaDevice.Name = domain;
						}
						var udnElement = device.Element(XName.Get("UDN", xmlns));
						if (udnElement != null)
						{
							dlnaDevice.Id = udnElement.Value;
						} else
						{
							// The UDN is required because it becomes the Id used to drop
							// duplicates.
							return null;
						}
						var manufacturerElement = device.Element(XName.Get("manufacturer", xmlns));
						if (manufacturerElement != null)
						{
							dlnaDevice.Manufacturer = manufacturerElement.Value;
						}
						var modelNameElement = device.Element(XName.Get("modelName", xmlns));
						if (modelNameElement != null)
						{
							dlnaDevice.ModelName = modelNameElement.Value;
						}
						// X_DLNADOC sits in the DLNA device namespace, not the description's
						// default one.
						var dlnadocElement = device.Element(XName.Get("X_DLNADOC", dlnans));
						if (dlnadocElement != null)
						{
							dlnaDevice.DLNADOC = dlnadocElement.Value;
						}
						// A device with no serviceList yields null and is skipped.
						var serviceList = device.Element(XName.Get("serviceList", xmlns));
						if (serviceList != null)
						{
							foreach (var elem in serviceList.Elements(XName.Get("service", xmlns)))
							{
								var serviceTypeElement = elem.Element(XName.Get("serviceType", xmlns));
								var controlUrlElement = elem.Element(XName.Get("controlURL", xmlns));
								if (serviceTypeElement != null && controlUrlElement != null)
								{
									var serviceType = serviceTypeElement.Value;
									var controlUrl = controlUrlElement.Value;
									var serviceUrl = domain;
									if (controlUrl.StartsWith("/"))
									{
										serviceUrl = domain + controlUrl.Substring(1);
									}
									else
									{
										serviceUrl = domain + controlUrl;
									}
									try
									{
										// A controlURL that does not form a valid Uri throws here,
										// faulting the task, so the whole device is skipped at the
										// await below.
										var uri = new Uri(serviceUrl);
										// Service types are matched by substring; others are
										// ignored, and a later service of the same kind replaces
										// an earlier URI.
										if (serviceType.Contains("ConnectionManager"))
										{
											dlnaDevice.ConnectionManagerUri = uri;
										}
										else if (serviceType.Contains("AVTransport"))
										{
											dlnaDevice.AVTransportUri = uri;
										}
										else if (serviceType.Contains("RenderingControl"))
										{
											dlnaDevice.RenderingControlUri = uri;
										}
									}
									catch
									{
										throw;
									}
								}
							}
							// Returned even when none of the three services was found, so any of
							// the URIs may still be null.
							return dlnaDevice;
						}
						return null;
					}
					return null;
				}));
			}
			// Tasks are awaited in creation order; a faulted task is ignored.
			foreach (var t in deviceTasks)
			{
				try
				{
					var d = await t;
					// The same renderer can answer more than once, so a device whose Id is already
					// collected is skipped.
					if (d != null && 
						output.Where(dd => dd.Id == d.Id).Count() == 0)
					{
						output.Add(d);
					}
				}
				catch (Exception e)
				{
					
				}
				
			}
			return output.ToArray();
		}
		/// <summary>
		/// Collects the LOCATION value of each matching SSDP reply, duplicates included. The list
		/// is filled from the socket's MessageReceived handler and returned once the wait loop ends
		/// and the socket is disposed.
		/// </summary>
		Task<List<string>> findIPAddresses(CancellationToken ct)
		{
			var addresses = new List<string>();
			return Task.Run(async () =>
			{
				var hostname = new HostName(SSDPAddress);
				var serviceName = SSDPPort;
				using (var socket = new DatagramSocket())
				{
					// The stopwatch measures quiet time: once started, each valid reply restarts
					// it, extending discovery by another five seconds.
					var watch = new Stopwatch();
					var stopTime = TimeSpan.FromSeconds(5);

					socket.MessageReceived += (sender, e) =>
					{
						// Replies arriving on adapters whose IANA interface type is 24 are
						// ignored.
						if (e.LocalAddress.IPInformation.NetworkAdapter.IanaInterfaceType == 24)
						{ return; }
						using (var reader = e.GetDataReader())
						{
							var parsableBuffer = new byte[reader.UnconsumedBufferLength - 1];
							reader.ReadBytes(parsableBuffer);
							var location = ParseSSDPResponse(parsableBuffer);
							if (location != null)
							{
								// A reply received before the watch starts is still collected but
								// does not extend the window.
								if (watch.IsRunning)
								{
									watch.Restart();
								}
								addresses.Add(location);
							}
						}
					};
					// Binds to any free local port on all adapters; the socket must be bound
					// before it joins the group or opens an output stream.
					await socket.BindEndpointAsync(null, "");
					socket.Control.OutboundUnicastHopLimit = 1;
					socket.JoinMulticastGroup(hostname);
					using (var stream = await socket.GetOutputStreamAsync(hostname, serviceName))
					{
						await stream.WriteAsync(getSSDPRequestBuffer(hostname.RawName + ":" + serviceName).AsBuffer());
					}
					// Discovery ends when the token is cancelled or five seconds after the search or
					// the last reply, whichever comes first.
					watch.Start();
					// Polls every 100 ms, so cancellation or timeout is noticed within about that
					// interval.
					while (!ct.IsCancellationRequested && watch.Elapsed < stopTime)
					{
						await Task.Delay(100);
					}
				}
				return addresses;
			});
		}
		/// <summary>
		/// Builds the SSDP M-SEARCH request: ST limits answers to MediaRenderer:1 devices and MX 1
		/// lets each wait up to one second before replying. Environment.NewLine is CRLF on Windows,
		/// and the final blank line ends the header block.
		/// </summary>
		private byte[] getSSDPRequestBuffer(string ip)
		{
			var sessionstart = "M-SEARCH * HTTP/1.1" + Environment.NewLine +
				"HOST: " + ip + Environment.NewLine +
				"ST:urn:schemas-upnp-org:device:MediaRenderer:1" + Environment.NewLine +
				"MAN: \"ssdp:discover\"" + Environment.NewLine +
				"MX: 1" + Environment.NewLine +
				Environment.NewLine;
			return UTF8Encoding.UTF8.GetBytes(sessionstart);
		}
		/// <summary>
		/// Returns the LOCATION header of a reply that mentions MediaRenderer:1, or null for any
		/// other reply or when that header is missing. Only the three casings listed are
		/// recognised.
		/// </summary>
		string ParseSSDPResponse(byte[] bytes)
		{
			var response = UTF8Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			if (response.Contains("urn:schemas-upnp-org:device:MediaRenderer:1"))
			{
				var splits = response.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var split in splits)
				{
					if (split.StartsWith("LOCATION:") || split.StartsWith("Location:") || split.StartsWith("location:"))
					{
						var colonIndex = split.IndexOf(':');
						// remove the colon;
						return split.Substring(colonIndex + 1).Trim();
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Asks the ConnectionManager for the renderer's Sink protocol list. A null device or
		/// ConnectionManagerUri throws NullReferenceException, and a reply without Body,
		/// GetProtocolInfoResponse or Sink throws when the chained Element call reaches null.
		/// </summary>
		public async Task<string[]> GetProtocolInfo(DLNADevice dlnaDevice)
		{
			if (dlnaDevice == null)
			{
				throw new NullReferenceException("The device cannot be null");
			}
			if (dlnaDevice.ConnectionManagerUri == null)
			{
				throw new NullReferenceException(
					"The connection manager uri cannot be null");
			}
			var command = getSoapCommand(
				"GetProtocolInfo", 
				new Dictionary<string, string>() { },
				"ConnectionManager");
			var xml = await sendSoapCommand(
				"GetProtocolInfo", 
				command, 
				dlnaDevice.ConnectionManagerUri,
				"ConnectionManager");
			var s = (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/";
			var u = (XNamespace)"urn:schemas-upnp-org:service:ConnectionManager:1";
			var pInfo = xml.
				Element(s + "Body").
				Element(u + "GetProtocolInfoResponse").
				Element("Sink").Value;
			var possibleLists = new List<String[]>();
			// The Sink list is split on ',', the separator of its entries, whose ';' parameters stay
			// whole; only a list with no ',' is split on ';'.
			foreach (var c in protocolSplitTests)
			{
				// Example: "http-get:*:video/mp4:*,http-get:*:audio/mpeg:*" splits on ',' into two
				// entries, which are kept; the ';' split is used only if the ',' split has one
				// entry and ';' gives more.
				possibleLists.Add(pInfo.Split(c));
			}
			String[] output = null;
			foreach (var list in possibleLists)
			{
				if (output == null || output.Length == 1 && list.Length > output.Length)
				{
					output = list;
				}
			}
			return output;
		}
		/// <summary>
		/// Sets the URI to play through SetAVTransportURI, building the envelope by hand so it can
		/// carry DIDL-Lite metadata. It returns true when the reply is a success status with an XML
		/// body; a failing status with content throws with the body text, and one without content
		/// returns false.
		/// </summary>
		public async Task<bool> SetMedia(MediaInfo mediaInfo, CastingDevice device)
		{
			string[] protocols = null;
			if (device as DLNADevice == null)
			{
				throw new InvalidOperationException("Can only cast to DLNADevice");
			}
			var uri = mediaInfo.Uri;
			// Create and serialize DLNA command XML
			var s = (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/";
			var u = (XNamespace)"urn:schemas-upnp-org:service:AVTransport:1";
			var envelope = new XElement(s + "Envelope",
						   new XAttribute(XNamespace.Xmlns + "s", s),
						   new XAttribute(XNamespace.Xmlns + "u", u),
						   new XAttribute(s + "encodingStyle", @"http://schemas.xmlsoap.org/soap/encoding/")
					   );
			var body = new XElement(s + "Body");
			envelope.Add(body);
			var set = new XElement(u + "SetAVTransportURI");
			body.Add(set);
			set.Add(new XElement("InstanceID") { Value = "0" });
			var currentUri = "";
			// A null media Uri sends an empty CurrentURI and no metadata.
			if (uri != null)
			{
				currentUri = uri.ToString();
			}
			set.Add(new XElement("CurrentURI") { Value = currentUri });
			var currentURIMetaData = "";
			if (mediaInfo.Uri != null)
			{
				XNamespace dc = "http://purl.org/dc/elements/1.1/";
				XNamespace upnp = "urn:schemas-upnp-org:metadata-1-0/upnp/";
				XNamespace dlna = "urn:schemas-dlna-org:metadata-1-0/";
				XNamespace didl = "urn:schemas-upnp-org:metadata-1-0/DIDL-Lite/";
				var didlLite = new XElement(didl + "DIDL-Lite",
					new XAttribute(XNamespace.Xmlns + "dc", dc),
					new XAttribute(XNamespace.Xmlns + "upnp", upnp),
					new XAttribute(XNamespace.Xmlns + "dlna", dlna)
				);
				var item = new XElement(didl + "item");
				item.Add(new XElement(dc + "title") { Value = mediaInfo.Title ?? "Playback Media"});
				item.Add(new XElement(upnp + "class") { Value = "object.item.videoItem.movie" });
				item.Add(new XAttribute("id", 0));
				item.Add(new XAttribute("parentID", "ROOT"));
				item.Add(new XAttribute("restricted", 1));
				// The device's protocol list is fetched, but only whether the fetch succeeded
				// decides if res entries are added; a failed fetch is swallowed and the item goes
				// without them.
				if (mediaInfo.MIME != null)
				{
					protocols = null;
					try
					{
						protocols = await GetProtocolInfo(device as DLNADevice);
					}
					catch
					{ }
					if (protocols != null)
					{
						// Entries are chosen by substring match on the MIME type, e.g. "video/mp4"
						// selects all six.
						var allSupported = SupportedProtocols.Where(p =>
							p.Contains(mediaInfo.MIME));
						foreach (var prot in allSupported.ToArray())
						{
							var res = new XElement(didl + "res", new XAttribute("protocolInfo", prot));
							res.Value = currentUri;
							item.Add(res);
						}
					}
					protocols = null;
				}
				didlLite.Add(item);
				// The DIDL-Lite is stored as the text of CurrentURIMetaData, so it is sent
				// XML-escaped rather than as child elements.
				currentURIMetaData = didlLite.ToString();
				didl = null;
				didlLite = null;
				item = null;
			}
			set.Add(new XElement("CurrentURIMetaData") { Value = currentURIMetaData});
			var content = new HttpStringContent(envelope.ToString(), Windows.Storage.Streams.UnicodeEncoding.Utf8, "text/xml");
			using var client = getClient();
			client.DefaultRequestHeaders.Add("SOAPAction", "urn:schemas-upnp-org:service:AVTransport:1#SetAVTransportURI");
			try
			{
				using (var result = await client.PostAsync((device as DLNADevice).AVTransportUri, content))
				{
					if (!result.IsSuccessStatusCode)
					{
						if (result.Content != null)
						{
							var responseText = await result.Content.ReadAsStringAsync();
							throw new Exception(
								"SetMedia failed with error code " +
								result.StatusCode + "\n" + responseText);
						}
						return false;
					}
					else
					{
						var responseText = await result.Content.ReadAsStringAsync();
						// Parsing the body checks the reply is XML; a non-XML body throws instead
						// of returning true.
						XElement.Parse(responseText);
						return true;
					}
				}
			} catch
			{
				throw;
			}
		}
		/// <summary>
		/// Starts playback at Speed 1 on instance 0, with the same result rules as SetMedia, but a
		/// failure message omits the response body.
		/// </summary>
		public async Task<bool> Play(CastingDevice device)
		{
			if (device as DLNADevice == null)
			{
				throw new InvalidOperationException("Can only cast to DLNADevice");
			}
			var s = (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/";
			var u = (XNamespace)"urn:schemas-upnp-org:service:AVTransport:1";
			var envelope = new XElement(s + "Envelope",
						   new XAttribute(XNamespace.Xmlns + "s", s),
						   new XAttribute(XNamespace.Xmlns + "u", u),
						   new XAttribute(s + "encodingStyle", @"http://schemas.xmlsoap.org/soap/encoding/")
					   );
			var body = new XElement(s + "Body");
			envelope.Add(body);
			var play = new XElement(u + "Play");
			body.Add(play);
			play.Add(new XElement("InstanceID") { Value = "0" });
			play.Add(new XElement("Speed") { Value = "1" });
			var content = new HttpStringContent(envelope.ToString(), Windows.Storage.Streams.UnicodeEncoding.Utf8, "text/xml");
			using var client = new HttpClient();
			client.DefaultRequestHeaders.Add("SOAPAction", "urn:schemas-upnp-org:service:AVTransport:1#Play");
			try
			{
				using (var result = await client.PostAsync((device as DLNADevice).AVTransportUri, content))
				{
					if (!result.IsSuccessStatusCode)
					{
						if(result.Content != null)
						{
							var responseText = await result.Content.ReadAsStringAsync();
							throw new Exception("Play failed with error code " + result.StatusCode);
						}
						return false;
					}else
					{
						var responseText = await result.Content.ReadAsStringAsync();
						XElement.Parse(responseText);
						return true;
					}
				}
			}catch
			{
				throw;
			}
		}
		/// <summary>
		/// Pauses instance 0; the outcome follows the same success, throw and false rules as Play.
		/// </summary>
		public async Task<bool> Pause(CastingDevice device)
		{
			if (device as DLNADevice == null)
			{
				throw new InvalidOperationException("Can only cast to DLNADevice");
			}
			var s = (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/";
			var u = (XNamespace)"urn:schemas-upnp-org:service:AVTransport:1";
			var envelope = new XElement(s + "Envelope",
						   new XAttribute(XNamespace.Xmlns + "s", s),
						   new XAttribute(XNamespace.Xmlns + "u", u),
						   new XAttribute(s + "encodingStyle", @"http://schemas.xmlsoap.org/soap/encoding/")
					   );
			var body = new XElement(s + "Body");
			envelope.Add(body);
			var pause = new XElement(u + "Pause");
			body.Add(pause);
			pause.Add(new XElement("InstanceID") { Value = "0" });

			var content = new HttpStringContent(envelope.ToString(), Windows.Storage.Streams.UnicodeEncoding.Utf8, "text/xml");
			using var client = new HttpClient();
			client.DefaultRequestHeaders.Add("SOAPAction", "urn:schemas-upnp-org:service:AVTransport:1#Pause");
			try
			{
				using (var result = await client.PostAsync((device as DLNADevice).AVTransportUri, content))
				{
					if (!result.IsSuccessStatusCode)
					{
						if (result.Content != null)
						{
							var responseText = await result.Content.ReadAsStringAsync();
							throw new Exception("Pause failed with error code " + result.StatusCode);
						}
						return false;
					}
					else
					{
						var responseText = await result.Content.ReadAsStringAsync();
						XElement.Parse(responseText);
						return true;
					}
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Stops instance 0, building its envelope with getSoapCommand in the AVTransport
		/// namespace; results follow the same rules as Play.
		/// </summary>
		public async Task<bool> Stop(CastingDevice device)
		{
			if (device as DLNADevice == null)
			{
				throw new InvalidOperationException("Can only cast to DLNADevice");
			}
			var content = new HttpStringContent(
				getSoapCommand("Stop", new Dictionary<string, string>() { { "InstanceID", "0" } }).ToString(),
				Windows.Storage.Streams.UnicodeEncoding.Utf8, "text/xml");
			using var client = new HttpClient();
			client.DefaultRequestHeaders.Add("SOAPAction", "urn:schemas-upnp-org:service:AVTransport:1#Stop");
			try
			{
				using (var result = await client.PostAsync(
					(device as DLNADevice).AVTransportUri, content))
				{
					if (!result.IsSuccessStatusCode)
					{
						if (result.Content != null)
						{					
							var responseText = await result.Content.ReadAsStringAsync();
							throw new Exception("Stop failed with error code " + result.StatusCode);
						}
						return false;
					}
					else
					{
						var responseText = await result.Content.ReadAsStringAsync();
						XElement.Parse(responseText);
						return true;
					}
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Reads the renderer's current transport state and status through GetTransportInfo on the
		/// AVTransport service.
		/// </summary>
		public async Task<TransportInfo> GetTransportInfo(CastingDevice device)
		{
			if (device as DLNADevice == null)
			{
				throw new InvalidOperationException("Can only cast to DLNADevice");
			}
			var command = getSoapCommand(
				"GetTransportInfo",
				new Dictionary<string, string>() { { "InstanceID", "0" }});
			var xml = await sendSoapCommand(
				"GetTransportInfo",
				command,
				(device as DLNADevice).AVTransportUri);
			// The reply's CurrentTransportState and CurrentTransportStatus are read case-insensitively;
			// a value the enums do not have (PAUSED_PLAYBACK, NO_MEDIA_PRESENT...) leaves None / OK.
			var info = new TransportInfo();
			// Elements are looked up by unqualified name, so they are found only when the reply
			// puts them in no namespace; a missing element passes null and leaves the default.
			Enum.TryParse(xml.Descendants("CurrentTransportState").FirstOrDefault()?.Value, true, out info.State);
			Enum.TryParse(xml.Descendants("CurrentTransportStatus").FirstOrDefault()?.Value, true, out info.Status);
			return info;
			
		}
		/// <summary>
		/// Posts a built envelope and returns the reply parsed as XML. A failing status with
		/// content throws with the body text, and one without content returns null, which callers
		/// that read the result then dereference.
		/// </summary>
		async Task<XElement> sendSoapCommand(string actionName, XElement xml, Uri uri, string service = "AVTransport")
		{
			var content = new HttpStringContent(xml.ToString(),
				Windows.Storage.Streams.UnicodeEncoding.Utf8, "text/xml");
			using var client = getClient();
			// The SOAPAction header names the service the call goes to.
			client.DefaultRequestHeaders.Add("SOAPAction", "urn:schemas-upnp-org:service:" + service + ":1#" + actionName);
			try
			{
				using (var result = await client.PostAsync(uri, content))
				{
					if (!result.IsSuccessStatusCode)
					{
						if (result.Content != null)
						{
							var responseText = await result.Content.ReadAsStringAsync();
							throw new Exception(actionName + " failed with error code " + result.StatusCode + "\n" + responseText);
						}
						return null;
					}
					else
					{
						var responseText = await result.Content.ReadAsStringAsync();
						return XElement.Parse(responseText);
					}
				}
			}
			catch
			{
				throw;
			}
		}
		/// <summary>
		/// Builds an envelope for an action with no-namespace arguments in dictionary enumeration
		/// order. Example: ("Stop", {InstanceID: "0"}) gives Envelope/Body/u:Stop/InstanceID with
		/// the value 0.
		/// </summary>
		XElement getSoapCommand(string command, IDictionary<string, string> properties, string service = "AVTransport")
		{
			var s = (XNamespace)"http://schemas.xmlsoap.org/soap/envelope/";
			// The body element is placed in the namespace of the service the command is meant for.
			var u = (XNamespace)("urn:schemas-upnp-org:service:" + service + ":1");
			var envelope = new XElement(s + "Envelope",
						   new XAttribute(XNamespace.Xmlns + "s", s),
						   new XAttribute(XNamespace.Xmlns + "u", u),
						   new XAttribute(s + "encodingStyle", @"http://schemas.xmlsoap.org/soap/encoding/")
					   );
			var body = new XElement(s + "Body");
			envelope.Add(body);
			var set = new XElement(u + command);
			body.Add(set);
			foreach (var pair in properties)
			{
				set.Add(new XElement(pair.Key) { Value = pair.Value });
			}
			return envelope;
		}
		/// <summary>
		/// A new client per call, disposed by the caller's using, keeps each call's SOAPAction
		/// header off every other request.
		/// </summary>
		HttpClient getClient()
		{
			return new HttpClient();
		}
	}
}
