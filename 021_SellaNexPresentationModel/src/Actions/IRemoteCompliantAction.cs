namespace SellaNex.Presentation.Model.Actions
{
    /// <summary>
    /// Marks an action that can also be sent to a remote presentation (see NavigateModel.RemoteTarget).
    /// </summary>
    public interface IRemoteCompliantAction
    {
    }
}
