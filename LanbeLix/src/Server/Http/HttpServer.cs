/*
 * Reads an incoming request's start line and headers into an HttpMessage, and answers every
 * request with the same fixed 200 response carrying one header and no body.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using Windows.Storage.Streams;

namespace LanbeLix.Server.Http
{
    public class HttpServer : SocketServer<HttpMessage>
    {
        protected override async Task<HttpMessage> ParseMessage(IInputStream input)
        {
            HttpMessage message = new HttpMessage();

            using (Stream stream = input.AsStreamForRead())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    bool firstLineRead = false;
                    while (true)
                    {
                        string line = await reader.ReadLineAsync();

                        if (!firstLineRead && line != null)
                        {
                            // Only the first space-separated token is kept as the method; the path
                            // and version are dropped.
                            string[] split = line.Split(' ');
                            message.Method = split[0];
                            firstLineRead = true;
                            continue;
                        }

                        // Headers end at a blank line or at end of stream, where ReadLineAsync
                        // returns null; a connection that sends nothing leaves the method unset.
                        if (string.IsNullOrWhiteSpace(line))
                            break;

                        // A line without a colon also ends header parsing. The value keeps any
                        // space after the colon, and a repeated name overwrites the earlier value.
                        int index = line.IndexOf(':');
                        if (index != -1)
                        {
                            string key = line.Substring(0, index);
                            string value = line.Substring(index + 1);
                            message.AddHeader(key, value);
                        }
                        else
                            break;

                    }
                }
            }


            return message;
        }

        protected override async Task<HttpMessage> Respond(HttpMessage message)
        {
            // The request is not inspected; with no content this serialises as status 200, the one
            // header and Content-Length:0.
            HttpMessage response = new HttpMessage();
            response.AddHeader("Hello", "GoodDay");
            response.StatusCode = "200";
            return response;
        }
    }
}
