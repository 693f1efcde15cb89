using System.Collections.Generic;

namespace myTube.Cloud.Data
{
	/// <summary>
	/// A tester's sign-up: the address and the betas (app IDs) joined.
	/// </summary>
	public class Email : DataObject
	{
		public string Id { get; set; }
		public string EmailAddress { get; set; }
		public List<string> Betas { get; set; }
	}
	/// <summary>
	/// An app in beta, found by its store ID, taking up to Spaces testers.
	/// </summary>
	public class BetaApp : DataObject
	{
		public string Id { get; set; }
		public string StoreId { get; set; }
		public int Spaces { get; set; }
	}
	public class Comment : DataObject
	{
		public string Id { get; set; }
		public string UserID { get; set; }
		public string Content { get; set; }
		public string MessageID { get; set; }
	}
	/// <summary>
	/// How many donations were made and their total.
	/// </summary>
	public class DonationCount : DataObject
	{
		public int Count { get; set; }
		public double Total { get; set; }
	}
	/// <summary>
	/// A crash report; the server fills Id, Device and Version.
	/// </summary>
	public class ExceptionData : DataObject
	{
		public string Id { get; set; }
		public string Message { get; set; }
		public string Device { get; set; }
		public string Version { get; set; }
	}
	/// <summary>
	/// A message to users; the server sets Date (ticks, renewed on edit) and DateCreated.
	/// </summary>
	public class Message : DataObject
	{
		public string Id { get; set; }
		public string Content { get; set; }
		public long Date { get; set; }
		public long DateCreated { get; set; }
	}
	/// <summary>
	/// How a user is known: by user name or by client ID.
	/// </summary>
	public enum UserMode
	{
		Username,
		ClientID
	}
}
