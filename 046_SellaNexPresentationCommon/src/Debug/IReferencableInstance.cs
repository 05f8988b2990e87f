/*
 * Lets an instance expose a settable info object whose TraceInfos call produces a trace string.
 */
namespace SellaNex.Presentation.Common.Debug
{
    public interface IDebugReferencableInstance
    {
        IReferencableInstanceInfo ReferenceInfos { get; set; }
    }

    public interface IReferencableInstanceInfo
    {
        string TraceInfos();
    }
}
