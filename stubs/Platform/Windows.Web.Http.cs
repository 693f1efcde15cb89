// Stand-in (stubs/): a plain stand-in for the Windows Runtime HTTP members the parts call
// (Windows.Web.Http, .Headers, .Filters), not the host's own. Requests are handed on to
// System.Net.Http; the protocol filter's settings map onto a SocketsHttpHandler.
using System;
using System.Net;
using System.Threading.Tasks;
using Windows.Storage.Streams;
using Windows.Web.Http.Filters;
using Windows.Web.Http.Headers;
using Net = System.Net.Http;

namespace Windows.Web.Http.Filters
{
    public interface IHttpFilter : IDisposable { }

    public class HttpBaseProtocolFilter : IHttpFilter
    {
        internal readonly Net.SocketsHttpHandler Handler = new Net.SocketsHttpHandler { AutomaticDecompression = DecompressionMethods.All };

        public uint MaxConnectionsPerServer
        {
            get => (uint)Handler.MaxConnectionsPerServer;
            set => Handler.MaxConnectionsPerServer = (int)Math.Min(value, int.MaxValue);
        }

        public bool AutomaticDecompression
        {
            get => Handler.AutomaticDecompression != DecompressionMethods.None;
            set => Handler.AutomaticDecompression = value ? DecompressionMethods.All : DecompressionMethods.None;
        }

        public bool UseProxy { get => Handler.UseProxy; set => Handler.UseProxy = value; }

        public void Dispose() => Handler.Dispose();
    }
}

namespace Windows.Web.Http.Headers
{
    public class HttpProductInfoHeaderValueCollection
    {
        readonly Net.Headers.HttpHeaderValueCollection<Net.Headers.ProductInfoHeaderValue> values;
        internal HttpProductInfoHeaderValueCollection(Net.Headers.HttpHeaderValueCollection<Net.Headers.ProductInfoHeaderValue> values) { this.values = values; }
        public bool TryParseAdd(string input) => values.TryParseAdd(input);
    }

    public class HttpRequestHeaderCollection
    {
        readonly Net.Headers.HttpRequestHeaders headers;
        internal HttpRequestHeaderCollection(Net.Headers.HttpRequestHeaders headers) { this.headers = headers; }
        public HttpProductInfoHeaderValueCollection UserAgent => new HttpProductInfoHeaderValueCollection(headers.UserAgent);
        public void Add(string key, string value) => headers.TryAddWithoutValidation(key, value);
    }
}

namespace Windows.Web.Http
{
    public interface IHttpContent : IDisposable
    {
        Task<string> ReadAsStringAsync();
    }

    public class HttpStringContent : IHttpContent
    {
        internal readonly Net.HttpContent Content;
        public HttpStringContent(string content, UnicodeEncoding encoding, string mediaType)
        {
            Content = new Net.StringContent(content, global::System.Text.Encoding.UTF8, mediaType);
        }
        internal HttpStringContent(Net.HttpContent content) { Content = content; }
        public Task<string> ReadAsStringAsync() => Content.ReadAsStringAsync();
        public void Dispose() => Content.Dispose();
    }

    public class HttpResponseMessage : IDisposable
    {
        readonly Net.HttpResponseMessage response;
        internal HttpResponseMessage(Net.HttpResponseMessage response)
        {
            this.response = response;
            Content = new HttpStringContent(response.Content);
        }
        public HttpStatusCode StatusCode => response.StatusCode;
        public bool IsSuccessStatusCode => response.IsSuccessStatusCode;
        public IHttpContent Content { get; }
        public void Dispose() => response.Dispose();
    }

    public class HttpClient : IDisposable
    {
        readonly Net.HttpClient client;

        public HttpClient() : this(new HttpBaseProtocolFilter()) { }

        public HttpClient(IHttpFilter filter)
        {
            // A filter that is not an HttpBaseProtocolFilter throws InvalidCastException here,
            // unlike Windows, which accepts any IHttpFilter.
            client = new Net.HttpClient(((HttpBaseProtocolFilter)filter).Handler, false);
            DefaultRequestHeaders = new HttpRequestHeaderCollection(client.DefaultRequestHeaders);
        }

        public HttpRequestHeaderCollection DefaultRequestHeaders { get; }

        public Task<string> GetStringAsync(Uri uri) => client.GetStringAsync(uri);

        public async Task<HttpResponseMessage> PostAsync(Uri uri, IHttpContent content) =>
            new HttpResponseMessage(await client.PostAsync(uri, ((HttpStringContent)content).Content));

        public void Dispose() => client.Dispose();
    }
}
