/*
 * Builds and maintains a tree node for a layer model, whose children are items for that layer's
 * visual providers. When the model changes, a property-modified tree handler is moved from the old
 * model to the new one. The synchronized Items collection over the new model's "Providers" is
 * disposed and rebuilt at the same time. Its three callbacks decide which providers get a child,
 * build a collection or asset node, and dispose removed nodes. When a provider's Visual changes,
 * that provider's child is resynchronised. Expansion is recomputed from whether the layer has any
 * providers and passed down to child branches.
 */
using System;
using System.Linq;
using SellaNex.Presentation.Model.CollectionItemProviders;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.ViewModel.Selector.LocalVisualTarget
{
    public class LocalLayerTreeItemVM : LocalBranchTreeItemVM
    {
    #region Data
    /// <summary>
    /// Replaced as a whole on each model change; its children are created and disposed only through
    /// the callbacks passed to its constructor.
    /// </summary>
    protected IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> m_refItems;
    #endregion

    #region Properties
    [SellaNex.MVVM.ViewModel.TreeViewModel.Attributes.IFWRegisterChildrenCollection] 
    public IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> Items
    {
        get { return m_refItems; }
        // Setting the same instance does nothing. Otherwise the property change is notified and
        // ItemsChanged is raised with the old and new values, so clearing the collection to null
        // during a model switch also raises both.
        set
        {
            IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> refOldValue = m_refItems;
            if (m_refItems != value)
            {
                m_refItems = value;
                this.NotifyPropertyChanged("Items");
                RaiseItemsChanged(refOldValue, m_refItems);
            }
        }
    }
    #endregion

    #region Change Events
    public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM>> ItemsChanged;
    protected void RaiseItemsChanged(IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> refOldValue, IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM> refNewValue)
    {
        if (ItemsChanged != null)
        {
            ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM>>(refOldValue, refNewValue));
        }
    }
    #endregion

    #region Constructor
    public LocalLayerTreeItemVM(LayerModel refLayerModel, CompositeModel refAttachedObject, IIFWServicesLocator refServiceLocator, SelectorTreeTypes eTreeType)
      : base(refLayerModel, refAttachedObject, refServiceLocator, eTreeType)
    {
      // The flag is held true only for the initial IsExpanded assignment below and cleared right
      // after, so later expansion changes run with it false.
      m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = true;

      // Collapsed only when a layer is given and it has null or no providers; for example zero
      // providers gives false, one provider gives true, and a null layer gives true.
      IsExpanded = (refLayerModel != null && (refLayerModel.Providers == null || !refLayerModel.Providers.Any()) ? false : true);
      
      m_bDontValidateActionTreeManipulationWhenIsExpandedChanges = false;
    }
    #endregion

    #region Model stuff
    /// <summary>
    /// Reacts only to a change of "Visual" on a visual provider that belongs to this layer, because
    /// the creation filter depends on Visual being non-null, so that provider's child must be
    /// re-evaluated.
    /// </summary>
    protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
    {
      if (refArgs.OriginalSource is VisualCollectionItemProviderModel && (Model as LayerModel).Providers.Contains(refArgs.OriginalSource as VisualCollectionItemProviderModel) && refArgs.PropertyName == "Visual")
      {
        Items.UpdateItemSynchronisation(refArgs.OriginalSource as VisualCollectionItemProviderModel);
      }
    }

    protected override void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
    {
      base.HandleModelChanged(refOldValue, refNewValue);

      if (refOldValue != null)
      {
        // A new delegate over the same method is passed so the handler added for this model is the
        // one taken off.
        refOldValue.RemoveTreeEventHandler(AbstractModel.ModelPropertyModifiedTreeEvent, new ModelPropertyModifiedEventHandler(OnModelPropertyModified));

        if (Items != null)
        {
          // Disposed before being dropped so its finalize callback can dispose each child node.
          Items.Dispose();
          Items = null;
        }
      }

      if (refNewValue != null)
      {
        refNewValue.AddTreeEventHandler(AbstractModel.ModelPropertyModifiedTreeEvent, new ModelPropertyModifiedEventHandler(OnModelPropertyModified));

        // Built over the model's "Providers" property with the filter, create and finalize
        // callbacks below.
        Items = new IFWSynchronizedCollection<CollectionItemProviderModel, LocalTreeItemVM>(Model, "Providers", EvaluateItemCreation, OnCreateItem, OnFinalizeItem);
      }
    }
    #endregion

    #region Provider collection stuff
    /// <summary>
    /// Only visual providers that currently have a Visual get a child node; a provider with a null
    /// Visual is skipped.
    /// </summary>
    protected bool EvaluateItemCreation(CollectionItemProviderModel refProviderModel)
    {
      return (refProviderModel is VisualCollectionItemProviderModel && (refProviderModel as VisualCollectionItemProviderModel).Visual != null);
    }

    protected LocalTreeItemVM OnCreateItem(CollectionItemProviderModel refProviderModel)
    {
      if (refProviderModel is VisualCollectionItemProviderModel && (refProviderModel as VisualCollectionItemProviderModel).Visual != null)
      {
        ContainableVisualModel refVisual = (refProviderModel as VisualCollectionItemProviderModel).Visual;
        // Collection visuals are tested before asset visuals; any other visual type, or a missing
        // Visual, falls through to the exception.
        if (refVisual is CollectionModel) { return new LocalCollectionTreeItemVM(refVisual as CollectionModel, AttachedObject, ServicesLocator, m_eTreeType); }
        else if (refVisual is AssetModel)
        {
          return new LocalAssetTreeItemVM(refVisual as AssetModel, AttachedObject, ServicesLocator, m_eTreeType);
        }
      }
      throw new Exception("Unexcepted visual type !");
    }

    protected void OnFinalizeItem(LocalTreeItemVM refTreeItemVM)
    {
      refTreeItemVM.Dispose();
    }
    #endregion

    #region Selection stuff
    
    public override void RefreshBranchContentIsExpanded()
    {
      base.RefreshBranchContentIsExpanded();
      LayerModel refLayer = Model as LayerModel;
      // Same rule as in the constructor, recomputed from the current model so a layer whose
      // providers were all removed collapses.
      IsExpanded = (refLayer != null && (refLayer.Providers == null || !refLayer.Providers.Any()) ? false : true);
      if (Items != null)
      {
        // Only children that are branches are refreshed; other children are passed over.
        foreach (LocalBranchTreeItemVM refChildBranch in Items.OfType<LocalBranchTreeItemVM>())
        {
          refChildBranch.RefreshBranchContentIsExpanded();
        }
      }
    }
    #endregion

    #region Disposable
    public override void Dispose()
    {
      base.Dispose();
    }
    #endregion
  }
    
}
