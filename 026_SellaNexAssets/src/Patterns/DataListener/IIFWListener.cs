namespace SellaNex.Assets.Patterns.DataListener
{
  /// <summary>
  /// Notified when data is added to or removed from a watched source.
  /// </summary>
  public interface IIFWListener
  {
    void DataAdded(object refData);
    void DataRemoved(object refData);
  }

  /// <summary>
  /// A listener of the data of type T: the listeners manager offers it every item of the tree
  /// that implements T.
  /// </summary>
  public interface IIFWListener<T> : IIFWListener
  {
  }
}
