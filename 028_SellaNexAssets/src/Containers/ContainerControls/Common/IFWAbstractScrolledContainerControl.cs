/*
 * Hosts a scrolled container view model of type T as a list box item and shows it through one of
 * three template parts: a visual host for the live visual, a thumbnail view, or an icon view.
 * Assigning ContainerInterface takes a reference on the view model, applies its style as the
 * control template and subscribes to its change events. Each of those events re-runs the matching
 * Update methods, which decide which part is visible. OnApplyTemplate rebuilds the part fields and
 * command bindings in a fixed order, then refreshes the parts and the drag-and-drop and tap
 * behaviors. Dispose raises Disposing, tears down the parts and clears both view model properties,
 * which releases the reference.
 */
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias.AssetViewControls;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Visuals;
using SellaNex.Behaviors;
using SellaNex.Commands;
using SellaNex.Common;
using SellaNex.Controls.ItemsCollections;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using Microsoft.Surface.Presentation;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace SellaNex.Assets.Containers.ContainerControls.Common
{
    /// <summary>
    /// The three parts are looked up with "as" casts, so a template that lacks one, or has one of
    /// another type, leaves the matching field null, and every Update method returns early for a
    /// null part.
    /// </summary>
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    [TemplatePart(Name = "PART_Thumbnail", Type = typeof(IFWDefaultThumbnailableViewControl))]
    [TemplatePart(Name = "PART_Icon", Type = typeof(IFWDefaultIconViewControl))]
    public abstract class IFWAbstractScrolledContainerControl<T> :
        IFWListBoxItem, IIFWDragAndDroppableContainerControl
        where T : IFWContainerVM, IIFWScrolledContainerFamily
    {
        #region DISPOSING EVENT

        /// <summary>
        /// Raised at the very start of Dispose, before any part or view model is cleared, so
        /// handlers still see the control fully wired.
        /// </summary>
        public event EventHandler Disposing;

        protected void RaiseDisposing()
        {
            if (Disposing != null) Disposing(this, new EventArgs());
        }

        #endregion DISPOSING EVENT

        /// <summary>
        /// Holds a view model for the container as a plain dependency property, with no change
        /// callback; Dispose sets it back to null.
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty = DependencyProperty.Register(
            "Interface",
            typeof(IFWAbstractViewVM),
            typeof(IFWAbstractScrolledContainerControl<T>),
            new FrameworkPropertyMetadata(null));

        [Category("IFWUniformGridContainerView Properties"), Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWAbstractViewVM Interface { get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); } set { SetValue(InterfaceProperty, value); } }

        /// <summary>
        /// Changes go through the coerce callback first, then the change callback, which moves
        /// event subscriptions and the reference count from the old view model to the new one.
        /// </summary>
        public static readonly DependencyProperty ContainerInterfaceProperty = DependencyProperty.Register(
            "ContainerInterface",
            typeof(IFWContainerVM),
            typeof(IFWAbstractScrolledContainerControl<T>),
            new FrameworkPropertyMetadata(
                null,
                new PropertyChangedCallback(OnContainerInterfaceChanged),
                new CoerceValueCallback(CoerceContainerInterface)));

        public IFWContainerVM ContainerInterface { get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); } set { SetValue(ContainerInterfaceProperty, value); } }

        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractScrolledContainerControl<T> control = (IFWAbstractScrolledContainerControl<T>)d;
            // The cast of the old value to T holds because the coerce callback only lets values of
            // type T, or null, be stored.
            T oldContainerInterface = (T)e.OldValue;
            // Reads the stored property instead of e.NewValue, so the handler works on the value
            // as it stands after coercion.
            T newContainerInterface = (T)control.ContainerInterface;
            control.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);
        }

        protected virtual void OnContainerInterfaceChanged(T oldContainerInterface, T newContainerInterface)
        {
            if (oldContainerInterface != null)
            {
                // Clearing the template first drops the old view model's style before its events
                // are unhooked; a non-null new view model then gets its own template from
                // UpdateStyle.
                base.Template = null;

                oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;
                oldContainerInterface.VisualChanged -= OnContainerInterfaceVisualChanged;
                oldContainerInterface.ShowIconChanged -= OnContainerInterfaceShowIconChanged;
                oldContainerInterface.DisplayThumbnailChanged -= OnContainerInterfaceDisplayThumbnailChanged;
                oldContainerInterface.IsDragDropEnabledChanged -= OnContainerInterfaceIsDragDropEnabledChanged;
                oldContainerInterface.IsTapEnabledChanged -= OnContainerInterfaceIsTapEnabledChanged;
                oldContainerInterface.NestedDomainComponentChanged -= OnNestedDomainComponentChanged;
                oldContainerInterface.NestedViewChanged -= OnNestedViewChanged;

                // Releases the reference this control took with AddReference when the view model
                // was assigned, so each assignment is balanced by exactly one release.
                oldContainerInterface.RemoveReference(null);
            }

            if (newContainerInterface != null)
            {
                // The reference is taken before anything else touches the new view model, and
                // UpdateStyle runs before the subscriptions are added.
                newContainerInterface.AddReference(null);
                UpdateStyle();

                newContainerInterface.StyleChanged += OnContainerInterfaceStyleChanged;
                newContainerInterface.VisualChanged += OnContainerInterfaceVisualChanged;
                newContainerInterface.ShowIconChanged += OnContainerInterfaceShowIconChanged;
                newContainerInterface.DisplayThumbnailChanged += OnContainerInterfaceDisplayThumbnailChanged;
                newContainerInterface.IsDragDropEnabledChanged += OnContainerInterfaceIsDragDropEnabledChanged;
                newContainerInterface.IsTapEnabledChanged += OnContainerInterfaceIsTapEnabledChanged;
                newContainerInterface.NestedDomainComponentChanged += OnNestedDomainComponentChanged;
                newContainerInterface.NestedViewChanged += OnNestedViewChanged;

                // Refreshes whatever part fields are currently set; when the new template has not
                // been applied yet, these are the fields from the previous template or null.
                InitializeTemplateParts();
            }

            // Command availability depends on IsTapEnabled, so WPF is asked to re-query CanExecute
            // for OpenItem after the switch.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Rejects a view model whose runtime type does not inherit T by returning the current
        /// value, so the assignment leaves the property unchanged instead of throwing; null always
        /// passes and clears the property.
        /// </summary>
        private static object CoerceContainerInterface(DependencyObject d, object value)
        {
            //Security: the ContainerInterface must inherit the generic type.
            IFWAbstractScrolledContainerControl<T> control = (IFWAbstractScrolledContainerControl<T>)d;
            IFWContainerVM newContainerInterface = (IFWContainerVM)value;
            if (newContainerInterface != null && !IFWTypeHelper.IsInheritingType(newContainerInterface.GetType(), typeof(T)))
                return control.ContainerInterface;
            else
                return newContainerInterface;
        }

        /// <summary>
        /// The locator is passed on to the visual host part, both here on change and in
        /// BindToTemplateParts, so a host created by a later template also receives it.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); } set { SetValue(ServicesLocatorProperty, value); } }

        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register(
            "ServicesLocator",
            typeof(IIFWServicesLocator),
            typeof(IFWAbstractScrolledContainerControl<T>),
            new FrameworkPropertyMetadata(
                null,
                OnServicesLocatorChanged));

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAbstractScrolledContainerControl<T> control = (IFWAbstractScrolledContainerControl<T>)d;
            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = control.ServicesLocator;
            control.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            // When no template has supplied a visual host yet, the change is only stored in the
            // property and is handed over later by BindToTemplateParts.
            if (m_refPARTVisualHost != null)
                m_refPARTVisualHost.ServicesLocator = newServicesLocator;
        }

        #region DRAG AND DROP & TAP BEHAVIORS

        /// <summary>
        /// Registered in a static field of a generic class, so each closed type T registers its own
        /// bubbling event under this owner type.
        /// </summary>
        public static readonly RoutedEvent UpdateDragAndDropRequestedEvent = EventManager.RegisterRoutedEvent("UpdateDragAndDropRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWAbstractScrolledContainerControl<T>));

        public event RoutedEventHandler UpdateDragAndDropRequested
        {
            add { AddHandler(UpdateDragAndDropRequestedEvent, value); }
            remove { RemoveHandler(UpdateDragAndDropRequestedEvent, value); }
        }

        protected RoutedEventArgs RaiseUpdateDragAndDropRequestedEvent()
        {
            return RaiseUpdateDragAndDropRequestedEvent(this);
        }

        /// <summary>
        /// Returns null for a null target; otherwise it returns the args after raising, so a caller
        /// can inspect Handled once the event has bubbled.
        /// </summary>
        internal static RoutedEventArgs RaiseUpdateDragAndDropRequestedEvent(DependencyObject target)
        {
            if (target == null) return null;
            RoutedEventArgs args = new RoutedEventArgs() { RoutedEvent = IFWAbstractScrolledContainerControl<T>.UpdateDragAndDropRequestedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, args);
            return args;
        }

        /// <summary>
        /// Re-applies the drag behavior with the orientation used last time, because this
        /// notification carries no orientation of its own.
        /// </summary>
        protected virtual void OnContainerInterfaceIsDragDropEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageDragAndDropBehavior(m_refLastDragAndDropBehavior);

            CommandManager.InvalidateRequerySuggested();
        }

        protected virtual void OnContainerInterfaceIsTapEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageTapBehavior();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Needs a nested view; when there is none, neither the thumbnail nor the icon part is
        /// touched. Otherwise it lets the nested view and both part view models raise the open-item
        /// command on tap.
        /// </summary>
        protected virtual void AddTapBehavior()
        {
            if (ContainerInterface == null) return;
            if (ContainerInterface.NestedView == null) return;
            ContainerInterface.NestedView.CanRaiseOpenItemCommand = true;
            if (m_refPARTThumbnail != null)
                if (m_refPARTThumbnail.Interface != null)
                    m_refPARTThumbnail.Interface.CanRaiseOpenItemCommand = true;
            if (m_refPARTIcon != null)
                if (m_refPARTIcon.Interface != null)
                    m_refPARTIcon.Interface.CanRaiseOpenItemCommand = true;
        }

        /// <summary>
        /// Mirrors AddTapBehavior with false. When called from ClearTemplateParts, the part fields
        /// are already null, so only the nested view's flag is reset.
        /// </summary>
        protected virtual void RemoveTapBehavior()
        {
            if (ContainerInterface == null) return;
            if (ContainerInterface.NestedView == null) return;
            ContainerInterface.NestedView.CanRaiseOpenItemCommand = false;
            if (m_refPARTThumbnail != null)
                if (m_refPARTThumbnail.Interface != null)
                    m_refPARTThumbnail.Interface.CanRaiseOpenItemCommand = false;
            if (m_refPARTIcon != null)
                if (m_refPARTIcon.Interface != null)
                    m_refPARTIcon.Interface.CanRaiseOpenItemCommand = false;
        }

        /// <summary>
        /// Switches between the two tap methods from the view model's IsTapEnabled flag, and does
        /// nothing when no view model is set.
        /// </summary>
        protected virtual void ManageTapBehavior()
        {
            if (ContainerInterface == null) return;
            if (ContainerInterface.IsTapEnabled)
                AddTapBehavior();
            else
                RemoveTapBehavior();
        }

        /// <summary>
        /// Returns the first IFWSurfaceDragBehavior attached through Interaction, or null, so there
        /// is at most one drag behavior to configure or remove.
        /// </summary>
        protected IFWSurfaceDragBehavior GetDragBehavior()
        {
            BehaviorCollection colBehaviors = Interaction.GetBehaviors(this);

            if (colBehaviors != null)
                return colBehaviors.OfType<IFWSurfaceDragBehavior>().FirstOrDefault();

            return null;
        }

        /// <summary>
        /// Reuses an attached drag behavior when one exists and only adds a new one when none is
        /// found, so repeated calls reconfigure a single instance rather than stacking behaviors.
        /// </summary>
        protected virtual void AddDragAndDropBehavior(IFWOrientation refOrientation)
        {
            bool bAdd = false;

            IFWSurfaceDragBehavior refBehavior = GetDragBehavior();

            //If no behavior is attached, create one
            if (refBehavior == null)
            {
                refBehavior = new IFWSurfaceDragBehavior();

                bAdd = true;
            }

            refBehavior.UseChildCaptureThiefProperties = true;
            // The dragged data is the control itself, which is what drop targets receive.
            refBehavior.DraggedData = this;
            refBehavior.Orientation = refOrientation;
            refBehavior.MinDisplacement = 12;

            // Start and completion are forwarded to the view model through OnDragStarted and
            // OnDragCompleted, while a cancelled drag raises the ItemDropped command directly.
            refBehavior.DragStartedCommand = new IFWDelegateCommand(OnDragStarted);
            refBehavior.DragCompletedCommand = new IFWDelegateCommand((param) => OnDragCompleted(param));
            refBehavior.DragCanceledCommand = IFWDragDropCommands.ItemDropped;

            refBehavior.IsGhostCenteredOnTouches = true;
            // The drag ghost is styled as this control scaled by 1.2 around its centre, set by the
            // origin of 0.5 by 0.5 below, at 0.7 opacity.
            ScaleTransform refScaleForGhost = new ScaleTransform(1.2, 1.2);
            Setter refRenderTransformOverride = new Setter(RenderTransformProperty, refScaleForGhost);

            refBehavior.DragCursorStyle = new Style();
            refBehavior.DragCursorStyle.Setters.Add(refRenderTransformOverride);

            Setter refOpacityOverride = new Setter(OpacityProperty, 0.7);
            refBehavior.DragCursorStyle.Setters.Add(refOpacityOverride);
            Setter refRenderTransformOriginOverride = new Setter(RenderTransformOriginProperty, new Point(0.5, 0.5));
            refBehavior.DragCursorStyle.Setters.Add(refRenderTransformOriginOverride);

            if (bAdd) Interaction.GetBehaviors(this).Add(refBehavior);

            // Remembers the orientation so later refreshes that carry no orientation can re-create
            // the behavior the same way.
            m_refLastDragAndDropBehavior = refOrientation;
        }

        protected virtual void OnDragStarted(object param)
        {
            // Only view models that implement IIFWDraggableContainer are told about drags; for
            // other view models the drag has no view model side effect.
            IIFWDraggableContainer cont = ContainerInterface as IIFWDraggableContainer;
            if (cont == null) return;

            cont.RaiseDragStarted();
        }

        protected virtual void OnDragCompleted(object param)
        {
            IIFWDraggableContainer cont = ContainerInterface as IIFWDraggableContainer;
            if (cont == null) return;

            SurfaceDragCompletedEventArgs args = param as SurfaceDragCompletedEventArgs;
            // A drop is reported only when the cursor ends over an IIFWVisualControl that has a
            // view model; drops elsewhere raise nothing.
            if (args != null && args.Cursor != null && args.Cursor.CurrentTarget != null)
            {
                IIFWVisualControl visual = args.Cursor.CurrentTarget as IIFWVisualControl;
                if (visual != null && visual.ViewModel != null)
                {
                    cont.RaiseDroppedOver(visual.ViewModel);

                    // When the target view model's type name contains "ScreenVM", the ItemDropped
                    // command is also raised with this control as source and target, which ends in
                    // ExecuteItemDropped and then OpenItem.
                    if (visual.ViewModel.GetType().Name.Contains("ScreenVM"))
                        IFWCommandHelper.RaiseCommand(IFWDragDropCommands.ItemDropped, param, this, this);
                }
            }
        }

        protected virtual void RemoveDragAndDropBehavior()
        {
            IFWSurfaceDragBehavior refBehavior = GetDragBehavior();
            if (refBehavior == null)
                return;

            Interaction.GetBehaviors(this).Remove(refBehavior);
        }

        /// <summary>
        /// Central switch for drag and drop: enabled adds or reconfigures the behavior with the
        /// given orientation, disabled removes it, and nothing happens without a view model.
        /// </summary>
        protected virtual void ManageDragAndDropBehavior(IFWOrientation refOrientation)
        {
            if (ContainerInterface == null) return;
            if (ContainerInterface.IsDragDropEnabled)
                AddDragAndDropBehavior(refOrientation);
            else
                RemoveDragAndDropBehavior();
        }

        protected void ManageAllBehaviors()
        {
            if (ContainerInterface != null)
            {
                ManageDragAndDropBehavior(m_refLastDragAndDropBehavior);
                ManageTapBehavior();
            }
        }

        /// <summary>
        /// Public entry that sets a new orientation; it is stored in m_refLastDragAndDropBehavior
        /// only when drag and drop is enabled and the behavior is added.
        /// </summary>
        public void UpdateDragDropBehavior(IFWOrientation refOrientation)
        {
            this.ManageDragAndDropBehavior(refOrientation);
        }

        /// <summary>
        /// Starts as None, so refreshes that run before any UpdateDragDropBehavior call configure
        /// the behavior with orientation None.
        /// </summary>
        protected IFWOrientation m_refLastDragAndDropBehavior = IFWOrientation.None;
        #endregion DRAG AND DROP & TAP BEHAVIORS

        #region DEPENDENCY PROPERTIES - VIEW MODELS UPDATE - VIEW UPDATE

        /// <summary>
        /// Bound to the ItemDropped command in BindToTemplateParts; it logs, then opens the item at
        /// the drop position.
        /// </summary>
        protected void ExecuteItemDropped(object sender, ExecutedRoutedEventArgs args)
        {
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "==> DROPPED !", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Low);
            OpenItem(args);
        }

        #region NOTIFICATIONS : NESTED VIEW CHANGED/NESTED DOMAIN COMPONENT CHANGED

        /// <summary>
        /// A new nested view or domain component can change which part applies, so both
        /// notifications re-run the full part initialization, which also resets the thumbnail and
        /// icon initialized flags.
        /// </summary>
        protected virtual void OnNestedViewChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.Common.IFWAbstractContainableViewVM> args)
        {
            InitializeTemplateParts();
        }

        protected virtual void OnNestedDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.DomainComponents.IFWDomainComponentVM> args)
        {
            InitializeTemplateParts();
        }


        #endregion NOTIFICATIONS : NESTED VIEW CHANGED/NESTED DOMAIN COMPONENT CHANGED

        protected virtual void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateStyle();
        }

        protected virtual void OnContainerInterfaceShowIconChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateIcon();
            ManageAllBehaviors();
        }

        protected virtual void OnContainerInterfaceDisplayThumbnailChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Icon is updated before thumbnail here, and UpdateThumbnail can then show the icon
            // again, enlarged, when the domain component is not thumbnailable.
            UpdateIcon();
            UpdateThumbnail();
            UpdateVisualHost();
            ManageAllBehaviors();
        }

        /// <summary>
        /// A new visual only matters to the visual host, but all three parts are refreshed because
        /// visibility depends on the same flags.
        /// </summary>
        protected virtual void OnContainerInterfaceVisualChanged(object sender, IFWPropertyChangedEventArgs<SellaNex.Assets.Visuals.IFWContainableVisualVM> args)
        {
            UpdateIcon();
            UpdateThumbnail();
            UpdateVisualHost();
        }

        protected virtual void ExecuteOpenItem(object sender, ExecutedRoutedEventArgs e)
        {
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "==> OPEN ITEM ON TAP !", SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Low);

            OpenItem(e);
        }

        /// <summary>
        /// Tap-to-open is available only while a view model is set and its IsTapEnabled flag is
        /// true.
        /// </summary>
        protected virtual void CanExecuteOpenItem(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (ContainerInterface != null) && (ContainerInterface.IsTapEnabled);
        }

        /// <summary>
        /// Turns the command parameter into screen coordinates and an orientation, then asks the
        /// view model to open the item there; any other parameter type, or a missing window, opens
        /// nothing.
        /// </summary>
        protected void OpenItem(ExecutedRoutedEventArgs e)
        {
            double x = 0;
            double y = 0;
            double orientation = 0;
            bool bContinue = false;

            if (e.Parameter is IFWItemDroppedEventArgs)
            {
                IFWItemDroppedEventArgs args = (IFWItemDroppedEventArgs)e.Parameter;

                // Item-dropped args already carry the position and orientation, so they are used
                // as they are, without any window conversion.
                x = (double)args.X;
                y = (double)args.Y;
                orientation = args.Orientation;

                bContinue = true;
            }
            else if (e.Parameter is SurfaceDragDropEventArgs)
            {
                SurfaceDragDropEventArgs args = (SurfaceDragDropEventArgs)e.Parameter;
                Window refWindow = IFWVisualHelper.GetWindow(this);

                if (refWindow == null) return;

                Point posW = args.Cursor.GetPosition(refWindow);
                // The cursor position is taken relative to the window and then converted to screen
                // coordinates; for example, a cursor at (100, 50) in a window whose client area
                // starts at screen (200, 300), with no scaling, gives (300, 350).
                Point posS = refWindow.PointToScreen(posW);

                x = posS.X;
                y = posS.Y;
                orientation = (double)args.Cursor.GetOrientation(refWindow);

                bContinue = true;
            }
            else if (e.Parameter is SurfaceDragCompletedEventArgs)
            {
                SurfaceDragCompletedEventArgs args = (SurfaceDragCompletedEventArgs)e.Parameter;
                Window refWindow = IFWVisualHelper.GetWindow(this);

                if (refWindow == null) return;

                Point posW = args.Cursor.GetPosition(refWindow);
                Point posS = refWindow.PointToScreen(posW);

                x = posS.X;
                y = posS.Y;
                orientation = (double)args.Cursor.GetOrientation(refWindow);

                bContinue = true;
            }

            if (bContinue)
            {
                // The coerce callback only admits T, which implements IIFWScrolledContainerFamily,
                // so this cast can fail only when the property is null.
                IIFWScrolledContainerFamily item = ContainerInterface as IIFWScrolledContainerFamily;
                if (item != null) item.OpenItem(x, y, orientation);
            }
        }

        #endregion DEPENDENCY PROPERTIES - VIEW MODELS UPDATE - VIEW UPDATE

        #region INITIALIZE PARTS

        /// <summary>
        /// The view model's style object carries the control template in its Data property; a style
        /// whose Data is not a ControlTemplate sets the template to null.
        /// </summary>
        protected void UpdateStyle()
        {
            if (ContainerInterface.Style != null)
            base.Template = ContainerInterface.Style.Data as ControlTemplate;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Part handling is skipped in the designer, so no view model work runs at design time.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                // Order matters: bindings are dropped and the old parts disposed before the new
                // parts are fetched, bound and initialized, so no part from the previous template
                // survives.
                this.UnbindFromTemplateParts();
                this.ClearTemplateParts();
                this.GetTemplateParts();
                this.BindToTemplateParts();
                this.InitializeTemplateParts();
            }
        }

        #region UNBINDING

        protected virtual void UnbindFromTemplateParts()
        {
            // Clears every command binding on the control, including any added outside
            // BindToTemplateParts.
            base.CommandBindings.Clear();
        }

        protected virtual void ClearTemplateParts()
        {
            if (m_refPARTVisualHost != null)
            {
                // Each part has its content detached before it is disposed and its field cleared,
                // so the Update methods see null and return early.
                m_refPARTVisualHost.Visual = null;
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }

            // The thumbnail view model was also handed to the view model as ThumbView, so that
            // link is cleared along with the part.
            if (ContainerInterface is IIFWScrolledContainerFamily)
                ((IIFWScrolledContainerFamily)ContainerInterface).ThumbView = null;

            if (m_refPARTThumbnail != null)
            {
                m_refPARTThumbnail.Interface = null;
                m_refPARTThumbnail.Dispose();
                m_refPARTThumbnail = null;
            }

            if (m_refPARTIcon != null)
            {
                m_refPARTIcon.Interface = null;
                m_refPARTIcon.Dispose();
                m_refPARTIcon = null;
            }

            // Drag and tap are removed here and put back by ManageAllBehaviors at the end of
            // InitializeTemplateParts.
            RemoveDragAndDropBehavior();
            RemoveTapBehavior();
        }

        #endregion UNBINDING

        #region BINDING /INIT

        protected virtual void GetTemplateParts()
        {
            m_refPARTVisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;
            m_refPARTThumbnail = GetTemplateChild("PART_Thumbnail") as IFWDefaultThumbnailableViewControl;
            m_refPARTIcon = GetTemplateChild("PART_Icon") as IFWDefaultIconViewControl;
        }

        protected virtual void BindToTemplateParts()
        {
            // OpenItem gets a CanExecute check tied to tap being enabled, while ItemDropped has no
            // check and always executes.
            this.CommandBindings.Add(new CommandBinding(IFWItemContainerCommands.OpenItem, ExecuteOpenItem, CanExecuteOpenItem));
            this.CommandBindings.Add(new CommandBinding(IFWDragDropCommands.ItemDropped, ExecuteItemDropped));

            if (m_refPARTVisualHost != null)
                m_refPARTVisualHost.ServicesLocator = ServicesLocator;
        }

        /// <summary>
        /// Guard one-time creation of the thumbnail view model and one-time assignment of the icon;
        /// InitializeTemplateParts resets both so new parts or a new nested component get fresh
        /// content.
        /// </summary>
        protected bool m_bIsThumbnailInitialized = false;
        protected bool m_bIsIconInitialized = false;

        //Keep the size when assigning IFWIconableViewControl to prevent from a null width and null height when this one is unset.
        protected Size m_refIconSize;

        /// <summary>
        /// Nullable so that UpdateIcon only restores an alignment after one has been saved by
        /// UpdateThumbnail.
        /// </summary>
        protected HorizontalAlignment? m_refIconHorizontalAlignment;

        protected VerticalAlignment? m_refIconVerticalAlignment;

        /// <summary>
        /// Thumbnail runs before icon because UpdateThumbnail may make the icon visible and large,
        /// and UpdateIcon then decides its final visibility and size; behaviors come last, once the
        /// parts are set.
        /// </summary>
        protected virtual void InitializeTemplateParts()
        {
            m_bIsIconInitialized = false;
            m_bIsThumbnailInitialized = false;

            UpdateVisualHost();
            UpdateThumbnail();
            UpdateIcon();
            ManageAllBehaviors();
        }

        protected virtual void UpdateThumbnail()
        {
            if (m_refPARTThumbnail == null)
                return;

            IIFWScrolledContainerFamily container = ContainerInterface as IIFWScrolledContainerFamily;

            // The thumbnail is shown only when the view model asks for it; the visual host uses
            // the opposite condition, so at most one of the two is visible.
            if (container == null || !container.DisplayThumbnail)
            {
                m_refPARTThumbnail.Visibility = Visibility.Hidden;
                return;
            }

            if (ContainerInterface.NestedDomainComponent is IIFWThumbnailable)
            {
                if (!m_bIsThumbnailInitialized)
                {
                    // The thumbnail view model is created once per initialization and shared with
                    // the view model through ThumbView, so both refer to the same instance.
                    IFWDefaultThumbnailableViewVM thumbnailableVM = new IFWDefaultThumbnailableViewVM();
                    thumbnailableVM.DomainComponent = ContainerInterface.NestedDomainComponent as IIFWThumbnailable;
                    thumbnailableVM.AddTapListener();
                    m_refPARTThumbnail.Interface = thumbnailableVM;
                    container.ThumbView = thumbnailableVM;

                    m_bIsThumbnailInitialized = true;
                }

                m_refPARTThumbnail.Visibility = Visibility.Visible;
            }
            else
            {
                // A component that cannot be thumbnailed makes the icon fill the thumbnail's place
                // instead.
                container.ThumbView = null;
                m_refPARTThumbnail.Interface = null;
                m_refPARTThumbnail.Visibility = Visibility.Hidden;

                //DISPLAY ICON WHEN NOT THUMBNAILABLE
                if (m_refPARTIcon != null)
                {
                    m_refPARTIcon.Visibility = Visibility.Visible;

                    // The current size and alignments are saved only while width and height are
                    // both explicit numbers; once the icon has been stretched to NaN, later calls
                    // keep the first saved values instead of overwriting them.
                    if (!double.IsNaN(m_refPARTIcon.Width) && !double.IsNaN(m_refPARTIcon.Height))
                    {
                        m_refIconSize = new Size(m_refPARTIcon.Width, m_refPARTIcon.Height);
                        m_refIconHorizontalAlignment = m_refPARTIcon.HorizontalAlignment;
                        m_refIconVerticalAlignment = m_refPARTIcon.VerticalAlignment;
                    }

                    //NULL SIZE IS EQUAL TO NAN
                    m_refPARTIcon.Width = double.NaN;
                    m_refPARTIcon.Height = double.NaN;
                    // Width and height set to NaN with Stretch alignment let the icon fill its
                    // layout slot as a large icon.
                    m_refPARTIcon.IsLargeIcon = true;
                    m_refPARTIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    m_refPARTIcon.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                }
            }
        }

        protected virtual void UpdateIcon()
        {
            if (m_refPARTIcon == null)
                return;

            // With no view model the icon is cleared and hidden.
            if (ContainerInterface == null) //Use this condition to avoid update icon during a re init when visibility is set to visible
            {
                m_refPARTIcon.Interface = null;
                m_refPARTIcon.Iconable = null;
                m_refPARTIcon.Visibility = Visibility.Hidden;
                return;
            }

            bool bNeedThumb = false;
            bool bDisplayThumb = false;

            IIFWScrolledContainerFamily container = ContainerInterface as IIFWScrolledContainerFamily;
            if (container != null)
            {
                // The icon is needed when ShowIcon is on, or when it stands in for a thumbnail;
                // for example, ShowIcon off with DisplayThumbnail on gives need true and display
                // true for a non-thumbnailable component, and need false for a thumbnailable one.
                if (container.ShowIcon || (container.DisplayThumbnail && !(ContainerInterface.NestedDomainComponent is IIFWThumbnailable)))
                {
                    bNeedThumb = true;
                    bDisplayThumb = container.DisplayThumbnail && !(ContainerInterface.NestedDomainComponent is IIFWThumbnailable);
                }
            }

            // The nested view is preferred as the icon source; the domain component is used only
            // when the view is not iconable.
            IIFWIconable iconable = ContainerInterface.NestedView as IIFWIconable ?? ContainerInterface.NestedDomainComponent as IIFWIconable;

            if (bNeedThumb && iconable != null)
            {
                // The iconable and the nested view are assigned once until InitializeTemplateParts
                // resets the flag, so later refreshes only change visibility and size.
                if (!m_bIsIconInitialized)
                {
                    m_refPARTIcon.Iconable = iconable;
                    m_refPARTIcon.Interface = ContainerInterface.NestedView;

                    m_bIsIconInitialized = true;
                }

                m_refPARTIcon.Visibility = Visibility.Visible;

                // When the icon is not standing in for a thumbnail, the size and alignments saved
                // by UpdateThumbnail are restored and the small icon is used; the default saved
                // size is 0 by 0, which the positive check skips.
                if (!bDisplayThumb)
                {
                    if (m_refIconSize.Width > 0 && m_refIconSize.Height > 0)
                    {
                        m_refPARTIcon.Width = m_refIconSize.Width;
                        m_refPARTIcon.Height = m_refIconSize.Height;
                    }
                    if (m_refIconHorizontalAlignment != null)   //value type must be tested and not combined with \"if ()\"
                        m_refPARTIcon.HorizontalAlignment = m_refIconHorizontalAlignment.Value;
                    if (m_refIconVerticalAlignment != null)
                        m_refPARTIcon.VerticalAlignment = m_refIconVerticalAlignment.Value;

                    m_refPARTIcon.IsLargeIcon = false;
                }
            }
            else
                m_refPARTIcon.Visibility = Visibility.Hidden;
        }

        protected virtual void UpdateVisualHost()
        {
            if (m_refPARTVisualHost == null)
                return;

            IIFWScrolledContainerFamily container = ContainerInterface as IIFWScrolledContainerFamily;

            // The live visual is shown only when a view model is set and thumbnails are off, which
            // is the opposite of the thumbnail part's condition.
            if (container == null || container.DisplayThumbnail)
            {
                m_refPARTVisualHost.Visibility = Visibility.Hidden;
                return;
            }

            m_refPARTVisualHost.Visibility = Visibility.Visible;
            m_refPARTVisualHost.Visual = ContainerInterface.Visual;
        }

        #endregion BINDING /INIT

        #endregion INITIALIZE PARTS

        #region DISPOSING

        /// <summary>
        /// Disposing is raised first, then the template parts are unbound and cleared; setting
        /// ContainerInterface to null at the end runs the change callback, which unsubscribes the
        /// events and releases the view model reference.
        /// </summary>
        public virtual void Dispose()
        {
            RaiseDisposing();
            this.DisposeGeneric();

            UnbindFromTemplateParts();
            ClearTemplateParts();

            Interface = null;
            ContainerInterface = null;
        }

        #endregion DISPOSING

        #region MEMBERS

        // PART - VISUAL HOST.
        protected IFWVisualHostControl m_refPARTVisualHost;

        // PART - THUMBNAIL VIEW CONTROL.
        protected IFWDefaultThumbnailableViewControl m_refPARTThumbnail;

        // PART - ICON VIEW CONTROL.
        protected IFWDefaultIconViewControl m_refPARTIcon;

        #endregion MEMBERS
    }
}
