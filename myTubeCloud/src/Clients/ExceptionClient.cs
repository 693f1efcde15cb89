/*
 * Reports captured exceptions to the "ExceptionService" service, tagged with device and app
 * version, and reads them back by version for listing or deletion.
 */
using myTube.Cloud.Data;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace myTube.Cloud.Clients
{
	public class ExceptionClient : TelvimexCloudClient
	{
		public ExceptionClient() : base("ExceptionService")
		{
		}

		/// <summary>
		/// The exception goes as the JSON body while device and version go in the query. Because
		/// version.ToString() is called, a null version throws before any request is made.
		/// </summary>
		public Task<bool> AddException(ExceptionData exception, string device, Version version)
			=> Invoke<bool>("AddException", HttpMethod.Post, exception, new Dictionary<string, string> { { nameof(device), device }, { nameof(version), version.ToString() } }, dontCache: true);
		public async Task<List<Version>> GetVersions()
		{
			var versions = new List<Version>();
			var stringList = await Invoke<string[]>("GetVersions", HttpMethod.Get, null);
			foreach (var str in stringList)
			{
				Version ver;
				// Entries that are not valid version strings are dropped silently, so "1.2.0" is
				// kept and "beta" is skipped.
				if (Version.TryParse(str, out ver))
					versions.Add(ver);
			}
			return versions;
		}
		public Task<ExceptionData[]> GetLatestForVersion(int page, int howMany, Version version)
			=> Invoke<ExceptionData[]>("GetLatestForVersion", HttpMethod.Get, new Dictionary<string, string> { { nameof(page), page.ToString() }, { nameof(howMany), howMany.ToString() }, { nameof(version), version.ToString() } });
		public Task<bool> Delete(string id)
			=> Invoke<bool>("Delete", HttpMethod.Post, new Dictionary<string, string> { { nameof(id), id } }, dontCache: true);
	}
}
