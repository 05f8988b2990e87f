#region NameSpaces

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using SellaNex.Events;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;

using SellaNex.Assets.Collections.CollectionViews;

#endregion

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Vertical-only virtualized grid panel. Items are placed in rows of equal cells, scrolling
    /// moves a TranslateTransform, and the panel writes the first realized index and realized count
    /// to the collection from the offset and viewport.
    /// </summary>
    public class IFWScrollCollectionItemsHost : Canvas, IScrollInfo
    {
        #region Public Properties

        /// <summary>
        /// The Collection dependency property definition
        /// </summary>
        public static readonly DependencyProperty CollectionProperty = DependencyProperty.Register("Collection", typeof(IFWCollectionVM), typeof(IFWScrollCollectionItemsHost), new FrameworkPropertyMetadata(null, OnCollectionChanged));

        /// <summary>
        /// Gets or sets the Collection property. This dependency property 
        /// indicates the collection being handled by this panel.
        /// </summary>
        [Category("IFWScrollCollectionItemsHost Properties")]
        [Description("Gets or sets the Collection property. This dependency property indicates the collection being handled by this panel.")]
        public IFWCollectionVM Collection
        {
            get { return (IFWCollectionVM)GetValue(CollectionProperty); }
            set { SetValue(CollectionProperty, value); }
        }

        /// <summary>
        /// Collection changed dependency property internal method
        /// </summary>
        /// <param name="d">The dependency dependency object value changed</param>
        /// <param name="e">The dependency property changed event arguments</param>
        private static void OnCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemsPanel = (IFWScrollCollectionItemsHost)d;
            var oldCollection = (IFWCollectionVM)e.OldValue;
            var newCollection = itemsPanel.Collection;

            itemsPanel.OnCollectionChanged(oldCollection, newCollection);
        }

        /// <summary>
        /// The ScrollCollectionViewVM dependency property definition
        /// </summary>
        public static readonly DependencyProperty ScrollCollectionViewVMProperty = DependencyProperty.Register("ScrollCollectionViewVM", typeof(IFWScrollCollectionViewVM), typeof(IFWScrollCollectionItemsHost), new FrameworkPropertyMetadata(null, OnScrollCollectionViewVMChanged));

        /// <summary>
        /// Gets or sets the ScrollCollectionViewVM property. This dependency property 
        /// indicates the viewmodel of the scroll collection view.
        /// </summary>
        [Category("IFWScrollCollectionItemsHost Properties")]
        [Description("Gets or sets the ScrollCollectionViewVM property. This dependency property indicates the viewmodel of the scroll collection view.")]
        public IFWScrollCollectionViewVM ScrollCollectionViewVM
        {
            get { return (IFWScrollCollectionViewVM)GetValue(ScrollCollectionViewVMProperty); }
            set { SetValue(ScrollCollectionViewVMProperty, value); }
        }

        /// <summary>
        /// Scroll collection viewmodel changed dependency property internal method
        /// </summary>
        /// <param name="d">The dependency dependency object value changed</param>
        /// <param name="e">The dependency property changed event arguments</param>
        private static void OnScrollCollectionViewVMChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemsPanel = (IFWScrollCollectionItemsHost)d;
            var oldScrollCollectionViewVM = (IFWScrollCollectionViewVM)e.OldValue;
            var newScrollCollectionViewVM = itemsPanel.ScrollCollectionViewVM;

            itemsPanel.OnScrollCollectionViewVMChanged(oldScrollCollectionViewVM, newScrollCollectionViewVM);
        }

        /// <summary>
        /// The CollectionControls dependency property definition
        /// </summary>
        public static readonly DependencyProperty CollectionControlsProperty = DependencyProperty.Register("CollectionControls", typeof(IFWObservableCollection<Control>), typeof(IFWScrollCollectionItemsHost), new FrameworkPropertyMetadata(null, OnCollectionControlsChanged));

        /// <summary>
        /// Gets or sets the CollectionControls property. This dependency property 
        /// indicates the list of collection controls.
        /// </summary>
        [Category("IFWScrollCollectionItemsHost Properties")]
        [Description("Gets or sets the CollectionControls property. This dependency property indicates the list of collection controls.")]
        public IFWObservableCollection<Control> CollectionControls
        {
            get { return (IFWObservableCollection<Control>)GetValue(CollectionControlsProperty); }
            set { SetValue(CollectionControlsProperty, value); }
        }

        /// <summary>
        /// Collection controls collection changed dependency property internal method
        /// </summary>
        /// <param name="d">The dependency dependency object value changed</param>
        /// <param name="e">The dependency property changed event arguments</param>
        private static void OnCollectionControlsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var itemsPanel = (IFWScrollCollectionItemsHost)d;
            var oldCollectionControls = (IFWObservableCollection<Control>)e.OldValue;
            var newCollectionControls = itemsPanel.CollectionControls;

            itemsPanel.OnCollectionControlsChanged(oldCollectionControls, newCollectionControls);
        }
        #endregion
        #region Constructors

        public IFWScrollCollectionItemsHost()
        {
            //Set a translation transform to simulate the scrolling effect of the panel
            RenderTransform = m_trsTranslation;
        }

        #endregion
        #region Internal Treatments

        /// <summary>
        /// Event method whose rule is to process the items count property change
        /// </summary>
        /// <param name="sender">Event initiator</param>
        /// <param name="args">Dependency property changed event argument</param>
        protected void OnItemsCountChanged(object sender, IFWPropertyChangedEventArgs<long> args)
        {
            UpdateVisibleItemsProperties();

            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Event method whose rule is to process the items width property change
        /// </summary>
        /// <param name="sender">Event initiator</param>
        /// <param name="args">Dependency property changed event argument</param>
        protected void OnItemsWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateVisibleItemsProperties();

            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Event method whose rule is to process the items height property change
        /// </summary>
        /// <param name="sender">Event initiator</param>
        /// <param name="args">Dependency property changed event argument</param>
        protected void OnItemsHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateVisibleItemsProperties();

            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Event method whose rule is to process the collection controls a new item is added into
        /// </summary>
        /// <param name="sender">Event initiator</param>
        /// <param name="e">Generic event argument</param>
        protected void OnCollectionControlItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            var refNewItemControl = e.Param as Control;
            // Inserted at the same index as in CollectionControls so that Children keeps the same
            // order; UpdateVisibleItemsPositions relies on that order for item placement.
            Children.Insert(CollectionControls.IndexOf(refNewItemControl), refNewItemControl);
        }

        /// <summary>
        /// Event method whose rule is to process the collection controls a new item is removed from
        /// </summary>
        /// <param name="sender">Event initiator</param>
        /// <param name="e">Generic event argument</param>
        protected void OnCollectionControlItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            var refOldItemControl = e.Param as Control;
            Children.Remove(refOldItemControl);
        }

        /// <summary>
        /// Overrides MeasureOverride method
        /// </summary>
        /// <param name="constraint">The available size given by the layout system (usually the layout slot)</param>
        protected override Size MeasureOverride(Size constraint)
        {
            //Update scroll infos (extent/viewport)
            UpdateScrollInfo(constraint);

            //Update loaded items properties considering new scroll infos
            UpdateVisibleItemsProperties();

            // Returns the viewport as the desired size: the constraint, with the extent on an
            // unbounded side; the extent is reported through IScrollInfo rather than through measure.
            return m_sizViewport;
        }

        /// <summary>
        /// Overrides ArrangeOverride method
        /// </summary>
        /// <param name="arrangeSize">The layout slot available to the panel</param>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            UpdateVisibleItemsPositions(arrangeSize);
            return arrangeSize;
        }

        /// <summary>
        /// Overridable protected method to define what to do when the Collection property changed
        /// </summary>
        /// <param name="oldCollection">Old collection</param>
        /// <param name="newCollection">New collection</param>
        protected virtual void OnCollectionChanged(IFWCollectionVM oldCollection, IFWCollectionVM newCollection)
        {
            if (oldCollection != null)
            {
                oldCollection.ItemsCountChanged -= OnItemsCountChanged;
            }
            if (newCollection != null)
            {
                newCollection.ItemsCountChanged += OnItemsCountChanged;
            }

            // The realized range is recomputed here as well as in measure, so the collection
            // receives new values before the next layout pass.
            UpdateVisibleItemsProperties();

            //Update extent size
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>
        /// Overridable protected method to define what to do when the ScrollCollectionViewVM property changed
        /// </summary>
        /// <param name="oldScrollCollectionViewVM">Old scroll collection viewmodel</param>
        /// <param name="newScrollCollectionViewVM">New scroll collection viewmodel</param>
        protected virtual void OnScrollCollectionViewVMChanged(IFWScrollCollectionViewVM oldScrollCollectionViewVM, IFWScrollCollectionViewVM newScrollCollectionViewVM)
        {
            if (oldScrollCollectionViewVM != null)
            {
                oldScrollCollectionViewVM.ItemsWidthChanged -= OnItemsWidthChanged;
                oldScrollCollectionViewVM.ItemsHeightChanged -= OnItemsHeightChanged;
            }

            if (newScrollCollectionViewVM != null)
            {
                newScrollCollectionViewVM.ItemsWidthChanged += OnItemsWidthChanged;
                newScrollCollectionViewVM.ItemsHeightChanged += OnItemsHeightChanged;
            }

            UpdateVisibleItemsProperties();
        }

        /// <summary>
        /// Overridable protected method to define what to do when the CollectionControls property changed
        /// </summary>
        /// <param name="oldCollectionControls">Old collection controls</param>
        /// <param name="newCollectionControls">New collection controls</param>
        protected virtual void OnCollectionControlsChanged(IFWObservableCollection<Control> oldCollectionControls, IFWObservableCollection<Control> newCollectionControls)
        {
            //Clear controls collection
            Children.Clear();

            if (oldCollectionControls != null)
            {
                oldCollectionControls.ItemAdded -= OnCollectionControlItemAdded;
                oldCollectionControls.ItemRemoved -= OnCollectionControlItemRemoved;
            }
            if (newCollectionControls != null)
            {
                newCollectionControls.ItemAdded += OnCollectionControlItemAdded;
                newCollectionControls.ItemRemoved += OnCollectionControlItemRemoved;

                //Add new controls to the collection
                foreach (var refNewControl in CollectionControls)
                {
                    Children.Add(refNewControl);
                }
            }
        }

        /// <summary>
        /// Method to update visible items QueryProperties in order to only load the necessary items.
        /// </summary>
        protected void UpdateVisibleItemsProperties()
        {
            //Guard against null
            if (ScrollCollectionViewVM != null && Collection != null)
            {
                // Columns are computed from the extent rather than the viewport; the extent width
                // is a whole number of item widths, so this gives the same column count as the
                // viewport width did.
                var numChildrenPerRow = CalculateChildrenPerRow(m_sizExtent);

                // Index of the first item in the first row at least partly visible. Example:
                // offset 250, item height 100, 4 per row gives floor(2.5)*4 = 8.
                Collection.FirstRealizedItemIndex = (long)Math.Floor(m_ptOffset.Y / ScrollCollectionViewVM.ItemsHeight) * numChildrenPerRow;
                // Count of items from that first index through the row holding the viewport
                // bottom. Example: offset 250, viewport height 300, item height 100, 4 per row
                // gives ceil(5.5)*4 - 8 = 16.
                Collection.MaxRealizedItemsCount = (long)Math.Ceiling((m_ptOffset.Y + m_sizViewport.Height) / ScrollCollectionViewVM.ItemsHeight) * numChildrenPerRow - Collection.FirstRealizedItemIndex;
                Collection.HasBeenInitializedByView = true;
            }
        }

        /// <summary>
        /// Method to update visible items positions
        /// </summary>
        /// <param name="sizFinalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
        protected void UpdateVisibleItemsPositions(Size sizFinalSize)
        {
            if (Collection != null)
            {
                // Children are assumed to start at FirstRealizedItemIndex and to be ordered by
                // consecutive item index.
                var index = Collection.FirstRealizedItemIndex;
                foreach (var element in Children)
                {
                    PositionChild(index++, element as FrameworkElement, sizFinalSize);
                }
            }

        }

        /// <summary>
        /// Method to calculate total panel size as a function of the available size
        /// </summary>
        /// <param name="availableSize">Size provided by the system during ArrangeOverride method call</param>
        /// <returns>Total panel size</returns>
        private Size CalculateExtent(Size availableSize)
        {
            //Guard against null
            if (ScrollCollectionViewVM != null && Collection != null)
            {
                //Calculate number of items per row
                var numChildrenPerRow = CalculateChildrenPerRow(availableSize);

                //Extent width is multiplied  by the number of row to fill the dead space
                //Extent height is the number of items divided by the number of items per row, giving the number of rows, multiplied by the item height
                return new Size(numChildrenPerRow * ScrollCollectionViewVM.ItemsWidth, ScrollCollectionViewVM.ItemsHeight * Math.Ceiling(Collection.ItemsCount / (double)numChildrenPerRow));
            }

            return new Size();
        }

        /// <summary>
        /// Method to get children generic size
        /// </summary>
        /// <returns>The child size</returns>
        protected Size GetChildSize()
        {
            //Guard against null
            if (ScrollCollectionViewVM != null && Collection != null)
            {
                return new Size(ScrollCollectionViewVM.ItemsWidth, ScrollCollectionViewVM.ItemsHeight);
            }

            // A fallback of 10 by 10 is returned when there is no view model or collection.
            return new Size(10, 10);
        }

        /// <summary>
        /// Method whose rule is to position a given child considering its index and available size
        /// </summary>
        /// <param name="itemIndex">The child index</param>
        /// <param name="child">The child to position</param>
        private void PositionChild(long itemIndex, FrameworkElement child, Size sizFinalSize)
        {
            //Guard against null
            if (ScrollCollectionViewVM != null && Collection != null)
            {
                //Calculate number of items per row
                var numChildrenPerRow = CalculateChildrenPerRow(sizFinalSize);

                //Item height multiplied by the integer division of the current position by the number of items per row equates to the child y position
                var yPos = (itemIndex / numChildrenPerRow) * ScrollCollectionViewVM.ItemsHeight;

                //Item width multiplied by the remainder of the integer division of the current position by the number of items per line equates to the child x position
                var xPos = (itemIndex % numChildrenPerRow) * ScrollCollectionViewVM.ItemsWidth;

                //Position rect
                var rectChild = new Rect(xPos, yPos, ScrollCollectionViewVM.ItemsWidth, ScrollCollectionViewVM.ItemsHeight);

                //Arrange 
                child.Arrange(rectChild);
            }
        }

        /// <summary>
        /// Method to calculate items/row based on available size
        /// </summary>
        /// <param name="availableSize">Size provided by the system during ArrangeOverride method call</param>
        /// <returns>Number of items per row</returns>
        private long CalculateChildrenPerRow(Size availableSize)
        {
            //Guard against null
            if (ScrollCollectionViewVM != null && Collection != null)
            {
                //If we have infinite row width, available width is all items width
                if (availableSize.Width == Double.PositiveInfinity)
                {
                    return Math.Max(1, Collection.ItemsCount);
                }

                // At least one column is returned even when the width is smaller than one item.
                // Example: 350 / 100 gives 3.
                return Math.Max(1, (int)Math.Floor(availableSize.Width / ScrollCollectionViewVM.ItemsWidth));
            }

            // Zero is returned only when there is no view model or collection; the callers shown
            // here only reach this method when both are set.
            return 0;
        }

        #endregion
        #region Business

        /// <summary>
        /// Update scroll information with extent and vieport values
        /// </summary>
        /// <param name="availableSize">Size provided by the system during ArrangeOverride method call</param>
        private void UpdateScrollInfo(Size availableSize)
        {
            // Called from measure with the constraint, so the viewport equals the size offered by
            // the owning ScrollViewer; on an unbounded side the whole extent is in view.
            Size sExtent = CalculateExtent(availableSize);
            Size sViewport = new Size(Double.IsInfinity(availableSize.Width) ? sExtent.Width : availableSize.Width, Double.IsInfinity(availableSize.Height) ? sExtent.Height : availableSize.Height);

            // The owner is invalidated only on a real change, so measuring with the same size
            // again does not cause another update.
            if (sExtent != m_sizExtent)
            {
                //New extent
                m_sizExtent = sExtent;

                //Update scroll information
                if (m_refOwner != null)
                {
                    //Invalidate scroll info
                    m_refOwner.InvalidateScrollInfo();
                }
            }

            if (sViewport != m_sizViewport)
            {
                //New viewport
                m_sizViewport = sViewport;

                //Update scroll information
                if (m_refOwner != null)
                {
                    //Invalidate scroll info
                    m_refOwner.InvalidateScrollInfo();
                }
            }

            // A smaller extent or a larger viewport can leave the offset past the end, so it is
            // clamped again before the realized range is computed from it.
            if (m_ptOffset.Y > 0 && m_ptOffset.Y + m_sizViewport.Height > m_sizExtent.Height)
            {
                SetVerticalOffset(m_ptOffset.Y);
            }
        }

        #endregion
        #region IScrollInfo Implementation

        /// <summary>
        /// Gets a ScrollViewer object
        /// </summary>
        public ScrollViewer ScrollOwner
        {
            get { return m_refOwner; }
            set { m_refOwner = value; }
        }

        /// <summary>
        /// The CanHorizontallyScroll property is meaningless for our particular panel
        /// Indicates whether horizontal scrolling is possible
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get { return m_bCanHScroll; }
            set { m_bCanHScroll = value; }
        }

        /// <summary>
        /// Indicates whether vertical scrolling is possible
        /// </summary>
        public bool CanVerticallyScroll
        {
            get { return m_bCanVScroll; }
            set { m_bCanVScroll = value; }
        }

        /// <summary>
        /// Gets the distance between the end of the unreachable content area on the left and 
        /// the scroll viewer.
        /// The HorizonalOffset property is meaningless for our particular panel, only vertical offset is used.
        /// </summary>
        public double HorizontalOffset
        {
            get { return m_ptOffset.X; }
        }

        /// <summary>
        /// Gets the distance between the end of the unreachable content area on the top and 
        /// the scroll viewer.
        /// </summary>
        public double VerticalOffset
        {
            get { return m_ptOffset.Y; }
        }

        /// <summary>
        /// Gets the vertical size of the extent.
        /// </summary>
        public double ExtentHeight
        {
            get { return m_sizExtent.Height; }
        }

        /// <summary>
        /// Gets the horizontal size of the extent
        /// </summary>
        public double ExtentWidth
        {
            get { return m_sizExtent.Width; }
        }

        /// <summary>
        /// Gets the vertical size of the viewport for this content.
        /// </summary>
        public double ViewportHeight
        {
            get { return m_sizViewport.Height; }
        }

        /// <summary>
        /// Gets the horizontal size of the viewport for this content.
        /// </summary>
        public double ViewportWidth
        {
            get { return m_sizViewport.Width; }
        }

        /// <summary>
        /// In our case it means decrease the vertical offset and set the new offset value
        /// </summary>
        public void LineUp()
        {
            SetVerticalOffset(VerticalOffset - 10);
        }

        /// <summary>
        /// In our case it means increase the vertical offset and set the new offset value
        /// </summary>
        public void LineDown()
        {
            SetVerticalOffset(VerticalOffset + 10);
        }

        /// <summary>
        /// In our case it means decrease the vertical offset by viewport size and set the new offset value
        /// </summary>
        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - m_sizViewport.Height);
        }

        /// <summary>
        /// In our case it means increase the vertical offset by viewport size and set the new offset value
        /// </summary>
        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + m_sizViewport.Height);
        }

        /// <summary>
        /// In our case it means decrease the vertical offset and set the new offset value
        /// </summary>
        public void MouseWheelUp()
        {
            SetVerticalOffset(VerticalOffset - 10);
        }

        /// <summary>
        /// In our case it means increase the vertical offset and set the new offset value
        /// </summary>
        public void MouseWheelDown()
        {
            SetVerticalOffset(VerticalOffset + 10);
        }

        /// <summary>
        /// Passed to SetHorizontalOffset, which ignores it. For our particular panel LineLeft doesn't make sence.
        /// </summary>
        public void LineLeft()
        {
            // Horizontal scrolling is not supported; a horizontal scroll command reaching this
            // panel leaves the offset unchanged.
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        /// <summary>
        /// Passed to SetHorizontalOffset, which ignores it. For our particular panel LineRight doesn't make sence.
        /// </summary>
        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        /// <summary>
        /// Returns an empty rectangle for our particular panel.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            // Asking to bring a child into view neither scrolls nor reports a region; an empty
            // rectangle is returned.
            return new Rect();
        }

        /// <summary>
        /// The MouseWheelLeft function is passed to SetHorizontalOffset, which ignores it.
        /// For our particular panel MouseWheelLeft doesn't make sence.
        /// </summary>
        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 10);
        }

        /// <summary>
        /// The MouseWheelRight function is passed to SetHorizontalOffset, which ignores it.
        /// For our particular panel MouseWheelRight doesn't make sence.
        /// </summary>
        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + 10);
        }

        /// <summary>
        /// The PageLeft function is passed to SetHorizontalOffset, which ignores it.
        /// For our particular panel PageLeft doesn't make sence.
        /// </summary>
        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - m_sizViewport.Width);
        }

        /// <summary>
        /// The PageRight function is passed to SetHorizontalOffset, which ignores it.
        /// For our particular panel PageRight doesn't make sence.
        /// </summary>
        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + m_sizViewport.Width);
        }

        /// <summary>
        /// We don't do anything in SetHorizontalOffset method because we don't need.
        /// Our IScrollInfo implementation allows only vertical scrolling.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
        }

        /// <summary>
        /// Set vertical offset value and update extent and viewport. 
        /// Then make a translation position transform to scroll the view.
        /// </summary>
        public void SetVerticalOffset(double offset)
        {
            // The offset is clamped to the range from 0 to extent minus viewport, and is pinned to
            // 0 when the content fits. Example: extent 1000, viewport 300 and a request of 900
            // gives 700.
            if (offset < 0 || m_sizViewport.Height >= m_sizExtent.Height)
            {
                offset = 0;
            }
            else
            {
                if (offset + m_sizViewport.Height >= m_sizExtent.Height)
                {
                    offset = m_sizExtent.Height - m_sizViewport.Height;
                }
            }

            m_ptOffset.Y = offset;

            if (m_refOwner != null)
            {
                m_refOwner.InvalidateScrollInfo();
            }

            // Content is moved up by the offset; the later measure pass recomputes which items are
            // realized for the new position.
            m_trsTranslation.Y = -offset;

            InvalidateMeasure();
            InvalidateArrange();
        }

        #endregion
        #region Internal properties

        private ScrollViewer m_refOwner;
        private bool m_bCanHScroll = false;
        private bool m_bCanVScroll = false;
        private Point m_ptOffset;
        private TranslateTransform m_trsTranslation = new TranslateTransform();
        /// <summary>
        /// Both sizes start empty, so any offset set before the first measure is clamped to 0.
        /// </summary>
        private Size m_sizExtent = new Size(0, 0);
        private Size m_sizViewport = new Size(0, 0);

        #endregion
    }
}
