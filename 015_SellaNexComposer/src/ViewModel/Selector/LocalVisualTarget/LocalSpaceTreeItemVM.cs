/*
 * Builds a tree node for a space model, whose children are layer nodes kept in step with the
 * model's "Layers" collection. On every model change, the old layer collection is disposed and
 * cleared, and a new one is built over the current model. RequestedSpace is then reset to that
 * model if it is a space, otherwise to null. The RequestedSpace and AvailableSpaces setters call
 * an overridable hook before notifying the property change and raising their own event. Subclasses
 * therefore see each new value before outside listeners do. Two boolean flags, both true by
 * default, are exposed for binding. The constructor clears one of them for trigger-target selector
 * trees.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
  public class LocalSpaceTreeItemVM : LocalBranchTreeItemVM
  {
    #region Data
    /// <summary>
    /// Child layer nodes; replaced as a whole on each model change and filled only through
    /// OnCreateItem and OnFinalizeItem.
    /// </summary>
    protected IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM> m_refLayers;
    /// <summary>
    /// Set from the model on every model change, and settable from outside to any space.
    /// </summary>
    protected SpaceModel m_refRequestedSpace;
    protected IFWObservableCollection<SpaceModel> m_refAvailableSpaces;
    /// <summary>
    /// Backs IsSpaceSelectable; starts true and nothing in this class changes it.
    /// </summary>
    protected bool m_refIsSpaceCanBeSelectable = true;
    /// <summary>
    /// Backs EnableSpaceSelector; starts true and is cleared only by the constructor for
    /// trigger-target trees.
    /// </summary>
    protected bool m_refEnableSpaceSelector = true;
    #endregion

    #region Properties
    [SellaNex.MVVM.ViewModel.TreeViewModel.Attributes.IFWRegisterChildrenCollection] 
    public IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM> Layers
    {
        get { return m_refLayers; }
        // Unlike the other object-valued setters there is no hook here; only the notification and
        // LayersChanged follow a real change.
        set
        {
            IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM> refOldValue = m_refLayers;
            if (m_refLayers != value)
            {
                m_refLayers = value;
                this.NotifyPropertyChanged("Layers");
                RaiseLayersChanged(refOldValue, m_refLayers);
            }
        }
    }
    public SpaceModel RequestedSpace
    {
      get { return m_refRequestedSpace; }
      // The hook runs before the notification and the event, so an override can act before bound
      // views and subscribers see the new space.
      set
      {
        SpaceModel refOldValue = m_refRequestedSpace;
        if (m_refRequestedSpace != value)
        {
          m_refRequestedSpace = value;
          HandleRequestedSpaceChanged(refOldValue, m_refRequestedSpace);
          this.NotifyPropertyChanged("RequestedSpace");
          RaiseRequestedSpaceChanged(refOldValue, m_refRequestedSpace);
        }
      }
    }
    public IFWObservableCollection<SpaceModel> AvailableSpaces
    {
        get { return m_refAvailableSpaces; }
        // The hook runs before the notification and the event, so an override can act on the new
        // list first.
        set
        {
            IFWObservableCollection<SpaceModel> refOldValue = m_refAvailableSpaces;
            if (m_refAvailableSpaces != value)
            {
                m_refAvailableSpaces = value;
                HandleAvailableSpacesChanged(refOldValue, m_refAvailableSpaces);
                this.NotifyPropertyChanged("AvailableSpaces");
                RaiseAvailableSpacesChanged(refOldValue, m_refAvailableSpaces);
            }
        }
    }

    public bool IsSpaceSelectable
    {
        get { return m_refIsSpaceCanBeSelectable; }
        set
        {
            if (m_refIsSpaceCanBeSelectable != value)
            {
                m_refIsSpaceCanBeSelectable = value;
                this.NotifyPropertyChanged("IsSpaceSelectable");
            }
        }
    }

    public bool EnableSpaceSelector
    {
        get { return m_refEnableSpaceSelector; }
        set
        {
            if (m_refEnableSpaceSelector != value)
            {
                m_refEnableSpaceSelector = value;
                this.NotifyPropertyChanged("EnableSpaceSelector");
            }
        }
    }

    #endregion

    #region Events
    public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM>> LayersChanged;
    protected void RaiseLayersChanged(IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM> refOldValue, IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM> refNewValue)
    {
      if (LayersChanged != null)
      {
        LayersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM>>(refOldValue, refNewValue));
      }
    }

    public event IFWPropertyChangedEventHandler<SpaceModel> RequestedSpaceChanged;
    protected void RaiseRequestedSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
    {
      if (RequestedSpaceChanged != null)
      {
        RequestedSpaceChanged(this, new IFWPropertyChangedEventArgs<SpaceModel>(refOldValue, refNewValue));
      }
    }
    /// <summary>
    /// Empty here; an override point called from the RequestedSpace setter only when the value
    /// really changes.
    /// </summary>
    protected virtual void HandleRequestedSpaceChanged(SpaceModel refOldValue, SpaceModel refNewValue)
    {
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollection<SpaceModel>> AvailableSpacesChanged;
    protected void RaiseAvailableSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
    {
        if (AvailableSpacesChanged != null)
        {
            AvailableSpacesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<SpaceModel>>(refOldValue, refNewValue));
        }
    }
    /// <summary>
    /// Empty here; an override point called from the AvailableSpaces setter only when the value
    /// really changes.
    /// </summary>
    protected virtual void HandleAvailableSpacesChanged(IFWObservableCollection<SpaceModel> refOldValue, IFWObservableCollection<SpaceModel> refNewValue)
    {
    }
    #endregion

    #region Constructor
    public LocalSpaceTreeItemVM(SpaceModel refSpaceModel, CompositeModel refAttachedObject, IIFWServicesLocator refServiceLocator, SelectorTreeTypes eTreeType)
      : base(refSpaceModel, refAttachedObject, refServiceLocator, eTreeType)
    {
        Icon = "SpaceIcon";
        IconOver = "SpaceIconPressed";
        // In a trigger-target selector tree the space selector starts disabled; every other tree
        // type keeps the default of true.
        if(eTreeType == SelectorTreeTypes.eTriggerTargetSelectorTree)
        {
            EnableSpaceSelector = false;
        }
    }
    #endregion

    #region Model stuff
    protected override void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
    {
      base.HandleModelChanged(refOldValue, refNewValue);

      if (refOldValue != null)
      {
        // Disposed before being dropped so its finalize callback disposes each layer node, and
        // clearing it raises LayersChanged with a null new value.
        if (Layers != null)
        {
          Layers.Dispose();
          Layers = null;
        }
      }

      if (refNewValue != null)
      {
        // No filter is passed, so every layer of the model gets a node.
        Layers = new IFWSynchronizedCollection<LayerModel, LocalLayerTreeItemVM>(Model, "Layers", OnCreateItem, OnFinalizeItem);
      }

      // Runs whether or not a new model was given: a null or non-space model sets RequestedSpace
      // to null, which calls the hook and raises RequestedSpaceChanged.
      RequestedSpace = Model as SpaceModel;
    }

    /// <summary>
    /// Each child shares this node's attached object, services locator and tree type, so the whole
    /// subtree is built for the same selector tree.
    /// </summary>
    protected LocalLayerTreeItemVM OnCreateItem(LayerModel refLayerModel)
    {
      return new LocalLayerTreeItemVM(refLayerModel, AttachedObject, ServicesLocator, m_eTreeType);
    }

    /// <summary>
    /// Called for each layer node the collection removes or finalizes; disposing the layer node in
    /// turn disposes that layer's own items.
    /// </summary>
    protected void OnFinalizeItem(LocalLayerTreeItemVM refLayerTreeItemVM)
    {
      refLayerTreeItemVM.Dispose();
    }
    #endregion

    #region Selection stuff
    public override void RefreshBranchContentIsExpanded()
    {
      // This node's own expansion is left to the base; only each layer below is asked to recompute
      // its expansion from its providers.
      base.RefreshBranchContentIsExpanded();
      if (Layers != null)
      {
        foreach (LocalLayerTreeItemVM refChildLayers in Layers)
        {
          refChildLayers.RefreshBranchContentIsExpanded();
        }
      }
    }
    #endregion

    #region Disposable
    /// <summary>
    /// Adds nothing to the base; the layer collection is not disposed here, only when the model
    /// changes.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
    }
    #endregion
  }
}
