// Plain stand-in for the host's background task plumbing (Windows.ApplicationModel.Background): the
// host's part, making a task instance whose deferral can be awaited and which can be canceled.
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public enum BackgroundTaskCancellationReason { Abort, Terminating }

    public delegate void BackgroundTaskCanceledEventHandler(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason);

    public interface IBackgroundTaskInstance
    {
        BackgroundTaskDeferral GetDeferral();
        event BackgroundTaskCanceledEventHandler Canceled;
    }

    public sealed class BackgroundTaskDeferral
    {
        readonly TaskCompletionSource<bool> completed = new TaskCompletionSource<bool>();
        public Task Completed => completed.Task;
        public void Complete() { completed.TrySetResult(true); }
    }

    /// <summary>The instance the host hands to a task; Deferral is the last one taken.</summary>
    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        public BackgroundTaskDeferral Deferral { get; private set; }
        public BackgroundTaskDeferral GetDeferral() { return Deferral = new BackgroundTaskDeferral(); }
        public event BackgroundTaskCanceledEventHandler Canceled;
        public void Cancel(BackgroundTaskCancellationReason reason) { Canceled?.Invoke(this, reason); }
    }
}
