/*
 * Keeps a layer's map data file name in step with every item in its Items collection. Setting the
 * layer's name copies a non-empty value down to each current item. Each item reported through the
 * collection's ItemAdded event takes the layer's name at that moment. Replacing Items moves the
 * ItemAdded subscription from the old collection to the new one. The constructor goes through the
 * Items setter, so a new layer is subscribed from the start.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.Maps.Model
{
  public class IFWLayerModel : IFWModel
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
    /// Runs before NotifyPropertyChanged, so listeners already see updated children. Null or empty
    /// values are not pushed down: setting "" leaves each item with its earlier name while the
    /// layer holds "".
    /// </summary>
    protected virtual void HandleMapDataFileNameChanged( string refOldValue
                                                       , string refNewValue )
    {
      if( !string.IsNullOrEmpty( refNewValue ) && 
          this.Items != null )
      {
        foreach( var element in this.Items )
        {
          element.MapDataFileName = refNewValue;
        }
      }
    }

    protected IFWObservableCollection<IFWLayerItemModel> m_refItems;
    [IFWRegisterChildrenCollection]
    public IFWObservableCollection<IFWLayerItemModel> Items
    {
      get { return this.m_refItems; }
      set
      {
        IFWObservableCollection<IFWLayerItemModel> _refOldValue = this.m_refItems;
        if (ValidateItemsChange(_refOldValue, value))
        {
          this.m_refItems = value;

          HandleItemsChanged(_refOldValue, this.m_refItems);
          NotifyPropertyChanged("Items");
          RaiseItemsChanged(_refOldValue, this.m_refItems);

        }
      }
    }

    public event SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWObservableCollection<IFWLayerItemModel>> ItemsChanged = null;
    protected void RaiseItemsChanged(IFWObservableCollection<IFWLayerItemModel> refOldValue, IFWObservableCollection<IFWLayerItemModel> refNewValue)
    {
      if (this.ItemsChanged != null)
        this.ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWLayerItemModel>>(refOldValue, refNewValue));
    }
    protected virtual bool ValidateItemsChange(IFWObservableCollection<IFWLayerItemModel> refOldValue, IFWObservableCollection<IFWLayerItemModel> refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }
    /// <summary>
    /// Unhooking the old collection stops it from writing names into items after it is swapped out.
    /// Items already inside the new collection are not given the layer's name here.
    /// </summary>
    protected virtual void HandleItemsChanged(IFWObservableCollection<IFWLayerItemModel> refOldValue, IFWObservableCollection<IFWLayerItemModel> refNewValue)
    {
      if( refOldValue != null )
        refOldValue.ItemAdded -= this.OnItemsItemAdded;

      if( refNewValue != null )
        refNewValue.ItemAdded += this.OnItemsItemAdded;
    }
    public IFWLayerModel()
    {
      // Goes through the setter rather than the field. The old value is null and differs from the
      // new collection, so HandleItemsChanged subscribes to ItemAdded.
      Items = new IFWObservableCollection<IFWLayerItemModel>();
    }

    protected void OnItemsItemAdded( object sender
                                   , Events.IFWGenericEventArgs<object> e )
    {
      // Anything added that is not an IFWLayerItemModel is ignored. Unlike the propagation on set,
      // the layer's name is copied even when it is null or empty.
      IFWLayerItemModel item = e.Param as IFWLayerItemModel;

      if( null != item )
      {
        item.MapDataFileName = this.MapDataFileName;
      }
    }
  }
}
