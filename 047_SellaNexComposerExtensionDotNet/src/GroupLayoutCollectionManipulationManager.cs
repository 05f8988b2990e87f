/*
 * Turns drops, moves between collections, offsets and screen rectangles into DesignPropertiesSet
 * values (Width and Height, and container X, Y and Orientation) for items of a group-layout
 * collection. Wherever the view is scaled, view pixels are divided by ComputeRatio to get design
 * units. While IsActive is true, every child manipulator whose container is a group container is
 * registered: its rotated extent is kept as an axis-aligned box in m_mapManipulatorToBoundingBox,
 * and manipulators asking for no alignment lines are counted. Container geometry changes,
 * manipulator list changes and selection changes all end in AlignmentRefreshNeeded, and
 * ComputeAlignmentLines builds lines from the stored boxes. Initialize attaches a selection
 * handler that Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Scene.Plugin.Composer;
using Scene.Plugin.Composer.Controls;
using Scene.Plugin.Composer.Manipulation;
using Scene.Plugin.Composer.Manipulation.Managers;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Collections.CollectionViewControls;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Composer.Common.Infos;
using SellaNex.Layouts;
using System.Windows.Media;
using Scene.Plugin.Composer.View;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Services;
using SellaNex.Assets.Infos;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Common;
using SellaNex.Composer.Extension.DotNet.Alignment;
using SellaNex.Composer.Extension.DotNet.Controls;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.View;
using SellaNex.Helpers;


namespace SellaNex.Composer.Extension.DotNet
{
  public partial class GroupLayoutCollectionManipulationManager
    : CollectionManipulationManager
    , IAlignmentManipulationManager
    , ISelectableManipulator
  {
    #region Fields and Properties

    #region Selection

    // The group layout manager has no content edit mode.
    bool ISelectableManipulator.IsEdited { get { return false; } }

    /// <summary>
    /// This is the backing field for IsSelected. Writing it directly skips HandleIsSelectedChanged,
    /// the property notification and IsSelectedChanged, which the setter runs in that order.
    /// </summary>
    protected bool m_refIsSelected = false;
    public bool IsSelected
    {
      get
      {
        return this.m_refIsSelected;
      }
      set
      {
        // The old value is captured before assignment so that the handler and the event receive
        // both values. Setting the value the property already has returns with no notification at
        // all.
        bool refOldValue = this.m_refIsSelected;

        if ( this.m_refIsSelected != value )
        {
          this.m_refIsSelected = value;
          // HandleIsSelectedChanged runs first and raises the routed SelectionChanged tree event;
          // PropertyChanged and then the typed IsSelectedChanged event follow.
          this.HandleIsSelectedChanged( refOldValue, this.m_refIsSelected );
          this.NotifyPropertyChanged( "IsSelected" );

          this.RaiseIsSelectedChanged( refOldValue, this.m_refIsSelected );
        }
      }
    }

    /// <summary>
    /// The value of the property "IsSelected" has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

    /// <summary>
    /// Raises the IsSelectedChanged event.
    /// </summary>
    /// <param name="refOldValue"></param>
    /// <param name="refNewValue"></param>
    protected void RaiseIsSelectedChanged( bool refOldValue, bool refNewValue )
    {
      // This guard handles the case of no subscribers, since invoking a null event delegate throws
      // NullReferenceException.
      if ( this.IsSelectedChanged != null )
      {
        this.IsSelectedChanged(
          this
          , new IFWPropertyChangedEventArgs<bool>( refOldValue, refNewValue ) );
      }
    }

    #endregion

    #region Alignment

    /// <summary>
    /// A resize panel that encapsulates the collection node view.
    /// </summary>
    protected IFWResizePanel refResizePanel;

    /// <summary>
    /// The bounding box of each manipulator that takes part in the alignment.
    /// </summary>
    protected Dictionary<Manipulator, Rect> m_mapManipulatorToBoundingBox = new Dictionary<Manipulator, Rect>();

    /// <summary>
    /// The collection node view size scaling ratio in width.<see cref="refResizePanel"/>
    /// </summary>
    protected double m_dWidthRatio = 1;

    /// <summary>
    /// The collection node view size scaling ratio in height.<see cref="refResizePanel"/>
    /// </summary>
    protected double m_dHeightRatio = 1;

    /// <summary>
    /// RegisterManipulatorForAlignment, UnregisterManipulatorFromAlignment and
    /// OnManipulatorNoAlignmentLinesChanged keep this count. It tracks how many registered
    /// manipulators currently have NoAlignmentLines set, and ComputeAlignmentLines produces lines
    /// only while it is 0.
    /// </summary>
    protected int m_refManipulatorsRequestingNoAlignmentLines = 0;

    /// <summary>
    /// The number of manipulators that are currently requesting no alignment lines.
    /// </summary>
    public int ManipulatorsRequestingNoAlignmentLines
    {
      get
      {
        return this.m_refManipulatorsRequestingNoAlignmentLines;
      }
      set
      {
        int refOldValue = this.m_refManipulatorsRequestingNoAlignmentLines;

        // Only a real change goes on to HandleManipulatorsRequestingNoAlignmentLinesChanged, which
        // raises AlignmentRefreshNeeded; property notification and the typed event come after it.
        // For example, going from 0 to 1 makes the next ComputeAlignmentLines return two empty
        // lists.
        if ( this.m_refManipulatorsRequestingNoAlignmentLines != value )
        {
          this.m_refManipulatorsRequestingNoAlignmentLines = value;
          this.HandleManipulatorsRequestingNoAlignmentLinesChanged( refOldValue, this.m_refManipulatorsRequestingNoAlignmentLines );
          this.NotifyPropertyChanged( "ManipulatorsRequestingNoAlignmentLines" );

          this.RaiseManipulatorsRequestingNoAlignmentLinesChanged( refOldValue, this.m_refManipulatorsRequestingNoAlignmentLines );
        }
      }
    }

    /// <summary>
    /// The value of the property "ManipulatorsRequestingNoAlignmentLines" has changed.
    /// </summary>
    public event IFWPropertyChangedEventHandler<int> ManipulatorsRequestingNoAlignmentLinesChanged;

    /// <summary>
    /// Raises the ManipulatorsRequestingNoAlignmentLinesChanged event.
    /// </summary>
    /// <param name="refOldValue"></param>
    /// <param name="refNewValue"></param>
    protected void RaiseManipulatorsRequestingNoAlignmentLinesChanged( int refOldValue, int refNewValue )
    {
      // Same null guard as for IsSelectedChanged.
      if ( this.ManipulatorsRequestingNoAlignmentLinesChanged != null )
      {
        this.ManipulatorsRequestingNoAlignmentLinesChanged(
          this
          , new IFWPropertyChangedEventArgs<int>( refOldValue, refNewValue ) );
      }
    }

    /// <summary>
    /// Indicates that all the alignment manipulators are to refresh all theirs align status.
    /// </summary>
    public event EventHandler AlignmentRefreshNeeded;

    /// <summary>
    /// Raises the AlignmentRefreshNeeded event.
    /// </summary>
    protected void RaiseAlignmentRefreshNeeded()
    {
      // Listeners receive this manager as the sender and null in place of EventArgs.
      if ( this.AlignmentRefreshNeeded != null )
      {
        this.AlignmentRefreshNeeded( this, null );
      }
    }

    #endregion

    /// <summary>
    /// The list of the states a collection manipulation manager can accept.
    /// </summary>
    private string[] m_strContainerArray = { "Resize", "Scale", "No resize" };

    #endregion

    #region Events

    /// <summary>
    /// Indicates that the manipulator wants to be selected.
    /// </summary>
    public event ManipulatorSelectionRequestedEventHandler SelectionRequested
    {
      add
      {
        // No delegate field backs this event. Handlers are stored by the tree-event mechanism
        // under ManipulatorSelectionRequestedEvent and are reached only through RaiseEvent.
        this.AddTreeEventHandler( ManipulatorSelectionRequestedEventArgs.ManipulatorSelectionRequestedEvent, value );
      }
      remove
      {
        this.RemoveTreeEventHandler( ManipulatorSelectionRequestedEventArgs.ManipulatorSelectionRequestedEvent, value );
      }
    }

    /// <summary>
    /// Raises the SelectionRequested event.
    /// </summary>
    public void RaiseSelectionRequested()
    {
      // This manager is passed as both constructor arguments of the event args.
      this.RaiseEvent( new ManipulatorSelectionRequestedEventArgs( this, this ) );
    }

    /// <summary>
    /// Indicates that the value of the property <see cref="ISelectableManipulator.IsSelected"/>
    /// has changed.
    /// </summary>
    public event ManipulatorIsSelectedChangedEventHandler SelectionChanged
    {
      add
      {
        // Handlers are stored under ManipulatorIsSelectedChangedEvent, the same tree event that
        // Initialize subscribes OnManipulatorIsSelectedChanged to.
        this.AddTreeEventHandler( ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, value );
      }
      remove
      {
        this.RemoveTreeEventHandler( ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, value );
      }
    }

    /// <summary>
    /// Raises the SelectionChanged event.
    /// </summary>
    public void RaiseSelectionChanged()
    {
      // HandleIsSelectedChanged calls this, so each real IsSelected change raises it once.
      this.RaiseEvent( new ManipulatorIsSelectedChangedEventArgs( this, this ) );
    }

    #endregion

    #region Constructor(s)

    /// <summary>
    /// Default constructor.
    /// </summary>
    public GroupLayoutCollectionManipulationManager()
      : base()
    {
    }
    #endregion

    #region Handler(s)
    /// <summary>
    /// Called when the property <see cref="IsSelected"/> changes.
    /// </summary>
    /// <param name="refOldValue"></param>
    /// <param name="refNewValue"></param>
    protected virtual void HandleIsSelectedChanged( bool refOldValue, bool refNewValue )
    {
      // An override that skips this call stops SelectionChanged from being raised when IsSelected
      // changes.
      this.RaiseSelectionChanged();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Called when the property <see cref="AbstractManipulationManager.IsActive"/> changes.
    /// </summary>
    /// <param name="refOldValue"></param>
    /// <param name="refNewValue"></param>
    protected override void HandleIsActiveChanged( bool refOldValue, bool refNewValue )
    {
      // Base activation handling runs before any alignment registration or unregistration.
      base.HandleIsActiveChanged( refOldValue, refNewValue );

      #region Register / unregister alignment

      // On activation, every current manipulator is registered by the loop, and ItemAdded and
      // ItemRemoved then cover later changes. Because the subscription happens after the loop, the
      // existing manipulators are registered only once, by the loop.
      if ( refNewValue )
      {
        foreach ( Manipulator refManipulator in this.Manipulators )
        {
          this.RegisterManipulatorForAlignment( refManipulator );
        }

        this.Manipulators.ItemAdded += new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>( OnIsActiveManipulatorItemAdded );
        this.Manipulators.ItemRemoved += new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>( OnIsActiveManipulatorItemRemoved );
      }
      else
      {
        // Deactivation reverses the registration for each manipulator: its box goes, its container
        // PropertyChanged subscription goes, and its share of the no-alignment-lines count goes.
        foreach ( Manipulator refManipulator in this.Manipulators )
        {
          this.UnregisterManipulatorFromAlignment( refManipulator );
        }
        // A freshly created delegate still removes the earlier one, because .NET delegates compare
        // equal when their target and method match.
        this.Manipulators.ItemAdded -= new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>( OnIsActiveManipulatorItemAdded );
        this.Manipulators.ItemRemoved -= new EventHandler<SellaNex.Events.IFWGenericEventArgs<object>>( OnIsActiveManipulatorItemRemoved );
      }
      #endregion
    }

    /// <summary>
    /// This handler is subscribed only while IsActive is true; manipulators added while inactive
    /// are picked up by the loop at the next activation.
    /// </summary>
    protected void OnIsActiveManipulatorItemAdded( object sender, SellaNex.Events.IFWGenericEventArgs<object> e )
    {
      // A Param that is not a Manipulator becomes null, and the type test in
      // RegisterManipulatorForAlignment then skips it.
      this.RegisterManipulatorForAlignment( e.Param as Manipulator );
      this.RaiseAlignmentRefreshNeeded();
    }

    protected void OnIsActiveManipulatorItemRemoved( object sender, SellaNex.Events.IFWGenericEventArgs<object> e )
    {
      this.UnregisterManipulatorFromAlignment( e.Param as Manipulator );
      this.RaiseAlignmentRefreshNeeded();
    }
    /// <summary>
    /// Only VisualManipulator instances take part in alignment; any other manipulator passes
    /// through without effect.
    /// </summary>
    protected void RegisterManipulatorForAlignment( Manipulator refManipulator )
    {
      if ( refManipulator is VisualManipulator )
      {
        var refChildVM = ( refManipulator as VisualManipulator ).Visual;

        // Only visuals inside a group container get a bounding box and a PropertyChanged
        // subscription, so other visuals never appear in alignment computations.
        if ( refChildVM.ContainerInterface is IIFWGroupContainerFamily )
        {
          refChildVM.ContainerInterface.PropertyChanged += new PropertyChangedEventHandler( this.OnGroupLayoutContainerPropertyChanged );

          this.UpdateManipulatorBoundingBox( refManipulator );
        }

        if ( refManipulator is IAlignmentLinesControllerManipulator )
        {
          // The current state is counted once here. Later changes are counted by
          // OnManipulatorNoAlignmentLinesChanged, which is subscribed just below.
          if (( refManipulator as IAlignmentLinesControllerManipulator ).NoAlignmentLines )
          {
            this.ManipulatorsRequestingNoAlignmentLines = ( this.ManipulatorsRequestingNoAlignmentLines + 1 );
          }

          ( refManipulator as IAlignmentLinesControllerManipulator ).NoAlignmentLinesChanged += OnManipulatorNoAlignmentLinesChanged;
        }
      }
    }

    /// <summary>
    /// This mirrors RegisterManipulatorForAlignment step by step, so a register followed by an
    /// unregister leaves the map, the subscriptions and the count as they were before.
    /// </summary>
    protected void UnregisterManipulatorFromAlignment( Manipulator refManipulator )
    {
      if ( refManipulator is VisualManipulator )
      {
        var refChildVM = ( refManipulator as VisualManipulator ).Visual;

        if ( refChildVM.ContainerInterface is IIFWGroupContainerFamily )
        {
          refChildVM.ContainerInterface.PropertyChanged -= new PropertyChangedEventHandler( this.OnGroupLayoutContainerPropertyChanged );

          // Dictionary.Remove returns false without throwing when no box was stored.
          m_mapManipulatorToBoundingBox.Remove( refManipulator );
          this.RaiseAlignmentRefreshNeeded();
        }

        if ( refManipulator is IAlignmentLinesControllerManipulator )
        {
          if (( refManipulator as IAlignmentLinesControllerManipulator ).NoAlignmentLines )
          {
            // Decrementing on the current value matches the bookkeeping. Registered while false
            // adds 0, switching to true adds 1 through the handler, and unregistering while true
            // subtracts 1, so the net change is 0.
            this.ManipulatorsRequestingNoAlignmentLines = ( this.ManipulatorsRequestingNoAlignmentLines - 1 );
          }

          ( refManipulator as IAlignmentLinesControllerManipulator ).NoAlignmentLinesChanged -= OnManipulatorNoAlignmentLinesChanged;
        }
      }
    }

    protected void OnManipulatorIsSelectedChanged( IFWTreeViewModel refSource, ManipulatorIsSelectedChangedEventArgs refArgs )
    {
      // Selection changes move manipulators between the selected (reference) and unselected
      // (target) sets of ComputeAlignmentLines, so the lines are refreshed, but only while the
      // manager is active.
      if ( this.IsActive )
      {
        this.RaiseAlignmentRefreshNeeded();
      }
    }

    protected void OnGroupLayoutContainerPropertyChanged( object sender, PropertyChangedEventArgs e )
    {
      IFWContainerVM refContainer = sender as IFWContainerVM;
      #region Update the positionning

      // Only these five geometry properties trigger a recompute of the box; any other property
      // change is ignored.
      if ( e.PropertyName == "X" || e.PropertyName == "Y"
          || e.PropertyName == "Width" || e.PropertyName == "Height"
          || e.PropertyName == "Orientation" )
      {
        // m_mapChildrenToManipulator, a base field, maps a visual to its manipulator; visuals
        // without an entry are skipped.
        if ( refContainer.Visual != null && m_mapChildrenToManipulator.ContainsKey( refContainer.Visual ) )
        {
          VisualManipulator refManipulator = m_mapChildrenToManipulator[refContainer.Visual];
          this.UpdateManipulatorBoundingBox( refManipulator );
        }
      }

      #endregion
    }

    protected void OnManipulatorNoAlignmentLinesChanged( object sender, IFWPropertyChangedEventArgs<bool> args )
    {
      // True adds one request and false removes one. The setter then raises AlignmentRefreshNeeded
      // when the count actually changed.
      if ( args.NewValue )
      {
        this.ManipulatorsRequestingNoAlignmentLines = ( this.ManipulatorsRequestingNoAlignmentLines + 1 );
      }
      else
      {
        this.ManipulatorsRequestingNoAlignmentLines = ( this.ManipulatorsRequestingNoAlignmentLines - 1 );
      }
    }

    protected virtual void HandleManipulatorsRequestingNoAlignmentLinesChanged( int refOldValue, int refNewValue )
    {
      // Any change in the count can switch lines on or off, so alignment is refreshed each time.
      this.RaiseAlignmentRefreshNeeded();
    }

    /// <summary>
    /// Returns the uniform scale from design units to view pixels, or 1 when the scale cannot be
    /// computed.
    /// </summary>
    protected double ComputeRatio()
    {
      double dRatio = 1;

      if ( this.Collection != null )
      {
        IFWGroupCollectionViewVM refCollectionView =
          this.Collection.CollectionView as IFWGroupCollectionViewVM;

        // The view, both initial sizes and both actual sizes must be present and non-zero;
        // otherwise the ratio stays 1 and no division by zero happens.
        if ( this.ViewControl != null
          && refCollectionView != null && refCollectionView.InitialWidth != 0 && refCollectionView.InitialHeight != 0
          && ( this.ViewControl as FrameworkElement ).ActualWidth != 0 && ( this.ViewControl as FrameworkElement ).ActualHeight != 0 )
        {
          double dRatioWidth = ( this.ViewControl as FrameworkElement ).ActualWidth / refCollectionView.InitialWidth;
          double dRatioHeight = ( this.ViewControl as FrameworkElement ).ActualHeight / refCollectionView.InitialHeight;
          // The smaller axis ratio wins. For example, a view of 400 by 300 over an initial 800 by
          // 400 gives 0.5 and 0.75, so the result is 0.5.
          dRatio = Math.Min( dRatioWidth, dRatioHeight );
        }
      }

      return dRatio;
    }

    protected void UpdateManipulatorBoundingBox( Manipulator refManipulator )
    {
      // The old box is removed first, so a failure below leaves no stale box in the alignment map.
      m_mapManipulatorToBoundingBox.Remove( refManipulator );

      try
      {
        if ( refManipulator is VisualManipulator )
        {
          var refChildVM = ( refManipulator as VisualManipulator ).Visual;

          if ( refChildVM.ContainerInterface is IIFWGroupContainerFamily )
          {
            IIFWGroupContainerFamily refGroupContainer = refChildVM.ContainerInterface as IIFWGroupContainerFamily;

            //find the resize panel
            if ( ViewControl != null )
              refResizePanel = IFWVisualHelper.FindDescendants<IFWResizePanel>( ViewControl as IFWGroupCollectionViewControl );
            //calculate the ratio
            if ( refResizePanel != null )
            {
              // These ratios compare the resize panel's rendered size with its content size. They
              // stay in the fields, so when no panel is found the previous ratios (initially 1)
              // are used again.
              m_dWidthRatio = this.refResizePanel.ActualWidth / this.refResizePanel.ContentWidth;
              m_dHeightRatio = this.refResizePanel.ActualHeight / this.refResizePanel.ContentHeight;
            }

            // The rotation is centred on the X and Y scaled by the resize-panel ratios, like the
            // corners.
            Matrix refResult = Matrix.Identity;
            // WPF's Matrix.RotateAt takes degrees. The pivot is the scaled container centre, so
            // the corners turn around the item's own centre.
            refResult.RotateAt( refGroupContainer.Orientation, refGroupContainer.X * m_dWidthRatio, refGroupContainer.Y * m_dHeightRatio );

            double dContainerX = refGroupContainer.X;
            double dContainerY = refGroupContainer.Y;
            // Container X and Y are the item's centre, so each corner is the centre plus or minus
            // half the size, all scaled. Centre (100, 100) with size 40 by 20 at ratio 1 gives
            // corners from (80, 90) to (120, 110).
            Point refTopLeft = new Point(
              dContainerX * m_dWidthRatio - refGroupContainer.Width * m_dWidthRatio / 2,
              dContainerY * m_dHeightRatio - refGroupContainer.Height * m_dHeightRatio / 2 );
            Point refTopRight = new Point(
              dContainerX * m_dWidthRatio + refGroupContainer.Width * m_dWidthRatio / 2,
              dContainerY * m_dHeightRatio - refGroupContainer.Height * m_dHeightRatio / 2 );
            Point refBottomLeft = new Point(
              dContainerX * m_dWidthRatio - refGroupContainer.Width * m_dWidthRatio / 2,
              dContainerY * m_dHeightRatio + refGroupContainer.Height * m_dHeightRatio / 2 );
            Point refBottomRight = new Point(
              dContainerX * m_dWidthRatio + refGroupContainer.Width * m_dWidthRatio / 2,
              dContainerY * m_dHeightRatio + refGroupContainer.Height * m_dHeightRatio / 2 );

            Point[] refResultPoints = new Point[4];
            // All four corners are rotated, because any of them can become an extreme of the
            // rotated rectangle.
            refResultPoints[0] = refResult.Transform( refTopLeft );
            refResultPoints[1] = refResult.Transform( refTopRight );
            refResultPoints[2] = refResult.Transform( refBottomLeft );
            refResultPoints[3] = refResult.Transform( refBottomRight );

            // The minimums start at Double.MaxValue and the maximums at Double.MinValue, the most
            // negative double, so the first corner sets all four.
            double dminX = Double.MaxValue;
            double dmaxX = Double.MinValue;
            double dminY = Double.MaxValue;
            double dmaxY = Double.MinValue;

            for ( int i = 0; i < 4; i++ )
            {
              dminX = Math.Min( dminX, refResultPoints[i].X );
              dmaxX = Math.Max( dmaxX, refResultPoints[i].X );
              dminY = Math.Min( dminY, refResultPoints[i].Y );
              dmaxY = Math.Max( dmaxY, refResultPoints[i].Y );
            }
            // This is the axis-aligned box around the rotated corners. The 40 by 20 example
            // rotated 90 degrees becomes (90, 80) to (110, 120).
            Rect refResultRect = new Rect( new Point( dminX, dminY ), new Point( dmaxX, dmaxY ) );
            this.m_mapManipulatorToBoundingBox[refManipulator] = refResultRect;
          }
        }

        // The refresh is raised inside the try, so a failed computation raises no refresh.
        this.RaiseAlignmentRefreshNeeded();
      }
      catch ( Exception ) { }
    }

    private void ResetContainer( ContainableVisualModel refItemBeingAdded, DesignPropertiesSet refPropertiesSet )
    {
      // AssetModel and CollectionModel use different design-library lookups; other item types get
      // nothing merged.
      if ( refItemBeingAdded is AssetModel )
      {
        AbstractPlayerPerspectiveProviderVM refPlayerPerspectiveProvider =
          this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider;

        // A null provider or a null DesignLibrary skips the merge entirely.
        if ( refPlayerPerspectiveProvider != null
          && refPlayerPerspectiveProvider.DesignLibrary != null
          )
        {
          // The initializer is requested under the group collection view's registered name.
          IFWCollectionViewInfos refCollectionViewInfo = IFWCollectionViewInfos.GetInfosForType( typeof( IFWGroupCollectionViewVM ) );

          if ( refCollectionViewInfo != null )
          {
            // The asset's Domain Data is passed as a string, or as null when Domain is missing or
            // Data is not a string.
            IContainerInitializerDesignInfo refContainerInitializer =
              refPlayerPerspectiveProvider.DesignLibrary.GetAssetDesignInfoProperties<IContainerInitializerDesignInfo>(
              ((AssetModel)refItemBeingAdded).Domain != null
              ? ((AssetModel)refItemBeingAdded).Domain.Data as string
              : null
              , refItemBeingAdded.Visual
              , refCollectionViewInfo.Name
              , null );

            if ( refContainerInitializer != null )
            {
              // The initializer's properties are merged into the set the caller is building and
              // will return.
              refPropertiesSet.Merge( refContainerInitializer.PropertiesSet );
            }
          }
        }
      }
      else
        if ( refItemBeingAdded is SellaNex.Presentation.Model.Visuals.CollectionModel )
        {
          // Collections are looked up through GetCollectionDesignInfoProperties with their Visual
          // and no domain data; apart from that, this branch matches the asset branch.
          AbstractPlayerPerspectiveProviderVM refPlayerPerspectiveProvider =
            this.ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider;

          if ( refPlayerPerspectiveProvider != null
            && refPlayerPerspectiveProvider.DesignLibrary != null
            )
          {
            IFWCollectionViewInfos refCollectionViewInfo = IFWCollectionViewInfos.GetInfosForType( typeof( IFWGroupCollectionViewVM ) );

            if ( refCollectionViewInfo != null )
            {
              IContainerInitializerDesignInfo refContainerInitializer =
              refPlayerPerspectiveProvider.DesignLibrary.GetCollectionDesignInfoProperties<IContainerInitializerDesignInfo>(
              (( SellaNex.Presentation.Model.Visuals.CollectionModel )refItemBeingAdded).Visual
              , refCollectionViewInfo.Name
              , null );

              if ( refContainerInitializer != null )
              {
                refPropertiesSet.Merge( refContainerInitializer.PropertiesSet );
              }
            }
          }
        }
    }

    #endregion

    #region Manipulation

    public override bool SupportsDrop()
    {
      // Drop support is always reported.
      return true;
    }

    /// <summary>
    /// Configures the properties of a collection (if any) based on a screen rectangle.
    /// </summary>
    /// <param name="rctScreenRectangle"></param>
    /// <returns></returns>
    public override DesignPropertiesSet ConfigureScreenRectangleToCollection( Rect rctScreenRectangle )
    {
      // Each nullable stays null if the transform step throws, and only the values that were
      // actually computed are written.
      DesignPropertiesSet refProperties = new DesignPropertiesSet();

      double? dWidth = null;
      double? dHeight = null;
      double? dLocationX = null;
      double? dLocationY = null;
      double? dOrientation = null;

      // The composite is obtained under the tag GrLaCMM_CSRTC and released with the same tag
      // before returning.
      DesignLocalCollectionVM refDesignCollection =
        this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( this.Collection.Model, "GrLaCMM_CSRTC" ) as DesignLocalCollectionVM;

      try
      {
        var refCollectionControl = this.Collection.VisualControl as FrameworkElement;
        var refScreenControl = IFWVisualHelper.FindAncestor<ScreenControl>( refCollectionControl );
        // This maps screen coordinates into the collection control's own space. A missing
        // ScreenControl ancestor throws here, which leaves every value null.
        var refGeneralTransform = refScreenControl.TransformToDescendant( refCollectionControl );

        Point refTopLeft = refGeneralTransform.Transform( rctScreenRectangle.TopLeft );
        Point refBottomLeft = refGeneralTransform.Transform( rctScreenRectangle.BottomLeft );
        Point refTopRight = refGeneralTransform.Transform( rctScreenRectangle.TopRight );

        // The unrotated top edge of the screen rectangle serves as the reference vector for the
        // angle.
        Vector horizontalVector = new Vector( rctScreenRectangle.Width, 0 );

        Vector rightHorizontalVector = refTopRight - refTopLeft;
        Vector leftHorizontalVector = refBottomLeft - refTopLeft;

        // Edge lengths after the transform give the size in collection space, so a transform
        // scaling by 2 turns a 100 by 50 rectangle into 200 by 100.
        dWidth = rightHorizontalVector.Length;
        dHeight = leftHorizontalVector.Length;
        // The midpoint of the bottom-left to top-right diagonal is the rectangle's centre, even
        // when the transform rotates it.
        dLocationX = ( refBottomLeft.X + refTopRight.X ) / 2;
        dLocationY = ( refBottomLeft.Y + refTopRight.Y ) / 2;
        // Vector.AngleBetween returns the signed angle in degrees between the reference edge and
        // the transformed top edge.
        dOrientation = Vector.AngleBetween( horizontalVector, rightHorizontalVector );
      }
      catch ( Exception ) { }

      if ( dWidth != null && dHeight != null )
      {
        // Math.Round rounds halves to even by default, so 199.6 becomes 200 and 100.5 becomes 100.
        refProperties.SetExplicitPropertyValue( "Width", Math.Round( dWidth.Value ) );
        refProperties.SetExplicitPropertyValue( "Height", Math.Round( dHeight.Value ) );
      }

      if ( dLocationX != null && dLocationY != null )
      {
        refProperties.SetExplicitPropertyValue( "X", "Container", Math.Round( dLocationX.Value ) );
        refProperties.SetExplicitPropertyValue( "Y", "Container", Math.Round( dLocationY.Value ) );
      }

      if ( dOrientation != null )
      {
        // The cast truncates toward zero, so 29.7 becomes 29 and -29.7 becomes -29.
        refProperties.SetExplicitPropertyValue( "Orientation", "Container", ( int ) dOrientation.Value );
      }

      // The reference is released on both the success and failure paths, since the catch above
      // does not return.
      refDesignCollection.RemoveReference( "GrLaCMM_CSRTC" );

      return refProperties;
    }

    /// <summary>
    /// Configures the properties of an item being moved from a collection model.
    /// </summary>
    /// <param name="refSourceCollection">The collection from which the item is being moved.</param>
    /// <param name="refItemBeingAdded"></param>
    /// <returns></returns>
    public override DesignPropertiesSet ConfigureItemMovedFromCollection( CollectionVM refSourceCollection, ContainableVisualModel refItemBeingAdded )
    {
      // The result stays an empty set unless every guard below passes.
      DesignPropertiesSet refProperties = new DesignPropertiesSet();

      #region Children properties fitting

      if ( this.ServicesLocator != null
          && this.Collection != null && this.Collection.Model != null
          && refSourceCollection != null
          && refItemBeingAdded != null
          && this.ServicesLocator.HasService<IDesignCompositeManager>() )
      {

        double? dWidth = null;
        double? dHeight = null;
        double? dLocationX = null;
        double? dLocationY = null;
        double? dOrientation = null;

        IVisualConfigurationService refVCS = this.ServicesLocator.Resolve<IVisualConfigurationService>();

        SceneControl refSceneControl = refVCS as SceneControl;
        // Three composites are obtained under the tags _1, _2 and _3. Each is released with its
        // own tag at the end of the block that validated it.
        DesignLocalCompositeVM refDesignComposite =
          this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( refItemBeingAdded, "GrLaCMM_CIMFC_1" );

        if ( refDesignComposite != null && refDesignComposite.Definition is DesignLocalCompositeDefinitionVM )
        {
          DesignLocalCollectionVM refDesignCollection = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( this.Collection.Model, "GrLaCMM_CIMFC_2" ) as DesignLocalCollectionVM;

          if ( refDesignCollection != null
              && refDesignCollection.Definition is DesignLocalCollectionDefinitionVM )
          {
            DesignLocalCompositeVM refSourceDesignComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( refSourceCollection.Model, "GrLaCMM_CIMFC_3" );

            if ( refSourceDesignComposite != null && refSourceDesignComposite.Definition is DesignLocalCollectionDefinitionVM )
            {
              if ( refSourceCollection.CollectionView != null )
              {
                try
                {
                  // Where the size comes from depends on the source collection view type; only
                  // group and scatter sources also yield a position and an angle.
                  if ( ( refSourceCollection.CollectionView is IFWAssetFlowCollectionViewVM
                    || refSourceCollection.CollectionView is IFWAssetGridCollectionViewVM
                    || refSourceCollection.CollectionView is IFWCarouselCollectionViewVM ) )
                  {
                    // Both properties must exist and hold a boxed double. Otherwise the exception
                    // is caught below and the size stays null.
                    dWidth = ( double )refSourceDesignComposite.GetProperty( "Item width" ).CurrentValue;
                    dHeight = ( double )refSourceDesignComposite.GetProperty( "Item height" ).CurrentValue;
                  }
                  else
                    if ( ( refSourceCollection.CollectionView is IFWKenBurnsSlideShowCollectionViewVM
                      || refSourceCollection.CollectionView is IFWSlideShowCollectionViewVM ) )
                    {
                      // A missing Width or Height leaves the size null instead of throwing.
                      DesignPropertyVM refWidth = refSourceDesignComposite.GetProperty( "Width" );
                      DesignPropertyVM refHeight = refSourceDesignComposite.GetProperty( "Height" );

                      if ( refWidth != null && refHeight != null )
                      {
                        dWidth = ( double )refWidth.CurrentValue;
                        dHeight = ( double )refHeight.CurrentValue;
                      }
                    }
                    else
                      if ( refSourceCollection.CollectionView is IFWCircularPanelCollectionViewVM )
                      {
                        // Circular panel sources take the rendered ActualWidth and ActualHeight of
                        // the item's control.
                        VisualManipulator refSourceVMManipulator =  refSceneControl.SceneManipulationManager.GetAssociatedManipulator( refDesignComposite as DesignLocalVisualVM ) ;

                        if ( refSourceVMManipulator != null )
                        {
                          FrameworkElement refSourceVMControl = ( refSourceVMManipulator.Visual.VisualControl as FrameworkElement );
                          if ( refSourceVMControl != null )
                          {
                            dWidth = refSourceVMControl.ActualWidth;
                            dHeight = refSourceVMControl.ActualHeight;
                          }
                        }
                      }
                      else
                        if ( refSourceCollection.CollectionView is IFWGroupCollectionViewVM
                          || refSourceCollection.CollectionView is IFWScatterViewCollectionViewVM )
                        {
                          // Group and scatter sources measure the item's current on-screen corners
                          // against this collection.
                          VisualManipulator refSourceVMManipulator =  refSceneControl.SceneManipulationManager.GetAssociatedManipulator( refDesignComposite as DesignLocalVisualVM ) ;

                          if ( refSourceVMManipulator != null )
                          {
                            FrameworkElement refSourceVMControl = ( refSourceVMManipulator.Visual.VisualControl as FrameworkElement );
                            FrameworkElement refParentControl = ( this.Collection.VisualControl as FrameworkElement );

                            // When this collection contains a resize panel, coordinates are taken
                            // relative to that panel instead of the outer control.
                            IFWResizePanel refResizePanel = IFWVisualHelper.FindDescendants<IFWResizePanel>( refParentControl );
                            if ( refResizePanel != null )
                              refParentControl = refResizePanel;

                            if ( refSourceVMControl != null )
                            {
                              // This maps the item's local corners into the reference element, so
                              // any rotation or scaling between the two shows in the vectors
                              // below.
                              GeneralTransform refTransformForManipulator = refSourceVMControl.TransformToVisual( refParentControl );

                              Point refTopLeft = refTransformForManipulator.Transform( new Point( 0, 0 ) );
                              Point refBottomLeft = refTransformForManipulator.Transform( new Point( 0, refSourceVMControl.ActualHeight ) );
                              Point refTopRight = refTransformForManipulator.Transform( new Point( refSourceVMControl.ActualWidth, 0 ) );

                              // A hidden control yields only the centre; width, height and angle
                              // stay null and are not written.
                              if ( refSourceVMControl.IsVisible )
                              {
                                Vector refHorizontalVector = new Vector( refSourceVMControl.ActualWidth, 0 );

                                Vector refRightHorizontalVector = refTopRight - refTopLeft;
                                Vector refLeftHorizontalVector = refBottomLeft - refTopLeft;

                                dWidth = refRightHorizontalVector.Length;
                                dHeight = refLeftHorizontalVector.Length;
                                dLocationX = ( refBottomLeft.X + refTopRight.X ) / 2;
                                dLocationY = ( refBottomLeft.Y + refTopRight.Y ) / 2;
                                dOrientation = Vector.AngleBetween( refHorizontalVector, refRightHorizontalVector );
                              }
                              else
                              {
                                dLocationX = ( refBottomLeft.X + refTopRight.X ) / 2;
                                dLocationY = ( refBottomLeft.Y + refTopRight.Y ) / 2;
                              }
                            }
                          }
                        }
                }
                catch ( Exception ) { }

                // The base properties are merged before the explicit values below are set.
                refProperties.Merge( base.ConfigureItemMovedFromCollection( refSourceCollection, refItemBeingAdded ) );

                // Measured pixels are divided by the view scale to get back to design units, so
                // 200 pixels at ratio 0.5 become a Width of 400.
                double dScale = ComputeRatio();

                if ( dWidth != null && dHeight != null )
                {
                  refProperties.SetExplicitPropertyValue( "Width", Math.Round( dWidth.Value / dScale ) );
                  refProperties.SetExplicitPropertyValue( "Height", Math.Round( dHeight.Value / dScale ) );
                }

                if ( dLocationX != null && dLocationY != null )
                {
                  refProperties.SetExplicitPropertyValue( "X", "Container", Math.Round( dLocationX.Value / dScale ) );
                  refProperties.SetExplicitPropertyValue( "Y", "Container", Math.Round( dLocationY.Value / dScale ) );
                }

                if ( dOrientation != null )
                {
                  // The angle is not scaled; it is only truncated to an int.
                  refProperties.SetExplicitPropertyValue( "Orientation", "Container", ( int ) dOrientation.Value );
                }
              }

              // This releases _3; _2 and _1 are released right after, in reverse order.
              refSourceDesignComposite.RemoveReference( "GrLaCMM_CIMFC_3" );
            }

            refDesignCollection.RemoveReference( "GrLaCMM_CIMFC_2" );
          }

          refDesignComposite.RemoveReference( "GrLaCMM_CIMFC_1" );
        }
      }
      #endregion

      return refProperties;
    }

    /// <summary>
    /// Configures the properties of an item that is going to be added to a collection at an optimal or default position.
    /// </summary>
    /// <param name="refPreviousCollectionParent">The collection from which the item is being moved.</param>
    /// <param name="refItemBeingAdded"></param>
    /// <returns></returns>
    public override DesignPropertiesSet ConfigureItemAddedAtDefaultPosition( CollectionVM refPreviousCollectionParent
      , ContainableVisualModel refItemBeingAdded )
    {
      // Only values the item lacks are filled in, and only positions that would put the item
      // partly outside the group's initial area are clamped.
      DesignPropertiesSet refProperties = new DesignPropertiesSet();

      if ( this.ViewControl != null )
      {
        // Views not backed by IFWGroupCollectionViewVM get no position values.
        if ( this.ViewControl.Interface is IFWGroupCollectionViewVM )
        {
          #region X position fitting

          // && binds tighter than ||, so a null item, or a property list with no X, gets the
          // horizontal centre.
          if ( refItemBeingAdded == null
            || refItemBeingAdded.Properties != null && refItemBeingAdded.Properties.Where( x => x.Name == "X" ).FirstOrDefault() == null )
          {
            // The cast truncates, so an InitialWidth of 801 gives an X of 400.
            refProperties.SetExplicitPropertyValue( "X", "Container"
              , ( int )( ( this.ViewControl.Interface as IFWGroupCollectionViewVM ).InitialWidth / 2 ) );
          }
          else
          {
            if ( refItemBeingAdded.Properties != null )
            {
              // Only literal values are clamped; an X property holding any other kind of value is
              // left as it is.
              if ( refItemBeingAdded.Properties.Where( x => x.Name == "X" ).FirstOrDefault().Value is ValuePropertyValueModel )
              {
                PropertyModel refProperty =
                  refItemBeingAdded.Properties.Where( x => x.Name == "X" ).FirstOrDefault();

                double dlocationX = GetDoubleValueForProperty( refProperty, "X" );

                double dWidthContainer = ( this.ViewControl.Interface as IFWGroupCollectionViewVM ).InitialWidth;

                PropertyModel refWidthProperty =
                  refItemBeingAdded.Properties.Where( x => x.Name == "Width" ).FirstOrDefault();

                double dWidth = GetDoubleValueForProperty( refWidthProperty, "Width" );

                // Keeps the whole width inside the container. With a container of 800 and an item
                // width of 100, X 20 becomes 50 and X 780 becomes 750, while X 400 stays and no
                // value is written.
                if ( dlocationX < dWidth / 2 )
                {
                  dlocationX = dWidth / 2;
                  refProperties.SetExplicitPropertyValue( "X", "Container", Math.Round( dlocationX ) );
                }
                else
                  if ( dlocationX > dWidthContainer - dWidth / 2 )
                  {
                    dlocationX = dWidthContainer - dWidth / 2;
                    refProperties.SetExplicitPropertyValue( "X", "Container", Math.Round( dlocationX ) );
                  }
              }
            }
          }

          #endregion

          #region Y position fitting

          if ( refItemBeingAdded == null
            || refItemBeingAdded.Properties != null && refItemBeingAdded.Properties.Where( x => x.Name == "Y" ).FirstOrDefault() == null )
          {
            // The vertical centre is truncated the same way as X.
            refProperties.SetExplicitPropertyValue( "Y", "Container"
              , ( int )( ( this.ViewControl.Interface as IFWGroupCollectionViewVM ).InitialHeight / 2 ) );
          }
          else
          {
            if ( refItemBeingAdded.Properties != null )
            {

              if ( refItemBeingAdded.Properties.Where( x => x.Name == "Y" ).FirstOrDefault().Value is ValuePropertyValueModel )
              {
                PropertyModel refProperty =
                  refItemBeingAdded.Properties.Where( x => x.Name == "Y" ).FirstOrDefault();

                double dlocationY = GetDoubleValueForProperty( refProperty, "Y" );

                double dHeightContainer = ( this.ViewControl.Interface as IFWGroupCollectionViewVM ).InitialHeight;

                PropertyModel refHeightProperty =
                  refItemBeingAdded.Properties.Where( x => x.Name == "Height" ).FirstOrDefault();

                double dHeight = GetDoubleValueForProperty( refHeightProperty, "Height" );

                // The same clamp applies to height. With a container of 600 and an item height of
                // 100, Y 10 becomes 50 and Y 590 becomes 550.
                if ( dlocationY < dHeight / 2 )
                {
                  dlocationY = dHeight / 2;
                  refProperties.SetExplicitPropertyValue( "Y", "Container", Math.Round( dlocationY ) );
                }
                else
                  if ( dlocationY > dHeightContainer - dHeight / 2 )
                  {
                    dlocationY = dHeightContainer - dHeight / 2;
                    refProperties.SetExplicitPropertyValue( "Y", "Container", Math.Round( dlocationY ) );
                  }
              }
            }
          }

          #endregion
        }
      }
      else //view disabled
      {
        // Without a view, items are staggered by 10 units per existing item, so with 3 realized
        // items the new one gets X 30 and Y 30.
        double X = 10;
        double Y = 10;

        // Realized items are counted when a collection exists; otherwise the model's providers are
        // counted.
        int iCount = this.Collection != null ? this.Collection.RealizedItems.Count() : this.Model.Providers.Count();

        refProperties.SetExplicitPropertyValue( "X", "Container", iCount * X );
        refProperties.SetExplicitPropertyValue( "Y", "Container", iCount * Y );
      }

      #region Size fitting

      // A container outside m_strContainerArray has its initializer properties merged by
      // ResetContainer.
      if ( m_strContainerArray != null && refItemBeingAdded != null
        && refItemBeingAdded.Container != null
        && !m_strContainerArray.Contains( refItemBeingAdded.Container ) )
      {
        this.ResetContainer( refItemBeingAdded, refProperties );
      }

      #endregion

      return refProperties;
    }

    /// <summary>
    /// Configures the properties of an item that is going to be added to a collection at a screen position.
    /// </summary>
    /// <param name="refItemBeingAdded"></param>
    /// <param name="ptAddingPosition"></param>
    /// <returns></returns>
    public override DesignPropertiesSet ConfigureItemAddedAtPosition( ContainableVisualModel refItemBeingAdded, Point ptAddingPosition )
    {
      // Clamps the drop point so the item fits inside the group's initial area, then writes the
      // point as container X and Y.
      DesignPropertiesSet refProperties = new DesignPropertiesSet();

      // Other nested views skip clamping and use the point as given.
      if ( this.Collection.ContainerInterface.NestedView is IFWGroupCollectionViewVM )
      {
        double dWidthContainer = ( this.Collection.ContainerInterface.NestedView as IFWGroupCollectionViewVM ).InitialWidth;
        double dHeightContainer = ( this.Collection.ContainerInterface.NestedView as IFWGroupCollectionViewVM ).InitialHeight;

        double dWidth = 0;
        double dHeight = 0;

        // A missing Width or Height stays 0, and the clamp then only keeps the point between 0 and
        // the container size.
        foreach ( PropertyModel refPropertyItem in refItemBeingAdded.Properties )
        {
          if ( refPropertyItem.Name == "Width" )
          {
            dWidth = GetDoubleValueForProperty( refPropertyItem, refPropertyItem.Name );
          }
          if ( refPropertyItem.Name == "Height" )
          {
            dHeight = GetDoubleValueForProperty( refPropertyItem, refPropertyItem.Name );
          }
        }

        // Lower bounds are applied before upper bounds, so an item wider than the container ends
        // at the upper bound. With a container of 100 and a width of 300, X 10 goes to 150 and
        // then to -50.
        if ( ptAddingPosition.X < dWidth / 2 )
        {
          ptAddingPosition.X = dWidth / 2;
        }

        if ( ptAddingPosition.Y < dHeight / 2 )
        {
          ptAddingPosition.Y = dHeight / 2;
        }

        if ( ptAddingPosition.X > dWidthContainer - dWidth / 2 )
        {
          ptAddingPosition.X = dWidthContainer - dWidth / 2;
        }

        if ( ptAddingPosition.Y > dHeightContainer - dHeight / 2 )
        {
          ptAddingPosition.Y = dHeightContainer - dHeight / 2;
        }
      }

      // Point is a struct, so the clamping above changes only this local copy, not the caller's
      // point.
      refProperties.SetExplicitPropertyValue( "X", "Container", Math.Round( ptAddingPosition.X ) );
      refProperties.SetExplicitPropertyValue( "Y", "Container", Math.Round( ptAddingPosition.Y ) );


      if ( m_strContainerArray != null && refItemBeingAdded.Container != null
        && !m_strContainerArray.Contains( refItemBeingAdded.Container ) )
      {
        this.ResetContainer( refItemBeingAdded, refProperties );
      }

      return refProperties;
    }

    /// <summary>
    /// Configures the size of an item that is going to be added to a collection when this collection define the
    /// default source for this item.
    /// </summary>
    /// <param name="refItemBeingAdded"></param>
    /// <returns></returns>
    public override DesignPropertiesSet ConfigureSizeOfItemAddedWithSource( ContainableVisualModel refItemBeingAdded )
    {
      // Picks the item's size from its resource, fitted to the view, or falls back to a fixed
      // default.
      DesignPropertiesSet refProperties = new DesignPropertiesSet();

      // NaN means that no size has been found yet.
      double dWidth = double.NaN;
      double dHeight = double.NaN;

      foreach ( PropertyModel refPropertyItem in refItemBeingAdded.Properties )
      {
        // Every resource property is examined, and the last one with a known size wins.
        if ( refPropertyItem.Value is ResourcePropertyValueModel )
        {
          IResourcesLibraryService refResourcesLibrary = this.ServicesLocator.Resolve<IResourcesLibraryService>();
          DesignResourceDefinition refResouceDefinition =
            refResourcesLibrary.GetResourceByModel(
              ( refPropertyItem.Value as ResourcePropertyValueModel ).Resource );

          // Size.Empty marks a resource whose size is unknown.
          if ( refResouceDefinition != null
              && refResouceDefinition.OriginalSize != Size.Empty )
          {
            dWidth = refResouceDefinition.OriginalSize.Width;
            dHeight = refResouceDefinition.OriginalSize.Height;

            // adapt an eventual too big image to the ViewControl
            if ( this.ViewControl != null && this.ViewControl is FrameworkElement )
            {
              // The size is shrunk, never enlarged, and keeps its aspect ratio. A 2000 by 1000
              // resource in an 800 by 600 view gives ratios 0.4 and 0.6, so it becomes 800 by 400.
              if ( dWidth > ( this.ViewControl as FrameworkElement ).ActualWidth
                || dHeight > ( this.ViewControl as FrameworkElement ).ActualHeight )
              {
                double dRatioWidth = ( this.ViewControl as FrameworkElement ).ActualWidth / dWidth;
                double dRatioHeight = ( this.ViewControl as FrameworkElement ).ActualHeight / dHeight;
                double dRatio = Math.Min( dRatioWidth, dRatioHeight );

                dWidth = dWidth * dRatio;
                dHeight = dHeight * dRatio;
              }
            }
          }
        }
      }


      if ( !double.IsNaN( dWidth ) && !double.IsNaN( dHeight ) )
      {
        PropertyModel refWidthProperty = refItemBeingAdded.Properties
                                  .Where( element => element.Name == "Width" && element.Type == PartEnumType.Property )
                                  .FirstOrDefault();

        PropertyModel refHeightProperty = refItemBeingAdded.Properties
                                  .Where( element => element.Name == "Height" && element.Type == PartEnumType.Property )
                                  .FirstOrDefault();
        // Explicit sizes are written only when the item has neither a Width nor a Height property
        // of type Property.
        if ( refWidthProperty == null && refHeightProperty == null )
        {
          refProperties.SetExplicitPropertyValue( "Width", Math.Round( dWidth ) );
          refProperties.SetExplicitPropertyValue( "Height", Math.Round( dHeight ) );
        }
      }
      else
      {
        PropertyModel refWidthProperty = refItemBeingAdded.Properties
                                  .Where( element => element.Name == "Width" && element.Type == PartEnumType.Property )
                                  .FirstOrDefault();

        PropertyModel refHeightProperty = refItemBeingAdded.Properties
                                  .Where( element => element.Name == "Height" && element.Type == PartEnumType.Property )
                                  .FirstOrDefault();

        // Without a resource size, the fixed default is used under the same condition.
        if ( refWidthProperty == null && refHeightProperty == null )
        {
          refProperties.SetExplicitPropertyValue( "Width", 390D );
          refProperties.SetExplicitPropertyValue( "Height", 292D );
        }
      }

      return refProperties;
    }

    /// <summary>
    /// Configures the position of an item so that it is offset by a certain point. 
    /// </summary>
    /// <param name="refItem"></param>
    /// <param name="ptOffset">An offset that is expressed in the <see cref="ScreenVM"/> coordinate system.</param>
    /// <returns></returns>
    public override DesignPropertiesSet ConfigureItemWithOffset( ContainableVisualModel refItem, Point ptOffset )
    {
      // Moves the item's container position by an offset given in screen coordinates and returns
      // the new position in design units.
      DesignPropertiesSet refProperties = new DesignPropertiesSet();

      // A group view with a non-zero actual size is required; otherwise the returned set is empty.
      if ( this.Collection != null
        && this.Collection.VisualControl != null && this.Collection.View != null
        && this.Collection.View is IFWGroupCollectionViewVM
        && ( this.Collection.View as IFWGroupCollectionViewVM ).ActualWidth != 0 && ( this.Collection.View as IFWGroupCollectionViewVM ).ActualHeight != 0 )
      {

        DesignLocalCompositeVM refDesignItem =
            this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite( refItem, "GrLaCMM_CIWO" );

        // Only a local composite definition carries the runtime visual used below.
        if ( refDesignItem.Definition != null && refDesignItem.Definition is DesignLocalCompositeDefinitionVM )
        {
          DesignLocalCompositeDefinitionVM refDesignItemDefiniton = refDesignItem.Definition as DesignLocalCompositeDefinitionVM;

          FrameworkElement refCollectionControl = this.Collection.VisualControl as FrameworkElement;

          try
          {
            ScreenControl refScreen = IFWVisualHelper.FindAncestor<ScreenControl>( refCollectionControl );

            FrameworkElement refParentControl = this.Collection.VisualControl as FrameworkElement;

            double dRatio = ComputeRatio();

            if ( dRatio != 0 )
            {
              // The container centre is first scaled to view pixels, so an X of 100 at ratio 0.5
              // becomes 50.
              Point ptInternalPosition = new Point(
                  ( ( refDesignItemDefiniton.RuntimeInstanceId as IFWContainableVisualVM ).ContainerInterface as IIFWGroupContainerFamily ).X * dRatio,
                  ( ( refDesignItemDefiniton.RuntimeInstanceId as IFWContainableVisualVM ).ContainerInterface as IIFWGroupContainerFamily ).Y * dRatio
              );

              // refTransformBack maps screen space to collection space and its Inverse maps back,
              // so the offset is added in screen space.
              GeneralTransform refTransformBack = refScreen.TransformToDescendant( refParentControl );
              GeneralTransform refTransform = refTransformBack.Inverse;

              Point refInnerPosition = refTransform.Transform( ptInternalPosition );
              refInnerPosition.X += ptOffset.X;
              refInnerPosition.Y += ptOffset.Y;
              // With identity transforms, ratio 0.5 and an offset of (10, 0), the 50 pixels become
              // 60 and then an X of 120 in design units.
              ptInternalPosition = refTransformBack.Transform( refInnerPosition );

              refProperties.SetExplicitPropertyValue( "X", "Container", Math.Round( ptInternalPosition.X / dRatio ) );
              refProperties.SetExplicitPropertyValue( "Y", "Container", Math.Round( ptInternalPosition.Y / dRatio ) );
            }
          }
          catch ( Exception ) { }
        }

        // The reference is released whenever the outer guard passed, including after a caught
        // exception.
        refDesignItem.RemoveReference( "GrLaCMM_CIWO" );
      }

      return refProperties;
    }

    /// <summary>
    /// Prepares the processor that is responsible for configuring the collection's children when the
    /// manipulator has finished a manipulation transform.
    /// </summary>
    /// <param name="lstManipulators"></param>
    /// <returns></returns>
    protected override ManipulationProcessor PrepareManipulationProcessor( List<VisualManipulator> lstManipulators )
    {
      // Horizontal and vertical scales are kept separate here, unlike ComputeRatio; both stay 1
      // without a view or a runtime collection.
      double dXRatio = 1;
      double dYRatio = 1;

      if ( this.DesignCollection != null && this.DesignCollection.Definition != null && this.DesignCollection.Definition.RuntimeInstanceId != null
        && this.ViewControl != null )
      {
        IFWGroupCollectionViewVM refGroupViewVM = ( this.DesignCollection.Definition.RuntimeInstanceId as CollectionVM ).CollectionView as IFWGroupCollectionViewVM;
        // A view 400 wide over an initial width of 800 gives an X ratio of 0.5.
        dXRatio = ( this.ViewControl as FrameworkElement ).ActualWidth / refGroupViewVM.InitialWidth;
        dYRatio = ( this.ViewControl as FrameworkElement ).ActualHeight / refGroupViewVM.InitialHeight;
      }

      return new CartesianCollectionManipulationProcessor( this, lstManipulators, dXRatio, dYRatio );
    }

    #endregion

    #region Manipulators

    public override void Initialize( IIFWServicesLocator refServicesLocator, SceneManipulationManagerVM refSceneManipulationManager, CollectionVM refCollection )
    {
      // Base initialization runs before the selection handler is attached.
      base.Initialize( refServicesLocator, refSceneManipulationManager, refCollection );

      #region Register handlers

      // This handler is removed again in Dispose.
      this.AddTreeEventHandler( ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, new ManipulatorIsSelectedChangedEventHandler( OnManipulatorIsSelectedChanged ) );

      #endregion
    }

    /// <summary>
    /// Computes the alignment lines when the alignment feature is activated.
    /// </summary>
    /// <param name="dLineThreshold">The threshold at which the lines should reside to be displayed.</param>
    /// <param name="lstHorizontalAlignmentLines"></param>
    /// <param name="lstVerticalAlignmentLines"></param>
    public void ComputeAlignmentLines( double dLineThreshold, List<HorizontalAlignmentLineVM> lstHorizontalAlignmentLines, List<VerticalAlignmentLineVM> lstVerticalAlignmentLines )
    {

      // Both lists are cleared first, so callers get empty lists while any manipulator requests no
      // lines.
      lstHorizontalAlignmentLines.Clear();
      lstVerticalAlignmentLines.Clear();

      // Alignment lines are drawn only when no manipulator requests no alignment lines.
      if ( this.ManipulatorsRequestingNoAlignmentLines == 0 )
      {
        // Compute only for selectable manipulators that are selected.
        var refComputableManipulators =
          this.Manipulators
          .Where(
            item =>
              item is ISelectableManipulator
              && ( item as ISelectableManipulator ).IsSelected
              && m_mapManipulatorToBoundingBox.ContainsKey( item ) );

        // Compute with the other manipulators currently active
        var refTargetManipulators =
          this.Manipulators
          .Where(
            item =>
              ( !( item is ISelectableManipulator )
              || !( item as ISelectableManipulator ).IsSelected )
              && m_mapManipulatorToBoundingBox.ContainsKey( item ) );

        // For vertical lines
        double[] arrReference, arrTarget;
        // For horizontal lines
        double[] arrReference2, arrTarget2;

        // Each selected manipulator with a box is a reference, compared with every unselected
        // manipulator that also has a box.
        foreach ( Manipulator refReferenceManipulator in refComputableManipulators )
        {
          Rect refReferenceBoundingBox = m_mapManipulatorToBoundingBox[refReferenceManipulator];

          arrReference = new double[3];

          // These are the left, centre and right x positions; the second array holds the top,
          // centre and bottom y positions.
          arrReference[0] = refReferenceBoundingBox.Left;
          arrReference[1] = ( refReferenceBoundingBox.Left + refReferenceBoundingBox.Right ) / 2;
          arrReference[2] = refReferenceBoundingBox.Right;

          arrReference2 = new double[3];

          arrReference2[0] = refReferenceBoundingBox.Top;
          arrReference2[1] = ( refReferenceBoundingBox.Top + refReferenceBoundingBox.Bottom ) / 2;
          arrReference2[2] = refReferenceBoundingBox.Bottom;

          foreach ( Manipulator refTargetManipulator in refTargetManipulators )
          {
            Rect refTargetBoundingBox = this.m_mapManipulatorToBoundingBox[refTargetManipulator];

            arrTarget = new double[3];

            arrTarget[0] = refTargetBoundingBox.Left;
            arrTarget[1] = ( refTargetBoundingBox.Left + refTargetBoundingBox.Right ) / 2;
            arrTarget[2] = refTargetBoundingBox.Right;

            arrTarget2 = new double[3];

            arrTarget2[0] = refTargetBoundingBox.Top;
            arrTarget2[1] = ( refTargetBoundingBox.Top + refTargetBoundingBox.Bottom ) / 2;
            arrTarget2[2] = refTargetBoundingBox.Bottom;

            // Each axis gets nine position pairs: every target position i against every reference
            // position j.
            for ( int i = 0; i != 3; i++ ) //target
            {
              for ( int j = 0; j != 3; j++ )//reference
              {
                if ( lstVerticalAlignmentLines.Count < 40 )
                {
                  #region Vertical
                  // A line appears when two positions are within half the threshold. With
                  // threshold 4, a reference left of 100 and a target right of 101.5 differ by
                  // 1.5, which is within 2.
                  double dDeltaVertical = arrTarget[i] - arrReference[j];

                  if ( Math.Abs( dDeltaVertical ) <= dLineThreshold / 2 )
                  {
                    VerticalAlignmentLineVM refVerticalLine = new VerticalAlignmentLineVM();

                    // The vertical line sits at the target's x and runs from the smaller top to
                    // the larger bottom of the two boxes, covering both.
                    refVerticalLine.HorizontalPosition = arrTarget[i];
                    refVerticalLine.VerticalLineStart = Math.Min( arrTarget2[0], arrReference2[0] );
                    refVerticalLine.VerticalLineEnd = Math.Max( arrTarget2[2], arrReference2[2] );
                    // Reference is placed at the target's x and vertical centre; Target is placed
                    // at the reference's position j and vertical centre.
                    refVerticalLine.Reference = new Point( refVerticalLine.HorizontalPosition, arrTarget2[1] );
                    refVerticalLine.Target = new Point( arrReference[j], arrReference2[1] );

                    lstVerticalAlignmentLines.Add( refVerticalLine );
                  }
                  #endregion
                }
                // Horizontal checks are independent of vertical ones, so a single pair can add
                // both a vertical and a horizontal line.
                if ( lstHorizontalAlignmentLines.Count < 40 )
                {
                  #region Horizontal
                  double dDeltaHorizontal = arrTarget2[i] - arrReference2[j];

                  if ( Math.Abs( dDeltaHorizontal ) <= dLineThreshold / 2 )
                  {
                    HorizontalAlignmentLineVM refHorizontalLine = new HorizontalAlignmentLineVM();

                    refHorizontalLine.VerticalPosition = arrTarget2[i];
                    refHorizontalLine.HorizontalLineStart = Math.Min( arrTarget[0], arrReference[0] );
                    refHorizontalLine.HorizontalLineEnd = Math.Max( arrTarget[2], arrReference[2] );
                    refHorizontalLine.Reference = new Point( arrTarget[1], refHorizontalLine.VerticalPosition );
                    refHorizontalLine.Target = new Point( arrReference[1], arrReference2[j] );

                    lstHorizontalAlignmentLines.Add( refHorizontalLine );
                  }
                  #endregion
                }
              }
            }
            // Each list stops growing at 40; once both are full, the remaining pairs are skipped.
            if ( lstVerticalAlignmentLines.Count >= 40 && lstHorizontalAlignmentLines.Count >= 40 )
            {
              return;
            }
          }
        }

      }
    }

    public override ManipulationManagerAdornerController GetAdornerController()
    {
      // The controller is given CollectionAlignementControl as its control type and true as its
      // third argument.
      CollectionManipulationManagerAdornerController refResult =
        new CollectionManipulationManagerAdornerController( this, typeof( CollectionAlignementControl ), true );

      return refResult;
    }

    #endregion

    #region Disposing Methods

    /// <summary>
    /// Disposes this manager but not its contained manipulators.
    /// </summary>
    public override void Dispose()
    {
      // The handler that Initialize added is removed before base disposal.
      this.RemoveTreeEventHandler( ManipulatorIsSelectedChangedEventArgs.ManipulatorIsSelectedChangedEvent, new ManipulatorIsSelectedChangedEventHandler( OnManipulatorIsSelectedChanged ) );
      base.Dispose();
    }

    #endregion
  }
}
