/*
 * Base message holding a header dictionary and an optional content stream, which Dispose releases;
 * subclasses produce its bytes through Read.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;

namespace LanbeLix.Server
{
    public abstract class Message : IDisposable
    {
        protected Dictionary<string, string> headers;
        protected Stream content;
        public Message() {
            headers = new Dictionary<string, string>();
        }

        /// <summary>
        /// Names are compared case-sensitively, and a later value for the same name replaces the
        /// earlier one.
        /// </summary>
        public void AddHeader(string key, string value) {
            if (headers.ContainsKey(key))
            {
                headers[key] = value;
                return;
            }

            headers.Add(key, value);
        }

        public abstract Task<byte[]> Read(int offset, int length);


        public void Dispose()
        {
            if (content != null)
                content.Dispose();
        }
    }
}
