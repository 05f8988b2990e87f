using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Surface.Presentation.Controls;
using Microsoft.Surface.Presentation.Input;
using SellaNex.MGRE.Gestures;
using SellaNex.Input;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents an ink canvas for Sellanex framework
    /// </summary>
    public class IFWInkCanvas : SurfaceInkCanvas, IDisposable
    {
        #region Constants
        /// <summary>
        /// Value of the default stroke's width
        /// </summary>
        public const double DEFAULT_STROKE_WIDTH = 2.0;
        /// <summary>
        /// Value of the default stroke's height
        /// </summary>
        public const double DEFAULT_STROKE_HEIGHT = 2.0;
        /// <summary>
        /// Value of the default stroke's color
        /// </summary>
        public static Color DEFAULT_STROKE_COLOR = Colors.Black;
        #endregion Constants
        #region Dependency properties

        /// <summary>
        /// Using a Dependency Property as the backing store for StrokesCollection.
        /// </summary>
        public static readonly DependencyProperty StrokesCollectionProperty =
            DependencyProperty.Register("StrokesCollection", typeof(StrokeCollection), typeof(IFWInkCanvas), 
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnStrokesCollectionChanged)));
        /// <summary>
        /// Gets or sets the strokes collection
        /// </summary>
        public StrokeCollection StrokesCollection
        {
            get { return (StrokeCollection)GetValue(StrokesCollectionProperty); }
            set { SetValue(StrokesCollectionProperty, value); }
        }
        private static void OnStrokesCollectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWInkCanvas)d).OnStrokesCollectionChanged((StrokeCollection)e.OldValue, ((IFWInkCanvas)d).StrokesCollection); }
        /// <summary>
        /// A handler invoked when the StrokesCollection property changes.
        /// </summary>
        /// <param name="oldStrokesCollection">The old StrokesCollection.</param>
        /// <param name="newStrokesCollection">The new StrokesCollection.</param>
        protected virtual void OnStrokesCollectionChanged(StrokeCollection oldStrokesCollection, StrokeCollection newStrokesCollection)
        {
            // Outside-originated changes only: a null value clears the current strokes in place
            // instead of replacing the collection.
            if (!m_bInternalChangeForStrokesCollection)
            {
                if (newStrokesCollection == null)
                {
                    this.Strokes.Clear();
                }
                else
                {
                    // The StrokesChanged handler subscribed in the constructor stays on the
                    // previous collection; edits made to this new one are not mirrored back.
                    this.Strokes = newStrokesCollection;
                }
            }
        }

        /// <summary>
        /// Using a Dependency Property as the backing store for DrawingAttributes.
        /// </summary>
        public static readonly DependencyProperty DrawingAttributesProperty =
            DependencyProperty.Register("DrawingAttributes", typeof(DrawingAttributes), typeof(IFWInkCanvas), 
            new FrameworkPropertyMetadata(new DrawingAttributes(), 
                new PropertyChangedCallback(OnDrawingAttributesChanged)));
        /// <summary>
        /// Gets or sets the ink drawing attributes
        /// </summary>
        public DrawingAttributes DrawingAttributes
        {
            get { return (DrawingAttributes)GetValue(DrawingAttributesProperty); }
            set { SetValue(DrawingAttributesProperty, value); }
        }
        private static void OnDrawingAttributesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWInkCanvas)d).OnDrawingAttributesChanged((DrawingAttributes)e.OldValue, ((IFWInkCanvas)d).DrawingAttributes); }
        /// <summary>
        /// A handler invoked when the DrawingAttributes property changes.
        /// </summary>
        /// <param name="oldDrawingAttributes">The old DrawingAttributes.</param>
        /// <param name="newDrawingAttributes">The new DrawingAttributes.</param>
        protected virtual void OnDrawingAttributesChanged(DrawingAttributes oldDrawingAttributes, DrawingAttributes newDrawingAttributes)
        {
            // The reference check avoids resetting DefaultDrawingAttributes when it already holds
            // this object; a null value leaves the current attributes in effect.
            if (newDrawingAttributes != null && DefaultDrawingAttributes != newDrawingAttributes)
            {
                DefaultDrawingAttributes = newDrawingAttributes;
            }
        }
        
        /// <summary>
        /// Using a Dependency Property as the backing store for StrokeWidth.
        /// </summary>
        public static readonly DependencyProperty StrokeWidthProperty =
            DependencyProperty.Register("StrokeWidth", typeof(double), typeof(IFWInkCanvas), 
            new FrameworkPropertyMetadata(DEFAULT_STROKE_WIDTH, new PropertyChangedCallback(OnStrokeWidthChanged)));
        /// <summary>
        /// Gets or sets the stroke width
        /// </summary>
        public double StrokeWidth
        {
            get { return (double)GetValue(StrokeWidthProperty); }
            set { SetValue(StrokeWidthProperty, value); }
        }
        private static void OnStrokeWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWInkCanvas)d).OnStrokeWidthChanged((double)e.OldValue, ((IFWInkCanvas)d).StrokeWidth); }
        /// <summary>
        /// A handler invoked when the StrokeWidth property changes.
        /// </summary>
        /// <param name="oldStrokeWidth">The old StrokeWidth.</param>
        /// <param name="newStrokeWidth">The new StrokeWidth.</param>
        protected virtual void OnStrokeWidthChanged(double oldStrokeWidth, double newStrokeWidth)
        {
            UpdateDefaultDrawingAttributes();
        }

        /// <summary>
        /// Using a Dependency Property as the backing store for StrokeHeight.
        /// </summary>
        public static readonly DependencyProperty StrokeHeightProperty =
            DependencyProperty.Register("StrokeHeight", typeof(double), typeof(IFWInkCanvas), 
            new FrameworkPropertyMetadata(DEFAULT_STROKE_HEIGHT, new PropertyChangedCallback(OnStrokeHeightChanged)));
        /// <summary>
        /// Gets or sets the stroke height
        /// </summary>
        public double StrokeHeight
        {
            get { return (double)GetValue(StrokeHeightProperty); }
            set { SetValue(StrokeHeightProperty, value); }
        }
        private static void OnStrokeHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWInkCanvas)d).OnStrokeHeightChanged((double)e.OldValue, ((IFWInkCanvas)d).StrokeHeight); }
        /// <summary>
        /// A handler invoked when the StrokeHeight property changes.
        /// </summary>
        /// <param name="oldStrokeHeight">The old StrokeHeight.</param>
        /// <param name="newStrokeHeight">The new StrokeHeight.</param>
        protected virtual void OnStrokeHeightChanged(double oldStrokeHeight, double newStrokeHeight)
        {
            UpdateDefaultDrawingAttributes();
        }

        /// <summary>
        /// Using a Dependency Property as the backing store for StrokeColor.
        /// </summary>
        public static readonly DependencyProperty StrokeColorProperty =
            DependencyProperty.Register("StrokeColor", typeof(Color), typeof(IFWInkCanvas), 
            new FrameworkPropertyMetadata(DEFAULT_STROKE_COLOR, new PropertyChangedCallback(OnStrokeColorChanged)));
        /// <summary>
        /// Gets or sets the stroke color
        /// </summary>
        public Color StrokeColor
        {
            get { return (Color)GetValue(StrokeColorProperty); }
            set { SetValue(StrokeColorProperty, value); }
        }
        private static void OnStrokeColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        { ((IFWInkCanvas)d).OnStrokeColorChanged((Color)e.OldValue, ((IFWInkCanvas)d).StrokeColor); }
        /// <summary>
        /// A handler invoked when the StrokeColor property changes.
        /// </summary>
        /// <param name="oldStrokeColor">The old StrokeColor.</param>
        /// <param name="newStrokeColor">The new StrokeColor.</param>
        protected virtual void OnStrokeColorChanged(Color oldStrokeColor, Color newStrokeColor)
        {
            UpdateDefaultDrawingAttributes();
        }
        #endregion

        #region Commands

        /// <summary>
        /// Command used to clear all strokes/shapes
        /// </summary>
        public static RoutedUICommand ClearAllStrokes = new RoutedUICommand("Clear all strokes/shapes", "ClearAllStrokes", typeof(IFWInkCanvas));

        #endregion Commands

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="IFWInkCanvas"/>
        /// </summary>
        public IFWInkCanvas()
        {
            CommandBinding ClearAllStrokesCommandBindings = new CommandBinding(ClearAllStrokes, ClearAllStrokesExecuted, CanClearAllStrokes);
            this.CommandBindings.Add(ClearAllStrokesCommandBindings);
            this.Strokes.StrokesChanged += new StrokeCollectionChangedEventHandler(OnStrokesChanged);
            // StrokeCollected also triggers the mirroring so a newly drawn stroke reaches the
            // bound StrokesCollection.
            this.StrokeCollected += new InkCanvasStrokeCollectedEventHandler(OnStrokesChanged);
            // Applies the default colour, width and height before any binding, since the
            // property-changed callbacks do not run for default values.
            UpdateDefaultDrawingAttributes();
        }

        private void OnStrokesChanged(object sender, EventArgs e)
        {
            // The flag stops OnStrokesCollectionChanged from reassigning or clearing Strokes while
            // this method mirrors Strokes into the bound property.
            m_bInternalChangeForStrokesCollection = true;
            // Setting null first forces a property change even though the collection instance is
            // unchanged; assigning the same reference would raise no notification to bindings.
            this.StrokesCollection = null;
            this.StrokesCollection = this.Strokes;
            m_bInternalChangeForStrokesCollection = false;
        }

        /// <summary>
        /// Gets whether the object has captured the mouse.
        /// </summary>
        /// <param name="e">The input device event data.</param>
        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                MultitouchGestureManager.ProcessTouchDown(this, e.MouseDevice);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Called when a mouse move input event occurs on the object
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                // A move with the button held captures the canvas if needed, so drawing that
                // starts outside still continues here.
                IInputElement captured = e.Device.GetCaptured();
                if (captured != this)
                {
                    e.Device.Capture(this);
                }
                MultitouchGestureManager.ProcessTouchMove(this, e.MouseDevice);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Gets whether the object has lost the mouse capture.
        /// </summary>
        /// <param name="e">The input device event data.</param>
        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                MultitouchGestureManager.ProcessTouchUp(this, e.MouseDevice);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Called when a touch press input event occurs on the object.
        /// </summary>
        /// <param name="e">The input device event data.</param>
        protected override void OnGotTouchCapture(TouchEventArgs e)
        {
            base.OnGotTouchCapture(e);
            MultitouchGestureManager.ProcessTouchDown(this, e.TouchDevice);
            e.Handled = true;
        }
        /// <summary>
        /// Called when a touch move input event occurs on the object
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);
            IInputElement captured = e.Device.GetCaptured();
            if (captured != this)
            {
                e.Device.Capture(this);
            }
            MultitouchGestureManager.ProcessTouchMove(this, e.TouchDevice);
            e.Handled = true;
        }
        /// <summary>
        /// Gets whether the object has lost the touch capture.
        /// </summary>
        /// <param name="e">The input device event data.</param>
        protected override void OnLostTouchCapture(TouchEventArgs e)
        {
            // The gesture manager is told first, while base processing has not yet run for the
            // lost capture.
            MultitouchGestureManager.ProcessTouchUp(this, e.TouchDevice);
            base.OnLostTouchCapture(e);
            e.Handled = true;
        }

        #endregion Constructors
        #region Methods
        /// <summary>
        /// Raised when the value for a dependency property changes
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Any DataContext exposing a property named Strokes of type StrokeCollection is
            // adopted directly; other values leave the current strokes in place.
            if (e.Property.Name == "DataContext" && this.DataContext != null && this.DataContext.GetType().GetProperty("Strokes") != null)
            {
                System.Reflection.PropertyInfo PropertyInfo = this.DataContext.GetType().GetProperty("Strokes");
                if (PropertyInfo != null)
                {
                    StrokeCollection strokes = PropertyInfo.GetValue(this.DataContext, null) as StrokeCollection;
                    if (strokes != null)
                    {
                        // Handler is moved from the old collection to the new one so only the
                        // active collection drives StrokesCollection updates.
                        this.Strokes.StrokesChanged -= new StrokeCollectionChangedEventHandler(OnStrokesChanged);
                        this.Strokes = strokes;
                        this.Strokes.StrokesChanged += new StrokeCollectionChangedEventHandler(OnStrokesChanged);
                    }
                }
            }
        }

        #region ChildrenCollection
        /// <summary>
        /// Clear all strokes/shapes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClearAllStrokesExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ClearAllShapes();
        }
        /// <summary>
        /// Indicates that all strokes/shapes can always be cleared
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CanClearAllStrokes(object sender, CanExecuteRoutedEventArgs e)
        {
            // Clearing an empty collection does nothing, so the command is always enabled.
            e.CanExecute = true;
        }
        /// <summary>
        /// Should be private
        /// </summary>
        public void UpdateDefaultDrawingAttributes()
        {
            // A new object is created each time so the DrawingAttributes property sees a different
            // reference and raises its change callback, which then pushes it into
            // DefaultDrawingAttributes.
            DrawingAttributes = new DrawingAttributes
            {
                Color = StrokeColor,
                Width = StrokeWidth,
                Height = StrokeHeight
            };
        }
        #endregion ChildrenCollection

        /// <summary>
        /// Clear all strokes/shapes
        /// </summary>
        public void ClearAllShapes()
        {
            // Clearing in place raises StrokesChanged, which pushes the emptied collection to
            // StrokesCollection.
            if (this.Strokes != null)
            {
                this.Strokes.Clear();
            }
        }
        /// <summary>
        /// Release all memory allocated by the collection contained in the control
        /// </summary>
        public virtual void Dispose()
        {
            this.DisposeGeneric();
            // Handlers are removed before clearing, so the final clear is not mirrored into
            // StrokesCollection.
            if (this.Strokes != null)
            {
                this.Strokes.StrokesChanged -= new StrokeCollectionChangedEventHandler(OnStrokesChanged);
            }
            this.StrokeCollected -= new InkCanvasStrokeCollectedEventHandler(OnStrokesChanged);
            ClearAllShapes();
        }
        #endregion Methods

        #region Object members
        /// <summary>
        /// Indicates if an internal change has occured on the strokes collection
        /// </summary>
        protected bool m_bInternalChangeForStrokesCollection = false;
        #endregion Object members
    }
}
