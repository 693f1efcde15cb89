// Stand-in for the cloud backends: the *.svc services under /myVoice/ that TelvimexCloudClient
// calls, and the mobile service's api/TableString and api/YouTube routes (application key header
// required). Everything is kept in memory; answers come from earlier calls. The product key
// service is a licence server: its stand-in refuses every call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StandIn
{
	public partial class Server
	{
		/// <summary>How the site stand-in scrambles signatures, new at each start, e.g. "w7 r s2 w13":
		/// r reverses, sN drops the first N chars, wN swaps char 0 with char N mod length.</summary>
		public readonly string CipherAlgorithm = string.Join(" ", Enumerable.Range(0, Random.Shared.Next(4, 7))
			.Select(_ => Random.Shared.Next(3) switch { 0 => "r", 1 => "s" + Random.Shared.Next(1, 21), _ => "w" + Random.Shared.Next(1, 21) }));

		partial void AddCloud()
		{
			var ops = new Dictionary<string, Func<Request, object>>();
			void Service(string name, params (string op, Func<Request, object> f)[] list)
			{
				foreach (var (op, f) in list)
					ops[name + op] = f;
			}
			List<JsonObject> emails = new(), apps = new(), comments = new(), exceptions = new(), messages = new(), polls = new(), users = new();
			var stage = new Dictionary<string, string>();	// "appId/emailId" -> "moved" or "committed"
			var votes = new Dictionary<string, int>();	// "pollId/userId" -> index
			var strings = new Dictionary<string, string>();
			int donations = 0;
			double total = 0;
			long last = 0;
			long Now() => last = Math.Max(last + 1, DateTime.UtcNow.Ticks);
			long Cutoff(double days) => DateTime.UtcNow.AddDays(-days).Ticks;
			double Days(Request r) => double.Parse(r["daysOld"], NumberStyles.Float, CultureInfo.InvariantCulture);
			string Id(JsonObject o) => (string)o["Id"];
			JsonObject Body(Request r) => JsonNode.Parse(r.Body).AsObject();
			JsonObject New(List<JsonObject> list, JsonObject o)
			{
				o["Id"] = Guid.NewGuid().ToString("N");
				list.Add(o);
				return o;
			}
			JsonObject Find(List<JsonObject> list, string field, string value)
				=> list.Find(o => (string)o[field] == value) ?? throw new KeyNotFoundException("No " + field + " " + value);
			IEnumerable<JsonObject> Page(IEnumerable<JsonObject> items, Request r)
				=> items.Skip(int.Parse(r["page"]) * int.Parse(r["howMany"])).Take(int.Parse(r["howMany"]));

			bool Joined(JsonObject e, string app) => e["Betas"].AsArray().Any(b => (string)b == app);
			int Remaining(string app) => (int)Find(apps, "Id", app)["Spaces"] - stage.Keys.Count(k => k.StartsWith(app + "/"));
			string[] Advance(string app, string from, string to, int max)
			{
				var moved = emails.Where(e => Joined(e, app) && stage.GetValueOrDefault(app + "/" + Id(e)) == from).Take(max).ToArray();
				foreach (var e in moved)
					stage[app + "/" + Id(e)] = to;
				return moved.Select(e => (string)e["EmailAddress"]).ToArray();
			}
			Service("BetaService.svc/",
				("EmailExists", r => emails.Any(e => (string)e["EmailAddress"] == r["address"])),
				("GetEmail", r => Find(emails, "Id", r["emailId"])),
				("GetEmailFromAddress", r => Find(emails, "EmailAddress", r["address"])),
				("SignUp", r =>
				{
					var e = New(emails, Body(r));
					e["Betas"] = new JsonArray();
					return e;
				}),
				("AutomaticAppInfo", r => Find(apps, "StoreId", r["storeId"])),
				("SubmitApp", r => New(apps, Body(r))),
				("GetApps", r => Page(apps, r)),
				("GetRemainingSpaces", r => Remaining(r["appId"])),
				("JoinBeta", r =>
				{
					var e = Find(emails, "Id", r["emailId"]);
					if (!Joined(e, Id(Find(apps, "Id", r["betaId"]))))
						e["Betas"].AsArray().Add(r["betaId"]);
					return e;
				}),
				("LeaveBeta", r =>
				{
					var e = Find(emails, "Id", r["emailId"]);
					e["Betas"].AsArray().Remove(e["Betas"].AsArray().FirstOrDefault(b => (string)b == r["betaId"]));
					stage.Remove(r["betaId"] + "/" + r["emailId"]);
					return e;
				}),
				("MoveUsersAndGetEmails", r => Advance(r["appId"], null, "moved", Remaining(r["appId"]))),
				("CommitUsers", r => Advance(r["appId"], "moved", "committed", int.MaxValue)),
				("ChangeEmailAddress", r =>
				{
					var e = Find(emails, "Id", r["emailId"]);
					e["EmailAddress"] = r["address"];
					return e;
				}));

			Service("CommentService.svc/",
				("PostComment", r => New(comments, Body(r))),
				("GetComments", r => Page(comments.Where(c => (string)c["MessageID"] == r["messageId"]), r)),
				("Count", r => comments.Count(c => (string)c["MessageID"] == r["messageId"])));

			Service("DonationService.svc/",
				("AddDonation", r =>
				{
					donations++;
					total += double.Parse(r["amount"], NumberStyles.Float, CultureInfo.InvariantCulture);
					return new { Count = donations, Total = total };
				}),
				("GetCurrentDonationCount", r => new { Count = donations, Total = total }));

			Service("ExceptionService.svc/",
				("AddException", r =>
				{
					var x = New(exceptions, Body(r));
					x["Device"] = r["device"];
					x["Version"] = r["version"];
					return true;
				}),
				("GetVersions", r => exceptions.Select(x => (string)x["Version"]).Distinct()),
				("GetLatestForVersion", r => Page(exceptions.Where(x => (string)x["Version"] == r["version"]).Reverse(), r)),
				("Delete", r => exceptions.RemoveAll(x => Id(x) == r["id"]) > 0));

			Service("MessageService.svc/",
				("DoWork", r => new { Content = messages.Count + " messages", Date = Now() }),
				("GetMessagesAfter", r => messages.Where(m => (long)m["Date"] > long.Parse(r["messageDate"])).OrderBy(m => (long)m["Date"]).Take(int.Parse(r["howMany"]))),
				("GetRecent", r => messages.OrderByDescending(m => (long)m["Date"]).Take(int.Parse(r["maxMessages"]))),
				("AddMessage", r =>
				{
					var m = New(messages, Body(r));
					m["Date"] = Now();
					m["DateCreated"] = (long)m["Date"];
					return Id(m);
				}),
				("Delete", r => messages.RemoveAll(m => Id(m) == r["messageID"]) > 0),
				("EditMessageContent", r =>
				{
					var body = Body(r);
					var m = Find(messages, "Id", Id(body));
					m["Content"] = (string)body["Content"];
					m["Date"] = Now();
					return m;
				}));

			int Votes(string poll, int index) => votes.Count(v => v.Key.StartsWith(poll + "/") && v.Value == index);
			JsonObject Poll(JsonObject p)
			{
				p["Votes"] = new JsonArray(p["Options"].AsArray().Select((_, i) => (JsonNode)Votes(Id(p), i)).ToArray());
				return p;
			}
			Service("PollService.svc/",
				("GetPoll", r => Poll(Find(polls, "Id", r["id"]))),
				("AddPoll", r =>
				{
					var p = New(polls, Body(r));
					p["Created"] = DateTime.UtcNow.Ticks;
					return Poll(p);
				}),
				("Vote", r =>
				{
					int i = int.Parse(r["index"]);
					if (i < 0 || i >= Find(polls, "Id", r["pollId"])["Options"].AsArray().Count)
						throw new ArgumentOutOfRangeException("index");
					votes[r["pollId"] + "/" + r["userId"]] = i;
					return Votes(r["pollId"], i);
				}),
				("GetUserVoteIndex", r => votes.GetValueOrDefault(r["pollId"] + "/" + r["userId"], -1)),
				("ClearOldPolls", r =>
				{
					var old = polls.Where(p => (long)p["Created"] < Cutoff(Days(r))).Select(Id).ToList();
					polls.RemoveAll(p => old.Contains(Id(p)));
					foreach (var key in votes.Keys.Where(k => old.Contains(k.Split('/')[0])).ToList())
						votes.Remove(key);
					return old.Count;
				}));

			JsonObject Seen(JsonObject u)
			{
				u["LastActive"] = DateTime.UtcNow.Ticks;
				return u;
			}
			int Active(double days, bool active) => users.Count(u => ((long)u["LastActive"] >= Cutoff(days)) == active);
			Service("UserService.svc/",
				("CreateNewUser", r => Seen(New(users, new JsonObject { ["UserMode"] = "clientID" }))),
				("CreateNewUserWithName", r => Seen(New(users, new JsonObject { ["Name"] = r["name"], ["UserMode"] = "username" }))),
				("Login", r => Seen(Find(users, "Id", r["userId"]))),
				("SetUserMode", r =>
				{
					Find(users, "Id", r["userId"])["UserMode"] = r["userMode"];
					return true;
				}),
				("ActiveUsers", r => Active(Days(r), true)),
				("ActiveUsersBatch", r => JsonSerializer.Deserialize<double[]>(r.Body).Select(d => Active(d, true))),
				("InactiveUsersBatch", r => JsonSerializer.Deserialize<double[]>(r.Body).Select(d => Active(d, false))),
				("DeleteOldUsers", r => users.RemoveAll(u => (long)u["LastActive"] < Cutoff(Days(r)))),
				("ChangeName", r =>
				{
					var u = Find(users, "Id", r["userId"]);
					u["Name"] = r["name"];
					return u;
				}));

			Service("/api/",
				("TableString/GetString", r => strings.TryGetValue(r["stringID"], out var s) ? s : throw new KeyNotFoundException("No string " + r["stringID"])),
				("TableString/AddString", r =>
				{
					strings[r["stringID"]] = (string)JsonNode.Parse(r.Body);
					return true;
				}),
				("YouTube/GetCipher", r => CipherAlgorithm));

			handlers.Add(r =>
			{
				var key = r.Path.StartsWith("/myVoice/") ? r.Path.Substring(9) : r.Path;
				if (key.StartsWith("ProductKeyService.svc/"))
					return new Response(403, "The licence server refuses every request", "text/plain");
				if (!ops.TryGetValue(key, out var op))
					return null;
				if (key.StartsWith("/api/") && r.Headers["X-ZUMO-APPLICATION"] == null)
					return new Response(401, "No application key", "text/plain");
				lock (ops)
					try
					{
						return new Response(200, JsonSerializer.Serialize(op(r)));
					}
					catch (KeyNotFoundException e)
					{
						return new Response(404, e.Message, "text/plain");
					}
			});
		}
	}
}
