// Stand-in (stubs/): a plain stand-in for the Windows Runtime networking members the parts call
// (Windows.Networking, .Sockets, .Connectivity), not the host's own. Sockets hand their I/O on to
// System.Net.Sockets and stay on 127.0.0.1; the host presents one network adapter and this
// machine's address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;
using Windows.Storage.Streams;

namespace Windows.Networking
{
    public class HostName
    {
        public HostName(string hostName) { RawName = CanonicalName = hostName; }
        public string RawName { get; }
        public string CanonicalName { get; }
        public IPInformation IPInformation { get; internal set; }
    }
}

namespace Windows.Networking.Connectivity
{
    public class NetworkAdapter
    {
        public Guid NetworkAdapterId { get; set; }
        public uint IanaInterfaceType { get; set; }
    }

    public class IPInformation
    {
        public NetworkAdapter NetworkAdapter { get; internal set; }
    }

    public class ConnectionProfile
    {
        public NetworkAdapter NetworkAdapter { get; set; }
        public bool IsWwanConnectionProfile { get; set; }
    }

    /// <summary>One adapter (IANA type 71, Wi-Fi) holding this machine's IPv4 address.</summary>
    public static class NetworkInformation
    {
        /// <summary>
        /// The adapter always reports type 71 and a new random id at each start, whatever the real
        /// interface is, unlike Windows, which reports the real adapter's type and id.
        /// </summary>
        static readonly NetworkAdapter adapter = new NetworkAdapter { NetworkAdapterId = Guid.NewGuid(), IanaInterfaceType = 71 };
        internal static readonly HostName Address = new HostName(ThisMachine()) { IPInformation = new IPInformation { NetworkAdapter = adapter } };
        public static ConnectionProfile InternetConnectionProfile = new ConnectionProfile { NetworkAdapter = adapter };
        /// <summary>
        /// This always returns a profile, unlike Windows, which returns null when there is no
        /// internet connection.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile() => InternetConnectionProfile;
        /// <summary>
        /// Only one host name is listed, unlike Windows, which lists every local host name of the
        /// machine.
        /// </summary>
        public static IReadOnlyList<HostName> GetHostNames() => new[] { Address };

        static string ThisMachine() => global::System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == global::System.Net.NetworkInformation.OperationalStatus.Up)
            .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address)
            .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a))?.ToString() ?? "127.0.0.1";
    }
}

namespace Windows.Networking.Sockets
{
    static class Ports
    {
        internal static int Parse(string serviceName) => serviceName == "" ? 0 : int.Parse(serviceName);
    }

    public class DatagramSocketMessageReceivedEventArgs
    {
        readonly byte[] data;
        internal DatagramSocketMessageReceivedEventArgs(byte[] data) { this.data = data; }
        /// <summary>
        /// This is always the address from NetworkInformation, not the local address the datagram
        /// arrived on as in Windows.
        /// </summary>
        public HostName LocalAddress => NetworkInformation.Address;
        public DataReader GetDataReader() => new DataReader(data);
    }

    public class DatagramSocketControl
    {
        readonly Socket socket;
        internal DatagramSocketControl(Socket socket) { this.socket = socket; }
        public byte OutboundUnicastHopLimit { get => (byte)socket.Ttl; set => socket.Ttl = value; }
    }

    /// <summary>A UDP socket: MessageReceived is raised once per datagram received.</summary>
    public class DatagramSocket : IDisposable
    {
        readonly UdpClient udp = new UdpClient(AddressFamily.InterNetwork);
        public event Action<DatagramSocket, DatagramSocketMessageReceivedEventArgs> MessageReceived;
        public DatagramSocketControl Control => new DatagramSocketControl(udp.Client);

        public Task BindEndpointAsync(HostName localHostName, string localServiceName)
        {
            // A null host binds to loopback only here, while Windows binds to all local addresses.
            var address = localHostName == null ? IPAddress.Loopback : IPAddress.Parse(localHostName.RawName);
            udp.Client.Bind(new IPEndPoint(address, Ports.Parse(localServiceName)));
            Task.Run(Receive);
            return Task.CompletedTask;
        }

        async Task Receive()
        {
            while (true)
            {
                UdpReceiveResult received;
                try { received = await udp.ReceiveAsync(); }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException) { return; }
                MessageReceived?.Invoke(this, new DatagramSocketMessageReceivedEventArgs(received.Buffer));
            }
        }

        public void JoinMulticastGroup(HostName host)
        {
            if (IPAddress.TryParse(host.RawName, out var group) && (group.IsIPv6Multicast || group.GetAddressBytes()[0] >> 4 == 14))
                udp.JoinMulticastGroup(group);
        }

        public Task<IOutputStream> GetOutputStreamAsync(HostName remoteHostName, string remoteServiceName) =>
            Task.FromResult<IOutputStream>(new DatagramOutput(udp, remoteHostName.RawName, Ports.Parse(remoteServiceName)));

        public void Dispose() => udp.Dispose();

        sealed class DatagramOutput : IOutputStream
        {
            readonly UdpClient udp;
            readonly string host;
            readonly int port;
            internal DatagramOutput(UdpClient udp, string host, int port) { this.udp = udp; this.host = host; this.port = port; }

            public async Task<uint> WriteAsync(IBuffer buffer)
            {
                var bytes = ((ByteBuffer)buffer).Bytes;
                return (uint)await udp.SendAsync(bytes, bytes.Length, host, port);
            }

            public void Dispose() { }
        }
    }

    public class StreamSocket : IDisposable
    {
        readonly Socket socket;
        internal StreamSocket(Socket socket)
        {
            this.socket = socket;
            InputStream = new NetStream(new NetworkStream(socket, false));
            OutputStream = new NetStream(new NetworkStream(socket, false));
        }
        public IInputStream InputStream { get; }
        public IOutputStream OutputStream { get; }

        public void Dispose()
        {
            try { socket.Shutdown(SocketShutdown.Both); } catch (SocketException) { }
            socket.Dispose();
        }
    }

    public class StreamSocketListenerConnectionReceivedEventArgs
    {
        internal StreamSocketListenerConnectionReceivedEventArgs(StreamSocket socket) { Socket = socket; }
        public StreamSocket Socket { get; }
    }

    /// <summary>A TCP listener on 127.0.0.1: ConnectionReceived is raised once per connection.</summary>
    public class StreamSocketListener : IDisposable
    {
        TcpListener tcp;
        public event Action<StreamSocketListener, StreamSocketListenerConnectionReceivedEventArgs> ConnectionReceived;

        public Task BindServiceNameAsync(string localServiceName)
        {
            tcp = new TcpListener(IPAddress.Loopback, Ports.Parse(localServiceName));
            tcp.Start();
            Task.Run(Accept);
            return Task.CompletedTask;
        }

        async Task Accept()
        {
            while (true)
            {
                Socket socket;
                try { socket = await tcp.AcceptSocketAsync(); }
                catch (Exception e) when (e is ObjectDisposedException || e is SocketException) { return; }
                ConnectionReceived?.Invoke(this, new StreamSocketListenerConnectionReceivedEventArgs(new StreamSocket(socket)));
            }
        }

        public void Dispose() => tcp?.Stop();
    }
}
