/*
 * Wraps the endpoints of the "BetaService" service as typed async calls, each a single request
 * through the inherited TelvimexCloudClient.Invoke. Lookups and membership changes send their
 * arguments as query parameters, while SignUp and SubmitApp send an object as a JSON body. Every
 * call except GetApps and GetRemainingSpaces sets dontCache.
 */
using myTube.Cloud.Data;

using Newtonsoft.Json.Linq;

using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;

namespace myTube.Cloud.Clients
{
	public class BetaClient : TelvimexCloudClient
	{
		/// <summary>
		/// The base constructor turns the name into the service root, basePath + "BetaService.svc",
		/// which prefixes every path below.
		/// </summary>
		public BetaClient() : base("BetaService")
		{
		}
		#region Get
		public Task<bool> EmailExists(string address)
		{ return this.Invoke<bool>("EmailExists", HttpMethod.Get, new Dictionary<string, string> { { "address", address } }, dontCache: true); }
		public Task<Email> GetEmail(string emailId)
		{ return this.Invoke<Email>("GetEmail", HttpMethod.Get, new Dictionary<string, string> { { "emailId", emailId } }, dontCache: true); }
		public Task<Email> GetEmailFromAddress(string address)
		{ return this.Invoke<Email>("GetEmailFromAddress", HttpMethod.Get, new Dictionary<string, string> { { "address", address } }, dontCache: true); }

		/// <summary>
		/// Both checks run before any request is made, so a null email or a null or empty
		/// EmailAddress throws at once. The whole Email object then goes as the JSON body, with no
		/// query parameters.
		/// </summary>
		public Task<Email> SignUp(Email email)
		{
			if (email == null)
				throw new NullReferenceException("Email cannot be null");
			if (string.IsNullOrEmpty(email.EmailAddress))
				throw new NullReferenceException("The email address must be filled out");
			return Invoke<Email>("SignUp", HttpMethod.Post, email, null, dontCache: true);
		}
		public Task<BetaApp> AutomaticAppInfo(string storeId)
		{ return this.Invoke<BetaApp>("AutomaticAppInfo", HttpMethod.Get, new Dictionary<string, string> { { nameof(storeId), storeId } }, dontCache: true); }
		public Task<BetaApp> SubmitApp(BetaApp app)
		{
			return this.Invoke<BetaApp>("SubmitApp", HttpMethod.Post, app, null, dontCache: true);
		}
		/// <summary>
		/// Example: GetApps(10, 2) requests GetApps with howMany=10 and page=2 in the query string.
		/// The call leaves dontCache false, so it goes out without the If-Modified-Since header.
		/// </summary>
		public Task<BetaApp[]> GetApps(int howMany, int page)
		{ return this.Invoke<BetaApp[]>("GetApps", HttpMethod.Get, new Dictionary<string, string> { { nameof(howMany), howMany.ToString() }, { nameof(page), page.ToString() } }); }
		public Task<int> GetRemainingSpaces(string appId)
		{ return this.Invoke<int>("GetRemainingSpaces", HttpMethod.Get, new Dictionary<string, string> { { nameof(appId), appId } }); }
		/// <summary>
		/// Although this is a POST, no body is sent: both ids travel in the query string. The same
		/// holds for LeaveBeta, MoveUsersAndGetEmails, CommitUsers and ChangeEmailAddress.
		/// </summary>
		public Task<Email> JoinBeta(string emailId, string betaId)
		{ return this.Invoke<Email>("JoinBeta", HttpMethod.Post, new Dictionary<string, string> { { "emailId", emailId }, { "betaId", betaId } }, dontCache: true); }
		public Task<Email> LeaveBeta(string emailId, string betaId)
		{ return this.Invoke<Email>("LeaveBeta", HttpMethod.Post, new Dictionary<string, string> { { "emailId", emailId }, { "betaId", betaId } }, dontCache: true); }
		public Task<string[]> MoveUsersAndGetEmails(string appId)
		{ return this.Invoke<string[]>("MoveUsersAndGetEmails", HttpMethod.Post, new Dictionary<string, string> { { "appId", appId } }, dontCache: true); }
		public Task<string[]> CommitUsers(string appId)
		{ return this.Invoke<string[]>("CommitUsers", HttpMethod.Post, new Dictionary<string, string> { { "appId", appId } }, dontCache: true); }
		public Task<Email> ChangeEmailAddress(string emailId, string address)
		{ return this.Invoke<Email>("ChangeEmailAddress", HttpMethod.Post, new Dictionary<string, string> { { "emailId", emailId }, { "address", address } }, dontCache: true); }
		#endregion
	}
}
