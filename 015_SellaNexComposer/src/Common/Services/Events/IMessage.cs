namespace SellaNex.Composer.Common.Services.Events
{
    /// <summary>
    /// A message that the event aggregator publishes to its subscribers.
    /// </summary>
    public interface IMessage
    {
    }
}
