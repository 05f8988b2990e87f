/*
 * Base behaviour for scrollable collection view controls: it keeps a read-only IsScrollingEnabled
 * flag derived from the view model's container-content relation, and turns that flag into the
 * "Manipulable"/"NotManipulable" visual states plus optional haptic feedback. When the view model
 * changes, handlers move from the old model to the new one and the new model's state is pushed
 * into the control. The internal scroll viewer is looked up once the control is loaded, or when
 * the template is re-applied while loaded, and its ScrollChanged event feeds the OnScrollChanged
 * hook. Child containers that support drag and drop get an orientation perpendicular to the
 * collection axis, refreshed on creation, on request and on axis change. Tap recognition is
 * filtered by comparing the container ancestors of the tapped element and of this control.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.Common;
using SellaNex.Controls.Features;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Styles.Strato.Controls;
using SellaNex.SystemCore;
using SellaNex.Assets.ViewControls;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// A AssetViewControl as a TouchScrollViewer.
    /// It is an abstract class with protected methods.
    /// It is a base class for all scrollview in the application
    /// </summary>
    [TemplatePart(Name = "PART_ManipulationFeedback", Type = typeof(IIFWFeedbackProvider))]
    public abstract class IFWAbstractScrollCollectionViewControl<T> : IFWDeferredCollectionViewControl<T> where T : IFWAbstractScrollCollectionViewVM
    {
        #region Attributes

        /// <summary>
        /// The real ScrollViewer that compose this control
        /// </summary>
        protected IFWStratoScrollViewer m_refInternalScrollViewer;
        /// <summary>
        /// A tier UI element used to provide manipulation feedback.
        /// </summary>
        protected IIFWFeedbackProvider m_refPARTManipulationFeedback;

        #region IsScrollingEnabled

        /// <summary>
        /// A read-only key means only SetIsScrollingEnabled can write the value. It defaults to
        /// false, so the control stays NotManipulable until UpdateManipulation runs with a non-null
        /// model.
        /// </summary>
        private static readonly DependencyPropertyKey IsScrollingEnabledPropertyKey = DependencyProperty.RegisterReadOnly("IsScrollingEnabled",
            typeof(bool), typeof(IFWAbstractScrollCollectionViewControl<T>), new FrameworkPropertyMetadata(false, OnIsScrollingEnabledChanged));

        /// <summary>
        /// Identifies the <see cref="IsScrollingEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsScrollingEnabledProperty = IsScrollingEnabledPropertyKey.DependencyProperty;

        /// <summary>
        /// Is the control is scrollable.
        /// <see cref="IsScrollingEnabledProperty"/>
        /// </summary>
        public bool IsScrollingEnabled
        {
            get
            {
                return (bool)GetValue(IsScrollingEnabledProperty);
            }
        }
        /// <summary>
        /// Protected writer through the private key; public callers can only read
        /// IsScrollingEnabled.
        /// </summary>
        protected void SetIsScrollingEnabled(bool value)
        {
            SetValue(IsScrollingEnabledPropertyKey, value);
        }

        /// <summary>
        /// Callback called when <see cref="IsScrollingEnabledProperty"/> is changed on a <see cref="IFWAbstractScrollCollectionViewControl{T}"/> instance.
        /// </summary>
        /// <param name="d">The <c>DependencyObject</c> on which the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that tracks changes to the effective value of this property.</param>
        private static void OnIsScrollingEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refAbstractScrollCollectionViewControl = (IFWAbstractScrollCollectionViewControl<T>)d;
            bool bOldIsScrollingEnabled = (bool)e.OldValue;
            // Reads the effective value from the control, which at this point is already the new
            // value.
            bool bNewIsScrollingEnabled = refAbstractScrollCollectionViewControl.IsScrollingEnabled;
            // Forwards to the instance virtual so derived classes can react without registering
            // their own callback.
            refAbstractScrollCollectionViewControl.OnIsScrollingEnabledChanged(bOldIsScrollingEnabled, bNewIsScrollingEnabled);
        }
        /// <summary>
        /// Method called whenever the value of the <see cref="IsScrollingEnabled"/> property changes.
        /// Override this method in child classes to react to a <see cref="IsScrollingEnabled"/> property change.
        /// </summary>
        /// <param name="oldIsScrollingEnabled"></param>
        /// <param name="newIsScrollingEnabled"></param>
        protected virtual void OnIsScrollingEnabledChanged(bool oldIsScrollingEnabled, bool newIsScrollingEnabled)
        {
            #region HapticFeedback
            //When the control is now scrollable
            if (newIsScrollingEnabled && m_refPARTManipulationFeedback != null)
            {
                // Feedback fires only on a change to true, and only when the template supplies a
                // PART_ManipulationFeedback that implements IIFWFeedbackProvider.
                m_refPARTManipulationFeedback.DoFeedback(ServicesLocator);
            }
            #endregion
            //By default, use transition if set
            this.UpdateVisualStates(true);
        }
        #endregion

        #endregion


        /// <summary>
        /// Loaded and Unloaded are attached here and detached again in Dispose.
        /// </summary>
        protected IFWAbstractScrollCollectionViewControl() :
            base()
        {
            Loaded += this.OnLoaded;
            Unloaded += this.OnUnloaded;
        }

        #region Methods delegated to the wrapper


        /// <summary>
        /// Handlers are removed from the old model before the base call and added to the new one
        /// after it. Axis events are wired only when the model implements
        /// IIFWCollectionWithOrientation. Without the removal, the old model would keep this
        /// control reachable and keep invoking it.
        /// </summary>
        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            //Handle the detachment from old VM
            if (refOldValue != null)
            {
                refOldValue.ScrollToVisualRequested -= this.OnAssetViewVMScrollToVisualRequested;
                refOldValue.ContainerContentRelationChanged -= this.OnAssetViewVMContainerContentRelationChanged;
                if (refOldValue is IIFWCollectionWithOrientation)
                {
                    ((IIFWCollectionWithOrientation)refOldValue).AxisChanged -= this.OnAssetViewVMOrientationChanged;
                }
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            //Handle the connection to new VM
            if (refNewValue != null)
            {
                refNewValue.ScrollToVisualRequested += this.OnAssetViewVMScrollToVisualRequested;
                refNewValue.ContainerContentRelationChanged += this.OnAssetViewVMContainerContentRelationChanged;
                if (refNewValue is IIFWCollectionWithOrientation)
                {
                    ((IIFWCollectionWithOrientation)refNewValue).AxisChanged += this.OnAssetViewVMOrientationChanged;
                }
                // Pushes the new model's state into the control. With a null model nothing is
                // reset, so IsScrollingEnabled keeps its previous value.
                this.InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }
        /// <summary>
        /// Recomputes the scrolling flag, then refreshes visual states with a transition. This
        /// refresh also runs when the flag did not change, because the property callback fires only
        /// on an actual change.
        /// </summary>
        protected virtual void OnAssetViewVMContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
            this.UpdateManipulation(this.TypedInterface);
            this.UpdateVisualStates(true);
        }
        protected virtual void OnAssetViewVMScrollToVisualRequested(object sender, IFWScrollToVisualRequestedEventArgs e)
        {
            // Resolves through the abstract overload that takes an IFWVisualVM.
            ScrollToVisual(e.Visual);
        }

        /// <summary>
        /// An axis change flips the drag-and-drop orientation of every container and re-evaluates
        /// the capture properties.
        /// </summary>
        protected virtual void OnAssetViewVMOrientationChanged(object sender, IFWPropertyChangedEventArgs<IFWAxis> args)
        {
            UpdateContainersDragDropBehavior();
            UpdateCaptureThiefProperties();
        }

        #endregion

        #region Methods delegated to Dispose

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The scroll viewer comes from the template's visual tree, so it is searched only once
            // the control is loaded.
            InitializeInternalScrollViewer();
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Methods delegated to the sub-controls

        /// <summary>
        /// Raised by a container asking for its orientation to be re-applied; senders that do not
        /// implement the interface are ignored.
        /// </summary>
        protected virtual void OnDragAndDroppableContainerControlUpdateDragAndDropRequested(object sender, RoutedEventArgs e)
        {
            var refDragAndDroppableContainerControl = sender as IIFWDragAndDroppableContainerControl;
            if (refDragAndDroppableContainerControl != null)
            {
                this.UpdateDragAndDropBehavior(refDragAndDroppableContainerControl);
            }
        }

        #endregion

        #region Method node

        /// <summary>
        /// If no IFWStratoScrollViewer is found, ScrollChanged is left unhooked, but the capture
        /// properties are still updated.
        /// </summary>
        protected virtual void InitializeInternalScrollViewer()
        {
            // Search the InternalScrollViewer and set it as the internal scrollviewer
            m_refInternalScrollViewer = IFWVisualHelper.FindDescendants<IFWStratoScrollViewer>(this);
            if (m_refInternalScrollViewer != null)
            {
                m_refInternalScrollViewer.ScrollChanged += this.OnScrollChanged;
            }
            UpdateCaptureThiefProperties();
        }

        /// <summary>
        /// The drag orientation is perpendicular to the collection axis. A Horizontal axis gives
        /// Vertical, any other axis gives Horizontal, and a model without an axis also gives
        /// Horizontal.
        /// </summary>
        protected virtual IFWOrientation ComputeDragAndDropOrientation()
        {
            if (this.TypedInterface is IIFWCollectionWithOrientation)
            {
                IIFWCollectionWithOrientation refCollectionWithOrientation = (IIFWCollectionWithOrientation)this.TypedInterface;
                return (refCollectionWithOrientation.Axis == IFWAxis.Horizontal) ? IFWOrientation.Vertical : IFWOrientation.Horizontal;
            }
            else
            {
                return IFWOrientation.Horizontal;
            }
        }

        /// <summary>
        /// Accepts null so that callers can pass the result of an "as" cast directly.
        /// </summary>
        protected void UpdateDragAndDropBehavior(IIFWDragAndDroppableContainerControl refDragAndDroppableContainerControl)
        {
            if (refDragAndDroppableContainerControl != null)
            {
                var orientation = ComputeDragAndDropOrientation();
                refDragAndDroppableContainerControl.UpdateDragDropBehavior(orientation);
            }
        }

        /// <summary>
        /// Called after the scroll viewer lookup, after an axis change and during model
        /// initialisation.
        /// </summary>
        protected abstract void UpdateCaptureThiefProperties();

        /// <summary>
        /// The user scrolls the items unless the container takes every manipulation
        /// (ContainerExclusive). A null model leaves the current value unchanged.
        /// </summary>
        protected virtual void UpdateManipulation(T refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                // For example, ContainerExclusive gives false and the "NotManipulable" state,
                // while any other relation gives true. The change callback, with its feedback,
                // runs only if the stored value actually changes.
                SetIsScrollingEnabled(refAssetViewVM.ContainerContentRelation != ContainerContentRelations.ContainerExclusive);
            }
        }

        #region helpers
        protected virtual void UpdateContainersDragDropBehavior()
        {
            if (CollectionControls != null)
            {
                // Elements that are not drag-and-droppable become null through "as" and are
                // skipped by UpdateDragAndDropBehavior.
                foreach (var element in CollectionControls)
                    this.UpdateDragAndDropBehavior(element as IIFWDragAndDroppableContainerControl);
            }
        }
        #endregion

        #region scrolling

        /// <summary>
        /// Scrolls to a visual identified by name; the overload below takes the visual's view
        /// model, and derived classes implement both.
        /// </summary>
        public abstract void ScrollToVisual(string strVisualName);
        public abstract void ScrollToVisual(IFWVisualVM refVisual);


        /// <summary>
        /// Allows behavior to happen each time the container is scrolled.
        /// <see cref="ScrollViewer.ScrollChanged"/>
        /// </summary>
        protected virtual void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }
        #endregion

        #region Visual states

        /// <summary>
        /// Update the different visual states of the active control
        /// </summary>
        /// <param name="bUseTransition">True to use transitions</param>
        protected virtual void UpdateVisualStates(bool bUseTransition)
        {
            // IsScrollingEnabled visual state
            VisualStateManager.GoToState(this, IsScrollingEnabled ? "Manipulable" : "NotManipulable", bUseTransition);
        }

        #endregion

        #endregion

        #region Methods delegated to the TemplateParts

        /// <see cref="IFWControl"/>         
        protected override void GetTemplateParts()
        {
            // Yields null when the part is missing or of another type, in which case no feedback
            // is produced.
            this.m_refPARTManipulationFeedback = GetTemplateChild("PART_ManipulationFeedback") as IIFWFeedbackProvider;
        }

        /// <see cref="IFWControl"/>          
        protected override void ClearTemplateParts()
        {
            // UnbindFromTemplateParts unsubscribes ScrollChanged through this field, so it has to
            // run before the field is cleared here.
            m_refInternalScrollViewer = null;
            m_refPARTManipulationFeedback = null;
        }

        /// <see cref="IFWControl"/>        
        protected override void BindToTemplateParts()
        {
            // Before loading, OnLoaded performs the lookup; this branch covers a template
            // re-applied on a control that is already loaded.
            if (this.IsLoaded)
            {
                this.InitializeInternalScrollViewer();
            }
        }

        /// <see cref="IFWControl"/>
        protected override void UnbindFromTemplateParts()
        {
            // The field is null when the control never loaded or no scroll viewer was found.
            if (m_refInternalScrollViewer!= null)
            {
                m_refInternalScrollViewer.ScrollChanged -= this.OnScrollChanged;
            }
        }

        /// <see cref="IFWControl"/>
        protected override void InitializeTemplatePartsFromAssetViewVM(T refAssetViewVM)
        {
            // UpdateManipulation runs before UpdateVisualStates so the state shown matches the new
            // flag. Transitions are off because this is the initial state for the model.
            this.UpdateManipulation(refAssetViewVM);
            this.UpdateVisualStates(false);
            this.UpdateLoadingState();
            this.UpdateContainersDragDropBehavior();
            this.UpdateCaptureThiefProperties();
        }
        #endregion

        #region Method for individual viewcontrol (container) creation and clearing

        /// <summary>
        /// The base registration runs first. The container is then subscribed and gets the current
        /// orientation at once, instead of waiting for the next axis change.
        /// </summary>
        protected override void HandleCollectionControlCreated(Control newControl)
        {
            base.HandleCollectionControlCreated(newControl);
            IIFWDragAndDroppableContainerControl dragAndDroppableNewControl = newControl as IIFWDragAndDroppableContainerControl;
            if (dragAndDroppableNewControl != null)
            {
                dragAndDroppableNewControl.UpdateDragAndDropRequested += OnDragAndDroppableContainerControlUpdateDragAndDropRequested;
                UpdateDragAndDropBehavior(dragAndDroppableNewControl);
            }
        }
        /// <summary>
        /// The handler is detached before the base removal, mirroring the creation order.
        /// </summary>
        protected override void HandleCollectionControlRemoved(Control refControl)
        {
            IIFWDragAndDroppableContainerControl dragAndDropAbleControl = refControl as IIFWDragAndDroppableContainerControl;
            if (dragAndDropAbleControl != null)
            {
                dragAndDropAbleControl.UpdateDragAndDropRequested -= this.OnDragAndDroppableContainerControlUpdateDragAndDropRequested;
            }
            base.HandleCollectionControlRemoved(refControl);
        }
        #endregion
        #region Method for naturalInterface interaction
        /// <summary>
        /// Taps on elements that are not FrameworkElements are dropped. If the tapped element and
        /// this control share the same nearest IIFWContainerControl ancestor, normal recognition
        /// applies. Otherwise the tap is passed on only when the model disables taps and the tapped
        /// element's container is one of this control's own collection controls. In every other
        /// case the tap is ignored.
        /// </summary>
        protected override void ManageTapRecognition(IInputElement refCapturedElement, Point localPosition, Point screenPosition)
        {
            var capturedFrameworkElement = refCapturedElement as FrameworkElement;
            if (capturedFrameworkElement == null)
                return;

            IIFWContainerControl refCapturedElementContainerControl = IFWVisualHelper.FindAncestor<IIFWContainerControl>(capturedFrameworkElement);
            IIFWContainerControl thisTyped = IFWVisualHelper.FindAncestor<IIFWContainerControl>(this);
            if (thisTyped == refCapturedElementContainerControl)
            {
                base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
            }
            else if (TypedInterface.IsTapEnabled == false)
            {
                // Identity comparison: the container found above must be the same instance as one
                // in CollectionControls.
                if (CollectionControls.Any(refContainerControl => refContainerControl == refCapturedElementContainerControl))
                    base.ManageTapRecognition(refCapturedElement, localPosition, screenPosition);
            }
        }
        #endregion

        #region Dispose Method
        /// <remarks>
        /// Detaches the Loaded and Unloaded handlers before disposing
        /// </remarks>
        public override void Dispose()
        {
            // Mirrors the constructor's subscriptions so that the control can be released even if
            // it is never unloaded.
            Loaded -= this.OnLoaded;
            Unloaded -= this.OnUnloaded;
            base.Dispose();
        }
        #endregion
    }
}
