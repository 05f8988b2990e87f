/*
 * Holds the map data file name for one layer entry and announces changes to it. A set first passes
 * the overridable check. An equal string, compared by content, stops the chain. Otherwise the
 * field is stored, the hook runs, the generic property notification goes out, and last the typed
 * event carries the old and new names.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Maps.Model
{
  public class IFWLayerItemModel : IFWModel
  {
    protected string m_refMapDataFileName;

    public string MapDataFileName
    {
      get { return this.m_refMapDataFileName; }
      set
      {
        string _refOldValue = this.m_refMapDataFileName;
        if( ValidateMapDataFileNameChange(_refOldValue, value) )
        {
          this.m_refMapDataFileName = value;

          HandleMapDataFileNameChanged(_refOldValue, this.m_refMapDataFileName);
          NotifyPropertyChanged("MapDataFileName");
          RaiseMapDataFileNameChanged(_refOldValue, this.m_refMapDataFileName);

        }
      }
    }

    public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string> MapDataFileNameChanged = null;
    protected void RaiseMapDataFileNameChanged(string refOldValue, string refNewValue)
    {
      if( this.MapDataFileNameChanged != null )
        this.MapDataFileNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }
    protected virtual bool ValidateMapDataFileNameChange(string refOldValue, string refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    /// <summary>
    /// Empty here. An owning layer model pushes names in through the setter and needs nothing from
    /// this hook.
    /// </summary>
    protected virtual void HandleMapDataFileNameChanged(string refOldValue, string refNewValue)
    {
    }
  }
}
