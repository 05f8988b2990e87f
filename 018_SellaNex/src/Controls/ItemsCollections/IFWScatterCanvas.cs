#region Using Directives

// Generic Refs
using System;

// WPF Refs
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

// SellaNex Refs.
using SellaNex.Common;
using SellaNex.Maths;

#endregion // Using Directives

namespace SellaNex.Controls.ItemsCollections
{
    public class IFWScatterCanvas : Panel
    {
        #region Members

        #region Public Members

        /// <summary>
        /// Shared by every canvas so that random positions and orientations come from one
        /// generator; it is used only from layout and input handlers, which run on the UI thread.
        /// </summary>
        public static Random s_rdRANDOM = new Random();
        /// <summary>
        /// Lets an item with no required size measure to its own desired size, and ArrangeOverride
        /// then falls back to the final size for any infinite dimension.
        /// </summary>
        public static readonly Size s_refINFINITE_SIZE = new Size(Double.PositiveInfinity, Double.PositiveInfinity);
        public static readonly DependencyProperty ItemCenterCoercerProperty;
        /// <summary>
        /// Fraction of the panel size given to an item whose required width or height is NaN; for
        /// example a 1000 px wide panel gives 200 px unless MinWidth is larger.
        /// </summary>
        public static readonly double s_dITEM_COEFFICIENT = 0.2;

        #endregion // Public Members

        #region Protected Members

        /// <summary>
        /// Z-index counter for Front items, and it only grows between resets. It starts at 1 so
        /// that a new item sits above items that were reset to 0.
        /// </summary>
        protected int m_nManipulatedScatterViewItemNumber = 1;

        #endregion // Protected Members

        #endregion // Members

        #region Constructor

        /// <summary>
        /// Static constructor initializing all dependency properties.
        /// </summary>
        static IFWScatterCanvas()
        {
            // ItemCenterCoercer
            ItemCenterCoercerProperty = DependencyProperty.Register("ItemCenterCoercer", typeof(IFWDelegates.CoerceCenterDelegate), typeof(IFWScatterCanvas),
                                                                    new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemCenterCoercerChanged)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IFWScatterCanvas()
        {
            Loaded += OnLoaded;
        }

        #endregion // Constructor

        #region Properties

        public IFWDelegates.CoerceCenterDelegate ItemCenterCoercer
        {
            get { return (IFWDelegates.CoerceCenterDelegate)GetValue(ItemCenterCoercerProperty); }
            set { SetValue(ItemCenterCoercerProperty, value); }
        }

        #endregion // Properties

        #region Methods

        private static void OnItemCenterCoercerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWScatterCanvas)d).OnItemCenterCoercerChanged(e);
        }

        /// <summary>
        /// Pushes the canvas coercer to every existing item; items added later get it in
        /// OnVisualChildrenChanged.
        /// </summary>
        protected virtual void OnItemCenterCoercerChanged(DependencyPropertyChangedEventArgs e)
        {
            IFWScatterViewItem refCurrentIFWSCatterViewItem;

            foreach (UIElement refCurrentScatterElement in Children)
            {
                refCurrentIFWSCatterViewItem = refCurrentScatterElement as IFWScatterViewItem;
                if (refCurrentIFWSCatterViewItem != null) { refCurrentIFWSCatterViewItem.CenterCoercer = ItemCenterCoercer; }
            }
        }

        /// <summary>
        /// Measure size for IFWScatterView
        /// </summary>
        /// <param name="refConstraintSize">The available size</param>
        /// <returns>The required size</returns>
        protected override Size MeasureOverride(Size refConstraintSize)
        {
            Size refSizeToMeasure;
            IFWScatterViewItem refCurrentSVI;

            foreach (UIElement refCurrentUIElement in InternalChildren)
            {
                // Check if element is null
                if (refCurrentUIElement != null)
                {
                    refSizeToMeasure = s_refINFINITE_SIZE;

                    // Update width and height if element is a scatterViewItem
                    refCurrentSVI = refCurrentUIElement as IFWScatterViewItem;
                    if (refCurrentSVI != null)
                    {
                        // Only items whose measure is invalid are measured again, so an item that
                        // is already measured keeps its previous desired size.
                        if (refCurrentSVI.IsMeasureValid == false)
                        {
                            refSizeToMeasure = refCurrentSVI.RequiredSize;

                            // NaN means the item has no required width, so a share of the
                            // constraint is used and the flag records that the width was not
                            // chosen by the item.
                            if (double.IsNaN(refSizeToMeasure.Width))
                            {
                                refSizeToMeasure.Width = Math.Max(refCurrentSVI.MinWidth, refConstraintSize.Width * s_dITEM_COEFFICIENT);
                                refCurrentSVI.HasOriginalWidth = false;
                            }

                            if (double.IsNaN(refSizeToMeasure.Height))
                            {
                                refSizeToMeasure.Height = Math.Max(refCurrentSVI.MinHeight, refConstraintSize.Height * s_dITEM_COEFFICIENT);
                                refCurrentSVI.HasOriginalHeight = false;
                            }

                            // If the constraint is infinite, the width or height picked above is
                            // infinite as well, so the item measures with no limit.
                            refCurrentUIElement.Measure(refSizeToMeasure);
                        }
                    }
                    else { refCurrentUIElement.Measure(refSizeToMeasure); }
                }
            }

            // Clip the result size to the available size in case any ScatterViewItems did not return NaNs from 
            // their own measure function.
            return new Size(Double.IsInfinity(refConstraintSize.Width) || Double.IsNaN(refConstraintSize.Width) ? 0.0 : refConstraintSize.Width,
                            Double.IsInfinity(refConstraintSize.Height) || Double.IsNaN(refConstraintSize.Height) ? 0.0 : refConstraintSize.Height);
        }

        /// <summary>
        /// Arrange for IFWScatterDisplayer
        /// </summary>
        /// <param name="refFinalSize">Size to use for arrange</param>
        /// <returns>Size used for arrange</returns>
        protected override Size ArrangeOverride(Size refFinalSize)
        {
            double dWidthToUse;
            double dHeightToUse;
            Point refTempCenterPoint;
            double dTempRandomOrientation;

            IFWScatterViewItem refCurrentSVI;

            foreach (UIElement refCurrentUIElement in Children)
            {
                refCurrentSVI = refCurrentUIElement as IFWScatterViewItem;
                if (refCurrentSVI != null)
                {
                    // Arrange to it desired width and height if defined, else use finalSize.
                    dWidthToUse = double.IsPositiveInfinity(refCurrentUIElement.DesiredSize.Width) ? refFinalSize.Width : refCurrentUIElement.DesiredSize.Width;
                    dHeightToUse = double.IsPositiveInfinity(refCurrentUIElement.DesiredSize.Height) ? refFinalSize.Height : refCurrentUIElement.DesiredSize.Height;
                    refCurrentUIElement.Arrange(new Rect(0f, 0f, dWidthToUse, dHeightToUse));

                    // Update random position if haven't one
                    refTempCenterPoint = refCurrentSVI.Center;

                    // Only a missing coordinate is randomized; an existing X or Y is kept. The 48
                    // px margin keeps the center away from the edges.
                    if (double.IsNaN(refTempCenterPoint.X)) { refTempCenterPoint.X = GetRandomWithinRange(refFinalSize.Width, 48.0); }

                    if (double.IsNaN(refTempCenterPoint.Y)) { refTempCenterPoint.Y = GetRandomWithinRange(refFinalSize.Height, 48.0); }

                    // Center is written only when both X and Y differ. If just one coordinate was
                    // NaN, the other stays equal and the new point is not assigned.
                    if (!IFWMathHelper.Equal(refCurrentSVI.Center.X, refTempCenterPoint.X)
                         && !IFWMathHelper.Equal(refCurrentSVI.Center.Y, refTempCenterPoint.Y))
                    {
                        refCurrentSVI.Center = refTempCenterPoint;
                    }

                    // Update orientation with random orientation (if haven't one) 
                    dTempRandomOrientation = refCurrentSVI.Orientation;
                    if (double.IsNaN(dTempRandomOrientation))
                    {
                        // Gives a new item a random angle in the range [0, 360) degrees once;
                        // after that the stored value is kept.
                        dTempRandomOrientation = s_rdRANDOM.NextDouble() * 360.0;
                    }
                    if (!IFWMathHelper.Equal(refCurrentSVI.Orientation, dTempRandomOrientation))
                    {
                        refCurrentSVI.Orientation = dTempRandomOrientation;
                    }
                }
            }

            return refFinalSize;
        }

        /// <summary>
        /// Notification of size changed
        /// </summary>
        /// <param name="sizeInfo">Size changed information</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Do the base render size changed
            base.OnRenderSizeChanged(sizeInfo);

            // Browse children to update their internal moving area to abject canvas size
            foreach (UIElement refCurrentScatterElement in Children)
            {
                IFWScatterViewItem refCurrentIFWScatterViewItem = refCurrentScatterElement as IFWScatterViewItem;
                // Each item has its moving area updated whenever the panel resizes, so that it
                // matches the new panel size.
                if (refCurrentIFWScatterViewItem != null) { refCurrentIFWScatterViewItem.UpdateInternalMovingArea(sizeInfo.NewSize); }
            }
        }

        /// <summary>
        /// Called when the Visual Children collection of a visual object changes
        /// </summary>
        /// <param name="visualAdded">Visual child that was added</param>
        /// <param name="visualRemoved">Visual child that was removed</param>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // Call base first
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);

            if (visualAdded != null)
            {
                IFWScatterViewItem refCurrentSVI = visualAdded as IFWScatterViewItem;
                if (refCurrentSVI != null)
                {
                    // Add manipulation events
                    refCurrentSVI.PreviewTouchDown += OnIFWScatterViewItemPrewiewTouchDown;
                    refCurrentSVI.PreviewMouseDown += OnIFWScatterViewItemPrewiewMouseDown;

                    // Update zindex for scatterViewItem
                    Panel.SetZIndex(refCurrentSVI, ((refCurrentSVI.RelativeZIndex == IFWRelativeZIndex.TopMost) ? Int32.MaxValue : m_nManipulatedScatterViewItemNumber));

                    // Affect CenterCoercer Delegate to the item
                    refCurrentSVI.CenterCoercer = ItemCenterCoercer;

                    // Update internal moving area for scatter item if panel is loaded
                    if (IsLoaded) refCurrentSVI.UpdateInternalMovingArea(new Size(ActualWidth, ActualHeight));
                }
            }

            // Remove methods if visual removed is a scatteviewitem
            if (visualRemoved != null)
            {
                IFWScatterViewItem refCurrentSVI = visualRemoved as IFWScatterViewItem;
                if (refCurrentSVI != null)
                {
                    // Remove manipulation events
                    refCurrentSVI.PreviewTouchDown -= OnIFWScatterViewItemPrewiewTouchDown;
                    // Detaching the handlers stops a removed item from changing this canvas's
                    // z-order.
                    refCurrentSVI.PreviewMouseDown -= OnIFWScatterViewItemPrewiewMouseDown;
                }
            }
        }

        /// <summary>
        /// Get a random position between 0 and MaxVal
        /// </summary>
        /// <param name="maxVal">Maximal value for random position</param>
        /// <returns>Random value</returns>
        private static double GetRandomWithinRange(double maxVal, double margin)
        {
            // The margin is clamped to half the range. For example, with maxVal 400 and margin 48,
            // the result lies in [48, 352); with maxVal 60, off is 30 and the result is always 30.
            double off = Math.Min(margin, maxVal / 2.0);
            double min = maxVal - off;
            double max = min - off;

            // When the range leaves no room, the item is centered at the clamped margin.
            if (max <= 0) { return off; }
            return s_rdRANDOM.NextDouble() * max + off;
        }

        /// <summary>
        /// Update the zindex counter for foreground elements
        /// </summary>
        private void UpdateForegroundZIndex()
        {
            // Update zindex value for manipulated scatterViewItem
            ++m_nManipulatedScatterViewItemNumber;

            // Check if we reach zindex max value (min between even and odd int value int.max = 2147483647)
            if (m_nManipulatedScatterViewItemNumber == Int32.MaxValue)
            {
                // Set back all items to default zindex value
                foreach (UIElement refCurrentElement in InternalChildren)
                {
                    IFWScatterViewItem refCurrentScatterItem = refCurrentElement as IFWScatterViewItem;
                    // Only Front items drop to 0. VeryFront items keep Int32.MaxValue and Back
                    // items keep their own value.
                    if (refCurrentScatterItem != null && refCurrentScatterItem.RelativeZIndex == IFWRelativeZIndex.AboveInactiveItems)
                        Panel.SetZIndex(refCurrentScatterItem, 0);
                }

                // Reset template counter
                m_nManipulatedScatterViewItemNumber = 1;
            }
        }

        /// <summary>
        /// Move the given item on foreground
        /// </summary>
        /// <param name="refIFWScatterViewItem">Item to move on foreground</param>
        public void SetOnForeground(IFWScatterViewItem refIFWScatterViewItem)
        {
            switch (refIFWScatterViewItem.RelativeZIndex)
            {
                // Back items never change their z-order when touched.
                case IFWRelativeZIndex.Static:
                    return;
                case IFWRelativeZIndex.AboveInactiveItems:
                    // The counter is incremented before it is assigned, so each newly touched
                    // Front item is strictly above all earlier ones.
                    UpdateForegroundZIndex();
                    Panel.SetZIndex(refIFWScatterViewItem, m_nManipulatedScatterViewItemNumber);
                    break;
                case IFWRelativeZIndex.TopMost:
                    Panel.SetZIndex(refIFWScatterViewItem, Int32.MaxValue);
                    break;
            }
        }

        #endregion // Methods

        #region Events Handlers

        /// <summary>
        /// Called when the FrameworkElement has been constructed and added to the object tree.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Add manipulation events
            foreach (UIElement refCurrentElement in InternalChildren)
            {
                IFWScatterViewItem refCurrentSVI = refCurrentElement as IFWScatterViewItem;
                if (refCurrentSVI != null)
                {
                    refCurrentSVI.PreviewTouchDown += OnIFWScatterViewItemPrewiewTouchDown;
                    refCurrentSVI.PreviewMouseDown += OnIFWScatterViewItemPrewiewMouseDown;
                }
            }

            // Items can be dragged partly outside the panel, so clipping is turned off to keep
            // them visible.
            ClipToBounds = false;
        }

        /// <summary>
        /// Called before touch down event
        /// </summary>
        private void OnIFWScatterViewItemPrewiewTouchDown(object sender, TouchEventArgs e)
        {            
            IFWScatterViewItem refCurrentIFWSCatterViewItem = sender as IFWScatterViewItem;

            // Check if scatterViewItem isn't null and no touch has been caught in children (child scatter)
            if (refCurrentIFWSCatterViewItem != null && refCurrentIFWSCatterViewItem.AreAnyTouchesCaptured == false)
                SetOnForeground(refCurrentIFWSCatterViewItem);
        }

        /// <summary>
        /// Called before mouse down event
        /// </summary>
        private void OnIFWScatterViewItemPrewiewMouseDown(object sender, MouseButtonEventArgs e)
        {
            IFWScatterViewItem refCurrentIFWSCatterViewItem = sender as IFWScatterViewItem;

            // Check if scatterViewItem isn't null and no touch has been caught in children (child scatter), equivalent of AreAnyTouchesCaptured
            if (refCurrentIFWSCatterViewItem != null && e.MouseDevice.Captured == null)
                SetOnForeground(refCurrentIFWSCatterViewItem);
        }

        #endregion // Events Handlers
    }
}
