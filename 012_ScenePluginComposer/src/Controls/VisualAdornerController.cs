/*
 * Tracks one scene visual, its runtime instance, an enabled flag and two observable collections:
 * adorner components and anchor positions. The controller places these components on an
 * AdornersCanvas. Every property setter runs the same steps: validate against the old value,
 * store, call a virtual Handle hook, call NotifyPropertyChanged, then raise a typed event that
 * carries both the old and new values. The Handle hooks keep subscriptions in step, so
 * ComponentUpdated fires when IsEnabled changes or when any component in the current Components
 * collection changes IsActive. UpdateComponents, RemoveComponents and Dispose each walk the
 * Components collection in its enumeration order.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common;
using SellaNex.SystemCore;
using SellaNex.Events;

using SellaNex.Presentation.Common;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets;

using Scene.Plugin.Composer.View;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common.Services;

namespace Scene.Plugin.Composer.Controls {
  /// <summary>
  /// Class managing adornment of a specified visual of the scene. This controller is used to manage adorner defined inside
  /// a class library project, not the scene project.
  /// </summary>
  public class VisualAdornerController: SellaNex.MVVM.ViewModel.IFWViewModel {

    #region properties

    #region Visual property

    protected DesignLocalVisualVM m_refVisual;
    public DesignLocalVisualVM Visual {
      get { return m_refVisual; }
      set
      {
        // The old value is captured before validation so that the Handle hook and the event can
        // see both the outgoing and the incoming visual.
        DesignLocalVisualVM refOldValue = m_refVisual;
        if (ValidateVisualChange(refOldValue, value)) {
          m_refVisual = value;
          // The hook runs before notification, so listeners already see the reference moved to the
          // new visual and m_refServicesLocator refreshed.
          HandleVisualChanged(refOldValue, m_refVisual);

          NotifyPropertyChanged("Visual");
          RaiseVisualChanged(refOldValue, m_refVisual);
        }
      } 
    }

    public event IFWPropertyChangedEventHandler<DesignLocalVisualVM> VisualChanged;
    protected void RaiseVisualChanged(DesignLocalVisualVM refOldValue, DesignLocalVisualVM refNewValue)
    {
      // The null check skips raising the event when there are no subscribers.
      if (VisualChanged != null)
      {
        VisualChanged(this, new IFWPropertyChangedEventArgs<DesignLocalVisualVM>(refOldValue, refNewValue));
      }
    }

    /// <summary>
    /// When the requested value == the current one, this returns false, and the setter then does
    /// nothing: no hook, no PropertyChanged and no VisualChanged. Subclasses can override it to
    /// reject other values.
    /// </summary>
    protected virtual bool ValidateVisualChange(DesignLocalVisualVM refOldValue ,DesignLocalVisualVM refRequestedValue)
    {
      bool bValidationResult = true;
      if (refOldValue == refRequestedValue)
      {
        bValidationResult = false;
      }
      return bValidationResult;
    }
    #endregion

    #region RuntimeInstanceID property

    /// <summary>
    /// GetAdornedControl reads this value and uses it only if it is an IFWVisualVM.
    /// </summary>
    protected object m_refRuntimeInstanceID;
    public object RuntimeInstanceID {
      get {
        return m_refRuntimeInstanceID; 
      }
      set {
        object refOldValue = m_refRuntimeInstanceID;
        if (ValidateRuntimeInstanceIDChange(refOldValue, value)) {
          m_refRuntimeInstanceID = value;
          HandleRuntimeInstanceIDChanged(refOldValue, m_refRuntimeInstanceID);

          NotifyPropertyChanged("RuntimeInstanceID");
          RaiseRuntimeInstanceIDChanged(refOldValue, m_refRuntimeInstanceID);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<object> RuntimeInstanceIDChanged;
    protected void RaiseRuntimeInstanceIDChanged(object refOldValue, object refNewValue)
    {
      if (RuntimeInstanceIDChanged != null)
      {
        RuntimeInstanceIDChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateRuntimeInstanceIDChange(object refOldValue, object refRequestedValue)
    {
      bool bValidationResult = true;
      // For object operands, == compares references. Setting two separately boxed ints of 5 one
      // after the other is therefore accepted as a change, and the hook and events fire a second
      // time.
      if (refOldValue == refRequestedValue)
      {
        bValidationResult = false;
      }
      return bValidationResult;
    }
    #endregion

    #region IsEnabled property

    /// <summary>
    /// Starts true without going through the setter, so construction raises no IsEnabledChanged and
    /// no ComponentUpdated.
    /// </summary>
    protected bool m_refIsEnabled = true;
    public bool IsEnabled {
      get {
        return m_refIsEnabled; 
      }
      set {
        bool refOldValue = m_refIsEnabled;
        if (ValidateIsEnabledChange(refOldValue, value)) {
          m_refIsEnabled = value;
          // HandleIsEnabledChanged raises ComponentUpdated, so that event reaches listeners before
          // PropertyChanged and IsEnabledChanged do.
          HandleIsEnabledChanged(refOldValue, m_refIsEnabled);

          NotifyPropertyChanged("IsEnabled");
          RaiseIsEnabledChanged(refOldValue, m_refIsEnabled);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<bool> IsEnabledChanged;
    protected void RaiseIsEnabledChanged(bool refOldValue, bool refNewValue)
    {
      if (IsEnabledChanged != null)
      {
        IsEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateIsEnabledChange(bool refOldValue, bool refRequestedValue)
    {
      bool bValidationResult = true;
      // Setting IsEnabled to the value it already has is ignored, so repeated assignments of true
      // produce no events.
      if (refOldValue == refRequestedValue)
      {
        bValidationResult = false;
      }
      return bValidationResult;
    }
    #endregion

    #region Components property

    protected IFWObservableCollection<ComponentDescription> m_refComponents;
    public IFWObservableCollection<ComponentDescription> Components
    {
      get
      {
        return m_refComponents;
      }
      set
      {
        IFWObservableCollection<ComponentDescription> refOldValue = m_refComponents;
        if (ValidateComponentsChange(refOldValue, value))
        {
          m_refComponents = value;
          // The hook moves the item and IsActiveChanged subscriptions from the old collection to
          // the new one before anyone is notified of the swap.
          HandleComponentsChanged(refOldValue, m_refComponents);

          NotifyPropertyChanged("Components");
          RaiseComponentsChanged(refOldValue, m_refComponents);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollection<ComponentDescription>> ComponentsChanged;
    protected void RaiseComponentsChanged(IFWObservableCollection<ComponentDescription> refOldValue, IFWObservableCollection<ComponentDescription> refNewValue)
    {
      if (ComponentsChanged != null)
      {
        ComponentsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ComponentDescription>>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateComponentsChange(IFWObservableCollection<ComponentDescription> refOldValue, IFWObservableCollection<ComponentDescription> refRequestedValue)
    {
      bool bValidationResult = true;
      if (refOldValue == refRequestedValue)
      {
        bValidationResult = false;
      }
      return bValidationResult;
    }
    #endregion

    #region AnchorPositions property

    protected IFWObservableCollection<AdornerPosition> m_refAnchorPositions;
    public IFWObservableCollection<AdornerPosition> AnchorPositions
    {
      get
      {
        return m_refAnchorPositions;
      }
      set
      {
        IFWObservableCollection<AdornerPosition> refOldValue = m_refAnchorPositions;
        if (ValidateAnchorPositionsChange(refOldValue, value))
        {
          m_refAnchorPositions = value;
          // The hook moves the ItemAdded and ItemRemoved handlers to the new collection, and that
          // controls which anchors get IsShared updated later.
          HandleAnchorPositionsChanged(refOldValue, m_refAnchorPositions);

          NotifyPropertyChanged("AnchorPositions");
          RaiseAnchorPositionsChanged(refOldValue, m_refAnchorPositions);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWObservableCollection<AdornerPosition>> AnchorPositionsChanged;
    protected void RaiseAnchorPositionsChanged(IFWObservableCollection<AdornerPosition> refOldValue, IFWObservableCollection<AdornerPosition> refNewValue)
    {
      if (AnchorPositionsChanged != null)
      {
        AnchorPositionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<AdornerPosition>>(refOldValue, refNewValue));
      }
    }

    protected virtual bool ValidateAnchorPositionsChange(IFWObservableCollection<AdornerPosition> refOldValue, IFWObservableCollection<AdornerPosition> refRequestedValue)
    {
      bool bValidationResult = true;
      if (refOldValue == refRequestedValue)
      {
        bValidationResult = false;
      }
      return bValidationResult;
    }
    #endregion

    #region events
    /// <summary>
    /// Raised by HandleIsEnabledChanged and by OnComponentIsActiveChanged. It does not fire when
    /// the Components collection itself is replaced.
    /// </summary>
    public event EventHandler ComponentUpdated;
    protected void RaiseComponentUpdated()
    {
      if (ComponentUpdated != null)
        ComponentUpdated(this, new EventArgs());
    }
    #endregion

    /// <summary>
    /// Copied from the current Visual's ServicesLocator, and null while no Visual is set.
    /// </summary>
    protected IIFWServicesLocator m_refServicesLocator;

    #endregion properties

    /// <summary>
    /// Both collections are assigned through their setters. The old values are null, so validation
    /// passes and the Handle hooks subscribe to the new collections. No outside subscriber can
    /// exist yet, so the raised events go unheard.
    /// </summary>
    public VisualAdornerController() {
      AnchorPositions = new IFWObservableCollection<AdornerPosition>();
      Components = new IFWObservableCollection<ComponentDescription>();
    }

    /// <summary>
    /// Item added event handler to attach to the components added to the ObservableCollection.
    /// </summary>
    protected void OnComponentsItemAdded(object sender, IFWGenericEventArgs<object> e) {
      (e.Param as ComponentDescription).IsActiveChanged += OnComponentIsActiveChanged;
    }
    /// <summary>
    /// Item removed event handler to detach to the component removed from the ObservableCollection.
    /// </summary>
    protected void OnComponentsItemRemoved(object sender, IFWGenericEventArgs<object> e) {
      (e.Param as ComponentDescription).IsActiveChanged -= OnComponentIsActiveChanged;
    }

    /// <summary>
    /// Event handler ComponentDescription's IsActive property.
    /// </summary>
    protected void OnComponentIsActiveChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
    {
      // The sender and new value are ignored. Any IsActive change on a tracked component just
      // signals that the adornment needs updating.
      RaiseComponentUpdated();
    }

    /// <summary>
    /// Item added event handler marking the anchor positions added to the ObservableCollection as shared.
    /// </summary>
    protected void OnAnchorPositionItemAdded(object sender, IFWGenericEventArgs<object> e)
    {
      (e.Param as AdornerPosition).IsShared = true;
     }
    /// <summary>
    /// Item removed event handler marking the anchor positions removed from the ObservableCollection as not shared.
    /// </summary>
    protected void OnAnchorPositionItemRemoved(object sender, IFWGenericEventArgs<object> e)
    {
      (e.Param as AdornerPosition).IsShared = false;
     }
    #region Handler virtual methods
    
    /// <summary>
    /// The old visual's reference under the "VAC_HVC" key is removed before the new one is added. A
    /// new visual that is null only releases the old one. Setting the same visual again never
    /// reaches here because validation rejects it.
    /// </summary>
    protected virtual void HandleVisualChanged(DesignLocalVisualVM refOldValue, DesignLocalVisualVM refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.RemoveReference("VAC_HVC");
        // Cleared together with the release, so a null Visual leaves no locator behind from the
        // previous visual.
        m_refServicesLocator = null;
      }
      if (refNewValue != null)
      {
        m_refServicesLocator = refNewValue.ServicesLocator;
        refNewValue.AddReference("VAC_HVC");
      }
    }

    protected virtual void HandleRuntimeInstanceIDChanged(object refOldValue, object refNewValue)
    {
    }

    /// <summary>
    /// IsEnabled changes are reported as a component update so that hosts listening only to
    /// ComponentUpdated react to enable and disable.
    /// </summary>
    protected virtual void HandleIsEnabledChanged(bool refOldValue, bool refNewValue) {
      RaiseComponentUpdated();
    }

    /// <summary>
    /// ItemAdded only covers later additions, so items already in each collection are wired or
    /// unwired one by one. Without the old-side loop, a replaced collection's items would keep
    /// raising ComponentUpdated.
    /// </summary>
    protected virtual void HandleComponentsChanged(IFWObservableCollection<ComponentDescription> refOldValue, IFWObservableCollection<ComponentDescription> refNewValue) {
      if (refOldValue != null) {
        refOldValue.ItemAdded -= OnComponentsItemAdded;
        refOldValue.ItemRemoved -= OnComponentsItemRemoved;
        foreach (ComponentDescription item in refOldValue) {
          item.IsActiveChanged -= OnComponentIsActiveChanged;
        }
      }
      if (refNewValue != null) {
        refNewValue.ItemAdded += OnComponentsItemAdded;
        refNewValue.ItemRemoved += OnComponentsItemRemoved;
        // Subscribes to the components that are already present, so that their IsActive changes
        // are tracked as well.
        foreach (ComponentDescription item in refNewValue) {
          item.IsActiveChanged += OnComponentIsActiveChanged;
        }
      }
    }

    /// <summary>
    /// Only the collection events are moved. Anchors already in the new collection keep their
    /// current IsShared value until they are removed or added again.
    /// </summary>
    protected virtual void HandleAnchorPositionsChanged(IFWObservableCollection<AdornerPosition> refOldValue, IFWObservableCollection<AdornerPosition> refNewValue)
    {
      if (refOldValue != null)
      {
        refOldValue.ItemAdded -= OnAnchorPositionItemAdded;
        refOldValue.ItemRemoved -= OnAnchorPositionItemRemoved;
       }
      if (refNewValue != null)
      {
        refNewValue.ItemAdded += OnAnchorPositionItemAdded;
        refNewValue.ItemRemoved += OnAnchorPositionItemRemoved;
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Gets the visual that implement the adornment.
    /// </summary>
    /// <returns></returns>
    public FrameworkElement GetAdornedControl(){
      // Returns the visual's VisualControl cast to FrameworkElement. The result is null when the
      // runtime instance is not an IFWVisualVM or when its control is not a FrameworkElement.
      if (RuntimeInstanceID != null && RuntimeInstanceID is IFWVisualVM) {
        return (RuntimeInstanceID as IFWVisualVM).VisualControl as FrameworkElement;
      }
      else
        return null;
    }

    /// <summary>
    /// method used to update the adorner by it's controller.
    /// </summary>
    /// <param name="refHost">Adorner host canvas</param>
    /// <param name="nItemDepth">depth of component on adorner host canvas</param>
    /// <param name="refTransformProvider">Allow access to transformations for calculation of anchor position</param>
    public virtual void UpdateComponents(AdornersCanvas refHost,int nItemDepth, ITransformProvider refTransformProvider)
    {
      //resetting the position of each anchor
      foreach (AdornerPosition anchor in AnchorPositions)
        anchor.ScreenPosition = null;

      // Each component gets its own depth. With nItemDepth 10 and three components, they are
      // updated at depths 10, 11 and 12, in collection order.
      int nCurrentDeph = 0;

      //for each component updating the component position and size
      foreach (ComponentDescription component in Components) {
        // Anchor ScreenPosition values were reset to null above, before any component update runs.
        component.UpdateComponent(refTransformProvider, nItemDepth + nCurrentDeph, refHost);
        nCurrentDeph++;
      }
    }
    /// <summary>
    /// Method used to suppress components on adorner host. 
    /// Components are suppressed from adorner host but
    /// are not disposed.
    /// </summary>
    /// <param name="refHost">Adorner host canvas</param>
    public void RemoveComponents(AdornersCanvas refHost) {
      // Each component takes itself off the host, but stays in Components and remains subscribed,
      // so a later UpdateComponents can place it again.
      foreach (ComponentDescription component in Components) {
        component.RemoveComponent(refHost);
      }
    }
    /// <summary>
    /// Dispose the VisualAdornerController and its ressources (components).
    /// </summary>
    public override void Dispose()
    {
      // Going through the setter releases the visual's reference, clears the services locator and
      // raises VisualChanged. The components are then disposed, but the collection and its
      // subscriptions are left as they are.
      Visual = null;
      foreach (ComponentDescription component in Components)
        component.Dispose();
    }
    #endregion

  }
}
