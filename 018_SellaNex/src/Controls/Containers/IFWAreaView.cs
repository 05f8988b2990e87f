using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Interactivity;
using SellaNex.MGRE.Gestures;
using Microsoft.Surface.Presentation.Input;
using System.Windows.Media.Animation;
using System.Windows.Input;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Input;
using SellaNex.Maths;

namespace SellaNex.Controls.Containers
{
	/// <summary>
	/// The control maps a global rectangle (XMin to YMax) onto its own surface and shows the part
	/// named by Area. Translate and scale gestures, including a left mouse button treated as one
	/// touch, move and resize Area. Any limits that were broken are animated back once the input
	/// ends.
	/// </summary>
	[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
	public class IFWAreaView : ContentControl, IDisposable
	{
		#region Properties

		#region GlobalWidth

		/// <summary>
		/// GlobalWidth Dependency Property
		/// </summary>
		private static readonly DependencyPropertyKey GlobalWidthPropertyKey =
			DependencyProperty.RegisterReadOnly("GlobalWidth", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(10000d));

		/// <summary>
		/// This is read-only to callers and always derived as XMax minus XMin. The default of 10000
		/// matches the default bounds of 0 to 10000.
		/// </summary>
		public static readonly DependencyProperty GlobalWidthProperty = GlobalWidthPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets the GlobalWidth property. This dependency property 
		/// indicates the real width of the area view when the zoom is equal to 1.
		/// </summary>
		public double GlobalWidth
		{
			get { return (double)GetValue(GlobalWidthProperty); }
		}

		/// <summary>
		/// Provides a secure method for setting the GlobalWidth property.  
		/// This dependency property indicates the real width of the area view 
		/// when the zoom is equal to 1.
		/// </summary>
		/// <param name="value">The new value for the property.</param>
		protected void SetGlobalWidth(double value)
		{
			SetValue(GlobalWidthPropertyKey, value);
		}

		#endregion

		#region GlobalHeight

		/// <summary>
		/// GlobalHeight Dependency Property
		/// </summary>
		private static readonly DependencyPropertyKey GlobalHeightPropertyKey =
			DependencyProperty.RegisterReadOnly("GlobalHeight", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(10000d));

		/// <summary>
		/// This is read-only to callers and always derived as YMax minus YMin. The default of 10000
		/// matches the default bounds of 0 to 10000.
		/// </summary>
		public static readonly DependencyProperty GlobalHeightProperty = GlobalHeightPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets the GlobalHeight property. This dependency property 
		/// indicates the real height of the area view when the zoom is equal to 1.
		/// </summary>
		public double GlobalHeight
		{
			get { return (double)GetValue(GlobalHeightProperty); }
		}

		/// <summary>
		/// Provides a secure method for setting the GlobalHeight property.  
		/// This dependency property indicates the real height of the area view 
		/// when the zoom is equal to 1.
		/// </summary>
		/// <param name="value">The new value for the property.</param>
		protected void SetGlobalHeight(double value)
		{
			SetValue(GlobalHeightPropertyKey, value);
		}

		#endregion

		#region ZoomLevel

		/// <summary>
		/// ZoomLevel Dependency Property
		/// </summary>
		private static readonly DependencyPropertyKey ZoomLevelPropertyKey =
			DependencyProperty.RegisterReadOnly("ZoomLevel", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(
					1d,
					OnZoomLevelChanged));

		public static readonly DependencyProperty ZoomLevelProperty = ZoomLevelPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets the ZoomLevel property. This dependency property 
		/// indicates the zoom that is applied to the content of the area view.
		/// The ZoomLevel is calculated according to the actual width of the area view,
		/// the ZoomFactor, the height of its content and the GlobalHeight.
		/// </summary>
		public double ZoomLevel
		{
			get { return (double)GetValue(ZoomLevelProperty); }
		}

		/// <summary>
		/// Provides a secure method for setting the ZoomLevel property.  
		/// This dependency property indicates the zoom that is applied to the content of the area view. 
		/// The ZoomLevel is calculated according to the actual width of the area view,
		/// the ZoomFactor, the height of its content and the GlobalWidth.
		/// </summary>
		/// <param name="value">The new value for the property.</param>
		protected void SetZoomLevel(double value)
		{
			SetValue(ZoomLevelPropertyKey, value);
		}

		/// <summary>
		/// Handles changes to the ZoomLevel property.
		/// </summary>
		private static void OnZoomLevelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWAreaView target = (IFWAreaView)d;
			double oldZoomLevel = (double)e.OldValue;
			double newZoomLevel = target.ZoomLevel;
			target.OnZoomLevelChanged(oldZoomLevel, newZoomLevel);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the ZoomLevel property.
		/// </summary>
		protected virtual void OnZoomLevelChanged(double oldZoomLevel, double newZoomLevel)
		{
		}

		#endregion

		#region ZoomFactor

		/// <summary>
		/// ZoomFactor Dependency Property
		/// </summary>
		public static readonly DependencyProperty ZoomFactorProperty =
			DependencyProperty.Register("ZoomFactor", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata((double)1,
					OnZoomFactorChanged));

		/// <summary>
		/// Gets or sets the ZoomFactor property. This dependency property 
		/// indicates the factor that allows to zoom in or out.
		/// The ZoomLevel is calculated according to the actual width of the area view,
		/// the ZoomFactor, the height of its content and the GlobalHeight.
		/// </summary>
		public double ZoomFactor
		{
			get { return (double)GetValue(ZoomFactorProperty); }
			set { SetValue(ZoomFactorProperty, value); }
		}

		/// <summary>
		/// Handles changes to the ZoomFactor property.
		/// </summary>
		private static void OnZoomFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWAreaView target = (IFWAreaView)d;
			double oldZoomFactor = (double)e.OldValue;
			double newZoomFactor = target.ZoomFactor;
			target.OnZoomFactorChanged(oldZoomFactor, newZoomFactor);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the ZoomFactor property.
		/// </summary>
		protected virtual void OnZoomFactorChanged(double oldZoomFactor, double newZoomFactor)
		{
		}

		#endregion

		#region XMin

		/// <summary>
		/// XMin Dependency Property
		/// </summary>
		public static readonly DependencyProperty XMinProperty =
			DependencyProperty.Register("XMin", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata((double)0,
					OnXMinChanged));

		/// <summary>
		/// Gets or sets the XMin property. This dependency property 
		/// indicates the left-hand side of the global rectangle.
		/// </summary>
		public double XMin
		{
			get { return (double)GetValue(XMinProperty); }
			set { SetValue(XMinProperty, value); }
		}

		/// <summary>
		/// Handles changes to the XMin property.
		/// </summary>
		private static void OnXMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWAreaView target = (IFWAreaView)d;
			double oldXMin = (double)e.OldValue;
			double newXMin = target.XMin;
			target.OnXMinChanged(oldXMin, newXMin);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the XMin property.
		/// </summary>
		protected virtual void OnXMinChanged(double oldXMin, double newXMin)
		{
            // GlobalWidth must be updated before MoveTo, because MoveTo reads it to size the
            // content.
            SetGlobalWidth(XMax-newXMin);
            MoveTo(Area);
        }

		#endregion

		#region XMax

		/// <summary>
		/// XMax Dependency Property
		/// </summary>
		public static readonly DependencyProperty XMaxProperty =
			DependencyProperty.Register("XMax", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata((double)10000,
					OnXMaxChanged));

		/// <summary>
		/// Gets or sets the XMax property. This dependency property 
		/// indicates the right-hand side of the global rectangle.
		/// </summary>
		public double XMax
		{
			get { return (double)GetValue(XMaxProperty); }
			set { SetValue(XMaxProperty, value); }
		}

		/// <summary>
		/// Handles changes to the XMax property.
		/// </summary>
		private static void OnXMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWAreaView target = (IFWAreaView)d;
			double oldXMax = (double)e.OldValue;
			double newXMax = target.XMax;
			target.OnXMaxChanged(oldXMax, newXMax);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the XMax property.
		/// </summary>
		protected virtual void OnXMaxChanged(double oldXMax, double newXMax)
		{
            // GlobalWidth must be updated before MoveTo, because MoveTo reads it to size the
            // content.
            SetGlobalWidth(newXMax - XMin);
            MoveTo(Area);
        }

		#endregion

		#region YMin

		/// <summary>
		/// YMin Dependency Property
		/// </summary>
		public static readonly DependencyProperty YMinProperty =
			DependencyProperty.Register("YMin", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata((double)0,
					OnYMinChanged));

		/// <summary>
		/// Gets or sets the YMin property. This dependency property 
		/// indicates the top of the global rectangle.
		/// </summary>
		public double YMin
		{
			get { return (double)GetValue(YMinProperty); }
			set { SetValue(YMinProperty, value); }
		}

		/// <summary>
		/// Handles changes to the YMin property.
		/// </summary>
		private static void OnYMinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWAreaView target = (IFWAreaView)d;
			double oldYMin = (double)e.OldValue;
			double newYMin = target.YMin;
			target.OnYMinChanged(oldYMin, newYMin);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the YMin property.
		/// </summary>
		protected virtual void OnYMinChanged(double oldYMin, double newYMin)
        {
            // GlobalHeight must be updated before MoveTo, because MoveTo reads it to size the
            // content.
            SetGlobalHeight(YMax - newYMin);
            MoveTo(Area);
        }

		#endregion

		#region YMax

		/// <summary>
		/// YMax Dependency Property
		/// </summary>
		public static readonly DependencyProperty YMaxProperty =
			DependencyProperty.Register("YMax", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata((double)10000,
					OnYMaxChanged));

		/// <summary>
		/// Gets or sets the YMax property. This dependency property 
		/// indicates the bottom of the global rectangle.
		/// </summary>
		public double YMax
		{
			get { return (double)GetValue(YMaxProperty); }
			set { SetValue(YMaxProperty, value); }
		}

		/// <summary>
		/// Handles changes to the YMax property.
		/// </summary>
		private static void OnYMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWAreaView target = (IFWAreaView)d;
			double oldYMax = (double)e.OldValue;
			double newYMax = target.YMax;
			target.OnYMaxChanged(oldYMax, newYMax);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the YMax property.
		/// </summary>
		protected virtual void OnYMaxChanged(double oldYMax, double newYMax)
        {
            // GlobalHeight must be updated before MoveTo, because MoveTo reads it to size the
            // content.
            SetGlobalHeight(newYMax-YMin);
            MoveTo(Area);
        }

		#endregion

		#region Area

		/// <summary>
		/// Area Dependency Property.
		/// </summary>
        public static readonly DependencyProperty AreaProperty =
			DependencyProperty.Register("Area", typeof(Rect), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(new Rect(0, 0, 10000, 10000),
					OnAreaChanged, CoerceArea));

		/// <summary>
		/// Gets or sets the displayed area that defines the transformation applied to the content.
		/// </summary>
		public Rect Area
		{
			get { return (Rect)GetValue(AreaProperty); }
			set { SetValue(AreaProperty, value); }
		}

		/// <summary>
		/// Handles changes to the Area property.
		/// </summary>
		private static void OnAreaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			IFWAreaView target = (IFWAreaView)d;
			Rect oldArea = (Rect)e.OldValue;
			Rect newArea = target.Area;
			target.OnAreaChanged(oldArea, newArea);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the Area property.
		/// </summary>
		protected virtual void OnAreaChanged(Rect oldArea, Rect newArea)
		{
            if (m_bNeedToMove)
            {
                // The animated Area values from CheckArea also come through here, so the content
                // is repositioned on every animation frame.
                MoveTo(newArea);
            }
		}

		/// <summary>
		/// Coerces the Area property.
		/// Restore the Width/Height ratio if changes have been done
		/// </summary>
		private static object CoerceArea(DependencyObject d, object value)
		{
			// During coercion, target.Area still returns the value before this change. Only a
			// one-sided change is corrected here. When just the width differs, the height is
			// rebuilt from the view's aspect ratio, and when just the height differs, the width
			// is. With a ratio of 2 and a height kept at 500, a width change from 1000 to 1200
			// gives a height of 600. When both sides change, as in a pinch or the CheckArea
			// animation, the rectangle is kept as given.
			IFWAreaView target = (IFWAreaView)d;
			Rect rect = (Rect)value;
			double x = rect.X;
			double y = rect.Y;
			double width = rect.Width;
			double height = rect.Height;

			// Width changes -> height changes
			if (IFWMathHelper.Equal(height, target.Area.Height, 1))
			{
				if (!IFWMathHelper.Equal(width, target.Area.Width, 1))
				{
					height = width / target.m_dAreaSizeRatio;
				}
			}
			// Height changes -> width changes
			if (IFWMathHelper.Equal(width, target.Area.Width, 1))
			{
				if (!IFWMathHelper.Equal(height, target.Area.Height, 1))
				{
					width = height * target.m_dAreaSizeRatio;
				}
			}
			return new Rect(x, y, width, height);
		}

		#endregion

		#region XSign

		/// <summary>
		/// XSign Dependency Property
		/// </summary>
		public static readonly DependencyProperty XSignProperty =
			DependencyProperty.Register("XSign", typeof(IFWSign), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(IFWSign.Positive));

		/// <summary>
		/// Gets or sets the x axes sign. If the XSign is equal to Positive, then 
		/// the axe points to the right; otherwise it points to the left.
		/// </summary>
		public IFWSign XSign
		{
			get { return (IFWSign)GetValue(XSignProperty); }
			set { SetValue(XSignProperty, value); }
		}

		#endregion

		#region YSign

		/// <summary>
		/// YSign Dependency Property
		/// </summary>
		public static readonly DependencyProperty YSignProperty =
			DependencyProperty.Register("YSign", typeof(IFWSign), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(IFWSign.Positive));

		/// <summary>
		/// Gets or sets the y axes sign. If the YSign is equal to Positive, then
		/// the axe points to the bottom; otherwise it points to the top.
		/// </summary>
		public IFWSign YSign
		{
			get { return (IFWSign)GetValue(YSignProperty); }
			set { SetValue(YSignProperty, value); }
		}

		#endregion

		#region UserGestureLimit

		#region AreaMinWidth

		/// <summary>
		/// AreaMinWidth Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMinWidthProperty =
			DependencyProperty.Register("AreaMinWidth", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata((double)0));

		/// <summary>
		/// Gets or sets the width min of the area. This limit occurs when
		/// the drag gestures are too big.
		/// </summary>
		public double AreaMinWidth
		{
            get { return (double)GetValue(AreaMinWidthProperty); }
			set { SetValue(AreaMinWidthProperty, value); }
		}

		#endregion

		#region AreaMinHeight

		/// <summary>
		/// AreaMinHeight Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMinHeightProperty =
			DependencyProperty.Register("AreaMinHeight", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata((double)0));

		/// <summary>
		/// Gets or sets the height min of the area. This limit occurs when
		/// the drag gestures are too big.
		/// </summary>
		public double AreaMinHeight
		{
            get { return (double)GetValue(AreaMinHeightProperty); }
			set { SetValue(AreaMinHeightProperty, value); }
		}

		#endregion

		#region AreaMaxWidth

		/// <summary>
		/// AreaMaxWidth Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMaxWidthProperty =
			DependencyProperty.Register("AreaMaxWidth", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(Double.PositiveInfinity));

		/// <summary>
		/// Gets or sets the width max of the area. This limit occurs when
		/// the pinch gestures are too big.
		/// </summary>
		public double AreaMaxWidth
		{
            get { return (double)GetValue(AreaMaxWidthProperty); }
			set { SetValue(AreaMaxWidthProperty, value); }
		}

		#endregion

		#region AreaMaxHeight

		/// <summary>
		/// AreaMaxHeight Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMaxHeightProperty =
			DependencyProperty.Register("AreaMaxHeight", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(Double.PositiveInfinity));

		/// <summary>
		/// Gets or sets the height max of the area. This limit occurs when
		/// the pinch gestures are too big.
		/// </summary>
		public double AreaMaxHeight
		{
            get { return (double)GetValue(AreaMaxHeightProperty); }
			set { SetValue(AreaMaxHeightProperty, value); }
		}

		#endregion

		#region AreaMinX

		/// <summary>
		/// AreaMinX Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMinXProperty =
			DependencyProperty.Register("AreaMinX", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(Double.NegativeInfinity));

		/// <summary>
		/// Gets or sets the X min of the area. This limit occurs when
		/// the drag gestures are too big.
		/// </summary>
		public double AreaMinX
		{
            get { return (double)GetValue(AreaMinXProperty); }
			set { SetValue(AreaMinXProperty, value); }
		}

		#endregion

		#region AreaMinY

		/// <summary>
		/// AreaMinY Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMinYProperty =
			DependencyProperty.Register("AreaMinY", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(Double.NegativeInfinity));

		/// <summary>
		/// Gets or sets the Y min of the area. This limit occurs when
		/// the drag gestures are too big.
		/// </summary>
		public double AreaMinY
		{
            get { return (double)GetValue(AreaMinYProperty); }
			set { SetValue(AreaMinYProperty, value); }
		}

		#endregion

		#region AreaMaxX

		/// <summary>
		/// AreaMaxX Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMaxXProperty =
			DependencyProperty.Register("AreaMaxX", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(Double.PositiveInfinity));

		/// <summary>
		/// Gets or sets the X max of the area. This limit occurs when
		/// the pinch gestures are too big.
		/// </summary>
		public double AreaMaxX
		{
            get { return (double)GetValue(AreaMaxXProperty); }
			set { SetValue(AreaMaxXProperty, value); }
		}

		#endregion

		#region AreaMaxY

		/// <summary>
		/// AreaMaxY Dependency Property
		/// </summary>
        public static readonly DependencyProperty AreaMaxYProperty =
			DependencyProperty.Register("AreaMaxY", typeof(double), typeof(IFWAreaView),
				new FrameworkPropertyMetadata(Double.PositiveInfinity));

		/// <summary>
		/// Gets or sets the Y max of the area. This limit occurs when
		/// the pinch gestures are too big.
		/// </summary>
		public double AreaMaxY
		{
            get { return (double)GetValue(AreaMaxYProperty); }
			set { SetValue(AreaMaxYProperty, value); }
		}

		#endregion

		#endregion

		#region ContentPresenter

		/// <summary>
		/// Gets the ContentPresenter of this template.
		/// </summary>
        public ContentPresenter ContentPresenter
		{
			get { return m_refPARTContentPresenter; }
		}

		#endregion

		#endregion

		#region Member variables

		/// <summary>
		/// The presenter stays null until OnApplyTemplate, so MoveTo does nothing before then.
		/// </summary>
		protected ContentPresenter m_refPARTContentPresenter;
		/// <summary>
		/// This is ActualWidth over ActualHeight, and it starts at 1 until the first size change.
		/// </summary>
		protected double m_dAreaSizeRatio = 1;
		private bool m_bNeedToMove = true;
		private Rect m_refNewArea = new Rect();
		private Storyboard m_refResizeStoryboard;

		#endregion

		#region Constructor

		/// <summary>
		/// Static Constructor
		/// </summary>
		static IFWAreaView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWAreaView), new FrameworkPropertyMetadata(typeof(IFWAreaView)));
		}

		public IFWAreaView()
		{
			SizeChanged += OnAreaViewSizeChanged;

			// As this control provides new features about gestures, there are new
			// multitouch gestures associated to this control

			// Translate gesture can be handled by this control
			CommandBinding lMoveCommandBinding = new CommandBinding(MultitouchGestureCommands.Translate, ExecuteTranslateCommand, CanExecuteTranslateCommand);
			CommandBindings.Add(lMoveCommandBinding);

			// Scale gesture can be handled by this control
			CommandBinding lZoomCommandBinding = new CommandBinding(MultitouchGestureCommands.Scale, ExecuteScaleCommand, CanExecuteScaleCommand);
			CommandBindings.Add(lZoomCommandBinding);
		}

		#endregion

		#region overriden methods

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The XMin to YMax callbacks only run when a value changes. The global size is
			// therefore computed here as well, for views that keep the default bounds.
			SetGlobalWidth(XMax-XMin);
			SetGlobalHeight(YMax-YMin);
			m_refPARTContentPresenter = (ContentPresenter)GetTemplateChild("PART_ContentPresenter");
            // Every later layout step depends on this part, so a template without it is rejected
            // at once.
            if (m_refPARTContentPresenter == null)
            {
                throw new Exception("IFWAreaView::OnApplyTemplate: the template must have a PART_ContentPresenter");
            }
			// This subscription follows the null check and is removed again in Dispose.
			m_refPARTContentPresenter.SizeChanged += OnContentPresenterSizeChanged;
		}

		protected override void OnLostTouchCapture(TouchEventArgs e)
		{
			base.OnLostTouchCapture(e);

			// The limits are only checked once the last touch leaves, so a pinch or drag can go
			// past them while it is in progress.
			if (!AreAnyTouchesCaptured)
			{
				CheckArea();
			}
		}

        #endregion

        #region gesture command handlers

        /// <summary>
        /// Method executed when the translation command is alerted.
		/// We do the translation on the area view, it allows our control to be translated.
		/// Translation needs to be handled when the command is executed.
        /// </summary>
        private void ExecuteTranslateCommand(object sender, ExecutedRoutedEventArgs e)
        {
			MultitouchGestureEventArgs lMultitouchEventArgs = e.Parameter as MultitouchGestureEventArgs;

			// We check if we have informations about the 2D affine transformations
			// otherwise we can not process them
			if (lMultitouchEventArgs != null && lMultitouchEventArgs.HasAffineTransformation2D())
			{
				Point lTranslation = new Point(lMultitouchEventArgs.AffineTransformation2D.fTx, lMultitouchEventArgs.AffineTransformation2D.fTy);

				// compute target x and y positions of the global area concidering the zoom

				double x, y;
				x = Area.X;
				y = Area.Y;

				// These ratios convert a drag in presenter pixels into global units. With
				// GlobalWidth 10000 and a presenter 4000 pixels wide, a drag of 100 pixels moves
				// Area by 250.
				double lXratio = GlobalWidth / m_refPARTContentPresenter.ActualWidth;
				double lYratio = GlobalHeight / m_refPARTContentPresenter.ActualHeight;

				// With a Positive sign, the area moves opposite to the finger so that the content
				// appears to follow it. A Negative sign flips the direction.
				double lXCoeff = -1;
				if (XSign == IFWSign.Negative)
				{
					lXCoeff = 1;
				}
				double lYCoeff = -1;
				if (YSign == IFWSign.Negative)
				{
					lYCoeff = 1;
				}

				x += lXCoeff * lXratio*lTranslation.X;
				y += lYCoeff * lYratio*lTranslation.Y;

				// Only the position changes, so CoerceArea leaves the size untouched.
				Area = new Rect(x, y, Area.Width, Area.Height);
			}
		}

		/// <summary>
		/// Method executed to check if the control can process the gesture,
		/// in this case translation can be done always we return true.
		/// </summary>
		private void CanExecuteTranslateCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Method executed when the zoom command is alerted.
		/// We do the zoom of the area view. It allows our control to be scaled.
		/// Scale needs to be handled when it is executed.
		/// </summary>
		private void ExecuteScaleCommand(object sender, ExecutedRoutedEventArgs e)
		{
			MultitouchGestureEventArgs lMultitouchEventArgs = e.Parameter as MultitouchGestureEventArgs;
			if (lMultitouchEventArgs != null)
			{

				// We build a TrasnformGroup object with the 2D affine transformations of the 
				// multitouch gesture
				TransformGroup lTransformGroup = new TransformGroup();
				TranslateTransform lTranslateTransform = new TranslateTransform();
				lTranslateTransform.X = lMultitouchEventArgs.AffineTransformation2D.fTx;
				lTranslateTransform.Y = lMultitouchEventArgs.AffineTransformation2D.fTy;
				lTransformGroup.Children.Add(lTranslateTransform);

				ScaleTransform lScaleTransform = new ScaleTransform();
				// The scale center arrives in the coordinates of the visual parent. It is moved
				// into this control's space whenever the parent is a UIElement, and otherwise it
				// is used unchanged.
				Point lScaleCenter = new Point(lMultitouchEventArgs.AffineTransformation2D.fScaleCenterX, lMultitouchEventArgs.AffineTransformation2D.fScaleCenterY);

				UIElement lRenderingVisual = VisualTreeHelper.GetParent(this) as UIElement;
				if (lRenderingVisual != null)
				{
					lScaleCenter = lRenderingVisual.TranslatePoint(lScaleCenter, this);
				}

				lScaleTransform.CenterX = lScaleCenter.X;
				lScaleTransform.CenterY = lScaleCenter.Y;
				lScaleTransform.ScaleX = lMultitouchEventArgs.AffineTransformation2D.fScaleX;
				lScaleTransform.ScaleY = lMultitouchEventArgs.AffineTransformation2D.fScaleY;
				lTransformGroup.Children.Add(lScaleTransform);

				// Compute the current area view thanks to this transformation
				Point lAVTopLeft = new Point(0, 0);
				Point lAVBottomRight = new Point(ActualWidth, ActualHeight);

				Point lAVNewTopLeft = lAVTopLeft;
				Point lAVNewBottomRight = lAVBottomRight;

				// Applying the inverse of the gesture to the view's corners gives the part of the
				// current view that should fill it afterwards. Scaling by 2 about (400,200) on an
				// 800x400 view maps (0,0) to (200,100) and (800,400) to (600,300), so the view
				// zooms into its middle. A transform that cannot be inverted, such as a scale of
				// 0, leaves the corners as they are.
				if (lTransformGroup.Inverse != null)
				{
					lAVNewTopLeft = lTransformGroup.Inverse.Transform(lAVTopLeft);
					lAVNewBottomRight = lTransformGroup.Inverse.Transform(lAVBottomRight);
				}

				// Process translation / scale on the global rectangle
				double lXratio = GlobalWidth / m_refPARTContentPresenter.Width;
				double lYratio = GlobalHeight / m_refPARTContentPresenter.Height;

				Point lNewTopLeft = TranslatePoint(lAVNewTopLeft, m_refPARTContentPresenter);
				Point lNewBottomRight = TranslatePoint(lAVNewBottomRight, m_refPARTContentPresenter);

				// Presenter pixels become global units by scaling with global size over presenter
				// size and then offsetting by the global origin.
				lNewTopLeft.X *= lXratio;
				lNewTopLeft.Y *= lYratio;
				lNewTopLeft.X += XMin;
				lNewTopLeft.Y += YMin;
				lNewBottomRight.X *= lXratio;
				lNewBottomRight.Y *= lYratio;
				lNewBottomRight.X += XMin;
				lNewBottomRight.Y += YMin;

				// Both corners usually move together here, so CoerceArea keeps this rectangle's
				// own width and height.
				Area = new Rect(lNewTopLeft, lNewBottomRight);
			}
		}

		/// <summary>
		/// Method executed to check if the control can process the gesture,
		/// in this case scale (zoom) can be done always we return true.
		/// </summary>
		private void CanExecuteScaleCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		#endregion

		#region event handlers

		/// <summary>
		/// AreaView SizeChanged event handler.
		/// </summary>
		private void OnAreaViewSizeChanged(object sender, SizeChangedEventArgs e)
		{
            // This ratio is shared by CoerceArea and MoveTo to keep the displayed area matching
            // the control's shape. The content is then laid out again for the new size.
            m_dAreaSizeRatio = ActualWidth / ActualHeight;
            MoveTo(Area);
		}

		/// <summary>
		/// ContentPresenter SizeChanged event handler.
		/// </summary>
		private void OnContentPresenterSizeChanged(object sender, SizeChangedEventArgs e)
		{
            // Zero sizes occur before the first layout and are skipped, so ZoomLevel keeps its
            // previous value until the presenter has a real size.
            if (!IFWMathHelper.Equal(m_refPARTContentPresenter.ActualWidth, 0) && !IFWMathHelper.Equal(m_refPARTContentPresenter.ActualHeight, 0))
            {
                Size lArea = new Size(GlobalWidth, GlobalHeight);
                Size lContent = new Size(m_refPARTContentPresenter.ActualWidth, m_refPARTContentPresenter.ActualHeight);
                Size lRatio = IFWVisualHelper.ComputeUniformRatio(lContent, lArea);
                // ZoomLevel scales inversely with the ratio's width and in proportion to
                // ZoomFactor.
                double lNewZoomLevel = ZoomFactor * (1 / lRatio.Width);
                SetZoomLevel(lNewZoomLevel);
            }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Bounds the displayed content of the AreaView to the given rectangle.
		/// Computes the renderTransform information of the content.
		/// </summary>
        public void MoveTo(Rect rctBounds)
        {
            // Content is laid out only once the template has supplied the presenter and the bounds
            // have a non-degenerate width and height. Calls made before that, such as from the
            // XMin to YMax callbacks, change nothing. rctBounds is a copy of the Rect struct, so
            // stretching it below never changes Area itself.
            if (m_refPARTContentPresenter != null && !IFWMathHelper.Equal(rctBounds.Height,0,1) && !IFWMathHelper.Equal(rctBounds.Width, 0, 1))
            {
                double lRatioX = rctBounds.Width / ActualWidth;
                double lRatioY = rctBounds.Height / ActualHeight;
                // The side that needs the larger scale wins, and the other side is enlarged to the
                // view's aspect ratio so that the whole requested rectangle stays visible. For a
                // view of 800x400 (ratio 2) and bounds of 1000x1000, lRatioX is 1.25 and lRatioY
                // is 2.5, so the width becomes 1000 * 2 = 2000.
                if (lRatioY < lRatioX)
                {
                    rctBounds.Height = rctBounds.Width / m_dAreaSizeRatio;
                }
                else if (lRatioX < lRatioY)
                {
                    rctBounds.Width = rctBounds.Height * m_dAreaSizeRatio;
                }

                //rectangle new width and height in global coordinates system
                double lGlntSelWidth = GlobalWidth * ActualWidth / rctBounds.Width;
                double lGlntSelHeight = GlobalHeight * ActualHeight / rctBounds.Height;
                //translate x and y
                double lTx = (XMin - rctBounds.X) * lGlntSelWidth / GlobalWidth;
                double lTy = (YMin - rctBounds.Y) * lGlntSelHeight / GlobalHeight;
                ContentPresenter.Width = lGlntSelWidth;
                ContentPresenter.Height = lGlntSelHeight;
                // Canvas.SetTop and Canvas.SetLeft only affect layout when the presenter's parent
                // panel is a Canvas, so the template has to place PART_ContentPresenter inside
                // one.
                Canvas.SetTop(ContentPresenter, lTy);
                Canvas.SetLeft(ContentPresenter, lTx);
                m_bNeedToMove = false;
                m_bNeedToMove = true;
            }
        }

        /// <summary>
		/// Checks if the current area respects the miniums or maximums dimensions defined.
		/// If not animate the area to be inside of the area view according to the miniums and
		/// maximums dimensions defined.
		/// </summary>
		private void CheckArea()
		{
			// Limits are enforced only when Content is a FrameworkElement.
			FrameworkElement lContent = Content as FrameworkElement;
			if (lContent != null)
			{
				bool lRespecteLimits = true;

				double x, y, width, height;
				width = Area.Width;
				height = Area.Height;

				// Size is clamped around the area's center, so an oversized area shrinks toward
				// its middle. Clamping (0,0,100,100) to an AreaMaxWidth of 50 gives an X of 25.
				x = Area.X + width / 2;
				y = Area.Y + height / 2;

				// Height
				if (height > AreaMaxHeight)
				{
					lRespecteLimits = false;
					height = AreaMaxHeight;
				}
				if (width > AreaMaxWidth)
				{
					lRespecteLimits = false;
					width = AreaMaxWidth;
				}
				// Minimums are tested after maximums, so the minimum wins when AreaMinHeight is
				// larger than AreaMaxHeight.
				if (height < AreaMinHeight)
				{
					lRespecteLimits = false;
					height = AreaMinHeight;
				}
				if (width < AreaMinWidth)
				{
					lRespecteLimits = false;
					width = AreaMinWidth;
				}

				x = x - width / 2;
				y = y - height / 2;

				if (x + width > AreaMaxX)
				{
					lRespecteLimits = false;
					x = AreaMaxX - width;
				}
				// The minimum position is tested last, so when the area is wider than AreaMaxX
				// minus AreaMinX, it is aligned to AreaMinX.
				if (x < AreaMinX)
				{
					lRespecteLimits = false;
					x = AreaMinX;
				}
				if (y + height > AreaMaxY)
				{
					lRespecteLimits = false;
					y = AreaMaxY - height;
				}
				if (y < AreaMinY)
				{
					lRespecteLimits = false;
					y = AreaMinY;
				}

				if (!lRespecteLimits)
				{
					m_refResizeStoryboard = new Storyboard();
					// With FillBehavior.Stop, the animated value is dropped when the animation
					// ends and Area falls back to its base value. OnResizeStoryboardCompleted then
					// stores the target rectangle as the real value.
					m_refResizeStoryboard.FillBehavior = FillBehavior.Stop;
					m_refResizeStoryboard.Completed += OnResizeStoryboardCompleted;
					m_refNewArea = new Rect(x, y, width, height);
					RectAnimation rctAreaAnimation = new RectAnimation(Area, m_refNewArea, new Duration(TimeSpan.FromMilliseconds(500)), FillBehavior.Stop);
					// BackEase with EaseOut overshoots slightly past the target before it settles.
					rctAreaAnimation.EasingFunction = new BackEase() { Amplitude = 0.5, EasingMode = EasingMode.EaseOut };
					Storyboard.SetTarget(rctAreaAnimation, this);
					Storyboard.SetTargetProperty(rctAreaAnimation, new PropertyPath(AreaProperty));
					m_refResizeStoryboard.Children.Add(rctAreaAnimation);
					m_refResizeStoryboard.Begin(this, true);
				}
			}
		}

		/// <summary>
		/// ResizeStoryboard completed event handler.
		/// </summary>
		private void OnResizeStoryboardCompleted(object sender, EventArgs e)
		{
			// The storyboard reference is cleared before Area is assigned, so a repeated Completed
			// call does nothing.
			if (m_refResizeStoryboard != null)
			{
				m_refResizeStoryboard.Stop();
				m_refResizeStoryboard.Completed -= OnResizeStoryboardCompleted;
				m_refResizeStoryboard = null;
				// Assigning Area runs OnAreaChanged and MoveTo, so the content rests at the
				// clamped rectangle.
				Area = m_refNewArea;
			}
		}

        #region IDisposable methods

        public void Dispose()
		{
			SizeChanged -= OnAreaViewSizeChanged;
			if (m_refPARTContentPresenter != null)
			{
				m_refPARTContentPresenter.SizeChanged -= OnContentPresenterSizeChanged;
			}
			this.DisposeGeneric(); // recursive
		}

		#endregion

		#endregion

        #region Mouse management

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.LeftButton == MouseButtonState.Pressed && 
                e.ChangedButton == MouseButton.Left && 
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                // Capture keeps mouse moves arriving when the pointer leaves the control. Gaining
                // capture is what starts the gesture, in OnGotMouseCapture.
                e.Device.Capture(this);
            }
            // Mouse-down is always marked handled, even when it is promoted from touch or comes
            // from another button, so it never bubbles past this control.
            e.Handled = true;
        }

        protected override void OnGotMouseCapture(MouseEventArgs e)
        {
            base.OnGotMouseCapture(e);

            // A left-button mouse that was not promoted from touch is fed to the gesture manager
            // as a single touch.
            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                MultitouchGestureManager.ProcessTouchDown(this, e.Device);
            }
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed && IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                MultitouchGestureManager.ProcessTouchMove(this, e.Device);
            }
            e.Handled = true;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.LeftButton == MouseButtonState.Released &&
                e.ChangedButton == MouseButton.Left && 
                IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                // Releasing capture raises OnLostMouseCapture, which ends the gesture and applies
                // the area limits.
                e.Device.Capture(null);
            }
            e.Handled = true;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);

            if (IFWInputHelpers.MouseEventIsNotATouch(e))
            {
                MultitouchGestureManager.ProcessTouchUp(this, e.Device);
            }
            // This runs for every lost capture, including touch-promoted ones, so the limits are
            // also checked when capture is lost without a button release.
            CheckArea();
            e.Handled = true;
        }

        #endregion
    }
}
