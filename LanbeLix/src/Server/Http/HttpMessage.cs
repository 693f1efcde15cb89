/*
 * Serialises the start line and headers to UTF-8 bytes once, then serves slices of them through
 * Read. Requests get "Method Path HTTP/1.1", responses "HTTP/1.1 Status", followed by each header
 * and a Content-Length line taken from the content stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace LanbeLix.Server.Http
{
    public class HttpMessage : Message
    {
        public string Method { get; set; }
        public string Path { get; set; }

        /// <summary>
        /// Only Allowed to be set of a response message.
        /// </summary>
        public string StatusCode { get; set; }

        private byte[] headerBytes;

        private byte[] getHeaderBytes()
        {
            // Built once and cached, so headers or a status set after the first Read are not
            // included.
            if (headerBytes == null)
            {
                string data = "";
                data += (!string.IsNullOrWhiteSpace(Method) ? Method + " " : "") // Append Method to Header
                    + (!string.IsNullOrWhiteSpace(Path) ? Path + " " : "") // Append Path to Header
                    + "HTTP/1.1" + (!string.IsNullOrWhiteSpace(StatusCode) ? " " + StatusCode : "") + "\r\n"; // Append Protocol Version to Header
                foreach (KeyValuePair<string, string> kp in headers) // Add Headers
                {
                    // Written as "Key:Value" with no space after the colon.
                    data += kp.Key + ":" + kp.Value + "\r\n";
                }
                // Add Content Length
                try
                {
                    // If reading Length throws, as for a stream that cannot seek, the
                    // Content-Length line is left out.
                    if (content != null)
                        data += "Content-Length:" + content.Length + "\r\n";
                    else
                        data += "Content-Length:0\r\n";
                }
                catch
                {

                }
                // The blank line ends the header block.
                data += "\r\n";
                headerBytes = Encoding.UTF8.GetBytes(data);
            }
            return headerBytes;
        }

        public override async Task<byte[]> Read(int offset, int length)
        {
            try
            {
                byte[] headerBytes = getHeaderBytes();

                int size = offset + length;
                // Without content the range is clipped to the header: with a 100-byte header,
                // Read(90, 20) returns 10 bytes and Read(120, 10) an empty array.
                if (content == null && size > headerBytes.Length)
                {
                    int subSize = headerBytes.Length;
                    if (subSize < offset)
                        return new byte[0];
                    else
                        size = subSize;
                }

                // With content set, the full requested length is returned; positions past the
                // header stay zero, since content bytes are not copied here.
                byte[] h = new byte[size - offset];
                for (int i = offset; i < size; i++)
                {
                    int s = i - offset;
                    if (i < headerBytes.Length)
                        h[s] = headerBytes[i];
                }

                return h;
            }
            catch(Exception e)
            {
                throw e;
            }
        }
    }
}
