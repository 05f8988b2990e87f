using SellaNex.Helpers;

namespace SellaNex.Base.Deferring
{
    /// <summary>
    /// Work run in the background; it receives its monitor and returns a result.
    /// </summary>
    public delegate T IFWBackgroundTaskAction<T>(IFWBackgroundTaskMonitor monitor);

    /// <summary>
    /// Idle is 0 and is the default. Failed, Cancelled and Completed are end states.
    /// </summary>
    public enum IFWBackgroundTaskStatus
    {
        Idle = 0,
        Running = 1,
        Failed = 2,
        Cancelled = 3,
        Completed = 4
    }
}
