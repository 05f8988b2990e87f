/*
 * Binds a scatter-view item to a container viewmodel and keeps the two in step in both directions.
 * Centre, orientation, Z-order and size flow from the control's own change callbacks into the
 * viewmodel, and viewmodel change events flow back into the control, with per-property flags that
 * stop a write from echoing straight back. Setting ContainerInterface drives the rebinding: it
 * unsubscribes and releases the previous container, nested view, nested domain component and
 * visual, then references and subscribes the new ones and refreshes the template parts. Opening,
 * closing and viewmodel-requested show or hide animations are queued as storyboard tasks on the
 * scheduler service resolved through ServicesLocator, which also supplies the export service that
 * decides whether the export toggle shows. Dispose clears the two viewmodel properties first, so
 * their change callbacks undo the bindings and reference counts before the template parts and
 * services locator are dropped.
 */
using System;

namespace SellaNex.Assets.Containers.ContainerControls
{
    #region Usings

    using SellaNex.Assets.Containers.Containers.Events;
    using SellaNex.Assets.Containers.ContainerFamilies;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Controls;
    using SellaNex.Assets.Features.AssetViews;
    using SellaNex.Assets.Visuals;
    using SellaNex.Assets.Composites;
    using SellaNex.Assets.ExternalAssets.Export;
    using SellaNex.Assets.DomainComponents;
    using SellaNex.Assets.ExternalAssets;
    using SellaNex.Assets.States;
    using Styles.Strato.Controls;
    using Styles.Strato.Interfaces;

    using SellaNex.Animations;
    using SellaNex.Animations.Tweening;

    using SellaNex.Common;

    using Containers;

    using SellaNex.Controls.ItemsCollections;
    using SellaNex.Controls.Helpers.Animations;

    using SellaNex.Converters;

    using MVVM.ViewModel;
    using MVVM.ViewModel.TreeViewModel;

    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Threading;
    using SystemCore;

    using Features.Contracts;

    using System.Windows.Media;
    using System.Windows.Media.Animation;

    using ServicesLocator.Interfaces;
    #endregion

    /// <summary>
    /// A control that is associated with a container view model and that display it.
    /// Can be a stable control or a movable/draggable/resizable control.
    /// </summary>
    [TemplatePart(Name = "PART_AnnotationToolControl", Type = typeof(ContentControl))]
    [TemplateVisualState(Name = "ContentExclusive", GroupName = "ContainerContentRelationStates")]
    [TemplatePart(Name = "PART_ExportToUSBButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_TitleHost", Type = typeof(IFWStratoFrame))]
    [TemplatePart(Name = "PART_TitleText", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_PenToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_EraserToggleButton", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    [TemplateVisualState(Name = "Undefined", GroupName = "ContainerContentRelationStates")]
    [TemplateVisualState(Name = "ContainerExclusive", GroupName = "ContainerContentRelationStates")]
    [TemplateVisualState(Name = "ContainerFocused", GroupName = "ContainerContentRelationStates")]
    [TemplateVisualState(Name = "Balanced", GroupName = "ContainerContentRelationStates")]
    [TemplateVisualState(Name = "ContentFocused", GroupName = "ContainerContentRelationStates")]
    public abstract class IFWAbstractScatterViewContainerControl : IFWScatterViewItem, IIFWContainerControl, IIFWViewControl, IIFWServicesClient, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Constructor for a container control.
        /// </summary>
        protected IFWAbstractScatterViewContainerControl()
            : base()
        {
            // Only outside the WPF designer is IsDisposingOnClosedState switched off; inside the
            // designer the inherited default stays in place.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                IsDisposingOnClosedState = false;
            }

            // Set to true here, and CoerceIsClosable below answers true for any base value, so
            // wherever that coercion is applied the IsClosable test in Close lets the closing
            // logic run.
            IsClosable = true;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Plain CLR property backed by m_refAnnotationMenuOpened rather than a dependency
        /// property, so it raises no WPF change notification; its only reaction to a change is the
        /// virtual HandleAnnotationMenuOpenedChanged hook. It is driven from the nested view's
        /// drawing-mode events through OnNestedViewDrawingModeActivationChanged.
        /// </summary>
        public bool AnnotationMenuOpened
        {
            get { return m_refAnnotationMenuOpened; }
            set
            {
                bool oldValue = m_refAnnotationMenuOpened;

                // Assigning the value it already holds does nothing, so the hook runs only on a
                // real transition, for example false to true, and never twice in a row for the
                // same value.
                if (m_refAnnotationMenuOpened != value)
                {
                    m_refAnnotationMenuOpened = value;

                    // The hook receives the value captured before the write and the stored new
                    // value; the base version only refreshes the annotation tool host, and derived
                    // classes can override it.
                    HandleAnnotationMenuOpenedChanged(oldValue, m_refAnnotationMenuOpened);
                }
            }
        }

        /// <summary>
        /// Fires when the nested view toggles ShowDrawingTools. Inside the WPF designer nothing is
        /// refreshed, because OnApplyTemplate never fetches the template parts there.
        /// </summary>
        void OnNestedViewShowDrawingToolsChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateAnnotationToolControl();
        }

        /// <summary>
        /// Subscribed to both DrawingModeActivated and DrawingModeDeactivated, so it does not tell
        /// the two apart: it re-reads IsToolActivated from the current nested view and copies it
        /// into AnnotationMenuOpened, whose setter reacts only to a real change. A nested view
        /// without the annotate interface leaves the property untouched.
        /// </summary>
        protected void OnNestedViewDrawingModeActivationChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (ContainerInterface != null)
            {
                IIFWAnnotateConfigurableAssetView configurableAnnotateView = ContainerInterface.NestedView as IIFWAnnotateConfigurableAssetView;

                if (configurableAnnotateView != null)
                    AnnotationMenuOpened = configurableAnnotateView.IsToolActivated;
            }
        }

        /// <summary>
        /// Removes the three handlers that BindToAnnotateConfigurableNestedAssetView adds. It has
        /// to receive the same view instance that was bound, otherwise that view keeps calling into
        /// this control. Views without the annotate interface are ignored.
        /// </summary>
        void UnbindFromAnnotateConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWAnnotateConfigurableAssetView)
            {
                (refView as IIFWAnnotateConfigurableAssetView).ShowDrawingToolsChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewShowDrawingToolsChanged);
                (refView as IIFWAnnotateConfigurableAssetView).DrawingModeActivated -= new IFWTreeEventHandler(OnNestedViewDrawingModeActivationChanged);
                (refView as IIFWAnnotateConfigurableAssetView).DrawingModeDeactivated -= new IFWTreeEventHandler(OnNestedViewDrawingModeActivationChanged);
            }
        }

        /// <summary>
        /// Subscribes to the drawing-tool visibility event and to both drawing-mode events of a
        /// nested view that implements the annotate interface; reached through
        /// BindToContainerInterfaceNestedView whenever a nested view is attached.
        /// </summary>
        void BindToAnnotateConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWAnnotateConfigurableAssetView)
            {
                (refView as IIFWAnnotateConfigurableAssetView).ShowDrawingToolsChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewShowDrawingToolsChanged);
                (refView as IIFWAnnotateConfigurableAssetView).DrawingModeActivated += new IFWTreeEventHandler(OnNestedViewDrawingModeActivationChanged);
                (refView as IIFWAnnotateConfigurableAssetView).DrawingModeDeactivated += new IFWTreeEventHandler(OnNestedViewDrawingModeActivationChanged);
            }
        }

        /// <summary>
        /// Shows the annotation tool host only when the nested view asks for drawing tools, and
        /// then uses the nested view itself as the host's content; otherwise the host is collapsed
        /// and its content cleared. Nothing happens until OnApplyTemplate has fetched the part.
        /// </summary>
        protected void UpdateAnnotationToolControl()
        {
            bool bShowDrawingTools = false;

            if (m_refPARTAnnotationToolControl != null)
            {
                if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWAnnotateConfigurableAssetView)
                {
                    bShowDrawingTools = (ContainerInterface.NestedView as IIFWAnnotateConfigurableAssetView).ShowDrawingTools;
                }

                m_refPARTAnnotationToolControl.Visibility = bShowDrawingTools ? Visibility.Visible : Visibility.Collapsed;
                // Clearing Content when hidden detaches the nested view from this host. When
                // shown, bShowDrawingTools can only be true if ContainerInterface and its nested
                // view passed the null test above, so this dereference is covered by that test.
                m_refPARTAnnotationToolControl.Content = bShowDrawingTools ? ContainerInterface.NestedView : null;

                // This flag comes from the runtime service, not from DesignerProperties: it is the
                // application's own design mode at run time, distinct from the WPF designer checks
                // used elsewhere. Without a services locator or a registered runtime service it
                // stays false.
                bool bIsInDesignMode = false;

                if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                {
                    bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
                }

                // In the application's design mode the host is dimmed to 35 percent opacity;
                // otherwise it is fully opaque.
                m_refPARTAnnotationToolControl.Opacity = bIsInDesignMode ? 0.35 : 1.0;
            }
        }

        /// <summary>
        /// Virtual hook for AnnotationMenuOpened changes. An override that does not call this base
        /// version leaves the tool host no longer refreshed when the menu state changes.
        /// </summary>
        protected virtual void HandleAnnotationMenuOpenedChanged(bool refOldValue, bool refNewValue)
        {
            UpdateAnnotationToolControl();
        }
        
        /// <summary>
        /// Runs when the nested view's Color changes and spreads the new colour again through
        /// UpdateColor, except inside the WPF designer.
        /// </summary>
        void OnNestedViewColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateColor();
        }

        /// <summary>
        /// Detaches OnNestedViewColorChanged from a nested view that implements the colour
        /// interface; other views are skipped without error.
        /// </summary>
        void UnbindFromColorConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWColorConfigurableAssetView)
                (refView as IIFWColorConfigurableAssetView).ColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewColorChanged);
        }

        /// <summary>
        /// Attaches OnNestedViewColorChanged to a nested view that implements the colour interface,
        /// so later colour changes re-run UpdateColor.
        /// </summary>
        void BindToColorConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWColorConfigurableAssetView)
                (refView as IIFWColorConfigurableAssetView).ColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewColorChanged);
        }

        /// <summary>
        /// Copies the nested view's Color into viewmodel-side fill colours: the container's display
        /// buttons (only for a manipulable container) and, on the nested view, the title fill,
        /// controls-bar fill and tool-button fill, each only when the view implements the matching
        /// interface. A null colour or a view without the colour interface changes nothing, so the
        /// previous fills remain.
        /// </summary>
        protected void UpdateColor()
        {
            IFWColor refColor = null;

            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWColorConfigurableAssetView)
            {
                refColor = (ContainerInterface.NestedView as IIFWColorConfigurableAssetView).Color;
            }

            // These writes go to viewmodel properties, so the template parts pick them up through
            // the matching change handlers or through UpdateAllParts, which calls this method
            // before UpdateTitleFillColor and UpdateToolButtonsFillColor so that those read the
            // colour just written.
            if (refColor != null && ContainerInterface != null)
            {
                if (ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
                    (ContainerInterface as IFWAbstractManipulableScatterViewContainerVM).DisplayButtonsFillColor = refColor;

                if (ContainerInterface.NestedView != null)
                {
                    if (ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
                        (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleFillColor = refColor;

                    if (ContainerInterface.NestedView is IIFWControlsBarAssetView)
                        (ContainerInterface.NestedView as IIFWControlsBarAssetView).ControlsFillColor = refColor;

                    if (ContainerInterface.NestedView is IIFWToolAssetView)
                        (ContainerInterface.NestedView as IIFWToolAssetView).ToolButtonsFillColor = refColor;
                }
            }
        }

        /// <summary>
        /// Update the visual state depending on the new value of <see cref="IFWContainerVM.ContainerContentRelation"/>.
        /// </summary>
        protected virtual void UpdateContainerContentRelation()
        {
        }
        #endregion

        #region Public dependency properties

        /// <summary>
        /// Identifies the <see cref="Interface"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty = DependencyProperty.Register("Interface", typeof(IFWAbstractViewVM), typeof(IFWAbstractScatterViewContainerControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ContainerInterface"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContainerInterfaceProperty = DependencyProperty.Register("ContainerInterface", typeof(IFWContainerVM), typeof(IFWAbstractScatterViewContainerControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnContainerInterfaceChanged)));

        /// <summary>
        /// Identifies the <see cref="ServicesLocator"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWAbstractScatterViewContainerControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnServicesLocatorChanged)));

        /// <summary>
        /// Gets or sets the <see cref="Interface"/> property. This dependency property indicates the interface (viewmodel) of this control.
        /// </summary>
        [Category("IFWListViewView Properties")]
        [Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this .")]
        public IFWAbstractViewVM Interface
        {
            // Interface has no change callback, so assigning it alone binds nothing. The position,
            // size, orientation and Z-index code reads Interface, not ContainerInterface, when
            // writing to or reading from the scatter viewmodel.
            get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); }
            set { SetValue(InterfaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="ContainerInterface"/> property. This dependency property indicates the ContainerInterface (viewmodel) of this <see cref="IFWAbstractScatterViewContainerControl"/>.
        /// </summary>
        [Category("VisualsCollectionIFWAbstractScatterViewContainerControl Properties")]
        [Description("Gets or sets the ContainerInterface property. This dependency property indicates the ContainerInterface (viewmodel) of this container.")]
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            // Setting this runs OnContainerInterfaceChanged through the static callback, which
            // performs all the subscription and reference-count work. Assigning the same instance
            // again raises no callback, because WPF skips callbacks when the value does not
            // change.
            set { SetValue(ContainerInterfaceProperty, value); }
        }
        
        /// <summary>
        /// A static method that delegates when the change of <see cref="ContainerInterface" />.
        /// </summary>
        /// <param name="refDependencyObject">The visual being changed.</param>
        /// <param name="refArgs">The event arguments that contains metadata on the new and old values.</param>
        private static void OnContainerInterfaceChanged(DependencyObject refDependencyObject, DependencyPropertyChangedEventArgs refArgs)
        {
            IFWAbstractScatterViewContainerControl refControl = (IFWAbstractScatterViewContainerControl)refDependencyObject;
            IFWContainerVM refOldContainerInterface = (IFWContainerVM)refArgs.OldValue;
            // The old value comes from the event arguments and the new one is read back from the
            // property, which at this point already holds the new value.
            IFWContainerVM refNewContainerInterface = refControl.ContainerInterface;

            // Forwards to the virtual instance overload so derived controls can extend the
            // rebinding.
            refControl.OnContainerInterfaceChanged(refOldContainerInterface, refNewContainerInterface);
        }

        /// <summary>
        /// Gets or sets the <see cref="ServicesLocator"/> property. This dependency property indicates the ServicesLocator (viewmodel) of this <see cref="IFWAbstractScatterViewContainerControl"/>.
        /// </summary>
        [Description("Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.")]
        [Category("VisualsCollectionIFWAbstractScatterViewContainerControl Properties")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// A static method that delegates when the change of <see cref="ServicesLocator" />.
        /// </summary>
        /// <param name="refDependencyObject">The visual being changed.</param>
        /// <param name="refArgs">The event arguments that contains metadata on the new and old values.</param>
        private static void OnServicesLocatorChanged(DependencyObject refDependencyObject, DependencyPropertyChangedEventArgs refArgs)
        {
            // Same static-to-instance forwarding as for ContainerInterface. This callback also
            // fires when Dispose sets the property to null, and that is how the export-service
            // subscription is dropped.
            IFWAbstractScatterViewContainerControl refControl = (IFWAbstractScatterViewContainerControl)refDependencyObject;
            IIFWServicesLocator refOldServicesLocator = (IIFWServicesLocator)refArgs.OldValue;
            IIFWServicesLocator refNewServicesLocator = refControl.ServicesLocator;

            refControl.OnServicesLocatorChanged(refOldServicesLocator, refNewServicesLocator);
        }
        
        /// <summary>
        /// A virtual method that is called when the change of <see cref="ServicesLocator" /> is detected.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            // The export service is looked up on each locator separately, so the handler is
            // removed from the old locator's service and added to the new one's. Either locator
            // may be null or lack the service, and then that step is skipped.
            if (oldServicesLocator != null && oldServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
                oldServicesLocator.Resolve<IIFWExportInterfaceService>().AnyExportAvailableChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnAnyExportInterfaceAvailableChanged);

            if (newServicesLocator != null && newServicesLocator.HasServiceForInterface<IIFWExportInterfaceService>())
                newServicesLocator.Resolve<IIFWExportInterfaceService>().AnyExportAvailableChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnAnyExportInterfaceAvailableChanged);
        }

        #endregion

        #region Events

        /// <summary>
        /// The event is raised when the various resources are about to be cleared.
        /// The event is raised by the <see cref="Dispose"/> method.
        /// </summary>
        public event EventHandler Disposing;

        /// <summary>
        /// Raises the <see cref="Disposing"/> event.
        /// </summary>
        protected void RaiseDisposing()
        {
            // Raised only when at least one handler is attached. Dispose raises it after the
            // viewmodels, template parts and services locator have been cleared, so handlers see
            // those properties as null on this control.
            if (Disposing != null)
                Disposing(this, new EventArgs());
        }
        #endregion

        #region Protected member data
        /// <summary>
        /// Template parts fetched by GetTemplateParts. Each stays null when the template lacks the
        /// part or the part has another type, and the methods that use them test for null first.
        /// </summary>
        protected ContentControl m_refPARTAnnotationToolControl;
        protected IFWVisualHostControl m_refPARTVisualHost;

        protected ToggleButton m_refPARTExportToUSBButton;

        protected bool m_refAnnotationMenuOpened;

        protected IFWColorToColorConverter m_refColorToColorConverter = new IFWColorToColorConverter();

        protected bool m_bCanRaiseContainerInterfaceHiddenEvent = true;

        protected bool m_bCanRaiseContainerInterfaceShownEvent = true;

        /// <summary>
        /// Turns an IFWColor into the brush used as the title text foreground in UpdateTitle; one
        /// instance is reused for every call.
        /// </summary>
        protected IFWColorToSolidColorBrush m_refColorToSolidColorBrushConverter = new IFWColorToSolidColorBrush();

        protected IFWStratoFrame m_refPARTTitleHost;

        protected TextBlock m_refPARTTitleText;

        /// <summary>
        /// Echo guards for the two-way sync. Each is true while this control writes the matching
        /// value into the viewmodel, so the viewmodel's change handler skips copying it back onto
        /// the control and resets the flag to false.
        /// </summary>
        protected bool m_bHasCenterBeenSet;

        protected bool m_bHasOrientationBeenSet;

        protected bool m_bHasWidthBeenSet;

        protected bool m_bHasHeightBeenSet;

        /// <summary>
        /// Set to true only for the duration of the export service's register or unregister call in
        /// UpdateExportToUSBButton, then set back to false.
        /// </summary>
        protected bool m_bIgnoreExporStatusChanged;

        #endregion

        #region Layout management

        /// <summary>
        /// This virtual method processes the measure pass of the layout.
        /// </summary>
        /// <param name="availableSize">Constraint size passed by the parent during the measure pass.</param>
        /// <returns>The element's desired size.</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // While the container is still in its loading state and the scatter viewmodel has
            // neither Width nor Height (both NaN), measuring is skipped and the control asks for
            // all the space offered; for example 1024x768 offered gives 1024x768 desired. Once
            // either dimension is set or the state leaves loading, normal measuring resumes.
            if (Interface is IFWAbstractScatterViewContainerVM &&
                ContainerInterface.State is IFWLoadingStateVM
                && double.IsNaN((Interface as IFWAbstractScatterViewContainerVM).Width)
                && double.IsNaN((Interface as IFWAbstractScatterViewContainerVM).Height))
            {
                return availableSize;
            }

            // The base measure runs first, so the visual host has been measured before its state
            // is checked below.
            Size refDesiredSize = base.MeasureOverride(availableSize);

            if (m_refPARTVisualHost != null)
            {
                // When the visual host is collapsed or its measure is not valid, the base result
                // is discarded: the cached preferred size is reset to NaN so that a later pass
                // recomputes it, and the full available size is reported.
                if (m_refPARTVisualHost.Visibility == Visibility.Collapsed || !m_refPARTVisualHost.IsMeasureValid)
                {
                    m_refPreferredSize = new Size(double.NaN, double.NaN); // The real preferred size will need to be recalculated
                    return availableSize;
                }
            }

            return refDesiredSize;
        }

        /// <summary>
        /// This virtual method processes the arrange pass of the layout.
        /// </summary>
        /// <param name="arrangeBounds">Size available by the parent during the arrange pass.</param>
        /// <returns>Size actually used.</returns>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Mirrors the loading-state shortcut in MeasureOverride, so arrange takes the whole
            // offered area instead of arranging the children.
            if (Interface is IFWAbstractScatterViewContainerVM &&
                ContainerInterface.State is IFWLoadingStateVM
                && double.IsNaN((Interface as IFWAbstractScatterViewContainerVM).Width)
                && double.IsNaN((Interface as IFWAbstractScatterViewContainerVM).Height))
            {
                return arrangeBounds;
            }

            Size refUsedSize = base.ArrangeOverride(arrangeBounds);

            if (m_refPARTVisualHost != null)
            {
                // A collapsed visual host makes the control use all the bounds given, matching the
                // size MeasureOverride reported in that case. A host whose measure was merely
                // invalid gets no special case here.
                if (m_refPARTVisualHost.Visibility == Visibility.Collapsed)
                    return arrangeBounds;
            }

            return refUsedSize;
        }
        #endregion

        #region Events

        /// <summary>
        /// A virtual method that delegates when the change of Center.
        /// </summary>
        /// <param name="refArgs">The event arguments that contains metadata on the new and old values.</param>
        protected override void OnCenterChanged(DependencyPropertyChangedEventArgs refArgs)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                base.OnCenterChanged(refArgs);

                if (Interface != null)
                {
                    // Raised before X and Y are written so the viewmodel's position handler does
                    // not copy them back onto Center. If the viewmodel raises XChanged while X is
                    // set, that handler skips the copy and clears the flag; a YChanged that
                    // follows finds the flag cleared and re-reads X and Y, which by then both hold
                    // the new centre, so Center receives the value it already has.
                    m_bHasCenterBeenSet = true;

                    if (Interface is IFWAbstractScatterViewContainerVM)
                    {
                        (Interface as IFWAbstractScatterViewContainerVM).X = Center.X;
                        (Interface as IFWAbstractScatterViewContainerVM).Y = Center.Y;
                    }

                    m_bHasCenterBeenSet = false;
                }
            }
        }

        /// <summary>
        /// A virtual method that delegates when the change of Orientation.
        /// </summary>
        /// <param name="refArgs">The event arguments that contains metadata on the new and old values.</param>
        protected override void OnOrientationChanged(DependencyPropertyChangedEventArgs refArgs)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                base.OnOrientationChanged(refArgs);
                if (Interface != null)
                {
                    // Same echo guard as for the centre, but with a single value, so the
                    // viewmodel's orientation handler skips one copy-back and clears the flag.
                    m_bHasOrientationBeenSet = true;

                    if (Interface is IFWAbstractScatterViewContainerVM)
                    {
                        if (!(Interface is IFWAbstractManipulableScatterViewContainerVM) ||
                        (Interface as IFWAbstractManipulableScatterViewContainerVM).InitialViewState == ScatterViewInitialViewStates.Normal) // Allow to preserve a PropertyContainer keeped on the display surface when switched from desktop to tablet mode
                            (Interface as IFWAbstractScatterViewContainerVM).Orientation = Orientation;
                    }

                    m_bHasOrientationBeenSet = false;
                }
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                base.OnRenderSizeChanged(sizeInfo);

                // Update the viewmodel if it is not a loading container
                // This rule allows to avoid overriding container initial size set by XAML oor programmatically
                if (Interface != null)
                {
                    // SetContainerInterfaceSize raises both size echo guards, so the resulting
                    // WidthChanged and HeightChanged do not write the same numbers back into Width
                    // and Height, which would turn an automatic size into a fixed one.
                    SetContainerInterfaceSize(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
                }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Runs each time a template is applied, including after UpdateStyle swaps
                // Template. The Click handler is removed from the previous template's export
                // toggle while the field still refers to it; then the fields are refetched and the
                // handlers attached to the new parts.
                UnbindFromTemplateParts();

                GetTemplateParts();

                BindToTemplateParts();

                UpdateAllParts();

                // No transition is used, because the template is new and has no earlier visual
                // state to animate from; parts are updated first so the state applies to the new
                // parts.
                UpdateContainerContentRelationState(false);

                // Input bindings are rebuilt last; the base version only clears them.
                UpdateInputBindings();
            }
        }
        #endregion

        #region Property changes

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs refArgs)
        {
            base.OnPropertyChanged(refArgs);

            // Mirrors every Panel.ZIndex change onto the scatter viewmodel's ZIndex. The reverse
            // path is OnContainerInterfaceZIndexChanged, which sets Panel.ZIndex from the
            // viewmodel; WPF reports no change when a dependency property receives the value it
            // already holds, so that round trip stops after one step.
            if (refArgs.Property == Panel.ZIndexProperty && !DesignerProperties.GetIsInDesignMode(this))
            {
                if (Interface != null)
                {
                    // Panel.ZIndex is an int property, so its new value unboxes directly as int.
                    if (Interface is IFWAbstractScatterViewContainerVM)
                    {
                        (Interface as IFWAbstractScatterViewContainerVM).ZIndex = (int)refArgs.NewValue;
                    }
                }
            }
        }
        #endregion

        public override void Open(bool bUserTransition)
        {
            // For a user transition, the show animation needs a loaded control with a template
            // root (visual child 0); without either, the method returns before calling the base,
            // so the item is not opened. Without the tasks scheduler service, no animation is
            // queued and Shown is not raised, but the base is still opened.
            if (bUserTransition)
            {
                if (!IsLoaded)
                    return;

                if (VisualChildrenCount == 0)
                    return;

                FrameworkElement refFrameworkElement = GetVisualChild(0) as FrameworkElement;

                if (refFrameworkElement != null)
                {
                    if (ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService>())
                    {
                        // A 500 ms ease-out storyboard; the two true flags switch on both the
                        // resize and the fade parts, the same positions that
                        // OnShowAnimationRequested fills from the requested animation type.
                        Storyboard refStoryboard = IFWAnimationsHelper.CreateShowItemStoryboard(TimeSpan.FromMilliseconds(500), IFWTweeningTypes.eEaseOut, true, true);

                        // Shown is raised when the animation is queued, not when it finishes;
                        // opening has no end action.
                        ContainerInterface.RaiseShown();

                        // Task arguments: no end action, one repetition, no reset at the end, the
                        // start-value repeat behaviour and no delay. OnShowAnimationRequested
                        // fills the same positions from the request.
                        IFWStoryboardAnimationTask refTask = new IFWStoryboardAnimationTask(refStoryboard, refFrameworkElement, null, 1, false, SellaNex.Animations.IFWAnimationRepeatBehaviors.eSetStartValue, 0);
                        
                        ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTask);
                    }
                }
            }
            // The base is called with false even for a user transition; the animation, if any, is
            // the task queued above.
            base.Open(false);
        }

        /// <summary>
        /// Returns without doing anything when the control is not loaded or not closable. With a
        /// user transition, a template root and the scheduler service, the hide animation runs
        /// first and its end action enters the Closed visual state and raises Hidden; every other
        /// path enters Closed at once without raising Hidden.
        /// </summary>
        public override void Close(bool bUserTransition)
        {
            if (!IsLoaded)
                return;

            if (IsClosable)
            {
                if (bUserTransition && VisualChildrenCount > 0)
                {
                    FrameworkElement refFrameworkElement = GetVisualChild(0) as FrameworkElement;

                    if (refFrameworkElement != null)
                    {
                        if (ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService>())
                        {
                            Storyboard refStoryboard = IFWAnimationsHelper.CreateHideItemStoryboard(TimeSpan.FromMilliseconds(500), IFWTweeningTypes.eEaseOut, true, true);

                            // Deferred to the end of the storyboard, so the element switches to
                            // Closed only after the resize and fade have played.
                            Action refEndAction = new Action(
                                () =>
                                    {
                                        VisualStateManager.GoToState(this, "Closed", false);

                                        // ContainerInterface is tested again here because it may
                                        // have been cleared, for example by Dispose, while the 500
                                        // ms animation was running.
                                        if (ContainerInterface != null)
                                            ContainerInterface.RaiseHidden();
                                    });


                            IFWStoryboardAnimationTask refTask = new IFWStoryboardAnimationTask(refStoryboard, refFrameworkElement, refEndAction, 1, false, SellaNex.Animations.IFWAnimationRepeatBehaviors.eSetStartValue, 0);

                            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTask);
                        }
                        else
                        {
                            VisualStateManager.GoToState(this, "Closed", false);
                        }
                    }
                    else
                    {
                        VisualStateManager.GoToState(this, "Closed", false);
                    }
                }
                else
                {
                    VisualStateManager.GoToState(this, "Closed", false);
                }
            }
        }

        #region Event handlers ==> IFWScatterViewItem

        /// <summary>
        /// Raises the PreviewTouchDownEvent. Signal that events has been received advising that a finger is on the screen.
        /// </summary>
        /// <param name="refArgs">Event data generated by a Touch related event.</param>
        protected override void OnPreviewTouchDown(System.Windows.Input.TouchEventArgs refArgs)
        {
            base.OnPreviewTouchDown(refArgs);
            // Preview events tunnel from the root downwards, so this control sees each touch
            // before any child can handle it; the base runs first, then activity is reported to
            // the container.
            NotityVisualActivity();
        }

        /// <summary>
        /// Raises the PreviewTouchUpEvent. Signal that a finger has been removed from the screen.
        /// </summary>
        /// <param name="refArgs">Event data generated by a Touch related event.</param>
        protected override void OnPreviewTouchUp(System.Windows.Input.TouchEventArgs refArgs)
        {
            base.OnPreviewTouchUp(refArgs);
            NotityVisualActivity();
        }

        /// <summary>
        /// Raises the PreviewMouseDown event. Notifies that a mouse button was pressed.
        /// </summary>
        /// <param name="refArgs">Event data generated by a Mouse related event.</param>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs refArgs)
        {
            base.OnPreviewMouseDown(refArgs);
            // Same pattern for mouse presses: any click anywhere inside the item counts as
            // activity, even if a child handles it later.
            NotityVisualActivity();
        }

        /// <summary>
        /// Raises the PreviewMouseUp event. Notifies that a mouse button was released.
        /// </summary>
        /// <param name="refArgs">Event data generated by a Mouse related event.</param>
        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs refArgs)
        {
            base.OnPreviewMouseUp(refArgs);
            NotityVisualActivity();
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// A method that treats the change of size information.
        /// </summary>
        /// <param name="refSender">The sender.</param>
        /// <param name="refArgs">The new and old size.</param>
        protected void OnSizeChanged(object refSender, SizeChangedEventArgs refArgs)
        {
            // One-shot handler: on the first size change it removes itself, so later size changes
            // schedule nothing.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                SizeChanged -= new SizeChangedEventHandler(OnSizeChanged);
                // Background priority is lower than layout and render, so FinalizeSize runs after
                // the pending layout work and reads ActualWidth and ActualHeight from a measured
                // control.
                Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() => { FinalizeSize(); }));
            }
        }

        /// <summary>
        /// A virtual method that is called when the change of <see cref="ContainerInterface" /> is detected.
        /// 
        /// Note: In this class &amp; derivations, the XXXXLoad and XXXXUnload methods represent the register /unregister of handlers
        ///       on Visuals, Views ans DomainComponents.
        /// </summary>
        protected virtual void OnContainerInterfaceChanged(IFWContainerVM oldContainerInterface, IFWContainerVM newContainerInterface)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The old container is torn down before the new one is bound, so at no point is
                // the control subscribed to both.
                if (oldContainerInterface != null)
                {
                    IFWAbstractScatterViewContainerVM refOldScatterContainer = oldContainerInterface as IFWAbstractScatterViewContainerVM;

                    if (newContainerInterface == null)
                    {
                        // Dropping the template when the container goes away also removes the
                        // parts that displayed it; a replacement container keeps the current
                        // template until UpdateStyle below applies its own style.
                        Template = null;
                    }

                    if (refOldScatterContainer != null)
                    {
                        refOldScatterContainer.StopInertiaRequested -= new EventHandler(OnContainerInterfaceStopInertiaRequested);

                        refOldScatterContainer.MoveToRequested -= new IFWMoveToRequestedEventHandler(OnContainerInterfaceMoveToRequested);

                        refOldScatterContainer.XChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfacePositionChanged);
                        refOldScatterContainer.YChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfacePositionChanged);

                        refOldScatterContainer.OrientationChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfaceOrientationChanged);
                        refOldScatterContainer.ZIndexChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<int>(OnContainerInterfaceZIndexChanged);

                        refOldScatterContainer.WidthChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfaceWidthChanged);
                        refOldScatterContainer.HeightChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfaceHeightChanged);

                        refOldScatterContainer.StyleChanged -= new IFWTreeEventHandler(OnContainerInterfaceStyleChanged);

                        refOldScatterContainer.VisualChanged -= new IFWPropertyChangedEventHandler<IFWContainableVisualVM>(OnContainerInterfaceVisualChanged);
                        refOldScatterContainer.NestedDomainComponentChanged -= new IFWPropertyChangedEventHandler<IFWDomainComponentVM>(OnContainerInterfaceNestedDomainComponentChanged);
                        refOldScatterContainer.NestedViewChanged -= new IFWPropertyChangedEventHandler<IFWAbstractContainableViewVM>(OnContainerInterfaceNestedViewChanged);

                        refOldScatterContainer.ContainerContentRelationChanged -= new IFWPropertyChangedEventHandler<ContainerContentRelations>(OnContainerInterfaceContainerContentRelationChanged);

                        refOldScatterContainer.RelativeZIndexChanged -= new IFWPropertyChangedEventHandler<IFWRelativeZIndex>(OnContainerInterfaceRelativeZIndexChanged);

                        refOldScatterContainer.StateChanged -= new IFWPropertyChangedEventHandler<IFWAbstractStateVM>(OnContainerInterfaceStateChanged);

                        refOldScatterContainer.ShowAnimationRequested -= new IFWAnimationRequestedEventHandler(OnShowAnimationRequested);
                        refOldScatterContainer.HideAnimationRequested -= new IFWAnimationRequestedEventHandler(OnHideAnimationRequested);

                        // The nested view, domain component and visual are released through the
                        // same helpers used when each changes on its own, so the references taken
                        // on the domain component and visual when they were bound are given back.
                        UnbindFromContainerInterfaceNestedView(refOldScatterContainer.NestedView);
                        UnbindFromContainerInterfaceNestedDomainComponent(refOldScatterContainer.NestedDomainComponent);
                        UnbindFromContainerInterfaceVisual(refOldScatterContainer.Visual);
                    }

                    // Balances the AddReference made when this container was attached.
                    oldContainerInterface.RemoveReference();
                }

                if (newContainerInterface != null)
                {
                    // Rejects any container whose type does not inherit the scatter family
                    // interface. The old container has already been unsubscribed and released at
                    // this point, so an exception here leaves the control holding the rejected
                    // value with no bindings.
                    if (!IFWTypeHelper.IsInheritingType(newContainerInterface.GetType(), typeof(IIFWScatterViewContainerFamily)))
                        throw new Exception("A IFWAbstractScatterViewContainerControl can only be associated with a container of family IIFWScatterViewContainerFamily !");

                    // Each attached container is referenced once here and released once in the
                    // old-value branch above, on the next change or on Dispose.
                    newContainerInterface.AddReference();

                    IFWAbstractScatterViewContainerVM refScatterContainer = newContainerInterface as IFWAbstractScatterViewContainerVM;

                    if (refScatterContainer != null)
                    {
                        #region Properties usable from XAML

                        // Initial layout values are copied from the viewmodel before any of its
                        // events are subscribed, so change events raised while the control's own
                        // callbacks write these values back through Interface are not received
                        // here.
                        UpdateCenterFromInterface();

                        Orientation = refScatterContainer.Orientation;

                        SetValue(Panel.ZIndexProperty, refScatterContainer.ZIndex);

                        // A NaN width or height from the viewmodel leaves the control
                        // automatically sized, because NaN is WPF's automatic value for Width and
                        // Height.
                        Width = refScatterContainer.Width;
                        Height = refScatterContainer.Height;
                        #endregion
                    }

                    // Applies the container's style as the control template; the template parts
                    // themselves arrive later through OnApplyTemplate.
                    UpdateStyle();

                    if (refScatterContainer != null)
                    {
                        #region Connect for viewmodel initiated changes

                        refScatterContainer.StopInertiaRequested += new EventHandler(OnContainerInterfaceStopInertiaRequested);

                        refScatterContainer.MoveToRequested += new IFWMoveToRequestedEventHandler(OnContainerInterfaceMoveToRequested);

                        refScatterContainer.XChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfacePositionChanged);
                        refScatterContainer.YChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfacePositionChanged);

                        refScatterContainer.OrientationChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfaceOrientationChanged);
                        refScatterContainer.ZIndexChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<int>(OnContainerInterfaceZIndexChanged);

                        refScatterContainer.WidthChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfaceWidthChanged);
                        refScatterContainer.HeightChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnContainerInterfaceHeightChanged);

                        refScatterContainer.StyleChanged += new IFWTreeEventHandler(OnContainerInterfaceStyleChanged);

                        refScatterContainer.VisualChanged += new IFWPropertyChangedEventHandler<IFWContainableVisualVM>(OnContainerInterfaceVisualChanged);
                        refScatterContainer.NestedDomainComponentChanged += new IFWPropertyChangedEventHandler<IFWDomainComponentVM>(OnContainerInterfaceNestedDomainComponentChanged);
                        refScatterContainer.NestedViewChanged += new IFWPropertyChangedEventHandler<IFWAbstractContainableViewVM>(OnContainerInterfaceNestedViewChanged);

                        refScatterContainer.ContainerContentRelationChanged += new IFWPropertyChangedEventHandler<ContainerContentRelations>(OnContainerInterfaceContainerContentRelationChanged);

                        refScatterContainer.RelativeZIndexChanged += new IFWPropertyChangedEventHandler<IFWRelativeZIndex>(OnContainerInterfaceRelativeZIndexChanged);

                        refScatterContainer.StateChanged += new IFWPropertyChangedEventHandler<IFWAbstractStateVM>(OnContainerInterfaceStateChanged);

                        refScatterContainer.ShowAnimationRequested += new IFWAnimationRequestedEventHandler(OnShowAnimationRequested);
                        refScatterContainer.HideAnimationRequested += new IFWAnimationRequestedEventHandler(OnHideAnimationRequested);

                        // The same helpers as on individual changes: the nested view's
                        // configuration events are subscribed, and the domain component and visual
                        // are referenced before their events are subscribed.
                        BindToContainerInterfaceNestedView(refScatterContainer.NestedView);
                        BindToContainerInterfaceNestedDomainComponent(refScatterContainer.NestedDomainComponent);
                        BindToContainerInterfaceVisual(refScatterContainer.Visual);                        
                        #endregion
                    }

                    // The part-specific updates skip any template part not fetched yet, while
                    // UpdateColor and the relative Z-index are applied either way.
                    UpdateAllParts();

                    UpdateContainerContentRelation();

                    UpdateContainerContentRelationState(false);

                    UpdateInputBindings();

                    // Forces a synchronous layout pass, so size and position from the new
                    // container take effect at once.
                    UpdateLayout();
                }
            }
        }

        /// <summary>
        /// Moves the event subscription and the reference from the old visual to the new one;
        /// either side may be null, for example when a visual is removed and only an old value
        /// exists.
        /// </summary>
        protected virtual void OnContainerInterfaceVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            if (args.OldValue != null)
            {
                UnbindFromContainerInterfaceVisual(args.OldValue);
            }

            if (args.NewValue != null)
            {
                BindToContainerInterfaceVisual(args.NewValue);
            }
        }

        /// <summary>
        /// When the container enters its nominal state and the viewmodel still has no size (both
        /// NaN), the size the control reached while loading becomes the viewmodel size; for example
        /// ActualWidth 640 and ActualHeight 480 become Width 640 and Height 480. Measure, arrange
        /// and rendering are invalidated in every case, since the loading-state shortcut in
        /// MeasureOverride and ArrangeOverride may no longer apply.
        /// </summary>
        protected void OnContainerInterfaceStateChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractStateVM> args)
        {
            if (ContainerInterface != null && ContainerInterface is IIFWScatterViewContainerFamily && args.NewValue is IFWNominalStateVM &&
                double.IsNaN((ContainerInterface as IIFWScatterViewContainerFamily).Width) && double.IsNaN((ContainerInterface as IIFWScatterViewContainerFamily).Height))
            {
                SetContainerInterfaceSize(ActualWidth, ActualHeight);
            }

            InvalidateMeasure();
            InvalidateArrange();
            InvalidateVisual();
        }

        /// <summary>
        /// Viewmodel-initiated move: passes the requested target and duration straight to MoveTo.
        /// </summary>
        protected void OnContainerInterfaceMoveToRequested(object refSender, IFWMoveToRequestedEventArgs refArgs)
        {
            MoveTo(refArgs.X, refArgs.Y, refArgs.Duration);
        }

        protected void OnContainerInterfaceStopInertiaRequested(object refSender, EventArgs refArgs)
        {
            StopInertia();
        }

        protected void OnContainerInterfacePositionChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Skipped while OnCenterChanged is writing the same position into the viewmodel.
                // The flag is cleared on every call, so a single raised guard skips at most one
                // incoming position change.
                if (!m_bHasCenterBeenSet)
                {
                    UpdateCenterFromInterface();
                }
                m_bHasCenterBeenSet = false;
            }
        }

        protected virtual void OnContainerInterfaceOrientationChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // Reacts only when the change did not come from OnOrientationChanged. Unlike the
                // outgoing direction, no InitialViewState test is made here.
                if (!m_bHasOrientationBeenSet)
                {
                    IFWAbstractScatterViewContainerVM refScatterContainer = Interface as IFWAbstractScatterViewContainerVM;

                    if (refScatterContainer != null)
                    {
                        Orientation = refScatterContainer.Orientation;
                    }
                }
                m_bHasOrientationBeenSet = false;
            }
        }

        /// <summary>
        /// Copies the viewmodel ZIndex onto Panel.ZIndex, which fires OnPropertyChanged and writes
        /// the value back into the viewmodel, a value the viewmodel already holds.
        /// </summary>
        protected void OnContainerInterfaceZIndexChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                IFWAbstractScatterViewContainerVM refScatterContainer = Interface as IFWAbstractScatterViewContainerVM;

                if (refScatterContainer != null)
                {
                    SetValue(Panel.ZIndexProperty, refScatterContainer.ZIndex);
                }
            }
        }

        protected virtual void OnContainerInterfaceWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (!m_bHasWidthBeenSet)
                {
                    IFWAbstractScatterViewContainerVM refScatterContainer = Interface as IFWAbstractScatterViewContainerVM;

                    // Negative and NaN widths are ignored, since any comparison with NaN is false:
                    // -1 or NaN leaves Width as it is, while 300 sets Width to 300.
                    if (refScatterContainer != null && refScatterContainer.Width >= 0)
                    {
                        Width = refScatterContainer.Width;
                    }
                }
                m_bHasWidthBeenSet = false;
            }
        }

        protected virtual void OnContainerInterfaceHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (!m_bHasHeightBeenSet)
                {
                    IFWAbstractScatterViewContainerVM refScatterContainer = Interface as IFWAbstractScatterViewContainerVM;

                    // Same rule as for width: a negative or NaN height leaves the control's Height
                    // unchanged.
                    if (refScatterContainer != null && refScatterContainer.Height >= 0)
                    {
                        Height = refScatterContainer.Height;
                    }
                }
                m_bHasHeightBeenSet = false;
            }
        }

        /// <summary>
        /// Restyling replaces Template; WPF then applies the new template on a later layout pass
        /// and calls OnApplyTemplate again.
        /// </summary>
        protected void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                UpdateStyle();
            }
        }

        /// <summary>
        /// Unbind and bind both accept null, so a view attached for the first time or removed
        /// entirely needs no special case; parts are refreshed afterwards so the styling follows
        /// the new view.
        /// </summary>
        protected void OnContainerInterfaceNestedViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractContainableViewVM> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                UnbindFromContainerInterfaceNestedView(args.OldValue);
                BindToContainerInterfaceNestedView(args.NewValue);

                UpdateAllParts();
            }
        }

        protected void OnContainerInterfaceNestedDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<IFWDomainComponentVM> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                UnbindFromContainerInterfaceNestedDomainComponent(args.OldValue);
                BindToContainerInterfaceNestedDomainComponent(args.NewValue);

                UpdateAllParts();
            }
        }

        /// <summary>
        /// Relation changes coming from the viewmodel animate into the new visual state, unlike the
        /// initial state, which is set without transitions.
        /// </summary>
        protected void OnContainerInterfaceContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            UpdateContainerContentRelationState(true);
        }

        private void OnContainerInterfaceRelativeZIndexChanged(object sender, IFWPropertyChangedEventArgs<IFWRelativeZIndex> args)
        {
            UpdateContainerRelativeZIndex(args.NewValue);
        }

        /// <summary>
        /// Same guards as Open: the request is dropped without notice when the control is not
        /// loaded, has no template root, or has no scheduler service. Duration is in ticks of 100
        /// ns, so 5,000,000 ticks mean half a second.
        /// </summary>
        protected virtual void OnShowAnimationRequested(object sender, IFWAnimationRequestedEventArgs args)
        {
            if (!IsLoaded)
                return;

            if (VisualChildrenCount == 0)
                return;

            FrameworkElement refFrameworkElement = GetVisualChild(0) as FrameworkElement;

            if (refFrameworkElement != null)
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService>())
                {
                    // Both switches on resize and fade together; Resize or Fade alone switches on
                    // just one, for example Fade gives resize false and fade true.
                    bool bVisibilityAnimationTypeIsResize = ((args.VisibilityAnimationType == IFWVisibilityAnimationType.Resize) || (args.VisibilityAnimationType == IFWVisibilityAnimationType.Both));
                    bool bVisibilityAnimationTypeIsFade = ((args.VisibilityAnimationType == IFWVisibilityAnimationType.Fade) || (args.VisibilityAnimationType == IFWVisibilityAnimationType.Both));

                    Storyboard refStoryboard = IFWAnimationsHelper.CreateShowItemStoryboard(TimeSpan.FromTicks(args.Duration), args.Easing, bVisibilityAnimationTypeIsResize, bVisibilityAnimationTypeIsFade);

                    // Unlike Open and Close, every task setting, including the end delegate, comes
                    // from the request arguments.
                    IFWStoryboardAnimationTask refTask = new IFWStoryboardAnimationTask(refStoryboard, refFrameworkElement, args.EndAnimationDelegate, args.RepeatCount, args.ResetAtEnd, args.RepeatBehavior, args.DelayBeforeRepeat);
                    
                    ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTask);
                }
            }
        }

        /// <summary>
        /// Hide counterpart of OnShowAnimationRequested, with the same guards and the same
        /// animation-type mapping. It does not itself enter the Closed state or raise Hidden;
        /// anything that runs at the end comes from args.EndAnimationDelegate.
        /// </summary>
        protected virtual void OnHideAnimationRequested(object sender, IFWAnimationRequestedEventArgs args)
        {
            if (!IsLoaded)
                return;

            if (VisualChildrenCount == 0)
                return;

            FrameworkElement refFrameworkElement = GetVisualChild(0) as FrameworkElement;

            if (refFrameworkElement != null)
            {
                if (ServicesLocator != null && ServicesLocator.HasService<IIFWTasksSchedulerService>())
                {
                    bool bVisibilityAnimationTypeIsResize = ((args.VisibilityAnimationType == IFWVisibilityAnimationType.Resize) || (args.VisibilityAnimationType == IFWVisibilityAnimationType.Both));
                    bool bVisibilityAnimationTypeIsFade = ((args.VisibilityAnimationType == IFWVisibilityAnimationType.Fade) || (args.VisibilityAnimationType == IFWVisibilityAnimationType.Both));

                    Storyboard refStoryboard = IFWAnimationsHelper.CreateHideItemStoryboard(TimeSpan.FromTicks(args.Duration), args.Easing, bVisibilityAnimationTypeIsResize, bVisibilityAnimationTypeIsFade);
                    
                    IFWStoryboardAnimationTask refTask = new IFWStoryboardAnimationTask(refStoryboard, refFrameworkElement, args.EndAnimationDelegate, args.RepeatCount, args.ResetAtEnd, args.RepeatBehavior, args.DelayBeforeRepeat);

                    ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(refTask);
                }
            }
        }
        #endregion

        #region Template management

        /// <summary>
        /// Removes the Click handler from the export toggle held in the field; OnApplyTemplate
        /// calls this before the fields are refetched, and Dispose before they are cleared.
        /// </summary>
        protected virtual void UnbindFromTemplateParts()
        {
            if (m_refPARTExportToUSBButton != null)
            {
                m_refPARTExportToUSBButton.Click -= new RoutedEventHandler(OnExportToUSBButtonClicked);
            }
        }

        /// <summary>
        /// Counterpart of UnbindFromTemplateParts; derived overrides that fetch further parts can
        /// attach their handlers here.
        /// </summary>
        protected virtual void BindToTemplateParts()
        {
            if (m_refPARTExportToUSBButton != null)
            {
                m_refPARTExportToUSBButton.Click += new RoutedEventHandler(OnExportToUSBButtonClicked);
            }
        }

        /// <summary>
        /// A missing part, or a part of another type, yields null through the as casts rather than
        /// an exception.
        /// </summary>
        protected virtual void GetTemplateParts()
        {
            m_refPARTVisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;

            m_refPARTExportToUSBButton = GetTemplateChild("PART_ExportToUSBButton") as ToggleButton;

            m_refPARTAnnotationToolControl = GetTemplateChild("PART_AnnotationToolControl") as ContentControl;

            m_refPARTTitleHost = GetTemplateChild("PART_TitleHost") as IFWStratoFrame;
            m_refPARTTitleText = GetTemplateChild("PART_TitleText") as TextBlock;
        }

        /// <summary>
        /// Disposes the visual host before dropping the reference, then clears the export and title
        /// part fields; Dispose calls this after the Click handler has been removed.
        /// </summary>
        protected virtual void ClearTemplateParts()
        {
            if (m_refPARTVisualHost != null)
            {
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }

            m_refPARTExportToUSBButton = null;

            m_refPARTTitleHost = null;
            m_refPARTTitleText = null;
        }

        #region Container interface bindings

        /// <summary>
        /// Fans out to each optional interface a nested view may implement, so a view implementing
        /// several gets every matching set of handlers. Unlike the domain component and the visual,
        /// nested views are not reference-counted here.
        /// </summary>
        protected virtual void UnbindFromContainerInterfaceNestedView(IFWAbstractContainableViewVM refView)
        {
            if (refView != null)
            {
                UnbindFromTitleConfigurableNestedAssetView(refView);

                UnbindFromExportConfigurableNestedAssetView(refView);
                UnbindFromAnnotateConfigurableNestedAssetView(refView);

                UnbindFromColorConfigurableNestedAssetView(refView);

                UnbindFromToolNestedAssetView(refView);
            }
        }

        /// <summary>
        /// The same fan-out, in the same order, as the unbind above.
        /// </summary>
        protected virtual void BindToContainerInterfaceNestedView(IFWAbstractContainableViewVM refView)
        {
            if (refView != null)
            {
                BindToTitleConfigurableNestedAssetView(refView);

                BindToExportConfigurableNestedAssetView(refView);
                BindToAnnotateConfigurableNestedAssetView(refView);

                BindToColorConfigurableNestedAssetView(refView);

                BindToToolNestedAssetView(refView);
            }
        }

        /// <summary>
        /// Unsubscribes before releasing the reference, the reverse of the bind order, so no
        /// handler stays on a component this control no longer holds.
        /// </summary>
        protected virtual void UnbindFromContainerInterfaceNestedDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            if (refDomainComponent != null)
            {
                UnbindFromNamedNestedDomainComponent(refDomainComponent);

                refDomainComponent.RemoveReference();
            }
        }

        protected virtual void BindToContainerInterfaceNestedDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            if (refDomainComponent != null)
            {
                refDomainComponent.AddReference();
                BindToNamedNestedDomainComponent(refDomainComponent);
            }
        }

        /// <summary>
        /// Reverse of BindToContainerInterfaceVisual: the handler is removed, then the reference is
        /// released.
        /// </summary>
        protected virtual void UnbindFromContainerInterfaceVisual(IFWVisualVM refVisual)
        {
            if (refVisual != null)
            {
                refVisual.EventDispatched -= new EventDispatchedHandler(OnNestedVisualEventDispatched);

                refVisual.RemoveReference();
            }
        }

        protected virtual void BindToContainerInterfaceVisual(IFWVisualVM refVisual)
        {
            if (refVisual != null)
            {
                refVisual.AddReference();
                refVisual.EventDispatched += new EventDispatchedHandler(OnNestedVisualEventDispatched);
            }
        }

        /// <summary>
        /// Only the two export selection events matter here, matched by name. They keep the export
        /// toggle's checked state in step after RequestExport or CancelExport.
        /// </summary>
        protected virtual void OnNestedVisualEventDispatched(IIFWComposite source, IFWDispatchedEventArgs args)
        {
            if (args.Name == IFWExportableEvents.HasBeenSelectedForExportTreeEvent.Name ||
                args.Name == IFWExportableEvents.HasBeenUnselectedForExportTreeEvent.Name)
            {
                UpdateExportToUSBButton();
            }
        }
        #endregion

        /// <summary>
        /// Refreshes the parts from the current container in a fixed order. UpdateColor comes first
        /// because it writes the title and tool-button fill colours that UpdateTitleFillColor and
        /// UpdateToolButtonsFillColor read later in the same pass. Each update tolerates a missing
        /// container, view or part.
        /// </summary>
        protected virtual void UpdateAllParts()
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                UpdateColor();

                UpdateExportToUSBButton();
                UpdateAnnotationToolControl();
                
                UpdateTitle();

                UpdateToolButtonsRadius();
                UpdateToolButtonsOutlineColor();
                UpdateToolButtonsActivatedColor();
                UpdateToolButtonsPressedColor();
                UpdateToolButtonsVolume();
                UpdateToolButtonsShadow();
                UpdateToolButtonsFillColor();

                UpdateTitleFillColor();
                UpdateTitleOutlineColor();
                UpdateTitleRadius();
                UpdateTitleVolume();

                // A relative Z-index exists only on scatter containers; other containers leave
                // RelativeZIndex untouched.
                if (ContainerInterface is IFWAbstractScatterViewContainerVM)
                    UpdateContainerRelativeZIndex((ContainerInterface as IFWAbstractScatterViewContainerVM).RelativeZIndex);
            }
        }

        /// <summary>
        /// Update the visual state depending on the new value of <see cref="IFWContainerVM.ContainerContentRelation"/> of <see cref="ContainerInterface"/>.
        /// </summary>
        private void UpdateContainerContentRelationState(bool bUseTransition)
        {
            // Maps each relation value to the visual state of the same name, with None going to
            // Undefined. A value outside these six, or a null container, leaves the visual state
            // as it is.
            if (ContainerInterface != null)
            {
                if (ContainerInterface.ContainerContentRelation == ContainerContentRelations.None)
                {
                    VisualStateManager.GoToState(this, "Undefined", bUseTransition);
                }
                else if (ContainerInterface.ContainerContentRelation == ContainerContentRelations.ContainerExclusive)
                {
                    VisualStateManager.GoToState(this, "ContainerExclusive", bUseTransition);
                }
                else if (ContainerInterface.ContainerContentRelation == ContainerContentRelations.ContainerFocused)
                {
                    VisualStateManager.GoToState(this, "ContainerFocused", bUseTransition);
                }
                else if (ContainerInterface.ContainerContentRelation == ContainerContentRelations.Balanced)
                {
                    VisualStateManager.GoToState(this, "Balanced", bUseTransition);
                }
                else if (ContainerInterface.ContainerContentRelation == ContainerContentRelations.ContentFocused)
                {
                    VisualStateManager.GoToState(this, "ContentFocused", bUseTransition);
                }
                else if (ContainerInterface.ContainerContentRelation == ContainerContentRelations.ContentExclusive)
                {
                    VisualStateManager.GoToState(this, "ContentExclusive", bUseTransition);
                }
            }
        }

        /// <summary>
        /// Replaces the whole control template with the container style's Data. If Data is not a
        /// ControlTemplate, the as cast yields null and the control is left without a template; a
        /// null Style leaves the current template in place.
        /// </summary>
        protected void UpdateStyle()
        {
            if (ContainerInterface != null && !DesignerProperties.GetIsInDesignMode(this) && ContainerInterface.Style != null)
            {
                Template = ContainerInterface.Style.Data as ControlTemplate;
            }
        }

        protected void UpdateContainerRelativeZIndex(IFWRelativeZIndex refRelativeZIndex)
        {
            RelativeZIndex = refRelativeZIndex;
        }

        /// <summary>
        /// Writes a size into the scatter viewmodel with both size echo guards raised, so
        /// WidthChanged and HeightChanged do not copy the same numbers back onto Width and Height.
        /// The write is refused during loading and for a manipulable container whose
        /// InitialViewState is not Normal; the guards are lowered again in every case.
        /// </summary>
        private void SetContainerInterfaceSize(double dWidth, double dHeight)
        {
            m_bHasWidthBeenSet = true;
            m_bHasHeightBeenSet = true;

            IFWAbstractScatterViewContainerVM refScatterContainer = Interface as IFWAbstractScatterViewContainerVM;

            if (refScatterContainer != null)
            {
                if (!(refScatterContainer is IFWAbstractManipulableScatterViewContainerVM) || // Allow to preserve a PropertyContainer keeped on the display surface when switched from desktop to tablet mode
                    (refScatterContainer as IFWAbstractManipulableScatterViewContainerVM).InitialViewState == ScatterViewInitialViewStates.Normal)
                {
                    if (!(ContainerInterface.State is IFWLoadingStateVM))
                    {
                        refScatterContainer.Width = dWidth;
                        refScatterContainer.Height = dHeight;
                    }
                }
            }

            m_bHasWidthBeenSet = false;
            m_bHasHeightBeenSet = false;
        }

        /// <summary>
        /// Finalize the size based on the actual size of the control, once the control has been measured.
        /// </summary>
        protected void FinalizeSize()
        {
            // Turns an automatic size into a fixed one once layout has run: Width NaN with
            // ActualWidth 320 gives Width 320, while an explicit Width is kept. Each dimension is
            // handled on its own.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                if (Double.IsNaN(Width))
                    Width = ActualWidth;
                if (Double.IsNaN(Height))
                    Height = ActualHeight;
            }
        }

        /// <summary>
        /// Builds Center from the viewmodel's X and Y, borrowing the other coordinate when one is
        /// NaN: X NaN and Y 200 give (200, 200), and X 150 and Y NaN give (150, 150). With both NaN
        /// the centre is (NaN, NaN).
        /// </summary>
        protected void UpdateCenterFromInterface()
        {
            IFWAbstractScatterViewContainerVM refAbstractScatterViewContainerVM = Interface as IFWAbstractScatterViewContainerVM;

            if (refAbstractScatterViewContainerVM != null)
            {
                double dCenterPointX = !Double.IsNaN(refAbstractScatterViewContainerVM.X) ? refAbstractScatterViewContainerVM.X : refAbstractScatterViewContainerVM.Y;
                double dCenterPointY = !Double.IsNaN(refAbstractScatterViewContainerVM.Y) ? refAbstractScatterViewContainerVM.Y : refAbstractScatterViewContainerVM.X;

                Center = new Point(dCenterPointX, dCenterPointY);
            }
        }
        #endregion

        #region Notification

        /// <summary>
        /// Called from every preview touch or mouse press and release; reports activity to the
        /// container without inspecting the input.
        /// </summary>
        protected virtual void NotityVisualActivity()
        {
            if (ContainerInterface != null)
            {
                ContainerInterface.RaiseActivityNotified();
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// This method should be overriden to free per instance resources like instantiated
        /// viewmodels. Dispose of derived instances will be called automatically when appropriate.
        /// However, for singleton classes you need to explicitly call Dispose() before losing
        /// references to the class.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Interface and ContainerInterface first lets OnContainerInterfaceChanged run
            // with a null new value, which unsubscribes and releases the container, nested view,
            // domain component and visual, and drops the template. Template parts are then unbound
            // and cleared, and setting ServicesLocator to null removes the export-service handler
            // before Disposing is raised.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Interface = null;
                ContainerInterface = null;

                UnbindFromTemplateParts();
                ClearTemplateParts();

                ServicesLocator = null;

                RaiseDisposing();
            }
            // The base is disposed in every case, including inside the WPF designer, where the
            // clean-up above is skipped.
            base.Dispose();
        }

        #endregion

        #region ExportConfigurableView

        /// <summary>
        /// Identifies the ExportConfigurableView dependency property key.
        /// </summary>
        private static readonly DependencyPropertyKey ExportConfigurableViewPropertyKey = DependencyProperty.RegisterReadOnly("ExportConfigurableView", typeof(IIFWExportConfigurableAssetView), typeof(IFWAbstractScatterViewContainerControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ExportConfigurableView"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExportConfigurableViewProperty = ExportConfigurableViewPropertyKey.DependencyProperty;

        /// <summary>
        /// The export configurable view of the nested visual. This property is a Dependency Property.
        /// </summary>
        public IIFWExportConfigurableAssetView ExportConfigurableView
        {
            // Read-only for callers; UpdateExportToUSBButton refreshes it from the visual's first
            // part that implements the export configuration interface.
            get { return (IIFWExportConfigurableAssetView)GetValue(ExportConfigurableViewProperty); }
        }

        /// <summary>
        /// Protected method used to modify the value of the ExportConfigurableView
        /// dependency property
        /// </summary>        
        protected void SetExportConfigurableView(IIFWExportConfigurableAssetView value)
        {
            // Writes through the private key, the only way to set a read-only dependency property.
            SetValue(ExportConfigurableViewPropertyKey, value);
        }

        protected void OnNestedViewShowExportButtonChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                UpdateExportToUSBButton();
            }
        }

        /// <summary>
        /// Toggles export of the visual's first exportable part: an unselected part gets
        /// RequestExport and a selected one gets CancelExport. The toggle's checked state is not
        /// set here; UpdateExportToUSBButton sets it when the visual dispatches the selection
        /// events.
        /// </summary>
        private void OnExportToUSBButtonClicked(object refSender, RoutedEventArgs refArgs)
        {
            if (ContainerInterface != null && ContainerInterface.Visual != null)
            { 
                IIFWExportable refExportablePart = ContainerInterface.Visual.GetFirstExportablePart();

                if (refExportablePart != null)
                {
                    if (!refExportablePart.IsSelectedForExport)
                    {
                        refExportablePart.RequestExport(null);
                    }
                    else
                    {
                        refExportablePart.CancelExport(null);
                    }
                }
            }
        }

        /// <summary>
        /// Fires when the export service's AnyExportAvailable flips, and re-evaluates the toggle's
        /// visibility and listener registration.
        /// </summary>
        void OnAnyExportInterfaceAvailableChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateExportToUSBButton();
        }

        void UnbindFromExportConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWExportConfigurableAssetView)
                (refView as IIFWExportConfigurableAssetView).ShowExportButtonChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewShowExportButtonChanged);
        }

        void BindToExportConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWExportConfigurableAssetView)
                (refView as IIFWExportConfigurableAssetView).ShowExportButtonChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewShowExportButtonChanged);
        }

        /// <summary>
        /// Works out whether the export toggle is visible and checked. Visibility needs a fetched
        /// toggle part, a container visual whose first exportable part allows export, a
        /// ShowExportButton of true when the visual has an export-configurable part, and, outside
        /// the application's design mode, an export service reporting AnyExportAvailable. For
        /// example AllowExport true with ShowExportButton false hides it.
        /// </summary>
        protected void UpdateExportToUSBButton()
        {
            bool bAllowExport = false;
            bool bIsSelectedForExport = false;

            if (m_refPARTExportToUSBButton != null)
            {
                IIFWExportable refExportablePart = null;
                bool bIsInDesignMode = false;

                if (ServicesLocator != null && ServicesLocator.HasServiceForInterface<IIFWRuntimeService>())
                {
                    bIsInDesignMode = ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode;
                }

                if (ContainerInterface != null && ContainerInterface.Visual != null)
                {
                    refExportablePart = ContainerInterface.Visual.GetFirstExportablePart();

                    if (refExportablePart != null)
                    {
                        bAllowExport = refExportablePart.AllowExport;
                        bIsSelectedForExport = refExportablePart.IsSelectedForExport;
                    }

                    // Refreshed on every call, so ExportConfigurableView follows the visual's
                    // current parts, including becoming null.
                    SetExportConfigurableView(ContainerInterface.Visual.GetFirstFeaturedPart<IIFWExportConfigurableAssetView>());

                    if (ExportConfigurableView != null)
                    {
                        bAllowExport = bAllowExport && ExportConfigurableView.ShowExportButton;
                    }
                }

                // The export service is consulted only outside the application's design mode; in
                // design mode its availability is ignored and the listener is neither registered
                // nor unregistered.
                if (!bIsInDesignMode && ServicesLocator != null)
                {
                    bool bAnyExportAvailable = ServicesLocator.Resolve<IIFWExportInterfaceService>().AnyExportAvailable;

                    bAllowExport = bAllowExport && (bAnyExportAvailable ? true : false);

                    if (refExportablePart != null)
                    {
                        m_bIgnoreExporStatusChanged = true;

                        // Registering the part as a listener when export is allowed, and
                        // unregistering it otherwise, keeps the service's listeners in line with
                        // the toggle's visibility. The selection flag is read again after
                        // registering, so the checked state reflects the part after registration.
                        if (bAllowExport)
                        {
                            ServicesLocator.Resolve<IIFWExportInterfaceService>().RegisterExportableListener(refExportablePart);
                            bIsSelectedForExport = refExportablePart.IsSelectedForExport;
                        }
                        else
                            ServicesLocator.Resolve<IIFWExportInterfaceService>().UnregisterExportableListener(refExportablePart);

                        m_bIgnoreExporStatusChanged = false;
                    }
                }

                // The checked state is set even when the toggle ends up collapsed.
                m_refPARTExportToUSBButton.IsChecked = bIsSelectedForExport;

                // Dimmed to 35 percent in the application's design mode, like the annotation host.
                m_refPARTExportToUSBButton.Opacity = bIsInDesignMode ? 0.35 : 1.0;
                m_refPARTExportToUSBButton.Visibility = bAllowExport ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion

        #region IsClosable
        /// <summary>
        /// Ignores the requested value and always answers true, so wherever this coercion applies
        /// the control stays closable whatever is assigned to IsClosable.
        /// </summary>
        public override object CoerceIsClosable(object baseValue)
        {
            return true;
        }


        #endregion

        #region Input management

        /// <summary>
        /// Update the input bindings from the viewmodel
        /// </summary>
        protected virtual void UpdateInputBindings()
        {
            // Removes every input binding, including any defined in markup; derived overrides can
            // add their own after calling this.
            InputBindings.Clear();
        }
        #endregion

        #region ITitleConfigurableView

        /// <summary>
        /// Changes to title visibility and text colour both rebuild the whole title through
        /// UpdateTitle.
        /// </summary>
        private void OnNestedViewShowTitleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateTitle();
        }

        private void OnNestedViewTextColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateTitle();
        }

        private void OnNestedViewTitleOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateTitleOutlineColor();
        }

        private void OnNestedViewTitleFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateTitleFillColor();
        }

        private void OnNestedViewTitleRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateTitleRadius();
        }

        private void OnNestedViewTitleFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateTitleVolume();
        }

        /// <summary>
        /// A rename of the nested domain component refreshes the title text.
        /// </summary>
        private void OnNestedDomainComponentTitleChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            UpdateTitle();
        }

        private void UnbindFromNamedNestedDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            if (refDomainComponent is IIFWNamedContract)
                (refDomainComponent as IIFWNamedContract).TitleChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string>(OnNestedDomainComponentTitleChanged);
        }

        private void BindToNamedNestedDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            if (refDomainComponent is IIFWNamedContract)
                (refDomainComponent as IIFWNamedContract).TitleChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<string>(OnNestedDomainComponentTitleChanged);
        }

        /// <summary>
        /// Removes the six title handlers that BindToTitleConfigurableNestedAssetView adds.
        /// </summary>
        private void UnbindFromTitleConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWTitleConfigurableAssetView)
            {
                (refView as IIFWTitleConfigurableAssetView).ShowTitleChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewShowTitleChanged);

                (refView as IIFWTitleConfigurableAssetView).TextColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewTextColorChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleFlatChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewTitleFlatChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleRadiusChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnNestedViewTitleRadiusChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleFillColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewTitleFillColorChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleOutlineColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewTitleOutlineColorChanged);
            }
        }

        private void BindToTitleConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWTitleConfigurableAssetView)
            {
                (refView as IIFWTitleConfigurableAssetView).ShowTitleChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewShowTitleChanged);

                (refView as IIFWTitleConfigurableAssetView).TextColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewTextColorChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleFlatChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewTitleFlatChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleRadiusChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnNestedViewTitleRadiusChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleFillColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewTitleFillColorChanged);
                (refView as IIFWTitleConfigurableAssetView).TitleOutlineColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewTitleOutlineColorChanged);
            }
        }

        /// <summary>
        /// Needs both the title frame and the text block. The title is shown only when the domain
        /// component provides a name and the nested view is title-configurable; in any other case
        /// the frame is collapsed and the text emptied.
        /// </summary>
        protected void UpdateTitle()
        {
            bool bShowTitle = false;
            string strTitle = "";
            IFWColor refTextColor = null;

            if (m_refPARTTitleHost != null && m_refPARTTitleText != null)
            {
                if (ContainerInterface != null && ContainerInterface.NestedDomainComponent != null && ContainerInterface.NestedDomainComponent is IIFWNamedContract && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
                {
                    bShowTitle = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).ShowTitle;

                    refTextColor = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TextColor;

                    strTitle = (ContainerInterface.NestedDomainComponent as IIFWNamedContract).Title;
                }

                // A null text colour, including every case where the test above failed, falls back
                // to opaque white.
                if (refTextColor == null)
                    refTextColor = new IFWColor("#FFFFFFFF");

                m_refPARTTitleHost.Visibility = bShowTitle ? Visibility.Visible : Visibility.Collapsed;
                m_refPARTTitleText.Text = strTitle;
                // The converter is called with the colour alone, and its result is cast to
                // SolidColorBrush.
                m_refPARTTitleText.Foreground = (SolidColorBrush)m_refColorToSolidColorBrushConverter.Convert(refTextColor, null, null, null);
            }
        }

        protected void UpdateTitleRadius()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                if (m_refPARTTitleHost != null)
                    ((IIFWStratoControl)m_refPARTTitleHost).CornerRadius = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleRadius;
            }
        }

        /// <summary>
        /// A null TitleFillColor leaves the frame colour as it was; otherwise its four ARGB
        /// channels become the frame's WidgetColor.
        /// </summary>
        protected void UpdateTitleFillColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                IFWColor refColor = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleFillColor;

                if (m_refPARTTitleHost != null && refColor != null)
                {
                    ((IIFWStratoControl)m_refPARTTitleHost).WidgetColor = System.Windows.Media.Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B);
                }
            }
        }

        protected void UpdateTitleOutlineColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                IFWColor refColor = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleOutlineColor;

                if (m_refPARTTitleHost != null && refColor != null)
                {
                    ((IIFWStratoControl)m_refPARTTitleHost).BorderColor = System.Windows.Media.Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B);
                }
            }
        }

        /// <summary>
        /// A flat title hides both volume layers of the frame; a title that is not flat shows both.
        /// </summary>
        protected void UpdateTitleVolume()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                if (m_refPARTTitleHost != null)
                {
                    ((IIFWStratoControl)m_refPARTTitleHost).IsVolume1Visible = !(ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleFlat;
                    ((IIFWStratoControl)m_refPARTTitleHost).IsVolume2Visible = !(ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleFlat;
                }
            }
        }
        #endregion

        #region IToolAssetView

        /// <summary>
        /// Removes the seven tool-button handlers; it has to receive the same view that
        /// BindToToolNestedAssetView was given.
        /// </summary>
        void UnbindFromToolNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = refView as IIFWToolAssetView;

                refToolAssetView.ToolButtonsRadiusChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnNestedViewToolButtonsRadiusChanged);
                refToolAssetView.ToolButtonsFlatChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewToolButtonsFlatChanged);
                refToolAssetView.ToolButtonsOutlineColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsOutlineColorChanged);
                refToolAssetView.ToolButtonsActivatedColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsActivatedColorChanged);
                refToolAssetView.ToolButtonsPressedColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsPressedColorChanged);
                refToolAssetView.ToolButtonsFillColorChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsFillColorChanged);
                refToolAssetView.ToolButtonsShadowChanged -= new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewToolButtonsShadowChanged);
            }
        }

        void BindToToolNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = refView as IIFWToolAssetView;

                refToolAssetView.ToolButtonsRadiusChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<double>(OnNestedViewToolButtonsRadiusChanged);
                refToolAssetView.ToolButtonsFlatChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewToolButtonsFlatChanged);
                refToolAssetView.ToolButtonsOutlineColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsOutlineColorChanged);
                refToolAssetView.ToolButtonsActivatedColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsActivatedColorChanged);
                refToolAssetView.ToolButtonsPressedColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsPressedColorChanged);
                refToolAssetView.ToolButtonsFillColorChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<IFWColor>(OnNestedViewToolButtonsFillColorChanged);
                refToolAssetView.ToolButtonsShadowChanged += new global::SellaNex.MVVM.ViewModel.IFWPropertyChangedEventHandler<bool>(OnNestedViewToolButtonsShadowChanged);
            }
        }

        /// <summary>
        /// Tool-button styling is applied only to the export toggle, and only when it implements
        /// the Strato control interface; a toggle without it keeps its template look. A null colour
        /// changes nothing.
        /// </summary>
        protected virtual void UpdateToolButtonsFillColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = ContainerInterface.NestedView as IIFWToolAssetView;
                IFWColor refColor = refToolAssetView.ToolButtonsFillColor;

                if (refColor != null && m_refPARTExportToUSBButton != null && m_refPARTExportToUSBButton is IIFWStratoControl)
                {
                    (m_refPARTExportToUSBButton as IIFWStratoControl).WidgetColor = System.Windows.Media.Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B);
                }
            }
        }

        protected virtual void UpdateToolButtonsOutlineColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = ContainerInterface.NestedView as IIFWToolAssetView;
                IFWColor refColor = refToolAssetView.ToolButtonsOutlineColor;

                if (refColor != null && m_refPARTExportToUSBButton != null && m_refPARTExportToUSBButton is IIFWStratoControl)
                {
                    (m_refPARTExportToUSBButton as IIFWStratoControl).BorderColor = System.Windows.Media.Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B);
                }
            }
        }

        /// <summary>
        /// Activated and pressed colours need the toggle interface that provides the veil colours;
        /// a toggle implementing only the plain control interface skips them.
        /// </summary>
        protected virtual void UpdateToolButtonsActivatedColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = ContainerInterface.NestedView as IIFWToolAssetView;
                IFWColor refColor = refToolAssetView.ToolButtonsActivatedColor;

                if (refColor != null && m_refPARTExportToUSBButton != null && m_refPARTExportToUSBButton is IIFWStratoToggleControl)
                {
                    (m_refPARTExportToUSBButton as IIFWStratoToggleControl).CheckedVeilColor = System.Windows.Media.Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B);
                }
            }
        }

        protected virtual void UpdateToolButtonsPressedColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = ContainerInterface.NestedView as IIFWToolAssetView;
                IFWColor refColor = refToolAssetView.ToolButtonsPressedColor;

                if (refColor != null && m_refPARTExportToUSBButton != null && m_refPARTExportToUSBButton is IIFWStratoToggleControl)
                {
                    (m_refPARTExportToUSBButton as IIFWStratoToggleControl).PressedVeilColor = System.Windows.Media.Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B);
                }
            }
        }

        /// <summary>
        /// Flat tool buttons hide both volume layers, as for the title.
        /// </summary>
        protected virtual void UpdateToolButtonsVolume()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = ContainerInterface.NestedView as IIFWToolAssetView;

                if (m_refPARTExportToUSBButton != null && m_refPARTExportToUSBButton is IIFWStratoControl)
                {
                    (m_refPARTExportToUSBButton as IIFWStratoControl).IsVolume1Visible = !refToolAssetView.ToolButtonsFlat;
                    (m_refPARTExportToUSBButton as IIFWStratoControl).IsVolume2Visible = !refToolAssetView.ToolButtonsFlat;
                }
            }
        }

        protected virtual void UpdateToolButtonsRadius()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = ContainerInterface.NestedView as IIFWToolAssetView;

                if (m_refPARTExportToUSBButton != null && m_refPARTExportToUSBButton is IIFWStratoControl)
                {
                    (m_refPARTExportToUSBButton as IIFWStratoControl).CornerRadius = refToolAssetView.ToolButtonsRadius;
                }
            }
        }

        protected virtual void UpdateToolButtonsShadow()
        {
            if (ContainerInterface != null && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWToolAssetView)
            {
                IIFWToolAssetView refToolAssetView = ContainerInterface.NestedView as IIFWToolAssetView;

                if (m_refPARTExportToUSBButton != null && m_refPARTExportToUSBButton is IIFWStratoControl)
                {
                    (m_refPARTExportToUSBButton as IIFWStratoControl).IsShadowVisible = refToolAssetView.ToolButtonsShadow;
                }
            }
        }

        #region Event handlers

        /// <summary>
        /// Each of these handlers refreshes only its own property instead of running
        /// UpdateAllParts.
        /// </summary>
        private void OnNestedViewToolButtonsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateToolButtonsFillColor();
        }

        private void OnNestedViewToolButtonsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateToolButtonsOutlineColor();
        }

        private void OnNestedViewToolButtonsActivatedColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateToolButtonsActivatedColor();
        }

        private void OnNestedViewToolButtonsPressedColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateToolButtonsPressedColor();
        }

        private void OnNestedViewToolButtonsFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateToolButtonsVolume();
        }

        private void OnNestedViewToolButtonsRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateToolButtonsRadius();
        }

        private void OnNestedViewToolButtonsShadowChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateToolButtonsShadow();
        }
        #endregion
        #endregion

        #region Private methods

        /// <summary>
        /// Enters the Closed visual state and raises Hidden when a container is attached, the same
        /// steps as the end action of an animated Close.
        /// </summary>
        private void DoCleanUpOnCommitted()
        {
            VisualStateManager.GoToState(this, "Closed", false);

            if (ContainerInterface != null)
                ContainerInterface.RaiseHidden();
        }
        #endregion
    }
}
