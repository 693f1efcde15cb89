/*
 * Records a donation amount and reads the running DonationCount from the "DonationService"
 * service.
 */
using myTube.Cloud.Data;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;
namespace myTube.Cloud.Clients
{
	public class DonationClient : TelvimexCloudClient
	{
		public DonationClient() : base("DonationService")
		{
		}

		
		/// <summary>
		/// The invariant culture keeps a period as the decimal separator whatever the device
		/// locale, so 2.5 is sent as amount=2.5 rather than 2,5.
		/// </summary>
		public Task<DonationCount> AddDonation(double amount)
			=> Invoke<DonationCount>("AddDonation", HttpMethod.Post, new Dictionary<string, string> { { nameof(amount), amount.ToString(System.Globalization.CultureInfo.InvariantCulture) } });
		/// <summary>
		/// The empty dictionary adds no query string, since the '?' is only appended inside the
		/// parameter loop.
		/// </summary>
		public Task<DonationCount> GetCurrentDonationCount()
			=> Invoke<DonationCount>("GetCurrentDonationCount", HttpMethod.Get, new Dictionary<string, string> {  });
	}
}
