/*
 * Runs each myTube cloud client against the local server. Before every test the constructor points
 * TelvimexCloudClient.basePath and Global.myTubeService there. Each test then takes one client
 * through an add, read, change and delete sequence and checks the values it reads back. Fresh GUID
 * ids keep records of separate runs apart. Two tests set the current culture to de-DE to check
 * values with a decimal fraction, and the last two check what clients refuse before sending and
 * how failed statuses surface.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using myTube.Cloud;
using myTube.Cloud.Clients;
using myTube.Cloud.Data;
using Xunit;

namespace Tests
{
	public class CloudTests
	{
		/// <summary>
		/// Both are static settings, so they are set again for every test. The services under
		/// myVoice/ and the mobile service share the one server URL.
		/// </summary>
		public CloudTests()
		{
			TelvimexCloudClient.basePath = StandInServer.Server.Url + "myVoice/";
			Global.myTubeService = new MobileServiceClient(StandInServer.Server.Url, "YOUR_APPLICATION_KEY");
		}

		static string New() => Guid.NewGuid().ToString("N");

		/// <summary>
		/// The app has one space. After two users join, only the first one's address is moved,
		/// which leaves 0 spaces. That user is committed, and when the user leaves the space comes
		/// back.
		/// </summary>
		[Fact]
		public async Task Beta_SignUpJoinMoveCommitLeaveAndChangeAddress()
		{
			var beta = new BetaClient();
			var app = await beta.SubmitApp(new BetaApp { StoreId = New(), Spaces = 1 });
			Assert.Equal(app.Id, (await beta.AutomaticAppInfo(app.StoreId)).Id);
			Assert.Contains(app.Id, (await beta.GetApps(1000, 0)).Select(x => x.Id));
			var a = await beta.SignUp(new Email { EmailAddress = New() + "@a" });
			var b = await beta.SignUp(new Email { EmailAddress = New() + "@b" });
			Assert.True(await beta.EmailExists(a.EmailAddress));
			Assert.Equal(a.Id, (await beta.GetEmailFromAddress(a.EmailAddress)).Id);
			Assert.Equal(new[] { app.Id }, (await beta.JoinBeta(a.Id, app.Id)).Betas);
			await beta.JoinBeta(b.Id, app.Id);
			Assert.Equal(new[] { a.EmailAddress }, await beta.MoveUsersAndGetEmails(app.Id));
			Assert.Equal(0, await beta.GetRemainingSpaces(app.Id));
			Assert.Equal(new[] { a.EmailAddress }, await beta.CommitUsers(app.Id));
			Assert.Empty((await beta.LeaveBeta(a.Id, app.Id)).Betas);
			Assert.Equal(1, await beta.GetRemainingSpaces(app.Id));
			await beta.ChangeEmailAddress(a.Id, "new@a");
			Assert.Equal("new@a", (await beta.GetEmail(a.Id)).EmailAddress);
		}

		/// <summary>
		/// Of two comments on the same message id, GetComments with 1, 1 yields only "two", while
		/// Count sees both.
		/// </summary>
		[Fact]
		public async Task Comment_PostedCommentsAreListedAndCounted()
		{
			var comments = new CommentClient();
			var message = New();
			Assert.NotNull((await comments.PostComment(new Comment { UserID = "u", Content = "one", MessageID = message })).Id);
			await comments.PostComment(new Comment { UserID = "u", Content = "two", MessageID = message });
			Assert.Equal(new[] { "two" }, (await comments.GetComments(message, 1, 1)).Select(c => c.Content));
			Assert.Equal(2, await comments.Count(message));
		}

		/// <summary>
		/// Under de-DE, 2.5 is written 2,5, so this checks that the amount still adds 2.5 to the
		/// total and the count goes up by one.
		/// </summary>
		[Fact]
		public async Task Donation_AddedDonationIsCounted()
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			var donations = new DonationClient();
			var before = await donations.GetCurrentDonationCount();
			var after = await donations.AddDonation(2.5);
			Assert.Equal((before.Count + 1, before.Total + 2.5), (after.Count, after.Total));
		}

		/// <summary>
		/// GetLatestForVersion(0, 1, …) yields only the newest report, and after deleting it the
		/// older one is latest. A direct POST with version=bad succeeds yet adds nothing to
		/// GetVersions.
		/// </summary>
		[Fact]
		public async Task Exception_ReportsListedNewestFirstDeletedAndBadVersionsSkipped()
		{
			var exceptions = new ExceptionClient();
			var version = new Version(1, 2, 3);
			Assert.True(await exceptions.AddException(new ExceptionData { Message = "old" }, "phone", version));
			await exceptions.AddException(new ExceptionData { Message = "new" }, "phone", version);
			var latest = (await exceptions.GetLatestForVersion(0, 1, version)).Single();
			Assert.Equal(("new", "phone", "1.2.3"), (latest.Message, latest.Device, latest.Version));
			Assert.True(await exceptions.Delete(latest.Id));
			Assert.Equal("old", (await exceptions.GetLatestForVersion(0, 1, version)).Single().Message);
			(await new HttpClient().PostAsync(TelvimexCloudClient.basePath + "ExceptionService.svc/AddException?device=d&version=bad", new StringContent("{}"))).EnsureSuccessStatusCode();
			Assert.Equal(new[] { version }, await exceptions.GetVersions());
		}

		/// <summary>
		/// TestString's date marks a point before the new message. GetMessagesAfter from that point
		/// sees "hi" and, once the message is deleted, nothing. An edit moves Date past
		/// DateCreated.
		/// </summary>
		[Fact]
		public async Task Message_AddedMessageIsRecentEditedAndDeleted()
		{
			var messages = new MessageClient();
			var since = (await messages.TestString()).Date;
			var id = await messages.AddMessage(new Message { Content = "hi" });
			Assert.Equal(id, (await messages.GetRecent(1)).Single().Id);
			Assert.Equal(new[] { "hi" }, (await messages.GetMessagesAfter(since, 10, UserMode.Username, new Version(1, 0))).Select(m => m.Content));
			var edited = await messages.EditMessageContent(new Message { Id = id, Content = "edited" });
			Assert.True(edited.Content == "edited" && edited.Date > edited.DateCreated);
			Assert.True(await messages.Delete(id));
			Assert.Empty(await messages.GetMessagesAfter(since, 10, UserMode.ClientID, new Version(1, 0)));
		}

		/// <summary>
		/// Before any vote UserVotedOnPoll gives -1. Vote returns the running count, 1 then 2. u1's
		/// second vote replaces its first, leaving votes [1, 1]. ClearOldPolls(1) keeps the poll
		/// and ClearOldPolls(0) removes it, after which GetPoll throws.
		/// </summary>
		[Fact]
		public async Task Poll_VotesAreReadBackOverwrittenCountedAndCleared()
		{
			var polls = new PollDataClient();
			var poll = await polls.AddPoll(new PollData { Question = "q", Options = new[] { "a", "b" } });
			Assert.Equal(-1, await polls.UserVotedOnPoll(poll.Id, "u1"));
			Assert.Equal(1, await polls.Vote(poll.Id, "u1", 1));
			Assert.Equal(2, await polls.Vote(poll.Id, "u2", 1));
			await polls.Vote(poll.Id, "u1", 0);
			Assert.Equal(0, await polls.UserVotedOnPoll(poll.Id, "u1"));
			Assert.Equal(new[] { 1, 1 }, (await polls.GetPoll(poll.Id)).Votes);
			Assert.Equal(0, await polls.ClearOldPolls(1));
			Assert.Equal(1, await polls.ClearOldPolls(0));
			await Assert.ThrowsAsync<Exception>(() => polls.GetPoll(poll.Id));
		}

		/// <summary>
		/// The key request fails with a message containing 403, and the accepting check throws too.
		/// </summary>
		[Fact]
		public async Task ProductKey_LicenceServerRefuses()
		{
			var keys = new ProductKeyClient();
			var e = await Assert.ThrowsAsync<Exception>(() => keys.RequestKey(new ProductKey { Product = "p", Description = "ten chars!" }));
			Assert.Contains("403", e.Message);
			await Assert.ThrowsAsync<Exception>(() => keys.IsAcceptingProductKeyRequests());
		}

		/// <summary>
		/// Under de-DE, 0.5 is written 0,5. DeleteOldUsers(0.5) deletes none, while
		/// DeleteOldUsers(0) deletes as many users as ActiveUsers(1) counted, and the deleted user
		/// can no longer log in.
		/// </summary>
		[Fact]
		public async Task User_CreatedUsersAreNamedCountedAndDeleted()
		{
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			var users = new TelvimexUserClient();
			Assert.Equal("clientID", (await users.CreateNewUser()).UserMode);
			var ann = await users.CreateNewUser("Ann");
			Assert.True(await users.SetUserMode(ann.Id, "clientID"));
			Assert.Equal("Bea", (await users.ChangeName(ann.Id, "Bea")).Name);
			Assert.Equal("clientID", (await users.Login(ann.Id)).UserMode);
			var active = await users.ActiveUsers(1);
			Assert.Equal(new[] { active, 0 }, await users.ActiveUsersBatch(1, 0));
			Assert.Equal(new[] { 0 }, await users.InactiveUsersBatch(1));
			Assert.Equal(0, await users.DeleteOldUsers(0.5));
			Assert.Equal(active, await users.DeleteOldUsers(0));
			await Assert.ThrowsAsync<Exception>(() => users.Login(ann.Id));
		}

		/// <summary>
		/// The second value, with quotes, a backslash and a newline, must replace the first and
		/// come back unchanged.
		/// </summary>
		[Fact]
		public async Task TableString_StoredStringIsOverwritten()
		{
			var table = new TableStringClient();
			var id = New();
			Assert.True(await table.AddString(id, "first"));
			await table.AddString(id, "second \"quoted\" C:\\new\n");
			Assert.Equal("second \"quoted\" C:\\new\n", await table.GetString(id));
		}

		/// <summary>
		/// GetCipher must return the server's CipherAlgorithm, the steps its Unscramble applies.
		/// </summary>
		[Fact]
		public async Task YouTube_GetCipherIsTheSiteAlgorithm()
			=> Assert.Equal(StandInServer.Server.CipherAlgorithm, await new YouTubeClient().GetCipher());

		/// <summary>
		/// Each case fails before any request is sent. A null or empty address, a comment missing
		/// its user, content or message id, and a product key with an empty key, a blank product or
		/// a nine-character description ("ten chars!" has ten) all throw. A missing description
		/// throws NullReferenceException.
		/// </summary>
		[Fact]
		public async Task Clients_RefuseIncompleteRequestsBeforeSending()
		{
			var beta = new BetaClient();
			await Assert.ThrowsAsync<NullReferenceException>(() => beta.SignUp(null));
			await Assert.ThrowsAsync<NullReferenceException>(() => beta.SignUp(new Email { EmailAddress = "" }));
			foreach (var c in new[] { new Comment { Content = "c", MessageID = "m" }, new Comment { UserID = "u", MessageID = "m" }, new Comment { UserID = "u", Content = "c" } })
				await Assert.ThrowsAsync<InvalidOperationException>(() => new CommentClient().PostComment(c));
			var keys = new ProductKeyClient();
			foreach (var k in new[] { new ProductKey { Key = "", Product = "p", Description = "ten chars!" }, new ProductKey { Product = " ", Description = "ten chars!" }, new ProductKey { Product = "p", Description = "nine char" } })
				await Assert.ThrowsAsync<InvalidOperationException>(() => keys.RequestKey(k));
			await Assert.ThrowsAsync<NullReferenceException>(() => keys.RequestKey(new ProductKey { Product = "p" }));
		}

		/// <summary>
		/// The characters +, &amp; and =, which form encoding treats specially, and é come back
		/// unchanged. A null name comes back empty, and a 404 for an unknown id becomes an
		/// exception naming both the status and the id.
		/// </summary>
		[Fact]
		public async Task TelvimexCloudClient_EscapesValuesSendsNullEmptyAndThrowsOnFailedStatus()
		{
			var users = new TelvimexUserClient();
			Assert.Equal("a+b&c=d é", (await users.CreateNewUser("a+b&c=d é")).Name);
			Assert.Equal("", (await users.CreateNewUser(null)).Name);
			var e = await Assert.ThrowsAsync<Exception>(() => users.Login("nobody"));
			Assert.Contains("404", e.Message);
			Assert.Contains("nobody", e.Message);
		}
	}
}
