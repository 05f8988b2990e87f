/*
 * Tracks the collection manipulation managers built for the current space's layers and keeps the
 * design view's manipulator state in step with the application selection. Setting SpaceModel
 * rebuilds the layer managers and adds them to ManipulationManagers, whose item events register
 * each one in a model-to-managers map. UpdateActiveManipulationManagers then chooses the managers
 * in play: the edited one, or each layer's manager. Active managers feed SelectableManipulators,
 * and both selectable and selected manipulators feed ActiveManipulators. Selection changes and
 * tree events (selection, edition and manipulator-added requests) run UpdateSelectedManipulators,
 * which derives SelectedManipulators and EditedManipulationManager from CurrentSelection. Viewport
 * follows the scene panel's zoom and translation, mapped to screen points once
 * InitializeViewportCoordinates has found the space's control.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;
using SellaNex.Events;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Visuals.Layer;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Services;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using Scene.Plugin.Composer.DesignAttributes;
using Scene.Plugin.Composer.Manipulation.Managers;
using Scene.Plugin.Composer.Manipulation;

namespace Scene.Plugin.Composer
{
  /// <summary>
  /// Manages manipulation managers for all collections in scene
  /// registers to manipulation manager events
  /// adds manipulators to corresponding manipulation manager
  /// </summary>
  [SuppressMessage( "Microsoft.Maintainability", "CA1506" )]
  public partial class SceneManipulationManagerVM : IFWTreeViewModel
  {
    /// <summary>
    /// ServicesLocator
    /// </summary>
    public IIFWServicesLocator ServicesLocator { get; protected set; }

    /// <summary>
    /// Space being manipulated.
    /// Set by the plugin design view when the space selection changes.
    /// </summary>
    public SpaceModel SpaceModel
    {
      get
      {
        return m_refSpaceModel;
      }

      // Acts only when the reference changes. HandleSpaceModelChanged runs before both
      // notifications, so PropertyChanged and SpaceModelChanged listeners already see the rebuilt
      // layer managers and active manager list.
      set
      {
        SpaceModel refOldValue = m_refSpaceModel;
        if ( m_refSpaceModel != value )
        {
          m_refSpaceModel = value;
          HandleSpaceModelChanged( refOldValue, m_refSpaceModel );
          NotifyPropertyChanged( "SpaceModel" );
          RaiseSpaceModelChanged( refOldValue, m_refSpaceModel );
        }
      }
    }
    /// <summary>
    /// Backing field; the setter is the path that keeps the layer managers in step with it.
    /// </summary>
    protected SpaceModel m_refSpaceModel;

    /// <summary>
    /// Raised when SpaceModel has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<SpaceModel> SpaceModelChanged;
    /// <summary>
    /// Handlers receive both the old and the new space, and either may be null.
    /// </summary>
    protected void RaiseSpaceModelChanged( SpaceModel refOldValue, SpaceModel refNewValue )
    {
      if ( SpaceModelChanged != null )
      {
        SpaceModelChanged( this, new IFWPropertyChangedEventArgs<SpaceModel>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// All ManipulationManager registered in design view.
    /// </summary>
    [IFWRegisterChildrenCollection]
    public IFWObservableCollection<ManipulationManager> ManipulationManagers
    {
      get
      {
        return m_refManipulationManagers;
      }

      // Unlike the other collection properties, this raises no typed changed event.
      // HandleManipulationManagersChanged moves the ItemAdded/ItemRemoved hooks to the new
      // collection and moves the map registrations as well.
      set
      {
        IFWObservableCollection<ManipulationManager> refOldValue = m_refManipulationManagers;
        if ( m_refManipulationManagers != value )
        {
          m_refManipulationManagers = value;
          HandleManipulationManagersChanged( refOldValue, value );
          NotifyPropertyChanged( "ManipulationManagers" );
        }
      }
    }
    protected IFWObservableCollection<ManipulationManager> m_refManipulationManagers;

    /// <summary>
    /// Viewport view model of the screen where the zoom occured
    /// Set by design view
    /// </summary>
    public SceneViewportVM Viewport
    {
      get
      {
        return m_refViewport;
      }

      set
      {
        SceneViewportVM refOldValue = m_refViewport;
        if ( m_refViewport != value )
        {
          m_refViewport = value;
          HandleViewportChanged( refOldValue, m_refViewport );
          NotifyPropertyChanged( "Viewport" );
          RaiseViewportChanged( refOldValue, m_refViewport );
        }
      }
    }
    protected SceneViewportVM m_refViewport;

    /// <summary>
    /// Fired when Viewport has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<SceneViewportVM> ViewportChanged;
    protected void RaiseViewportChanged( SceneViewportVM refOldValue, SceneViewportVM refNewValue )
    {
      if ( ViewportChanged != null )
      {
        ViewportChanged( this, new IFWPropertyChangedEventArgs<SceneViewportVM>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// Extension hook for derived classes; it does nothing here, so a new viewport only triggers
    /// the notifications.
    /// </summary>
    protected virtual void HandleViewportChanged( SceneViewportVM refOldValue, SceneViewportVM refNewValue )
    { }

    /// <summary>
    /// Currently selected items in design view.
    /// </summary>
    public IFWObservableCollection<DesignLocalVisualVM> CurrentSelection
    {
      get
      {
        return m_refCurrentSelection;
      }

      // The handler moves the item hooks from the old selection view to the new one. Dispose sets
      // this to null after disposing the view.
      set
      {
        IFWObservableCollection<DesignLocalVisualVM> refOldValue = m_refCurrentSelection;
        if ( m_refCurrentSelection != value )
        {
          m_refCurrentSelection = value;
          HandleCurrentSelectionChanged( refOldValue, m_refCurrentSelection );
          NotifyPropertyChanged( "CurrentSelection" );
          RaiseCurrentSelectionChanged( refOldValue, m_refCurrentSelection );
        }
      }
    }
    protected IFWObservableCollection<DesignLocalVisualVM> m_refCurrentSelection;

    /// <summary>
    /// Fired when CurrentSelection has chanted.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalVisualVM>> CurrentSelectionChanged;
    protected void RaiseCurrentSelectionChanged( IFWObservableCollection<DesignLocalVisualVM> refOldValue, IFWObservableCollection<DesignLocalVisualVM> refNewValue )
    {
      if ( CurrentSelectionChanged != null )
      {
        CurrentSelectionChanged( this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignLocalVisualVM>>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// Manipulation manager that are in active presentation hierarchy
    /// </summary>
    public IFWObservableCollection<ManipulationManager> ActiveManipulationManagers
    {
      get
      {
        return m_refActiveManipulationManagers;
      }

      // Replacing this collection goes through HandleActiveManipulationManagersChanged, which
      // throws unless both the old and the new collection are empty.
      set
      {
        IFWObservableCollection<ManipulationManager> refOldValue = m_refActiveManipulationManagers;
        if ( m_refActiveManipulationManagers != value )
        {
          m_refActiveManipulationManagers = value;
          HandleActiveManipulationManagersChanged( refOldValue, m_refActiveManipulationManagers );
          NotifyPropertyChanged( "ActiveManipulationManagers" );
          RaiseActiveManipulationManagersChanged( refOldValue, m_refActiveManipulationManagers );
        }
      }
    }
    protected IFWObservableCollection<ManipulationManager> m_refActiveManipulationManagers;

    /// <summary>
    /// Fired when ActiveManipulationManagers has chanted.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<ManipulationManager>> ActiveManipulationManagersChanged;
    protected void RaiseActiveManipulationManagersChanged( IFWObservableCollection<ManipulationManager> refOldValue, IFWObservableCollection<ManipulationManager> refNewValue )
    {
      if ( ActiveManipulationManagersChanged != null )
      {
        ActiveManipulationManagersChanged( this, new IFWPropertyChangedEventArgs<IFWObservableCollection<ManipulationManager>>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// ManipulationManager being edited in design view
    /// </summary>
    public ManipulationManager EditedManipulationManager
    {
      get
      {
        return m_refEditedManipulationManager;
      }

      // The candidate is coerced first, so assigning a layer manager stores null. If the current
      // value is already null, this counts as no change and raises no event.
      set
      {
        ManipulationManager refOldValue = m_refEditedManipulationManager;
        // For example, assigning a manager whose Collection is a LayerVM gives refNewValue == null
        // here.
        ManipulationManager refNewValue = CoerceManipulationManagerValue( value );
        if ( m_refEditedManipulationManager != refNewValue )
        {
          m_refEditedManipulationManager = refNewValue;
          HandleEditedManipulationManagerChanged( refOldValue, m_refEditedManipulationManager );
          NotifyPropertyChanged( "EditedManipulationManager" );
          RaiseEditedManipulationManagerChanged( refOldValue, m_refEditedManipulationManager );
        }
      }
    }
    protected ManipulationManager m_refEditedManipulationManager;

    /// <summary>
    /// Fired when EditedManipulationManager has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<ManipulationManager> EditedManipulationManagerChanged;
    protected void RaiseEditedManipulationManagerChanged( ManipulationManager refOldValue, ManipulationManager refNewValue )
    {
      if ( EditedManipulationManagerChanged != null )
      {
        EditedManipulationManagerChanged( this, new IFWPropertyChangedEventArgs<ManipulationManager>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// Active manipulators on the scene
    /// </summary>
    public IFWObservableCollection<Manipulator> ActiveManipulators
    {
      get
      {
        return m_refActiveManipulators;
      }

      // Holds the union of the selectable and the selected manipulators. Items are added and
      // removed by the handlers of those two collections, not directly by callers.
      set
      {
        IFWObservableCollection<Manipulator> refOldValue = m_refActiveManipulators;
        if ( m_refActiveManipulators != value )
        {
          m_refActiveManipulators = value;
          HandleActiveManipulatorsChanged( refOldValue, m_refActiveManipulators );
          NotifyPropertyChanged( "ActiveManipulators" );
          RaiseActiveManipulatorsChanged( refOldValue, m_refActiveManipulators );
        }
      }
    }
    protected IFWObservableCollection<Manipulator> m_refActiveManipulators;

    /// <summary>
    /// Fired when ActiveManipulators has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<Manipulator>> ActiveManipulatorsChanged;
    protected void RaiseActiveManipulatorsChanged( IFWObservableCollection<Manipulator> refOldValue, IFWObservableCollection<Manipulator> refNewValue )
    {
      if ( ActiveManipulatorsChanged != null )
      {
        ActiveManipulatorsChanged( this, new IFWPropertyChangedEventArgs<IFWObservableCollection<Manipulator>>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// Manipulators that can be selected (i.e. in active manipulation managers expect selected manipulators)
    /// </summary>
    public IFWObservableCollection<VisualManipulator> SelectableManipulators
    {
      get
      {
        return m_refSelectableManipulators;
      }

      // Visual manipulators of every active manager. The item handlers add each one to
      // ActiveManipulators too.
      set
      {
        IFWObservableCollection<VisualManipulator> refOldValue = m_refSelectableManipulators;
        if ( m_refSelectableManipulators != value )
        {
          m_refSelectableManipulators = value;
          HandleSelectableManipulatorsChanged( refOldValue, m_refSelectableManipulators );
          NotifyPropertyChanged( "SelectableManipulators" );
          RaiseSelectableManipulatorsChanged( refOldValue, m_refSelectableManipulators );
        }
      }
    }
    protected IFWObservableCollection<VisualManipulator> m_refSelectableManipulators;

    /// <summary>
    /// Fired when SelectableManipulators has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<VisualManipulator>> SelectableManipulatorsChanged;
    protected void RaiseSelectableManipulatorsChanged( IFWObservableCollection<VisualManipulator> refOldValue, IFWObservableCollection<VisualManipulator> refNewValue )
    {
      if ( SelectableManipulatorsChanged != null )
      {
        SelectableManipulatorsChanged( this, new IFWPropertyChangedEventArgs<IFWObservableCollection<VisualManipulator>>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// Manipulators that have been elected by users.
    /// </summary>
    public IFWObservableCollection<VisualManipulator> SelectedManipulators
    {
      get
      {
        return m_refSelectedManipulators;
      }
      // Its item handlers set VisualManipulator.IsSelected and keep selected manipulators inside
      // ActiveManipulators.
      set
      {
        IFWObservableCollection<VisualManipulator> refOldValue = m_refSelectedManipulators;
        if ( m_refSelectedManipulators != value )
        {
          m_refSelectedManipulators = value;
          HandleSelectedManipulatorsChanged( refOldValue, m_refSelectedManipulators );
          NotifyPropertyChanged( "SelectedManipulators" );
          RaiseSelectedManipulatorsChanged( refOldValue, m_refSelectedManipulators );
        }
      }
    }
    protected IFWObservableCollection<VisualManipulator> m_refSelectedManipulators;

    /// <summary>
    /// Fired when SelectedManipulators has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<IFWObservableCollection<VisualManipulator>> SelectedManipulatorsChanged;
    protected void RaiseSelectedManipulatorsChanged( IFWObservableCollection<VisualManipulator> refOldValue, IFWObservableCollection<VisualManipulator> refNewValue )
    {
      if ( SelectedManipulatorsChanged != null )
      {
        SelectedManipulatorsChanged( this, new IFWPropertyChangedEventArgs<IFWObservableCollection<VisualManipulator>>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// The panel whose zoom, translation and viewport size drive Viewport; its events are hooked in
    /// the constructor.
    /// </summary>
    public ScenePanelVM ScenePanel { get; protected set; }

    /// <summary>
    /// Fired when a collection manipulation manager has been created.
    /// </summary>
    public event EventHandler<IFWGenericEventArgs<CollectionManipulationManager>> CollectionManipulationManagerCreated;
    /// <summary>
    /// Wraps the manager in generic event args for subscribers.
    /// </summary>
    protected void RaiseCollectionManipulationManagerCreated( CollectionManipulationManager refArgument )
    {
      if ( CollectionManipulationManagerCreated != null )
      {
        CollectionManipulationManagerCreated( this, new IFWGenericEventArgs<CollectionManipulationManager>( refArgument ) );
      }
    }

    /// <summary>
    /// Fired before the application updates active manipulation managers.
    /// </summary>
    public event EventHandler ActiveManipulationManagersCleared;
    /// <summary>
    /// UpdateActiveManipulationManagers raises this before it clears the active collection, so
    /// subscribers still see the previous managers.
    /// </summary>
    protected void RaiseActiveManipulationManagersCleared()
    {
      if ( ActiveManipulationManagersCleared != null )
      {
        ActiveManipulationManagersCleared( this, new EventArgs() );
      }
    }

    /// <summary>
    /// Fired when active manipulation managers has been updated.
    /// </summary>
    public event EventHandler ActiveManipulationManagersUpdated;
    /// <summary>
    /// Raised at the end of UpdateActiveManipulationManagers, once the active collection holds its
    /// new contents.
    /// </summary>
    protected void RaiseActiveManipulationManagersUpdated()
    {
      if ( ActiveManipulationManagersUpdated != null )
      {
        ActiveManipulationManagersUpdated( this, new EventArgs() );
      }
    }

    /// <summary>
    /// Maps collections model with their corresponding manipulation manager
    /// </summary>
    protected Dictionary<CollectionModel, List<CollectionManipulationManager>> m_mapCollectionToManipulationManager = new Dictionary<CollectionModel, List<CollectionManipulationManager>>();

    /// <summary>
    /// Maps visual models with thie corresponding manipulator
    /// </summary>
    protected Dictionary<VisualModel, List<VisualManipulator>> m_mapVisualToManipulators = new Dictionary<VisualModel, List<VisualManipulator>>();

    /// <summary>
    /// Last manipulator that requested a selection.
    /// </summary>
    protected VisualManipulator m_refLastManipulatorRequestingSelection;

    /// <summary>
    /// Manipulation manager of the last requested manipulator.
    /// </summary>
    protected CollectionManipulationManager m_refLastManipulationManagerForRequestedManipulator;

    /// <summary>
    /// Edited manipulation manager before it has been set to null.
    /// </summary>
    protected CollectionManipulationManager m_refEditedManipulationManagerBeforeNullified;

    /// <summary>
    /// When true, the general branch of UpdateSelectedManipulators leaves EditedManipulationManager
    /// as it is and only rebuilds the selected manipulators.
    /// </summary>
    protected bool m_bDontUpdateEditedManipulationManager;

    protected bool m_bNeedsSelectedManipulatorsUpdateOnSelectionChanged;

    /// <summary>
    /// True only while OnSelectionChanged runs UpdateSelectedManipulators. GetAssociatedManipulator
    /// passes it to GetDefaultEditionManipulatorForModel, so only lookups driven by a selection
    /// change carry the flag.
    /// </summary>
    protected bool m_bListenForMissingManipulatorCreation;

    /// <summary>
    /// Visual control of the space.
    /// </summary>
    protected FrameworkElement m_refSpaceControlElement;

    /// <summary>
    /// Build a new instance
    /// </summary>
    public SceneManipulationManagerVM( IIFWServicesLocator refServicesLocator, ScenePanelVM refScenePanel )
    {
      // The locator must be stored before any service is resolved below.
      ServicesLocator = refServicesLocator;
      ScenePanel = refScenePanel;

      // Viewport is created first and given the panel's current zoom, so it matches before any
      // ZoomChanged arrives.
      Viewport = new SceneViewportVM();
      Viewport.Zoom = refScenePanel.Zoom;
      // Assigning through the setter hooks ItemAdded/ItemRemoved, so every manager added later is
      // registered in the model map.
      ManipulationManagers = new IFWObservableCollection<ManipulationManager>();
      // The selection view comes from the selection service. SelectionChanged then drives
      // UpdateSelectedManipulators.
      CurrentSelection = ServicesLocator.Resolve<ISelectionService>().CreateSelectionView<DesignLocalVisualVM>();
      ServicesLocator.Resolve<ISelectionService>().SelectionChanged += OnSelectionChanged;
      // An empty collection passes the emptiness check in HandleActiveManipulationManagersChanged
      // and gets its item hooks. ActiveManipulators is assigned next, because the handlers of the
      // selectable and selected collections add to it.
      ActiveManipulationManagers = new IFWObservableCollection<ManipulationManager>();
      ActiveManipulators = new IFWObservableCollection<Manipulator>();
      // Both are assigned after ActiveManipulators, since their ItemAdded handlers call
      // ActiveManipulators.Contains and Add.
      SelectableManipulators = new IFWObservableCollection<VisualManipulator>();
      SelectedManipulators = new IFWObservableCollection<VisualManipulator>();

      // Zoom is copied straight into Viewport, while translation and viewport size changes
      // recompute the screen corners.
      refScenePanel.ZoomChanged += OnScenePanelZoomChanged;
      refScenePanel.TranslateXChanged += OnScenePanelTranslateXChanged;
      refScenePanel.TranslateYChanged += OnScenePanelTranslateYChanged;
      refScenePanel.ViewPortXChanged += OnScenePanelViewPortXChanged;
      refScenePanel.ViewPortYChanged += OnScenePanelViewPortYChanged;

      // set event handler on parent panel
      AddTreeEventHandler( ManipulatorSelectionRequestedEventArgs.ManipulatorSelectionRequestedEvent, new ManipulatorSelectionRequestedEventHandler( OnManipulatorSelectionRequested ) );
      // Tree events from child view models reach this view model through these handlers; Dispose
      // removes the same three.
      AddTreeEventHandler( ManipulationManagerEditionRequestedEventArgs.ManipulationManagerEditionRequestedEvent, new ManipulationManagerEditionRequestedEventHandler( OnManipulationManagerEditionRequest ) );
      AddTreeEventHandler( ManipulatorAddedEventArgs.ManipulatorAddedEvent, new ManipulatorAddedEventHandler( OnManipulatorAdded ) );

      // Moving the main window shifts the screen position of the space control, so the viewport
      // corners are recomputed.
      if ( Application.Current != null && Application.Current.MainWindow != null ) // may happen (tests..)
      {
        Application.Current.MainWindow.LocationChanged += OnMainWindowLocationChanged;
      }
    }

    /// <summary>
    /// Only the zoom factor is copied; the corners are not recomputed for a zoom change.
    /// </summary>
    protected void OnScenePanelZoomChanged( object sender, IFWPropertyChangedEventArgs<double> args )
    {
      Viewport.Zoom = args.NewValue;
    }

    /// <summary>
    /// Each of these four handlers ignores its arguments and recomputes both corners from the
    /// panel's current values.
    /// </summary>
    protected void OnScenePanelViewPortYChanged( object sender, IFWPropertyChangedEventArgs<double> args )
    {
      UpdateViewportCoordinates();
    }

    protected void OnScenePanelViewPortXChanged( object sender, IFWPropertyChangedEventArgs<double> args )
    {
      UpdateViewportCoordinates();
    }

    protected void OnScenePanelTranslateYChanged( object sender, IFWPropertyChangedEventArgs<double> args )
    {
      UpdateViewportCoordinates();
    }

    protected void OnScenePanelTranslateXChanged( object sender, IFWPropertyChangedEventArgs<double> args )
    {
      UpdateViewportCoordinates();
    }

    /// <summary>
    /// Window moves change PointToScreen results without changing the panel values, hence a full
    /// recompute.
    /// </summary>
    private void OnMainWindowLocationChanged( object sender, EventArgs e )
    {
      UpdateViewportCoordinates();
    }

    /// <summary>
    /// Occurs when a manipulator manager item has been added to the list.
    /// </summary>
    protected void OnManipulationManagerItemAdded( object sender, IFWGenericEventArgs<object> e )
    {
      // Keeps the model-to-managers map in step with additions to ManipulationManagers.
      RegisterManipulationManager( e.Param as CollectionManipulationManager );
    }

    /// <summary>
    /// Occurs when a manipulator manager item has been removed from the list.
    /// </summary>
    protected void OnManipulationManagerItemRemoved( object sender, IFWGenericEventArgs<object> e )
    {
      // Mirror of the add handler: the manager's map entry is dropped, along with any edited or
      // remembered reference to it.
      UnregisterManipulationManager( e.Param as CollectionManipulationManager );
    }

    /// <summary>
    /// Raises when the application selection has changed.
    /// Updates selected manipulators
    /// </summary>
    protected void OnSelectionChanged( object sender, EventArgs e )
    {
      // The flag is raised only for this call, so manipulator lookups triggered by a selection
      // change pass true to GetDefaultEditionManipulatorForModel.
      m_bListenForMissingManipulatorCreation = true;
      UpdateSelectedManipulators();
      m_bListenForMissingManipulatorCreation = false;
    }

    protected void OnCurrentSelectionItemAdded( object sender, IFWGenericEventArgs<object> e )
    {
    }

    protected void OnCurrentSelectionItemRemoved( object sender, IFWGenericEventArgs<object> e )
    {
    }

    /// <summary>
    /// Handles manipulator selection requests.
    /// </summary>
    protected void OnManipulatorSelectionRequested( IFWTreeViewModel refSource, ManipulatorSelectionRequestedEventArgs refArgs )
    {
      // Requests from other manipulator types are ignored.
      if ( refArgs.VisualManipulator is VisualManipulator )
      {
        // support multi selection
        if ( Keyboard.IsKeyDown( Key.LeftCtrl ) ||
             Keyboard.IsKeyDown( Key.LeftShift ) ||
             Keyboard.IsKeyDown( Key.LeftAlt ) ||
             Keyboard.IsKeyDown( Key.RightCtrl ) ||
             Keyboard.IsKeyDown( Key.RightShift ) )
        {
          // The multi-selection keys are left or right Ctrl, left or right Shift, and left Alt.
          // Such a click toggles the visual in the selection and returns early.
          VisualManipulator refVisualManipulator = refArgs.VisualManipulator as VisualManipulator;
          // Toggling off works on a copy of the selection without this visual. If nothing would
          // remain while a manager is edited, the edited manager's design collection is selected
          // instead, so the selection is never left empty. Example: the selection is [V] and the
          // user Ctrl-clicks V, so the new selection is [edited collection].
          if ( refVisualManipulator.DesignComposite.IsSelected )
          {
            // ctrl + shift + mono-down on an already selected visual => unselect it
            List<ISelectableObject> lSelectableObjects = ServicesLocator.Resolve<ISelectionService>().Selection.ToList();
            lSelectableObjects.Remove( refVisualManipulator.DesignComposite );

            if ( lSelectableObjects.Count() == 0 && EditedManipulationManager != null )
            {
              lSelectableObjects.Add( ( EditedManipulationManager as CollectionManipulationManager ).DesignCollection );
            }

            ServicesLocator.Resolve<ISelectionService>().Select( lSelectableObjects, true );
          }
          else
          {
            // ctrl + shift + mono-down on a unselected visual => select it for multi-selection
            bool bUnselectOtherSelected = EditedManipulationManager != null && ( EditedManipulationManager as CollectionManipulationManager ).DesignCollection.IsSelected;
            // bUnselectOtherSelected is true when the edited manager's design collection is itself
            // selected. The visual then replaces the collection in the selection rather than
            // joining its own container.
            SelectManipulator( refVisualManipulator, bUnselectOtherSelected );
          }

          // Skips the single-click logic below.
          return;
        }

        // select the visual unless it is already selected
        ContainableVisualModel refModel = ( refArgs.VisualManipulator as VisualManipulator ).Model;
        // Without modifier keys: if no selected design visual has this model, the visual is
        // selected and others are unselected. If the model is already selected but through a
        // different manipulator, this manipulator is made the last requester and the selected
        // manipulators are rebuilt, so it replaces the other one.
        if ( CurrentSelection.Where( item => ( ( VisualModel )item.Model ) == refModel ).Count() == 0 )
        {
          // select the visual
          SelectManipulator( refArgs.VisualManipulator as VisualManipulator, true );
        }
        else if ( !refArgs.VisualManipulator.IsSelected )
        {
          // UpdateSelectedManipulators gives the last requester priority over the manipulator
          // already stored for the same model. The field is cleared right after so later updates
          // do not reuse it.
          m_refLastManipulatorRequestingSelection = refArgs.VisualManipulator as VisualManipulator;
          UpdateSelectedManipulators();
          m_refLastManipulatorRequestingSelection = null;
        }
      }
    }

    /// <summary>
    /// Handles manipultion manager edition requests.
    /// </summary>
    protected void OnManipulationManagerEditionRequest( IFWTreeViewModel refSource, ManipulationManagerEditionRequestedEventArgs refArgs )
    {
      // nullify before to force update if re-entering the same manager
      EditedManipulationManager = null;

      // EditedManipulationManager was just nulled; that stores the previous manager as
      // m_refEditedManipulationManagerBeforeNullified and makes the assignment below a real
      // change, even when the same manager is requested again.
      CollectionManipulationManager refManager = refArgs.ManipulationManager as CollectionManipulationManager;
      // The manager's design collection becomes the whole selection.
      ServicesLocator.Resolve<ISelectionService>().Select( refManager.DesignCollection, true );
      // Coercion still applies, so an edition request for a layer manager leaves
      // EditedManipulationManager null.
      EditedManipulationManager = refArgs.ManipulationManager;
      // If the selection now holds only this manager's design collection, the first branch of
      // UpdateSelectedManipulators clears the selected manipulators and shows the manager's
      // adorner.
      UpdateSelectedManipulators();
    }

    protected void OnManipulatorAdded( IFWTreeViewModel refSource, ManipulatorAddedEventArgs refArgs )
    {
      // Only a manipulator flagged as awaited triggers a rebuild, which lets a selection made
      // before its manipulator existed be completed.
      if ( refArgs.IsAwaitedManipulator )
      {
        UpdateSelectedManipulators();
      }
    }

    protected void OnActiveManipulationManagersItemAdded( object sender, IFWGenericEventArgs<object> e )
    {
      // register manipulators event
      ManipulationManager refManager = e.Param as ManipulationManager;
      // Marks the manager active and copies its existing visual manipulators into
      // SelectableManipulators, which in turn adds each one to ActiveManipulators. Later additions
      // and removals follow through the hooks added below.
      refManager.IsActive = true;

      // build selectable manipulators
      foreach ( Manipulator refManipulator in refManager.Manipulators )
      {
        if ( refManipulator is VisualManipulator )
        {
          SelectableManipulators.Add( refManipulator as VisualManipulator );
        }
      }

      // OnActiveManipulationManagersItemRemoved removes these hooks again.
      refManager.Manipulators.ItemAdded += OnActiveManipulationManagerManipulatorsItemAdded;
      refManager.Manipulators.ItemRemoved += OnActiveManipulationManagerManipulatorsItemRemoved;
    }

    protected void OnActiveManipulationManagersItemRemoved( object sender, IFWGenericEventArgs<object> e )
    {
      ManipulationManager refManager = e.Param as ManipulationManager;
      // Reverses the add handler. A manipulator removed from SelectableManipulators stays in
      // ActiveManipulators while it is still selected.
      refManager.IsActive = false;

      // remove selectable manipulators
      foreach ( Manipulator refManipulator in refManager.Manipulators )
      {
        if ( refManipulator is VisualManipulator )
        {
          SelectableManipulators.Remove( refManipulator as VisualManipulator );
        }
      }

      // unregister manipulators event
      refManager.Manipulators.ItemAdded -= OnActiveManipulationManagerManipulatorsItemAdded;
      refManager.Manipulators.ItemRemoved -= OnActiveManipulationManagerManipulatorsItemRemoved;
    }

    protected void OnActiveManipulationManagerManipulatorsItemAdded( object sender, IFWGenericEventArgs<object> e )
    {
      if ( e.Param is VisualManipulator )
      {
        SelectableManipulators.Add( e.Param as VisualManipulator );
      }
    }

    /// <summary>
    /// Order matters. Removal from SelectedManipulators clears IsSelected, but the manipulator
    /// stays active because it is still selectable. The explicit ActiveManipulators removal then
    /// drops it, and the final SelectableManipulators removal finds it already gone.
    /// </summary>
    protected void OnActiveManipulationManagerManipulatorsItemRemoved( object sender, IFWGenericEventArgs<object> e )
    {
      if ( e.Param is VisualManipulator )
      {
        // Each removal fires the matching collection handler before the next line runs.
        SelectedManipulators.Remove( e.Param as VisualManipulator );
        ActiveManipulators.Remove( e.Param as VisualManipulator );
        SelectableManipulators.Remove( e.Param as VisualManipulator );
      }
    }

    protected void OnActiveManipulatorsItemAdded( object sender, IFWGenericEventArgs<object> e )
    {
    }

    protected void OnActiveManipulatorsItemRemoved( object sender, IFWGenericEventArgs<object> e )
    {
    }

    protected void OnSelectableManipulatorsItemAdded( object sender, IFWGenericEventArgs<object> e )
    {
      VisualManipulator refManipulator = e.Param as VisualManipulator;
      // The Contains check prevents a duplicate entry when the manipulator is already active
      // because it is selected.
      if ( !ActiveManipulators.Contains( refManipulator ) )
      {
        ActiveManipulators.Add( refManipulator );
      }
    }

    protected void OnSelectableManipulatorsItemRemoved( object sender, IFWGenericEventArgs<object> e )
    {
      VisualManipulator refManipulator = e.Param as VisualManipulator;
      // A manipulator leaves ActiveManipulators only when it is neither selectable nor selected.
      if ( ActiveManipulators.Contains( refManipulator ) && !SelectedManipulators.Contains( refManipulator ) )
      {
        ActiveManipulators.Remove( refManipulator );
      }
    }

    protected void OnSelectedManipulatorsItemAdded( object sender, IFWGenericEventArgs<object> e )
    {
      VisualManipulator refManipulator = e.Param as VisualManipulator;
      // Mirrors membership in SelectedManipulators onto the manipulator's own IsSelected flag; the
      // remove handler clears it.
      refManipulator.IsSelected = true;

      if ( !ActiveManipulators.Contains( refManipulator ) )
      {
        ActiveManipulators.Add( refManipulator );
      }
    }

    protected void OnSelectedManipulatorsItemRemoved( object sender, IFWGenericEventArgs<object> e )
    {
      VisualManipulator refManipulator = e.Param as VisualManipulator;
      refManipulator.IsSelected = false;

      // Same rule as the selectable handler: stay active while still in the other collection.
      if ( ActiveManipulators.Contains( refManipulator ) && !SelectableManipulators.Contains( refManipulator ) )
      {
        ActiveManipulators.Remove( refManipulator );
      }
    }

    /// <summary>
    /// One-shot handler, subscribed only while the edited manager's collection has no visual
    /// control. Once a control appears, it unsubscribes itself and rebuilds the active managers,
    /// which can then switch to the edited-only branch.
    /// </summary>
    protected void OnEditedManipulationManagerVisualControlChanged( object sender, IFWPropertyChangedEventArgs<IIFWVisualControl> args )
    {
      ( sender as CollectionVM ).VisualControlChanged -= OnEditedManipulationManagerVisualControlChanged;
      UpdateActiveManipulationManagers();
    }

    /// <summary>
    /// Occurs when the space is changed.
    /// Updates manipulation manager list.
    /// </summary>
    protected virtual void HandleSpaceModelChanged( SpaceModel refOldValue, SpaceModel refNewValue )
    {
      // Layer managers of the old space are copied into a list first, so removing them from
      // ManipulationManagers, which unregisters each one, does not disturb the enumeration.
      // Managers of other models are kept.
      if ( refOldValue != null )
      {
        // dispose layers manipulation managers
        List<CollectionManipulationManager> lLayersManagers = ManipulationManagers.OfType<CollectionManipulationManager>().
                                                                   Where( item => item.Model is LayerModel ).ToList();
        foreach ( CollectionManipulationManager refLayerManager in lLayersManagers )
        {
          ManipulationManagers.Remove( refLayerManager );
          refLayerManager.Dispose();
        }

        // A remembered edited manager cannot outlive the space it belonged to.
        m_refEditedManipulationManagerBeforeNullified = null;
      }

      if ( refNewValue != null )
      {
        // Without a locator or a presentation service, the method returns before
        // UpdateActiveManipulationManagers runs.
        if ( ServicesLocator == null )
        {
          return;
        }
        if ( !ServicesLocator.HasService<IPresentationService>() )
        {
          return;
        }
        // With no presentation, no managers are built, but the active list is still rebuilt below.
        if ( ServicesLocator.Resolve<IPresentationService>().Presentation != null )
        {
          // build manipulation managers for each composite
          DesignLocalSpaceVM refDesignSpace = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( refNewValue, "SPACE" ) as DesignLocalSpaceVM;

          // build valid manipulation managers for the space and layers
          IComposerDesignLibrary refDesignLibrary = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.DesignLibrary;

          // for each layer
          foreach ( LayerModel aryLayerModel in ( refDesignSpace.Model as SpaceModel ).Layers )
          {
            // Each design composite obtained with the "SPACE" key is handed back through
            // RemoveReference with the same key, whether or not a manager is created.
            DesignLocalCollectionVM refLocalCollectionVM = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( aryLayerModel, "SPACE" ) as DesignLocalCollectionVM;
            if ( refLocalCollectionVM != null )
            {
              // Only layers whose definition has these design properties get a manager.
              ICollectionScenePlugInDesignProperties refDesignProperties =
                refDesignLibrary.GetCompositeDesignInfoProperties<ICollectionScenePlugInDesignProperties>( refLocalCollectionVM.Definition );
              
              if ( refDesignProperties != null )
              {
                // The manager is built from the runtime collection view model; layers without one
                // are skipped.
                CollectionVM refRuntimeInstance = refLocalCollectionVM.Definition.RuntimeInstanceId as CollectionVM;
                if ( refRuntimeInstance != null )
                {
                  // Adding to ManipulationManagers registers the manager in the model map through
                  // OnManipulationManagerItemAdded.
                  CollectionManipulationManager refManager = refDesignProperties.GetManipulationManager( this, refRuntimeInstance );
                  if ( refManager != null )
                  {
                    ManipulationManagers.Add( refManager );
                  }
                }
              }

              refLocalCollectionVM.RemoveReference( "SPACE" );
            }
          }

          // Releases the space composite obtained at the start with the same key.
          refDesignSpace.RemoveReference( "SPACE" );
        }
      }

      // Runs for a null new space as well, which leaves the active list empty.
      UpdateActiveManipulationManagers();

    }

    /// <summary>
    /// Unhooks the old collection and unregisters each of its managers, then hooks the new one and
    /// registers the managers it already holds. In the constructor the new collection is empty, so
    /// nothing is registered.
    /// </summary>
    private void HandleManipulationManagersChanged( IFWObservableCollection<ManipulationManager> refOldValue, IFWObservableCollection<ManipulationManager> refNewValue )
    {
      if ( refOldValue != null )
      {
        refOldValue.ItemAdded -= OnManipulationManagerItemAdded;
        refOldValue.ItemRemoved -= OnManipulationManagerItemRemoved;

        foreach ( ManipulationManager refManager in refOldValue )
        {
          UnregisterManipulationManager( refManager as CollectionManipulationManager );
        }
      }

      if ( refNewValue != null )
      {
        refNewValue.ItemAdded += OnManipulationManagerItemAdded;
        refNewValue.ItemRemoved += OnManipulationManagerItemRemoved;

        foreach ( ManipulationManager refManager in refNewValue )
        {
          RegisterManipulationManager( refManager as CollectionManipulationManager );
        }
      }
    }

    /// <summary>
    /// Moves the item hooks from the old selection view to the new one.
    /// </summary>
    protected virtual void HandleCurrentSelectionChanged( IFWObservableCollection<DesignLocalVisualVM> refOldValue, IFWObservableCollection<DesignLocalVisualVM> refNewValue )
    {
      // link visual content changed events
      if ( refOldValue != null )
      {
        refOldValue.ItemAdded -= OnCurrentSelectionItemAdded;
        refOldValue.ItemRemoved -= OnCurrentSelectionItemRemoved;
      }
      if ( refNewValue != null )
      {
        refNewValue.ItemAdded += OnCurrentSelectionItemAdded;
        refNewValue.ItemRemoved += OnCurrentSelectionItemRemoved;
      }
    }

    /// <summary>
    /// Returns null for a collection manager whose Collection is a LayerVM, so a layer can never
    /// become the edited manager. Any other candidate, including null, is returned unchanged.
    /// </summary>
    protected ManipulationManager CoerceManipulationManagerValue( ManipulationManager refCandidateValue )
    {
      if ( refCandidateValue is CollectionManipulationManager )
      {
        CollectionManipulationManager refManager = refCandidateValue as CollectionManipulationManager;

        // layers do not define editor context, so we should not be able to edit it
        if ( refManager.Collection is LayerVM )
        {
          return null;
        }
      }

      return refCandidateValue;
    }

    /// <summary>
    /// Drops the visual-control hook on the old manager and rebuilds the active managers. For a new
    /// collection manager it clears the remembered manager and waits for the collection's visual
    /// control if none exists yet. Otherwise it remembers the old manager. Example: editing A and
    /// then assigning null leaves m_refEditedManipulationManagerBeforeNullified == A.
    /// </summary>
    protected virtual void HandleEditedManipulationManagerChanged( ManipulationManager refOldValue, ManipulationManager refNewValue )
    {
      // unlink visual control changed event
      if ( refOldValue != null && refOldValue is CollectionManipulationManager )
      {
        ( refOldValue as CollectionManipulationManager ).Collection.VisualControlChanged -= OnEditedManipulationManagerVisualControlChanged;
      }

      // The rebuild runs before the remembered manager is updated below, so layer lookups during
      // it still start from the previous remembered value.
      UpdateActiveManipulationManagers();

      if ( refNewValue != null && refNewValue is CollectionManipulationManager )
      {
        m_refEditedManipulationManagerBeforeNullified = null;

        // While the collection has no visual control, UpdateActiveManipulationManagers falls back
        // to the layer managers; this hook triggers a second rebuild when a control appears.
        if ( ( refNewValue as CollectionManipulationManager ).Collection.VisualControl == null )
        {
          ( refNewValue as CollectionManipulationManager ).Collection.VisualControlChanged += OnEditedManipulationManagerVisualControlChanged;
        }
      }
      else
      {
        // GetAssociatedManipulationManager and UpdateSelectedManipulators use this as their
        // starting point while nothing is being edited.
        m_refEditedManipulationManagerBeforeNullified = refOldValue as CollectionManipulationManager;
      }
    }

    /// <summary>
    /// Both the old and the new collection must be empty, or this throws. That way IsActive flags
    /// and selectable manipulators change only through the item handlers. Dispose clears the
    /// collection before setting it to null for this reason.
    /// </summary>
    protected virtual void HandleActiveManipulationManagersChanged( IFWObservableCollection<ManipulationManager> refOldValue, IFWObservableCollection<ManipulationManager> refNewValue )
    {
      // unlink events
      if ( refOldValue != null )
      {
        if ( refOldValue.Count() == 0 )
        {
          refOldValue.ItemAdded -= OnActiveManipulationManagersItemAdded;
          refOldValue.ItemRemoved -= OnActiveManipulationManagersItemRemoved;
        }
        else
        {
          throw new Exception( "Should not happen.." );
        }
      }

      // link events, update selectable manipulators
      if ( refNewValue != null )
      {
        if ( refNewValue.Count() == 0 )
        {
          refNewValue.ItemAdded += OnActiveManipulationManagersItemAdded;
          refNewValue.ItemRemoved += OnActiveManipulationManagersItemRemoved;
        }
        else
        {
          throw new Exception( "Should not happen.." );
        }
      }
    }

    protected virtual void HandleActiveManipulatorsChanged( IFWObservableCollection<Manipulator> refOldValue, IFWObservableCollection<Manipulator> refNewValue )
    {
      // unlink events
      if ( refOldValue != null )
      {
        refOldValue.ItemAdded -= OnActiveManipulatorsItemAdded;
        refOldValue.ItemRemoved -= OnActiveManipulatorsItemRemoved;
      }

      if ( refNewValue != null )
      {
        refNewValue.ItemAdded += OnActiveManipulatorsItemAdded;
        refNewValue.ItemRemoved += OnActiveManipulatorsItemRemoved;
      }
    }

    protected virtual void HandleSelectableManipulatorsChanged( IFWObservableCollection<VisualManipulator> refOldValue, IFWObservableCollection<VisualManipulator> refNewValue )
    {
      // unlink events
      if ( refOldValue != null )
      {
        refOldValue.ItemAdded -= OnSelectableManipulatorsItemAdded;
        refOldValue.ItemRemoved -= OnSelectableManipulatorsItemRemoved;
      }

      if ( refNewValue != null )
      {
        refNewValue.ItemAdded += OnSelectableManipulatorsItemAdded;
        refNewValue.ItemRemoved += OnSelectableManipulatorsItemRemoved;
      }
    }

    protected virtual void HandleSelectedManipulatorsChanged( IFWObservableCollection<VisualManipulator> refOldValue, IFWObservableCollection<VisualManipulator> refNewValue )
    {
      // unlink events
      if ( refOldValue != null )
      {
        refOldValue.ItemAdded -= OnSelectedManipulatorsItemAdded;
        refOldValue.ItemRemoved -= OnSelectedManipulatorsItemRemoved;
      }

      if ( refNewValue != null )
      {
        refNewValue.ItemAdded += OnSelectedManipulatorsItemAdded;
        refNewValue.ItemRemoved += OnSelectedManipulatorsItemRemoved;
      }
    }

    /// <summary>
    /// Updates the active manipulation manager collection.
    /// </summary>
    protected void UpdateActiveManipulationManagers()
    {
      // Subscribers see Cleared before any change and Updated after the rebuild. Clear and Add
      // fire the item handlers, so IsActive and SelectableManipulators follow each change.
      RaiseActiveManipulationManagersCleared();

      // modified when scene changed or when edited manipulation manager changed
      // build editedmanipulationmanager hierarchy

      if ( EditedManipulationManager != null && ( EditedManipulationManager as CollectionManipulationManager ).Collection.VisualControl != null )
      {
        // Editing a collection whose visual control exists makes its manager the only active one.
        ActiveManipulationManagers.Clear();
        ActiveManipulationManagers.Add( EditedManipulationManager );
      }
      else
      {
        // Otherwise each layer of the space contributes the manager that
        // GetAssociatedManipulationManager finds for it; layers with none are skipped.
        ActiveManipulationManagers.Clear();

        if ( SpaceModel != null )
        {
          // scene layers hierarchy
          foreach ( LayerModel refLayerModel in SpaceModel.Layers )
          {
            CollectionManipulationManager refLayerManager = GetAssociatedManipulationManager( refLayerModel );
            if ( refLayerManager != null )
            {
              ActiveManipulationManagers.Add( refLayerManager );
            }
          }
        }
      }

      RaiseActiveManipulationManagersUpdated();
    }

    /// <summary>
    /// Updates the selected manipulator collection.
    /// </summary>
    protected void UpdateSelectedManipulators()
    {
      // ignore parent panel visual roots as selectable visuals

      List<VisualManipulator> lResultManipulators = new List<VisualManipulator>();
      // Managers hosting the manipulators chosen below, without duplicates. Their number decides
      // the edited manager.
      List<ManipulationManager> lExpectedManipulationManagers = new List<ManipulationManager>();

      // by order of priority:
      // last manipulator requesting a manipulator selection
      // currently selected visual manipulators

      Dictionary<ContainableVisualModel, VisualManipulator> mapSelectedManipulator = new Dictionary<ContainableVisualModel, VisualManipulator>();
      // Maps each model to the manipulator to reuse for it, starting from the current selection
      // and skipping disposed or model-less manipulators.
      foreach ( VisualManipulator refManipulator in SelectedManipulators )
      {
        // placed in currently selected manipulators because can be the manipulator of the space
        if ( refManipulator != null && !refManipulator.HasBeenDisposed && refManipulator.Model != null )
        {
          mapSelectedManipulator[ refManipulator.Model ] = refManipulator;
        }
      }

      // The last requester overrides the entry for its model. Example: model M is selected through
      // P1 and the user clicks P2 for M, so map[M] = P2 and P2 becomes the selected one.
      if ( m_refLastManipulatorRequestingSelection != null && !m_refLastManipulatorRequestingSelection .HasBeenDisposed && m_refLastManipulatorRequestingSelection.Model != null )
      {
        mapSelectedManipulator[ m_refLastManipulatorRequestingSelection.Model ] = m_refLastManipulatorRequestingSelection;
      }

      // Falls back to the remembered manager, so the branches below still work just after
      // EditedManipulationManager was set to null.
      CollectionManipulationManager refManager = ( EditedManipulationManager != null ? EditedManipulationManager : m_refEditedManipulationManagerBeforeNullified )as CollectionManipulationManager;

      // Case 1: the selection is exactly this manager's design collection. Manipulators are
      // unselected, the manager becomes (or stays) edited, and its adorner is shown.
      if ( refManager != null && CurrentSelection.Count() == 1 && CurrentSelection.First() == refManager.DesignCollection )
      {
        // select manager and show manager's adorner
        SelectedManipulators.Clear();
        EditedManipulationManager = refManager;
        EditedManipulationManager.IsAdornerVisible = true;
      }

      else if ( refManager != null && CurrentSelection.Count() == 1 && CurrentSelection.First().Model is CollectionModel && CurrentSelection.First().Model.IsTreeAncestorOf( refManager.Model ) )
      {
        // Case 2: a single selected collection that is a tree ancestor of the edited model.
        // Example: while editing C inside B, selecting B makes B's manager the edited one.
        CollectionModel refCollectionModel = CurrentSelection.First().Model as CollectionModel;

        // select ancestor manager and show manager's adorner
        SelectedManipulators.Clear();

        // If no manager is found for the ancestor, EditedManipulationManager becomes null and no
        // adorner is shown.
        EditedManipulationManager = GetAssociatedManipulationManager( refCollectionModel );
        if ( EditedManipulationManager != null )
        {
          EditedManipulationManager.IsAdornerVisible = true;
        }
      }

      else
      {
        // ancestor does not matter
        // select all expected

        foreach ( DesignLocalVisualVM refVisual in CurrentSelection )
        {
          // Only containable visuals get manipulators; other selected items are ignored.
          if ( refVisual is DesignLocalContainableVisualVM )
          {
            ContainableVisualModel refModel = refVisual.Model as ContainableVisualModel;

            // A manipulator already chosen for the model is reused and its host manager is
            // recorded as expected.
            if ( mapSelectedManipulator.ContainsKey( refModel ) )
            {
              VisualManipulator refManipulator = mapSelectedManipulator[ refModel ];
              lResultManipulators.Add( refManipulator );
              if ( !lExpectedManipulationManagers.Contains( refManipulator.HostManager ) )
              {
                lExpectedManipulationManagers.Add( refManipulator.HostManager );
              }
            }
            else
            {
              // Otherwise the manipulator is looked up. That lookup also stores the manager of the
              // visual's collection in m_refLastManipulationManagerForRequestedManipulator, so a
              // visual whose manipulator does not exist yet still adds its manager to the expected
              // list.
              VisualManipulator refVisualManipulator = GetAssociatedManipulator( refVisual );
              if ( refVisualManipulator != null )
              {
                lResultManipulators.Add( refVisualManipulator );
                if ( !lExpectedManipulationManagers.Contains( refVisualManipulator.HostManager ) )
                {
                  lExpectedManipulationManagers.Add( refVisualManipulator.HostManager );
                }
              }
              else if ( m_refLastManipulationManagerForRequestedManipulator != null && !lExpectedManipulationManagers.Contains( m_refLastManipulationManagerForRequestedManipulator ) )
              {
                // register host manager of lastmanipulator that requested a manipulator
                lExpectedManipulationManagers.Add( m_refLastManipulationManagerForRequestedManipulator );
              }
            }
          }
        }

        // edited manipulation manager
        if ( !m_bDontUpdateEditedManipulationManager )
        {
          // single manager except layer
          if ( lExpectedManipulationManagers.Count() == 1 && ( lExpectedManipulationManagers.First() is CollectionManipulationManager ) &&
               !( ( lExpectedManipulationManagers.First() as CollectionManipulationManager ).Model is LayerModel ) )
          {
            // A single non-layer collection manager becomes the edited one. Example: two selected
            // visuals hosted by X's manager give expected [X], so X is edited.
            EditedManipulationManager = lExpectedManipulationManagers.FirstOrDefault();
          }
          // multiple managers
          // if multiple children of containing collection => current selected collection is the containing
          // but other manipulation managers and selected manipulators must be selected
          // this management of the visual selection is a bit dirty but works although updateselected manipulators
          // cannot be updated before manipulationmanager.editedmanipulationmanager has been updated so
          // selection / edition is split into 2 steps here
          else if ( lExpectedManipulationManagers.Count() > 1 &&
                      lExpectedManipulationManagers.OfType<CollectionManipulationManager>().
                                                    Select( item => item.Model ).Distinct().Count() == 1 )
          {
            // Several managers sharing one collection model: the first is edited unless that model
            // is already being edited. Only manipulators hosted by the edited manager are kept.
            // Example: expected [A1, A2] for model A while nothing is edited gives A1 edited and
            // A1's manipulators selected.
            CollectionManipulationManager refSingleModelManipulationManager = lExpectedManipulationManagers.First() as CollectionManipulationManager;

            // change edited manipulation manager once
            if ( EditedManipulationManager == null ||
                 ( EditedManipulationManager as CollectionManipulationManager ).Model != refSingleModelManipulationManager.Model )
            {
              // Changing EditedManipulationManager here also rebuilds the active managers, and
              // with them SelectableManipulators.
              EditedManipulationManager = lExpectedManipulationManagers.FirstOrDefault();
            }

            // unselect shared model manipulators which have owner = current manager

            // remove manipulators shared with edited manipulation manager
            lResultManipulators = lResultManipulators.Where( item => item.HostManager == EditedManipulationManager ).ToList();
          }
          else
          {
            // No expected manager, managers from different models, or a lone layer manager all
            // leave nothing edited.
            EditedManipulationManager = null;
          }
        }

        // select manipulators
        SelectedManipulators.Clear();

        // The final selection replaces the previous one entirely.
        foreach ( VisualManipulator refVisualManipulator in lResultManipulators )
        {
          SelectedManipulators.Add( refVisualManipulator );
        }

        // While manipulators are selected, the edited manager's adorner is hidden; case 1 and case
        // 2 show it instead.
        if ( EditedManipulationManager != null )
        {
          EditedManipulationManager.IsAdornerVisible = false;
        }
      }
    }

    /// <summary>
    /// Updates the viewport coordinates.
    /// </summary>
    private void UpdateViewportCoordinates()
    {
      if ( ScenePanel != null )
      {
        // The rectangle is centred on the panel and shifted by the translation. The right and
        // bottom edges are viewport size plus offset. Example: ViewPortX 800 and TranslateX 100
        // give fX = -(400 + 100) = -500 and fWidth = 800 - 500 = 300.
        double fX = -( ( ScenePanel.ViewPortX / 2.0 ) + ScenePanel.TranslateX );
        double fY = -( ( ScenePanel.ViewPortY / 2.0 ) + ScenePanel.TranslateY );
        // fWidth and fHeight are the right and bottom coordinates, not sizes.
        double fWidth = ScenePanel.ViewPortX + fX;
        double fHeight = ScenePanel.ViewPortY + fY;

        // update viewport bounds
        if ( m_refSpaceControlElement != null )
        {
          // Nothing happens until InitializeViewportCoordinates has stored the space control.
          try
          {
            // Both corners are mapped from space control coordinates to screen coordinates. WPF's
            // PointToScreen throws when the element is not attached to a presentation source; the
            // catch then leaves the previous corners.
            Point refTopLeftPoint = m_refSpaceControlElement.PointToScreen( new Point( fX, fY ) );
            Point refBottomRightPoint = m_refSpaceControlElement.PointToScreen( new Point( fWidth, fHeight ) );

            Viewport.UpperLeftCorner = refTopLeftPoint;
            Viewport.BottomRightCorner = refBottomRightPoint;
          }
          catch
          { }
        }
      }
    }

    /// <summary>
    /// Selects the edited manipulation manager.
    /// </summary>
    /// <returns>True on success.</returns>
    public bool SelectEditedManipulationManager()
    {
      // Selects the edited manager's design collection when it is not selected, or when other
      // items are selected with it. Returns false when nothing is edited, or when the collection
      // is already the sole selection.
      if ( EditedManipulationManager != null )
      {
        IFWObservableCollection<ISelectableObject> refSelection = ServicesLocator.Resolve<ISelectionService>().Selection;
        DesignLocalCollectionVM refCurrentCollection = ( EditedManipulationManager as CollectionManipulationManager ).DesignCollection;
        // Example: the collection is selected along with one visual, so the count is 2 and it is
        // reselected alone.
        if ( !refCurrentCollection.IsSelected || refSelection.Count() > 1 )
        {
          refCurrentCollection.Select.Execute( null );
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Climbs up the destop hierarchy.
    /// </summary>
    /// <returns>True on success.</returns>
    public bool ClimbUpEditedManipulationManager()
    {
      // Climbing takes two steps. The first call selects the edited collection. The next call,
      // with that collection selected, moves editing to the ancestor manager and has the
      // collection's manipulator request selection.
      if ( EditedManipulationManager != null && ( EditedManipulationManager as CollectionManipulationManager ).DesignCollection != null )
      {
        if ( ( EditedManipulationManager as CollectionManipulationManager ).DesignCollection.IsSelected )
        {
          VisualManipulator refManipulator = ( EditedManipulationManager as CollectionManipulationManager ).CollectionManipulator;
          if ( refManipulator != null )
          {
            // The coercion applies, so an ancestor layer manager results in null. The remembered
            // manager is cleared so lookups do not return to the level just left.
            EditedManipulationManager = EditedManipulationManager.FindAncestor<ManipulationManager>( false );
            m_refEditedManipulationManagerBeforeNullified = null;
            // The collection is now chosen as a visual of the parent level.
            refManipulator.RaiseSelectionRequested();
            return true;
          }
        }
        else
        {
          ( EditedManipulationManager as CollectionManipulationManager ).DesignCollection.Select.Execute( null );
          // Returns false only when nothing is edited, or when the selected collection has no
          // collection manipulator.
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Registers manipulator in design view.
    /// </summary>
    public void RegisterManipulator( VisualManipulator refManipulator )
    {
      // One model can have several manipulators, each registered in its model's list. Registering
      // the same manipulator twice adds it twice.
      if ( !m_mapVisualToManipulators.ContainsKey( refManipulator.Model ) )
      {
        List<VisualManipulator> lManipulators = new List<VisualManipulator>();
        lManipulators.Add( refManipulator );
        m_mapVisualToManipulators[ refManipulator.Model ] = lManipulators;
      }
      else
      {
        m_mapVisualToManipulators[ refManipulator.Model ].Add( refManipulator );
      }
    }

    /// <summary>
    /// Unregisters manipulator in design view.
    /// </summary>
    public void UnregisterManipulator( VisualManipulator refManipulator )
    {
      // Removes one occurrence and drops the model's entry once its list is empty, so ContainsKey
      // means at least one manipulator exists.
      if ( m_mapVisualToManipulators.ContainsKey( refManipulator.Model ) )
      {
        List<VisualManipulator> lManipulators = m_mapVisualToManipulators[ refManipulator.Model ];
        lManipulators.Remove( refManipulator );
        if ( lManipulators.Count() == 0 )
        {
          m_mapVisualToManipulators.Remove( refManipulator.Model );
        }
      }
    }

    public void RegisterManipulationManager( CollectionManipulationManager refManipulationManager )
    {
      // Several managers can share one collection model. Lookups by model take the first
      // registered one with FirstOrDefault.
      if ( !m_mapCollectionToManipulationManager.ContainsKey( refManipulationManager.Model ) )
      {
        List<CollectionManipulationManager> lManipulationManagers = new List<CollectionManipulationManager>();
        lManipulationManagers.Add( refManipulationManager );
        m_mapCollectionToManipulationManager[ refManipulationManager.Model ] = lManipulationManagers;
      }
      else
      {
        m_mapCollectionToManipulationManager[ refManipulationManager.Model ].Add( refManipulationManager );
      }
    }

    /// <summary>
    /// Like UnregisterManipulator, the model's entry is dropped when its list becomes empty.
    /// </summary>
    public void UnregisterManipulationManager( CollectionManipulationManager refManipulationManager )
    {
      if ( m_mapCollectionToManipulationManager.ContainsKey( refManipulationManager.Model ) )
      {
        List<CollectionManipulationManager> lManipulationManagers = m_mapCollectionToManipulationManager[ refManipulationManager.Model ];
        lManipulationManagers.Remove( refManipulationManager );
        if ( lManipulationManagers.Count() == 0 )
        {
          m_mapCollectionToManipulationManager.Remove( refManipulationManager.Model );
        }
      }

      // Lookups must not start from a manager that is no longer registered.
      if ( m_refEditedManipulationManagerBeforeNullified == refManipulationManager )
      {
        m_refEditedManipulationManagerBeforeNullified = null;
      }

      if ( EditedManipulationManager == refManipulationManager )
      {
        EditedManipulationManager = null;
        // Setting EditedManipulationManager to null just stored the removed manager as the
        // remembered one, so it is cleared again here.
        m_refEditedManipulationManagerBeforeNullified = null;
      }
    }

    /// <summary>
    /// Returns associated manipulator of given visual.
    /// Checks inside the hierarchy of manipulation managers for the best editor.
    /// ie in order of priority:
    /// - edited manipulation manager.
    /// - parent manipulation managers.
    /// ie visuals above edited manipulation manager cannot be selected but from the edited collection
    /// instance had been created in a collection above edited collection.
    /// </summary>
    public VisualManipulator GetAssociatedManipulator( ContainableVisualModel refVisual )
    {
      // The manipulator is looked up in the manager of the visual's nearest collection ancestor.
      CollectionModel refCollectionModel = refVisual.FindAncestor<CollectionModel>( false );

      // Side effect: UpdateSelectedManipulators reads this field right after the call, even when
      // no manipulator is returned.
      m_refLastManipulationManagerForRequestedManipulator = GetAssociatedManipulationManager( refCollectionModel );
      if ( m_refLastManipulationManagerForRequestedManipulator != null )
      {
        // Returns null when the manager's default edition manipulator is not a VisualManipulator.
        return m_refLastManipulationManagerForRequestedManipulator.GetDefaultEditionManipulatorForModel( refVisual, m_bListenForMissingManipulatorCreation ) as VisualManipulator;
      }

      return null;
    }

    /// <summary>
    /// Returns associated manipulator of the visual edited through the given design view model.
    /// </summary>
    public VisualManipulator GetAssociatedManipulator( DesignLocalVisualVM refVisual )
    {
      // The design view model's Model is expected to be a containable visual model.
      return GetAssociatedManipulator( refVisual.Model as ContainableVisualModel );
    }

    /// <summary>
    /// Returns the associated manipulation manager for the given model.
    /// Search path.
    /// - entry point is EditedManipulationManager
    /// - find ancestor until PresentationContainer is found => this is the root (home) of our current hierarchy
    /// - grab all known manipulation managers associated with models in the ancestor and their parent until our
    ///   entry point is found
    /// - climb down editing path to find the manager associated with the entry model (parameter)
    /// Called by view models, which descriptor are related to collections ; returns the editor of the collection.
    /// </summary>
    public CollectionManipulationManager GetAssociatedManipulationManager( CollectionModel refCollectionModel )
    {
      // A null model yields null.
      if ( refCollectionModel != null )
      {
        Dictionary<CollectionModel, CollectionManipulationManager> mapCacheCMM = new Dictionary<CollectionModel, CollectionManipulationManager>();
        // The starting point is the edited manager, or the remembered one while nothing is edited.
        CollectionManipulationManager refFirstManager = m_refEditedManipulationManagerBeforeNullified;

        // editedmanipulation manager -> managers hierarchy
        if ( EditedManipulationManager != null )
        {
          refFirstManager = EditedManipulationManager as CollectionManipulationManager;
        }

        // Walks up the manager tree while the manager's model lives in a TemplateContext, caching
        // model to manager, so the walk below can stop at any of these cached levels.
        while ( refFirstManager != null && refFirstManager.Model != null && refFirstManager.Model.VisualContext is TemplateContext )
        {
          mapCacheCMM[ refFirstManager.Model ] = refFirstManager;
          refFirstManager = refFirstManager.FindAncestor<CollectionManipulationManager>( false );
        }

        // build hierarchy until we find a cached manager

        CollectionModel refCurrentModel = refCollectionModel;
        // Models passed on the way up, kept outermost first for the descent.
        List<CollectionModel> refCollectionHierarchy = new List<CollectionModel>();
        ManipulationManager refStartingManager = null;
        // Climbs from the requested model until it reaches a PresentationContext model with a
        // registered manager, or a cached template model. If neither is found before the top, the
        // start stays null and the method returns null.
        while ( refCurrentModel != null )
        {
          // A PresentationContext model without a registered manager is added to the path like any
          // other model, and the climb goes on.
          if ( refCurrentModel.VisualContext is PresentationContext )
          {
            if ( m_mapCollectionToManipulationManager.ContainsKey( refCurrentModel ) &&
                 ( refStartingManager = m_mapCollectionToManipulationManager[ refCurrentModel ].FirstOrDefault() ) != null )
            {
              break;
            }
          }
          else if ( mapCacheCMM.ContainsKey( refCurrentModel ) )
          {
            refStartingManager = mapCacheCMM[ refCurrentModel ];
            break;
          }

          // add the collection to the start of the array
          refCollectionHierarchy.Insert( 0, refCurrentModel );

          refCurrentModel = refCurrentModel.FindAncestor<CollectionModel>( false );
        }

        // climb down the hierarchy until we find entry model
        CollectionManipulationManager refCurrentCollectionManager = refStartingManager as CollectionManipulationManager;
        // Descends from the start through each collected model. Example: layer L (registered)
        // contains T1 containing T2, and T2 is requested, so the path is [T1, T2] and the result
        // is L's manager for T1, then T1's manager for T2. If the requested model itself is
        // registered, the path is empty and its manager is returned directly.
        while ( refCurrentCollectionManager != null && refCollectionHierarchy.Count() != 0 )
        {
          // Any level without a default edition manager ends the search with null.
          refCurrentCollectionManager = refCurrentCollectionManager.GetDefaultEditionManipulationManagerForModel( refCollectionHierarchy.First() ) as CollectionManipulationManager;

          if ( refCurrentCollectionManager != null )
          {
            refCollectionHierarchy.RemoveAt( 0 );
          }
          else
          {
            return null;
          }
        }

        return refCurrentCollectionManager;
      }

      return null;
    }

    /// <summary>
    /// Returns the associated manipulation manager for the given collection view model.
    /// </summary>
    public CollectionManipulationManager GetAssociatedManipulationManager( CollectionVM refCollectionVM )
    {
      // Unlike the model lookup, this picks the registered manager bound to this exact collection
      // view model, which separates managers that share one model.
      CollectionModel refCollectionModel = refCollectionVM.Model;
      if ( m_mapCollectionToManipulationManager.ContainsKey( refCollectionModel ) )
      {
        return m_mapCollectionToManipulationManager[ refCollectionModel ].OfType<CollectionManipulationManager>().
          FirstOrDefault( item => item.Collection == refCollectionVM );
      }
      return null;
    }

    /// <summary>
    /// Unselects all selected visuals in design view.
    /// </summary>
    public void UnselectItems()
    {
      // The selected space becomes the whole selection, replacing the current one.
      ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();
      refSelectionService.Select( refSelectionService.GetSelectedSpace(), true );
    }

    /// <summary>
    /// Selects a manipulator.
    /// </summary>
    /// <param name="refManipulator">The manipulator to select.</param>
    /// <param name="bUnselectOther">True if others should be unselected, else false.</param>
    protected void SelectManipulator( VisualManipulator refManipulator, bool bUnselectOther = false )
    {
      // The requester is set only for the duration of Select. If that call leads to
      // UpdateSelectedManipulators, this manipulator wins for its model.
      m_refLastManipulatorRequestingSelection = refManipulator;
      ServicesLocator.Resolve<ISelectionService>().Select( refManipulator.Model, bUnselectOther );
      m_refLastManipulatorRequestingSelection = null;
    }

    /// <summary>
    /// Loads ServicesLocator.
    /// </summary>
    public void Load( IIFWServicesLocator services )
    {
      // Only the stored locator is replaced; handlers subscribed through the earlier locator stay
      // where they are.
      ServicesLocator = services;
    }

    /// <summary>
    /// Updates the viewport coordinates.
    /// </summary>
    public void InitializeViewportCoordinates()
    {
      // Looks up the space composite with the "ScMM_CVC" key and follows its definition to the
      // runtime ScreenVM. If its visual control is a FrameworkElement, it is kept as the reference
      // element for screen mapping.
      if ( ServicesLocator != null && SpaceModel != null && ServicesLocator.HasService<IDesignCompositeManager>() )
      {

        // Retrieve Screen
        DesignLocalCompositeVM refSpaceCVC = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( SpaceModel, "ScMM_CVC" );

        // Any step of the wrong type leaves m_refSpaceControlElement as it was.
        if ( refSpaceCVC is DesignLocalSpaceVM )
        {
          DesignLocalSpaceVM refSpaceLocal = refSpaceCVC as DesignLocalSpaceVM;

          if ( refSpaceLocal.Definition is DesignLocalSpaceDefinitionVM )
          {
            DesignLocalSpaceDefinitionVM refDSpace = refSpaceLocal.Definition as DesignLocalSpaceDefinitionVM;


            if ( refDSpace.RuntimeInstanceId is ScreenVM )
            {
              ScreenVM refScreenVM = refDSpace.RuntimeInstanceId as ScreenVM;

              if ( refScreenVM.VisualControl is FrameworkElement )
              {
                m_refSpaceControlElement = refScreenVM.VisualControl as FrameworkElement;
              }
            }
          }

          // The composite is released with the same key used to obtain it.
          refSpaceLocal.RemoveReference( "ScMM_CVC" );
        }
      }

      // Recomputes the corners with whatever element is now stored.
      UpdateViewportCoordinates();
    }

    /// <summary>
    /// Disposes the manipulation manager.
    /// </summary>
    public override void Dispose()
    {
      // clear events
      CurrentSelection.Dispose();
      // The setter unhooks the item handlers from the disposed view.
      CurrentSelection = null;

      // The selection service is resolved before ServicesLocator is cleared at the end.
      ServicesLocator.Resolve<ISelectionService>().SelectionChanged -= OnSelectionChanged;

      // Removes the three tree handlers added in the constructor.
      RemoveTreeEventHandler( ManipulatorSelectionRequestedEventArgs.ManipulatorSelectionRequestedEvent, new ManipulatorSelectionRequestedEventHandler( OnManipulatorSelectionRequested ) );
      RemoveTreeEventHandler( ManipulationManagerEditionRequestedEventArgs.ManipulationManagerEditionRequestedEvent, new ManipulationManagerEditionRequestedEventHandler( OnManipulationManagerEditionRequest ) );
      RemoveTreeEventHandler( ManipulatorAddedEventArgs.ManipulatorAddedEvent, new ManipulatorAddedEventHandler( OnManipulatorAdded ) );

      // clear properties
      ActiveManipulationManagers.Clear();
      // Collections are cleared before being set to null. ActiveManipulationManagers is cleared
      // first, which deactivates its managers and unhooks their manipulator events. Its setter
      // also throws if the old collection still holds items.
      SelectedManipulators.Clear();
      SelectableManipulators.Clear();
      ActiveManipulators.Clear();

      // Each setter unhooks its handlers from the old, now empty, collection.
      ActiveManipulationManagers = null;
      SelectedManipulators = null;
      SelectableManipulators = null;
      ActiveManipulators = null;
      // Cleared last because the calls above still need it.
      ServicesLocator = null;

      // Base disposal runs after this class has released its own hooks.
      base.Dispose();
    }
  }
}
