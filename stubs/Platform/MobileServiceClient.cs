// Stand-in for Microsoft.WindowsAzure.MobileServices.MobileServiceClient (no registry serves it):
// calls the mobile service's api routes, {url}api/{apiName}?{parameters}, over System.Net.Http with
// the application key header and JSON bodies (Newtonsoft.Json). A failed status throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
	public class MobileServiceClient
	{
		static readonly HttpClient http = new HttpClient();
		readonly string url, applicationKey;

		public MobileServiceClient(string url, string applicationKey)
		{
			this.url = url;
			this.applicationKey = applicationKey;
		}

		public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters)
		{
			var token = await InvokeApiAsync(apiName, null, method, parameters);
			return token == null ? default : token.ToObject<T>();
		}

		public async Task<JToken> InvokeApiAsync(string apiName, JToken body, HttpMethod method, IDictionary<string, string> parameters)
		{
			var query = parameters == null ? "" : "?" + string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
			using var request = new HttpRequestMessage(method, url + "api/" + apiName + query);
			request.Headers.Add("X-ZUMO-APPLICATION", applicationKey);
			if (body != null)
				request.Content = new StringContent(body.ToString(Formatting.None), Encoding.UTF8, "application/json");
			using var response = await http.SendAsync(request);
			var text = await response.Content.ReadAsStringAsync();
			// A failed status throws HttpRequestException in this stub, where the Azure Mobile
			// Services client throws MobileServiceInvalidOperationException.
			if (!response.IsSuccessStatusCode)
				throw new HttpRequestException($"{method} api/{apiName} failed: {(int)response.StatusCode} {text}", null, response.StatusCode);
			// Strings that look like dates stay strings.
			return text.Length == 0 ? null : JToken.ReadFrom(new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None });
		}
	}
}
