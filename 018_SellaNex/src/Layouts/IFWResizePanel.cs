using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using SellaNex.Maths;

namespace SellaNex.Layouts
{
    /// <summary>
    /// IFWResizePanel is a user control that allow for the resizing of all its hosted elements.
    /// This is very useful when using devices with high screen resolution to prevent problems
    /// about small elements or hard to read text.
    /// </summary>
    public class IFWResizePanel : Panel
    {
        #region Constructor
        /// <summary>Constructor of the IFWResizePanel</summary>
        public IFWResizePanel()
        { }
        #endregion

        #region Virtual Size and Position Properties
        #region ContentWidth property

        /// <summary>Represent the width of the layout. That virtual layout virtual width is then scale down to the real one.</summary>
        public static readonly DependencyProperty ContentWidthProperty = DependencyProperty.Register("ContentWidth", typeof(double), typeof(IFWResizePanel),
                                                                                                      new FrameworkPropertyMetadata(1000.0d,
                                                                                                                                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                                                                                    FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                                                                                    FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Virtual width of the content of the IFWResizePanel. Inner items's position
        /// are relative to this virtual size.
        /// </summary>
        [Description("Virtual width of the content of the IFWResizePanel. Inner items's position are relative to this virtual size.")]
        [Category("Layout")]
        public double ContentWidth
        {
            get { return (double)GetValue(ContentWidthProperty); }
            set { SetValue(ContentWidthProperty, value); }
        }
        #endregion

        #region ContentHeight property

        /// <summary>Represents the virtual height of the layout. The virtual height is then scale down to the real one.</summary>
        public static readonly DependencyProperty ContentHeightProperty = DependencyProperty.Register("ContentHeight", typeof(double), typeof(IFWResizePanel),
                                                                                                       new FrameworkPropertyMetadata(1000.0d,
                                                                                                                                     FrameworkPropertyMetadataOptions.AffectsMeasure |
                                                                                                                                     FrameworkPropertyMetadataOptions.AffectsArrange |
                                                                                                                                     FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Virtual height of the content of the IFWResizePanel. Inner items's position
        /// are relative to this virtual size.
        /// </summary>
        [Category("Layout")]
        [Description("Virtual height of the content of the IFWResizePanel. Inner items's position are relative to this virtual size.")]
        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }
        #endregion

        #region Top property

        /// <summary>Represents the Top position of the element in the virtual canvas referential.</summary>
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(IFWResizePanel),
                                                                                                    new FrameworkPropertyMetadata(0.0d,
                                                                                                                                  FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                                                                                                                  FrameworkPropertyMetadataOptions.AffectsParentArrange));
        /// <summary>
        /// Gets or sets the attached IFWResizePanel.Top property of an object, defining the child Top position in the
        /// virtual canvas referential.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        [Category("Layout")]
        [DisplayName("Top")]
        [Description(@"Gets or sets the attached IFWResizePanel.Top property of an object, defining the " +
                     @"child Top position in the virtual canvas referential.")]
        public static double GetTop(DependencyObject obj)
        {
            return (double)obj.GetValue(TopProperty);
        }

        /// <summary>
        /// Sets the attached IFWResizePanel.Top property of an object, defining the child Top position in the
        /// virtual canvas referential.
        /// </summary>
        /// <param name="obj">The dependency object to set.</param>
        /// <param name="value">The value to set on the object.</param>
        public static void SetTop(DependencyObject obj, double value)
        {
            obj.SetValue(TopProperty, value);
        }
        #endregion

        #region Bottom property

        /// <summary>Represents the Bottom position of the element in the virtual canvas referential.</summary>
        public static readonly DependencyProperty BottomProperty = DependencyProperty.RegisterAttached("Bottom", typeof(double), typeof(IFWResizePanel),
                                                                                                       new FrameworkPropertyMetadata(100.0d,
                                                                                                                                     FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                                                                                                                     FrameworkPropertyMetadataOptions.AffectsParentArrange));
        /// <summary>
        /// Gets or sets the attached IFWResizePanel.Bottom property of an object, defining
        /// the child Bottom position in the virtual canvas referential.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        [Category("Layout")]
        [DisplayName("Bottom")]
        [Description(@"Gets or sets the attached IFWResizePanel.Bottom property of an object, defining the " +
                     @"child Bottom position in the virtual canvas referential.")]
        public static double GetBottom(DependencyObject obj)
        {
            return (double)obj.GetValue(BottomProperty);
        }

        /// <summary>
        /// Sets the attached IFWResizePanel.Bottom property of an object,
        /// defining the child Bottom position in the virtual canvas referential.
        /// </summary>
        /// <param name="obj">The dependency object to set.</param>
        /// <param name="value">The value to set on the object.</param>
        public static void SetBottom(DependencyObject obj, double value)
        {
            obj.SetValue(BottomProperty, value);
        }
        #endregion

        #region Left property

        /// <summary>Represents the Left position of the element in the virtual canvas referential.</summary>
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(IFWResizePanel),
                                                                                                     new FrameworkPropertyMetadata(0.0d,
                                                                                                                FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                                                                                                FrameworkPropertyMetadataOptions.AffectsParentArrange));
        /// <summary>
        /// Gets or sets the attached IFWResizePanel.Left property of an object, defining
        /// the child Left position in the virtual canvas referential.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        [Category("Layout")]
        [DisplayName("Left")]
        [Description(@"Gets or sets the attached IFWResizePanel.Left property of an object, defining the " +
                     @"child Bottom position in the virtual canvas referential.")]
        public static double GetLeft(DependencyObject obj)
        {
            return (double)obj.GetValue(LeftProperty);
        }

        /// <summary>
        /// Sets the attached IFWResizePanel.Left property of an object, defining the
        /// child Left position in the virtual canvas referential.
        /// </summary>
        /// <param name="obj">The dependency object to set.</param>
        /// <param name="value">The value to set on the object.</param>
        public static void SetLeft(DependencyObject obj, double value)
        {
            obj.SetValue(LeftProperty, value);
        }
        #endregion

        #region Right property

        /// <summary>Represents the Right position of the element in the virtual canvas referential.</summary>
        public static readonly DependencyProperty RightProperty = DependencyProperty.RegisterAttached("Right", typeof(double), typeof(IFWResizePanel),
                                                                                                      new FrameworkPropertyMetadata(100.0d,
                                                                                                                FrameworkPropertyMetadataOptions.AffectsParentMeasure |
                                                                                                                FrameworkPropertyMetadataOptions.AffectsParentArrange));
        /// <summary>
        /// Gets or sets the attached IFWResizePanel.Right property of an object, defining
        /// the child Right position in the virtual canvas referential.
        /// </summary>
        [AttachedPropertyBrowsableForType(typeof(DependencyObject))]
        [DisplayName("Right")]
        [Category("Layout")]
        [Description(@"Gets or sets the attached IFWResizePanel.Right property of an object, defining the " +
                     @"child Bottom position in the virtual canvas referential.")]
        public static double GetRight(DependencyObject obj)
        {
            return (double)obj.GetValue(RightProperty);
        }

        /// <summary>
        /// Sets the attached IFWResizePanel.Right property of an object, defining the child
        /// Right position in the virtual canvas referential.
        /// </summary>
        /// <param name="obj">The dependency object to set.</param>
        /// <param name="value">The value to set on the object.</param>
        public static void SetRight(DependencyObject obj, double value)
        {
            obj.SetValue(RightProperty, value);
        }

        #endregion
        #endregion

        #region Overriden Methods
        /// <summary>Retrieve the required Children Panel sizes.</summary>
        /// <param name="constraint">The available size that the parent element can give to the child
        /// elements.</param>
        /// <returns>The size that is required for the Panel.</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The scale defaults to 1 along an axis whose constraint is not a valid number or
            // whose virtual size is not positive.
            double dScaleWidth = 1;
            double dScaleHeight = 1;
            double dMinScale = 1;

            if (IFWMathHelper.IsValidNumeric(constraint.Width) && ContentWidth > 0)
            {
                dScaleWidth = constraint.Width / ContentWidth;
            }
            if (IFWMathHelper.IsValidNumeric(constraint.Height) && ContentHeight > 0)
            {
                dScaleHeight = constraint.Height / ContentHeight;
            }
            // A single uniform scale, the smaller of the two axes, keeps the aspect ratio of the
            // virtual area, so content fits without distortion.
            dMinScale = Math.Min(dScaleWidth, dScaleHeight);

            // Determines the desired size of Panel.
            foreach (UIElement element in InternalChildren)
            {
                if (element != null)
                {
                    double dWidth = 0;
                    double dHeight = 0;
                    double dLeft = GetLeft(element);
                    double dTop = GetTop(element);
                    double dRight = GetRight(element);
                    double dBottom = GetBottom(element);

                    if (IFWMathHelper.IsValidNumeric(dLeft) && IFWMathHelper.IsValidNumeric(dTop) &&
                        IFWMathHelper.IsValidNumeric(dRight) && IFWMathHelper.IsValidNumeric(dBottom))
                    {
                        // Size comes from the distance between the two edges regardless of which
                        // one is larger. When any edge is invalid the size is zero.
                        dWidth = Math.Abs(dRight - dLeft);
                        dHeight = Math.Abs(dBottom - dTop);
                    }

                    double dChildWidth = dWidth * dMinScale;
                    double dChildHeight = dHeight * dMinScale;

                    FrameworkElement uiChildElement = element as FrameworkElement;
                    
                    if (uiChildElement != null)
                    {
                        // An explicit Width or Height overrides the scaled virtual size, capped by
                        // the constraint and left unscaled.
                        if (IFWMathHelper.IsValidNumeric(uiChildElement.Width))
                        {
                            dChildWidth = Math.Min(uiChildElement.Width, constraint.Width);
                        }
                        if (IFWMathHelper.IsValidNumeric(uiChildElement.Height))
                        {
                            dChildHeight = Math.Min(uiChildElement.Height, constraint.Height);
                        }
                    }
                    
                    element.Measure(new Size(dChildWidth, dChildHeight));
                }
            }

            // Invalid or negative virtual sizes count as 0, so the reported size is never negative
            // or NaN.
            double dContentWidth = ContentWidth;
            double dContentHeight = ContentHeight;

            //Prevents IFWResizePanel to have a negative size.
            if (!IFWMathHelper.IsValidNumeric(ContentWidth) || ContentWidth < 0)
            {
                dContentWidth = 0;
            }
            if (!IFWMathHelper.IsValidNumeric(ContentHeight) || ContentHeight < 0)
            {
                dContentHeight = 0;
            }

            // The desired size is the virtual area at the uniform scale. Example: a 1000×1000 area
            // in an 800×600 constraint gives a scale of 0.6 and a size of 600×600.
            Size desiredSize = new Size(dContentWidth * dMinScale, dContentHeight * dMinScale);

            if (!IFWMathHelper.IsValidNumeric(desiredSize.Width))
            {
                desiredSize.Width = 0;
            }

            if (!IFWMathHelper.IsValidNumeric(desiredSize.Height))
            {
                desiredSize.Height = 0;
            }

            return desiredSize;
        }

        /// <summary>Update the display by positioning and sizing the Children elements.</summary>
        /// <param name="arrangeSize">The final area within the parent that IFWResizePanel should use to
        /// arrange itself and its children.</param>
        /// <returns>The actual size that is used after the element is arranged in layout.</returns>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double dScaleWidth = 1;
            double dScaleHeight = 1;
            double dMinScale = 1;

            //Prevent from infinite loop when there is nothing to display
            if (arrangeSize.Width < 1 || arrangeSize.Height < 1)
            {
                // Arrange all elements with a minimal size
                foreach (UIElement element in InternalChildren)
                {
                    // Each child still gets an Arrange call, with an empty rectangle, so none
                    // keeps a stale layout when the panel is under 1 unit wide or high.
                    Rect? rcChild = new Rect();
                    if (rcChild != null)
                        element.Arrange((Rect)rcChild);
                }
            }
            else
            {
                // The infinity check mirrors the measure pass, so both passes use the same uniform
                // scale.
                if (!double.IsInfinity(arrangeSize.Width) && ContentWidth > 0)
                {
                    dScaleWidth = arrangeSize.Width / ContentWidth;
                }
                if (!double.IsInfinity(arrangeSize.Height) && ContentHeight > 0)
                {
                    dScaleHeight = arrangeSize.Height / ContentHeight;
                }
                dMinScale = Math.Min(dScaleWidth, dScaleHeight);

                // arrange elements
                foreach (UIElement element in InternalChildren)
                {
                    Rect? rcChild = GetRelativeBounds(element, arrangeSize, dMinScale);
                    // Children whose edges are not all valid numbers get no Arrange call here.
                    if (rcChild != null)
                        element.Arrange((Rect)rcChild);
                }
            }
            return arrangeSize; // Returns the final Arranged size
        }

        #region OnRender

        /// <summary>Inherited from UIElement. Call to the inherited Visual.RenderedChildren draw field.</summary>
        /// <param name="dc">The DrawingContext object to draw at.</param>
        protected override void OnRender(DrawingContext dc)
        {
            double dScaleWidth = 1;
            double dScaleHeight = 1;
            double dMinScale = 1;
            // The background covers only the scaled virtual area, not the whole panel, so bands
            // left over along one axis stay transparent.
            dScaleWidth = ActualWidth / ContentWidth;
            dScaleHeight = ActualHeight / ContentHeight;
            dMinScale = Math.Min(dScaleWidth, dScaleHeight);

            dc.DrawRectangle(
                Background,
                null,
                new Rect(0,
                    0,
                    dMinScale * ContentWidth,
                    dMinScale * ContentHeight));
        }

        /// <summary>Retrieve the Geometry of the clipping area used when clipping Children, within the parent Panel.</summary>
        /// <param name="ls">The size of the layout slot.</param>
        /// <returns>Null</returns>
        protected override Geometry GetLayoutClip(Size ls)
        {
            // A null clip means children are never clipped to the layout slot.
            return null;
        }
        #endregion

        #endregion

        #region Methods
        /// <summary>Translate the point from screen in the IFWResizePanel's referential.</summary>
        /// <param name="ptScreenPosition">The point to translate</param>
        /// <returns>Returns the point translated in the IFWResize's referential.</returns>
        public Point ScreenToPanel(Point ptScreenPosition)
        {
            // The point is taken relative to the application's main window, and that window must
            // contain this panel.
            GeneralTransform gt = System.Windows.Application.Current.MainWindow.TransformToDescendant(this);
            Point ptPos = gt.Transform(ptScreenPosition);

            // The point is rescaled by the same uniform scale that the layout uses on both axes.
            double dMinScale = Math.Min(ActualWidth / ContentWidth, ActualHeight / ContentHeight);
            return new Point(ptPos.X / dMinScale, ptPos.Y / dMinScale);
        }

        /// <summary>Calculate the relative position and size of the element as seen on the panel.</summary>
        /// <param name="element">Element for which the position and size must be calculated.</param>
        /// <returns>The actual position and size of the element in the panel</returns>
        public Rect GetRelativeBounds(UIElement element)
        {
            // Elements that are not children of this panel get an empty rectangle.
            if (Children.Contains(element))
            {
                double dScaleWidth = ActualWidth / ContentWidth;
                double dScaleHeight = ActualHeight / ContentHeight;
                double dMinScale = Math.Min(dScaleWidth, dScaleHeight);

                Rect? rcChild = GetRelativeBounds(element, new Size(ActualWidth, ActualHeight), dMinScale);
                if (rcChild != null)
                    return (Rect)rcChild;
            }
            return new Rect();
        }

        /// <summary>Calculate the element's rectangle accordingly to a scale factor, as describe by the user.</summary>
        /// <param name="element">Element for which the position and size must be calculated</param>
        /// <param name="arrangeSize">Size of the available area</param>
        /// <param name="dScale">Scale factor</param>
        /// <returns>Returns The actual position and size of the element in the panel</returns>
        protected virtual Rect? GetRelativeBounds(UIElement element, Size arrangeSize, double dScale)
        {
            double dLeft = 0;
            double dTop = 0;
            double dWidth = 0;
            double dHeight = 0;

            double dRawLeft = GetLeft(element);
            double dRawTop = GetTop(element);
            double dRawRight = GetRight(element);
            double dRawBottom = GetBottom(element);
            if (IFWMathHelper.IsValidNumeric(dRawLeft) && IFWMathHelper.IsValidNumeric(dRawTop) &&
                IFWMathHelper.IsValidNumeric(dRawRight) && IFWMathHelper.IsValidNumeric(dRawBottom))
            {
                // Min and Abs accept edges given in either order; e.g. Left 100 and Right 20 give
                // x = 20 and width = 80 before scaling.
                dLeft = Math.Min(dRawLeft, dRawRight);
                dTop = Math.Min(dRawTop, dRawBottom);
                dWidth = Math.Abs(dRawRight - dRawLeft);
                dHeight = Math.Abs(dRawBottom - dRawTop);
                double x = dLeft * dScale;
                double y = dTop * dScale;
                double dChildWidth = dWidth * dScale;
                double dChildHeight = dHeight * dScale;

                // Set the Element dimensions
                FrameworkElement element2 = element as FrameworkElement;
                if (element2 != null)
                {
                    if (IFWMathHelper.IsValidNumeric(element2.Width))
                    {
                        // With an explicit size the raw Left or Top is used, even when it is
                        // greater than Right or Bottom. The size is then kept within the remaining
                        // arrange space and never goes below 0.
                        x = dRawLeft * dScale;
                        dChildWidth = Math.Min(element2.Width, arrangeSize.Width - x);
                        dChildWidth = Math.Max(dChildWidth, 0);
                    }
                    if (IFWMathHelper.IsValidNumeric(element2.Height))
                    {
                        y = dRawTop * dScale;
                        dChildHeight = Math.Min(element2.Height, arrangeSize.Height - y);
                        dChildHeight = Math.Max(dChildHeight, 0);
                    }
                }

                return new Rect(x, y, dChildWidth, dChildHeight);
            }
            // A null result tells the caller to skip arranging this element.
            return null;
        }
        #endregion
    }
}
