/*
 * Displays one timeline container view model as a templated WPF control that shows its nested
 * asset as a thumbnail, an icon, a live visual or a title. Assigning ContainerInterface drives
 * everything: the control takes its ControlTemplate from the view model's style, subscribes to its
 * change events, and re-reads the template parts whenever the template, nested view or nested
 * domain changes. The Update methods then decide which part is visible, and they share the cached
 * icon geometry and the two initialization flags. Tap and drag-and-drop behaviors are added or
 * removed from the view model's flags. A finished drag or drop is routed through the ItemDropped
 * command into OpenItem, which hands a screen position and orientation to the scrolled container
 * family.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media;

using Microsoft.Surface.Presentation;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Containers.Timeline;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Controls;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Features.Contracts;
using SellaNex.Assets.Medias.AssetViewControls;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.Assets.Visuals;

using SellaNex.Behaviors;
using SellaNex.Commands;
using SellaNex.Common;
using SellaNex.Controls.ItemsCollections.Timeline;
using SellaNex.Converters;
using SellaNex.Events;
using SellaNex.Extensions;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Styles.Strato.Controls;
using SellaNex.Styles.Strato.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// Represents the container control.
    /// </summary>
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    [TemplatePart(Name = "PART_Thumbnail", Type = typeof(IFWDefaultThumbnailableViewControl))]
    [TemplatePart(Name = "PART_Icon", Type = typeof(IFWDefaultIconViewControl))]
    [TemplatePart(Name = "PART_TitleHost", Type = typeof(IFWStratoFrame))]
    [TemplatePart(Name = "PART_TitleText", Type = typeof(TextBlock))]
    [IFWViewControlDefinition(InterfaceType = typeof(IFWTimeLineContainerVM))]
    public class IFWTimeLineContainerControl : IFWTimelineItem, IIFWDragAndDroppableContainerControl, IIFWContainerControl, IIFWViewControl, IIFWServicesClient, IDisposable
    {
        /// <summary>
        /// Identifies the <see cref="Interface"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty =
            DependencyProperty.Register("Interface", typeof(IFWAbstractViewVM), typeof(IFWTimeLineContainerControl),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Identifies the <see cref="ContainerInterface"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ContainerInterfaceProperty =
            DependencyProperty.Register("ContainerInterface", typeof(IFWContainerVM), typeof(IFWTimeLineContainerControl),
                new FrameworkPropertyMetadata(null, OnContainerInterfaceChanged, CoerceContainerInterface));

        /// <summary>
        /// Identifies the <see cref="ServicesLocator"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWTimeLineContainerControl),
            new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Identifies the <see cref="UpdateDragAndDropRequested"/> routed event.
        /// </summary>
        public static readonly RoutedEvent UpdateDragAndDropRequestedEvent =
            EventManager.RegisterRoutedEvent("UpdateDragAndDropRequested", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWTimeLineContainerControl));

        #region Protected members

        /// <summary>
        /// Orientation passed to the most recent AddDragAndDropBehavior call, starting at None.
        /// Re-evaluations such as flag changes or a new template reuse it so the drag behavior
        /// keeps its orientation. RemoveDragAndDropBehavior does not reset it.
        /// </summary>
        protected IFWOrientation m_refLastDragAndDropBehavior = IFWOrientation.None;

        /// <summary>
        /// Template parts found by GetTemplateParts. Any of them may be null when the template
        /// lacks that part, and every method that touches a part checks for null first.
        /// </summary>
        protected IFWVisualHostControl m_refPARTVisualHost;
        protected IFWDefaultThumbnailableViewControl m_refPARTThumbnail;
        protected IFWDefaultIconViewControl m_refPARTIcon;
        protected IFWStratoFrame m_refPARTTitleHost;
        protected TextBlock m_refPARTTitleText;

        /// <summary>
        /// Set once the thumbnail or icon view model has been built for the current template, so
        /// repeated updates only toggle visibility instead of creating new view models.
        /// InitializeTemplateParts resets both flags.
        /// </summary>
        protected bool m_bIsThumbnailInitialized;
        protected bool m_bIsIconInitialized;

        /// <summary>
        /// Icon width, height and alignments saved by UpdateThumbnail before it stretches the icon
        /// into large mode. UpdateIcon restores them when the large icon is no longer wanted. A
        /// default Size of 0 by 0 and null alignments mean nothing has been saved yet.
        /// </summary>
        protected System.Windows.Size m_refIconSize;
        protected System.Windows.HorizontalAlignment? m_refIconHorizontalAlignment;
        protected System.Windows.VerticalAlignment? m_refIconVerticalAlignment;

        /// <summary>
        /// Single converter instance reused by UpdateTitle to turn the view model's IFWColor into
        /// the title's foreground brush.
        /// </summary>
        protected IFWColorToSolidColorBrush m_refColorToSolidColorBrushConverter = new IFWColorToSolidColorBrush();

        #endregion

        #region Events management

        #region Container Interface

        /// <summary>
        /// Re-applies the drag behavior with the remembered orientation so that toggling
        /// IsDragDropEnabled adds or removes it at once. InvalidateRequerySuggested then makes
        /// command sources re-query their CanExecute state.
        /// </summary>
        protected virtual void OnContainerInterfaceIsDragDropEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageDragAndDropBehavior(m_refLastDragAndDropBehavior);

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Re-evaluates the tap behavior for the new IsTapEnabled value. The requery is needed
        /// because CanExecuteOpenItem reads IsTapEnabled directly.
        /// </summary>
        protected virtual void OnContainerInterfaceIsTapEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageTapBehavior();

            CommandManager.InvalidateRequerySuggested();
        }

        #endregion

        #endregion

        #region Tap and Drag and Drop Behaviors management

        #region Tap and double tap management

        /// <summary>
        /// Turns on CanRaiseOpenItemCommand on the nested view and on the thumbnail and icon view
        /// models currently attached to the parts. Nothing is changed when there is no nested view,
        /// even if the parts carry view models.
        /// </summary>
        protected void AddTapBehavior()
        {
            if (ContainerInterface == null)
                return;

            // The thumbnail and icon are only updated inside this branch, so a container with no
            // nested view leaves their flags as they were.
            if (ContainerInterface.NestedView != null)
            {
                ContainerInterface.NestedView.CanRaiseOpenItemCommand = true;

                // The part and its Interface may still be null before the template is applied or
                // before UpdateThumbnail has built a view model. Both are checked.
                if (m_refPARTThumbnail != null &&
                    m_refPARTThumbnail.Interface != null)
                    m_refPARTThumbnail.Interface.CanRaiseOpenItemCommand = true;

                if (m_refPARTIcon != null &&
                    m_refPARTIcon.Interface != null)
                    m_refPARTIcon.Interface.CanRaiseOpenItemCommand = true;
            }
        }

        /// <summary>
        /// Mirror of AddTapBehavior that clears CanRaiseOpenItemCommand on the same three view
        /// models. ClearTemplateParts calls it while tearing down parts, after the part fields have
        /// already been set to null, so at that point only the nested view is affected.
        /// </summary>
        protected void RemoveTapBehavior()
        {
            if (ContainerInterface == null)
                return;

            if (ContainerInterface.NestedView != null)
            {
                ContainerInterface.NestedView.CanRaiseOpenItemCommand = false;

                if (m_refPARTThumbnail != null &&
                    m_refPARTThumbnail.Interface != null)
                    m_refPARTThumbnail.Interface.CanRaiseOpenItemCommand = false;

                if (m_refPARTIcon != null &&
                    m_refPARTIcon.Interface != null)
                    m_refPARTIcon.Interface.CanRaiseOpenItemCommand = false;
            }
        }

        /// <summary>
        /// Chooses between AddTapBehavior and RemoveTapBehavior from
        /// ContainerInterface.IsTapEnabled and does nothing without a container view model.
        /// </summary>
        protected virtual void ManageTapBehavior()
        {
            if (ContainerInterface == null)
                return;

            if (ContainerInterface.IsTapEnabled)
                AddTapBehavior();
            else
                RemoveTapBehavior();
        }

        #endregion

        #region Drag and drop management

        /// <summary>
        /// Returns the first IFWSurfaceDragBehavior attached to this control through the
        /// Interactivity behaviors collection, or null when none is attached.
        /// </summary>
        protected IFWSurfaceDragBehavior GetDragBehavior()
        {
            BehaviorCollection cBehaviors = Interaction.GetBehaviors(this);

            if (cBehaviors != null)
                return cBehaviors.OfType<IFWSurfaceDragBehavior>().FirstOrDefault();

            return null;
        }

        /// <summary>
        /// Configures the drag behavior for this control, reusing the one already attached so
        /// repeated calls never stack a second behavior. Every property is reassigned on each call,
        /// so a changed orientation takes effect on the existing instance.
        /// </summary>
        protected void AddDragAndDropBehavior(IFWOrientation refOrientation)
        {
            bool bIsNewElement = false;

            // bIsNewElement records whether the instance must still be added to the collection at
            // the end, after it has been configured.
            IFWSurfaceDragBehavior refDecoratedDragBehaviour = GetDragBehavior();
            if (refDecoratedDragBehaviour == null)
            {
                refDecoratedDragBehaviour = new IFWSurfaceDragBehavior();
                bIsNewElement = true;
            }

            // UseChildCaptureThiefProperties is set to true on every call, whether the behavior is
            // new or reused.
            refDecoratedDragBehaviour.UseChildCaptureThiefProperties = true;

            // The control itself is the dragged payload, so drop targets receive this
            // IFWTimeLineContainerControl.
            refDecoratedDragBehaviour.DraggedData = this;

            refDecoratedDragBehaviour.Orientation = refOrientation;
            // MinDisplacement is set to 12 on the behavior.
            refDecoratedDragBehaviour.MinDisplacement = 12;

            // Start and completion go to this control's handlers, which forward them to the view
            // model when it implements IIFWDraggableContainer.
            refDecoratedDragBehaviour.DragStartedCommand = new IFWDelegateCommand(OnDragStarted);
            refDecoratedDragBehaviour.DragCompletedCommand = new IFWDelegateCommand(OnDragCompleted);
            // A canceled drag raises the same ItemDropped command that this control binds to
            // ExecuteItemDropped, so a cancel can also reach OpenItem.
            refDecoratedDragBehaviour.DragCanceledCommand = IFWDragDropCommands.ItemDropped;

            // Ghost style: the dragged copy is centered on the touch point, scaled 1.2 times
            // around its center through a render-transform origin of 0.5, 0.5, and drawn at
            // opacity 0.7.
            refDecoratedDragBehaviour.IsGhostCenteredOnTouches = true;
            ScaleTransform scale = new ScaleTransform(1.2, 1.2);
            Setter scaleSetter = new Setter(FrameworkElement.RenderTransformProperty, scale);
            refDecoratedDragBehaviour.DragCursorStyle = new Style();
            refDecoratedDragBehaviour.DragCursorStyle.Setters.Add(scaleSetter);
            Setter opacitySetter = new Setter(FrameworkElement.OpacityProperty, 0.7);

            refDecoratedDragBehaviour.DragCursorStyle.Setters.Add(opacitySetter);

            Setter originSetter = new Setter(FrameworkElement.RenderTransformOriginProperty, new Point(0.5, 0.5));
            refDecoratedDragBehaviour.DragCursorStyle.Setters.Add(originSetter);

            // Only a freshly created behavior is added, because a reused one is already in the
            // collection.
            if (bIsNewElement)
            {
                Interaction.GetBehaviors(this).Add(refDecoratedDragBehaviour);
            }

            // Stored only here, so an orientation passed while drag and drop is disabled is not
            // remembered.
            m_refLastDragAndDropBehavior = refOrientation;
        }

        /// <summary>
        /// Detaches the drag behavior when one is attached and does nothing otherwise.
        /// </summary>
        protected void RemoveDragAndDropBehavior()
        {
            IFWSurfaceDragBehavior refDecoratedDragBehaviour = GetDragBehavior();
            if (refDecoratedDragBehaviour != null)
                Interaction.GetBehaviors(this).Remove(refDecoratedDragBehaviour);
        }

        /// <summary>
        /// Adds or removes the drag behavior from ContainerInterface.IsDragDropEnabled and does
        /// nothing while there is no container view model.
        /// </summary>
        protected virtual void ManageDragAndDropBehavior(IFWOrientation refOrientation)
        {
            if (ContainerInterface == null)
                return;

            if (ContainerInterface.IsDragDropEnabled)
                AddDragAndDropBehavior(refOrientation);
            else
                RemoveDragAndDropBehavior();
        }

        /// <summary>
        /// Forwards the start of a drag to the view model's RaiseDragStarted when it implements
        /// IIFWDraggableContainer and ignores it otherwise.
        /// </summary>
        protected virtual void OnDragStarted(object param)
        {
            IIFWDraggableContainer refDraggableContainer = ContainerInterface as IIFWDraggableContainer;
            if (refDraggableContainer == null)
                return;

            refDraggableContainer.RaiseDragStarted();
        }

        /// <summary>
        /// Handles the end of a drag. When the cursor's current target is a visual control that has
        /// a view model, the container is told it was dropped over that view model.
        /// </summary>
        protected virtual void OnDragCompleted(object param)
        {
            IIFWDraggableContainer refDraggableContainer = ContainerInterface as IIFWDraggableContainer;
            if (refDraggableContainer == null)
                return;

            // Any other parameter type, a missing cursor or a missing target ends the handler
            // without notifying anything.
            SurfaceDragCompletedEventArgs dragCompletedArgs = param as SurfaceDragCompletedEventArgs;

            if (dragCompletedArgs == null ||
                dragCompletedArgs.Cursor == null ||
                dragCompletedArgs.Cursor.CurrentTarget == null)
                return;

            // Targets that are not IIFWVisualControl, such as plain WPF elements, are ignored.
            IIFWVisualControl refVisualControl = dragCompletedArgs.Cursor.CurrentTarget as IIFWVisualControl;
            if (refVisualControl == null || refVisualControl.ViewModel == null)
                return;

            refDraggableContainer.RaiseDroppedOver(refVisualControl.ViewModel);

            // Only when the target's view model type name contains "ScreenVM" is ItemDropped
            // raised as well, which leads to ExecuteItemDropped and OpenItem with the
            // drag-completed args as parameter.
            if (refVisualControl.ViewModel.GetType().Name.Contains("ScreenVM"))
            {
                IFWCommandHelper.RaiseCommand(IFWDragDropCommands.ItemDropped, param, this, this);
            }
        }

        #endregion

        /// <summary>
        /// Re-applies both behaviors from the current flags, using the remembered drag orientation.
        /// It is called after parts or visibility change because the tap flags are set on the
        /// current thumbnail and icon view models.
        /// </summary>
        protected void ManageAllBehaviors()
        {
            if (ContainerInterface != null)
            {
                ManageDragAndDropBehavior(m_refLastDragAndDropBehavior);
                ManageTapBehavior();
            }
        }

        /// <summary>
        /// Public entry for callers that know the layout orientation. With drag and drop enabled it
        /// also replaces the remembered orientation.
        /// </summary>
        public void UpdateDragDropBehavior(IFWOrientation refOrientation)
        {
            ManageDragAndDropBehavior(refOrientation);
        }

        #endregion

        #region Access to the ViewModel Properties as dependency properties

        /// <summary>
        /// Description : Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this container.
        /// </summary>
        [Category("IFWUniformGridContainerView Properties")]
        [Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this container.")]
        public IFWAbstractViewVM Interface
        {
            // General view model of the control. OnRenderSizeChanged writes the control's size
            // back to it when it is a timeline container view model, and Dispose clears it.
            get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); }
            set { SetValue(InterfaceProperty, value); }
        }

        /// <summary>
        /// Gets or sets the ContainerInterface property. This dependency property indicates the ViewModel of the container.
        /// </summary>
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            set { SetValue(ContainerInterfaceProperty, value); }
        }

        /// <summary>
        /// ContainerInterfaceProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWTimeLineContainerControl that changed its ContainerInterface.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Casting to IFWTimeLineContainerVM is safe because CoerceContainerInterface keeps any
            // other type out, and null casts to null.
            IFWTimeLineContainerControl refControl = (IFWTimeLineContainerControl)d;
            IFWTimeLineContainerVM refOldContainerInterface = (IFWTimeLineContainerVM)e.OldValue;
            // The new value is read from the property rather than from e.NewValue, which gives the
            // coerced, effective value.
            IFWTimeLineContainerVM refNewContainerInterface = (IFWTimeLineContainerVM)refControl.ContainerInterface;
            refControl.OnContainerInterfaceChanged(refOldContainerInterface, refNewContainerInterface);
        }

        /// <summary>
        /// A more specific version of the ContainerInterfaceProperty property changed handler.
        /// </summary>
        /// <param name="oldContainerInterface">The old value of the ContainerInterface property.</param>
        /// <param name="newContainerInterface">The new value of the ContainerInterface property.</param>
        protected virtual void OnContainerInterfaceChanged(IFWTimeLineContainerVM oldContainerInterface, IFWTimeLineContainerVM newContainerInterface)
        {
            // Teardown of the previous view model runs before the new one is set up, so events
            // from the old model never reach a control already bound to the new one.
            if (oldContainerInterface != null)
            {
                // Clearing Template removes the old style's visual tree. The parts it held are
                // released in OnApplyTemplate or Dispose.
                Template = null;

                UnbindFromNestedDomain(oldContainerInterface.NestedDomainComponent);
                UnbindFromNestedView(oldContainerInterface.NestedView);

                // container interface
                oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;

                oldContainerInterface.VisualChanged -= OnContainerInterfaceVisualChanged;


                oldContainerInterface.ShowIconChanged -= OnContainerInterfaceShowIconChanged;

                oldContainerInterface.DisplayThumbnailChanged -= OnContainerInterfaceDisplayThumbnailChanged;

                oldContainerInterface.IsDragDropEnabledChanged -= OnContainerInterfaceIsDragDropEnabledChanged;
                oldContainerInterface.IsTapEnabledChanged -= OnContainerInterfaceIsTapEnabledChanged;

                oldContainerInterface.NestedViewChanged -= OnContainerInterfaceNestedViewChanged;
                oldContainerInterface.NestedDomainComponentChanged -= OnContainerInterfaceNestedDomainChanged;

                // Releases this control's reference on the old view model and pairs with the
                // AddReference call made when that model was assigned.
                oldContainerInterface.RemoveReference(null);
            }

            if (newContainerInterface != null)
            {
                // Takes a reference on the new view model first, so it is counted as in use while
                // the control subscribes to it.
                newContainerInterface.AddReference(null);

                // Applies the ControlTemplate carried by the view model's style. WPF builds it on
                // the next template pass, and OnApplyTemplate then collects the new parts.
                UpdateStyle();

                // container interface
                newContainerInterface.StyleChanged += OnContainerInterfaceStyleChanged;

                newContainerInterface.VisualChanged += OnContainerInterfaceVisualChanged;

                newContainerInterface.ShowIconChanged += OnContainerInterfaceShowIconChanged;

                newContainerInterface.DisplayThumbnailChanged += OnContainerInterfaceDisplayThumbnailChanged;

                newContainerInterface.IsDragDropEnabledChanged += OnContainerInterfaceIsDragDropEnabledChanged;
                newContainerInterface.IsTapEnabledChanged += OnContainerInterfaceIsTapEnabledChanged;

                newContainerInterface.NestedViewChanged += OnContainerInterfaceNestedViewChanged;
                newContainerInterface.NestedDomainComponentChanged += OnContainerInterfaceNestedDomainChanged;

                // Title subscriptions on the nested domain and nested view are made only after the
                // container's own events are wired, so later nested-view or nested-domain changes
                // rebind them through the handlers below.
                BindToNestedDomain(newContainerInterface.NestedDomainComponent);
                BindToNestedView(newContainerInterface.NestedView);

                // Runs with whatever parts are currently held, which may be none yet. Each Update
                // method returns early for a missing part, and OnApplyTemplate repeats this step
                // once the parts exist.
                InitializeTemplateParts();
            }

            // Lets commands whose CanExecute depends on the container, such as OpenItem, re-query
            // now that it changed, including when it was set to null.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// ContainerInterfaceProperty property coerce handler.
        /// </summary>
        /// <param name="d">IFWTimeLineContainerControl that changed its ContainerInterface.</param>
        /// <param name="value">New ViewModel assigned to ContainerInterface.</param>
        private static object CoerceContainerInterface(DependencyObject d, object value)
        {
            // Rejects any view model that does not inherit from IFWTimeLineContainerVM by
            // returning the current value, which leaves the property unchanged. Example: assigning
            // a generic container view model keeps the previous timeline model, while null is let
            // through and clears the property.
            IFWTimeLineContainerControl refControl = (IFWTimeLineContainerControl)d;
            IFWContainerVM refCoercedContainerInterface = (IFWContainerVM)value;

            if (refCoercedContainerInterface != null &&
                !IFWTypeHelper.IsInheritingType(refCoercedContainerInterface.GetType(), typeof(IFWTimeLineContainerVM)))
                return refControl.ContainerInterface;

            return refCoercedContainerInterface;
        }
    
        #endregion

        #region IIFWServicesClient Members

        /// <summary>
        /// Gets or sets the service container.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// ServicesLocatorProperty property changed handler.
        /// </summary>
        /// <param name="d">IFWBaseView that changed its ServicesLocator.</param>
        /// <param name="e">DependencyPropertyChangedEventArgs.</param>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Passes the old value and the current value to the overridable instance handler,
            // which is empty here.
            IFWTimeLineContainerControl refControl = (IFWTimeLineContainerControl)d;
            IIFWServicesLocator refOldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator refNewServicesLocator = refControl.ServicesLocator;
            refControl.OnServicesLocatorChanged(refOldServicesLocator, refNewServicesLocator);
        }

        /// <summary>
        /// A more specific version of the ServicesLocatorProperty property changed handler.
        /// </summary>
        /// <param name="oldServicesLocator">The old value of the ServicesLocator property.</param>
        /// <param name="newServicesLocator">The new value of the ServicesLocator property.</param>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
        }

        #endregion

        #region IIFWVisualControl Members

        /// <summary>
        /// UpdateDragAndDropRequested event (bubbled).
        /// </summary>
        public event RoutedEventHandler UpdateDragAndDropRequested
        {
            add { AddHandler(UpdateDragAndDropRequestedEvent, value); }
            remove { RemoveHandler(UpdateDragAndDropRequestedEvent, value); }
        }

        /// <summary>
        /// Raises the UpdateDragAndDropRequested event (bubbled).
        /// </summary>
        /// <returns>The raised RoutedEventArgs.</returns>
        protected RoutedEventArgs RaiseUpdateDragAndDropRequestedEvent()
        {
            // Raises the bubbling UpdateDragAndDropRequested event starting from this control.
            return RaiseUpdateDragAndDropRequestedEvent(this);
        }

        /// <summary>
        /// Raises the UpdateDragAndDropRequested event (bubbled) on target.
        /// </summary>
        /// <param name="target">UpdateDragAndDropRequested's target.</param>
        /// <returns>The raised RoutedEventArgs</returns>
        internal static RoutedEventArgs RaiseUpdateDragAndDropRequestedEvent(DependencyObject target)
        {
            // With a null target nothing is raised and null is returned. Otherwise the returned
            // args let the caller inspect them after the event has bubbled.
            if (target == null)
                return null;

            RoutedEventArgs refEventArgs = new RoutedEventArgs() { RoutedEvent = UpdateDragAndDropRequestedEvent };
            IFWRoutedEventHelper.RaiseEvent(target, refEventArgs);

            return refEventArgs;
        }

        #endregion

        #region IIFWDisposableObject Members

        public event EventHandler Disposing;

        /// <summary>
        /// Notifies Disposing subscribers with empty EventArgs, and only when at least one handler
        /// is attached.
        /// </summary>
        protected void RaiseDisposing()
        {
            if (this.Disposing != null)
                this.Disposing(this, new EventArgs());
        }

        #endregion

        static IFWTimeLineContainerControl()
        {
            // Makes WPF look up the default style keyed by this exact type rather than the base
            // IFWTimelineItem style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWTimeLineContainerControl), new FrameworkPropertyMetadata(typeof(IFWTimeLineContainerControl)));
        }

        #region Ctor

        public IFWTimeLineContainerControl()
            : base()
        {
            // Handles ItemDropped before any template is applied. OnApplyTemplate clears all
            // command bindings and BindToTemplateParts adds ItemDropped back together with
            // OpenItem.
            CommandBindings.Add(new CommandBinding(IFWDragDropCommands.ItemDropped,
                                                   ExecuteItemDropped));
        }

        #endregion

        #region Events management

        #region Nested View

        /// <summary>
        /// When the container swaps its nested view, title events move from the old view to the new
        /// one. The parts are then re-initialized, since the icon and thumbnail view models depend
        /// on the nested view.
        /// </summary>
        protected void OnContainerInterfaceNestedViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractContainableViewVM> args)
        {
            UnbindFromNestedView(args.OldValue);

            BindToNestedView(args.NewValue);

            // InitializeTemplateParts resets the initialization flags, so the icon and thumbnail
            // view models are rebuilt for the new nested content.
            InitializeTemplateParts();
        }

        #endregion

        #region Nested domain

        protected void OnContainerInterfaceNestedDomainChanged(object sender, IFWPropertyChangedEventArgs<IFWDomainComponentVM> args)
        {
            UnbindFromNestedDomain(args.OldValue);

            BindToNestedDomain(args.NewValue);

            InitializeTemplateParts();
        }

        #endregion

        /// <summary>
        /// Outside the designer, reports the control's new rendered size to Interface when it is a
        /// timeline container view model. In design mode even the base handler is skipped.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                base.OnRenderSizeChanged(sizeInfo);

                if (Interface != null)
                {
                    // Example: a layout pass that resizes the control to 320 by 180 sets Width to
                    // 320 and Height to 180 on that view model. Other view model types are left
                    // alone.
                    var refTimelineContainerInterface = Interface as IFWTimeLineContainerVM;

                    if (refTimelineContainerInterface != null)
                    {
                        refTimelineContainerInterface.Width = sizeInfo.NewSize.Width;
                        refTimelineContainerInterface.Height = sizeInfo.NewSize.Height;
                    }
                }
            }
        }

        #endregion

        #region Container Interface

        protected virtual void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            UpdateStyle();
        }

        /// <summary>
        /// The icon's visibility depends on ShowIcon. Behaviors are re-applied afterwards because
        /// the tap flags live on the icon and thumbnail view models.
        /// </summary>
        protected virtual void OnContainerInterfaceShowIconChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateIcon();

            ManageAllBehaviors();
        }

        /// <summary>
        /// DisplayThumbnail switches between the thumbnail or large icon and the live visual host,
        /// so all three parts are refreshed before the behaviors are re-applied.
        /// </summary>
        protected virtual void OnContainerInterfaceDisplayThumbnailChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateIcon();
            UpdateThumbnail();
            UpdateVisualHost();

            ManageAllBehaviors();
        }

        #endregion

        #region Container interface's nested domain component

        /// <summary>
        /// A new visual may change what the visual host shows, so the three display parts are
        /// refreshed together.
        /// </summary>
        protected virtual void OnContainerInterfaceVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            UpdateIcon();
            UpdateThumbnail();
            UpdateVisualHost();
        }

        #endregion
        
        #region Command Handlers

        #region Open Item

        protected virtual void ExecuteOpenItem(object sender, ExecutedRoutedEventArgs e)
        {
            OpenItem(e);
        }

        protected virtual void CanExecuteOpenItem(object sender, CanExecuteRoutedEventArgs e)
        {
            // OpenItem is only available while the container exists and allows taps, and false is
            // reported for a null container.
            e.CanExecute = ContainerInterface != null && ContainerInterface.IsTapEnabled;
        }

        #endregion
        
        /// <summary>
        /// Extracts a drop position and orientation from one of three parameter types and asks the
        /// scrolled container family to open the item there. An unrecognised parameter, a missing
        /// window or a non-family container does nothing.
        /// </summary>
        protected void OpenItem(ExecutedRoutedEventArgs e)
        {
            double dX = 0;
            double dY = 0;
            double dZ = 0;
            bool bCanOpenItem = false;

            // set drop position
            if (e.Parameter is IFWItemDroppedEventArgs)
            {
                // Positions coming from IFWItemDroppedEventArgs are used as given, and its
                // Orientation becomes the third value.
                IFWItemDroppedEventArgs refArgs = ((IFWItemDroppedEventArgs)e.Parameter);
                dX = refArgs.X;
                dY = refArgs.Y;
                dZ = refArgs.Orientation;
                bCanOpenItem = true;
            }
            else if (e.Parameter is SurfaceDragDropEventArgs)
            {
                // For Surface drag events the cursor position is taken relative to the window and
                // converted to screen coordinates. Example: at 96 DPI, a cursor at 100, 50 in a
                // window whose client origin is at screen 200, 300 gives dX 300 and dY 350.
                SurfaceDragDropEventArgs refArgs = (SurfaceDragDropEventArgs)e.Parameter;
                Window refWindow = IFWVisualHelper.GetWindow(this);

                if (refWindow == null)
                    return;

                // refArgs.Cursor is dereferenced without a null check in this branch and the one
                // below.
                Point ptPosition = refArgs.Cursor.GetPosition(refWindow);
                Point ptScreenPosition = refWindow.PointToScreen(ptPosition);
                dX = ptScreenPosition.X;
                dY = ptScreenPosition.Y;

                dZ = refArgs.Cursor.GetOrientation(refWindow);

                bCanOpenItem = true;
            }
            else if(e.Parameter is SurfaceDragCompletedEventArgs)
            {
                SurfaceDragCompletedEventArgs refArgs = (SurfaceDragCompletedEventArgs)e.Parameter;
                Window refWindow = IFWVisualHelper.GetWindow(this);

                if (refWindow == null)
                    return;

                Point ptPosition = refArgs.Cursor.GetPosition(refWindow);
                Point ptScreenPosition = refWindow.PointToScreen(ptPosition);
                dX = ptScreenPosition.X;
                dY = ptScreenPosition.Y;

                dZ = refArgs.Cursor.GetOrientation(refWindow);

                bCanOpenItem = true;
            }

            // bCanOpenItem stays false for any other parameter, so zero coordinates are never sent
            // by accident.
            if (bCanOpenItem)
            {
                IIFWScrolledContainerFamily refScrolledContainerInterface = ContainerInterface as IIFWScrolledContainerFamily;
                if (refScrolledContainerInterface != null)
                    refScrolledContainerInterface.OpenItem(dX, dY, dZ);
            }
        }

        #endregion

        #region Style Management

        /// <summary>
        /// Replaces the control template with the one stored in the style's Data. A style without
        /// data, or with data that is not a ControlTemplate, sets Template to null. It reads
        /// ContainerInterface.Style directly, so callers only invoke it while a container is
        /// assigned.
        /// </summary>
        protected void UpdateStyle()
        {
            if (ContainerInterface.Style != null)
                Template = ContainerInterface.Style.Data as ControlTemplate;
        }

        /// <summary>
        /// Rebuilds everything tied to the template each time one is applied. Old parts are
        /// released before the new ones are looked up, so disposed parts never stay bound.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // In the designer the parts are never collected, so no view models are created there.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The order matters: unbinding clears the command bindings and ClearTemplateParts
                // disposes the old parts, and only then are the new parts fetched, bound and
                // initialized.
                UnbindFromTemplateParts();
                ClearTemplateParts();

                GetTemplateParts();
                BindToTemplateParts();

                InitializeTemplateParts();
            }
        }

        #endregion

        #region Management of template parts

        protected virtual void UnbindFromTemplateParts()
        {
            // Clears every command binding on the control, including the ItemDropped binding added
            // by the constructor. BindToTemplateParts re-adds the ones it needs.
            CommandBindings.Clear();
        }

        protected virtual void ClearTemplateParts()
        {
            // Each part has its content detached before it is disposed and the field is nulled, so
            // later updates treat it as absent.
            if (m_refPARTVisualHost != null)
            {
                m_refPARTVisualHost.Visual = null;
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }

            // Clears the family's ThumbView, since the thumbnail view model that UpdateThumbnail
            // published belongs to the part being released.
            if (ContainerInterface is IIFWScrolledContainerFamily)
            {
                ((IIFWScrolledContainerFamily)ContainerInterface).ThumbView = null;
            }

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

            // Behaviors are removed after the fields are nulled, so RemoveTapBehavior only resets
            // the nested view's flag here.
            RemoveDragAndDropBehavior();
            RemoveTapBehavior();
        }

        protected virtual void GetTemplateParts()
        {
            // Missing or wrongly typed parts come back as null through the as casts rather than
            // throwing.
            m_refPARTVisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;

            m_refPARTThumbnail = GetTemplateChild("PART_Thumbnail") as IFWDefaultThumbnailableViewControl;
            m_refPARTIcon = GetTemplateChild("PART_Icon") as IFWDefaultIconViewControl;

            m_refPARTTitleHost = GetTemplateChild("PART_TitleHost") as IFWStratoFrame;
            m_refPARTTitleText = GetTemplateChild("PART_TitleText") as TextBlock;
        }

        protected virtual void BindToTemplateParts()
        {
            // Routes OpenItem, with the tap-based CanExecute check, and ItemDropped to handlers
            // that both end in OpenItem.
            CommandBindings.Add(new CommandBinding(IFWItemContainerCommands.OpenItem, ExecuteOpenItem, CanExecuteOpenItem));
            CommandBindings.Add(new CommandBinding(IFWDragDropCommands.ItemDropped, ExecuteItemDropped));
        }

        protected virtual void InitializeTemplateParts()
        {
            // Resetting the flags forces UpdateThumbnail and UpdateIcon to build fresh view models
            // for the parts.
            m_bIsIconInitialized = false;
            m_bIsThumbnailInitialized = false;

            // The thumbnail is updated before the icon because UpdateThumbnail may switch the icon
            // into large mode and save its size. UpdateIcon then keeps that mode or restores the
            // saved size.
            UpdateVisualHost();
            UpdateThumbnail();
            UpdateIcon();

            UpdateTitle();
            UpdateTitleFillColor();
            UpdateTitleOutlineColor();
            UpdateTitleRadius();
            UpdateTitleVolume();

            // Behaviors come last so the tap flags reach the thumbnail and icon view models
            // created just above.
            ManageAllBehaviors();
        }
        #region Métier - Identique à XYZContainerControl


        /// <summary>
        /// Shows the nested domain's thumbnail when the family wants thumbnails and the domain is
        /// IIFWThumbnailable. When thumbnails are wanted but the domain cannot provide one, the
        /// thumbnail is hidden and the icon is stretched to fill its place.
        /// </summary>
        protected virtual void UpdateThumbnail()
        {
            if (m_refPARTThumbnail == null)
                return;

            IIFWScrolledContainerFamily refScrolledContainerInterface = ContainerInterface as IIFWScrolledContainerFamily;
            // A container that is not a scrolled family, or one with DisplayThumbnail off, always
            // collapses the thumbnail.
            if (refScrolledContainerInterface == null || !refScrolledContainerInterface.DisplayThumbnail)
            {
                m_refPARTThumbnail.Visibility = Visibility.Collapsed;
                return;
            }

            // Manage nested domain component
            if (ContainerInterface.NestedDomainComponent is IIFWThumbnailable)
            {
                // The thumbnail view model is built once per initialization, wired for taps, and
                // shared with the family through ThumbView.
                if (!m_bIsThumbnailInitialized)
                {
                    IFWDefaultThumbnailableViewVM refThumbView = new IFWDefaultThumbnailableViewVM()
                    {
                        DomainComponent = ContainerInterface.NestedDomainComponent as IIFWThumbnailable
                    };
                    refThumbView.AddTapListener();

                    m_refPARTThumbnail.Interface = refThumbView;

                    // Publishing the view model lets the family reach the thumbnail that is on
                    // screen, and ClearTemplateParts withdraws it again.
                    refScrolledContainerInterface.ThumbView = refThumbView;

                    m_bIsThumbnailInitialized = true;
                }

                m_refPARTThumbnail.Visibility = Visibility.Visible;
            }
            // Manage nested digital asset
            else
            {
                // No thumbnail view model is kept for a non-thumbnailable domain, so both
                // references are cleared.
                refScrolledContainerInterface.ThumbView = null;
                m_refPARTThumbnail.Interface = null;
                m_refPARTThumbnail.Visibility = Visibility.Collapsed;

                if (m_refPARTIcon != null)
                {
                    m_refPARTIcon.Visibility = Visibility.Visible;

                    // The small size and alignment are saved only while the icon is not already
                    // large. Otherwise a second call would save NaN and Stretch over the real
                    // values. Example: a 48 by 48 icon is saved once, then set to NaN and
                    // stretched.
                    if (!m_refPARTIcon.IsLargeIcon)
                    {
                        m_refIconSize = new System.Windows.Size(m_refPARTIcon.Width, m_refPARTIcon.Height);
                        m_refIconHorizontalAlignment = m_refPARTIcon.HorizontalAlignment;
                        m_refIconVerticalAlignment = m_refPARTIcon.VerticalAlignment;
                    }

                    // NaN width and height let the icon size itself from its layout, which fills
                    // the thumbnail area together with the Stretch alignments below.
                    m_refPARTIcon.Width = Double.NaN;
                    m_refPARTIcon.Height = Double.NaN;

                    // setting icon's "LargeIcon" to "True" if the thumbnail hosts the icon
                    m_refPARTIcon.IsLargeIcon = true;

                    m_refPARTIcon.HorizontalAlignment = HorizontalAlignment.Stretch;
                    m_refPARTIcon.VerticalAlignment = VerticalAlignment.Stretch;
                }
            }
        }

        protected virtual void UpdateIcon()
        {
            // Decides whether the icon shows and whether it is large. Without a container view
            // model the icon is emptied and collapsed.
            if (m_refPARTIcon == null)
                return;

            if (ContainerInterface == null)
            {
                m_refPARTIcon.Interface = null;
                m_refPARTIcon.Iconable = null;
                m_refPARTIcon.Visibility = Visibility.Collapsed;

                return;
            }

            // Both flags stay false for containers that are not a scrolled family, so their icon
            // is collapsed.
            bool bShowIcon = false;
            bool bShowLargeIcon = false;

            IIFWScrolledContainerFamily refScrolledContainerInterface = ContainerInterface as IIFWScrolledContainerFamily;
            if (refScrolledContainerInterface != null)
            {
                // The icon shows when ShowIcon is set or when it must stand in for a missing
                // thumbnail. Example: ShowIcon false, DisplayThumbnail true and a
                // non-thumbnailable domain give bShowIcon true and bShowLargeIcon true.
                if (refScrolledContainerInterface.ShowIcon || 
                    (refScrolledContainerInterface.DisplayThumbnail && !(ContainerInterface.NestedDomainComponent is IIFWThumbnailable)))
                {
                    bShowIcon = true;

                    bShowLargeIcon = refScrolledContainerInterface.DisplayThumbnail && !(ContainerInterface.NestedDomainComponent is IIFWThumbnailable);
                }
            }

            // The nested view is preferred as the icon source, and the nested domain is used when
            // the view is not IIFWIconable.
            IIFWIconable refContainableIconable = ContainerInterface.NestedView as IIFWIconable ??
                                                  ContainerInterface.NestedDomainComponent as IIFWIconable;

            if (bShowIcon &&
                refContainableIconable != null)
            {
                // Icon content is assigned once per initialization, and later calls only adjust
                // visibility and size.
                if (!m_bIsIconInitialized)
                {
                    m_refPARTIcon.Iconable = refContainableIconable;
                    m_refPARTIcon.Interface = ContainerInterface.NestedView;

                    m_bIsIconInitialized = true;
                }

                m_refPARTIcon.Visibility = Visibility.Visible;

                // Going back to a small icon restores the size and alignments saved by
                // UpdateThumbnail. Values were never saved while they are still zero or null, in
                // which case the current ones are kept.
                if (!bShowLargeIcon)
                {
                    if (m_refIconSize.Height > 0 &&
                        m_refIconSize.Height > 0)
                    {
                        m_refPARTIcon.Width = m_refIconSize.Width;
                        m_refPARTIcon.Height = m_refIconSize.Height;
                    }

                    if (m_refIconHorizontalAlignment.HasValue)
                        m_refPARTIcon.HorizontalAlignment = m_refIconHorizontalAlignment.Value;

                    if (m_refIconVerticalAlignment.HasValue)
                        m_refPARTIcon.VerticalAlignment = m_refIconVerticalAlignment.Value;

                    // setting icon's "LargeIcon" to "False" if the thumbnail does not host the icon
                    m_refPARTIcon.IsLargeIcon = false;
                }
            }
            else
            {
                m_refPARTIcon.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the container's live visual only for a scrolled family with DisplayThumbnail off,
        /// which makes the visual host and the thumbnail never visible at the same time.
        /// </summary>
        protected virtual void UpdateVisualHost()
        {
            if (m_refPARTVisualHost == null)
                return;

            IIFWScrolledContainerFamily refScrolledContainerInterface = ContainerInterface as IIFWScrolledContainerFamily;
            // Non-family containers always collapse the visual host and leave its Visual
            // unchanged.
            if (refScrolledContainerInterface == null || refScrolledContainerInterface.DisplayThumbnail)
            {
                m_refPARTVisualHost.Visibility = Visibility.Collapsed;
                return;
            }

            m_refPARTVisualHost.Visibility = Visibility.Visible;
            // The visual is reassigned on every call, so a VisualChanged event takes effect
            // immediately.
            m_refPARTVisualHost.Visual = ContainerInterface.Visual;
        }
        
        #endregion

        #region Title handling

        /// <summary>
        /// These four methods accept null and forward to the title subscriptions, which only act on
        /// views or domains that implement the matching title interfaces.
        /// </summary>
        protected void UnbindFromNestedView(IFWAbstractContainableViewVM refView)
        {
            if (refView == null)
                return;

            // view(s) bound to the abstract facility interface
            UnbindFromTitleConfigurableNestedAssetView(refView);
        }

        protected void BindToNestedView(IFWAbstractContainableViewVM refView)
        {
            if (refView == null)
                return;

            // view(s) bound to the abstract facility interface
            BindToTitleConfigurableNestedAssetView(refView);
        }

        protected void UnbindFromNestedDomain(IFWDomainComponentVM refDomain)
        {
            if (refDomain == null)
                return;

            // domain(s) bound to the abstract facility interface
            UnbindFromNamedNestedDomainComponent(refDomain);
        }

        protected void BindToNestedDomain(IFWDomainComponentVM refDomain)
        {
            if (refDomain == null)
                return;

            // domain(s) bound to the abstract facility interface
            BindToNamedNestedDomainComponent(refDomain);
        }

        #endregion

        #region IFWIDisposable Members

        /// <summary>
        /// Tears the control down: subscribers hear Disposing first while the control is still
        /// intact, then the parts are released and both view models are cleared.
        /// </summary>
        public virtual void  Dispose()
        {
 	        RaiseDisposing();

            // DisposeGeneric is an extension method applied to the control itself, before the
            // parts are released.
            this.DisposeGeneric();

            // Unbinding and clearing the parts disposes the visual host, thumbnail and icon and
            // removes the behaviors.
            UnbindFromTemplateParts();
            ClearTemplateParts();

            // Setting ContainerInterface to null runs OnContainerInterfaceChanged, which
            // unsubscribes every event and releases this control's reference on the view model.
            Interface = null;
            ContainerInterface = null;
        }

    #endregion
            #endregion

        #region nested view events management

        #region nested view

        /// <summary>
        /// Each nested-view handler skips work in the designer and refreshes only the title aspect
        /// that changed.
        /// </summary>
        private void OnNestedViewShowTitleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateTitle();
        }

        private void OnNestedViewTextColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateTitle();
        }

        private void OnNestedViewTitleOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateTitleOutlineColor();
        }

        private void OnNestedViewTitleFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateTitleFillColor();
        }

        private void OnNestedViewTitleRadiusChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateTitleRadius();
        }

        private void OnNestedViewTitleFlatChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateTitleVolume();
        }

        #endregion

        #region nested domain component

        /// <summary>
        /// A renamed domain component refreshes the title text, except in the designer.
        /// </summary>
        protected void OnNestedDomainComponentTitleChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                UpdateTitle();
        }

        /// <summary>
        /// Only domains implementing IIFWNamedContract raise TitleChanged, so others are neither
        /// subscribed nor unsubscribed.
        /// </summary>
        private void UnbindFromNamedNestedDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            if (refDomainComponent is IIFWNamedContract)
                (refDomainComponent as IIFWNamedContract).TitleChanged -= OnNestedDomainComponentTitleChanged;
        }

        private void BindToNamedNestedDomainComponent(IFWDomainComponentVM refDomainComponent)
        {
            if (refDomainComponent is IIFWNamedContract)
                (refDomainComponent as IIFWNamedContract).TitleChanged += OnNestedDomainComponentTitleChanged;
        }

        #endregion

        #region nested view title configuration

        /// <summary>
        /// Removes exactly the six handlers that BindToTitleConfigurableNestedAssetView adds, so a
        /// replaced view stops calling into this control.
        /// </summary>
        private void UnbindFromTitleConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWTitleConfigurableAssetView)
            {
                (refView as IIFWTitleConfigurableAssetView).ShowTitleChanged -= OnNestedViewShowTitleChanged;
                (refView as IIFWTitleConfigurableAssetView).TextColorChanged -= OnNestedViewTextColorChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleFlatChanged -= OnNestedViewTitleFlatChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleRadiusChanged -= OnNestedViewTitleRadiusChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleFillColorChanged -= OnNestedViewTitleFillColorChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleOutlineColorChanged -= OnNestedViewTitleOutlineColorChanged;            
            }
        }

        private void BindToTitleConfigurableNestedAssetView(IFWAbstractContainableViewVM refView)
        {
            if (refView is IIFWTitleConfigurableAssetView)
            {
                (refView as IIFWTitleConfigurableAssetView).ShowTitleChanged += OnNestedViewShowTitleChanged;
                (refView as IIFWTitleConfigurableAssetView).TextColorChanged += OnNestedViewTextColorChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleFlatChanged += OnNestedViewTitleFlatChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleRadiusChanged += OnNestedViewTitleRadiusChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleFillColorChanged += OnNestedViewTitleFillColorChanged;
                (refView as IIFWTitleConfigurableAssetView).TitleOutlineColorChanged += OnNestedViewTitleOutlineColorChanged;
           
            }
        }

        #endregion

        #region behavior

        /// <summary>
        /// Shows the domain's title only when the domain is IIFWNamedContract and the view is
        /// IIFWTitleConfigurableAssetView. In every other case the title host is collapsed with
        /// empty text.
        /// </summary>
        protected void UpdateTitle()
        {
            bool bShowTitle = false;
            string sTitleText = "";
            IFWColor refTextColor = null;

            if (m_refPARTTitleHost == null || m_refPARTTitleText == null)
                return;

            // ShowTitle and TextColor come from the nested view and the text comes from the
            // domain, so both interfaces are required together.
            if (ContainerInterface != null && ContainerInterface.NestedDomainComponent != null && ContainerInterface.NestedDomainComponent is IIFWNamedContract
                && ContainerInterface.NestedView != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                bShowTitle = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).ShowTitle;
                refTextColor = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TextColor;
                sTitleText = (ContainerInterface.NestedDomainComponent as IIFWNamedContract).Title;
            }
            // A view without a text color, or a container without a title, falls back to a fixed
            // default color.
            if (refTextColor == null)
                refTextColor = new IFWColor("#FFFFFFFF");


            m_refPARTTitleHost.Visibility = bShowTitle ? Visibility.Visible : Visibility.Collapsed;
            m_refPARTTitleText.Text = sTitleText;
            // The converter runs even when the title is hidden, so a later ShowTitle change needs
            // only a visibility switch.
            m_refPARTTitleText.Foreground = m_refColorToSolidColorBrushConverter.Convert(refTextColor, null, null, null) as SolidColorBrush;
        }

        /// <summary>
        /// Copies the view's TitleRadius to the title frame's corner radius. It requires a nested
        /// domain although it reads only the view, and the title host is used through
        /// IIFWStratoControl.
        /// </summary>
        protected void UpdateTitleRadius()
        {
            if (ContainerInterface != null && ContainerInterface.NestedDomainComponent != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView && m_refPARTTitleHost != null)
            {
                (m_refPARTTitleHost as IIFWStratoControl).CornerRadius = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleRadius;
            }
        }

        /// <summary>
        /// Converts the view's IFWColor fill into a WPF Color, channel by channel, for the frame's
        /// WidgetColor. A null fill color leaves the current color in place.
        /// </summary>
        protected void UpdateTitleFillColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedDomainComponent != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                IFWColor refTitleFillColor = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleFillColor;

                // Color.FromArgb takes alpha first, matching the A, R, G, B channel order used
                // here.
                if (m_refPARTTitleHost != null && m_refPARTTitleHost != null && refTitleFillColor != null)
                    (m_refPARTTitleHost as IIFWStratoControl).WidgetColor = Color.FromArgb(refTitleFillColor.A, refTitleFillColor.R, refTitleFillColor.G, refTitleFillColor.B);
            }
        }

        protected void UpdateTitleOutlineColor()
        {
            if (ContainerInterface != null && ContainerInterface.NestedDomainComponent != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                IFWColor refTitleOutlineColor = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleOutlineColor;

                if (m_refPARTTitleHost != null && m_refPARTTitleHost != null && refTitleOutlineColor != null)
                    (m_refPARTTitleHost as IIFWStratoControl).BorderColor = Color.FromArgb(refTitleOutlineColor.A, refTitleOutlineColor.R, refTitleOutlineColor.G, refTitleOutlineColor.B);
            }
        }

        /// <summary>
        /// A flat title hides both volume layers of the frame, and a non-flat title shows them.
        /// </summary>
        protected void UpdateTitleVolume()
        {
            if (ContainerInterface != null && ContainerInterface.NestedDomainComponent != null && ContainerInterface.NestedView is IIFWTitleConfigurableAssetView)
            {
                // Both IsVolume properties are driven by the single TitleFlat value.
                bool bTitleFlat = (ContainerInterface.NestedView as IIFWTitleConfigurableAssetView).TitleFlat;

                if (m_refPARTTitleHost != null && m_refPARTTitleHost != null)
                {
                    (m_refPARTTitleHost as IIFWStratoControl).IsVolume1Visible = !bTitleFlat;
                    (m_refPARTTitleHost as IIFWStratoControl).IsVolume2Visible = !bTitleFlat;
                }
            }
        }

        #endregion
        #endregion

        #region UI Events

        /// <summary>
        /// Any ItemDropped command reaching this control opens the item at the position carried by
        /// its parameter. Parameters OpenItem does not recognise do nothing.
        /// </summary>
        protected void ExecuteItemDropped(object sender, ExecutedRoutedEventArgs args)
        {
            OpenItem(args);
        }


        #endregion
    }

}
