namespace myTube.Cloud
{
	/// <summary>
	/// A poll: its options and the votes cast for each.
	/// </summary>
	public class PollData : Data.DataObject
	{
		public string Id { get; set; }
		public string Question { get; set; }
		public string[] Options { get; set; }
		public int[] Votes { get; set; }
	}
	public class ProductKey : Data.DataObject
	{
		public string Key { get; set; }
		public string Product { get; set; }
		public string Description { get; set; }
	}
	/// <summary>
	/// A cloud user; UserMode is "username" or "clientID".
	/// </summary>
	public class TelvimexUser : Data.DataObject
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string UserMode { get; set; }
	}
}
