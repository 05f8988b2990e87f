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
}
