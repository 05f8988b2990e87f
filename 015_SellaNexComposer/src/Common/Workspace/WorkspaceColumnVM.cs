/*
 * Models one workspace column whose visibility and layout mode follow the panels it contains. The
 * column listens to additions and removals in its panel collection and to each panel's
 * IsVisibleChanged event, and every such change ends in UpdateVisibilityAndMode. That method shows
 * the column only while a panel is visible. It also switches Splitted to Tabbed when one panel or
 * none is visible, remembering Splitted so it can be restored later. In Tabbed mode, showing a
 * panel hides the others, guarded by a re-entrancy flag. EnterResetMode and ExitResetMode suspend
 * this recalculation during setup and run it once at the end.
 */
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Maths;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.Common.Workspace
{
    public class WorkspaceColumnVM : IFWViewModel
    {
        #region Public properties
        // Column's width in pixels
        public int Width
        {
            get { return m_refWidth; }
            // HandleWidthChanged runs before the notifications, so panel widths are already in
            // step when listeners see the new column width.
            set
            {
                int refOldValue = m_refWidth;
                if (ValidateWidthChange(refOldValue, value))
                {
                    m_refWidth = value;
                    HandleWidthChanged(refOldValue, m_refWidth);
                    NotifyPropertyChanged("Width");
                    RaiseWidthChanged(refOldValue, m_refWidth);
                }
            }
        }

        // Tabbed (one visible panel at most) or Splitted (several visible panels)
        public WorkspaceColumnMode Mode
        {
            get { return m_refMode; }
            set
            {
                WorkspaceColumnMode refOldValue = m_refMode;
                if (ValidateModeChange(refOldValue, value))
                {
                    m_refMode = value;
                    HandleModeChanged(refOldValue, m_refMode);
                    NotifyPropertyChanged("Mode");
                    RaiseModeChanged(refOldValue, m_refMode);
                }
            }
        }

        // Panels of the column
        public IFWObservableCollection<IPanel> Panels
        {
            get { return m_refPanels; }
            // HandlePanelsChanged moves every event subscription from the old collection and its
            // panels to the new ones.
            set
            {
                IFWObservableCollection<IPanel> refOldValue = m_refPanels;
                if (ValidatePanelsChange(refOldValue, value))
                {
                    m_refPanels = value;
                    HandlePanelsChanged(refOldValue, m_refPanels);
                    NotifyPropertyChanged("Panels");
                    RaisePanelsChanged(refOldValue, m_refPanels);
                }
            }
        }

        // Whether the column is visible or hidden
        public bool IsVisible
        {
            get { return m_refIsVisible; }
            // The setter is protected because visibility is derived; only UpdateVisibilityAndMode
            // assigns it.
            protected set
            {
                bool refOldValue = m_refIsVisible;
                if (ValidateIsVisibleChange(refOldValue, value))
                {
                    m_refIsVisible = value;
                    HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                    NotifyPropertyChanged("IsVisible");
                    RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
                }
            }
        }

        // For column animation, if it should animate when visibility changes
        public bool AnimateVisibility
        {
            // While reset mode is on, this reports false whatever the stored flag holds, so
            // visibility changes made during setup are not animated.
            get { return _animateVisibility && !m_bResetMode; }
            set { _animateVisibility = value; }
        }
        #endregion

        #region Protected variables
        protected int m_refWidth;
        protected WorkspaceColumnMode m_refMode;
        protected IFWObservableCollection<IPanel> m_refPanels;
        protected bool m_refIsVisible;
        /// <summary>
        /// True only while OnPanelIsVisibleChanged is hiding the other panels, so the
        /// IsVisibleChanged events those hides raise are ignored instead of re-entering the
        /// handler.
        /// </summary>
        protected bool m_bInternalPanelVisibilityChanges;
        /// <summary>
        /// While true, UpdateVisibilityAndMode returns at once and AnimateVisibility reads false.
        /// </summary>
        protected bool m_bResetMode;
        /// <summary>
        /// Holds Splitted when the column was forced into Tabbed because one panel or none was
        /// visible. While it has a value, the hide-the-others rule is off, so a second panel can
        /// appear and Splitted can be restored.
        /// </summary>
        protected WorkspaceColumnMode? m_refSavedMode = null;

        #endregion

        #region Public events
        /// <summary>
        /// Each of these typed events carries the old and the new value and is raised after
        /// PropertyChanged.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> WidthChanged;
        protected void RaiseWidthChanged(int refOldValue, int refNewValue)
        {
            if (WidthChanged != null)
            {
                WidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<WorkspaceColumnMode> ModeChanged;
        protected void RaiseModeChanged(WorkspaceColumnMode refOldValue, WorkspaceColumnMode refNewValue)
        {
            if (ModeChanged != null)
            {
                ModeChanged(this, new IFWPropertyChangedEventArgs<WorkspaceColumnMode>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPanel>> PanelsChanged;
        protected void RaisePanelsChanged(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue)
        {
            if (PanelsChanged != null)
            {
                PanelsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPanel>>(refOldValue, refNewValue));
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;
        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Protected methods
        protected virtual bool ValidateWidthChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleWidthChanged(int refOldValue, int refNewValue)
        {
            // changes size of panels
            if (Panels != null)
            {
                foreach (IPanel panel in Panels)
                {
                    // A panel follows the column only if it is visible and its width either is not
                    // positive according to IsPositiveNumeric or equals the old column width
                    // according to IFWMathHelper.Equal with tolerance argument 1. For example,
                    // when the column goes from 220 to 300, a visible panel at 220 becomes 300,
                    // one at 180 keeps 180, and hidden panels are left alone.
                    if (panel.IsVisible && (!IFWMathHelper.IsPositiveNumeric(panel.Settings.Width) || IFWMathHelper.Equal(refOldValue, panel.Settings.Width, 1d)))
                    {
                        panel.Settings.Width = refNewValue;
                    }
                }
            }
        }

        protected virtual bool ValidateModeChange(WorkspaceColumnMode refOldValue, WorkspaceColumnMode refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleModeChanged(WorkspaceColumnMode refOldValue, WorkspaceColumnMode refNewValue)
        {

        }

        protected virtual bool ValidatePanelsChange(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandlePanelsChanged(IFWObservableCollection<IPanel> refOldValue, IFWObservableCollection<IPanel> refNewValue)
        {
            // The old collection and its panels are detached first, so a replaced collection no
            // longer drives this column.
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnPanelAdded;
                refOldValue.ItemRemoved -= OnPanelRemoved;
                foreach (IPanel panel in refOldValue)
                {
                    UnbindFromPanel(panel);
                }
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnPanelAdded;
                refNewValue.ItemRemoved += OnPanelRemoved;
                foreach (IPanel panel in refNewValue)
                {
                    BindToPanel(panel);
                }
                // Recalculated only when the new collection is not null; assigning null leaves
                // IsVisible and Mode as they were.
                UpdateVisibilityAndMode();
            }
        }

        protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {

        }
        #endregion

        #region Private variables
        private bool _animateVisibility;
        #endregion

        #region Constructor
        public WorkspaceColumnVM()
        {
            // Using the setter here subscribes to the new collection. Because the collection is
            // empty, IsVisible stays false and no visibility notification is sent.
            Panels = new IFWObservableCollection<IPanel>();

            // Goes from 0 to 220 through the setter; there are no panels yet, so no panel widths
            // change.
            Width = 220;

            AnimateVisibility = true;
        }
        #endregion

        #region Private methods
        private void OnPanelRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            // A removed item that is not an IPanel gives null, which UnbindFromPanel ignores.
            UnbindFromPanel(args.Param as IPanel);
            UpdateVisibilityAndMode();
        }

        private void OnPanelAdded(object sender, IFWGenericEventArgs<object> args)
        {
            IPanel newpanel = args.Param as IPanel;
            BindToPanel(newpanel);
            UpdateVisibilityAndMode();
        }
        #endregion


        #region To be used at initializing only
        /// <summary>
        /// Callers enter reset mode, build or change panels, then call ExitResetMode; in between,
        /// IsVisible and Mode are not recalculated.
        /// </summary>
        internal void EnterResetMode()
        {
            m_bResetMode = true;
        }

        internal void ExitResetMode()
        {
            m_bResetMode = false;
            // A single recalculation covers every change made while reset mode was on.
            UpdateVisibilityAndMode();
        }
        #endregion

        #region Protected methods

        protected void BindToPanel(IPanel panel)
        {
            if (panel == null)
            {
                return;
            }

            panel.IsVisibleChanged += OnPanelIsVisibleChanged;
        }

        protected void UnbindFromPanel(IPanel panel)
        {
            if (panel == null)
            {
                return;
            }

            panel.IsVisibleChanged -= OnPanelIsVisibleChanged;
        }

        protected void OnPanelIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Skips the events raised by this method's own hiding loop below.
            if (m_bInternalPanelVisibilityChanges)
            {
                return;
            }

            IPanel panel = sender as IPanel;

            // Only a panel becoming visible in Tabbed mode, with no saved mode, hides its
            // siblings; this enforces the one-visible-panel rule.
            if (args.NewValue && Mode == WorkspaceColumnMode.Tabbed && !m_refSavedMode.HasValue)
            {
                m_bInternalPanelVisibilityChanges = true;
                // make all other panels hidden
                foreach (IPanel p in Panels)
                {
                    if (p != panel)
                    {
                        p.IsVisible = false;
                    }
                }

                m_bInternalPanelVisibilityChanges = false;
            }

            if (args.NewValue)
            {
                // Decides the width for a panel that has just become visible. If it is the only
                // visible panel in Tabbed mode, the column takes the panel's width when that width
                // is positive; otherwise the panel takes the column's width. For example, in a
                // Tabbed column of width 220, showing a panel stored at 350 makes the column 350,
                // while in Splitted mode the same panel would be set to 220.
                int countVisible = Panels.Count(p => p.IsVisible);
                if (Mode == WorkspaceColumnMode.Tabbed && countVisible == 1)
                {
                    if (IFWMathHelper.IsPositiveNumeric(panel.Settings.Width))
                    {
                        // Goes through the Width setter, so HandleWidthChanged runs; the int cast
                        // drops any fraction, so 350.7 becomes 350.
                        Width = (int)panel.Settings.Width;
                    }
                    else
                    {
                        panel.Settings.Width = Width;
                    }
                }
                else
                {
                    panel.Settings.Width = Width;
                }
            }

            // Runs for hides as well as shows, so hiding the last visible panel hides the column.
            UpdateVisibilityAndMode();
        }

        protected void UpdateVisibilityAndMode()
        {
            // Setup in reset mode defers this to ExitResetMode.
            if (m_bResetMode)
            {
                return;
            }

            // Traced example: a Splitted column with two visible panels has one hidden, so the
            // count is 1; Splitted is saved and Mode becomes Tabbed. Showing another panel brings
            // the count to 2, so Mode returns to Splitted and the saved value is cleared. A column
            // that started in Tabbed mode never becomes Splitted here, because nothing is saved
            // for it.
            int countVisiblePanels = Panels.Count(panel => panel.IsVisible);

            // Update visibility
            IsVisible = countVisiblePanels > 0;

            // Update mode

            if (countVisiblePanels > 1)
            {
                // Only a mode this method forced is restored; with nothing saved, a Tabbed column
                // with several visible panels stays Tabbed.
                if (m_refSavedMode.HasValue)
                {
                    Mode = m_refSavedMode.Value;
                    m_refSavedMode = null;
                }
            }
            else if (Mode == WorkspaceColumnMode.Splitted)
            {
                // A count of zero also takes this path, so a Splitted column with no visible
                // panels is saved and switched to Tabbed too.
                m_refSavedMode = WorkspaceColumnMode.Splitted;
                Mode = WorkspaceColumnMode.Tabbed;
            }
        }

        /// <summary>
        /// Gets minimum width based upon visible panels
        /// </summary>
        public double GetMinWidth()
        {
            // Returns the largest MinWidth among visible panels, for example 200 for panels with
            // minimums of 150 and 200. The result is 0 when Panels is null or no panel is visible.
            double minWidth = 0;
            if (Panels != null)
            {
                List<IPanel> visiblePanels = Panels.Where(panel => panel.IsVisible).ToList();
                foreach (var panel in visiblePanels)
                {
                    minWidth = Math.Max(panel.Settings.MinWidth, minWidth);
                }
            }
            return minWidth;
        }

        /// <summary>
        /// Gets maximum width based upon visible panels
        /// </summary>
        public double GetMaxWidth()
        {
            // Returns the smallest MaxWidth among visible panels, for example 400 for panels with
            // maximums of 400 and 600. The result is 0, not infinity, when Panels is null or no
            // panel is visible.
            double maxWidth = 0;
            if (Panels != null)
            {
                List<IPanel> visiblePanels = Panels.Where(panel => panel.IsVisible).ToList();
                if (visiblePanels.Count > 0)
                {
                    // Starting at infinity lets the first visible panel's MaxWidth become the
                    // first candidate.
                    maxWidth = double.PositiveInfinity;
                }
                foreach (var panel in visiblePanels)
                {
                    maxWidth = Math.Min(panel.Settings.MaxWidth, maxWidth);
                }
            }
            return maxWidth;
        }
        #endregion
    }
}
