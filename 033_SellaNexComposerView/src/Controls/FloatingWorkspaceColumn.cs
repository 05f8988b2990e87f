/*
 * Provides a workspace column that shows a panel as a temporary overlay, which the user can resize
 * and which closes when the user clicks elsewhere. When its template grid is built, it adds one
 * invisible resize thumb on the edge away from its slide-in side. Dragging that thumb changes
 * Width, limited by MinWidth and by the Settings range of the first visible panel. While the
 * column is visible it listens for PreviewMouseDown on every window open at that moment. A press
 * outside the column hides the visible panel unless the clicked element opts out through the
 * inherited attached property or is bound to one of the column's panels.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SellaNex.Common;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Common.Workspace.Toolbar;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Controls;

namespace SellaNex.Composer.View.Controls
{
    public class FloatingWorkspaceColumn : WorkspaceColumn
    {
        #region Attached properties

        public static bool GetHideTemporaryPanelOnClick(DependencyObject d)
        {
            return (bool)d.GetValue(HideTemporaryPanelOnClickProperty);
        }

        public static void SetHideTemporaryPanelOnClick(DependencyObject d, bool value)
        {
            d.SetValue(HideTemporaryPanelOnClickProperty, value);
        }

        /// <summary>
        /// Inherited attached flag, default true. Setting it to false on an element also applies to
        /// that element's descendants, so presses inside that subtree leave the panel open.
        /// </summary>
        public static readonly DependencyProperty HideTemporaryPanelOnClickProperty =
            DependencyProperty.RegisterAttached("HideTemporaryPanelOnClick", typeof (bool),
                typeof (FloatingWorkspaceColumn),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits,
                    OnHideTemporaryPanelOnClickChanged));

        /// <summary>
        /// Copies the new value onto the nearest FloatingPanelWindow ancestor, so setting it on an
        /// element inside a floating window also sets it on that window.
        /// </summary>
        private static void OnHideTemporaryPanelOnClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldHideTemporaryPanelOnClick = (bool)e.OldValue;
            bool newHideTemporaryPanelOnClick = (bool)d.GetValue(HideTemporaryPanelOnClickProperty);

            var refFrameworkElement = (d as FrameworkElement);
            if (refFrameworkElement != null)
            {
                FloatingPanelWindow refWindow = refFrameworkElement.FindAncestor<FloatingPanelWindow>();
                if (refWindow != null)
                {
                    SetHideTemporaryPanelOnClick(refWindow, newHideTemporaryPanelOnClick);
                }
            }
        }
        #endregion

        #region Constructors

        public FloatingWorkspaceColumn()
           
        {
        }

        #endregion

        #region Members

        /// <summary>
        /// Fully transparent but hit-testable, so only the SizeWE cursor shows where the 3-pixel
        /// resize strip is.
        /// </summary>
        protected Thumb m_refRightAnchor = new Thumb()
            {
                Cursor = Cursors.SizeWE, 
                VerticalAlignment = VerticalAlignment.Stretch, 
                Width = 3, 
                HorizontalAlignment = HorizontalAlignment.Right,
                Opacity = 0, 
                IsHitTestVisible = true
            };
        protected Thumb m_refLeftAnchor = new Thumb()
            {
                Cursor = Cursors.SizeWE, 
                VerticalAlignment = VerticalAlignment.Stretch,
                Width = 3,
                HorizontalAlignment = HorizontalAlignment.Left,
                Opacity = 0, 
                IsHitTestVisible = true
            };

        /// <summary>
        /// Windows subscribed by ListenToAllWindows, kept so that unsubscribing touches exactly the
        /// same set; null when nothing is subscribed.
        /// </summary>
        private Window[] _listenedWindows;
        #endregion

        #region Methods
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_refRightAnchor.DragDelta += OnRightAnchorDragDelta;
            m_refLeftAnchor.DragDelta += OnLeftAnchorDragDelta;
        }

        /// <summary>
        /// Drops the window subscriptions, because each window's event keeps a reference to this
        /// column while subscribed.
        /// </summary>
        public override void OnUnloaded(object sender, RoutedEventArgs args)
        {
            base.OnUnloaded(sender, args);
            UnlistenAllWindows();
        }

        /// <summary>
        /// Adds only the anchor opposite AnimationSide: a column sliding in from the left gets its
        /// handle on its right edge, and the reverse for the right side.
        /// </summary>
        public override void InitializeMainGrid()
        {
            base.InitializeMainGrid();

            if (m_partMainGrid != null && m_refPanelControls != null)
            {
                if (AnimationSide == IFWOrientation.Left && !m_partMainGrid.Children.Contains(m_refRightAnchor))
                {
                    // A UIElement can have only one parent panel, so the thumb is removed from any
                    // earlier grid before it is added to the current one.
                    if (m_refRightAnchor.Parent is Panel)
                    {
                        (m_refRightAnchor.Parent as Panel).Children.Remove(m_refRightAnchor);
                    }
                    m_partMainGrid.Children.Add(m_refRightAnchor);
                    // Z-index 1 keeps the thumb above the panel content in the same grid, so it
                    // still receives the drag.
                    Panel.SetZIndex(m_refRightAnchor, 1);
                }
                else if (AnimationSide == IFWOrientation.Right && !m_partMainGrid.Children.Contains(m_refLeftAnchor))
                {
                    if (m_refLeftAnchor.Parent is Panel)
                    {
                        (m_refLeftAnchor.Parent as Panel).Children.Remove(m_refLeftAnchor);
                    }
                    m_partMainGrid.Children.Add(m_refLeftAnchor);
                    Panel.SetZIndex(m_refLeftAnchor, 1);
                }
            }
        }

        /// <summary>
        /// Applies the new column width straight to Width, without calling the base handler.
        /// </summary>
        protected override void OnColumnWidthChanged(int oldColumnWidth, int newColumnWidth)
        {
            Width = newColumnWidth;
        }

        /// <summary>
        /// Window listening follows the column's visibility, so clicks are watched only while a
        /// panel can be shown.
        /// </summary>
        protected override void OnColumnIsVisibleChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            base.OnColumnIsVisibleChanged(sender, args);
            if(args.NewValue == true) ListenToAllWindows();
            else UnlistenAllWindows();
        }
        #endregion

        #region Events handlers

        /// <summary>
        /// The tunnelling preview event sees presses before any element can handle them. The panel
        /// is closed only when the source is a FrameworkElement inside a window and the mouse is
        /// not over this column.
        /// </summary>
        private void OnPreviewMouseDown_Windows(object sender, MouseButtonEventArgs e)
        {
            var refFrameworkElement = e.OriginalSource as FrameworkElement;
            if (refFrameworkElement != null)
            {
                Window refWindow = refFrameworkElement.GetWindow();
                if (refWindow != null)
                {
                    if (!IsMouseOver)
                    {
                        CloseCurrentPanel(e.OriginalSource);
                    }
                }
            }
        }

        /// <summary>
        /// The delta is first limited so Width stays at least MinWidth. For example, with Width
        /// 200, MinWidth 50 and HorizontalChange −180, Max(50, 20) gives 50, so the delta is −150.
        /// If the visible panel has Settings, a step whose result would fall outside its
        /// MinWidth–MaxWidth range is dropped entirely rather than clamped.
        /// </summary>
        private void OnRightAnchorDragDelta(object sender, DragDeltaEventArgs e)
        {
            double dbDeltaWidth = System.Math.Max(MinWidth, (Width + e.HorizontalChange)) - Width;

            if (Column != null && Column.Panels != null)
            {
                IPanel refCurrentPanel = Column.Panels.Where(panel => panel.IsVisible).FirstOrDefault();
                if (refCurrentPanel != null && refCurrentPanel.Settings != null)
                {
                    if (Width + dbDeltaWidth <= refCurrentPanel.Settings.MaxWidth)
                    {
                        if (Width + dbDeltaWidth >= refCurrentPanel.Settings.MinWidth)
                        {
                            Width += dbDeltaWidth;
                        }
                    }
                }
                else
                {
                    Width += dbDeltaWidth;
                }
            }
            else
            {
                Width += dbDeltaWidth;   
            }
        }

        /// <summary>
        /// Same rules as the right anchor, but the change is subtracted, so dragging the left edge
        /// leftwards widens the column. For example, Width 200 and HorizontalChange −30 gives 230.
        /// </summary>
        private void OnLeftAnchorDragDelta(object sender, DragDeltaEventArgs e)
        {
            double dbDeltaWidth = System.Math.Max(MinWidth, (Width - e.HorizontalChange)) - Width;
            
            if (Column != null && Column.Panels != null)
            {
                IPanel refCurrentPanel = Column.Panels.Where(panel => panel.IsVisible).FirstOrDefault();
                if (refCurrentPanel != null && refCurrentPanel.Settings != null)
                {
                    if (Width + dbDeltaWidth <= refCurrentPanel.Settings.MaxWidth)
                    {
                        if (Width + dbDeltaWidth >= refCurrentPanel.Settings.MinWidth)
                        {
                            Width += dbDeltaWidth;
                        }
                    }
                }
                else
                {
                    Width += dbDeltaWidth;
                }
            }
            else
            {
                Width += dbDeltaWidth;
            }
        }
        #endregion

        #region Private methods

        private void ListenToAllWindows()
        {
            if (Application.Current != null)
            {
                // Copies the window collection at this moment, so windows opened later are not
                // subscribed until the column becomes visible again.
                _listenedWindows = new Window[Application.Current.Windows.Count];
                Application.Current.Windows.CopyTo(_listenedWindows, 0);
                foreach (Window refWindow in _listenedWindows)
                {
                    refWindow.PreviewMouseDown += OnPreviewMouseDown_Windows;
                }
            }
        }

        private void UnlistenAllWindows()
        {
            if (_listenedWindows != null)
            {
                foreach (Window refWindow in _listenedWindows)
                {
                    refWindow.PreviewMouseDown -= OnPreviewMouseDown_Windows;
                }
                // Clearing the array makes a second call do nothing, so unload and a visibility
                // change can both call this.
                _listenedWindows = null;
                
            }
        }

        /// <summary>
        /// Decides whether a press outside the column should hide the first visible panel. The
        /// panel stays open if the source's inherited flag is false. It also stays open if the
        /// source's DataContext is an IPanel, or a PanelControllerVM whose Panel is, that is the
        /// current panel or any panel in this column.
        /// </summary>
        private void CloseCurrentPanel(object refOriginalSource)
        {
            if (Column != null && Column.Panels != null)
            {
                IPanel refCurrentPanel = Column.Panels.Where(panel => panel.IsVisible).FirstOrDefault();
                if (refCurrentPanel != null)
                {
                    bool bPopupShouldBeClosed = true;

                    var refFrameworkElement = refOriginalSource as FrameworkElement;
                    if (refFrameworkElement != null)
                    {
                        bool bHideTemporaryPanelOnClick = GetHideTemporaryPanelOnClick(refFrameworkElement);
                        if (!bHideTemporaryPanelOnClick)
                        {
                            bPopupShouldBeClosed = false;
                        }

                        var refPanel = refFrameworkElement.DataContext as IPanel;
                        if (refPanel == null)
                        {
                            var refPanelController = refFrameworkElement.DataContext as PanelControllerVM;
                            if (refPanelController != null)
                            {
                                refPanel = refPanelController.Panel;
                            }
                        }
                        if (refPanel == refCurrentPanel)
                        {
                            bPopupShouldBeClosed = false;
                        }
                        else if (refPanel != null
                            && Column.Panels.Contains(refPanel))
                        {
                            bPopupShouldBeClosed = false;
                        }
                    }

                    // The panel is hidden by clearing its IsVisible flag; this column does not
                    // change its own visibility here.
                    if (bPopupShouldBeClosed)
                        refCurrentPanel.IsVisible = false;
                }
            }
        }
        #endregion
    }
}
