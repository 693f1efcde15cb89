// Stand-in server, sign-in service area (a plain OAuth token endpoint, not the real service): it
// grants a fresh access token for a refresh token added with POST standin/refreshtoken?token=...
// and refuses any other refresh token or grant.
using System;
using System.Collections.Generic;
using System.Web;

namespace StandIn
{
	public partial class Server
	{
		/// <summary>The refresh tokens the token endpoint accepts.</summary>
		public readonly HashSet<string> RefreshTokens = new HashSet<string>();

		partial void AddSignIn()
		{
			handlers.Add(r =>
			{
				if (r.Path == "/standin/refreshtoken" && r.Method == "POST")
				{
					lock (RefreshTokens)
						RefreshTokens.Add(r["token"]);
					return new Response(200, "");
				}
				if (r.Path != "/o/oauth2/token" || r.Method != "POST")
					return null;
				var form = HttpUtility.ParseQueryString(r.Body);
				if (form["client_id"] == null || form["client_secret"] == null)
					return new Response(401, "{\"error\":\"invalid_client\"}");
				if (form["grant_type"] != "refresh_token")
					return new Response(400, "{\"error\":\"unsupported_grant_type\"}");
				lock (RefreshTokens)
					if (!RefreshTokens.Contains(form["refresh_token"] ?? ""))
						return new Response(400, "{\"error\":\"invalid_grant\"}");
				return new Response(200, "{\"access_token\":\"" + Guid.NewGuid().ToString("N") + "\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
			});
		}
	}
}
