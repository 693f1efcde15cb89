using Xunit;

// The parts keep their settings in statics and the host stand-in is one process-wide host, so
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>The one stand-in server of the test run, started on first use.</summary>
	static class StandInServer
	{
		public static readonly StandIn.Server Server = StandIn.Server.Start();
	}
}
