using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Common;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.Assets.States;
using SellaNex.Assets.Templates;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Visuals;
using SellaNex.Base.Deferring;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Collections
{
  /// <summary>
  /// The incremental update methods reassign each slot's Position as FirstRealizedItemIndex plus
  /// its list index after editing the list. A negative FirstRealizedItemIndex means the window
  /// starts that many items before the end and wraps to the start, so ItemsCount +
  /// FirstRealizedItemIndex is the real collection index of the first slot.
  /// </summary>
  public class IFWCollectionVM : IFWContainableVisualVM
  {
    #region Fields
    
    // CollectionView [public].
    protected IFWCollectionViewVM m_refCollectionView;

    // Providers.
    protected IFWObservableCollection<IFWCollectionItemProviderVM> m_lstProviders;

    // ItemsCount.
    protected long m_refItemsCount;

    // FirstRealizedItemIndex.
    protected long m_refFirstRealizedItemIndex;

    // MaxRealizedItemsCount.
    protected long m_refMaxRealizedItemsCount = -1;
    
    // HasBeenInitializedByView.
    protected bool m_refHasBeenInitializedByView;

    // IsReadyForRealizingItems.
    protected bool m_refIsReadyForRealizingItems;

    // IgnoreVirtualization.
    protected bool m_refIgnoreVirtualization;
    
    // RealizedItems.
    protected IFWObservableCollection<IFWCollectionRealizedItemVM> m_refRealizedItems;

    // ChildrenVisuals.
    protected IFWObservableCollection<IFWContainableVisualVM> m_refChildrenVisuals;

    // IsCollectionViewControlSynchronized.
    protected bool m_refIsCollectionViewControlSynchronized;

    // CanUpdateRealizedItems [public]
    protected bool m_refCanUpdateRealizedItems = true;

    // ForceRealizingItems.
    protected bool m_refForceRealizingItems;

    // Realized items request state.
    protected bool m_bAreRealizedItemsUpdating;
    /// <summary>
    /// Set only around RealizedItems.Clear() calls. While it is true, provider count changes,
    /// visibility changes and HasBeenInitializedByView changes are ignored, so events raised while
    /// the list is emptied do not start another rebuild.
    /// </summary>
    protected bool m_bAreRealizedItemsClearing;
    /// <summary>
    /// True while a provider is being added or removed or the collection view is being replaced.
    /// OnProviderItemsCountChanged and HandleIsVisibleChanged then return early, because those
    /// paths recount items and update the window themselves once the change is done.
    /// </summary>
    protected bool m_bIgnoreProviderItemCountChanged;
    /// <summary>
    /// Id of the newest GetItems request; StartItemsRealizingRequest increments it before each
    /// request, and OnProviderItemsRetrieved drops any callback that carries another id.
    /// </summary>
    protected long m_nLastRequestForProviderVisualId;
    /// <summary>
    /// Provider that received the newest request, used to cancel that request before a new one and
    /// as a second match in OnProviderItemsRetrieved; null when nothing is pending.
    /// </summary>
    protected IFWCollectionItemProviderVM m_refLastRequestedProvider;

    // Infos of the current collection view.
    protected IFWCollectionViewInfos m_refCollectionViewInfos;

    // Ghosts.
    protected IFWDataCollectionItemProviderVM m_refGhostsProvider;
    /// <summary>
    /// Source of ghost placeholder items sized from the view's RequiredGhostsCount. It and the
    /// ghost provider above exist only while a collection view is set, and neither is ever in
    /// Providers.
    /// </summary>
    protected IFWGhostItemsSourceVM m_refGhostsSource;
    /// <summary>
    /// True while ItemsCount comes from the ghost count rather than from the providers; set by
    /// UpdateItemsCount and cleared when the ghost fade-out started in OnProviderAdded completes.
    /// </summary>
    protected bool m_bIsUsingGhosts;
    /// <summary>
    /// Prevents a second ghost fade-out from starting while one is still running.
    /// </summary>
    protected bool m_bIsHidingGhost;

    /// <summary>
    /// Set at the start of Dispose; stops OnProviderRemoved from rebuilding the window and
    /// UpdateItemsCount from falling back to the ghost count while providers are being cleared.
    /// </summary>
    protected bool m_bIsDisposing;

    // Registered visuals.
    protected List<IFWContainableVisualVM> m_lstRegisteredVisuals = new List<IFWContainableVisualVM>();
    #endregion

    #region Events

    #region ItemsChanged
    /// <summary>
    /// Raised after provider additions, removals and count changes, once ItemsCount and the window
    /// have been updated; OnProviderAdded skips it while ghosts are in use.
    /// </summary>
    public event EventHandler ItemsChanged;

    protected void RaiseItemsChanged()
    {
      // The handler is copied to a local first so a subscriber removed between the null check and
      // the call cannot cause a null invocation; the other Raise methods in this class follow the
      // same pattern.
      EventHandler handler = ItemsChanged;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }
    #endregion

    #region ChildVisualAdded
    /// <summary>
    /// Raised each time a realized item's visual enters ChildrenVisuals, either when the item is
    /// added with a visual or when its Visual is assigned later.
    /// </summary>
    public event EventHandler<IFWGenericEventArgs<IFWContainableVisualVM>> ChildVisualAdded;

    protected void RaiseChildVisualAdded(IFWContainableVisualVM refArgument)
    {
      EventHandler<IFWGenericEventArgs<IFWContainableVisualVM>> refHandler = ChildVisualAdded;
      if (refHandler != null)
        refHandler(this, new IFWGenericEventArgs<IFWContainableVisualVM>(refArgument));
    }
    #endregion

    #region ChildVisualRemoved
    public event EventHandler<IFWGenericEventArgs<IFWContainableVisualVM>> ChildVisualRemoved;
    
    protected void RaiseChildVisualRemoved(IFWContainableVisualVM refArgument)
    {
      EventHandler<IFWGenericEventArgs<IFWContainableVisualVM>> refHandler = ChildVisualRemoved;
      if (refHandler != null)
        refHandler(this, new IFWGenericEventArgs<IFWContainableVisualVM>(refArgument));
    }
    #endregion

    #region UpdateControlForItemRequested
    /// <summary>
    /// Raised when a realized item's visual gets a different, non-null container interface, so
    /// listeners can refresh the control that hosts that item.
    /// </summary>
    public event EventHandler<IFWGenericEventArgs<IFWCollectionRealizedItemVM>> UpdateControlForItemRequested;

    protected void RaiseUpdateControlForItemRequested(IFWCollectionRealizedItemVM refArgument)
    {
      EventHandler<IFWGenericEventArgs<IFWCollectionRealizedItemVM>> refHandler = UpdateControlForItemRequested;
      if (refHandler != null)
        refHandler(this, new IFWGenericEventArgs<IFWCollectionRealizedItemVM>(refArgument));
    }
    #endregion

    #endregion

    #region Properties

    #region CollectionView [public]
    [Browsable(true)]
    [Category("View|View")]
    public virtual IFWCollectionViewVM CollectionView
    {
      get { return m_refCollectionView; }
      // HandleCollectionViewChanged runs before any notification, so ViewChanged,
      // CollectionViewChanged and PropertyChanged listeners see the new view already attached and
      // the window already rebuilt. Assigning the same instance does nothing.
      set
      {
        IFWCollectionViewVM refOldValue = m_refCollectionView;
        if (refOldValue != value)
        {
          m_refCollectionView = value;
          HandleCollectionViewChanged(refOldValue, m_refCollectionView);
          RaiseViewChanged(refOldValue, m_refCollectionView);
          RaiseCollectionViewChanged(refOldValue, m_refCollectionView);
          NotifyPropertyChanged("CollectionView");
        }
      }
    }
    #endregion

    #region CollectionViewChanged
    public event IFWPropertyChangedEventHandler<IFWCollectionViewVM> CollectionViewChanged;

    protected void RaiseCollectionViewChanged(IFWCollectionViewVM refOldValue, IFWCollectionViewVM refNewValue)
    {
      var handler = CollectionViewChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<IFWCollectionViewVM>(refOldValue, refNewValue));
    }
    #endregion

    #region Providers
    [Browsable(true)]
    public virtual IFWObservableCollection<IFWCollectionItemProviderVM> Providers
    {
      get { return m_lstProviders; }
      // Replacing the list clears the old one, which unbinds each old provider, then binds the
      // providers already in the new list without recomputing ItemsCount.
      set
      {
        IFWObservableCollection<IFWCollectionItemProviderVM> refOldValue = m_lstProviders;
        if (refOldValue != value)
        {
          m_lstProviders = value;
          HandleProvidersChanged(refOldValue, value);
          RaiseProvidersChanged(refOldValue, m_lstProviders);
          NotifyPropertyChanged("Providers");
        }
      }
    }
    #endregion

    #region ProvidersChanged
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWCollectionItemProviderVM>> ProvidersChanged;

    protected void RaiseProvidersChanged(IFWObservableCollection<IFWCollectionItemProviderVM> refOldValue, IFWObservableCollection<IFWCollectionItemProviderVM> refNewValue)
    {
      var handler = ProvidersChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWCollectionItemProviderVM>>(refOldValue, refNewValue));
    }
    #endregion

    #region ItemsCount
    /// <summary>
    /// Total of all provider counts, -1 when any provider reports -1, or the ghost count while
    /// ghosts are active; within this class only UpdateItemsCount assigns it.
    /// </summary>
    public long ItemsCount
    {
      get { return m_refItemsCount; }
      protected set
      {
        long refOldValue = m_refItemsCount;
        if (m_refItemsCount != value)
        {
          m_refItemsCount = value;
          NotifyPropertyChanged("ItemsCount");
          RaiseItemsCountChanged(refOldValue, m_refItemsCount);
        }
      }
    }
    #endregion

    #region ItemsCountChanged
    public event IFWPropertyChangedEventHandler<long> ItemsCountChanged;

    protected void RaiseItemsCountChanged(long refOldValue, long refNewValue)
    {
      var handler = ItemsCountChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<long>(refOldValue, refNewValue));
    }
    #endregion

    #region FirstRealizedItemIndex
    /// <summary>
    /// Positive values are counted from left to right. Negative values are counted from right to left.
    /// Ex.: NumOfElements = 10, FirstRealizedItemIndex = -8, MaximumRealizedItemsCount = 3 -> RealizedItems = items {2,3,4}.
    ///      NumOfElements = 10, FirstRealizedItemIndex = -3, MaximumRealizedItemsCount = 5 -> RealizedItems = items {7,8,9,0,1}.
    /// </summary>
    public long FirstRealizedItemIndex
    {
      // With virtualization ignored the window always starts at 0, whatever value is stored in the
      // field.
      get { return IgnoreVirtualization ? 0 : m_refFirstRealizedItemIndex; }
      set
      {
        // The raw old and new field values reach HandleFirstRealizedItemIndexChanged. While
        // IgnoreVirtualization is set, MaxRealizedItemsCount reads -1, so that handler returns
        // without touching the window.
        long refOldValue = m_refFirstRealizedItemIndex;
        if (m_refFirstRealizedItemIndex != value)
        {
          m_refFirstRealizedItemIndex = value;
          HandleFirstRealizedItemIndexChanged(refOldValue, m_refFirstRealizedItemIndex);
          NotifyPropertyChanged("FirstRealizedItemIndex");
          RaiseFirstRealizedItemIndexChanged(refOldValue, m_refFirstRealizedItemIndex);
        }
      }
    }
    #endregion

    #region FirstRealizedItemIndexChanged
    public event IFWPropertyChangedEventHandler<long> FirstRealizedItemIndexChanged;

    protected void RaiseFirstRealizedItemIndexChanged(long refOldValue, long refNewValue)
    {
      var handler = FirstRealizedItemIndexChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<long>(refOldValue, refNewValue));
    }
    #endregion

    #region MaxRealizedItemsCount
    /// <summary>
    /// -1 means no size limit, so the whole collection is realized. The field starts at -1, and the
    /// getter also returns -1 whenever IgnoreVirtualization is set, so every window computation
    /// treats the collection as unbounded in that mode.
    /// </summary>
    public long MaxRealizedItemsCount
    {
      get
      {
        if (IgnoreVirtualization)
        {
          return -1;
        }

        return m_refMaxRealizedItemsCount;
      }
      set
      {
        long refOldValue = m_refMaxRealizedItemsCount;
        if (m_refMaxRealizedItemsCount != value)
        {
          m_refMaxRealizedItemsCount = value;
          HandleMaxRealizedItemsCountChanged(refOldValue, m_refMaxRealizedItemsCount);
          NotifyPropertyChanged("MaxRealizedItemsCount");
          RaiseMaxRealizedItemsCountChanged(refOldValue, m_refMaxRealizedItemsCount);
        }
      }
    }
    #endregion

    #region MaxRealizedItemsCountChanged
    public event IFWPropertyChangedEventHandler<long> MaxRealizedItemsCountChanged;

    protected void RaiseMaxRealizedItemsCountChanged(long refOldValue, long refNewValue)
    {
      var handler = MaxRealizedItemsCountChanged;
      if (handler != null)
      handler(this, new IFWPropertyChangedEventArgs<long>(refOldValue, refNewValue));
    }
    #endregion

    #region HasBeenInitializedByView
    /// <summary>
    /// Only a real change is accepted, and none while RealizedItems is being cleared; each accepted
    /// change recomputes IsReadyForRealizingItems.
    /// </summary>
    public bool HasBeenInitializedByView
    {
      get { return m_refHasBeenInitializedByView; }
      set
      {
        bool refOldValue = m_refHasBeenInitializedByView;
        if (ValidateHasBeenInitializedByViewChange(refOldValue, value))
        {
          m_refHasBeenInitializedByView = value;
          HandleHasBeenInitializedByViewChanged(refOldValue, m_refHasBeenInitializedByView);
          NotifyPropertyChanged("HasBeenInitializedByView");
          RaiseHasBeenInitializedByViewChanged(refOldValue, m_refHasBeenInitializedByView);
        }
      }
    }
    #endregion

    #region HasBeenInitializedByViewChanged
    public event IFWPropertyChangedEventHandler<bool> HasBeenInitializedByViewChanged;

    protected void RaiseHasBeenInitializedByViewChanged(bool refOldValue, bool refNewValue)
    {
      var handler = HasBeenInitializedByViewChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }
    #endregion

    #region IsReadyForRealizingItems
    /// <summary>
    /// Derived flag, written only by UpdateIsReadyForRealizingItemsFlag in this class. Every
    /// change, in either direction, rebuilds the window through
    /// HandleIsReadyForRealizingItemsChanged. While it is false, the incremental window edits and
    /// StartItemsRealizingRequest all return early.
    /// </summary>
    public bool IsReadyForRealizingItems
    {
      get { return m_refIsReadyForRealizingItems; }
      protected set
      {
        bool refOldValue = m_refIsReadyForRealizingItems;
        if (ValidateIsReadyForRealizingItemsChange(refOldValue, value))
        {
          m_refIsReadyForRealizingItems = value;
          HandleIsReadyForRealizingItemsChanged(refOldValue, m_refIsReadyForRealizingItems);
          NotifyPropertyChanged("IsReadyForRealizingItems");
          RaiseIsReadyForRealizingItemsChanged(refOldValue, m_refIsReadyForRealizingItems);
        }
      }
    }
    #endregion

    #region IsReadyForRealizingItemsChanged
    public event IFWPropertyChangedEventHandler<bool> IsReadyForRealizingItemsChanged;

    protected void RaiseIsReadyForRealizingItemsChanged(bool refOldValue, bool refNewValue)
    {
      var handler = IsReadyForRealizingItemsChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }
    #endregion

    #region IgnoreVirtualization
    /// <summary>
    /// When true, the window is forced to start at 0 with no size limit, and the collection counts
    /// as ready to realize items whatever its visibility.
    /// </summary>
    public bool IgnoreVirtualization
    {
      get { return m_refIgnoreVirtualization; }
      set
      {
        bool refOldValue = m_refIgnoreVirtualization;
        if (ValidateIgnoreVirtualizationChange(refOldValue, value))
        {
          m_refIgnoreVirtualization = value;
          HandleIgnoreVirtualizationChanged(refOldValue, m_refIgnoreVirtualization);
          NotifyPropertyChanged("IgnoreVirtualization");
          RaiseIgnoreVirtualizationChanged(refOldValue, m_refIgnoreVirtualization);
        }
      }
    }
    #endregion

    #region IgnoreVirtualizationChanged
    public event IFWPropertyChangedEventHandler<bool> IgnoreVirtualizationChanged;

    protected void RaiseIgnoreVirtualizationChanged(bool refOldValue, bool refNewValue)
    {
      var handler = IgnoreVirtualizationChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }
    #endregion

    #region RealizedItems
    /// <summary>
    /// The setter moves the ItemAdded and ItemRemoved subscriptions to the new list. Adding a slot
    /// references it and publishes its visual; removing a slot does the reverse.
    /// </summary>
    public IFWObservableCollection<IFWCollectionRealizedItemVM> RealizedItems
    {
      get { return m_refRealizedItems; }
      protected set
      {
        IFWObservableCollection<IFWCollectionRealizedItemVM> refOldValue = m_refRealizedItems;
        if (m_refRealizedItems != value)
        {
          m_refRealizedItems = value;
          HandleRealizedItemsChanged(refOldValue, m_refRealizedItems);
          NotifyPropertyChanged("RealizedItems");
          RaiseRealizedItemsChanged(refOldValue, m_refRealizedItems);
        }
      }
    }
    #endregion

    #region RealizedItemsChanged
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWCollectionRealizedItemVM>> RealizedItemsChanged;

    protected void RaiseRealizedItemsChanged(IFWObservableCollection<IFWCollectionRealizedItemVM> refOldValue, IFWObservableCollection<IFWCollectionRealizedItemVM> refNewValue)
    {
      var handler = RealizedItemsChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWCollectionRealizedItemVM>>(refOldValue, refNewValue));
    }
    #endregion

    #region ChildrenVisuals
    /// <summary>
    /// Within this class, visuals enter this list only from realized items. Its handlers register
    /// generated visuals and watch them for container replacements.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollection<IFWContainableVisualVM> ChildrenVisuals
    {
      get { return m_refChildrenVisuals; }
      protected set
      {
        IFWObservableCollection<IFWContainableVisualVM> refOldValue = m_refChildrenVisuals;
        if (m_refChildrenVisuals != value)
        {
          m_refChildrenVisuals = value;
          HandleChildrenVisualsChanged(refOldValue, m_refChildrenVisuals);
          NotifyPropertyChanged("ChildrenVisuals");
          RaiseChildrenVisualsChanged(refOldValue, m_refChildrenVisuals);
        }
      }
    }
    #endregion

    #region ChildrenVisualsChanged
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<IFWContainableVisualVM>> ChildrenVisualsChanged;

    protected void RaiseChildrenVisualsChanged(IFWObservableCollection<IFWContainableVisualVM> refOldValue, IFWObservableCollection<IFWContainableVisualVM> refNewValue)
    {
      var handler = ChildrenVisualsChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IFWContainableVisualVM>>(refOldValue, refNewValue));
    }
    #endregion

    #region IsCollectionViewControlSynchronized
    public bool IsCollectionViewControlSynchronized
    {
      get { return m_refIsCollectionViewControlSynchronized; }
      set
      {
        bool refOldValue = m_refIsCollectionViewControlSynchronized;
        if (ValidateIsCollectionViewControlSynchronizedChange(refOldValue, value))
        {
          m_refIsCollectionViewControlSynchronized = value;
          HandleIsCollectionViewControlSynchronizedChanged(refOldValue, m_refIsCollectionViewControlSynchronized);
          NotifyPropertyChanged("IsCollectionViewControlSynchronized");
          RaiseIsCollectionViewControlSynchronizedChanged(refOldValue, m_refIsCollectionViewControlSynchronized);
        }
      }
    }
    #endregion

    #region IsCollectionViewControlSynchronizedChanged
    public event IFWPropertyChangedEventHandler<bool> IsCollectionViewControlSynchronizedChanged;

    protected void RaiseIsCollectionViewControlSynchronizedChanged(bool refOldValue, bool refNewValue)
    {
      var handler = IsCollectionViewControlSynchronizedChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }
    #endregion

    #region CanUpdateRealizedItems [public]
    /// <summary>
    /// While false, UpdateAllRealizedItems returns without even clearing. Switching it back to true
    /// performs one full rebuild to catch up.
    /// </summary>
    public bool CanUpdateRealizedItems
    {
      get { return m_refCanUpdateRealizedItems; }
      set
      {
        bool refOldValue = m_refCanUpdateRealizedItems;
        if (ValidateCanUpdateRealizedItemsChange(refOldValue, value))
        {
          m_refCanUpdateRealizedItems = value;
          HandleCanUpdateRealizedItemsChanged(refOldValue, m_refCanUpdateRealizedItems);
          NotifyPropertyChanged("CanUpdateRealizedItems");
          RaiseCanUpdateRealizedItemsChanged(refOldValue, m_refCanUpdateRealizedItems);
        }
      }
    }
    #endregion

    #region CanUpdateRealizedItemsChanged
    public event IFWPropertyChangedEventHandler<bool> CanUpdateRealizedItemsChanged;

    protected void RaiseCanUpdateRealizedItemsChanged(bool refOldValue, bool refNewValue)
    {
      var handler = CanUpdateRealizedItemsChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }
    #endregion

    #region ForceRealizingItems
    /// <summary>
    /// Makes the collection ready to realize items even when it is not visible or not yet
    /// initialized by its view.
    /// </summary>
    public bool ForceRealizingItems
    {
      get { return m_refForceRealizingItems; }
      set
      {
        bool refOldValue = m_refForceRealizingItems;
        if (ValidateForceRealizingItemsChange(refOldValue, value))
        {
          m_refForceRealizingItems = value;
          HandleForceRealizingItemsChanged(refOldValue, m_refForceRealizingItems);
          NotifyPropertyChanged("ForceRealizingItems");
          RaiseForceRealizingItemsChanged(refOldValue, m_refForceRealizingItems);
        }
      }
    }
    #endregion

    #region ForceRealizingItemsChanged
    public event IFWPropertyChangedEventHandler<bool> ForceRealizingItemsChanged;

    protected void RaiseForceRealizingItemsChanged(bool refOldValue, bool refNewValue)
    {
      var handler = ForceRealizingItemsChanged;
      if (handler != null)
        handler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }
    #endregion

    #region OnRequestTemplateContextUpdating
    /// <summary>
    /// Fills the template context with this collection's container family and sets IsPropagating to
    /// false, so the request is handled at this level.
    /// </summary>
    protected void OnRequestTemplateContextUpdating(
      IFWTreeViewModel refSource,
      IFWRequestTemplateContextUpdatingEventArgs e
      )
    {
      UpdateTemplateContext(e.TemplateContext);
      e.IsPropagating = false;
    }
    #endregion

    #region View [public override]
    /// <summary>
    /// Exposes the collection view as the base View; UpdateState checks it for null to pick the
    /// uninitialized state.
    /// </summary>
    public override IFWAbstractViewVM View
    {
      get { return m_refCollectionView; }
    }
    #endregion

    #endregion

    #region Constructors
    /// <summary>
    /// The three lists are assigned through their setters so that the Handle methods attach the add
    /// and remove handlers. Providers starts empty, so no recount is needed yet.
    /// </summary>
    public IFWCollectionVM()
    {
      Providers = new IFWObservableCollection<IFWCollectionItemProviderVM>();
      RealizedItems = new IFWObservableCollection<IFWCollectionRealizedItemVM>();
      ChildrenVisuals = new IFWObservableCollection<IFWContainableVisualVM>();
      RequestTemplateContextUpdating += OnRequestTemplateContextUpdating;
    }
    #endregion

    #region Events handling
    
    /// <summary>
    /// Binds the new provider while its count notifications are suppressed. If ghosts are showing,
    /// the ghost visuals fade out on a worker task, and its continuation clears the ghost flags and
    /// schedules a full rebuild on the UI thread. Otherwise the count is recomputed and the
    /// provider's range is inserted into the window incrementally.
    /// </summary>
    protected void OnProviderAdded(object sender, IFWGenericEventArgs<object> e)
    {
      IFWCollectionItemProviderVM refProvider = (IFWCollectionItemProviderVM)e.Param;

      m_bIgnoreProviderItemCountChanged = true;

      HandleProviderAdded(refProvider);

      if (m_bIsUsingGhosts)
      {
        if (!m_bIsHidingGhost)
        {
          m_bIsHidingGhost = true;

          // Running HideGhosts on a task keeps its Thread.Sleep pauses off the calling thread;
          // only the rebuild is sent back to the UI thread.
          var task = Task.Factory.StartNew(HideGhosts);
          task.ContinueWith(task1 =>
          {
            m_bIsHidingGhost = false;
            m_bIsUsingGhosts = false;
            
            // With m_bIsUsingGhosts now false, the UpdateItemsCount inside this rebuild, when it
            // runs, counts the real providers instead of the ghosts.
            this.InvokeOnUIThread(new Action(UpdateAllRealizedItems), DispatcherPriority.Normal);
          });
        }
      }
      else
      {
        UpdateItemsCount();
        // Example: with providers of 4 and 3 items and a new 2-item provider placed between them,
        // repositioning starts it at 4, so items 4 and 5 are reported as added.
        UpdateRealizedItemWhenItemsAdded(refProvider.FirstItemPosition, refProvider.ProvidedItemsCount);
      }

      m_bIgnoreProviderItemCountChanged = false;

      if (!m_bIsUsingGhosts)
        RaiseItemsChanged();
    }


    /// <summary>
    /// The provider's start and count are read before HandleProviderRemoved unbinds and releases
    /// it, so the removed range is reported as it stood in the collection. When the last provider
    /// leaves outside of disposal, the window is rebuilt from scratch, and with a collection view
    /// set the count then comes from the ghosts.
    /// </summary>
    protected void OnProviderRemoved(object sender, IFWGenericEventArgs<object> e)
    {

      IFWCollectionItemProviderVM refProvider = (IFWCollectionItemProviderVM)e.Param;
      m_bIgnoreProviderItemCountChanged = true;

      long nFirstItemPosition = refProvider.FirstItemPosition;
      long nProvidedItemsCount = refProvider.ProvidedItemsCount;

      HandleProviderRemoved(refProvider);
      UpdateItemsCount();

      UpdateRealizedItemWhenItemsRemoved(nFirstItemPosition, nProvidedItemsCount);

      m_bIgnoreProviderItemCountChanged = false;

      RaiseItemsChanged();

      if (!m_bIsDisposing && Providers.Count == 0)
      {
        UpdateAllRealizedItems();
      }
    }

    /// <summary>
    /// Only visual providers get an incremental window edit here: a positive new count is treated
    /// as that many items added at the provider's start, and anything else as the old count
    /// removed. Data providers only update ItemsCount here; their exact ranges arrive through
    /// DataAdded and DataRemoved.
    /// </summary>
    protected void OnProviderItemsCountChanged(object sender, IFWPropertyChangedEventArgs<long> args)
    {
      if (m_bAreRealizedItemsClearing || m_bIgnoreProviderItemCountChanged)
      {
        return;
      }


      UpdateItemsCount();

      if (sender is IFWVisualCollectionItemProviderVM)
      {
        IFWVisualCollectionItemProviderVM refProvider = sender as IFWVisualCollectionItemProviderVM;
        if (args.NewValue > 0)
        {
          UpdateRealizedItemWhenItemsAdded(refProvider.FirstItemPosition, args.NewValue);
        }
        else
        {
          UpdateRealizedItemWhenItemsRemoved(refProvider.FirstItemPosition, args.OldValue);
        }
      }

      RaiseItemsChanged();
    }

    protected void OnDataSourceProviderDataAdded(object sender, IFWDataAddedEventArgs e)
    {
      IFWCollectionItemProviderVM refProvider = sender as IFWCollectionItemProviderVM;
      if (refProvider == null)
      {
        return;
      }

      // The provider-relative StartIndex becomes a collection index: a provider starting at 8 that
      // adds at its own index 2 yields 10.
      UpdateRealizedItemWhenItemsAdded(refProvider.FirstItemPosition + e.StartIndex, e.AddedItemsCount);
    }

    protected void OnDataSourceProviderDataRemoved(object sender, IFWDataRemovedEventArgs e)
    {
      IFWCollectionItemProviderVM refProvider = sender as IFWCollectionItemProviderVM;
      if (refProvider == null)
      {
        return;
      }

      UpdateRealizedItemWhenItemsRemoved(refProvider.FirstItemPosition + e.StartIndex, e.RemovedItemsCount);
    }

    /// <summary>
    /// A reset carries no range, so the count is recomputed and the whole window is rebuilt.
    /// </summary>
    protected void OnDataSourceProviderDataReset(object sender, IFWDataResetEventArgs e)
    {
      UpdateItemsCount();
      UpdateAllRealizedItems();
    }

    /// <summary>
    /// Moves registration from a visual provider's old visual to its new one, so the container and
    /// the reference follow the swap.
    /// </summary>
    protected void OnVisualProviderVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
    {
      if (args.OldValue != null)
      {
        UnregisterContainableVisual(args.OldValue);
      }

      if (args.NewValue != null)
      {
        RegisterContainableVisual(args.NewValue);
      }
    }

    /// <summary>
    /// The slot is referenced for as long as it stays in the list. Its visual, if present, gets a
    /// priority one step below the collection's and is published in ChildrenVisuals. The
    /// VisualChanged subscription catches a visual assigned later, when provider results arrive.
    /// </summary>
    protected void OnRealizedItemsItemAdded(object sender, IFWGenericEventArgs<object> e)
    {
      IFWCollectionRealizedItemVM refItem = e.Param as IFWCollectionRealizedItemVM;
      if (refItem == null)
      {
        return;
      }

      refItem.AddReference();

      if (refItem.Visual != null)
      {
        refItem.Visual.Priority = IFWDispatcherPriority.DecreasePriority(Priority);

        ChildrenVisuals.Add(refItem.Visual);
        RaiseChildVisualAdded(refItem.Visual);
      }

      refItem.VisualChanged += OnRealizedItemVisualChanged;
    }

    /// <summary>
    /// Undoes OnRealizedItemsItemAdded step by step in reverse order, releasing the slot's
    /// reference last.
    /// </summary>
    protected void OnRealizedItemsItemRemoved(object sender, IFWGenericEventArgs<object> e)
    {
      IFWCollectionRealizedItemVM refItem = e.Param as IFWCollectionRealizedItemVM;
      if (refItem == null)
      {
        return;
      }

      refItem.VisualChanged -= OnRealizedItemVisualChanged;

      if (refItem.Visual != null)
      {
        ChildrenVisuals.Remove(refItem.Visual);
        RaiseChildVisualRemoved(refItem.Visual);
      }

      refItem.RemoveReference();
    }

    /// <summary>
    /// Only visuals whose HasBeenGenerated is true are registered and given a container, but every
    /// added visual is watched for container changes.
    /// </summary>
    protected void OnChildrenVisualsItemAdded(object sender, IFWGenericEventArgs<object> e)
    {
      IFWContainableVisualVM refVisual = e.Param as IFWContainableVisualVM;
      if (refVisual == null)
      {
        return;
      }

      if (refVisual.HasBeenGenerated)
      {
        RegisterContainableVisual(refVisual);
      }

      refVisual.ContainerInterfaceChanged += OnChildVisualContainerInterfaceChanged;
    }

    /// <summary>
    /// Unregistration uses HasBeenGenerated as it is at removal time, mirroring the check made when
    /// the visual was added.
    /// </summary>
    protected void OnChildrenVisualsItemRemoved(object sender, IFWGenericEventArgs<object> e)
    {
      IFWContainableVisualVM refVisual = e.Param as IFWContainableVisualVM;
      if (refVisual == null)
      {
        return;
      }

      refVisual.ContainerInterfaceChanged -= OnChildVisualContainerInterfaceChanged;

      if (refVisual.HasBeenGenerated)
      {
        UnregisterContainableVisual(refVisual);
      }
    }

    // The child visual's desired container variation changed.
    protected void OnChildVisualDesiredContainerVariationChanged(object sender, IFWPropertyChangedEventArgs<Type> args)
    {
      // A new desired variation can map to different container interface infos, in which case
      // PrepareContainerForChildVisual replaces the visual's container.
      IFWContainableVisualVM refChildVisual = sender as IFWContainableVisualVM;
      PrepareContainerForChildVisual(refChildVisual);
    }

    protected void OnChildVisualContainerInterfaceChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
    {
      // Only a replacement counts: attaching a first container or detaching one does not request a
      // control update.
      if (args.OldValue != null && args.NewValue != null && args.OldValue != args.NewValue)
      {
        // The realized slot is found through the visual of the new container.
        IFWCollectionRealizedItemVM refItem = GetRealizedItemFromVisual(args.NewValue.Visual);
        if (refItem != null)
        {
          RaiseUpdateControlForItemRequested(refItem);
        }
      }
    }

    /// <summary>
    /// Keeps ChildrenVisuals in step when a slot's visual is assigned or swapped; this is how
    /// visuals delivered by OnProviderItemsRetrieved reach ChildrenVisuals.
    /// </summary>
    protected void OnRealizedItemVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
    {
      if (args.OldValue != null)
      {
        ChildrenVisuals.Remove(args.OldValue);
        RaiseChildVisualRemoved(args.OldValue);
      }

      if (args.NewValue != null)
      {
        args.NewValue.Priority = IFWDispatcherPriority.DecreasePriority(Priority);
        ChildrenVisuals.Add(args.NewValue);
        RaiseChildVisualAdded(args.NewValue);
      }
    }

    protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
    {
      base.HandleIsVisibleChanged(refOldValue, refNewValue);

      // Visibility affects readiness, but readiness is not recomputed while the window is being
      // cleared or a provider or view transition is in progress.
      if (m_bAreRealizedItemsClearing || m_bIgnoreProviderItemCountChanged)
      {
        return;
      }

      UpdateIsReadyForRealizingItemsFlag();
    }

    protected override void HandleIsTemporaryChanged(bool refOldValue, bool refNewValue)
    {
      base.HandleIsTemporaryChanged(refOldValue, refNewValue);

      // Providers follow the collection's IsTemporary; BindToCollectionItemProvider copies it to
      // providers added later.
      if (Providers != null)
      {
        foreach (IFWCollectionItemProviderVM refProvider in Providers)
        {
          refProvider.IsTemporary = refNewValue;
        }
      }
    }
    #endregion

    #region Commands implementation

    /// <summary>
    /// The ghost count only feeds ItemsCount while there are no providers, so changes are ignored
    /// otherwise.
    /// </summary>
    protected virtual void OnRequiredGhostsCountChanged(object sender, IFWPropertyChangedEventArgs<int> args)
    {
      if (Providers == null || Providers.Count == 0)
        UpdateItemsCount();
    }

    #endregion

    #region Methods

    // Synchronize the ChildrenContainers with the RealizedItems.
    protected virtual void UpdateTemplateContext(IFWTemplateContext refTemplateContext)
    {
      // Leaves the context untouched when there is no view or its infos are not
      // IFWCollectionViewInfos.
      if (CollectionView != null)
      {
        IFWCollectionViewInfos refCollectionViewInfos = CollectionView.Infos as IFWCollectionViewInfos;
        if (refCollectionViewInfos != null)
        {
          refTemplateContext.ContainerFamilyInfos = IFWContainerFamilyInfos.GetInfosForType(refCollectionViewInfos.ContainerFamilyType);
        }
      }
    }

    // Called when a collection items provider's request has been processed.
    protected void OnProviderItemsRetrieved(long nQueryId, IFWCollectionItemProviderVM refProvider, GetDataResults eResult, long nStartIndex,
      List<IFWContainableVisualVM> lstVisuals)
    {

      // A different query id, no pending request or a different provider marks this callback as
      // belonging to an outdated request, so it is dropped.
      if (nQueryId != m_nLastRequestForProviderVisualId || !m_bAreRealizedItemsUpdating || refProvider != m_refLastRequestedProvider)
      {
        return;
      }

      m_bAreRealizedItemsUpdating = false;
      m_refLastRequestedProvider = null;

      if (eResult == GetDataResults.eSuccess)
      {
        // Update realized items.
        for (int i = 0; i != lstVisuals.Count; i++)
        {
          // Each returned visual maps to a collection position, then to a slot. Example:
          // ItemsCount 10 and FirstRealizedItemIndex -3, so the slots hold 7, 8, 9, 0 and 1, and
          // the base becomes 7. Position 8 goes to slot 1. Position 0 is below 7, so the base
          // drops back to -3 and it goes to slot 3.
          long nItemPosition = refProvider.FirstItemPosition + nStartIndex + i;
          long nFirstItemIndex = FirstRealizedItemIndex;

          if (nFirstItemIndex < 0)
          {
            nFirstItemIndex = ItemsCount + FirstRealizedItemIndex;

            if (nItemPosition - nFirstItemIndex < 0)
            {
              nFirstItemIndex = nFirstItemIndex - ItemsCount;
            }
          }

          if ((int)(nItemPosition - nFirstItemIndex) < RealizedItems.Count)
          {
            IFWCollectionRealizedItemVM refRealizedItem = RealizedItems[(int)(nItemPosition - nFirstItemIndex)];

            // A slot that already has a visual is left alone and a warning is logged. An empty
            // slot stops loading, records its provider and takes the visual, which its
            // VisualChanged handler then adds to ChildrenVisuals.
            if (refRealizedItem.Visual == null)
            {
              refRealizedItem.IsLoading = false;
              refRealizedItem.Provider = refProvider;
              refRealizedItem.Visual = lstVisuals[i];
              refRealizedItem.Visual.Priority = IFWDispatcherPriority.DecreasePriority(Priority);
            }
            else
            {
              IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Invalid case : An assined RealizedItem should not be reaffected.", IFWLogPriority.Medium);
            }
          }
          else
          {
            IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Invalid case : couldn't find the realized item matching with the visual.", IFWLogPriority.Medium);
          }
        }

        // Update remaining realized items.
        StartItemsRealizingRequest();
      }
      else
      {
        // On failure no new request is started, so the remaining loading slots stay empty until a
        // later change starts one.
        m_bAreRealizedItemsUpdating = false;
        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Collection's request error !. Error: " + eResult + "; StartIndex:" + nStartIndex + ";", IFWLogPriority.Medium);
      }
    }
    #endregion

    #region Methods : Priority
    /// <summary>
    /// The new locator is pushed to every provider and also to the ghost provider and ghost source,
    /// which are not in Providers.
    /// </summary>
    protected override void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
    {
      base.HandleServicesLocatorChanged(refOldValue, refNewValue);

      foreach (var refProvider in Providers)
      {
        refProvider.ServicesLocator = refNewValue;
      }

      if (m_refGhostsProvider != null)
        m_refGhostsProvider.ServicesLocator = refNewValue;

      if (m_refGhostsSource != null)
        m_refGhostsSource.ServicesLocator = refNewValue;
    }
    #endregion

    #region Methods : BindingContext
    protected override void HandleBindingContextChanged(object refOldValue, object refNewValue)
    {
      base.HandleBindingContextChanged(refOldValue, refNewValue);

      if (Providers != null)
      {
        // The providers are copied first so the loop still works if setting a binding context
        // changes Providers.
        List<IFWCollectionItemProviderVM> lstProviders = new List<IFWCollectionItemProviderVM>(Providers);
        foreach (IFWCollectionItemProviderVM refProvider in lstProviders)
        {
          refProvider.SetInheritedBindingContext(refNewValue);
        }
      }
    }
    #endregion

    #region Methods : Handling
    
    /// <summary>
    /// Swaps the collection view in a fixed order. It detaches the old view and its ghost objects,
    /// clears the window and resets the view-related flags. It then attaches the new view with
    /// fresh ghost objects, re-prepares the containers of registered visuals, updates state and
    /// rebuilds. Provider count notifications are ignored throughout.
    /// </summary>
    protected virtual void HandleCollectionViewChanged(IFWCollectionViewVM refOldValue, IFWCollectionViewVM refNewValue)
    {
      m_bIgnoreProviderItemCountChanged = true;

      if (refOldValue != null)
      {
        refOldValue.RequiredGhostsCountChanged -= OnRequiredGhostsCountChanged;
        
        // The ghost provider was bound with HandleProviderAdded and is unbound the same way; it
        // was never in Providers.
        HandleProviderRemoved(m_refGhostsProvider);
        m_refGhostsSource.RemoveReference();
        m_refGhostsProvider = null;
        m_refGhostsSource = null;

        refOldValue.Collection = null;
        refOldValue.RemoveReference();
      }

      m_bAreRealizedItemsClearing = true;
      RealizedItems.Clear();
      m_bAreRealizedItemsClearing = false;

      // Updates are disabled around the flag resets so each readiness change they cause does not
      // rebuild on its own; re-enabling rebuilds once. That rebuild, and the one at the end, only
      // clear the list, because once all the flags are reset IsReadyForRealizingItems stays false
      // until HasBeenInitializedByView, ForceRealizingItems or IgnoreVirtualization is set again.
      CanUpdateRealizedItems = false;

      IgnoreVirtualization = false;
      ForceRealizingItems = false;
      HasBeenInitializedByView = false;
      IsCollectionViewControlSynchronized = false;

      CanUpdateRealizedItems = true;

      if (refNewValue != null)
      {
        // The view is referenced while it belongs to this collection and gets a back-reference
        // through its Collection property; both are undone when it is replaced.
        refNewValue.AddReference();
        refNewValue.Collection = this;
        refNewValue.RequiredGhostsCountChanged += OnRequiredGhostsCountChanged;

        // A fresh ghost source and provider are built for each view and sized from its
        // RequiredGhostsCount. The provider is bound like a real one but kept out of Providers, so
        // UpdateProvidersPositions ignores it.
        m_refGhostsSource = new IFWGhostItemsSourceVM
        {
          ServicesLocator = ServicesLocator,
          Count = refNewValue.RequiredGhostsCount,
        };
        m_refGhostsSource.AddReference();
        m_refGhostsProvider = new IFWDataSourceCollectionItemProviderVM()
        {
          DataSource = m_refGhostsSource
        };
        HandleProviderAdded(m_refGhostsProvider);

        // The cached infos drive PrepareContainerForChildVisual; they are null when the view's
        // infos are not IFWCollectionViewInfos.
        m_refCollectionViewInfos = refNewValue.Infos as IFWCollectionViewInfos;
      }
      else
      {
        m_refCollectionViewInfos = null;
      }

      // Registered visuals get containers from the new view's family. With no view,
      // m_refCollectionViewInfos is null and their current containers are kept.
      foreach (IFWContainableVisualVM refVisual in m_lstRegisteredVisuals)
      {
        PrepareContainerForChildVisual(refVisual);
      }

      UpdateState();

      UpdateAllRealizedItems();

      m_bIgnoreProviderItemCountChanged = false;
    }

    /// <summary>
    /// The old list is cleared while its ItemRemoved handler is still attached, so each old
    /// provider passes through OnProviderRemoved and is unbound and released before the
    /// subscriptions are dropped.
    /// </summary>
    protected void HandleProvidersChanged(IFWObservableCollection<IFWCollectionItemProviderVM> refOldValue, IFWObservableCollection<IFWCollectionItemProviderVM> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.Clear();
        refOldValue.ItemAdded -= OnProviderAdded;
        refOldValue.ItemRemoved -= OnProviderRemoved;
      }

      if (refNewValue != null)
      {
        foreach (IFWCollectionItemProviderVM refProvider in refNewValue)
        {
          HandleProviderAdded(refProvider);
        }

        refNewValue.ItemAdded += OnProviderAdded;
        refNewValue.ItemRemoved += OnProviderRemoved;
      }
    }

    /// <summary>
    /// Gives the provider the collection's services locator, event bindings, a reference and the
    /// inherited binding context, then lays out the start positions of all providers again.
    /// </summary>
    protected void HandleProviderAdded(IFWCollectionItemProviderVM refProvider)
    {
      refProvider.ServicesLocator = ServicesLocator;
      BindToCollectionItemProvider(refProvider);
      refProvider.AddReference();
      refProvider.SetInheritedBindingContext(BindingContext);

      UpdateProvidersPositions();
    }

    /// <summary>
    /// Counterpart of HandleProviderAdded. The start positions of the remaining providers are
    /// recomputed so they close the gap.
    /// </summary>
    protected void HandleProviderRemoved(IFWCollectionItemProviderVM refProvider)
    {
      UnbindFromCollectionItemProvider(refProvider);
      refProvider.SetInheritedBindingContext(BindingContext);
      refProvider.RemoveReference();

      UpdateProvidersPositions();
    }

    /// <summary>
    /// Shifts the window without rebuilding it when the old and new windows overlap. Scrolling back
    /// inserts slots at the front; scrolling forward appends slots at the end and drops slots from
    /// the front. Any other move, including a jump with no overlap, rebuilds everything. It only
    /// acts with a view, a size limit and readiness.
    /// </summary>
    protected virtual void HandleFirstRealizedItemIndexChanged(long refOldValue, long refNewValue)
    {
      if (CollectionView == null)
      {
        return;
      }

      if (MaxRealizedItemsCount == -1 || !IsReadyForRealizingItems)
      {
        return;
      }

      // When a move crosses the wrap boundary, the negative value is converted to its positive
      // equivalent so both values are compared on one scale. Example: ItemsCount 10, old -2, new 5
      // and size 3; since 5 > -2 + 3, old becomes 8.
      if (refOldValue < 0 && refNewValue > refOldValue + MaxRealizedItemsCount)
      {
        refOldValue = ItemsCount + refOldValue;
      }
      else if (refNewValue < 0 && refOldValue > refNewValue + MaxRealizedItemsCount)
      {
        refNewValue = ItemsCount + refNewValue;
      }

      // Add items
      //
      // 0 1 2 3 4 5 6 7
      //         s---e

      if (refNewValue + MaxRealizedItemsCount > refOldValue && refNewValue < refOldValue)
      {
        // Example: old 4, new 2 and size 3. Slots for items 2 and 3 are inserted at the front, and
        // each insertion drops the last slot once the list exceeds 3.
        for (long i = 0; i < refOldValue - refNewValue; i++)
        {
          long nItemIndex = refNewValue + i;
          if (nItemIndex < ItemsCount)
          {
            IFWCollectionRealizedItemVM refItem = new IFWCollectionRealizedItemVM();
            RealizedItems.Insert(0, refItem);

            if (MaxRealizedItemsCount != -1 && RealizedItems.Count > 0 && MaxRealizedItemsCount < RealizedItems.Count)
            {
              RealizedItems.RemoveAt((int)MaxRealizedItemsCount);
            }
          }
        }

        // Positions are renumbered from the new start, and then the new empty slots are requested.
        long nFirstRealizedItemIndex = FirstRealizedItemIndex;

        foreach (IFWCollectionRealizedItemVM refRealizedItem in RealizedItems)
        {
          refRealizedItem.Position = nFirstRealizedItemIndex;
          nFirstRealizedItemIndex++;
        }

        StartItemsRealizingRequest();
      }

      // Remove some items and add others.
      //
      // 0 1 2 3 4 5 6 7
      // s---e
      // s-------e
      
      else if (refOldValue < refNewValue && refOldValue + MaxRealizedItemsCount > refNewValue)
      {
        // Example: ItemsCount 10, old 0, new 2 and five slots. Items 5 and 6 are appended and the
        // two front slots are removed, leaving positions 2 to 6. An index past the end is not
        // appended, but a front slot is still removed, so the window shrinks near the end.
        for (long i = 0; i < refNewValue - refOldValue; i++)
        {
          IFWCollectionRealizedItemVM refItem = new IFWCollectionRealizedItemVM();
          long nItemIndex = refOldValue + RealizedItems.Count + i;

          // For a wrapping window, the appended index is reduced modulo ItemsCount before the
          // bound check. The reduction is skipped when ItemsCount is 0.
          if (FirstRealizedItemIndex < 0 && ItemsCount != 0)
          {
            nItemIndex = nItemIndex % ItemsCount + FirstRealizedItemIndex;
          }
          if (nItemIndex < ItemsCount)
          {
            RealizedItems.Add(refItem);
          }

          if (RealizedItems.Count > 0)
          {
            RealizedItems.RemoveAt(0);
          }
        }

        long nFirstRealizedItemIndex = FirstRealizedItemIndex;

        foreach (IFWCollectionRealizedItemVM refRealizedItem in RealizedItems)
        {
          refRealizedItem.Position = nFirstRealizedItemIndex;
          nFirstRealizedItemIndex++;
        }

        StartItemsRealizingRequest();
      }

      // Reset all realized items;
      else
      {
        UpdateAllRealizedItems();
      }
    }

    /// <summary>
    /// Resizes the window in place when both the old and new sizes are limited; switching to or
    /// from unlimited rebuilds it. Shrinking trims slots from the end without a new request.
    /// Growing appends slots after the last one and requests them.
    /// </summary>
    protected virtual void HandleMaxRealizedItemsCountChanged(long refOldValue, long refNewValue)
    {
      if (CollectionView == null || !IsReadyForRealizingItems)
      {
        return;
      }

      if (refOldValue != -1 && refNewValue != -1)
      {
        // Remove items.
        if (refNewValue < refOldValue)
        {
          // Each pass removes the slot at index refNewValue: from 5 slots and a new size of 3, two
          // passes each remove index 3, leaving 3 slots.
          for (int i = 0; i < refOldValue - refNewValue; i++)
          {
            if (RealizedItems.Count > 0)
            {
              if (refNewValue < RealizedItems.Count)
              {
                RealizedItems.RemoveAt((int)refNewValue);
              }
            }
          }
        }
        // Add items.
        else if (refNewValue > refOldValue)
        {
          for (long i = refOldValue; i < refNewValue; i++)
          {
            long nItemPosition = FirstRealizedItemIndex + i;
            // For a non-negative start the bound is ItemsCount, so no slot passes the last item.
            // For a negative start the bound is ItemsCount + FirstRealizedItemIndex, which limits
            // the window to ItemsCount slots. Example: start 2, size growing from 3 to 5, 6 items:
            // position 5 is added and position 6 is not.
            if (nItemPosition < Math.Min(ItemsCount + FirstRealizedItemIndex, ItemsCount))
            {
              IFWCollectionRealizedItemVM refItem = new IFWCollectionRealizedItemVM();
              refItem.Position = nItemPosition;
              RealizedItems.Add(refItem);

            }
          }

          StartItemsRealizingRequest();
        }
      }
      else
      {
        UpdateAllRealizedItems();
      }
    }

    /// <summary>
    /// Moves the add and remove handlers from the old list to the new one, so only the current list
    /// publishes visuals and holds slot references.
    /// </summary>
    protected virtual void HandleRealizedItemsChanged(IFWObservableCollection<IFWCollectionRealizedItemVM> refOldValue, IFWObservableCollection<IFWCollectionRealizedItemVM> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnRealizedItemsItemAdded;
        refOldValue.ItemRemoved -= OnRealizedItemsItemRemoved;
      }

      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnRealizedItemsItemAdded;
        refNewValue.ItemRemoved += OnRealizedItemsItemRemoved;
      }
    }

    /// <summary>
    /// Moves the add and remove handlers to the new list, so only visuals in the current list are
    /// registered and watched.
    /// </summary>
    protected virtual void HandleChildrenVisualsChanged(IFWObservableCollection<IFWContainableVisualVM> refOldValue, IFWObservableCollection<IFWContainableVisualVM> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnChildrenVisualsItemAdded;
        refOldValue.ItemRemoved -= OnChildrenVisualsItemRemoved;
      }

      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnChildrenVisualsItemAdded;
        refNewValue.ItemRemoved += OnChildrenVisualsItemRemoved;
      }
    }

    protected virtual void HandleHasBeenInitializedByViewChanged(bool refOldValue, bool refNewValue)
    {
      UpdateIsReadyForRealizingItemsFlag();
    }

    /// <summary>
    /// A change is refused while RealizedItems is being cleared, so clearing cannot alter the
    /// initialization state.
    /// </summary>
    protected virtual bool ValidateHasBeenInitializedByViewChange(bool refOldValue, bool refRequestedValue)
    {
      if (m_bAreRealizedItemsClearing)
      {
        return false;
      }

      return refOldValue != refRequestedValue;
    }

    protected virtual bool ValidateIsReadyForRealizingItemsChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// Becoming ready builds and requests the window. Becoming unready clears it, because
    /// UpdateAllRealizedItems clears the list before it checks readiness.
    /// </summary>
    protected virtual void HandleIsReadyForRealizingItemsChanged(bool refOldValue, bool refNewValue)
    {
      UpdateAllRealizedItems();
    }

    protected virtual void HandleIgnoreVirtualizationChanged(bool refOldValue, bool refNewValue)
    {
      UpdateIsReadyForRealizingItemsFlag();
    }

    protected virtual bool ValidateIgnoreVirtualizationChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    protected virtual bool ValidateIsCollectionViewControlSynchronizedChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// ChildrenVisuals is copied before the loop so the enumeration survives any list change a
    /// container makes when its flag is set. Children added after a change are not updated by it.
    /// </summary>
    protected virtual void HandleIsCollectionViewControlSynchronizedChanged(bool refOldValue, bool refNewValue)
    {
      if (ChildrenVisuals != null)
      {
        List<IFWContainableVisualVM> lstVisuals = ChildrenVisuals.ToList();
        foreach (IFWContainableVisualVM refVisual in lstVisuals)
        {
          IIFWSynchronizedContainer refContainer = refVisual.ContainerInterface as IIFWSynchronizedContainer;
          if (refContainer != null)
          {
            refContainer.IsContainerControlSynchronized = refNewValue;
          }
        }
      }
    }

    protected virtual bool ValidateCanUpdateRealizedItemsChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    /// <summary>
    /// Only re-enabling rebuilds; disabling leaves the current window as it is.
    /// </summary>
    protected virtual void HandleCanUpdateRealizedItemsChanged(bool refOldValue, bool refNewValue)
    {
      if (refNewValue)
      {
        UpdateAllRealizedItems();
      }
    }

    protected virtual bool ValidateForceRealizingItemsChange(bool refOldValue, bool refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    protected virtual void HandleForceRealizingItemsChanged(bool refOldValue, bool refNewValue)
    {
      UpdateIsReadyForRealizingItemsFlag();
    }

    // Updates the positions of all providers.
    protected void UpdateProvidersPositions()
    {
      // Providers sit end to end in list order: counts 3, 5 and 2 give start positions 0, 3 and 8.
      long nCurrentPosition = 0;
      foreach (IFWCollectionItemProviderVM refProvider in Providers)
      {
        refProvider.FirstItemPosition = nCurrentPosition;
        nCurrentPosition += refProvider.ProvidedItemsCount;
      }
    }  

    // Updates the realized items when items are added.
    // The purpose of this method is to avoid recreation of all containers when it's not necessary.
    protected void UpdateRealizedItemWhenItemsAdded(long nAddedItemRangeStart, long nAddedItemRangeCount)
    {
      // Takes a collection-wide start and count. OnProviderAdded and OnProviderItemsCountChanged
      // call it after UpdateItemsCount, so ItemsCount already includes the new items. It inserts
      // slots only where the added range falls inside the window, then renumbers them and requests
      // them; items added past the window leave it untouched.
      if (CollectionView == null)
      {
        return;
      }

      if (!IsReadyForRealizingItems)
      {
        return;
      }

      try
      {
        bool bIsExactFirstItemIndex = false;
        // Real index of the first slot and the end of the window. An unlimited window starts at 0
        // and runs to long.MaxValue. A negative start is mapped forward: ItemsCount 10 and start
        // -9 give 1.
        long nFirstItemIndex = MaxRealizedItemsCount == -1 ? 0 : FirstRealizedItemIndex >= 0 ? FirstRealizedItemIndex : ItemsCount + FirstRealizedItemIndex;
        long nLastItemIndex = MaxRealizedItemsCount == -1 ? long.MaxValue : FirstRealizedItemIndex + MaxRealizedItemsCount;

        // Add items in start of realized items.
        // 
        // NumOfElements = 10, FirstRealizedItemIndex = 0, MaximumRealizedItemsCount = 5 -> RealizedItems = items {0,1,2,3,4}. (case N°1)
        // NumOfElements = 10, FirstRealizedItemIndex = -9, MaximumRealizedItemsCount = 5 -> RealizedItems = items {1,2,3,4,5}. (case N°2)
        //
        // In case N°1, if 1 item is added, RealizedItems will be : {*,0,1,2,3,4}.
        // In case N°2, if item N°1 is added, RealizedItems will be : {*,2,3,4,5}.

        if (nAddedItemRangeStart <= nLastItemIndex && nFirstItemIndex < ItemsCount) // RealizedItems.Count != 0 and ItemsCount != 0
        {
          bIsExactFirstItemIndex = true;
          // Example: start 2, size 3, ItemsCount 12, two items added at 3. The insertion point is
          // slot 1 and at most 3 - 1 = 2 slots fit, so the window ends as the old item 2 followed
          // by two new slots, renumbered 2, 3 and 4.
          long nPosition = Math.Max(0, nAddedItemRangeStart - nFirstItemIndex);
          long nAddedItemsCount = nAddedItemRangeCount;

          // If we have to update realized item if we POTENTIALLY see items added.
          // Ex.: The realized item range is [-1, 3] and we add 2 items at position 6 (max visible position is 4).
          //      The realized items visible on the view don't change, so we don't need to update them.
          if (FirstRealizedItemIndex < 0)
          {
            // For a wrapping window the insertion slot is the distance from the negative start,
            // capped at the list length. When the added range pushes items past the wrapped end,
            // the count below turns negative; that many slots are dropped from the front, and the
            // insertion point moves back with them.
            nPosition = Math.Min(RealizedItems.Count, (int)(nAddedItemRangeStart - FirstRealizedItemIndex));

            int nCountAfterRealizedItemsCount = (int)ItemsCount - ((int)nAddedItemRangeStart + (int)nAddedItemRangeCount) + (int)FirstRealizedItemIndex;
            for (int i = nCountAfterRealizedItemsCount; i < 0; i++)
            {
              if (RealizedItems.Count > 0)
              {
                nPosition--;
                RealizedItems.RemoveAt(0);
              }
            }
          }

          if (nPosition < 0)
          {
            nPosition = 0;
          }

          if (MaxRealizedItemsCount != -1)
          {
            nAddedItemsCount = Math.Min(nAddedItemsCount, MaxRealizedItemsCount - nPosition);
          }

          for (long i = 0; i < nAddedItemsCount; i++)
          {
            if (FirstRealizedItemIndex + i < ItemsCount)
            {
              IFWCollectionRealizedItemVM refItem = new IFWCollectionRealizedItemVM();
              RealizedItems.Insert((int)nPosition, refItem);

              if (MaxRealizedItemsCount != -1 && RealizedItems.Count > 0 && MaxRealizedItemsCount < RealizedItems.Count)
              {
                RealizedItems.RemoveAt((int)MaxRealizedItemsCount);
              }
            }
          }
        }

        // FirstRealizedItemIndex is negative, and nAddedItemRangeStart can point to an item that will be realized.
        if (FirstRealizedItemIndex < 0 && nAddedItemRangeStart + FirstRealizedItemIndex + nAddedItemRangeCount >= FirstRealizedItemIndex + ItemsCount - 1)
        {
          // FirstRealizedItemIndex appears on both sides of the test above, so the test reduces to
          // range start + count >= ItemsCount - 1: the added items reach the end of the
          // collection, which a wrapping window shows first. -FirstRealizedItemIndex slots are
          // inserted at the mapped slot. Each time, a front slot with a negative position is
          // dropped, and a non-negative last slot is trimmed when the list exceeds
          // MaxRealizedItemsCount or ItemsCount.
          bIsExactFirstItemIndex = true;
          int nTempPosition = (int)FirstRealizedItemIndex;
          long nPosition = CollectionIndexToRealizedItemIndex(nAddedItemRangeStart + nAddedItemRangeCount + FirstRealizedItemIndex);

          // A mapped slot beyond the end of the list falls back to the front.
          if (nPosition > RealizedItems.Count)
          {
            nPosition = 0;
          }

          for (int i = nTempPosition; i < 0; i++)
          {
            if (RealizedItems.Count > 0 && RealizedItems[0].Position < 0)
            {
              RealizedItems.RemoveAt(0);
            }

            RealizedItems.Insert((int)nPosition, new IFWCollectionRealizedItemVM());

            // Remove surplus.
            if (RealizedItems.Count > MaxRealizedItemsCount || RealizedItems.Count > ItemsCount)
            {
              if (RealizedItems[RealizedItems.Count - 1].Position >= 0)
              {
                RealizedItems.RemoveAt(RealizedItems.Count - 1);
              }
            }
          }
        }

        // Renumbering and the request happen only when one of the two blocks above ran.
        if (bIsExactFirstItemIndex)
        {
          long nFirstRealizedItemIndex = FirstRealizedItemIndex;
          foreach (IFWCollectionRealizedItemVM refRealizedItem in RealizedItems)
          {
            refRealizedItem.Position = nFirstRealizedItemIndex;
            nFirstRealizedItemIndex++;
          }

          StartItemsRealizingRequest();
        }
      }
      catch (Exception)
      {
        // Any exception during the incremental edit falls back to a full rebuild, which recreates
        // the window from scratch.
        UpdateAllRealizedItems();
      }
    }

    // Updates the realized items when items are removed.
    protected void UpdateRealizedItemWhenItemsRemoved(long nGlobalRemovedItemRangeStart, long nGlobalRemovedItemRangeCount)
    {
      // Takes a collection-wide removed range. It removes the slots that held removed items, and
      // while the window still fits inside the collection it appends slots at the end to keep the
      // window full. A request is made only when slots were appended.
      if (CollectionView == null)
      {
        return;
      }

      if (!IsReadyForRealizingItems)
      {
        return;
      }
      try
      {
        bool bIsPositionsChanged = false;
        long nItemPositionDecreasingsCount = 0;

        long nRemovedItemRangeStart = nGlobalRemovedItemRangeStart;
        long nRemovedItemRangeEnd = nGlobalRemovedItemRangeStart + nGlobalRemovedItemRangeCount - 1;

        long nLastItemIndex = MaxRealizedItemsCount == -1 ? long.MaxValue : FirstRealizedItemIndex + MaxRealizedItemsCount;

        // Remove items from start of realized items.

        if (nRemovedItemRangeStart <= nLastItemIndex || nRemovedItemRangeEnd <= nLastItemIndex)
        {
          bIsPositionsChanged = true;
          // Example: start 0, size 5, ItemsCount now 8, two items removed at 1. Slot 1 is removed
          // twice, and after each removal a slot is appended, since 0 + 5 <= 8 and the list is
          // short of 5. The slots that held items 0, 3 and 4 are renumbered 0 to 2, and the new
          // slots at 3 and 4 are requested.
          long nPosition = Math.Max(0, nGlobalRemovedItemRangeStart - FirstRealizedItemIndex);
          long nRemovedItemsCount = nGlobalRemovedItemRangeCount;

          if (nPosition <= ItemsCount)
          {
            // If the count of removed items is bigger than the max count of realized items,
            // only the max count of realized items will be removed.
            // Ex. : maxCount = 5, count = 10 => count = 5.
            if (MaxRealizedItemsCount != -1)
            {
              nRemovedItemsCount = Math.Min(nRemovedItemsCount, MaxRealizedItemsCount);
            }

            for (long i = 0; i < nRemovedItemsCount; i++)
            {
              if (RealizedItems.Count > 0 && nPosition < RealizedItems.Count)
              {
                RealizedItems.RemoveAt((int)nPosition);
              }

              if (MaxRealizedItemsCount != -1 && FirstRealizedItemIndex + MaxRealizedItemsCount <= ItemsCount
                && RealizedItems.Count < ItemsCount && RealizedItems.Count < MaxRealizedItemsCount
                )
              {
                IFWCollectionRealizedItemVM refNewItem = new IFWCollectionRealizedItemVM();
                RealizedItems.Add(refNewItem);

                nItemPositionDecreasingsCount++;
              }
            }
          }
        }

        // Remove item from end of realized items if it was not removed by previous code-block.
        if (FirstRealizedItemIndex < 0 && nRemovedItemRangeEnd >= ItemsCount + FirstRealizedItemIndex)
        {
          // Handles a removed range that reaches the wrapped tail of a wrapping window, whose
          // front slots show the end of the collection. A negative count here means that many
          // front slots lost their items and are dropped. Trailing slots are then trimmed by their
          // mapped index, and one slot may be inserted at the front when the window still fits.
          int nCountAfterRealizedItemsCount = (int)(ItemsCount - nRemovedItemRangeEnd + FirstRealizedItemIndex);
          for (int i = nCountAfterRealizedItemsCount; i < 0; i++)
          {
            if (RealizedItems.Count > 0)
            {
              bIsPositionsChanged = true;
              RealizedItems.RemoveAt(0);
            }
          }

          // When some items will be added at the end
          for (int i = nCountAfterRealizedItemsCount; i < 0; i++)
          {
            if (RealizedItems.Count > 1 && CollectionIndexToRealizedItemIndex(RealizedItems[RealizedItems.Count - 1].Position) + FirstRealizedItemIndex <= 0)
            {
              RealizedItems.RemoveAt(RealizedItems.Count - 1);
            }
          }

          if (MaxRealizedItemsCount != -1 && FirstRealizedItemIndex + MaxRealizedItemsCount <= ItemsCount
            && RealizedItems.Count < ItemsCount && RealizedItems.Count < MaxRealizedItemsCount)
          {
            bIsPositionsChanged = true;

            IFWCollectionRealizedItemVM refNewItem = new IFWCollectionRealizedItemVM();
            RealizedItems.Insert(0, refNewItem);

            nItemPositionDecreasingsCount++;
          }
        }

        if (bIsPositionsChanged)
        {
          long nFirstRealizedItemIndex = FirstRealizedItemIndex;
          foreach (IFWCollectionRealizedItemVM refRealizedItem in RealizedItems)
          {
            refRealizedItem.Position = nFirstRealizedItemIndex;
            nFirstRealizedItemIndex++;
          }

          // Slots that only moved keep their visuals, so a request is made only when new slots
          // were added.
          if (nItemPositionDecreasingsCount != 0)
          {
            StartItemsRealizingRequest();
          }
        }
      }
      catch (Exception)
      {
        // Same fallback to a full rebuild as in UpdateRealizedItemWhenItemsAdded.
        UpdateAllRealizedItems();
      }
    }

    private long CollectionIndexToRealizedItemIndex(long index)
    {
      // Maps a collection index to a slot index for a wrapping window. With ItemsCount 10 and
      // start -3, index 8 gives 11, which is reduced to 1, and index 0 gives 3. At most one
      // ItemsCount is subtracted.
      long result = index - FirstRealizedItemIndex;

      if (result >= ItemsCount)
      {
        result -= ItemsCount;
      }

      return result;
    }

    // Updates all realized items.
    // Ex.: When the view is modified.
    protected void UpdateAllRealizedItems()
    {
      // Rebuilds the window from scratch. It does nothing while updates are disabled. Otherwise it
      // always clears the list under the clearing flag, and stops there when the collection is not
      // ready or has no view.
      if (!CanUpdateRealizedItems)
      {
        return;
      }

      m_bAreRealizedItemsClearing = true;
      RealizedItems.Clear();
      m_bAreRealizedItemsClearing = false;

      if (!IsReadyForRealizingItems)
      {
        return;
      }

      if (CollectionView != null)
      {
        UpdateItemsCount();

        long nItemsCountInRealizedItemsArea = ItemsCount;
        if (MaxRealizedItemsCount != -1)
        {
          // The window length is the smallest of the size limit, the number of items from the
          // start to the end, and ItemsCount. With 10 items and size 5, start 7 gives 3 slots, 7
          // to 9, and start -3 gives 5 slots, positions -3 to 1. An unknown count of -1 creates no
          // slots.
          nItemsCountInRealizedItemsArea = Math.Min(Math.Min(MaxRealizedItemsCount, ItemsCount - FirstRealizedItemIndex), ItemsCount);
        }

        for (int i = 0; i < nItemsCountInRealizedItemsArea; i++)
        {
          IFWCollectionRealizedItemVM refItem = new IFWCollectionRealizedItemVM
          {
            Position = i + FirstRealizedItemIndex
          };
          RealizedItems.Add(refItem);
        }

        // Update remaining realized item
        StartItemsRealizingRequest();
      }
    }

    // Bind to a collection items provider.
    protected void BindToCollectionItemProvider(IFWCollectionItemProviderVM refProvider)
    {
      // Wires the collection to the provider's notifications. Every provider reports count
      // changes. Data providers, the ghost provider included, also report added, removed and reset
      // ranges. A visual provider's current visual is registered, and later swaps of that visual
      // are followed.
      refProvider.IsTemporary = IsTemporary;

      // Subscribe to ProvidedItemsCountChanged.
      refProvider.ProvidedItemsCountChanged += OnProviderItemsCountChanged;


      if (refProvider is IFWDataCollectionItemProviderVM)
      {
        IFWDataCollectionItemProviderVM refSourceProvider = refProvider as IFWDataCollectionItemProviderVM;

        // Subscribe to DataAdded, DataRemoved and DataReset.
        refSourceProvider.DataAdded += OnDataSourceProviderDataAdded;
        refSourceProvider.DataRemoved += OnDataSourceProviderDataRemoved;
        refSourceProvider.DataReset += OnDataSourceProviderDataReset;
      }
      else if (refProvider is IFWVisualCollectionItemProviderVM)
      {
        IFWVisualCollectionItemProviderVM refVisualProvider = refProvider as IFWVisualCollectionItemProviderVM;

        // Subscribe to VisualChanged.
        refVisualProvider.VisualChanged += OnVisualProviderVisualChanged;

        if (refVisualProvider.Visual != null)
        {
          RegisterContainableVisual(refVisualProvider.Visual);
        }
      }
    }

    // Unbind from a collection items provider.
    protected void UnbindFromCollectionItemProvider(IFWCollectionItemProviderVM refProvider)
    {
      // A null provider is ignored. Otherwise this mirrors BindToCollectionItemProvider, including
      // unregistering a visual provider's current visual.
      if (refProvider == null)
      {
        return;
      }

      // Unsubscribe to ProvidedItemsCountChanged.
      refProvider.ProvidedItemsCountChanged -= OnProviderItemsCountChanged;

      if (refProvider is IFWDataCollectionItemProviderVM)
      {
        IFWDataCollectionItemProviderVM refSourceProvider = refProvider as IFWDataCollectionItemProviderVM;

        // Unsubscribe to DataAdded, DataRemoved and DataReset.
        refSourceProvider.DataAdded -= OnDataSourceProviderDataAdded;
        refSourceProvider.DataRemoved -= OnDataSourceProviderDataRemoved;
        refSourceProvider.DataReset -= OnDataSourceProviderDataReset;
      }
      else if (refProvider is IFWVisualCollectionItemProviderVM)
      {
        IFWVisualCollectionItemProviderVM refVisualProvider = refProvider as IFWVisualCollectionItemProviderVM;

        // Unsubscribe to VisualChanged.
        refVisualProvider.VisualChanged -= OnVisualProviderVisualChanged;

        if (refVisualProvider.Visual != null)
        {
          UnregisterContainableVisual(refVisualProvider.Visual);
        }
      }
    }

    // Registers a containable visual.
    protected void RegisterContainableVisual(IFWContainableVisualVM refVisual)
    {
      // Registration holds a reference on the visual and gives it a container for the current
      // view. It also follows the visual's desired variation and records the visual so a later
      // view change can prepare it again.
      refVisual.AddReference();
      PrepareContainerForChildVisual(refVisual);

      refVisual.DesiredContainerVariationChanged += OnChildVisualDesiredContainerVariationChanged;

      m_lstRegisteredVisuals.Add(refVisual);
    }

    // Unregisters a containable visual.
    protected void UnregisterContainableVisual(IFWContainableVisualVM refVisual)
    {
      // Removes one recorded entry, detaches the container by setting ContainerInterface to null
      // and releases the reference taken at registration.
      m_lstRegisteredVisuals.Remove(refVisual);
      refVisual.DesiredContainerVariationChanged -= OnChildVisualDesiredContainerVariationChanged;

      refVisual.ContainerInterface = null;

      refVisual.RemoveReference();
    }

    // Computes the current items count.
    protected void UpdateItemsCount()
    {
      // Counts from the providers unless ghosts are active or there are none. A provider reporting
      // -1 makes the total -1 and the remaining providers are skipped, so counts 4, -1 and 3 give
      // -1. While ghosts are active the ghost count is kept even after providers arrive. In the
      // ghost branch the flag is set again only if the view asks for at least one ghost, and the
      // ghost source is resized to match; without a view the count is 0.
      long nItemsCount = 0;
      if (!m_bIsUsingGhosts && Providers.Count > 0)
      {
        foreach (IFWCollectionItemProviderVM refProvider in Providers)
        {
          if (nItemsCount == -1)
          {
            continue;
          }

          long nProvidedItemsCount = refProvider.ProvidedItemsCount;
          if (nProvidedItemsCount != -1)
          {
            nItemsCount += nProvidedItemsCount;
          }
          else
          {
            nItemsCount = -1;
          }
        }
      }
      else
      {
        m_bIsUsingGhosts = false;

        if (!m_bIsDisposing && CollectionView != null && m_refGhostsSource != null)
        {
          nItemsCount = CollectionView.RequiredGhostsCount;
          m_bIsUsingGhosts = nItemsCount > 0;
          m_refGhostsSource.Count = nItemsCount;
        }
      }

      ItemsCount = nItemsCount;
      UpdateProvidersPositions();
    }

    // Starts a requests for items realizing.
    protected void StartItemsRealizingRequest()
    {
      // Requests visuals one run at a time, the run being the first contiguous stretch of slots
      // still loading, and cancels any pending request first. A run starting before 0 is shifted
      // by ItemsCount and cut at the end of the collection. With 10 items and slots -3 to 1 all
      // loading, items 7 to 9 are requested, and the next call from the callback requests items 0
      // and 1.
      if (!IsReadyForRealizingItems)
      {
        return;
      }

      if (m_bAreRealizedItemsUpdating && m_refLastRequestedProvider != null)
      {
        m_refLastRequestedProvider.CancelRequest(m_nLastRequestForProviderVisualId);
      }

      bool bGetItemsRequestFound = false;
      long nGetItemsRequestFirstItemPosition = 0;
      long nGetItemsRequestItemsCount = 0;

      foreach (IFWCollectionRealizedItemVM refItem in RealizedItems)
      {
        if (refItem.IsLoading)
        {
          if (!bGetItemsRequestFound)
          {
            bGetItemsRequestFound = true;
            nGetItemsRequestFirstItemPosition = refItem.Position;
          }

          nGetItemsRequestItemsCount++;
        }
        else if (bGetItemsRequestFound)
        {
          break;
        }
      }

      if (bGetItemsRequestFound)
      {
        if (nGetItemsRequestFirstItemPosition < 0)
        {
          nGetItemsRequestFirstItemPosition += ItemsCount;
          nGetItemsRequestItemsCount = Math.Min(nGetItemsRequestItemsCount, ItemsCount - nGetItemsRequestFirstItemPosition);
        }

        IFWCollectionItemProviderVM refProvider = GetProviderForItemPosition(nGetItemsRequestFirstItemPosition);
        if (refProvider == null)
        {
          return;
        }

        // GetItems takes an index relative to the provider. The query id is incremented before the
        // call so the callback can be matched to this request.
        long nProviderRelativePosition = nGetItemsRequestFirstItemPosition - refProvider.FirstItemPosition;

        m_bAreRealizedItemsUpdating = true;
        m_refLastRequestedProvider = refProvider;
        refProvider.GetItems(++m_nLastRequestForProviderVisualId, nProviderRelativePosition, nGetItemsRequestItemsCount, OnProviderItemsRetrieved);
      }
      else
      {
        // Nothing is left to load, so the pending-request state is cleared.
        m_bAreRealizedItemsUpdating = false;
        m_refLastRequestedProvider = null;
      }
    }

    // Gets the collection items provider in charge to provide an item at a given position.
    protected IFWCollectionItemProviderVM GetProviderForItemPosition(long nPosition)
    {
      // No provider: we can use a ghost collection.
      if (Providers.Count == 0)
      {
        // With no providers, the ghost provider serves every position; it is null when there is no
        // collection view. Otherwise a negative position is wrapped by ItemsCount, and the first
        // provider whose range contains it is returned, or null when none does, such as for a
        // position past the end.
        return m_refGhostsProvider;
      }

      if (nPosition < 0)
      {
        nPosition += ItemsCount;
      }

      return Providers
        .Where(refProvider => nPosition >= refProvider.FirstItemPosition && nPosition < refProvider.FirstItemPosition + refProvider.ProvidedItemsCount)
        .Select(refProvider => refProvider)
        .FirstOrDefault();
    }

    // Updates the item state.
    protected override void UpdateState()
    {
      // Without a view the state is uninitialized; otherwise the base class decides.
      if (View == null)
      {
        State = new IFWUninitializedStateVM();
        return;
      }
      base.UpdateState();
    }

    // Prepares a host for a given child visual.
    protected IFWContainerVM PrepareContainerForChildVisual(IFWContainableVisualVM refVisual)
    {
      // Returns null and leaves the visual unchanged when no collection view infos are cached.
      // Otherwise the containers library, resolved from the services locator, maps the view's
      // container family and the visual's desired variation to container interface infos; with no
      // variation set, no variation infos are passed. A new container is created only when the
      // visual has none or its current one has different infos. When no infos exist, a warning is
      // logged and an exception is thrown to the caller.
      if (m_refCollectionViewInfos != null)
      {
        IIFWContainersLibrary refContainersLibrary = ServicesLocator.Resolve<IIFWContainersLibrary>();

        // Get the container interface infos.
        IFWContainerFamilyInfos refContainerFamilyInfos = IFWContainerFamilyInfos.GetInfosForType(m_refCollectionViewInfos.ContainerFamilyType);
        IFWContainerVariationInfos refContainerVariationInfos = refVisual.DesiredContainerVariation != null ? IFWContainerVariationInfos.GetInfosForType(refVisual.DesiredContainerVariation) : null;
        IFWContainerInterfaceInfos refContainerInterfaceInfos = refContainersLibrary.GetContainerInterfaceInfos(refContainerFamilyInfos, refContainerVariationInfos, false);

        var refCurrentContainer = refVisual.ContainerInterface;
        if (refContainerInterfaceInfos != null)
        {
          if (refCurrentContainer == null || refContainerInterfaceInfos != refCurrentContainer.Infos)
          {
            var refNewContainer = refContainersLibrary.CreateContainerInterface(refContainerInterfaceInfos);
            refVisual.ContainerInterface = refNewContainer;

            return refNewContainer;
          }
          else
            return refCurrentContainer;
        }
        else
        {
          string strWarning = "IFWCollectionVM.PrepareHostForChildVisual : No container found for family '" + refContainerFamilyInfos.Name + "'";
          if (refContainerVariationInfos != null)
          {
            strWarning += "and variation '" + refContainerVariationInfos.Name + "' !";
          }

          IFWLoggerHelper.WriteWarningEntry(ServicesLocator, strWarning, IFWLogPriority.High);

          throw new Exception("Error while setting asset container in a collection !");
        }
      }

      return null;
    }

    // Updates isReadyForRealizingItems flag.
    protected void UpdateIsReadyForRealizingItemsFlag()
    {
      // Ready when forced, when virtualization is ignored, or when the view has initialized the
      // collection and it is visible. The setter ignores unchanged values, so repeated calls
      // rebuild only on a real change.
      IsReadyForRealizingItems =
        ForceRealizingItems ||
        IgnoreVirtualization ||
        (HasBeenInitializedByView && IsVisible);
    }

    /// <summary>
    /// Runs on a worker task started by OnProviderAdded. Visuals are faded from last to first: each
    /// container's opacity animation to 0 starts, then the task pauses 80 ms before the next visual
    /// and waits 100 ms more at the end. Five ghosts therefore take half a second of pauses.
    /// </summary>
    protected void HideGhosts()
    {
      var list = ChildrenVisuals.ToList();
      list.Reverse();
      foreach (var visual in list)
      {
        if (visual.ContainerInterface != null)
        {
          visual.ContainerInterface.SetOpacity(0, 0.3, IFWTweeningTypes.eEaseInOut, 1, IFWAnimationRepeatBehaviors.Default, 0.0, false);
        }
        Thread.Sleep(80);
      }
      Thread.Sleep(100);
    }

    /// <summary>
    /// Positions use the window's own numbering, which is negative for a wrapping window, not
    /// wrapped collection indexes. With start 4 and three slots, position 6 is slot 2 and position
    /// 7 returns null.
    /// </summary>
    public IFWCollectionRealizedItemVM GetRealizedItemAtPosition(long nPosition)
    {
      if (nPosition < FirstRealizedItemIndex
        || nPosition >= FirstRealizedItemIndex + RealizedItems.Count)
        return null;
      return RealizedItems[(int)(nPosition - FirstRealizedItemIndex)];
    }

    /// <summary>
    /// Linear search by reference; returns null when no slot holds the visual or the list is null.
    /// </summary>
    public IFWCollectionRealizedItemVM GetRealizedItemFromVisual(IFWContainableVisualVM visual)
    {
      if (RealizedItems == null)
        return null;
      return RealizedItems.FirstOrDefault(item => item.Visual == visual); 
    }

    /// <summary>
    /// Only visual providers are searched, and the first whose visual has the given name wins. Its
    /// start position, cast to int, is returned as the index, or -1 when none matches.
    /// </summary>
    public int GetVisualIndexByName(string strVisualName)
    {
      if (Providers != null)
      {
        foreach (var provider in Providers)
        {
          IFWVisualCollectionItemProviderVM vectorizedImagesCollectionItemProvider =
            provider as IFWVisualCollectionItemProviderVM;
          if (vectorizedImagesCollectionItemProvider != null 
            && vectorizedImagesCollectionItemProvider.Visual != null
            && vectorizedImagesCollectionItemProvider.Visual.Name == strVisualName)
          {
            return (int)vectorizedImagesCollectionItemProvider.FirstItemPosition;
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// Same search as GetVisualIndexByName, but matching the visual by reference.
    /// </summary>
    public int GetVisualIndex(IFWVisualVM refVisual)
    {
      if (Providers != null)
      {
        foreach (var provider in Providers)
        {
          IFWVisualCollectionItemProviderVM vectorizedImagesCollectionItemProvider =
            provider as IFWVisualCollectionItemProviderVM;
          if (vectorizedImagesCollectionItemProvider != null
            && vectorizedImagesCollectionItemProvider.Visual == refVisual)
          {
            return (int)vectorizedImagesCollectionItemProvider.FirstItemPosition;
          }
        }
      }

      return -1;
    }      

    /// <summary>
    /// Same name search as GetVisualIndexByName, returning the visual itself, or null when none
    /// matches.
    /// </summary>
    public IFWContainableVisualVM GetVisualByName(string strVisualName)
    {
      if (Providers != null)
      {
        foreach (var provider in Providers)
        {
          IFWVisualCollectionItemProviderVM vectorizedImagesCollectionItemProvider =
            provider as IFWVisualCollectionItemProviderVM;
          if (vectorizedImagesCollectionItemProvider != null 
            && vectorizedImagesCollectionItemProvider.Visual != null
            && vectorizedImagesCollectionItemProvider.Visual.Name == strVisualName)
          {
            return vectorizedImagesCollectionItemProvider.Visual;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// m_bIsDisposing is set first, so clearing Providers unbinds and releases each provider
    /// through OnProviderRemoved without rebuilding the window or falling back to ghosts. Clearing
    /// the other lists releases slot references and unregisters generated child visuals through
    /// their removal handlers. Setting CollectionView to null then detaches the view and its ghost
    /// objects before the base class disposes.
    /// </summary>
    public override void Dispose()
    {
      m_bIsDisposing = true;

      Providers.Clear();
      RealizedItems.Clear();
      ChildrenVisuals.Clear();

      CollectionView = null;

      RequestTemplateContextUpdating -= OnRequestTemplateContextUpdating;

      base.Dispose();
    }
    #endregion
  }
}
