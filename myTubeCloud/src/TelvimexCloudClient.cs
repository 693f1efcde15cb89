/*
 * Sends each service call as an HTTP request to basePath + service name + ".svc/" + path, over one
 * HttpClient shared by all instances. The shorter Invoke overloads fill in nulls and false and all
 * end in the five-parameter Invoke. That method builds the query string, writes the body as JSON,
 * sends, disposes the request, and either turns the reply text into T or throws. IsBusy is true on
 * an instance while its request is in flight.
 */
using myTube.Cloud.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace myTube.Cloud
{
	public class TelvimexCloudClient : ICloudClient
	{
		/// <summary>
		/// Read only in the constructor, so changing it affects only clients created afterwards.
		/// </summary>
		public static string basePath = "https://apps.example/myVoice/";
		private static readonly HttpClient client;
		private string baseAddress;
		[DefaultValue(false)]
		public bool IsBusy { get; private set; }
        public TelvimexCloudClient(string baseAddress)
		{
			this.baseAddress = basePath + baseAddress + ".svc";
		}
		static TelvimexCloudClient()
		{
			client = new HttpClient();
		}
		public Task<T> Invoke<T>(string path, HttpMethod method)
			=> Invoke<T>(path, method, null, null, false);
		public Task<T> Invoke<T>(string path, HttpMethod method, object body)
			=> Invoke<T>(path, method, body, null, false);
		public Task<T> Invoke<T>(string path, HttpMethod method, IDictionary<string, string> parameters)
			=> Invoke<T>(path, method, null, parameters);
		public Task<T> Invoke<T>(string path, HttpMethod method, IDictionary<string, string> parameters, bool dontCache)
			=> Invoke<T>(path, method, null, parameters, dontCache);
		public Task<T> Invoke<T>(string path, HttpMethod method, object body, IDictionary<string, string> parameters)
			=> Invoke<T>(path, method, body, parameters, false);
		public async Task<T> Invoke<T>(string path, HttpMethod method, object body, IDictionary<string, string> parameters, bool dontCache)
		{
			IsBusy = true;
			string requestUri = baseAddress + "/" + path;
			// The first pair gets '?' and later ones '&'. Values are escaped with
			// Uri.EscapeDataString but keys are not, and a null value leaves just "key=", so
			// {address: "a b"} becomes "?address=a%20b".
			bool questionMarkAdded = false;
			if(parameters != null)
				foreach (var pair in parameters)
				{
					if (!questionMarkAdded)
					{
						questionMarkAdded = true;
						requestUri += "?";
					}
					else
						requestUri += "&";
					requestUri += pair.Key;
					requestUri += "=";
					requestUri += pair.Value == null ? null : Uri.EscapeDataString(pair.Value);
				}
			var request = new HttpRequestMessage(method, requestUri);
			Stream bodyStream = null;
			if (body != null)
			{
				bodyStream = myTube.Cloud.Data.DataObject.ToJsonStream(body);
				request.Content = new StreamContent(bodyStream);
			}
			// dontCache only adds an If-Modified-Since header set to a fixed past time; the rest
			// of the request is unchanged.
			if (dontCache)
				request.Headers.IfModifiedSince = new DateTimeOffset(new DateTime(2005, 1, 1));
			request.Headers.UserAgent.TryParseAdd("Mozilla/5.0 (Windows NT 6.1) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/41.0.2228.0 Safari/537.36");
			HttpResponseMessage response;
			string resultString;
			try
			{
				response = await client.SendAsync(request);
				resultString = await response.Content.ReadAsStringAsync();
			}
			finally
			{
				// IsBusy clears once a response arrives, and also when sending or reading throws.
				IsBusy = false;
			}
			// Failures while disposing the body stream or the request are ignored, so they cannot
			// replace the response handling below.
			try
			{
				bodyStream?.Dispose();
			}
			catch
			{ }
			try
			{
				request.Dispose();
			}
			catch
			{ }
			try
			{
				// A non-success status throws with the path, the numeric and named status, and the
				// raw reply text, so a failing call never returns a default T.
				if(!response.IsSuccessStatusCode)
					throw new Exception($"API {path} failed with statis code {(int)response.StatusCode} {response.StatusCode}. Response:\n{resultString}");
				return DataObject.ToObject<T>(resultString);
			}
			catch (Exception)
			{
				try
				{
					System.Xml.Linq.XElement.Parse(resultString);
				}
				catch
				{
				}
				throw;
			}

		}
		public Task<byte[]> InvokeBytes(string path, HttpMethod method, object body, IDictionary<string, string> parameters)
		{
			throw new NotSupportedException();
		}
	}
}
