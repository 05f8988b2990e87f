/*
 * Shows a bar of minimized panels in one column of a parent Grid and animates that column open and
 * shut when the bar's view model changes visibility. Each IPanel in the view model's Items is
 * mirrored as a MinimizedPanelControl through a synchronized collection. Each control is placed in
 * the PART_MainGrid template grid, which gains Auto rows on demand up to the panel controller's
 * Index. The ColumnWidth dependency property drives the parent ColumnDefinition's pixel width, and
 * the show and hide storyboards animate it together with the grid's margin. OnLoaded finds the
 * parent column, while OnApplyTemplate and a MinimizedBar change each call InitializeMainGrid,
 * which does its work only once both the grid and the data are present.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SellaNex.Common;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

namespace SellaNex.Composer.View.Controls
{
    /// <summary>
    /// Requires a Grid named PART_MainGrid in the template; without it, no controls are placed and
    /// visibility changes switch state at once instead of animating.
    /// </summary>
    [TemplatePart(Name = "PART_MainGrid", Type = typeof(Grid))]
    public class MinimizedBarControl : Control
    {
        #region Dependency properties

        public static readonly DependencyProperty MinimizedBarProperty =
            DependencyProperty.Register("MinimizedBar", typeof(MinimizedBarVM), typeof(MinimizedBarControl),
                new FrameworkPropertyMetadata(null, OnMinimizedBarChanged));

        /// <summary>
        /// Integer pixel width that OnColumnWidthChanged copies into the parent ColumnDefinition.
        /// The storyboards animate it with Int32Animation.
        /// </summary>
        public static readonly DependencyProperty ColumnWidthProperty =
            DependencyProperty.Register("ColumnWidth", typeof(int), typeof(MinimizedBarControl),
                new FrameworkPropertyMetadata(0, OnColumnWidthChanged, CoerceColumnWidth));

        /// <summary>
        /// Chooses the edge the content slides from when shown and towards when hidden. Left
        /// offsets the left margin and Right offsets the right margin.
        /// </summary>
        public static readonly DependencyProperty AnimationSideProperty =
            DependencyProperty.Register("AnimationSide", typeof(IFWOrientation), typeof(MinimizedBarControl), 
                new FrameworkPropertyMetadata(IFWOrientation.Left));
        #endregion

        #region Properties

        public MinimizedBarVM MinimizedBar
        {
            get { return (MinimizedBarVM)GetValue(MinimizedBarProperty); }
            set { SetValue(MinimizedBarProperty, value); }
        }

        public int ColumnWidth
        {
            get { return (int)GetValue(ColumnWidthProperty); }
            set { SetValue(ColumnWidthProperty, value); }
        }

        public IFWOrientation AnimationSide
        {
            get { return (IFWOrientation)GetValue(AnimationSideProperty); }
            set { SetValue(AnimationSideProperty, value); }
        }
        #endregion

        #region Constructors

        public MinimizedBarControl()
        {
            // The handler unsubscribes itself, so the parent-column lookup runs only on the first
            // Loaded.
            Loaded += OnLoaded;
        }

        #endregion

        #region Members
        /// <summary>
        /// Length in milliseconds of both the width and margin animations.
        /// </summary>
        public const double ANIMATION_DURATION = 200;

        protected Grid m_partMainGrid;
        protected IFWSynchronizedCollection<IPanel, MinimizedPanelControl> m_refMinimizedPanelControls;

        /// <summary>
        /// Parent grid column whose Width follows ColumnWidth. It stays null until OnLoaded finds a
        /// Grid parent with enough columns.
        /// </summary>
        protected ColumnDefinition m_refParentColumnDefinition = null;
        /// <summary>
        /// Parent column's MinWidth saved while the bar is hidden so the column can shrink to 0. A
        /// value of 0 means there is nothing to restore, because each restore checks for a value
        /// greater than 0.
        /// </summary>
        protected int m_nSavedMinWidth;

        protected Storyboard m_refColumnWidthStoryboard;
        protected Storyboard m_refHideStoryboard;
        protected Storyboard m_refShowStoryboard;
        #endregion

        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_partMainGrid = GetTemplateChild("PART_MainGrid") as Grid;
            InitializeMainGrid();
        }

        /// <summary>
        /// Uses this control's Grid.Column index in the visual parent Grid and ignores indexes past
        /// the defined columns. A hidden bar gets MinWidth 0 so its column can be 0 wide, and the
        /// column starts at the current ColumnWidth.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs args)
        {
            Loaded -= OnLoaded;

            Grid refParentGrid = (VisualParent as Grid);
            if (refParentGrid != null)
            {
                int nColumnIndex = Grid.GetColumn(this);
                if (nColumnIndex < refParentGrid.ColumnDefinitions.Count)
                {
                    m_refParentColumnDefinition = refParentGrid.ColumnDefinitions[nColumnIndex];
                    if (MinimizedBar != null)
                    {
                        if (!MinimizedBar.IsVisible)
                        {
                            m_nSavedMinWidth = (int)m_refParentColumnDefinition.MinWidth;
                            m_refParentColumnDefinition.MinWidth = 0;
                        }
                        m_refParentColumnDefinition.Width = new GridLength(ColumnWidth);
                    }
                }
            }
        }

        /// <summary>
        /// Factory the synchronized collection calls for each IPanel. The template selector chooses
        /// the minimized look per panel.
        /// </summary>
        private MinimizedPanelControl CreateMinimizedPanelControl(IPanel item)
        {
            var refMinimizedPanelControl = new MinimizedPanelControl() { Panel = item };
            refMinimizedPanelControl.ContentTemplateSelector = new PanelMinimizedTemplateSelector();
            return refMinimizedPanelControl;
        }

        private void FinalizeRemoveMinimizedPanelControl(MinimizedPanelControl item)
        {

        }

        /// <summary>
        /// A control needs a panel controller because its Index gives the grid row. Rows are added
        /// first so that row exists before the control joins the grid.
        /// </summary>
        private void OnMinimizedPanelControlAdded(object sender, IFWGenericEventArgs<object> args)
        {
            var refMinimizedPanelControl = args.Param as MinimizedPanelControl;

            if (refMinimizedPanelControl != null && refMinimizedPanelControl.Panel != null && refMinimizedPanelControl.Panel.Controller != null
                && m_partMainGrid != null && m_partMainGrid.Children != null)
            {
                CheckRow(refMinimizedPanelControl.Panel.Controller.Index);
                m_partMainGrid.Children.Add(refMinimizedPanelControl);
            }

        }

        private void OnMinimizedPanelControlRemoved(object sender, IFWGenericEventArgs<object> args)
        {
            var refMinimizedPanelControl = args.Param as MinimizedPanelControl;

            if (refMinimizedPanelControl != null && m_partMainGrid != null && m_partMainGrid.Children != null)
            {
                m_partMainGrid.Children.Remove(refMinimizedPanelControl);
            }
        }

        #region MinimizedBarProperty

        /// <summary>
        /// Static property callback that forwards the old and new view models to the instance
        /// method.
        /// </summary>
        private static void OnMinimizedBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMinimizedBarControl = d as MinimizedBarControl;
            var oldMinimizedBar = (MinimizedBarVM)e.OldValue;
            var newMinimizedBar = refMinimizedBarControl.MinimizedBar;
            refMinimizedBarControl.OnMinimizedBarChanged(oldMinimizedBar, newMinimizedBar);
        }

        /// <summary>
        /// Tears down the old view model's visibility subscription and mirrored collection, then
        /// builds a new collection bound to the new view model's "Items". InitializeMainGrid places
        /// the controls that already exist, and only after that are the add and remove handlers
        /// attached.
        /// </summary>
        protected virtual void OnMinimizedBarChanged(MinimizedBarVM oldMinimizedBar, MinimizedBarVM newMinimizedBar)
        {
            if (oldMinimizedBar != null)
            {
                oldMinimizedBar.IsVisibleChanged -= OnMinimizedBarIsVisibleChanged;

                if (m_refMinimizedPanelControls != null)
                {
                    m_refMinimizedPanelControls.Dispose();
                    m_refMinimizedPanelControls.ItemAdded -= OnMinimizedPanelControlAdded;
                    m_refMinimizedPanelControls.ItemRemoved -= OnMinimizedPanelControlRemoved;
                    m_refMinimizedPanelControls = null;
                }
            }

            if (newMinimizedBar != null)
            {
                newMinimizedBar.IsVisibleChanged += OnMinimizedBarIsVisibleChanged;

                m_refMinimizedPanelControls =
                    new IFWSynchronizedCollection<IPanel, MinimizedPanelControl>(newMinimizedBar, "Items", CreateMinimizedPanelControl, FinalizeRemoveMinimizedPanelControl);

                InitializeMainGrid();

                m_refMinimizedPanelControls.ItemAdded += OnMinimizedPanelControlAdded;
                m_refMinimizedPanelControls.ItemRemoved += OnMinimizedPanelControlRemoved;
                
            }
        }

        #endregion

        #region ColumnWidthProperty

        /// <summary>
        /// Static property callback that forwards the old and new widths to the instance method.
        /// </summary>
        private static void OnColumnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var refMinimizedBarControl = d as MinimizedBarControl;
            var oldColumnWidth = (int)e.OldValue;
            var newColumnWidth = refMinimizedBarControl.ColumnWidth;
            refMinimizedBarControl.OnColumnWidthChanged(oldColumnWidth, newColumnWidth);
        }

        /// <summary>
        /// Before OnLoaded finds the column, changes are not applied; OnLoaded then sets the width
        /// from ColumnWidth.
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
            var refMinimizedBarControl = d as MinimizedBarControl;
            return (int)value;
        }
        #endregion

        /// <summary>
        /// When the template grid and view model exist, the change is animated through a named task
        /// whose key includes this instance's hash code. Otherwise the state is switched at once.
        /// When hiding, MinWidth is saved and zeroed before anything else so the column can shrink
        /// below it during the animation; when showing, it is restored only after the show
        /// completes.
        /// </summary>
        private void OnMinimizedBarIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            if (args.NewValue == true)
            {
                if (m_partMainGrid != null && MinimizedBar != null)
                {
                    IFWNamedTask.AddNamedTask("MinimizedBarAnimation_" + GetHashCode(), 100, StartShowAnimation);
                }
                else
                {
                    if (m_refParentColumnDefinition != null && m_nSavedMinWidth > 0)
                    {
                        m_refParentColumnDefinition.MinWidth = m_nSavedMinWidth;
                        m_nSavedMinWidth = 0;
                    }

                    Visibility = Visibility.Visible;
                    ColumnWidth = MinimizedBar.Width;
                }
            }
            else
            {

                if (m_refParentColumnDefinition != null)
                {
                    m_nSavedMinWidth = (int)m_refParentColumnDefinition.MinWidth;
                    m_refParentColumnDefinition.MinWidth = 0;
                }

                if (m_partMainGrid != null && MinimizedBar != null)
                {
                    IFWNamedTask.AddNamedTask("MinimizedBarAnimation_" + GetHashCode(), 100, StartHideAnimation);
                }
                else
                {
                    Visibility = Visibility.Collapsed;
                    ColumnWidth = 0;
                }
            }
        }

        /// <summary>
        /// Moves each mirrored control out of any earlier parent, such as a previous template's
        /// grid, into the current grid. It then matches Visibility, MinWidth and ColumnWidth to the
        /// view model without animation.
        /// </summary>
        private void InitializeMainGrid()
        {
            if (m_partMainGrid != null && m_refMinimizedPanelControls != null)
            {
                foreach (MinimizedPanelControl refMinimizedPanelControl in m_refMinimizedPanelControls)
                {
                    if (refMinimizedPanelControl.Panel != null && refMinimizedPanelControl.Panel.Controller != null)
                    {
                        Panel refParent = refMinimizedPanelControl.Parent as Panel;
                        if (refParent != null)
                        {
                            refParent.Children.Remove(refMinimizedPanelControl);
                        }
                        CheckRow(refMinimizedPanelControl.Panel.Controller.Index);
                        m_partMainGrid.Children.Add(refMinimizedPanelControl);
                    }
                }
            }

            if (m_partMainGrid != null && MinimizedBar != null)
            {
                Visibility = MinimizedBar.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                if (m_refParentColumnDefinition != null && MinimizedBar.IsVisible == false)
                {
                    m_nSavedMinWidth = (int)m_refParentColumnDefinition.MinWidth;
                    m_refParentColumnDefinition.MinWidth = 0;
                }

                if (MinimizedBar.IsVisible)
                {
                    ColumnWidth = MinimizedBar.Width;
                }
                else
                {
                    ColumnWidth = 0;
                }
            }    
        }

        /// <summary>
        /// Appends Auto-height rows until requiredIndex is a valid row. For example, with 2 rows
        /// and index 4, three rows are added, giving 5.
        /// </summary>
        private void CheckRow(int requiredIndex)
        {
            if (MinimizedBar == null)
                return;

            while (m_partMainGrid != null
                && requiredIndex >= m_partMainGrid.RowDefinitions.Count)
            {
                m_partMainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            }
        }
        #endregion

        #region Animations

        /// <summary>
        /// The build runs at Normal priority and the start is queued at the lower Loaded priority,
        /// so the storyboard begins after it has been built.
        /// </summary>
        protected void StartShowAnimation()
        {
            this.InvokeOnUIThread(() =>
                {
                    // A non-null hide storyboard means a hide is still running. It is stopped, and
                    // the slide then starts from the current margin rather than fully off-screen,
                    // so a reversal continues smoothly.
                    bool bHideAnimationComming = false;
                    if (m_refHideStoryboard != null)
                    {
                        m_refHideStoryboard.Stop(this);
                        bHideAnimationComming = true;
                    }

                    if (m_refColumnWidthStoryboard != null)
                    {
                        m_refColumnWidthStoryboard.Stop(this);
                    }

                    // Fixes the grid at the bar's full width so its content does not reflow while
                    // the column grows, and clipping hides the part still outside.
                    m_partMainGrid.Width = MinimizedBar.Width;
                    Visibility = Visibility.Visible;
                    ClipToBounds = true;

                    var widthAnimation = new Int32Animation(ColumnWidth, MinimizedBar.Width,
                        TimeSpan.FromMilliseconds(ANIMATION_DURATION)) { EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut } };

                    Thickness startThickness = m_partMainGrid.Margin;
                    // For example, with bar width 40 on the Left side, the margin starts at
                    // (−40,0,0,0) and eases to 0 while ColumnWidth goes from its current value to
                    // 40.
                    if (!bHideAnimationComming)
                    {
                        if (AnimationSide == IFWOrientation.Left)
                        {
                            startThickness = new Thickness(-MinimizedBar.Width, 0, 0, 0);
                        }
                        else if (AnimationSide == IFWOrientation.Right)
                        {
                            startThickness = new Thickness(0, 0, -MinimizedBar.Width, 0);
                        }
                    }

                    var translateAnimation = new ThicknessAnimation(startThickness, new Thickness(0),
                        TimeSpan.FromMilliseconds(ANIMATION_DURATION)) { EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut } };

                    Storyboard.SetTarget(widthAnimation, this);
                    Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(ColumnWidthProperty));
                    Storyboard.SetTarget(translateAnimation, m_partMainGrid);
                    Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("(FrameworkElement.Margin)"));

                    // With FillBehavior Stop, animated values revert when the storyboard ends, so
                    // the completion handler sets the final values itself.
                    m_refShowStoryboard = new Storyboard() { FillBehavior = FillBehavior.Stop };
                    m_refShowStoryboard.Children.Add(widthAnimation);
                    m_refShowStoryboard.Children.Add(translateAnimation);
                    m_refShowStoryboard.Completed += OnShowStoryboardCompleted;
                }, System.Windows.Threading.DispatcherPriority.Normal);

            this.InvokeOnUIThread(() =>
            {
                if (m_refShowStoryboard != null)
                {
                    // Begins as controllable with this control as the owner, which lets the later
                    // Stop(this) calls halt it.
                    m_refShowStoryboard.Begin(this, true);
                }
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Sets final values explicitly: NaN returns the grid to automatic width, and the saved
        /// MinWidth is restored now that the column is at full width.
        /// </summary>
        private void OnShowStoryboardCompleted(object sender, EventArgs eventArgs)
        {
            m_refShowStoryboard.Stop(this);
            m_refShowStoryboard = null;

            m_partMainGrid.Width = double.NaN;
            m_partMainGrid.Margin = new Thickness(0);
            ColumnWidth = MinimizedBar.Width;
            ClipToBounds = false;

            if (m_refParentColumnDefinition != null && m_nSavedMinWidth > 0)
            {
                m_refParentColumnDefinition.MinWidth = m_nSavedMinWidth;
                m_nSavedMinWidth = 0;
            }
        }

        /// <summary>
        /// Mirrors the show animation but builds and starts in one dispatcher call. Any exception,
        /// such as one caused by a missing grid or view model, is logged instead of thrown.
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
                        }

                        m_partMainGrid.Width = MinimizedBar.Width;
                        ClipToBounds = true;

                        var widthAnimation = new Int32Animation(ColumnWidth, 0, TimeSpan.FromMilliseconds(ANIMATION_DURATION)) { EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut } };

                        // Starts from a zero thickness so that the sides not being offset keep a
                        // margin of 0.
                        Thickness endThickness = new Thickness();
                        if (AnimationSide == IFWOrientation.Left)
                        {
                            endThickness = new Thickness(-MinimizedBar.Width, 0, 0, 0);
                        }
                        else if (AnimationSide == IFWOrientation.Right)
                        {
                            endThickness = new Thickness(0, 0, -MinimizedBar.Width, 0);
                        }
                        // Slides from the current margin, so a hide that interrupts a show
                        // continues from where the show stopped.
                        var translateAnimation = new ThicknessAnimation(m_partMainGrid.Margin, endThickness, TimeSpan.FromMilliseconds(ANIMATION_DURATION)) { EasingFunction = new CubicEase() { EasingMode = EasingMode.EaseInOut } };

                        Storyboard.SetTarget(widthAnimation, this);
                        Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(ColumnWidthProperty));
                        Storyboard.SetTarget(translateAnimation, m_partMainGrid);
                        Storyboard.SetTargetProperty(translateAnimation, new PropertyPath("(FrameworkElement.Margin)"));

                        m_refHideStoryboard = new Storyboard() { FillBehavior = FillBehavior.Stop };
                        m_refHideStoryboard.Children.Add(widthAnimation);
                        m_refHideStoryboard.Children.Add(translateAnimation);
                        m_refHideStoryboard.Completed += OnHideStoryboardCompleted;
                        m_refHideStoryboard.Begin(this, true);
                    }
                    catch (Exception e)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Error while hiding workspace column.", e);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Resets the grid to automatic width and zero margin, then collapses the control at width
        /// 0.
        /// </summary>
        private void OnHideStoryboardCompleted(object sender, EventArgs eventArgs)
        {
            m_refHideStoryboard.Stop(this);
            m_refHideStoryboard = null;

            m_partMainGrid.Width = double.NaN;
            m_partMainGrid.Margin = new Thickness(0);
            ColumnWidth = 0;
            Visibility = Visibility.Collapsed;
            ClipToBounds = false;
        }
        #endregion
    }
}
