// Example: one short console run of each part against the running stand-in server (see README).
using System;
using System.Threading.Tasks;

static partial class Example
{
	/// <summary>Address of the running stand-in server, from STANDIN or the README's default.</summary>
	static readonly string StandIn = Environment.GetEnvironmentVariable("STANDIN") ?? "http://127.0.0.1:5080/";

	static async Task<int> Main(string[] args)
	{
		switch (args.Length > 0 ? args[0] : "")
		{
			case "cloud": await Cloud(); return 0;
			case "dlna": await Dlna(); return 0;
			case "notifications": await Notifications(); return 0;
			case "audio": await Audio(); return 0;
			case "tiles": await Tiles(args); return 0;
		}
		Console.WriteLine("usage: Examples <sub-command> (see README)");
		return 1;
	}
}
