// Example "cloud": one short run through the cloud library against the running stand-in server.
using System;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using myTube.Cloud;
using myTube.Cloud.Clients;
using myTube.Cloud.Data;

static partial class Example
{
	static async Task Cloud()
	{
		TelvimexCloudClient.basePath = StandIn + "myVoice/";
		Global.myTubeService = new MobileServiceClient(StandIn, "YOUR_APPLICATION_KEY");

		var email = await new BetaClient().SignUp(new Email { EmailAddress = "tester@example.com" });
		Console.WriteLine($"beta sign-up: {email.Id} {email.EmailAddress}");
		var comments = new CommentClient();
		await comments.PostComment(new Comment { UserID = "u1", Content = "First!", MessageID = "m1" });
		Console.WriteLine($"comments on m1: {await comments.Count("m1")}");
		var donation = await new DonationClient().AddDonation(2.5);
		Console.WriteLine($"donations: {donation.Count}, total {donation.Total}");
		var messages = new MessageClient();
		var id = await messages.AddMessage(new Message { Content = "Hello" });
		// GetRecent(1) is indexed at 0, so this line throws if the server gives back no message.
		Console.WriteLine($"message {id}, most recent: {(await messages.GetRecent(1))[0].Content}");
		var polls = new PollDataClient();
		var poll = await polls.AddPoll(new PollData { Question = "Dark theme?", Options = new[] { "yes", "no" } });
		await polls.Vote(poll.Id, "u1", 1);
		Console.WriteLine($"vote read back: {await polls.UserVotedOnPoll(poll.Id, "u1")}");
		var users = new TelvimexUserClient();
		var user = await users.CreateNewUser("Ann");
		Console.WriteLine($"user {user.Name} renamed: {(await users.ChangeName(user.Id, "Bea")).Name}");
		var table = new TableStringClient();
		await table.AddString("motd", "Welcome");
		Console.WriteLine($"table string: {await table.GetString("motd")}");
		Console.WriteLine($"cipher: {await new YouTubeClient().GetCipher()}");
		// Any exception from the key request is caught and printed, so the run still ends
		// normally.
		try
		{
			await new ProductKeyClient().RequestKey(new ProductKey { Product = "myTube", Description = "A key for the example" });
		}
		catch (Exception e)
		{
			Console.WriteLine($"product key refused: {e.Message}");
		}
	}
}
