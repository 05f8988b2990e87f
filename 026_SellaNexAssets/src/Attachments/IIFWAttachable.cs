namespace SellaNex.Assets.Attachments
{
    /// <summary>
    /// An object that attachments (triggers, actions, conditions) can be attached to.
    /// </summary>
    public interface IIFWAttachable
    {
    }
}
