/*
 * A WPF panel lays out realized asset items as a grid that grows along one axis, with a fixed
 * number of rows (horizontal axis) or columns (vertical axis) across the other. It listens to the
 * collection view model for item count changes, to the grid view model for size, spacing, axis,
 * order and alignment changes, and to a parent ScrollViewer for scrolling; each handler drops the
 * matching caches and invalidates layout. MeasureOverride takes the grid extent from
 * CalculateExtent, which caches it, measures children at the item size and clamps the cross-axis
 * extent to the viewport. ArrangeOverride places the n-th child as item FirstRealizedItemIndex + n
 * and caches each rectangle by item index. UpdateVisibleItemsProperties turns the scroll offset
 * and viewport into the index window the collection should keep realized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using SellaNex.Assets.Collections.CollectionViews;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Provides a class that represents the IFW generic class for grid panels.
    /// </summary>
    public class IFWAssetGridCollectionItemsHost : Panel
    {
        //
        // Protected fields
        //

        /// <remarks>The size of the entire collection.</remarks>
        protected Size m_extent;

        /// <remarks>The size of the client area of the parent scroll viewer.</remarks>
        protected Size m_viewport;

        /// <remarks>Dirty flag used to know when the measures are valid.</remarks>
        protected bool m_bAreChildrenMeasureValid;

        /// <remarks>Dirty flag used to know when the scroll info is valid.</remarks>
        protected bool m_bIsExtendMeasureValid;

        /// <remarks>The unclamped grid size stored while the extent cache is valid.</remarks>
        private Size m_calculatedExtent;

        //
        // Public properties
        //

        /// <summary>
        /// Gets or sets the Collection property.
        /// </summary>
        /// <remarks>
        /// This dependency property indicates the collection being handled by this panel.
        /// </remarks>
        [Category("IFWScrollCollectionItemsHost Properties")]
        [Description("Gets or sets the Collection property. This dependency property indicates the collection being handled by this panel.")]
        public IFWCollectionVM Collection
        {
            get
            {
                return (IFWCollectionVM)this.GetValue(CollectionProperty);
            }
            set
            {
                this.SetValue(CollectionProperty, value);
            }
        }
        /// <summary>
        /// Identifies the Collection dependency property.
        /// </summary>
        public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register("Collection",     // CLR property name
                                                                                                    typeof(IFWCollectionVM),    // CLR property type
                                                                                                    typeof(IFWAssetGridCollectionItemsHost),     // Owner class
                                                                                                    new FrameworkPropertyMetadata    // Framework-level metadata
                                                                                                    (
                                                                                                        null,
                                                                                                        OnCollectionChanged,
                                                                                                        null
                                                                                                    ));
        /// <summary>
        /// Relays a dependency property change to the IFWAssetGridCollectionItemsHost.
        /// </summary>
        /// <param name="d">The panel that owns the property.</param>
        /// <param name="e">The property change event data.</param>
        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is read back through the CLR property rather than from e.NewValue;
            // either way the instance overload does the rewiring.
            IFWAssetGridCollectionItemsHost refTypedDObject = (IFWAssetGridCollectionItemsHost)d;

            IFWCollectionVM oldValue = (IFWCollectionVM)e.OldValue;
            IFWCollectionVM newValue = refTypedDObject.Collection;

            refTypedDObject.OnCollectionChanged(oldValue, newValue);
        }
        /// <summary>
        /// When overridden in a derived class, is invoked whenever the effective value of the Collection property changes.
        /// </summary>
        /// <param name="oldCollection">The previous Collection.</param>
        /// <param name="newCollection">The new Collection.</param>
        protected virtual void OnCollectionChanged(IFWCollectionVM oldCollection, IFWCollectionVM newCollection)
        {
            // Moves the ItemsCountChanged subscription to the new collection, so count changes
            // from a detached collection no longer reach this panel; a null new value just
            // detaches.
            if (oldCollection != null)
            {
                oldCollection.ItemsCountChanged -= new IFWPropertyChangedEventHandler<long>(OnCollectionItemsCountChanged);
            }

            if (newCollection != null)
            {
                newCollection.ItemsCountChanged += new IFWPropertyChangedEventHandler<long>(OnCollectionItemsCountChanged);
            }

            // Recomputes the realized window against the new collection; this does nothing yet if
            // the scroll viewer or a measured viewport width is missing.
            UpdateVisibleItemsProperties();

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }

        /// <summary>
        /// Gets or sets the CollectionViewVM property.
        /// </summary>
        /// <remarks>
        /// This dependency property indicates the viewmodel of the collection view.
        /// </remarks>
        [Category("IFWAssetGridCollectionItemsHost Properties")]
        [Description("Gets or sets the CollectionViewVM property. This dependency property indicates the viewmodel of the collection view.")]
        public IFWAssetGridCollectionViewVM CollectionViewVM
        {
            get
            {
                return (IFWAssetGridCollectionViewVM)this.GetValue(CollectionViewVMProperty);
            }
            set
            {
                this.SetValue(CollectionViewVMProperty, value);
            }
        }
        /// <summary>
        /// Identifies the CollectionViewVM dependency property.
        /// </summary>
        public static readonly DependencyProperty CollectionViewVMProperty = DependencyProperty.Register("CollectionViewVM",     // CLR property name
                                                                                                         typeof(IFWAssetGridCollectionViewVM),    // CLR property type
                                                                                                         typeof(IFWAssetGridCollectionItemsHost),     // Owner class
                                                                                                         new FrameworkPropertyMetadata    // Framework-level metadata
                                                                                                         (
                                                                                                             null,
                                                                                                             OnCollectionViewVMChanged,
                                                                                                             null
                                                                                                         ));
        /// <summary>
        /// Relays a dependency property change to the IFWAssetGridCollectionItemsHost.
        /// </summary>
        /// <param name="d">The panel that owns the property.</param>
        /// <param name="e">The property change event data.</param>
        private static void OnCollectionViewVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetGridCollectionItemsHost refTypedDObject = (IFWAssetGridCollectionItemsHost)d;

            IFWAssetGridCollectionViewVM oldValue = (IFWAssetGridCollectionViewVM)e.OldValue;
            IFWAssetGridCollectionViewVM newValue = refTypedDObject.CollectionViewVM;

            refTypedDObject.OnCollectionViewVMChanged(oldValue, newValue);
        }
        /// <summary>
        /// Invoked whenever the effective value of the CollectionViewVM property changes.
        /// </summary>
        /// <param name="oldCollectionViewVM">The old IFWAssetGridCollectionViewVM instance.</param>
        /// <param name="newCollectionViewVM">The new IFWAssetGridCollectionViewVM instance.</param>
        protected void OnCollectionViewVMChanged(IFWAssetGridCollectionViewVM oldCollectionViewVM, IFWAssetGridCollectionViewVM newCollectionViewVM)
        {
            // Every handler attached below is detached here from the same set of events, so
            // swapping view models never leaves the panel listening to two of them.
            if (oldCollectionViewVM != null)
            {
                oldCollectionViewVM.ItemWidthChanged -= new IFWPropertyChangedEventHandler<double>(OnCollectionItemWidthChanged);
                oldCollectionViewVM.ItemHeightChanged -= new IFWPropertyChangedEventHandler<double>(OnCollectionItemHeightChanged);
                oldCollectionViewVM.AxisChanged -= new IFWPropertyChangedEventHandler<IFWAxis>(OnCollectionAxisChanged);
                oldCollectionViewVM.RowsChanged -= new IFWPropertyChangedEventHandler<int>(OnCollectionRowsChanged);
                oldCollectionViewVM.ColumnsChanged -= new IFWPropertyChangedEventHandler<int>(OnCollectionColumnsChanged);
                oldCollectionViewVM.ItemSpacingChanged -= new IFWPropertyChangedEventHandler<double>(OnCollectionItemSpacingChanged);
                oldCollectionViewVM.HorizontalContentAlignmentChanged -= new IFWPropertyChangedEventHandler<IFWHorizontalAlignment>(OnCollectionHorizontalContentAlignmentChanged);
                oldCollectionViewVM.VerticalContentAlignmentChanged -= new IFWPropertyChangedEventHandler<IFWVerticalAlignment>(OnCollectionVerticalContentAlignmentChanged);
                oldCollectionViewVM.InvertColumnsOrderChanged -= new IFWPropertyChangedEventHandler<bool>(OnCollectionInvertColumnsOrderChanged);
                oldCollectionViewVM.InvertRowsOrderChanged -= new IFWPropertyChangedEventHandler<bool>(OnCollectionInvertRowsOrderChanged);
            }

            if (newCollectionViewVM != null)
            {
                newCollectionViewVM.ItemWidthChanged += new IFWPropertyChangedEventHandler<double>(OnCollectionItemWidthChanged);
                newCollectionViewVM.ItemHeightChanged += new IFWPropertyChangedEventHandler<double>(OnCollectionItemHeightChanged);
                newCollectionViewVM.AxisChanged += new IFWPropertyChangedEventHandler<IFWAxis>(OnCollectionAxisChanged);
                newCollectionViewVM.RowsChanged += new IFWPropertyChangedEventHandler<int>(OnCollectionRowsChanged);
                newCollectionViewVM.ColumnsChanged += new IFWPropertyChangedEventHandler<int>(OnCollectionColumnsChanged);
                newCollectionViewVM.ItemSpacingChanged += new IFWPropertyChangedEventHandler<double>(OnCollectionItemSpacingChanged);
                newCollectionViewVM.HorizontalContentAlignmentChanged += new IFWPropertyChangedEventHandler<IFWHorizontalAlignment>(OnCollectionHorizontalContentAlignmentChanged);
                newCollectionViewVM.VerticalContentAlignmentChanged += new IFWPropertyChangedEventHandler<IFWVerticalAlignment>(OnCollectionVerticalContentAlignmentChanged);
                newCollectionViewVM.InvertColumnsOrderChanged += new IFWPropertyChangedEventHandler<bool>(OnCollectionInvertColumnsOrderChanged);
                newCollectionViewVM.InvertRowsOrderChanged += new IFWPropertyChangedEventHandler<bool>(OnCollectionInvertRowsOrderChanged);

                // The refresh, layout invalidation and alignment sync run only for a non-null view
                // model; setting null just detaches the handlers and leaves the last layout in
                // place.
                UpdateVisibleItemsProperties();

                this.InvalidateMeasure();
                this.InvalidateArrange();

                UpdateAlignments();
            }
        }

        /// <summary>
        /// Gets or sets the ParentScrollViewer dependency property.
        /// </summary>
        /// <remarks>This dependency property indicates the scroll viewer in whose bounds the
        /// panel is to display as much of the assets collection as possible.</remarks>
        public ScrollViewer ParentScrollViewer
        {
            get
            {
                return (ScrollViewer)this.GetValue(ParentScrollViewerProperty);
            }
            set
            {
                this.SetValue(ParentScrollViewerProperty, value);
            }
        }
        /// <summary>
        /// Identifies the ParentScrollViewer dependency property.
        /// </summary>
        public static readonly DependencyProperty ParentScrollViewerProperty = DependencyProperty.Register("ParentScrollViewer",     // CLR property name
                                                                                                           typeof(ScrollViewer),    // CLR property type
                                                                                                           typeof(IFWAssetGridCollectionItemsHost),     // Owner class
                                                                                                           new FrameworkPropertyMetadata    // Framework-level metadata
                                                                                                           (
                                                                                                                null,
                                                                                                                OnParentScrollViewerChanged,
                                                                                                                null
                                                                                                           ));
        /// <summary>
        /// Relays a dependency property change to the IFWAssetGridCollectionItemsHost.
        /// </summary>
        /// <param name="d">The panel that owns the property.</param>
        /// <param name="e">The property change event data.</param>
        private static void OnParentScrollViewerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWAssetGridCollectionItemsHost refTypedDObject = (IFWAssetGridCollectionItemsHost)d;

            ScrollViewer oldValue = (ScrollViewer)e.OldValue;
            ScrollViewer newValue = refTypedDObject.ParentScrollViewer;

            refTypedDObject.OnParentScrollViewerChanged(oldValue, newValue);
        }
        /// <summary>
        /// When overridden in a derived class, is invoked whenever the effective value of the ParentScrollViewer property changes.
        /// </summary>
        /// <param name="oldParentScrollViewer">The old ScrollViewer instance.</param>
        /// <param name="newParentScrollViewer">The new ScrollViewer instance.</param>
        protected virtual void OnParentScrollViewerChanged(ScrollViewer oldParentScrollViewer, ScrollViewer newParentScrollViewer)
        {
            // Scrolling the parent viewer recomputes the realized window through OnScrollChanged;
            // the subscription follows the viewer, so a previous viewer stops driving this panel.
            if (oldParentScrollViewer != null)
            {
                oldParentScrollViewer.ScrollChanged -= new ScrollChangedEventHandler(OnScrollChanged);
            }

            if (newParentScrollViewer != null)
            {
                newParentScrollViewer.ScrollChanged += new ScrollChangedEventHandler(OnScrollChanged);
            }
        }
        protected void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // ScrollChanged is raised for offset, extent and viewport changes alike, so each of
            // them refreshes the realized window.
            UpdateVisibleItemsProperties();
        }

        protected void OnCollectionItemsCountChanged(object sender, IFWPropertyChangedEventArgs<long> args)
        {
            // A new count changes the grid length, so the cached extent is dropped; clearing the
            // children-measure flag makes the next MeasureOverride re-measure children and empty
            // the rectangle cache.
            m_bIsExtendMeasureValid = false;
            UpdateVisibleItemsProperties();
            m_bAreChildrenMeasureValid = false;

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }
        protected void OnCollectionAxisChanged(object sender, IFWPropertyChangedEventArgs<IFWAxis> args)
        {
            // An axis swap changes which dimension grows, so the extent is recomputed, the
            // ScrollViewer is told to re-query its scroll data, and every cached rectangle is
            // discarded because rows and columns swap roles.
            m_bIsExtendMeasureValid = false;
            UpdateVisibleItemsProperties();

            if (ParentScrollViewer != null)
            {
                ParentScrollViewer.InvalidateScrollInfo();
            }

            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();

            UpdateAlignments();
        }
        protected void OnCollectionScrollDirectionChanged(object sender, IFWPropertyChangedEventArgs<IFWScrollDirection> args)
        {
            UpdateVisibleItemsProperties();

            if (ParentScrollViewer != null)
            {
                ParentScrollViewer.InvalidateScrollInfo();
            }

            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();

            UpdateAlignments();
        }
        protected void OnCollectionInvertColumnsOrderChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // CalculateExtent ignores ordering, so inversion keeps the cached extent; only the
            // realized window, scroll info, cached rectangles and alignment are refreshed.
            UpdateVisibleItemsProperties();

            if (ParentScrollViewer != null)
            {
                ParentScrollViewer.InvalidateScrollInfo();
            }

            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();

            UpdateAlignments();
        }
        protected void OnCollectionInvertRowsOrderChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            UpdateVisibleItemsProperties();

            if (ParentScrollViewer != null)
            {
                ParentScrollViewer.InvalidateScrollInfo();
            }

            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();

            UpdateAlignments();
        }
        protected void OnCollectionHorizontalContentAlignmentChanged(object sender, IFWPropertyChangedEventArgs<IFWHorizontalAlignment> args)
        {
            // Alignment decides in MeasureOverride whether the cross-axis extent stretches to the
            // viewport, so the extent and cached rectangles are rebuilt and the panel's own
            // alignment follows.
            m_bIsExtendMeasureValid = false;
            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();

            UpdateAlignments();
        }
        protected void OnCollectionVerticalContentAlignmentChanged(object sender, IFWPropertyChangedEventArgs<IFWVerticalAlignment> args)
        {
            m_bIsExtendMeasureValid = false;
            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();

            UpdateAlignments();
        }
        protected void OnCollectionRowsChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            // Children keep their measurement because the item size is unchanged; the extent,
            // realized window and cached rectangles are refreshed.
            m_bIsExtendMeasureValid = false;
            UpdateVisibleItemsProperties();
            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }
        protected void OnCollectionColumnsChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            m_bIsExtendMeasureValid = false;
            // Columns enters the vertical-axis formulas just as Rows enters the horizontal ones,
            // so the same three caches are refreshed.
            UpdateVisibleItemsProperties();
            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }
        protected void OnCollectionItemWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Item size feeds both the extent and the constraint each child is measured with, so
            // both flags are cleared; MeasureOverride then also empties the rectangle cache.
            m_bIsExtendMeasureValid = false;
            UpdateVisibleItemsProperties();
            m_bAreChildrenMeasureValid = false;

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }
        protected void OnCollectionItemHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            m_bIsExtendMeasureValid = false;
            UpdateVisibleItemsProperties();
            m_bAreChildrenMeasureValid = false;

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }
        protected void OnCollectionItemSpacingChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Spacing changes the pitch (item size plus spacing) used for positions and extent,
            // but children are measured at item size alone, so their measurement stays valid.
            m_bIsExtendMeasureValid = false;
            UpdateVisibleItemsProperties();

            m_refArrangedChildren.Clear();

            this.InvalidateMeasure();
            this.InvalidateArrange();
        }
        protected override Size MeasureOverride(Size constraint)
        {
            // UpdateScrollInfo runs first so that m_extent and m_viewport are current before the
            // cross-axis clamp below.
            UpdateScrollInfo(constraint);

            if (Collection != null && CollectionViewVM != null)
            {
                // Children are re-measured only after an item size, count or render size change;
                // the rectangle cache is dropped at the same point because positions depend on the
                // same values.
                if (!m_bAreChildrenMeasureValid)
                {
                    m_refArrangedChildren.Clear();

                    // Each child gets exactly the item size as its constraint, whatever size it
                    // would prefer.
                    Size sizeChild = new Size(CollectionViewVM.ItemWidth, CollectionViewVM.ItemHeight);

                    foreach (FrameworkElement child in Children)
                    {
                        child.Measure(sizeChild);
                    }

                    m_bAreChildrenMeasureValid = true;
                }

                if (CollectionViewVM.Axis == IFWAxis.Horizontal)
                {
                    // With several rows centered vertically the extent is stretched to the
                    // viewport height so the rows spread over it; otherwise it is capped at the
                    // viewport. Two rows of height 100 with spacing 10 give 220; in a viewport 300
                    // tall, centered yields 300 and other alignments 220.
                    if (CollectionViewVM.Rows > 1 && CollectionViewVM.VerticalContentAlignment == IFWVerticalAlignment.Center)
                    {
                        m_extent.Height = m_viewport.Height;
                    }
                    else
                    {
                        m_extent.Height = Math.Min(m_extent.Height, m_viewport.Height);
                    }
                }
                else
                {
                    // The vertical axis mirrors this for columns and horizontal centering,
                    // stretching or capping the extent width instead.
                    if (CollectionViewVM.Columns > 1 && CollectionViewVM.HorizontalContentAlignment == IFWHorizontalAlignment.Center)
                    {
                        m_extent.Width = m_viewport.Width;
                    }
                    else
                    {
                        m_extent.Width = Math.Min(m_extent.Width, m_viewport.Width);
                    }
                }
            }

            // Runs after the extent is settled so the realized window uses the new viewport; this
            // writes into the collection during the measure pass.
            UpdateVisibleItemsProperties();

            return m_extent;
        }
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (Collection != null && CollectionViewVM != null)
            {
                // Item indices start at the first realized index, so the child order must match
                // the collection's realized order for positions to be right.
                long iChildIdx = Collection.FirstRealizedItemIndex;
                double halfSpacing = CollectionViewVM.ItemSpacing / 2.0;
                double itemWidth = CollectionViewVM.ItemWidth;
                double itemHeight = CollectionViewVM.ItemHeight;

                if (CollectionViewVM.Axis == IFWAxis.Horizontal)
                {
                    double offsetY = m_extent.Height;
                    // Rows split the cross-axis extent evenly and each item is centered in its
                    // band: height 300 with 2 rows gives a 150 step, so row 0 has its top at 75 -
                    // 50 = 25 for item height 100, and row 1 at 175.
                    double verticalStep = offsetY / CollectionViewVM.Rows;

                    foreach (FrameworkElement child in Children)
                    {
                        Rect rectArrange;
                        // A cached rectangle skips recomputation; it is reused until a change
                        // handler or a children re-measure clears the dictionary.
                        if (!m_refArrangedChildren.TryGetValue(iChildIdx, out rectArrange))
                        {
                            // Items fill each column top to bottom before moving right: with 2
                            // rows, index 5 is row 1, column 2. Rows must be at least 1, because a
                            // zero divisor throws here.
                            long iRow = iChildIdx % CollectionViewVM.Rows;
                            if (CollectionViewVM.InvertRowsOrder)
                            {
                                iRow = CollectionViewVM.Rows - 1 - iRow;
                            }
                            long iColumn = iChildIdx / CollectionViewVM.Rows;

                            double itemY = verticalStep / 2.0 + iRow * verticalStep;

                            // itemLeft holds the top edge in this branch: the band center minus
                            // half the item height.
                            double itemLeft = itemY - itemHeight / 2.0;

                            double itemX;
                            if (CollectionViewVM.InvertColumnsOrder)
                            {
                                // Inverted columns start from the right edge of the extent: width
                                // 440, half spacing 5, item width 100 and column 2 give 440 - 5 -
                                // 100 - 220 = 115, against 5 + 220 = 225 without inversion.
                                itemX = m_extent.Width - halfSpacing - itemWidth - iColumn * (itemWidth + CollectionViewVM.ItemSpacing);
                            }
                            else
                            {
                                itemX = halfSpacing + iColumn * (itemWidth + CollectionViewVM.ItemSpacing);
                            }

                            rectArrange = new Rect(itemX, itemLeft, itemWidth, itemHeight);

                            m_refArrangedChildren[iChildIdx] = rectArrange;
                        }
                        child.Arrange(rectArrange);

                        iChildIdx++;
                    }
                }
                else
                {
                    double offsetX = m_extent.Width;
                    // The vertical axis mirrors the horizontal case with columns as the fixed
                    // count, each item centered in an equal share of the extent width.
                    double horizontalStep = offsetX / CollectionViewVM.Columns;

                    foreach (FrameworkElement child in Children)
                    {
                        Rect rectArrange;
                        if (!m_refArrangedChildren.TryGetValue(iChildIdx, out rectArrange))
                        {
                            // Items fill each row left to right: with 3 columns, index 7 is row 2,
                            // column 1. Columns must be at least 1 for the division.
                            long iRow = iChildIdx / CollectionViewVM.Columns;

                            long iColumn = iChildIdx % CollectionViewVM.Columns;
                            if (CollectionViewVM.InvertColumnsOrder)
                            {
                                iColumn = CollectionViewVM.Columns - 1 - iColumn;
                            }

                            double itemX = horizontalStep / 2.0 + iColumn * horizontalStep;

                            double itemLeft = itemX - itemWidth / 2.0;

                            double itemY;
                            if (CollectionViewVM.InvertRowsOrder)
                            {
                                // Inverted rows count up from the bottom of the extent, using the
                                // same pitch of item height plus spacing.
                                itemY = m_extent.Height - halfSpacing - itemHeight - iRow * (itemHeight + CollectionViewVM.ItemSpacing);
                            }
                            else
                            {
                                itemY = halfSpacing + iRow * (itemHeight + CollectionViewVM.ItemSpacing);
                            }

                            rectArrange = new Rect(itemLeft, itemY, itemWidth, itemHeight);

                            m_refArrangedChildren[iChildIdx] = rectArrange;
                        }
                        child.Arrange(rectArrange);
                        
                        iChildIdx++;
                    }
                }
            }

            // Returns the extent rather than arrangeSize, so the panel's render size is the grid
            // size settled during measure.
            return m_extent;
        }
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // A new render size makes the next MeasureOverride re-measure children and discard the
            // cached rectangles.
            m_bAreChildrenMeasureValid = false;
        }
        protected void UpdateScrollInfo(Size availableSize)
        {
            // m_extent restarts from the unclamped grid size on each pass, so the clamp applied in
            // MeasureOverride never builds up across passes.
            Size extent = CalculateExtent();
            m_extent = extent;

            if (ParentScrollViewer != null)
            {
                // With a parent viewer, its viewport size is used directly; otherwise the
                // available size is clamped to the extent, and an available size equal to the last
                // viewport falls back to the extent itself.
                m_viewport = new Size(ParentScrollViewer.ViewportWidth, ParentScrollViewer.ViewportHeight);
            }
            else
            {
                if (availableSize != m_viewport)
                {
                    m_viewport = availableSize;

                    m_viewport.Width = Math.Min(m_viewport.Width, extent.Width);
                    m_viewport.Height = Math.Min(m_viewport.Height, extent.Height);
                }
                else
                {
                    m_viewport = m_extent;
                }
            }
        }
        protected Size CalculateExtent()
        {
            // While the cache is valid, the stored raw grid size is returned, not the clamped
            // value that MeasureOverride wrote to m_extent.
            if (m_bIsExtendMeasureValid == true)
            {
                return m_calculatedExtent;
            }

            // When either view model is missing, a zero size is returned and nothing is cached.
            Size extent = new Size();

            if (Collection != null && CollectionViewVM != null)
            {
                if (CollectionViewVM.Axis == IFWAxis.Horizontal)
                {
                    // The grid length is the column count rounded up times the pitch: 7 items in 2
                    // rows give ceil(3.5) = 4 columns, 4 × (100 + 10) = 440 wide, and 2 × 110 =
                    // 220 high.
                    extent.Width = Math.Ceiling(Collection.ItemsCount / (double)CollectionViewVM.Rows) * (CollectionViewVM.ItemWidth + CollectionViewVM.ItemSpacing);
                    extent.Height = CollectionViewVM.Rows * (CollectionViewVM.ItemHeight + CollectionViewVM.ItemSpacing);
                }
                else
                {
                    extent.Width = CollectionViewVM.Columns * (CollectionViewVM.ItemWidth + CollectionViewVM.ItemSpacing);
                    // Vertical counterpart: 7 items in 3 columns give ceil(2.33) = 3 rows, 3 × 110
                    // = 330 high and 330 wide.
                    extent.Height = Math.Ceiling(Collection.ItemsCount / (double)CollectionViewVM.Columns) * (CollectionViewVM.ItemHeight + CollectionViewVM.ItemSpacing);
                }

                // The cached size stays in use until one of the change handlers clears the flag.
                m_calculatedExtent = extent;
                m_bIsExtendMeasureValid = true;
            }

            return extent;
        }
        protected void UpdateVisibleItemsProperties()
        {
            // Nothing is written until a parent viewer exists and a measure pass has produced a
            // positive viewport width.
            if (CollectionViewVM != null && Collection != null && ParentScrollViewer != null && m_viewport.Width > 0)
            {
                long iLowerBoundIndex = 0;
                long iUpperBoundIndex = 0;

                if (CollectionViewVM.Axis == IFWAxis.Horizontal)
                {
                    // A positive AdditionalLoadedItems moves the start back by half its value,
                    // rounded down, in whole columns (never below zero) and widens the window by
                    // its full value in columns.
                    double dOffset = ParentScrollViewer.ContentHorizontalOffset;
                    if (CollectionViewVM.AdditionalLoadedItems > 0)
                    {
                        dOffset = Math.Max(dOffset - Math.Floor((double)(CollectionViewVM.AdditionalLoadedItems / 2)) * (CollectionViewVM.ItemWidth + CollectionViewVM.ItemSpacing), 0);
                    }
                    if (CollectionViewVM.InvertColumnsOrder)
                    {
                        // With inverted columns index 0 sits at the far end, so the offset is
                        // measured from that end: extent 1100, viewport 330 and scroll offset 0
                        // give |0 + 330 - 1100| = 770.
                        dOffset = Math.Abs(dOffset + Math.Min(m_viewport.Width, m_extent.Width) - m_extent.Width);
                    }

                    // Horizontal window: pitch 110, offset 550, viewport 330, 2 rows and no extra
                    // items give floor(5) - 3 = 2 columns, so the lower index is 4; the upper
                    // index adds (3 + 4) columns, 4 + 14 = 18.
                    iLowerBoundIndex = (long)Math.Max(Math.Floor(dOffset / (CollectionViewVM.ItemWidth + CollectionViewVM.ItemSpacing)) - 3, 0) * CollectionViewVM.Rows;
                    iUpperBoundIndex = iLowerBoundIndex + ((long)Math.Ceiling(m_viewport.Width / (CollectionViewVM.ItemWidth + CollectionViewVM.ItemSpacing)) + 4 + CollectionViewVM.AdditionalLoadedItems) * CollectionViewVM.Rows;
                }
                else
                {
                    double dOffset = ParentScrollViewer.ContentVerticalOffset;
                    if (CollectionViewVM.AdditionalLoadedItems > 0)
                    {
                        dOffset = Math.Max(dOffset - Math.Floor((double)(CollectionViewVM.AdditionalLoadedItems / 2)) * (CollectionViewVM.ItemHeight + CollectionViewVM.ItemSpacing), 0);
                    }
                    if (CollectionViewVM.InvertRowsOrder)
                    {
                        dOffset = Math.Abs(dOffset + Math.Min(m_viewport.Height, m_extent.Height) - m_extent.Height);
                    }

                    // The vertical window has no lead-in and only one extra row: pitch 110, offset
                    // 220, viewport height 330 and 3 columns give a lower index of 6 and an upper
                    // index of 6 + (3 + 1) × 3 = 18.
                    iLowerBoundIndex = (long)Math.Floor(dOffset / (CollectionViewVM.ItemHeight + CollectionViewVM.ItemSpacing)) * CollectionViewVM.Columns;
                    iUpperBoundIndex = iLowerBoundIndex + ((long)Math.Ceiling(m_viewport.Height / (CollectionViewVM.ItemHeight + CollectionViewVM.ItemSpacing)) + 1 + CollectionViewVM.AdditionalLoadedItems) * CollectionViewVM.Columns;
                }

                // The realized window follows the computed bounds, so items that scroll out of
                // range are no longer kept loaded.
                Collection.FirstRealizedItemIndex = iLowerBoundIndex;
                // The count is the window width in items, for example 14 in the horizontal case
                // and 12 in the vertical case above.
                Collection.MaxRealizedItemsCount = iUpperBoundIndex - iLowerBoundIndex;

                // Set on every update that passes the guard above.
                Collection.HasBeenInitializedByView = true;
            }
        }
        protected void UpdateAlignments()
        {
            if (CollectionViewVM == null)
            {
                return;
            }

            // Values other than the three listed fall back to Center on both axes; the result
            // positions the panel inside its parent when it is smaller than the space offered.
            switch (CollectionViewVM.HorizontalContentAlignment)
            {
                case IFWHorizontalAlignment.Left:
                    this.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case IFWHorizontalAlignment.Center:
                    this.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
                case IFWHorizontalAlignment.Right:
                    this.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                default:
                    this.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
            }

            switch (CollectionViewVM.VerticalContentAlignment)
            {
                case IFWVerticalAlignment.Top:
                    this.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case IFWVerticalAlignment.Center:
                    this.VerticalAlignment = VerticalAlignment.Center;
                    break;
                case IFWVerticalAlignment.Bottom:
                    this.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                default:
                    this.VerticalAlignment = VerticalAlignment.Center;
                    break;
            }
        }
        
        //
        // Protected fields
        //

        protected Dictionary<long, Rect> m_refArrangedChildren = new Dictionary<long, Rect>();
    }
}
