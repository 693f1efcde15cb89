// Plain stand-in for the Windows Runtime async and collection types the parts call (the host, not
// rebuilt): IAsyncAction over a Task, AsyncInfo.Run, ValueSet and the settings' property set.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);

    public interface IAsyncAction
    {
        TaskAwaiter GetAwaiter();
    }

    class TaskAsyncAction : IAsyncAction
    {
        readonly Task task;
        public TaskAsyncAction(Task task) { this.task = task; }
        public TaskAwaiter GetAwaiter() => task.GetAwaiter();
    }
}

namespace Windows.Foundation.Collections
{
    /// <summary>Like the host's: reading a missing key gives null.</summary>
    public class ValueSet : Dictionary<string, object>
    {
        public new object this[string key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class AsyncInfo
    {
        public static global::Windows.Foundation.IAsyncAction Run(Func<CancellationToken, Task> taskProvider)
        {
            return new global::Windows.Foundation.TaskAsyncAction(taskProvider(CancellationToken.None));
        }
    }
}
