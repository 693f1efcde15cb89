// Plain stand-in for the host's memory manager (Windows.System): reports this process's memory and
// a limit the host (or a test) sets.
using System;

namespace Windows.System
{
    public static class MemoryManager
    {
        public static ulong AppMemoryUsage => (ulong)Environment.WorkingSet;

        /// <summary>The host's limit for this app; settable, as hosts differ.</summary>
        public static ulong AppMemoryUsageLimit { get; set; } = 300UL * 1048576;

        public static event EventHandler<object> AppMemoryUsageIncreased;
    }
}
