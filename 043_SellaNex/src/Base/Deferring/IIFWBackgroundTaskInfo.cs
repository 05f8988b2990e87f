/*
 * Declares an assembly-internal read-only view of a background task: its identifier and its
 * current status.
 */
using System.Reflection;

namespace SellaNex.Base.Deferring
{
    [Obfuscation(Exclude=true, ApplyToMembers=true)]
    internal interface IIFWBackgroundTaskInfo
    {
        string TaskId { get; }

        IFWBackgroundTaskStatus Status { get; }
    }
}
