/*
 * A generic WPF element hosts the view control built for a view model, and overlays it with
 * loading and error indicators that it adds as its own visual and logical children. Setting
 * ViewModel does four things: it takes a reference on the model, mirrors the model's View into
 * NestedView, and subscribes to the model's view, state and drop-target events. Once the element
 * has loaded, it asks the services locator's view-controls library for a matching view control.
 * The model's state picks the presentation: nominal fades the view control in, loading and error
 * fade it out behind an indicator from the visual controls factory, and idle hides it at once. The
 * Children list is the single record behind VisualChildrenCount and GetVisualChild, and
 * RegisterChild and UnregisterChild keep it in step with the visual and logical trees.
 */
namespace SellaNex.Assets.Controls
{
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.Assets.Services;
    using SellaNex.Assets.Visuals;
    using SellaNex.SystemCore;
    using SellaNex.MVVM.ViewModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using Microsoft.Surface.Presentation;
    using Microsoft.Surface.Presentation.Controls;
    using SellaNex.Helpers;
    using SellaNex.Behaviors;
    using SellaNex.Assets.Common;
    using SellaNex.Assets.Composites;
    using SellaNex.Effects;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.States;
    using System.Windows.Interactivity;

    /// <summary>
    /// T only narrows which view models the ViewModel property accepts, through CoerceViewModel;
    /// the property itself is typed IFWVisualVM. Touch and mouse preview input reports activity to
    /// the model. Dispose unhooks visibility, goes idle, and clears the view control and view
    /// model, which releases their references.
    /// </summary>
    public class IFWVisualControl<T> : FrameworkElement, IIFWVisualControl, IDisposable, IIFWServicesClient where T : IFWVisualVM
    {
        /// <summary>
        /// Backing fields for the two indicators; assign through the InternalLoadingIndicator and
        /// InternalErrorIndicator properties so that child registration and factory release take
        /// place.
        /// </summary>
        protected IIFWLoadingIndicator m_refInternalLoadingIndicator;
        protected IIFWErrorIndicator m_refInternalErrorIndicator;

        /// <summary>
        /// The coerce callback runs before the change callback, so OnViewModelChanged only ever
        /// sees values that passed the T check.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(IFWVisualVM), typeof(IFWVisualControl<T>), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(IFWVisualControl<T>.OnViewModelChanged), new CoerceValueCallback(IFWVisualControl<T>.CoerceViewModel)));

        [System.ComponentModel.Description("Gets or sets the ViewModel property. This dependency property " +
               "indicates the viewmodel being displayed by this component. " +
               "This is the visual component, representing the 'Glue' between Domain component, Asset views and renderers.")]
        [System.ComponentModel.Category("ViewModel Properties")]
        public IFWVisualVM ViewModel
        {
            get { return (IFWVisualVM)GetValue(IFWVisualControl<T>.ViewModelProperty); }
            set { SetValue(IFWVisualControl<T>.ViewModelProperty, value); }
        }

        /// <summary>
        /// Reads the new value from the property rather than e.NewValue; after coercion both hold
        /// the same object.
        /// </summary>
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualControl<T> refOwner = (IFWVisualControl<T>)d;

            IFWVisualVM refOldViewModel = (IFWVisualVM)e.OldValue;
            IFWVisualVM refNewViewModel = refOwner.ViewModel;

            refOwner.OnViewModelChanged(refOldViewModel, refNewViewModel);
        }

        /// <summary>
        /// A value of type T passes, and null passes as default(T). Any other IFWVisualVM is
        /// rejected by returning the current ViewModel. Because WPF raises no change callback when
        /// the coerced value equals the old one, such an assignment leaves the control untouched.
        /// </summary>
        protected static object CoerceViewModel(DependencyObject d, object value)
        {
            IFWVisualControl<T> refOwner = (IFWVisualControl<T>)d;
            T refNewViewModel = value is T ? (T)value : default(T);

            if (value == null || value is T)
            {
                return refNewViewModel;
            }

            return refOwner.ViewModel;
        }

        /// <summary>
        /// When this changes, OnViewControlChanged releases and disposes the old control and
        /// registers the new one as a child.
        /// </summary>
        public static readonly DependencyProperty ViewControlProperty = DependencyProperty.Register("ViewControl", typeof(IIFWViewControl), typeof(IFWVisualControl<T>), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(IFWVisualControl<T>.OnViewControlChanged)));

        [System.ComponentModel.Description("Gets or sets the ViewControl property. This dependency property " +
               "indicates the ViewControl being displayed by this component. " +
               "This is the visual component, representing the 'Glue' between Domain component, Asset views and renderers.")]
        [System.ComponentModel.Category("ViewControl Properties")]
        public IIFWViewControl ViewControl
        {
            get { return (IIFWViewControl)GetValue(IFWVisualControl<T>.ViewControlProperty); }
            set { SetValue(IFWVisualControl<T>.ViewControlProperty, value); }
        }

        private static void OnViewControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualControl<T> refOwner = (IFWVisualControl<T>)d;

            IIFWViewControl refOldViewControl = (IIFWViewControl)e.OldValue;
            IIFWViewControl refNewViewControl = refOwner.ViewControl;

            refOwner.OnViewControlChanged(refOldViewControl, refNewViewControl);
        }

        /// <summary>
        /// Holds the model's current View; each assignment moves a reference count and the effects
        /// subscription through OnNestedViewChanged.
        /// </summary>
        public static readonly DependencyProperty NestedViewProperty = DependencyProperty.Register("NestedView", typeof(IFWAbstractViewVM), typeof(IFWVisualControl<T>), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(IFWVisualControl<T>.OnNestedViewChanged), new CoerceValueCallback(IFWVisualControl<T>.CoerceNestedView)));

        [System.ComponentModel.Category("NestedView Properties")]
        [System.ComponentModel.Description("Gets or sets the NestedView property. This dependency property " +
               "indicates the NestedView being displayed by this component. " +
               "This is the visual component, representing the 'Glue' between Domain component, Asset views and renderers.")]
        public IFWAbstractViewVM NestedView
        {
            get { return (IFWAbstractViewVM)GetValue(IFWVisualControl<T>.NestedViewProperty); }
            set { SetValue(IFWVisualControl<T>.NestedViewProperty, value); }
        }

        private static void OnNestedViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualControl<T> refOwner = (IFWVisualControl<T>)d;

            IFWAbstractViewVM refOldViewModel = (IFWAbstractViewVM)e.OldValue;
            IFWAbstractViewVM refNewViewModel = refOwner.NestedView;

            refOwner.OnNestedViewChanged(refOldViewModel, refNewViewModel);
        }

        /// <summary>
        /// Passes every value through unchanged, so any IFWAbstractViewVM or null is accepted.
        /// </summary>
        protected static object CoerceNestedView(DependencyObject d, object value)
        {
            return value;
        }

        /// <summary>
        /// Changing this resolves the visual controls factory and invocation service that the state
        /// switches depend on.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty = DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWVisualControl<T>), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(IFWVisualControl<T>.OnServicesLocatorChanged)));

        [System.ComponentModel.Description("Gets or sets the ServicesLocator property. This dependency property indicates the services locator being used by this component.")]
        [System.ComponentModel.Category("IFWVisualControl Properties")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(IFWVisualControl<T>.ServicesLocatorProperty); }
            set { SetValue(IFWVisualControl<T>.ServicesLocatorProperty, value); }
        }

        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualControl<T> refOwner = (IFWVisualControl<T>)d;

            IIFWServicesLocator refOldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator refNewServicesLocator = refOwner.ServicesLocator;

            refOwner.OnServicesLocatorChanged(refOldServicesLocator, refNewServicesLocator);
        }

        /// <summary>
        /// Defaults to true, so every instance reports touch and mouse activity unless this is
        /// turned off.
        /// </summary>
        public static readonly DependencyProperty IsNotifyVisualActivityProperty = DependencyProperty.Register("IsNotifyVisualActivity", typeof(bool), typeof(IFWVisualControl<T>), new FrameworkPropertyMetadata(true));

        [System.ComponentModel.Category("IFWVisualControl Properties")]
        [System.ComponentModel.Description("Gets or sets the IsNotifyVisualActivity property. This dependency property indicates if this visual control raises an an ActivityNotified event of its view model when it is touched.")]
        public bool IsNotifyVisualActivity
        {
            get { return (bool)GetValue(IFWVisualControl<T>.IsNotifyVisualActivityProperty); }
            set { SetValue(IFWVisualControl<T>.IsNotifyVisualActivityProperty, value); }
        }

        /// <summary>
        /// Raised by OnViewControlChanged after every change, including a change to null.
        /// </summary>
        public event EventHandler ViewControlChanged;
        protected void RaiseViewControlChanged()
        {
            if (ViewControlChanged != null)
                ViewControlChanged(this, new EventArgs());
        }

        /// <summary>
        /// Defaults to false; each change reapplies the clipping and background rules in
        /// UpdateInternalStack.
        /// </summary>
        public static readonly DependencyProperty IsRequestingPlainRenderingProperty = DependencyProperty.Register("IsRequestingPlainRendering", typeof(bool), typeof(IFWVisualControl<T>), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(IFWVisualControl<T>.OnIsRequestingPlainRenderingChanged)));

        public bool IsRequestingPlainRendering
        {
            get { return (bool)GetValue(IFWVisualControl<T>.IsRequestingPlainRenderingProperty); }
            set { SetValue(IFWVisualControl<T>.IsRequestingPlainRenderingProperty, value); }
        }

        private static void OnIsRequestingPlainRenderingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWVisualControl<T> refOwner = (IFWVisualControl<T>)d;

            Boolean refOldValue = (Boolean)e.OldValue;
            Boolean refNewValue = refOwner.IsRequestingPlainRendering;

            refOwner.OnIsRequestingPlainRenderingChanged(refOldValue, refNewValue);
        }

        public event EventHandler IsRequestingPlainRenderingChanged;
        /// <summary>
        /// Not raised by the property change path in this class; it only fires when a derived class
        /// calls it.
        /// </summary>
        protected void RaiseIsRequestingPlainRenderingChanged()
        {
            if (IsRequestingPlainRenderingChanged != null)
                IsRequestingPlainRenderingChanged(this, new EventArgs());
        }

        /// <summary>
        /// Order here is the visual child index order, so an element registered later draws above
        /// earlier ones. An indicator added after the view control therefore covers it.
        /// </summary>
        protected List<FrameworkElement> m_refChildren = new List<FrameworkElement>();
        public List<FrameworkElement> Children
        {
            get
            {
                return m_refChildren;
            }
            // Swapping lists only calls HandleChildrenChanged, which is empty here. Visuals
            // already attached with AddVisualChild are not moved, so a replacement list has to
            // hold the same elements for the visual count to stay correct.
            set
            {
                List<FrameworkElement> refOldValue = m_refChildren;
                if (m_refChildren != value)
                {
                    m_refChildren = value;
                    HandleChildrenChanged(refOldValue, m_refChildren);
                }
            }
        }

        public IIFWLoadingIndicator InternalLoadingIndicator
        {
            get
            {
                return m_refInternalLoadingIndicator;
            }
            // The handler runs only when the reference actually changes. Assigning the same
            // indicator twice does not unregister or release it.
            set
            {
                IIFWLoadingIndicator refOldValue = m_refInternalLoadingIndicator;
                if (m_refInternalLoadingIndicator != value)
                {
                    m_refInternalLoadingIndicator = value;
                    HandleInternalLoadingIndicatorChanged(refOldValue, m_refInternalLoadingIndicator);
                }
            }
        }

        public IIFWErrorIndicator InternalErrorIndicator
        {
            get
            {
                return m_refInternalErrorIndicator;
            }
            // Same rule as the loading indicator: a real change unregisters and releases the old
            // indicator before the new one is added.
            set
            {
                IIFWErrorIndicator refOldValue = m_refInternalErrorIndicator;
                if (m_refInternalErrorIndicator != value)
                {
                    m_refInternalErrorIndicator = value;
                    HandleInternalErrorIndicatorChanged(refOldValue, m_refInternalErrorIndicator);
                }
            }
        }

        /// <summary>
        /// Null when the locator lacks the service. SwitchToLoadingState, SwitchToErrorState and
        /// SwitchToIdleState then do nothing, and replaced indicators are not handed back.
        /// </summary>
        protected IIFWVisualControlsFactory m_refVisualControlsFactory;
        /// <summary>
        /// Resolved from the locator when registered there; the old locator's instance is kept if
        /// the new locator has none.
        /// </summary>
        protected IIFWInvokationService m_refInvokationService;
        /// <summary>
        /// Set once in OnLoaded and never cleared; gates view control creation and state updates
        /// driven by model events.
        /// </summary>
        protected bool m_bIsLoaded = false;
        /// <summary>
        /// Holds the most recent fade started by a state switch.
        /// </summary>
        protected DoubleAnimation m_anmOpacityAnimation = null;

        /// <summary>
        /// Loaded is hooked here and unhooked by OnLoaded itself, so the load logic runs only on
        /// the first load.
        /// </summary>
        public IFWVisualControl()
            : base()
        {
            this.Loaded += new RoutedEventHandler(this.OnLoaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(this.OnIsVisibleChanged);
        }

        /// <summary>
        /// Assigning ServicesLocator fires OnServicesLocatorChanged, which resolves the factory
        /// before any state switch needs it.
        /// </summary>
        public IFWVisualControl(IIFWServicesLocator refServicesLocator)
            : this()
        {
            this.ServicesLocator = refServicesLocator;
        }

        /// <summary>
        /// The old model is torn down first: it is hidden, its events are unhooked, NestedView is
        /// cleared, and its back link is removed before its reference is dropped. The new model
        /// gains a reference before NestedView takes its View, which adds a second reference on the
        /// view. Before load, UpdateViewControl does nothing, so OnLoaded builds the view control
        /// later.
        /// </summary>
        protected virtual void OnViewModelChanged(IFWVisualVM oldViewModel, IFWVisualVM newViewModel)
        {
            if (oldViewModel != null)
            {
                oldViewModel.IsVisible = false;
                oldViewModel.ViewChanged -= OnViewModelViewChanged;
                oldViewModel.StateChanged -= OnViewModelStateChanged;
                oldViewModel.IsDropTargetChanged -= OnViewModelIsDropTargetChanged;
                // Clearing NestedView runs OnNestedViewChanged, which drops the effects handler
                // and the reference held on the old view.
                NestedView = null;
                oldViewModel.VisualControl = null;
                oldViewModel.RemoveReference();
            }

            if (newViewModel != null)
            {
                newViewModel.AddReference();
                NestedView = newViewModel.View;
                newViewModel.ViewChanged += OnViewModelViewChanged;
                newViewModel.StateChanged += OnViewModelStateChanged;
                newViewModel.IsDropTargetChanged += OnViewModelIsDropTargetChanged;
                newViewModel.VisualControl = this;
                // The model starts with the element's current visibility; OnIsVisibleChanged keeps
                // it in step afterwards.
                newViewModel.IsVisible = this.IsVisible;
            }

            UpdateViewControl();

            UpdateDropTargetBehavior();

            // UpdateStateChild does nothing until IsLoaded is true, so a call made before load has
            // no effect; OnLoaded calls it again.
            this.InvokeOnUIThread(UpdateStateChild, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Every view set here gains one reference and gives it back when replaced, keeping the
        /// counts balanced. Only containable views have an effects list, so only they are watched
        /// for effect changes.
        /// </summary>
        protected virtual void OnNestedViewChanged(IFWAbstractViewVM oldViewModel, IFWAbstractViewVM newViewModel)
        {
            if (oldViewModel != null)
            {
                if (oldViewModel is IFWAbstractContainableViewVM)
                {
                    (oldViewModel as IFWAbstractContainableViewVM).EffectsChanged -= new IFWPropertyChangedEventHandler<IFWEffectsCollection>(OnNestedViewEffectsChanged);
                }
                oldViewModel.RemoveReference();
            }
            if (newViewModel != null)
            {
                newViewModel.AddReference();
                if (newViewModel is IFWAbstractContainableViewVM)
                {
                    (newViewModel as IFWAbstractContainableViewVM).EffectsChanged += new IFWPropertyChangedEventHandler<IFWEffectsCollection>(OnNestedViewEffectsChanged);
                }
            }
        }

        /// <summary>
        /// Applies only when the view control is containable. Plain rendering or any non-empty
        /// effects list turns on clipping and forces a transparent background; otherwise both are
        /// turned off. For example, plain rendering false with a nested view carrying two effects
        /// gives ClipToBounds true, and an empty effects list gives false.
        /// </summary>
        private void UpdateInternalStack()
        {
            if (ViewControl != null && ViewControl is IIFWContainableViewControl)
            {
                // store view control as a containable one
                IIFWContainableViewControl refContainableViewControl = ViewControl as IIFWContainableViewControl;

                // check if effects are applied on the nested view
                bool bAreEffectsDefined = NestedView != null
                    && NestedView is IFWAbstractContainableViewVM
                    && (NestedView as IFWAbstractContainableViewVM).Effects != null
                    && (NestedView as IFWAbstractContainableViewVM).Effects.Count() != 0;

                if (IsRequestingPlainRendering)
                {
                    ClipToBounds = true;
                    refContainableViewControl.ForceTransparentBackground = true;
                }
                else if (bAreEffectsDefined)
                {
                    ClipToBounds = true;
                    refContainableViewControl.ForceTransparentBackground = true;
                }
                else
                {
                    ClipToBounds = false;
                    refContainableViewControl.ForceTransparentBackground = false;
                }
            }
        }

        /// <summary>
        /// The same locator assigned twice returns early. Leaving an old locator clears only the
        /// factory. Each service is resolved only if the new locator registers it. The state update
        /// runs directly here, not through the UI thread helper.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            if (oldServicesLocator == newServicesLocator)
                return;

            if (oldServicesLocator != null)
            {
                m_refVisualControlsFactory = null;
            }

            if (newServicesLocator != null)
            {
                if (newServicesLocator.HasService<IIFWVisualControlsFactory>())
                {
                    m_refVisualControlsFactory = newServicesLocator.Resolve<IIFWVisualControlsFactory>();
                }

                if (newServicesLocator.HasService<IIFWInvokationService>())
                {
                    m_refInvokationService = newServicesLocator.Resolve<IIFWInvokationService>();
                }
            }

            UpdateStateChild();
        }

        /// <summary>
        /// Both values are ignored; the rules are recomputed from the current property values.
        /// </summary>
        protected virtual void OnIsRequestingPlainRenderingChanged(Boolean oldIsRequestingPlainRendering, Boolean newIsRequestingPlainRendering)
        {
            this.UpdateInternalStack();
        }

        /// <summary>
        /// Each indicator and the view control is measured against the full available size, and the
        /// desired size is the largest width and height among them, clipped to the available size.
        /// For example, with 300 by infinity available, an error indicator of 120 by 40 and a view
        /// control of 200 by 80, the result is 200 by 80. Children that are not FrameworkElements
        /// are skipped.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Size refDesiredSize = new Size(0, 0);
            try
            {
                // Measure child elements
                if (InternalErrorIndicator != null)
                {
                    FrameworkElement refFrameworkElement = InternalErrorIndicator as FrameworkElement;
                    if (refFrameworkElement != null)
                    {
                        refFrameworkElement.Measure(availableSize);
                        refDesiredSize.Width = refFrameworkElement.DesiredSize.Width;
                        refDesiredSize.Height = refFrameworkElement.DesiredSize.Height;
                    }
                }

                if (InternalLoadingIndicator != null)
                {
                    FrameworkElement refFrameworkElement = InternalLoadingIndicator as FrameworkElement;
                    if (refFrameworkElement != null)
                    {
                        refFrameworkElement.Measure(availableSize);
                        refDesiredSize.Width = Math.Max(refDesiredSize.Width, refFrameworkElement.DesiredSize.Width);
                        refDesiredSize.Height = Math.Max(refDesiredSize.Height, refFrameworkElement.DesiredSize.Height);
                    }
                }

                if (ViewControl != null)
                {
                    FrameworkElement refFrameworkElement = ViewControl as FrameworkElement;
                    if (refFrameworkElement != null)
                    {
                        refFrameworkElement.Measure(availableSize);
                        refDesiredSize.Width = Math.Max(refDesiredSize.Width, refFrameworkElement.DesiredSize.Width);
                        refDesiredSize.Height = Math.Max(refDesiredSize.Height, refFrameworkElement.DesiredSize.Height);
                    }
                }

                refDesiredSize.Width = Math.Min(refDesiredSize.Width, availableSize.Width);
                refDesiredSize.Height = Math.Min(refDesiredSize.Height, availableSize.Height);

                // If a dimension is still infinite, the element's current rendered size is
                // reported in its place.
                if (refDesiredSize.Width == Double.PositiveInfinity)
                {
                    refDesiredSize.Width = this.ActualWidth;
                }

                if (refDesiredSize.Height == Double.PositiveInfinity)
                {
                    refDesiredSize.Height = this.ActualHeight;
                }
            }
            catch (Exception)
            {
            }

            // Return the final size.
            return refDesiredSize;
        }

        // Override the default Arrange method.
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The view control and both indicators are stacked in the same rectangle at the
            // origin, each filling finalSize, so the indicators lie over the view. Exceptions are
            // swallowed, and the element always claims the full final size.
            try
            {
                if (ViewControl != null)
                {
                    (ViewControl as FrameworkElement).Arrange(new Rect(new Point(0, 0), finalSize));
                }

                if (InternalLoadingIndicator != null)
                {
                    (InternalLoadingIndicator as FrameworkElement).Arrange(new Rect(new Point(0, 0), finalSize));
                }

                if (InternalErrorIndicator != null)
                {
                    (InternalErrorIndicator as FrameworkElement).Arrange(new Rect(new Point(0, 0), finalSize));
                }
            }
            catch (Exception)
            {
            }

            return finalSize;
        }

        /// <summary>
        /// Both this count and GetVisualChild read the Children list, so the list must match the
        /// attached visuals.
        /// </summary>
        protected override int VisualChildrenCount { get { return Children.Count; } }

        /// <summary>
        /// An index past the end returns null instead of throwing.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            if (Children != null && index < Children.Count)
            {
                return Children[index];
            }

            return null;
        }

        /// <summary>
        /// Base handling runs first, then every touch down counts as activity.
        /// </summary>
        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);
            NotityVisualActivity();
        }

        protected override void OnPreviewTouchMove(TouchEventArgs e)
        {
            base.OnPreviewTouchMove(e);
            NotityVisualActivity();
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);
            NotityVisualActivity();
        }

        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            NotityVisualActivity();
        }

        /// <summary>
        /// A move counts only while the left button is held, so hovering does not report activity.
        /// </summary>
        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                NotityVisualActivity();
            }
        }

        protected override void OnPreviewMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            NotityVisualActivity();
        }

        /// <summary>
        /// The handler unhooks itself, so a later reload does not repeat this work. Visibility is
        /// pushed to the model, and m_bIsLoaded is set before UpdateViewControl, which skips its
        /// work while that flag is false. This builds the view control that earlier ViewModel
        /// changes deferred.
        /// </summary>
        protected void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Loaded -= this.OnLoaded;

            if (ViewModel != null)
            {
                ViewModel.IsVisible = this.IsVisible;
            }
            m_bIsLoaded = true;

            UpdateViewControl();
            UpdateStateChild();
        }

        /// <summary>
        /// Only mirrors visibility into the model; with no model set, the change is ignored.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.IsVisible = this.IsVisible;
            }
        }

        /// <summary>
        /// Before load the change is dropped, because OnLoaded applies the current state itself.
        /// </summary>
        protected void OnViewModelStateChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractStateVM> args)
        {
            if (m_bIsLoaded)
            {
                this.InvokeOnUIThread(UpdateStateChild, DispatcherPriority.Normal);
            }
        }

        protected void OnViewModelIsDropTargetChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateDropTargetBehavior();
        }

        /// <summary>
        /// NestedView always follows the model's new view. The view control is rebuilt only after
        /// load, otherwise OnLoaded builds it.
        /// </summary>
        protected void OnViewModelViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
        {
            NestedView = args.NewValue;

            if (m_bIsLoaded)
            {
                UpdateViewControl();
            }
        }

        protected void OnNestedViewEffectsChanged(object sender, IFWPropertyChangedEventArgs<IFWEffectsCollection> args)
        {
            this.UpdateInternalStack();
        }

        public IIFWViewControl GetViewControl()
        {
            return ViewControl;
        }

        protected virtual void HandleChildrenChanged(List<FrameworkElement> refOldValue, List<FrameworkElement> refNewValue)
        {
        }

        /// <summary>
        /// The old control is removed from the trees, returned to the view-controls library and
        /// disposed. Resolving the library requires ServicesLocator to be set whenever an old
        /// control exists. The new control is registered and then gets the current clipping rules.
        /// The event fires in every case, including clearing to null.
        /// </summary>
        protected virtual void OnViewControlChanged(IIFWViewControl refOldValue, IIFWViewControl refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterChild(refOldValue as FrameworkElement);
                this.ServicesLocator.Resolve<IIFWViewControlsLibrary>().ReleaseViewControl(refOldValue);
                refOldValue.Dispose();
            }
            if (refNewValue != null)
            {
                RegisterChild(refNewValue as FrameworkElement);
                this.UpdateInternalStack();
            }

            RaiseViewControlChanged();
        }

        /// <summary>
        /// A new indicator is registered with HasProgress false. The old one goes back to the
        /// factory only when a factory was resolved.
        /// </summary>
        protected virtual void HandleInternalLoadingIndicatorChanged(IIFWLoadingIndicator refOldValue, IIFWLoadingIndicator refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterChild(refOldValue as FrameworkElement);
                if (m_refVisualControlsFactory != null)
                {
                    m_refVisualControlsFactory.ReleaseLoadingIndicator(refOldValue);
                }
            }
            if (refNewValue != null)
            {
                refNewValue.HasProgress = false;
                RegisterChild(refNewValue as FrameworkElement);
            }
        }

        /// <summary>
        /// Mirrors the loading indicator handling, with no property reset on the new indicator.
        /// </summary>
        protected virtual void HandleInternalErrorIndicatorChanged(IIFWErrorIndicator refOldValue, IIFWErrorIndicator refNewValue)
        {
            if (refOldValue != null)
            {
                UnregisterChild(refOldValue as FrameworkElement);
                if (m_refVisualControlsFactory != null)
                {
                    m_refVisualControlsFactory.ReleaseErrorIndicator(refOldValue);
                }
            }

            if (refNewValue != null)
            {
                RegisterChild(refNewValue as FrameworkElement);
            }
        }

        /// <summary>
        /// The argument must be a non-null FrameworkElement, since its properties are set first.
        /// Auto size and stretch alignment let ArrangeOverride's full rectangle decide its bounds.
        /// It is added to the list, the visual tree and the logical tree, then layout and rendering
        /// are invalidated.
        /// </summary>
        protected void RegisterChild(FrameworkElement refFrameworkElement)
        {
            refFrameworkElement.Width = Double.NaN;
            refFrameworkElement.Height = Double.NaN;
            refFrameworkElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            refFrameworkElement.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;

            this.Children.Add(refFrameworkElement);
            this.AddVisualChild(refFrameworkElement);
            this.AddLogicalChild(refFrameworkElement);
            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Reverses RegisterChild in the same order and forces a new layout pass.
        /// </summary>
        protected void UnregisterChild(FrameworkElement refFrameworkElement)
        {
            this.Children.Remove(refFrameworkElement);
            this.RemoveVisualChild(refFrameworkElement);
            this.RemoveLogicalChild(refFrameworkElement);
            this.InvalidateMeasure();
            this.InvalidateArrange();
            this.InvalidateVisual();
        }

        /// <summary>
        /// Reports the activity as coming from the Visual part type; it is skipped when
        /// notification is off or no model is set.
        /// </summary>
        protected virtual void NotityVisualActivity()
        {
            if (IsNotifyVisualActivity && ViewModel != null)
            {
                ViewModel.RaiseActivityNotified(IFWCompositePartTypes.Visual);
            }
        }

        /// <summary>
        /// Checks the framework's IsLoaded rather than m_bIsLoaded. Nominal, loading, uninitialized
        /// and error states each map to a switch, and a null model is treated as idle. Any other
        /// state type leaves the current presentation as it is.
        /// </summary>
        protected virtual void UpdateStateChild()
        {
            if (this.IsLoaded)
            {
                if (ViewModel != null)
                {
                    if (ViewModel.State is IFWNominalStateVM)
                    {
                        SwitchToNominalState();
                    }
                    else if (ViewModel.State is IFWLoadingStateVM)
                    {
                        SwitchToLoadingState();
                    }
                    else if (ViewModel.State is IFWUninitializedStateVM)
                    {
                        SwitchToIdleState();
                    }
                    else if (ViewModel.State is IFWErrorStateVM)
                    {
                        SwitchToErrorState((ViewModel.State as IFWErrorStateVM).ErrorMessage);
                    }
                }
                else
                {
                    SwitchToIdleState();
                }
            }
        }

        /// <summary>
        /// Gated on the services locator, not the factory, so it runs even without a factory. Both
        /// indicators are cleared, and each goes back to the factory if one exists.
        /// </summary>
        private void SwitchToNominalState()
        {
            if (this.ServicesLocator != null)
            {
                InternalLoadingIndicator = null;
                InternalErrorIndicator = null;

                if (ViewControl != null)
                {
                    // Fades opacity to 1 over 200 ms. Compose handoff starts from the current
                    // animated value, so an interrupted fade-out reverses smoothly.
                    m_anmOpacityAnimation = new DoubleAnimation(1D, new Duration(TimeSpan.FromMilliseconds(200.0D)));
                    FrameworkElement refElement = ViewControl as FrameworkElement;
                    if (refElement != null)
                    {
                        refElement.BeginAnimation(OpacityProperty, m_anmOpacityAnimation, HandoffBehavior.Compose);
                        refElement.IsHitTestVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Any error indicator is cleared, and an existing loading indicator is reused rather than
        /// requested again.
        /// </summary>
        private void SwitchToLoadingState()
        {
            if (m_refVisualControlsFactory != null)
            {
                InternalErrorIndicator = null;
                if (InternalLoadingIndicator == null)
                    InternalLoadingIndicator = m_refVisualControlsFactory.RequestLoadingIndicator();

                if (ViewControl != null)
                {
                    // The view fades to 0 over 200 ms, but hit testing is turned off immediately
                    // so the fading view takes no input.
                    m_anmOpacityAnimation = new DoubleAnimation(0D, new Duration(TimeSpan.FromMilliseconds(200.0D)));
                    FrameworkElement refElement = ViewControl as FrameworkElement;
                    if (refElement != null)
                    {
                        refElement.BeginAnimation(OpacityProperty, m_anmOpacityAnimation, HandoffBehavior.Compose);
                        refElement.IsHitTestVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The message is written even to a reused indicator, so it always shows the latest error.
        /// The factory may return null, hence the second check.
        /// </summary>
        private void SwitchToErrorState(string strErrorMessage)
        {
            if (m_refVisualControlsFactory != null)
            {
                InternalLoadingIndicator = null;

                if (InternalErrorIndicator == null)
                    InternalErrorIndicator = m_refVisualControlsFactory.RequestErrorIndicator();

                if (InternalErrorIndicator != null)
                {
                    InternalErrorIndicator.ErrorMessage = strErrorMessage;
                }

                if (ViewControl != null)
                {
                    m_anmOpacityAnimation = new DoubleAnimation(0D, new Duration(TimeSpan.FromMilliseconds(200.0D)));
                    FrameworkElement refElement = ViewControl as FrameworkElement;
                    if (refElement != null)
                    {
                        refElement.BeginAnimation(OpacityProperty, m_anmOpacityAnimation, HandoffBehavior.Compose);
                        refElement.IsHitTestVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Passing null to BeginAnimation removes any running fade. Without that, the animated
        /// value would override the local Opacity of 0, so this hides the view at once instead of
        /// fading it.
        /// </summary>
        private void SwitchToIdleState()
        {
            if (m_refVisualControlsFactory != null)
            {
                InternalLoadingIndicator = null;
                InternalErrorIndicator = null;

                if (ViewControl != null)
                {
                    FrameworkElement refElement = ViewControl as FrameworkElement;
                    if (refElement != null)
                    {
                        refElement.BeginAnimation(OpacityProperty, null);
                        refElement.Opacity = 0D;
                        refElement.IsHitTestVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// After load, a view control is rebuilt only when none exists or its Interface no longer
        /// matches the model's View. Clearing it first disposes the old control before the new one
        /// is created. A missing model or view clears the control.
        /// </summary>
        private void UpdateViewControl()
        {
            if (m_bIsLoaded)
            {
                if (ViewModel != null && ViewModel.View != null)
                {
                    if (ViewControl == null || ViewControl.Interface != ViewModel.View)
                    {
                        ViewControl = null;
                        ViewControl = this.ServicesLocator.Resolve<IIFWViewControlsLibrary>().CreateViewControl(ViewModel.View, "WPF 2D");
                    }
                }
                else
                {
                    ViewControl = null;
                }
            }
        }

        /// <summary>
        /// Keeps at most one IFWSurfaceDropBehavior attached: one is added when the model is a drop
        /// target and none exists, and it is removed otherwise. Repeat calls with the same flag
        /// change nothing.
        /// </summary>
        protected virtual void UpdateDropTargetBehavior()
        {
            bool refNewValue = false;
            if (ViewModel != null)
            {
                refNewValue = ViewModel.IsDropTarget;
            }

            IFWSurfaceDropBehavior refDropTargetBehavior = null;
            BehaviorCollection refBehaviors = Interaction.GetBehaviors(this);
            if(refBehaviors != null)
            {
                refDropTargetBehavior = refBehaviors.OfType<IFWSurfaceDropBehavior>().FirstOrDefault();
            }

            if (refNewValue)
            {
                if (refDropTargetBehavior == null)
                {
                    // The drag enter and leave commands route back to OnDragEnter and OnDragLeave
                    // on this control.
                    refDropTargetBehavior = new IFWSurfaceDropBehavior();
                    refDropTargetBehavior.DragEnterCommand = new IFWDelegateCommand(OnDragEnter);
                    refDropTargetBehavior.DragLeaveCommand = new IFWDelegateCommand(OnDragLeave);
                    Interaction.GetBehaviors(this).Add(refDropTargetBehavior);
                }
            }
            else
            {
                if (refDropTargetBehavior != null)
                {
                    Interaction.GetBehaviors(this).Remove(refDropTargetBehavior);
                }
            }
        }

        /// <summary>
        /// From the drag cursor's source, the handler finds an IFWVisualHostControl descendant and
        /// then its composite's Container part. If that part is draggable, it is told this
        /// control's model was entered. A break anywhere in that chain means nothing happens.
        /// </summary>
        protected virtual void OnDragEnter(object param)
        {
            if (param is SurfaceDragDropEventArgs)
            {
                SurfaceDragDropEventArgs refSurfaceParams = param as SurfaceDragDropEventArgs;
                if (refSurfaceParams.Cursor != null)
                {
                    if (refSurfaceParams.Cursor.DragSource != null)
                    {
                        IFWVisualHostControl refVisualControl = refSurfaceParams.Cursor.DragSource.FindDescendants<IFWVisualHostControl>();
                        if (refVisualControl != null
                            && refVisualControl.Visual != null)
                        {
                            IIFWDraggableContainer refDraggableContainerSource = refVisualControl.Visual.GetPart(IFWCompositePartTypes.Container) as IIFWDraggableContainer;
                            if (refDraggableContainerSource != null)
                            {
                                refDraggableContainerSource.RaiseDragEnter(this.ViewModel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the same chain as OnDragEnter and reports a leave with this control's model.
        /// </summary>
        protected virtual void OnDragLeave(object param)
        {
            if (param is SurfaceDragDropEventArgs)
            {
                SurfaceDragDropEventArgs refSurfaceParams = param as SurfaceDragDropEventArgs;
                if (refSurfaceParams.Cursor != null)
                {
                    if (refSurfaceParams.Cursor.DragSource != null)
                    {
                        IFWVisualHostControl refVisualControl = refSurfaceParams.Cursor.DragSource.FindDescendants<IFWVisualHostControl>();
                        if (refVisualControl != null
                            && refVisualControl.Visual != null)
                        {
                            IIFWDraggableContainer refDraggableContainerSource = refVisualControl.Visual.GetPart(IFWCompositePartTypes.Container) as IIFWDraggableContainer;
                            if (refDraggableContainerSource != null)
                            {
                                refDraggableContainerSource.RaiseDragLeave(this.ViewModel);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Visibility is unhooked first, so later changes stop reaching the model. Going idle
        /// releases the indicators when a factory exists. Clearing ViewControl disposes the
        /// control, and clearing ViewModel detaches the model and drops its reference.
        /// </summary>
        public virtual void Dispose()
        {
            this.IsVisibleChanged -= this.OnIsVisibleChanged;
            SwitchToIdleState();
            this.ViewControl = null;
            this.ViewModel = null;
        }
    }
}
