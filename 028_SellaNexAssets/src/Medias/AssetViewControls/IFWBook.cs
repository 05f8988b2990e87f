namespace SellaNex.Assets.Medias.AssetViewControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;

    using SellaNex.Events;

    /// <summary>
    /// A book of pages (its items) shown two at a time, as sheets: sheet n shows item 2n-1 on the
    /// left and item 2n on the right (sheet 0 only the first item, on the right), the sides swapped
    /// when reading from right to left. Pages turn by a sheet at a time, without animation, through
    /// the Turn methods, NavigateToPage or a horizontal drag across the book.
    /// </summary>
    public class IFWBook : ItemsControl, IDisposable
    {
        /// <summary>
        /// Drag distance, in pixels, past which a press on the book becomes a page drag.
        /// </summary>
        private const double c_dDRAG_THRESHOLD = 10;

        private Point? m_ptDragStart;
        private bool m_bIsDragging;

        public static readonly DependencyProperty CurrentSheetIndexProperty = DependencyProperty.Register("CurrentSheetIndex", typeof(int), typeof(IFWBook),
            new FrameworkPropertyMetadata(0, OnCurrentSheetIndexChanged, CoerceCurrentSheetIndex));

        public static readonly DependencyProperty DisplayPageNumbersProperty = DependencyProperty.Register("DisplayPageNumbers", typeof(bool), typeof(IFWBook),
            new FrameworkPropertyMetadata(false, OnPagesLayoutChanged));

        public static readonly DependencyProperty IsReadingFromRightToLeftProperty = DependencyProperty.Register("IsReadingFromRightToLeft", typeof(bool), typeof(IFWBook),
            new FrameworkPropertyMetadata(false, OnPagesLayoutChanged));

        public static readonly DependencyProperty ReferencePageSizeProperty = DependencyProperty.Register("ReferencePageSize", typeof(Size), typeof(IFWBook),
            new FrameworkPropertyMetadata(Size.Empty, OnPagesLayoutChanged));

        /// <summary>
        /// Raised after the current sheet changed; the argument is the new sheet index.
        /// </summary>
        public static readonly RoutedEvent PageTurnedEvent = EventManager.RegisterRoutedEvent("PageTurned", RoutingStrategy.Bubble, typeof(IFWGenericRoutedEventHandler<int>), typeof(IFWBook));

        /// <summary>
        /// Raised when a page drag ends (the press is released).
        /// </summary>
        public static readonly RoutedEvent PageDroppedEvent = EventManager.RegisterRoutedEvent("PageDropped", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWBook));

        /// <summary>
        /// Raised when a press on the book starts to drag a page.
        /// </summary>
        public static readonly RoutedEvent DraggingStartedEvent = EventManager.RegisterRoutedEvent("DraggingStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(IFWBook));

        static IFWBook()
        {
            // Left pages dock left and right pages dock right; the other pages are collapsed
            FrameworkElementFactory refPanel = new FrameworkElementFactory(typeof(DockPanel));
            refPanel.SetValue(DockPanel.LastChildFillProperty, false);
            ItemsPanelProperty.OverrideMetadata(typeof(IFWBook), new FrameworkPropertyMetadata(new ItemsPanelTemplate(refPanel)));
        }

        public IFWBook()
        {
            ItemContainerGenerator.StatusChanged += OnItemContainerGeneratorStatusChanged;
        }

        public int CurrentSheetIndex
        {
            get { return (int)GetValue(CurrentSheetIndexProperty); }
            set { SetValue(CurrentSheetIndexProperty, value); }
        }

        public bool DisplayPageNumbers
        {
            get { return (bool)GetValue(DisplayPageNumbersProperty); }
            set { SetValue(DisplayPageNumbersProperty, value); }
        }

        public bool IsReadingFromRightToLeft
        {
            get { return (bool)GetValue(IsReadingFromRightToLeftProperty); }
            set { SetValue(IsReadingFromRightToLeftProperty, value); }
        }

        /// <summary>
        /// Size given to each page; Size.Empty lets pages take their own size.
        /// </summary>
        public Size ReferencePageSize
        {
            get { return (Size)GetValue(ReferencePageSizeProperty); }
            set { SetValue(ReferencePageSizeProperty, value); }
        }

        public event IFWGenericRoutedEventHandler<int> PageTurned
        {
            add { AddHandler(PageTurnedEvent, value); }
            remove { RemoveHandler(PageTurnedEvent, value); }
        }

        public event RoutedEventHandler PageDropped
        {
            add { AddHandler(PageDroppedEvent, value); }
            remove { RemoveHandler(PageDroppedEvent, value); }
        }

        public event RoutedEventHandler DraggingStarted
        {
            add { AddHandler(DraggingStartedEvent, value); }
            remove { RemoveHandler(DraggingStartedEvent, value); }
        }

        /// <summary>
        /// The last sheet shows the last item: with 10 or 11 items it is sheet 5.
        /// </summary>
        private int LastSheetIndex
        {
            get { return Items.Count / 2; }
        }

        /// <summary>
        /// Shows the sheet holding the page of the given 0-based index. There is no animation, so
        /// bAnimate changes nothing.
        /// </summary>
        public void NavigateToPage(int nPageIndex, bool bAnimate)
        {
            CurrentSheetIndex = (nPageIndex + 1) / 2;
        }

        /// <summary>
        /// Turns the right page over: the next sheet, or the previous one when reading from right to left.
        /// </summary>
        public void TurnRightPage()
        {
            CurrentSheetIndex += IsReadingFromRightToLeft ? -1 : 1;
        }

        /// <summary>
        /// Turns the left page over: the previous sheet, or the next one when reading from right to left.
        /// </summary>
        public void TurnLeftPage()
        {
            CurrentSheetIndex += IsReadingFromRightToLeft ? 1 : -1;
        }

        private static object CoerceCurrentSheetIndex(DependencyObject d, object value)
        {
            return Math.Max(0, Math.Min((int)value, ((IFWBook)d).LastSheetIndex));
        }

        private static void OnCurrentSheetIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWBook refBook = (IFWBook)d;
            refBook.UpdatePages();
            refBook.RaiseEvent(new IFWGenericRoutedEventArgs<int>((int)e.NewValue) { RoutedEvent = PageTurnedEvent });
        }

        private static void OnPagesLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWBook)d).UpdatePages();
        }

        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                UpdatePages();
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            CoerceValue(CurrentSheetIndexProperty);
            UpdatePages();
        }

        /// <summary>
        /// Each page is a HeaderedContentControl whose header shows its page number when
        /// DisplayPageNumbers is set.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new HeaderedContentControl();
        }

        /// <summary>
        /// Shows the two pages of the current sheet on their sides and collapses the others.
        /// </summary>
        private void UpdatePages()
        {
            int nSheet = CurrentSheetIndex;
            for (int i = 0; i < Items.Count; i++)
            {
                HeaderedContentControl refPage = ItemContainerGenerator.ContainerFromIndex(i) as HeaderedContentControl;
                if (refPage == null)
                    continue;
                bool bLeftPage = i == nSheet * 2 - 1;
                refPage.Visibility = bLeftPage || i == nSheet * 2 ? Visibility.Visible : Visibility.Collapsed;
                DockPanel.SetDock(refPage, bLeftPage != IsReadingFromRightToLeft ? Dock.Left : Dock.Right);
                refPage.Header = DisplayPageNumbers ? (object)(i + 1) : null;
                refPage.Width = ReferencePageSize.IsEmpty ? double.NaN : ReferencePageSize.Width;
                refPage.Height = ReferencePageSize.IsEmpty ? double.NaN : ReferencePageSize.Height;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            m_ptDragStart = e.GetPosition(this);
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_ptDragStart.HasValue && !m_bIsDragging && Math.Abs(e.GetPosition(this).X - m_ptDragStart.Value.X) > c_dDRAG_THRESHOLD)
            {
                m_bIsDragging = true;
                RaiseEvent(new RoutedEventArgs(DraggingStartedEvent, this));
            }
        }

        /// <summary>
        /// A drag to the left turns the right page over, a drag to the right the left page.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (m_bIsDragging)
            {
                if (e.GetPosition(this).X < m_ptDragStart.Value.X)
                    TurnRightPage();
                else
                    TurnLeftPage();
                RaiseEvent(new RoutedEventArgs(PageDroppedEvent, this));
            }
            m_ptDragStart = null;
            m_bIsDragging = false;
            ReleaseMouseCapture();
        }

        /// <summary>
        /// Lets go of the pages and of the generator.
        /// </summary>
        public void Dispose()
        {
            ItemContainerGenerator.StatusChanged -= OnItemContainerGeneratorStatusChanged;
            ReleaseMouseCapture();
            ItemsSource = null;
        }
    }
}
