using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Interfaces;

namespace SellaNex.Composer.Common.Workspace.Panels
{
    /// <summary>
    /// Window content for the floating panels
    /// </summary>
    public class FloatingPanelWindowVM : WindowContent
    {
        #region Attributes

        /// <summary>
        /// Attribute for the panel associated to the floating window
        /// </summary>
        protected IPanel m_refPanel;

        #endregion

        #region Non inherited properties
        /// <summary>
        /// The title always comes from the attached panel's name, or is empty with no panel, so the
        /// setter ignores assigned values.
        /// </summary>
        public override string Title
        {
            set { }
            get
            {
                if (Panel != null)
                {
                    return Panel.Name;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Represents the attached panel
        /// </summary>
        public IPanel Panel
        {
            // The order is fixed: the field is stored, then subscriptions are moved, then Panel is
            // notified, then PanelChanged is raised, so listeners see a fully wired window.
            set
            {
                IPanel refOldValue = m_refPanel;
                if (ValidatePanelChange(refOldValue, value))
                {
                    m_refPanel = value;
                    HandlePanelChanged(refOldValue, m_refPanel);
                    NotifyPropertyChanged("Panel");
                    RaisePanelChanged(refOldValue, m_refPanel);
                }
            }
            get { return m_refPanel; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Panel property changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPanel> PanelChanged;

        /// <summary>
        /// Raise the PanelChanged event
        /// </summary>
        protected void RaisePanelChanged(IPanel refOldValue, IPanel refNewValue)
        {
            if (PanelChanged != null)
            {
                PanelChanged(this, new IFWPropertyChangedEventArgs<IPanel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Validate the panel change
        /// </summary>
        /// <param name="refOldValue">current panel instance</param>
        /// <param name="refRequestedValue">requested panel instance</param>
        /// <returns>false if the panels are the same</returns>
        protected virtual bool ValidatePanelChange(IPanel refOldValue, IPanel refRequestedValue)
        {
            // Reference comparison, so assigning the same panel again, or null while already null,
            // does nothing.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Process the panel changed
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandlePanelChanged(IPanel refOldValue, IPanel refNewValue)
        {
            // The old panel is unsubscribed before its reference is released, so its events no
            // longer reach this window.
            if (refOldValue != null)
            {
                refOldValue.IsVisibleChanged -= OnPanelIsVisibleChanged;
                refOldValue.SettingsChanged -= OnPanelSettingsChanged;
                refOldValue.Settings.TopChanged -= OnPanelTopChanged;
                refOldValue.Settings.LeftChanged -= OnPanelLeftChanged;
                refOldValue.Settings.WidthChanged -= OnPanelWidthChanged;
                refOldValue.Settings.HeightChanged -= OnPanelHeightChanged;
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
                // The window copies the panel state before subscribing, so the initial copy does
                // not echo back through the panel's change events.
                IsVisible = refNewValue.IsVisible;
                Top = refNewValue.Settings.Top;
                Left = refNewValue.Settings.Left;
                Width = refNewValue.Settings.Width;
                Height = refNewValue.Settings.Height;

                // Resizing depends on the panel, overriding the true set in the constructor.
                CanResize = refNewValue.AllowResize;

                MinWidth = refNewValue.Settings.MinWidth;
                MinHeight = refNewValue.Settings.MinHeight;
                MaxWidth = refNewValue.Settings.MaxWidth;
                MaxHeight = refNewValue.Settings.MaxHeight;

                refNewValue.IsVisibleChanged += OnPanelIsVisibleChanged;
                refNewValue.SettingsChanged += OnPanelSettingsChanged;
                refNewValue.Settings.TopChanged += OnPanelTopChanged;
                refNewValue.Settings.LeftChanged += OnPanelLeftChanged;
                refNewValue.Settings.WidthChanged += OnPanelWidthChanged;
                refNewValue.Settings.HeightChanged += OnPanelHeightChanged;
            }
        }

        #endregion

        #region Constructors

        public FloatingPanelWindowVM()
            : base(WindowType.FloatingPanel)
        {
            CanResize = true;
            // Closing hides the window rather than destroying it, and the hide flows to
            // Panel.IsVisible.
            HideToClose = true;
        }

        #endregion

        #region Inherited methods

        /// <summary>
        /// Window and panel update each other in both directions; this relies on the setters
        /// raising changes only when a value really changes, otherwise the updates would loop.
        /// </summary>
        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsVisibleChanged(refOldValue, refNewValue);
            if (Panel != null)
            {
                // Hiding the window, including a close, marks the panel itself as not visible.
                Panel.IsVisible = refNewValue;
            }
        }

        protected override void HandleIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsFocusedChanged(refOldValue, refNewValue);
            if (Panel != null)
            {
                Panel.IsFocused = refNewValue;
            }
        }

        protected override void HandleTopChanged(double refOldValue, double refNewValue)
        {
            base.HandleTopChanged(refOldValue, refNewValue);
            if (Panel != null)
            {
                // Moving the window writes its position into the panel settings, which keep the
                // floating position.
                Panel.Settings.Top = refNewValue;
            }
        }

        protected override void HandleLeftChanged(double refOldValue, double refNewValue)
        {
            base.HandleLeftChanged(refOldValue, refNewValue);
            if (Panel != null)
            {
                Panel.Settings.Left = refNewValue;
            }
        }

        protected override void HandleHeightChanged(double refOldValue, double refNewValue)
        {
            base.HandleHeightChanged(refOldValue, refNewValue);
            if (Panel != null)
            {
                Panel.Settings.Height = refNewValue;
            }
        }

        protected override void HandleWidthChanged(double refOldValue, double refNewValue)
        {
            base.HandleWidthChanged(refOldValue, refNewValue);
            if (Panel != null)
            {
                Panel.Settings.Width = refNewValue;
            }
        }
        #endregion

        #region Callbacks

        /// <summary>
        /// Method called when the attached panel visibility changes
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">information about the event</param>
        private void OnPanelIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Mirror of HandleIsVisibleChanged: a panel shown or hidden elsewhere shows or hides
            // this window.
            IsVisible = args.NewValue;
        }

        /// <summary>
        /// Method called when the attached panel settings object is replaced
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">information about the event</param>
        private void OnPanelSettingsChanged(object sender, IFWPropertyChangedEventArgs<PanelSettings> args)
        {
            // The window moves its subscriptions to the new settings and copies their state, as
            // when the panel is attached.
            if (args.OldValue != null)
            {
                args.OldValue.TopChanged -= OnPanelTopChanged;
                args.OldValue.LeftChanged -= OnPanelLeftChanged;
                args.OldValue.WidthChanged -= OnPanelWidthChanged;
                args.OldValue.HeightChanged -= OnPanelHeightChanged;
            }

            if (args.NewValue != null)
            {
                Top = args.NewValue.Top;
                Left = args.NewValue.Left;
                Width = args.NewValue.Width;
                Height = args.NewValue.Height;

                MinWidth = args.NewValue.MinWidth;
                MinHeight = args.NewValue.MinHeight;
                MaxWidth = args.NewValue.MaxWidth;
                MaxHeight = args.NewValue.MaxHeight;

                args.NewValue.TopChanged += OnPanelTopChanged;
                args.NewValue.LeftChanged += OnPanelLeftChanged;
                args.NewValue.WidthChanged += OnPanelWidthChanged;
                args.NewValue.HeightChanged += OnPanelHeightChanged;
            }
        }

        /// <summary>
        /// Method called when the attached panel top changes
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">information about the event</param>
        private void OnPanelTopChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            Top = args.NewValue;
        }

        /// <summary>
        /// Method called when the attached panel left changes
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">information about the event</param>
        private void OnPanelLeftChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            Left = args.NewValue;
        }

        /// <summary>
        /// Method called when the attached panel width changes
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">information about the event</param>
        private void OnPanelWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            Width = args.NewValue;
        }

        /// <summary>
        /// Method called when the attached panel height changes
        /// </summary>
        /// <param name="sender">source of the event</param>
        /// <param name="args">information about the event</param>
        private void OnPanelHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            Height = args.NewValue;
        }

        protected override void ExecuteSubmitCommand(object objArguments)
        {
            base.ExecuteSubmitCommand(objArguments);
        }

        protected override void ExecuteCancelCommand(object objArguments)
        {
            base.ExecuteCancelCommand(objArguments);
        }

        public override void Dispose()
        {
            // Clearing Panel runs HandlePanelChanged, which unsubscribes the panel and releases
            // its reference before the base dispose.
            this.Panel = null;

            base.Dispose();
        }

        #endregion
    }
}
