/*
 * Routes API calls through the shared MobileServiceClient held in Global, prefixing each path with
 * the base path given by the subclass. The body overload serializes the body with MyJsonConverter
 * applied to strings, sends it as a JToken and converts the JSON reply to T. Byte responses are
 * not supported.
 */
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace myTube.Cloud
{
	public abstract class CloudClient : ICloudClient
	{
		private MobileServiceClient client;
		private string baseApiPath;
		public CloudClient(string baseApiPath)
		{
			// The client reference is copied once here, so a later change to Global.myTubeService
			// does not reach existing instances.
			client = Global.myTubeService;
			this.baseApiPath = baseApiPath;
		}
		public async Task<T> Invoke<T>(string path, HttpMethod method, IDictionary<string, string> parameters)
		{
			// With base "Api" and path "Items" the call goes to "Api/Items". A blank path uses
			// just "Api", and a blank base leaves the path untouched.
			if (!string.IsNullOrWhiteSpace(baseApiPath))
				path = string.IsNullOrWhiteSpace(path) ? baseApiPath : baseApiPath + "/" + path;
			return await client.InvokeApiAsync<T>(path, method, parameters);
		}

		public async Task<T> Invoke<T>(string path, HttpMethod method, object body, IDictionary<string, string> parameters)
		{
			if (!string.IsNullOrWhiteSpace(baseApiPath))
				path = string.IsNullOrWhiteSpace(path) ? baseApiPath : baseApiPath + "/" + path;
			var serializer = JsonSerializer.Create(new JsonSerializerSettings());
			serializer.Converters.Add(new MyJsonConverter());
			var token = JToken.FromObject(body, serializer);
			JToken response = await client.InvokeApiAsync(path, token, method, parameters);
			return response.ToObject<T>();
		}

		public Task<byte[]> InvokeBytes(string path, HttpMethod method, object body, IDictionary<string, string> parameters)
		{
			throw new NotSupportedException();
		}
	}
	/// <summary>
	/// Write-only converter for strings: it writes the value as a JSON string, escaped, and nothing
	/// else.
	/// </summary>
	class MyJsonConverter : JsonConverter
	{
		public override bool CanRead
		{
			get
			{
				return false;
			}
		}
		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}
		/// <summary>
		/// Only string values are handled; every other type falls back to the serializer's default
		/// handling.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			if(objectType == typeof(string))
				return true;
			return false;
		}
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// Double quotes, backslashes and control characters are escaped.
			if (value is string)
				writer.WriteRawValue(JsonConvert.ToString(value.ToString()));
		}
	}
}
