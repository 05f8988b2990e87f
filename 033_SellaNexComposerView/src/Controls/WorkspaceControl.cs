namespace SellaNex.Composer.View.Controls
{
    #region Usings

    using System;
    using System.Windows;
    using Common.States;
    using Common.Workspace;
    using Common.Workspace.States;
    using MVVM.ViewModel;
    using ServicesLocator.Interfaces;

    #endregion

    /// <summary>
    /// Exposes the layout manager's current state as two read-only flags for styles and bindings.
    /// </summary>
    public class WorkspaceControl : System.Windows.Controls.Control, IIFWServicesClient
    {
        #region Fields

        #region Dependency properties

        /// <summary>
        /// DependencyProperty <c>ServicesLocatorProperty</c> metadata.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof (IIFWServicesLocator), typeof (WorkspaceControl),
                new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// DependencyProperty <c>ManagerProperty</c> metadata.
        /// </summary>
        public static readonly DependencyProperty ManagerProperty =
            DependencyProperty.Register("Manager", typeof (WorkspaceLayoutManager), typeof (WorkspaceControl),
                new FrameworkPropertyMetadata(null, OnManagerChanged));

        /// <summary>
        /// Read-only through the key, so only this class and subclasses can change it; defaults to
        /// idle.
        /// </summary>
        private static readonly DependencyPropertyKey IsIdlePropertyKey =
            DependencyProperty.RegisterReadOnly("IsIdle", typeof (bool), typeof (WorkspaceControl),
                new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty IsIdleProperty = IsIdlePropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey IsActivePropertyKey =
            DependencyProperty.RegisterReadOnly("IsActive", typeof (bool), typeof (WorkspaceControl),
                new FrameworkPropertyMetadata(false, OnIsActiveChanged));

        public static readonly DependencyProperty IsActiveProperty = IsActivePropertyKey.DependencyProperty;

        #endregion

        #endregion

        #region Methods

        #region ServicesLocator

        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator) GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Occurs just before the <c>ServicesLocator</c> property value changes.
        /// </summary>
        /// <param name="d">The actual DependencyObject.</param>
        /// <param name="e">The event data.</param>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast the incoming dependency property object.
            var typedTarget = (WorkspaceControl) d;

            // Extract old and new property values.
            var oldValue = (IIFWServicesLocator) e.OldValue;
            var newValue = typedTarget.ServicesLocator;

            // Let subclasses do any additional processing.
            typedTarget.OnServicesLocatorChanged(oldValue, newValue);
        }

        /// <summary>
        /// Occurs when the value of the <c>ServicesLocator</c> property changes.
        /// </summary>
        /// <param name="oldServicesLocator">Old <c>ServicesLocator</c> value.</param>
        /// <param name="newServicesLocator">New <c>ServicesLocator</c> value.</param>
        protected virtual void OnServicesLocatorChanged(IIFWServicesLocator oldServicesLocator,
            IIFWServicesLocator newServicesLocator)
        {
        }

        #endregion

        #region Manager

        public WorkspaceLayoutManager Manager
        {
            get { return (WorkspaceLayoutManager) GetValue(ManagerProperty); }
            set { SetValue(ManagerProperty, value); }
        }

        /// <summary>
        /// Occurs just before the <c>Manager</c> property value changes.
        /// </summary>
        /// <param name="d">The actual DependencyObject.</param>
        /// <param name="e">The event data.</param>
        private static void OnManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast the incoming dependency property object.
            var typedTarget = (WorkspaceControl) d;

            // Extract old and new property values.
            var oldValue = (WorkspaceLayoutManager) e.OldValue;
            var newValue = typedTarget.Manager;

            // Let subclasses do any additional processing.
            typedTarget.OnManagerChanged(oldValue, newValue);
        }

        /// <summary>
        /// Occurs when the value of the <c>Manager</c> property changes.
        /// </summary>
        /// <param name="oldManager">Old <c>Manager</c> value.</param>
        /// <param name="newManager">New <c>Manager</c> value.</param>
        protected virtual void OnManagerChanged(WorkspaceLayoutManager oldManager, WorkspaceLayoutManager newManager)
        {
            if (oldManager != null)
            {
                oldManager.CurrentStateChanged -= OnManagerCurrentStateChanged;
            }

            if (newManager != null)
            {
                newManager.CurrentStateChanged += OnManagerCurrentStateChanged;
            }

            // Runs even when both are null so the flags reset to idle and inactive without a
            // manager.
            UpdateState();
        }

        #endregion

        public bool IsIdle
        {
            get { return (bool) GetValue(IsIdleProperty); }
        }

        protected void SetIsIdle(bool value)
        {
            SetValue(IsIdlePropertyKey, value);
        }

        public bool IsActive
        {
            get { return (bool) GetValue(IsActiveProperty); }
        }

        protected void SetIsActive(bool value)
        {
            SetValue(IsActivePropertyKey, value);
        }

        /// <summary>
        /// Occurs when the value of the <c>IsActive</c> property changes.
        /// </summary>
        /// <param name="d">The actual DependencyObject.</param>
        /// <param name="e">The event data.</param>
        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Cast the incoming dependency property object.
            var typedTarget = (WorkspaceControl) d;

            // Extract old and new property values.
            var oldValue = (bool) e.OldValue;
            var newValue = typedTarget.IsActive;

            // Let subclasses do any additional processing.
            typedTarget.OnIsActiveChanged(oldValue, newValue);
        }

        /// <summary>
        /// Occurs when the value of the <c>IsActive</c> property changes.
        /// </summary>
        protected virtual void OnIsActiveChanged(bool oldIsActive, bool newIsActive)
        {
        }

        static WorkspaceControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (WorkspaceControl),
                new FrameworkPropertyMetadata(typeof (WorkspaceControl)));
        }

        private void OnManagerCurrentStateChanged(object sender, IFWPropertyChangedEventArgs<ComposerState> args)
        {
            // State changes may be raised off the UI thread; dependency properties must be set on
            // it.
            this.InvokeOnUIThread(UpdateState, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Maps the manager state to the flags: normal is active and not idle; idle and loading are
        /// both; initializing and closed are idle only. Any other state leaves the flags unchanged.
        /// </summary>
        protected void UpdateState()
        {
            if (Manager != null)
            {
                if (Manager.CurrentState is WorkspaceNormalState)
                {
                    SetIsIdle(false);
                    SetIsActive(true);
                }
                else if (Manager.CurrentState is WorkspaceInitializingState)
                {
                    SetIsIdle(true);
                    SetIsActive(false);
                }
                else if (Manager.CurrentState is WorkspaceIdleState)
                {
                    SetIsIdle(true);
                    SetIsActive(true);
                }
                else if (Manager.CurrentState is WorkspaceLoadingState)
                {
                    SetIsIdle(true);
                    SetIsActive(true);
                }
                else if (Manager.CurrentState is WorkspaceClosedState)
                {
                    SetIsIdle(true);
                    SetIsActive(false);
                }
            }
            else
            {
                SetIsIdle(true);
                SetIsActive(false);
            }
        }

        #endregion
    }
}
