/*
 * Hosts the rendered view of a view model inside a templated control and shows the view model's
 * state as a visual state. Four things lead to UpdateVisualStates and UpdateViewControl: setting
 * ViewModel or ServicesLocator, applying the template, and the view model raising StateChanged or
 * ViewChanged. Those methods do real work only once the template parts and a services locator
 * exist. While a view model is attached, the control holds one reference on it and registers
 * itself as its VisualControl, and both are released when the view model is replaced or on
 * Dispose. Pointer presses and releases inside the control are reported to the view model as
 * activity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SellaNex.Assets.Composites;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Controls;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Services;
using SellaNex.Assets.Common;
using SellaNex.Assets.States;
using SellaNex.Presentation.PlugIns;
using SellaNex.Styles.Strato;
using System.ComponentModel;
using SellaNex.Helpers;
using System.Windows.Input;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// Represents a View element which manages state and visual renderers. This is the 'Glue' code between Domain/Assets, i.e. the ViewModel, and it's Representations.
    /// The graphical control may display in more than one way, depending on the current IsRequestingPlainRendering flag and state.
    /// </summary>
    [TemplatePart(Name = "PART_ViewControlHost", Type=typeof(ContentControl))]
    [TemplatePart(Name = "PART_LoadingIndicator", Type = typeof(IFWStratoLoadingIndicator))]
    [TemplateVisualState(Name = "StateUninitialized", GroupName = "StatesGroup")]
    [TemplateVisualState(Name = "StateLoading", GroupName = "StatesGroup")]
    [TemplateVisualState(Name = "StateNominal", GroupName = "StatesGroup")]
    [TemplateVisualState(Name = "StateError", GroupName = "StatesGroup")]
    public class VisualControl<T> : Control, IIFWVisualControl, IDisposable, IIFWServicesClient
        where T : IFWVisualVM
    {
        /// <summary>
        /// Leaves ViewModel and ServicesLocator null, so nothing is rendered until both are set and
        /// the template supplies PART_ViewControlHost.
        /// </summary>
        public VisualControl()
            : base()
        {
        }

        public VisualControl(IIFWServicesLocator refServicesLocator)
            : this()
        {
            // Assigning the locator runs OnServicesLocatorChanged at once; with no template
            // applied yet only UpdateVisualStates has an effect, and it requests "StateIncomplete"
            // because ViewModel is still null.
            ServicesLocator = refServicesLocator;
        }
        
        #region Dependency Properties

        /// <summary>
        /// Gets or sets the ViewModel property. This dependency property 
        /// indicates the viewmodel being displayed by this component. This is the visual component, representing the 'Glue' between Domain component, Asset views and renderers.
        /// </summary>
        [Description("Gets or sets the ViewModel property. This dependency property indicates the viewmodel being displayed by this component. This is the visual component, representing the 'Glue' between Domain component, Asset views and renderers.")]
        [Category("ViewModel Properties")]
        public IFWVisualVM ViewModel
        {
            get { return (IFWVisualVM)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(IFWVisualVM), typeof(VisualControl<T>),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(VisualControl<T>.OnViewModelChanged), new CoerceValueCallback(VisualControl<T>.CoerceViewModel)));
        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VisualControl<T> target = (VisualControl<T>)d;

            IFWVisualVM oldViewModel = (IFWVisualVM)e.OldValue;
            // Reads the property rather than e.NewValue, so the handler sees the value after
            // CoerceViewModel has run.
            IFWVisualVM newViewModel = target.ViewModel;
            target.OnViewModelChanged(oldViewModel, newViewModel);
        }
        /// <summary>
        /// Accepts null or an instance of T; any other value, even another IFWVisualVM, is turned
        /// back into the current ViewModel, so the property keeps its value and no change callback
        /// follows. Example: with T a derived view model type, assigning a plain IFWVisualVM keeps
        /// the previous view model in place.
        /// </summary>
        protected static object CoerceViewModel(DependencyObject d, object value)
        {
            VisualControl<T> target = (VisualControl<T>)d;
            T newViewModel = value is T ? (T)value : default(T);
            if (value == null || value is T)
            {
                return newViewModel;
            }
            else
            {
                //'Value' is 'TransitioningContentControl.DefaultTransitionState'
                return target.ViewModel;
            }
        }

        /// <summary>
        /// Gets or sets the ServicesLocator property. This dependency property indicates the services locator being used by this component.
        /// </summary>
        [Description("Gets or sets the ServicesLocator property. This dependency property indicates the services locator being used by this component.")]
        [Category("VisualControl Properties")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(VisualControl<T>),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(VisualControl<T>.OnServicesLocatorChanged)));
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VisualControl<T> target = (VisualControl<T>)d;

            IIFWServicesLocator oldServicesLocator = (IIFWServicesLocator)e.OldValue;
            IIFWServicesLocator newServicesLocator = target.ServicesLocator;
            target.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Gets or sets the IsNotifyVisualActivity property. This dependency property 
        /// indicates if this visual control raises an an ActivityNotified event of its view model when it is touched.
        /// </summary>
        [Description("Gets or sets the IsNotifyVisualActivity property. This dependency property indicates if this visual control raises an an ActivityNotified event of its view model when it is touched.")]
        [Category("VisualControl Properties")]
        public bool IsNotifyVisualActivity
        {
            get { return (bool)GetValue(IsNotifyVisualActivityProperty); }
            set { SetValue(IsNotifyVisualActivityProperty, value); }
        }
        /// <summary>
        /// Defaults to true, so activity notifications are sent unless a consumer turns them off.
        /// </summary>
        public static readonly DependencyProperty IsNotifyVisualActivityProperty =
            DependencyProperty.Register("IsNotifyVisualActivity", typeof(bool), typeof(VisualControl<T>),
            // Default value        
            new FrameworkPropertyMetadata(true));
        
        /// <summary>
        /// In this class a change of this flag only raises IsRequestingPlainRenderingChanged; the
        /// control does not re-render by itself in response.
        /// </summary>
        public bool IsRequestingPlainRendering
        {
            get { return (bool) GetValue(IsRequestingPlainRenderingProperty); }
            set { SetValue(IsRequestingPlainRenderingProperty, value); }
        }
        public static readonly DependencyProperty IsRequestingPlainRenderingProperty =
            DependencyProperty.Register("IsRequestingPlainRendering", typeof(bool), typeof(VisualControl<T>),
                // Default value        
                new FrameworkPropertyMetadata(false, new PropertyChangedCallback(VisualControl<T>.OnIsRequestingPlainRenderingChanged)));
        private static void OnIsRequestingPlainRenderingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VisualControl<T> target = (VisualControl<T>)d;

            bool oldIsRequestingPlainRendering = (bool) e.OldValue;
            bool newIsRequestingPlainRendering = target.IsRequestingPlainRendering;
            target.OnIsRequestingPlainRenderingChanged(oldIsRequestingPlainRendering, newIsRequestingPlainRendering);
        }

        #endregion
        
        #region IIFWVisualControl and common members

        /// <summary>
        /// IFWVisualControl.ViewControl interface property implementation
        /// </summary>
        public IIFWViewControl ViewControl
        {
            get { return null; }
        }

        /// <summary>
        /// IIFWVisualControl.ViewControlChanged interface event implementation
        /// </summary>
        public event EventHandler ViewControlChanged;
        protected void RaiseViewControlChanged()
        {
            if (ViewControlChanged != null)
            {
                // Raise event
                ViewControlChanged(this, new EventArgs());
            }
        }

        public event EventHandler IsRequestingPlainRenderingChanged;
        protected void RaiseIsRequestingPlainRenderingChanged()
        {
            if (IsRequestingPlainRenderingChanged != null)
            {
                // Raise event
                IsRequestingPlainRenderingChanged(this, new EventArgs());
            }
        }
        #endregion

        #region Member fields
        /// <summary>
        /// Template parts stay null until OnApplyTemplate finds them; the methods that use them
        /// skip while they are null, and OnApplyTemplate later replays the current values onto
        /// them.
        /// </summary>
        protected ContentControl m_refPART_ViewControlHost = null;
        protected IFWStratoLoadingIndicator m_refPART_LoadingIndicator = null;
        #endregion
        #region Public methods

        /// <summary>
        /// Detaches the old view model before attaching the new one, so events from a replaced view
        /// model no longer reach this control. AddReference and RemoveReference pair up per
        /// assignment: each view model set here gains one reference and loses it when replaced,
        /// including when Dispose sets ViewModel to null.
        /// </summary>
        protected virtual void OnViewModelChanged(IFWVisualVM oldViewModel, IFWVisualVM newViewModel)
        {
            if (oldViewModel != null)
            {
                oldViewModel.ViewChanged -= OnViewModelViewChanged;
                oldViewModel.StateChanged -= OnViewModelStateChanged;
                oldViewModel.VisualControl = null;
                oldViewModel.RemoveReference();
            }

            if (newViewModel != null)
            {
                newViewModel.AddReference();
                newViewModel.ViewChanged += OnViewModelViewChanged;
                newViewModel.StateChanged += OnViewModelStateChanged;
                newViewModel.VisualControl = this;
            }

            // The refresh also runs when the new view model is null; with host and locator
            // present, this clears the hosted view, and the visual state becomes
            // "StateIncomplete".
            UpdateVisualStates();
            UpdateViewControl();
        }

        /// <summary>
        /// A new locator can change which view-controls library is resolved, so the hosted view is
        /// rebuilt. The loading indicator receives the same locator, even when it is null.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator, IIFWServicesLocator newServicesLocator)
        {
            UpdateVisualStates();
            UpdateViewControl();
            UpdateLoadingIndicator();
        }

        protected virtual void OnIsRequestingPlainRenderingChanged(bool oldIsRequestingPlainRendering, bool newIsRequestingPlainRendering)
        {
            RaiseIsRequestingPlainRenderingChanged();
        }
        #endregion
        #region Member methods

        /// <summary>
        /// Dynamically add 2D ViewControl object (hosted in a ContentControl) to leaf xaml defined in the Tamplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A re-applied template replaces the parts, so the view control in the old host is
            // disposed and the old loading indicator's locator is cleared before the new parts are
            // looked up.
            if (m_refPART_ViewControlHost != null)
            {
                CleanUpViewControl();
                m_refPART_ViewControlHost = null;
            }
            if (m_refPART_LoadingIndicator != null)
            {
                m_refPART_LoadingIndicator.ServicesLocator = null;
                m_refPART_LoadingIndicator = null;
            }

            // The as cast yields null when a part is missing or of another type, and the updates
            // then skip that part.
            m_refPART_ViewControlHost = GetTemplateChild("PART_ViewControlHost") as ContentControl;
            m_refPART_LoadingIndicator = GetTemplateChild("PART_LoadingIndicator") as IFWStratoLoadingIndicator;

            // Replays the current locator, view model state and view onto the new parts, covering
            // values set before the template existed.
            UpdateLoadingIndicator();
            UpdateVisualStates();
            UpdateViewControl();
        }

        /// <summary>
        /// Preview events tunnel to this control before its children, so presses on a child that
        /// handles them still count as activity. Down and up each notify, so one click or tap sends
        /// two notifications.
        /// </summary>
        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            base.OnPreviewTouchDown(e);
            NotityVisualActivity();
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            base.OnPreviewTouchUp(e);
            NotityVisualActivity();
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            NotityVisualActivity();
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            NotityVisualActivity();
        }

        #region EventHandlers
        /// <summary>
        /// A state change from the view model only updates the visual state, and a view change only
        /// rebuilds the hosted view.
        /// </summary>
        protected void OnViewModelStateChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractStateVM> args)
        {
            UpdateVisualStates();
        }
        protected void OnViewModelViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractViewVM> args)
        {
            UpdateViewControl();
        }
        #endregion
        #region Helper methods
        /// <summary>
        /// Always reports IFWCompositePartTypes.Background as the touched part; nothing is sent
        /// when the flag is off or no view model is attached.
        /// </summary>
        protected virtual void NotityVisualActivity()
        {
            if (IsNotifyVisualActivity && (ViewModel != null))
            {
                ViewModel.RaiseActivityNotified(IFWCompositePartTypes.Background);
            }
        }
        /// <summary>
        /// Needs both the host part and a locator. The old view is disposed even when the view
        /// model or its View is null, and the host's content is cleared.
        /// </summary>
        protected virtual void UpdateViewControl()
        {
            if (m_refPART_ViewControlHost != null && ServicesLocator != null)
            {
                CleanUpViewControl();
                if (ViewModel != null)
                {
                    if (ViewModel.View != null)
                    {
                        // The library is resolved from the locator on every call, and the "WPF 2D"
                        // key selects which kind of view control it creates for the view model's
                        // View, so each View change builds a new control.
                        IIFWViewControl refViewControl = ServicesLocator.Resolve<IIFWViewControlsLibrary>().CreateViewControl(ViewModel.View, "WPF 2D");
                        m_refPART_ViewControlHost.Content = refViewControl;
                    }
                }
            }
        }   
        protected void CleanUpViewControl()
        {
            if (m_refPART_ViewControlHost != null && m_refPART_ViewControlHost.Content != null)
            {
                // Content that is not an IIFWViewControl is removed from the host without being
                // disposed.
                IIFWViewControl previousViewControl = (m_refPART_ViewControlHost.Content as IIFWViewControl);
                if (previousViewControl != null)
                {
                    previousViewControl.Dispose();
                }
                m_refPART_ViewControlHost.Content = null;
            }
        }
        
        /// <summary>
        /// Update visual states. Subclasses may override this method to update / provide more visual states.
        /// </summary>
        protected virtual void UpdateVisualStates()
        {
            // States are tested in the order nominal, loading, uninitialized, error. A state that
            // matches none of them leaves the current visual state as it was, and each GoToState
            // call uses transitions.
            if (ViewModel != null)
            {
                if (ViewModel.State is IFWNominalStateVM)
                {
                    VisualStateManager.GoToState(this, "StateNominal", true);
                }
                else if (ViewModel.State is IFWLoadingStateVM)
                {
                    VisualStateManager.GoToState(this, "StateLoading", true);
                }
                else if (ViewModel.State is IFWUninitializedStateVM)
                {
                    VisualStateManager.GoToState(this, "StateUninitialized", true);
                }
                else if (ViewModel.State is IFWErrorStateVM)
                {
                    VisualStateManager.GoToState(this, "StateError", true);
                }
            }
            else
            {
                // "StateIncomplete" is requested whenever no view model is attached, for example
                // right after construction.
                VisualStateManager.GoToState(this, "StateIncomplete", true);
            }
        }

        protected void UpdateLoadingIndicator()
        {
            if (m_refPART_LoadingIndicator != null)
            {
                // Passes the locator as it is, so a null locator is forwarded too.
                m_refPART_LoadingIndicator.ServicesLocator = ServicesLocator;
            }
        }
        #endregion

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Disposes the hosted view, drops the host reference and sets ViewModel to null. Through
        /// OnViewModelChanged, that unhooks the events, clears the view model's VisualControl and
        /// releases its reference. With the host gone, UpdateViewControl does nothing until
        /// OnApplyTemplate runs again.
        /// </summary>
        public virtual void Dispose()
        {
            CleanUpViewControl();

            m_refPART_ViewControlHost = null;
            ViewModel = null;
        }
        #endregion
    }
}
