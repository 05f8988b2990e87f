/*
 * Hosts a workspace column view model as a WPF control and keeps the width of its parent Grid
 * column in step with the ColumnWidth dependency property. Its panels are mirrored as
 * WorkspaceColumnItem children of the template grid, one row per panel index in split mode. View
 * model events for width, visibility and mode changes go to handlers that either apply values at
 * once or schedule a named task that runs a storyboard on ColumnWidth and the grid margin. Each
 * animation frame writes the parent ColumnDefinition. Several flags and storyboard fields shared
 * by the handlers stop user-driven resizes from feeding back into the view model while a change is
 * in flight. The column definition is captured on Loaded and the grid on template application;
 * InitializeMainGrid runs after both the grid and Column are set, whichever comes first.
 */
using SellaNex.Common;
using SellaNex.Composer.Common.Workspace;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace SellaNex.Composer.View.Controls
{
    /// <summary>
    /// The template must supply a Grid with this name; without it m_partMainGrid stays null, so no
    /// panel items, rows or splitters are added and visibility changes are applied without
    /// animation.
    /// </summary>
    [TemplatePart(Name = "PART_MainGrid", Type = typeof(Grid))]
    public class WorkspaceColumn : Control
    {
        #region Dependency properties

        /// <summary>
        /// Binds the view model; each new value moves the event subscriptions and rebuilds the
        /// synchronized panel item collection.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty =
            DependencyProperty.Register("Column", typeof(WorkspaceColumnVM), typeof(WorkspaceColumn), new FrameworkPropertyMetadata(null, OnColumnChanged));

        public WorkspaceColumnVM Column
        {
            get { return (WorkspaceColumnVM)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        private static void OnColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WorkspaceColumn control = (WorkspaceColumn)d;
            WorkspaceColumnVM oldColumn = (WorkspaceColumnVM)e.OldValue;
            WorkspaceColumnVM newColumn = control.Column;
            control.OnColumnChanged(oldColumn, newColumn);
        }

        /// <summary>
        /// Handlers are detached from the old column before attaching to the new one, so a replaced
        /// view model no longer drives this control.
        /// </summary>
        protected virtual void OnColumnChanged(WorkspaceColumnVM oldColumn, WorkspaceColumnVM newColumn)
        {
            if (oldColumn != null)
            {
                oldColumn.ModeChanged -= OnColumnModeChanged;
                oldColumn.WidthChanged -= OnColumnWidthChanged;
                oldColumn.IsVisibleChanged -= OnColumnIsVisibleChanged;

                if (m_refPanelControls != null)
                {
                    m_refPanelControls.Dispose();
                    m_refPanelControls.ItemAdded -= OnPanelControlAdded;
                    m_refPanelControls.ItemRemoved -= OnPanelControlRemoved;
                    m_refPanelControls = null;
                }
            }

            if (newColumn != null)
            {
                newColumn.ModeChanged += OnColumnModeChanged;
                newColumn.WidthChanged += OnColumnWidthChanged;
                newColumn.IsVisibleChanged += OnColumnIsVisibleChanged;

                // Items already in the collection are placed by InitializeMainGrid; the ItemAdded
                // and ItemRemoved handlers are attached only afterwards, so they see only later
                // changes.
                m_refPanelControls = new IFWSynchronizedCollection<IPanel, WorkspaceColumnItem>(newColumn, "Panels", CreatePanelControl, FinalizeRemovePanelControl);
                InitializeMainGrid();

                m_refPanelControls.ItemAdded += OnPanelControlAdded;
                m_refPanelControls.ItemRemoved += OnPanelControlRemoved;
            }
        }

        /// <summary>
        /// Width pushed to the parent ColumnDefinition in device-independent units; the storyboards
        /// animate this property, so every animation frame resizes the grid column.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty =
            DependencyProperty.Register("ColumnWidth", typeof(int), typeof(WorkspaceColumn), new FrameworkPropertyMetadata(0, OnColumnWidthChanged, CoerceColumnWidth));
    
        public int ColumnWidth
        {
            get { return (int)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }

        private static void OnColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WorkspaceColumn control = (WorkspaceColumn)d;
            int oldWidth = (int)e.OldValue;
            int newWidth = control.ColumnWidth;
            control.OnColumnWidthChanged(oldWidth, newWidth);
        }

        /// <summary>
        /// Before OnLoaded has captured the column definition, a change is only stored in the
        /// property; OnLoaded then applies the stored value.
        /// </summary>
        protected virtual void OnColumnWidthChanged(int oldColumnWidth, int newColumnWidth)
        {
            if (m_refParentColumnDefinition != null)
            {
                m_refParentColumnDefinition.Width = new GridLength(newColumnWidth);
            }
        }

        private static object CoerceColumnWidth(DependencyObject d, object value)
        {
            WorkspaceColumn control = (WorkspaceColumn)d;
            int newWidth = (int)value;

            return newWidth;
        }

        /// <summary>
        /// Picks the edge the content slides from: Left offsets the grid with a negative left
        /// margin and Right with a negative right margin. With any other value the hide animation
        /// moves the margin to zero and the show animation keeps the current margin.
        /// </summary>
        public static readonly DependencyProperty AnimationSideProperty =
            DependencyProperty.Register("AnimationSide", typeof(IFWOrientation), typeof(WorkspaceColumn), new FrameworkPropertyMetadata(IFWOrientation.Left));
     
        public IFWOrientation AnimationSide
        {
            get { return (IFWOrientation)GetValue(AnimationSideProperty); }
            set { SetValue(AnimationSideProperty, value); }
        }

        #endregion

        /// <summary>
        /// Length in milliseconds of each width and margin animation built here.
        /// </summary>
        public const double ANIMATION_DURATION = 200;

        public WorkspaceColumn()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        #region Class methods

        /// <summary>
        /// Detaches itself, so the column definition is looked up only on the first load.
        /// </summary>
        public virtual void OnLoaded(object sender, RoutedEventArgs args)
        {
            Loaded -= OnLoaded;

            if (VisualParent is Grid parent)
            {
                int columnIndex = Grid.GetColumn(this);
                // Only a single-span column within range is driven. For example, Grid.Column 2 in
                // a grid with two column definitions returns here, and later width changes never
                // reach the layout.
                if (columnIndex >= parent.ColumnDefinitions.Count || Grid.GetColumnSpan(this) != 1)
                {
                    return;
                }

                m_refParentColumnDefinition = parent.ColumnDefinitions[columnIndex];

                if (Column != null)
                {
                    if (!Column.IsVisible)
                    {
                        // A hidden column gets MinWidth 0 so that a Width of 0 can collapse it;
                        // otherwise MinWidth would keep it open.
                        m_refParentColumnDefinition.MinWidth = 0;
                    }
                    m_refParentColumnDefinition.Width = new GridLength(ColumnWidth);
                }
            }
        }

        /// <summary>
        /// Only detaches itself; subscriptions to the view model stay in place.
        /// </summary>
        public virtual void OnUnloaded(object sender, RoutedEventArgs args)
        {
            Unloaded -= OnUnloaded;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Column may already be set before the template exists, so the grid is filled again
            // here once the part is known.
            m_partMainGrid = GetTemplateChild("PART_MainGrid") as Grid;
            InitializeMainGrid();
        }

        /// <summary>
        /// Copies a rendered width that changes outside this control, such as a splitter drag in
        /// the parent grid, into ColumnWidth and the view model.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Skipped while the column is hidden, while any storyboard exists and while a width
            // animation is scheduled, so animation frames are never written back into the view
            // model.
            if (!m_bInternalWidthChanges && Column != null && Column.IsVisible && m_refShowStoryboard == null && m_refHideStoryboard == null && m_refColumnWidthStoryboard == null && !m_bWidthAnimationPending)
            {
                // The flag makes the WidthChanged handler ignore the event raised by the
                // Column.Width write below. The cast truncates, so a rendered width of 312.7 is
                // stored as 312.
                m_bInternalWidthChanges = true;
                ColumnWidth = (int)sizeInfo.NewSize.Width;
                Column.Width = (int)sizeInfo.NewSize.Width;
                m_bInternalWidthChanges = false;
            }
        }

        private void OnPanelControlRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            WorkspaceColumnItem control = args.Param as WorkspaceColumnItem;
            // The grid child is removed later at background priority; until the dispatcher reaches
            // that work, the item stays in the grid.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (control != null && m_partMainGrid != null)
                {
                    m_partMainGrid.Children.Remove(control);
                }
            }));
        }

        public virtual void OnPanelControlAdded(object sender, IFWGenericEventArgs<object> args)
        {
            WorkspaceColumnItem control = args.Param as WorkspaceColumnItem;
            if (control != null && m_partMainGrid != null)
            {
                // Creates the row and splitters for the panel's index before the item is added, in
                // split mode.
                CheckRowAndSplitter(control.Panel.Settings.PanelIndex);
                m_partMainGrid.Children.Add(control);
            }
        }

        /// <summary>
        /// Reverses the subscriptions made in CreatePanelControl, then hides the item and clears
        /// its panel reference.
        /// </summary>
        protected virtual void FinalizeRemovePanelControl(WorkspaceColumnItem control)
        {
            control.Panel.IsVisibleChanged -= OnPanelIsVisibleChanged;
            control.Panel.Settings.PanelIndexChanged -= OnPanelIndexChanged;
            control.Visibility = Visibility.Hidden;
            control.Panel = null;
        }

        protected virtual WorkspaceColumnItem CreatePanelControl(IPanel panel)
        {
            // These subscriptions are removed again in FinalizeRemovePanelControl when the item
            // leaves the collection.
            panel.IsVisibleChanged += OnPanelIsVisibleChanged;
            panel.Settings.PanelIndexChanged += OnPanelIndexChanged;

            WorkspaceColumnItem control = new WorkspaceColumnItem
            {
                Panel = panel,
                Visibility = panel.IsVisible ? Visibility.Visible : Visibility.Collapsed
            };

            return control;
        }

        /// <summary>
        /// Handles the view model's WidthChanged event. It shares its name with the protected
        /// virtual method that applies ColumnWidth to the column definition. The handler is ignored
        /// during internal writes and while the column is hidden.
        /// </summary>
        private void OnColumnWidthChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            if (!m_bInternalWidthChanges && Column.IsVisible)
            {
                m_bInternalWidthChanges = true;
                // Holds back OnRenderSizeChanged from the moment the change arrives until the
                // width storyboard has started.
                m_bWidthAnimationPending = true;

                // Raises the current width to the column minimum before any animation. For
                // example, with ColumnWidth 200, a minimum of 250 and a new value of 400, the
                // width becomes 250 at once. The scheduled animation then runs from 250 to
                // Column.Width.
                ColumnWidth = (int)Math.Max(ColumnWidth, Column.GetMinWidth());

                double columnMinWidth = Column.GetMinWidth();
                if (m_refParentColumnDefinition != null && columnMinWidth > 0)
                {
                    m_refParentColumnDefinition.MinWidth = columnMinWidth;
                }

                // Animates only when the clamped current width differs from the new value;
                // otherwise the value is applied directly and the pending flag is cleared at once.
                if (ColumnWidth != args.NewValue && Column.AnimateVisibility)
                {
                    // The task name includes this instance's hash code, so every column schedules
                    // under its own name.
                    IFWNamedTask.AddNamedTask("WorkspaceColumnWidthAnimation_" + GetHashCode(), 100, StartColumnWidthAnimation);
                }
                else
                {
                    m_bWidthAnimationPending = false;
                    ColumnWidth = args.NewValue;
                }

                m_bInternalWidthChanges = false;
            }
        }

        /// <summary>
        /// Reacts to a switch between tabbed and split layout by rebuilding rows, or by deferring
        /// that until the panels' visibility animations end.
        /// </summary>
        private void OnColumnModeChanged(object sender, IFWPropertyChangedEventArgs<WorkspaceColumnMode> args)
        {
            // When this stays true, every item refreshes its row at the end; setting it to false
            // skips that refresh.
            bool animationInProgress = true;
            switch (args.NewValue)
            {
                case WorkspaceColumnMode.Tabbed:
                    {
                        IEnumerable<IPanel> animatedPanels = Column.Panels.Where(p => p.AnimateVisibility);
                        // In tabbed mode with panels that animate, each animated item reports its
                        // animation end to OnPanelControlVisibilityAnimationCompleted, which does
                        // the row work then. Without such panels the rows are cleared at once.
                        if (m_refPanelControls != null && animatedPanels.Any())
                        {
                            foreach (IPanel panel in animatedPanels)
                            {
                                WorkspaceColumnItem control = m_refPanelControls.FirstOrDefault(item => item.Panel == panel);
                                if (control != null)
                                {
                                    control.VisibilityAnimationCompleted += OnPanelControlVisibilityAnimationCompleted;
                                }
                                else
                                {
                                    // A panel without a matching item is logged and skipped, and
                                    // the other panels are still subscribed.
                                    IFWLoggerHelper.WriteErrorEntry(null, "Error while changing column mode: the control cannot be found.", IFWLogPriority.High);
                                }
                            }
                            animationInProgress = false;
                        }
                        else if (m_partMainGrid != null)
                        {
                            m_partMainGrid.RowDefinitions.Clear();
                        }
                    }
                    break;

                case WorkspaceColumnMode.Splitted:
                    {
                        if (Column.Panels.Count > 0)
                        {
                            // Ensures rows up to the highest index a panel list of this size can
                            // hold. For example, 3 panels give CheckRowAndSplitter(2): 3 rows and
                            // 2 splitters.
                            CheckRowAndSplitter(Column.Panels.Count - 1);
                        }
                    }
                    break;
            }

            if (animationInProgress && m_refPanelControls != null)
            {
                // Loops over a copy instead of the live synchronized collection while each item
                // updates its row.
                List<WorkspaceColumnItem> controls = m_refPanelControls.ToList();
                foreach (WorkspaceColumnItem control in controls)
                {
                    control.UpdateAssociatedRow();
                }
            }
        }

        /// <summary>
        /// Shows or hides the whole column, animated when the grid exists and the view model asks
        /// for animation, and directly otherwise.
        /// </summary>
        protected virtual void OnColumnIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue)
            {
                if (m_partMainGrid != null && Column != null && Column.AnimateVisibility)
                {
                    // Cancels a pending hide so OnPanelIsVisibleChanged goes back to setting panel
                    // visibility at once. The show flag defers the minimum-width update until
                    // OnShowStoryboardCompleted.
                    m_bHideAnimationPending = false;
                    m_bShowAnimationPending = true;
                    IFWNamedTask.AddNamedTask("WorkspaceColumnAnimation_" + GetHashCode(), 100, StartShowAnimation);
                }
                else
                {
                    if (Column != null)
                    {
                        // A minimum of 0 or less is not written, so an empty column does not set
                        // MinWidth.
                        double columnMinWidth = Column.GetMinWidth();
                        if (m_refParentColumnDefinition != null && columnMinWidth > 0)
                        {
                            m_refParentColumnDefinition.MinWidth = columnMinWidth;
                        }
                    }
                    Visibility = Visibility.Visible;
                    // Column is dereferenced here even when the null check above fails.
                    ColumnWidth = Column.Width;
                }
            }
            else
            {
                if (m_refParentColumnDefinition != null)
                {
                    // Cleared before hiding so that the column definition can shrink below the
                    // panels' minimum, down to 0.
                    m_refParentColumnDefinition.MinWidth = 0;
                }

                if (m_partMainGrid != null && Column != null && Column.AnimateVisibility)
                {
                    // While this flag is set, panel visibility changes are left to
                    // OnHideStoryboardCompleted, which resyncs every item when the column is gone.
                    m_bHideAnimationPending = true;
                    m_bShowAnimationPending = false;

                    IFWNamedTask.AddNamedTask("WorkspaceColumnAnimation_" + GetHashCode(), 100, StartHideAnimation);
                }
                else
                {
                    // Hidden keeps the control in the tree; the zero ColumnWidth is what removes
                    // the column from the layout.
                    Visibility = Visibility.Hidden;
                    ColumnWidth = 0;
                }
            }
        }

        /// <summary>
        /// Keeps splitters, item visibility and the column minimum in step when one panel is shown
        /// or hidden.
        /// </summary>
        protected virtual void OnPanelIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateEnabledSplitters();
            IPanel panel = sender as IPanel;

            // Panels that animate their own visibility are left to their item, and a pending hide
            // leaves the work to OnHideStoryboardCompleted.
            if (!m_bHideAnimationPending && !panel.AnimateVisibility)
            {
                WorkspaceColumnItem control = m_refPanelControls.FirstOrDefault(item => item.Panel == (sender as IPanel));
                if (control != null)
                {
                    control.Visibility = args.NewValue ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // A newly shown panel can raise the column minimum. During a pending show animation,
            // OnShowStoryboardCompleted applies it instead.
            if (args.NewValue && !m_bShowAnimationPending && Column != null)
            {
                double columnMinWidth = Column.GetMinWidth();
                if (m_refParentColumnDefinition != null && columnMinWidth > 0)
                {
                    m_refParentColumnDefinition.MinWidth = columnMinWidth;
                }
            }
        }

        private void OnPanelIndexChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            // A new panel index maps the panel to a different splitter, so the enabled states are
            // recomputed.
            UpdateEnabledSplitters();
        }

        #region GridRows mode methods

        /// <summary>
        /// Moves every existing item into the current template grid and syncs this control's
        /// visibility and width with the view model.
        /// </summary>
        public virtual void InitializeMainGrid()
        {
            if (m_partMainGrid != null && m_refPanelControls != null)
            {
                foreach (WorkspaceColumnItem control in m_refPanelControls)
                {
                    // An element can have only one parent panel, so an item still held by a former
                    // template grid is detached before it is added here.
                    Panel parent = control.Parent as Panel;
                    if (parent != null)
                    {
                        parent.Children.Remove(control);
                    }
                    CheckRowAndSplitter(control.Panel.Settings.PanelIndex);
                    m_partMainGrid.Children.Add(control);
                }
            }

            if (m_partMainGrid != null && Column != null)
            {
                Visibility = Column.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                if (m_refParentColumnDefinition != null && !Column.IsVisible)
                {
                    m_refParentColumnDefinition.MinWidth = 0;
                }
                if (Column.IsVisible)
                {
                    // ColumnWidth is set in both branches, which applies the width to the parent
                    // column definition once it is known.
                    ColumnWidth = Column.Width;
                }
                else
                {
                    ColumnWidth = 0;
                }
            }
        }

        /// <summary>
        /// Grows the grid so that row requiredIndex exists, in split mode only; rows and splitters
        /// are never removed here.
        /// </summary>
        protected void CheckRowAndSplitter(int requiredIndex)
        {
            if (Column == null || Column.Mode != WorkspaceColumnMode.Splitted || m_partMainGrid == null)
            {
                return;
            }

            while (requiredIndex >= m_partMainGrid.RowDefinitions.Count)
            {
                // Each added row is at least 34 high, so a panel can be shrunk by a splitter but
                // not to nothing.
                m_partMainGrid.RowDefinitions.Add(new RowDefinition { MinHeight = 34 });

                // Keeps one splitter fewer than there are rows. Splitter i sits at the bottom edge
                // of row i, above the items because of ZIndex 1, and it is transparent. For
                // example, from 0 rows with requiredIndex 1: row 0 needs no splitter, and row 1
                // adds the splitter in row 0.
                while (m_lstGridSplitters.Count < m_partMainGrid.RowDefinitions.Count - 1)
                {
                    GridSplitter gridSplitter = new GridSplitter
                    {
                        VerticalAlignment = VerticalAlignment.Bottom,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        Height = 5,
                        Opacity = 0
                    };
                    Panel.SetZIndex(gridSplitter, 1);
                    Grid.SetRow(gridSplitter, m_lstGridSplitters.Count);
                    m_lstGridSplitters.Add(gridSplitter);
                    m_partMainGrid.Children.Add(gridSplitter);
                }
            }

            UpdateEnabledSplitters();
        }

        /// <summary>
        /// Enables a splitter only while the panel whose index matches its row is visible. A panel
        /// whose index has no splitter, such as the last row's panel, is skipped.
        /// </summary>
        private void UpdateEnabledSplitters()
        {
            if (Column == null || Column.Mode != WorkspaceColumnMode.Splitted)
            {
                return;
            }

            foreach (IPanel panel in Column.Panels)
            {
                if (panel.Settings.PanelIndex < m_lstGridSplitters.Count)
                {
                    GridSplitter splitter = m_lstGridSplitters[panel.Settings.PanelIndex];
                    splitter.IsEnabled = panel.IsVisible;
                }
            }
        }
        #endregion

        #region Animation methods

        /// <summary>
        /// Builds the show storyboard in one dispatcher call and starts it in a second call queued
        /// at Loaded priority. That second call runs after work queued at Normal priority, the
        /// first call included.
        /// </summary>
        protected void StartShowAnimation()
        {
            this.InvokeOnUIThread(() =>
            {
                bool isHideAnimationStopped = false;
                // A running hide is stopped and its items are resynced, and the current margin is
                // kept, so the slide turns around from where the hide left off.
                if (m_refHideStoryboard != null)
                {
                    m_refHideStoryboard.Stop(this);
                    m_refHideStoryboard = null;
                    isHideAnimationStopped = true;

                    foreach (WorkspaceColumnItem control in m_refPanelControls)
                    {
                        control.Visibility = control.Panel.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                    }
                }

                if (m_refColumnWidthStoryboard != null)
                {
                    m_refColumnWidthStoryboard.Stop(this);
                    m_refColumnWidthStoryboard = null;
                }

                // The grid is fixed at its target width so its content does not reflow while the
                // column widens; ClipToBounds hides the part still offset outside.
                m_partMainGrid.Width = Column.Width;

                Int32Animation widthAnimation = new Int32Animation(ColumnWidth, Column.Width, TimeSpan.FromMilliseconds(ANIMATION_DURATION));
                widthAnimation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };

                Thickness initMargin = m_partMainGrid.Margin;

                // A fresh show starts fully offset. For example, with Left and Column.Width 300
                // the margin runs from -300 to 0 while ColumnWidth runs from its current value to
                // 300.
                if (!isHideAnimationStopped)
                {
                    if (AnimationSide == IFWOrientation.Left)
                    {
                        initMargin = new Thickness(-Column.Width, 0, 0, 0);
                    }
                    else if (AnimationSide == IFWOrientation.Right)
                    {
                        initMargin = new Thickness(0, 0, -Column.Width, 0);
                    }
                }
                m_partMainGrid.Margin = initMargin;
                
                Visibility = Visibility.Visible;
                ClipToBounds = true;

                ThicknessAnimation marginAnimation = new ThicknessAnimation(initMargin, new Thickness(0), TimeSpan.FromMilliseconds(ANIMATION_DURATION));
                marginAnimation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };

                Storyboard.SetTarget(widthAnimation, this);
                Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(ColumnWidthProperty));

                Storyboard.SetTarget(marginAnimation, m_partMainGrid);
                Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(Grid.MarginProperty));

                // With FillBehavior.Stop, the animated values are released when the storyboard
                // ends, so the completion handler writes the final values itself.
                m_refShowStoryboard = new Storyboard { FillBehavior = FillBehavior.Stop };
                m_refShowStoryboard.Children.Add(widthAnimation);
                m_refShowStoryboard.Children.Add(marginAnimation);

                m_refShowStoryboard.Completed += OnShowStoryboardCompleted;

            }, DispatcherPriority.Normal);

            this.InvokeOnUIThread(() =>
            {
                if (m_refShowStoryboard != null)
                {
                    // The storyboard field can be cleared in between, for example by the
                    // completion handler, so the start is skipped when it is null.
                    m_refShowStoryboard.Begin(this, true);
                }
            }, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Replaces the released animation values with final ones: auto grid width, no margin, the
        /// view model width and no clipping. It then resyncs item visibility and applies the
        /// minimum deferred during the show.
        /// </summary>
        private void OnShowStoryboardCompleted(object sender, EventArgs eventArgs)
        {
            m_refShowStoryboard.Stop(this);
            m_refShowStoryboard = null;
            m_bShowAnimationPending = false;

            m_partMainGrid.Width = double.NaN;
            m_partMainGrid.Margin = new Thickness(0);
            ColumnWidth = Column.Width;
            ClipToBounds = false;

            foreach (WorkspaceColumnItem control in m_refPanelControls)
            {
                control.Visibility = control.Panel.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            if (Column != null)
            {
                double columnMinWidth = Column.GetMinWidth();
                if (m_refParentColumnDefinition != null && columnMinWidth > 0)
                {
                    m_refParentColumnDefinition.MinWidth = columnMinWidth;
                }
            }
        }

        /// <summary>
        /// Mirrors StartShowAnimation: ColumnWidth runs to 0 and the margin slides from its current
        /// value to the offset on the AnimationSide edge. Any exception is logged and the column
        /// stays as it was.
        /// </summary>
        protected void StartHideAnimation()
        {
            this.InvokeOnUIThread(() =>
            {
                try
                {
                    if (m_refShowStoryboard != null)
                    {
                        m_refShowStoryboard.Stop(this);
                    }

                    if (m_refColumnWidthStoryboard != null)
                    {
                        m_refColumnWidthStoryboard.Stop(this);
                        m_refColumnWidthStoryboard = null;
                    }

                    // The grid keeps its full width while the column narrows, so the content
                    // slides out instead of being squeezed.
                    m_partMainGrid.Width = Column.Width;
                    ClipToBounds = true;

                    Int32Animation widthAnimation = new Int32Animation(ColumnWidth, 0, TimeSpan.FromMilliseconds(ANIMATION_DURATION));
                    widthAnimation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };

                    Thickness newMargin = new Thickness();
                    if (AnimationSide == IFWOrientation.Left)
                    {
                        newMargin = new Thickness(-Column.Width, 0, 0, 0);
                    }
                    else if (AnimationSide == IFWOrientation.Right)
                    {
                        newMargin = new Thickness(0, 0, -Column.Width, 0);
                    }

                    ThicknessAnimation marginAnimation = new ThicknessAnimation(m_partMainGrid.Margin, newMargin, TimeSpan.FromMilliseconds(ANIMATION_DURATION));
                    marginAnimation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };

                    Storyboard.SetTarget(widthAnimation, this);
                    Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(ColumnWidthProperty));
                        
                    Storyboard.SetTarget(marginAnimation, m_partMainGrid);
                    Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(Grid.MarginProperty));

                    m_refHideStoryboard = new Storyboard { FillBehavior = FillBehavior.Stop };
                    m_refHideStoryboard.Children.Add(widthAnimation);
                    m_refHideStoryboard.Children.Add(marginAnimation);
                    m_refHideStoryboard.Completed += OnHideStoryboardCompleted;

                    m_refHideStoryboard.Begin(this, true);
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error while hiding workspace column.", ex, IFWLogPriority.High);
                }

            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Applies the end state of a hide: no offset, auto grid width, ColumnWidth 0 and this
        /// control Hidden. Items are resynced with their panels because panel changes made during
        /// the hide were left for this point.
        /// </summary>
        private void OnHideStoryboardCompleted(object sender, EventArgs eventArgs)
        {
            m_bHideAnimationPending = false;
            m_refHideStoryboard.Stop(this);
            m_refHideStoryboard = null;

            m_partMainGrid.Width = double.NaN;
            m_partMainGrid.Margin = new Thickness(0);
            ColumnWidth = 0;

            foreach (WorkspaceColumnItem control in m_refPanelControls)
            {
                control.Visibility = control.Panel.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            Visibility = Visibility.Hidden;
            ClipToBounds = false;
        }

        /// <summary>
        /// Animates ColumnWidth from its current value to the view model width, queued at Loaded
        /// priority. A width storyboard already running is stopped first.
        /// </summary>
        protected void StartColumnWidthAnimation()
        {
            this.InvokeOnUIThread(() =>
            {
                try
                {
                    if (m_refColumnWidthStoryboard != null)
                    {
                        m_refColumnWidthStoryboard.Stop(this);
                    }

                    Int32Animation widthAnimation = new Int32Animation(ColumnWidth, Column.Width, TimeSpan.FromMilliseconds(ANIMATION_DURATION));
                    widthAnimation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseInOut };

                    Storyboard.SetTarget(widthAnimation, this);
                    Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(ColumnWidthProperty));

                    m_refColumnWidthStoryboard = new Storyboard { FillBehavior = FillBehavior.Stop };
                    m_refColumnWidthStoryboard.Children.Add(widthAnimation);
                    m_refColumnWidthStoryboard.Completed += OnColumnWidthStoryboardCompleted;

                    m_refColumnWidthStoryboard.Begin(this, true);

                    // The pending flag is cleared once the storyboard exists, because the
                    // storyboard field alone now keeps OnRenderSizeChanged from writing back.
                    m_bWidthAnimationPending = false;
                }
                catch (Exception ex)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Error while animating workspace column width.", ex, IFWLogPriority.High);
                }

            }, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Fixes the final width once the animation's value is released, then applies the column
        /// minimum.
        /// </summary>
        private void OnColumnWidthStoryboardCompleted(object sender, EventArgs e)
        {
            m_refColumnWidthStoryboard.Stop(this);
            m_refColumnWidthStoryboard = null;
            ColumnWidth = Column.Width;

            double columnMinWidth = Column.GetMinWidth();
            if (m_refParentColumnDefinition != null && columnMinWidth > 0)
            {
                m_refParentColumnDefinition.MinWidth = columnMinWidth;
            }
        }

        /// <summary>
        /// Runs once per item that was subscribed when the mode became tabbed, and removes its own
        /// subscription.
        /// </summary>
        private void OnPanelControlVisibilityAnimationCompleted(object sender, EventArgs eventArgs)
        {
            WorkspaceColumnItem control = sender as WorkspaceColumnItem;
            control.VisibilityAnimationCompleted -= OnPanelControlVisibilityAnimationCompleted;
            bool animationInProgress = true;

            switch (Column.Mode)
            {
                case WorkspaceColumnMode.Tabbed:
                    {
                        // The rows are cleared only when no panel in the column animates any more.
                        // Otherwise the row refresh below is skipped.
                        if (Column.Panels.Count(p => p.AnimateVisibility) == 0)
                        {
                            if (m_partMainGrid != null)
                            {
                                m_partMainGrid.RowDefinitions.Clear();
                            }
                        }
                        else
                        {
                            animationInProgress = false;
                        }
                    }
                    break;

                case WorkspaceColumnMode.Splitted:
                    {
                        if (Column.Panels.Count > 0)
                        {
                            // Split mode gets the same row and splitter growth as in
                            // OnColumnModeChanged.
                            CheckRowAndSplitter(Column.Panels.Count - 1);
                        }
                    }
                    break;
            }

            if (animationInProgress && m_refPanelControls != null)
            {
                List<WorkspaceColumnItem> controls = m_refPanelControls.ToList();
                foreach (WorkspaceColumnItem itemControl in controls)
                {
                    itemControl.UpdateAssociatedRow();
                }
            }
        }

        #endregion

        #endregion

        #region Class attributes

        /// <summary>
        /// Template grid holding the panel items, rows and splitters; it stays null until the
        /// template is applied.
        /// </summary>
        protected Grid m_partMainGrid;

        /// <summary>
        /// The splitter at list index i sits in grid row i. The list is only appended to, by
        /// CheckRowAndSplitter.
        /// </summary>
        protected List<GridSplitter> m_lstGridSplitters = new List<GridSplitter>();
        /// <summary>
        /// Set around writes this control makes itself, so the width handlers do not treat them as
        /// outside changes.
        /// </summary>
        protected bool m_bInternalWidthChanges = false;
        /// <summary>
        /// Items mirroring the view model's Panels list; it is rebuilt when Column changes and null
        /// while no column is set.
        /// </summary>
        protected IFWSynchronizedCollection<IPanel, WorkspaceColumnItem> m_refPanelControls;

        /// <summary>
        /// Parent grid column driven by ColumnWidth, captured once in OnLoaded. It stays null if
        /// the control is not in a single-span Grid column.
        /// </summary>
        protected ColumnDefinition m_refParentColumnDefinition;

        /// <summary>
        /// Set from the moment an animated visibility or width change is scheduled. The hide flag
        /// is cleared when the hide storyboard ends, the width flag once its storyboard starts, and
        /// the show flag when the show storyboard ends.
        /// </summary>
        protected bool m_bHideAnimationPending;
        protected bool m_bWidthAnimationPending;
        protected bool m_bShowAnimationPending;

        /// <summary>
        /// Each storyboard field is non-null only between the start of its storyboard and its
        /// completion handler; OnRenderSizeChanged checks all three.
        /// </summary>
        protected Storyboard m_refShowStoryboard;
        protected Storyboard m_refHideStoryboard;
        protected Storyboard m_refColumnWidthStoryboard;
        
        #endregion
    }
}
