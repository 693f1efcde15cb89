using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;
using LanbeLix.Clients;

namespace LanbeLix.Server
{
    /// <summary>
    /// Listens on a port; each connection carries one request, which is parsed and answered, the
    /// response's bytes are written back and the connection is closed.
    /// </summary>
    public abstract class SocketServer<T> where T : Message
    {
        const int chunkSize = 4096;
        private StreamSocketListener listener;

        protected abstract Task<T> ParseMessage(IInputStream input);
        protected abstract Task<T> Respond(T message);

        public async Task Start(int port = DLNAClient.Port)
        {
            listener = new StreamSocketListener();
            listener.ConnectionReceived += async (sender, args) =>
            {
                using (StreamSocket socket = args.Socket)
                {
                    try
                    {
                        using (T request = await ParseMessage(socket.InputStream))
                        using (T response = await Respond(request))
                        {
                            // Read is called chunk by chunk until it gives fewer bytes than asked.
                            byte[] chunk;
                            int offset = 0;
                            do
                            {
                                chunk = await response.Read(offset, chunkSize);
                                await socket.OutputStream.WriteAsync(chunk.AsBuffer());
                                offset += chunk.Length;
                            } while (chunk.Length == chunkSize);
                        }
                    }
                    catch (Exception)
                    {
                        // A connection whose request can't be read or answered is dropped.
                    }
                }
            };
            await listener.BindServiceNameAsync(port.ToString());
        }

        public void Stop()
        {
            if (listener != null)
                listener.Dispose();
            listener = null;
        }
    }
}
