/*
 * Draws a nine-part frame behind the content: a source picture is cut into four corners, four
 * sides and a center, and OnRender lays them out so the corners keep a fixed size while the sides
 * and center stretch with the control. Setting ImageURI or the Loaded event runs DoImageSlicing.
 * It reads the bitmap from a file or an application resource and takes the cut widths from
 * ImageBorder or from thirds of the picture, storing them in ComputedImageBorder. It writes each
 * piece as a PNG into a per-session temp folder, reusing a file whose hashed name already exists,
 * and the pieces are loaded into the nine BitmapImage properties while m_bImagesReady lets
 * OnRender draw them. When slicing throws, RetrySlicing schedules further attempts on the
 * dispatcher until a retry limit is passed, and in design mode no slicing runs and OnRender draws
 * green cut lines instead.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SellaNex.IO;
using Bitmap = System.Drawing.Bitmap;
using System.IO;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Controls.Containers
{
    /// <summary>
    /// 9 Grid Container which can be configured using pictures
    /// Each corner, side and center can be placed independently.
    /// Also can be configured with a file, which will produce the 9 images using a border
    /// </summary>
    public class IFWNineGridContainer : ContentControl
    {
        #region Containers Controls
        /// <summary>
        /// Template parts looked up in OnApplyTemplate; each stays null when the template has no
        /// element of that name or the element is not an Image.
        /// </summary>
        protected Image m_refCornerTopLeft = null;
        protected Image m_refCornerTopRight = null;
        protected Image m_refCornerBottomLeft = null;
        protected Image m_refCornerBottomRight = null;
        protected Image m_refSideTop = null;
        protected Image m_refSideLeft = null;
        protected Image m_refSideRight = null;
        protected Image m_refSideBottom = null;
        protected Image m_refCenter = null;

        #endregion

        /// <summary>
        /// Per-session temp subfolder for the slice PNGs. The trailing backslash is required
        /// because GetSliceFilePath joins this folder and the file name by plain concatenation.
        /// </summary>
        protected string m_strSliceCreationPath = IFWFileHelper.GetSessionTempDirectory(@"Nine grid") + @"\";
        /// <summary>
        /// Gate for OnRender. DoImageSlicing clears it at its start and sets it only at its end, so
        /// nothing is drawn while pieces are being replaced. A pending retry also does nothing once
        /// it is true.
        /// </summary>
        protected bool m_bImagesReady = false;
        /// <summary>
        /// Counts retry attempts; it is only ever incremented, so the limit in RetrySlicing applies
        /// across the whole life of the instance.
        /// </summary>
        protected int m_nRetryTimes = 0;
        
        #region ImageBorder

        /// <summary>
        /// Optional cut widths in source-bitmap pixels; null means each cut is a third of the
        /// picture. Slicing clamps each side to between 0 and the bitmap size, and design-mode
        /// drawing clamps it to the control size.
        /// </summary>
        public static readonly DependencyProperty ImageBorderProperty = DependencyProperty.Register(
            "ImageBorder",
            typeof(Thickness?),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null, OnImageBorderChanged));

        public Thickness? ImageBorder
        {
            get { return (Thickness?)GetValue(ImageBorderProperty); }
            set { SetValue(ImageBorderProperty, value); }
        }

        private static void OnImageBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var outer = (IFWNineGridContainer)d;
            var oldValue = (Thickness?)e.OldValue;
            var newValue = outer.ImageBorder;
            outer.OnImageBorderChanged(oldValue, newValue);
        }

        /// <summary>
        /// Only requests a redraw. The slices and ComputedImageBorder keep the values of the last
        /// slicing until ImageURI changes or the control loads again; in design mode the redraw
        /// shows the new lines at once because OnRender reads ImageBorder directly there.
        /// </summary>
        protected virtual void OnImageBorderChanged(Thickness? oldValue, Thickness? newValue)
        {
            InvalidateVisual();
        }

        #endregion

        #region ComputedImageBorder

        /// <summary>
        /// Holds the cut widths the last slicing actually used, in bitmap pixels, which OnRender
        /// reuses as device-independent lengths for the fixed rows and columns. Only
        /// SetComputedImageBorder can write it, through this private key.
        /// </summary>
        private static readonly DependencyPropertyKey ComputedImageBorderPropertyKey =
            DependencyProperty.RegisterReadOnly(
                "ComputedImageBorder",
                typeof(Thickness),
                typeof(IFWNineGridContainer),
                new FrameworkPropertyMetadata(new Thickness(), OnComputedImageBorderChanged));


        public static readonly DependencyProperty ComputedImageBorderProperty =
            ComputedImageBorderPropertyKey.DependencyProperty;

        public Thickness ComputedImageBorder
        {
            get { return (Thickness)GetValue(ComputedImageBorderProperty); }
        }

        /// <summary>
        /// Called by DoImageSlicing before its zero-width check, so the value is updated even when
        /// that check then stops the slicing.
        /// </summary>
        protected void SetComputedImageBorder(Thickness value)
        {
            SetValue(ComputedImageBorderPropertyKey, value);
        }

        private static void OnComputedImageBorderChanged(DependencyObject d,
                                                         DependencyPropertyChangedEventArgs e)
        {
            var outer = (IFWNineGridContainer)d;
            var oldValue = (Thickness)e.OldValue;
            var newValue = outer.ComputedImageBorder;
            outer.OnComputedImageBorderChanged(oldValue, newValue);
        }

        /// <summary>
        /// Empty hook for derived classes, called after ComputedImageBorder has changed.
        /// </summary>
        protected virtual void OnComputedImageBorderChanged(Thickness oldComputedImageBorder,
                                                            Thickness newComputedImageBorder)
        {
        }

        #endregion

        #region ImageURI

        /// <summary>
        /// The coercion callback runs before the change callback, so only URIs that CoerceImageURI
        /// accepts reach slicing.
        /// </summary>
        public static readonly DependencyProperty ImageURIProperty = DependencyProperty.Register(
            "ImageURI",
            typeof(Uri),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null, OnImageURIChanged, CoerceImageURI));

        public Uri ImageURI
        {
            get { return (Uri)GetValue(ImageURIProperty); }
            set { SetValue(ImageURIProperty, value); }
        }

        private static void OnImageURIChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var outer = (IFWNineGridContainer)d;
            var oldValue = (Uri)e.OldValue;
            var newValue = outer.ImageURI;
            outer.OnImageURIChanged(oldValue, newValue);
        }

        protected virtual void OnImageURIChanged(Uri oldImageURI, Uri newImageURI)
        {
            // The designer never slices; OnRender shows guide lines there instead.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            try
            {
                DoImageSlicing();
            }
            catch (Exception ex)
            {
                // Clearing the flag keeps OnRender from drawing a half-replaced set of pieces, and
                // lets the retry scheduled below do its work, since a retry returns at once when
                // the flag is true.
                m_bImagesReady = false;
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error slicing image", ex, IFWLogPriority.High);

                RetrySlicing();
            }
        }

        /// <summary>
        /// Accepts a URI only when it names a file or an application resource.
        /// </summary>
        private static object CoerceImageURI(DependencyObject d, object value)
        {
            var outer = (IFWNineGridContainer)d;
            var uValue = (Uri)value;

            if (IFWFileHelper.IsFile(uValue) || IFWFileHelper.IsResource(uValue))
            {
                return uValue;
            }
            // Any other value is replaced by the current one, so the property keeps its previous
            // URI. WPF raises no change callback when the coerced value equals the old value, so
            // no slicing starts either.
            return outer.GetValue(ImageURIProperty);
        }

        #endregion

        #region Corners Properties

        /// <summary>
        /// DoImageSlicing first sets all nine piece properties to null, then fills each from its
        /// slice file. OnRender draws only when all nine are non-null, so one failed piece hides
        /// the whole frame.
        /// </summary>
        public static readonly DependencyProperty CornerTopLeftProperty = DependencyProperty.Register(
            "CornerTopLeft",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty CornerTopRightProperty = DependencyProperty.Register(
            "CornerTopRight",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty CornerBottomLeftProperty = DependencyProperty.Register(
            "CornerBottomLeft",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty CornerBottomRightProperty = DependencyProperty.Register(
            "CornerBottomRight",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public BitmapImage CornerTopLeft
        {
            get { return (BitmapImage)GetValue(CornerTopLeftProperty); }
            set { SetValue(CornerTopLeftProperty, value); }
        }

        public BitmapImage CornerTopRight
        {
            get { return (BitmapImage)GetValue(CornerTopRightProperty); }
            set { SetValue(CornerTopRightProperty, value); }
        }

        public BitmapImage CornerBottomLeft
        {
            get { return (BitmapImage)GetValue(CornerBottomLeftProperty); }
            set { SetValue(CornerBottomLeftProperty, value); }
        }

        public BitmapImage CornerBottomRight
        {
            get { return (BitmapImage)GetValue(CornerBottomRightProperty); }
            set { SetValue(CornerBottomRightProperty, value); }
        }

        #endregion

        #region Sides Properties

        /// <summary>
        /// Top and bottom sides stretch to the width of the middle column; left and right sides
        /// stretch to the height of the middle row.
        /// </summary>
        public static readonly DependencyProperty SideTopProperty = DependencyProperty.Register(
            "SideTop",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty SideLeftProperty = DependencyProperty.Register(
            "SideLeft",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty SideRightProperty = DependencyProperty.Register(
            "SideRight",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public static readonly DependencyProperty SideBottomProperty = DependencyProperty.Register(
            "SideBottom",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public BitmapImage SideTop
        {
            get { return (BitmapImage)GetValue(SideTopProperty); }
            set { SetValue(SideTopProperty, value); }
        }

        public BitmapImage SideLeft
        {
            get { return (BitmapImage)GetValue(SideLeftProperty); }
            set { SetValue(SideLeftProperty, value); }
        }

        public BitmapImage SideRight
        {
            get { return (BitmapImage)GetValue(SideRightProperty); }
            set { SetValue(SideRightProperty, value); }
        }

        public BitmapImage SideBottom
        {
            get { return (BitmapImage)GetValue(SideBottomProperty); }
            set { SetValue(SideBottomProperty, value); }
        }

        #endregion

        #region Center Property

        /// <summary>
        /// The center piece stretches in both directions to fill the middle cell.
        /// </summary>
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(
            "Center",
            typeof(BitmapImage),
            typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null)
            );

        public BitmapImage Center
        {
            get { return (BitmapImage)GetValue(CenterProperty); }
            set { SetValue(CenterProperty, value); }
        }
        #endregion

        #region ServicesLocator property

        /// <summary>
        /// Dependency properties. Indicates the ServicesLocator (viewmodel) of this container
        /// </summary>
        [Description("Gets or sets the ServicesLocator property. This dependency property " + 
            "indicates the ServicesLocator (viewmodel) of this container.")]
        [Category("VisualsCollectionIFWCanvasContainerControl Properties")]
        public IIFWServicesLocator ServicesLocator
        {
            get { return (IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Passed to the logger on slicing errors and to the PNG writer when saving slices.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(IIFWServicesLocator), typeof(IFWNineGridContainer),
            new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Reads the old and new values without acting on them; the locator is fetched from the
        /// property each time it is used.
        /// </summary>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var outer = (IFWNineGridContainer)d;
            // ReSharper disable once UnusedVariable
            var oldValue = (IIFWServicesLocator)e.OldValue;
            // ReSharper disable once UnusedVariable
            var newValue = outer.ServicesLocator;
        }

        #endregion

        /// <summary>
        /// Points the default style key at this type so the theme style for this control, with its
        /// template, is applied.
        /// </summary>
        static IFWNineGridContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWNineGridContainer),
                new FrameworkPropertyMetadata(typeof(IFWNineGridContainer)));
        }

        /// <summary>
        /// Empty BitmapImage placeholders keep the nine properties non-null before the first
        /// slicing runs.
        /// </summary>
        public IFWNineGridContainer()
        {
            CornerTopLeft = new BitmapImage();
            CornerTopRight = new BitmapImage();
            CornerBottomLeft = new BitmapImage();
            CornerBottomRight = new BitmapImage();
            SideLeft = new BitmapImage();
            SideTop = new BitmapImage();
            SideRight = new BitmapImage();
            SideBottom = new BitmapImage();
            Center = new BitmapImage();

            Loaded += OnLoaded;
        }

        /// <summary>
        /// Must call the base first so the template is applied before its parts are looked up by
        /// name.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Get template parts
            m_refCornerTopLeft = Template.FindName("PART_CornerTopLeft", this) as Image;
            m_refCornerTopRight = Template.FindName("PART_CornerTopRight", this) as Image;
            m_refCornerBottomLeft = Template.FindName("PART_CornerBottomLeft", this) as Image;
            m_refCornerBottomRight = Template.FindName("PART_CornerBottomRight", this) as Image;
            m_refSideTop = Template.FindName("PART_SideTop", this) as Image;
            m_refSideLeft = Template.FindName("PART_SideLeft", this) as Image;
            m_refSideRight = Template.FindName("PART_SideRight", this) as Image;
            m_refSideBottom = Template.FindName("PART_SideBottom", this) as Image;
            m_refCenter = Template.FindName("PART_Center", this) as Image;
        }

        /// <summary>
        /// Slices the image once the control is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A URI set before loading is sliced once by its change callback and again here; the
            // second pass finds the PNG files from the first and only reloads them.
            if (DesignerProperties.GetIsInDesignMode(this)) return;

            try
            {
                DoImageSlicing();
            }
            catch (Exception ex)
            {
                m_bImagesReady = false;
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error slicing image", ex, IFWLogPriority.High);

                RetrySlicing();
            }
        }

        /// <summary>
        /// Draws either the design-time cut lines or, once slicing has finished, the nine pieces in
        /// a three-by-three layout sized from ComputedImageBorder.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            int nmbrCornerTopLeftWdth, nmbrCornerTopRightWdth;
            int nmbrCornerTopLeftHght, nmbrCornerBottomRightHght;

            // Design mode skips slicing, so ComputedImageBorder is not filled and the cuts are
            // worked out from ImageBorder and the control size instead.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                var iB = ImageBorder;
                if (iB.HasValue)
                {
                    // Each side is clamped to between 0 and the control size; for example Left =
                    // 500 on a control 300 wide gives a line at 300.
                    nmbrCornerTopLeftWdth = (int)Math.Min(Math.Max(ImageBorder.Value.Left, 0), ActualWidth);
                    nmbrCornerTopRightWdth = (int)Math.Min(Math.Max(ImageBorder.Value.Right, 0), ActualWidth);
                    nmbrCornerTopLeftHght = (int)Math.Min(Math.Max(ImageBorder.Value.Top, 0), ActualHeight);
                    nmbrCornerBottomRightHght = (int)Math.Min(Math.Max(ImageBorder.Value.Bottom, 0), ActualHeight);
                }
                else
                {
                    // Without ImageBorder the cuts fall at thirds: a control 300 by 90 gets
                    // vertical lines at 100 and 200 and horizontal lines at 30 and 60.
                    nmbrCornerTopLeftWdth = (int)(ActualWidth) / 3;
                    nmbrCornerTopRightWdth = (int)(ActualWidth) / 3;
                    nmbrCornerTopLeftHght = (int)(ActualHeight) / 3;
                    nmbrCornerBottomRightHght = (int)(ActualHeight) / 3;
                }

                // A zero cut, such as thirds of a control smaller than 3 units, draws nothing.
                if (nmbrCornerTopLeftWdth == 0 || nmbrCornerTopRightWdth == 0 || nmbrCornerTopLeftHght == 0 || nmbrCornerBottomRightHght == 0)
                {
                    return;
                }

                var pen = new Pen(Brushes.LawnGreen, 2);
                // Horizontal lines at the top and bottom cuts, then vertical lines at the left and
                // right cuts, each across the full control.
                drawingContext.DrawLine(pen, new Point(0, nmbrCornerTopLeftHght), new Point(ActualWidth, nmbrCornerTopLeftHght));
                drawingContext.DrawLine(pen, new Point(0, ActualHeight - nmbrCornerBottomRightHght), new Point(ActualWidth, ActualHeight - nmbrCornerBottomRightHght));
                drawingContext.DrawLine(pen, new Point(nmbrCornerTopLeftWdth, 0), new Point(nmbrCornerTopLeftWdth, ActualHeight));
                drawingContext.DrawLine(pen, new Point(ActualWidth - nmbrCornerTopRightWdth, 0), new Point(ActualWidth - nmbrCornerTopRightWdth, ActualHeight));

                return;
            }

            // Until slicing has finished the control draws only what the base draws.
            if (m_bImagesReady)
            {
                // Column edges are 0, left cut, width minus right cut, and width; row edges follow
                // the same pattern. For a width of 200 and cuts of 30 and 30 the columns are 0 to
                // 30, 30 to 170 and 170 to 200.
                double nmbrXSectionPoint1 = 0;
                double nmbrXSectionPoint2 = ComputedImageBorder.Left;
                double nmbrXSectionPoint3 = ActualWidth - ComputedImageBorder.Right;
                double nmbrXSectionPoint4 = ActualWidth;
                double nmbrYSectionPoint1 = 0;
                double nmbrYSectionPoint2 = ComputedImageBorder.Top;
                double nmbrYSectionPoint3 = ActualHeight - ComputedImageBorder.Bottom;
                double nmbrYSectionPoint4 = ActualHeight;

                // Each size is floored at 0. When the control is narrower than both cuts together,
                // say 50 wide with cuts of 30 and 30, the middle column gets width 0 and the right
                // column starts at 20, over the left one.
                var dCornerTopLeftWidth = nmbrXSectionPoint2 - nmbrXSectionPoint1;
                if (dCornerTopLeftWidth < 0) dCornerTopLeftWidth = 0;
                var dSideTopWidth = nmbrXSectionPoint3 - nmbrXSectionPoint2;
                if (dSideTopWidth < 0) dSideTopWidth = 0;
                var dCornerTopRightWidth = nmbrXSectionPoint4 - nmbrXSectionPoint3;
                if (dCornerTopRightWidth < 0) dCornerTopRightWidth = 0;
                var dCornerTopLeftHeight = nmbrYSectionPoint2 - nmbrYSectionPoint1;
                if (dCornerTopLeftHeight < 0) dCornerTopLeftHeight = 0;
                var dSideRightHeight = nmbrYSectionPoint3 - nmbrYSectionPoint2;
                if (dSideRightHeight < 0) dSideRightHeight = 0;
                var dCornerBottomLeftHeight = nmbrYSectionPoint4 - nmbrYSectionPoint3;
                if (dCornerBottomLeftHeight < 0) dCornerBottomLeftHeight = 0;

                // Slicing sets a property only after its PNG was saved or found, so this check
                // stops a partial frame from being drawn.
                if (CornerTopLeft != null && SideTop != null && CornerTopRight != null &&
                    SideLeft != null && Center != null && SideRight != null &&
                    CornerBottomLeft != null && SideBottom != null && CornerBottomRight != null)
                {
                    // Guidelines at the inner cut edges snap them to device pixels, so
                    // neighbouring pieces meet without a blurred or gapped seam.
                    var set = new GuidelineSet();

                    set.GuidelinesX.Add(nmbrXSectionPoint2);
                    set.GuidelinesX.Add(nmbrXSectionPoint3);

                    set.GuidelinesY.Add(nmbrYSectionPoint2);
                    set.GuidelinesY.Add(nmbrYSectionPoint3);

                    drawingContext.PushGuidelineSet(set);

                    // Top row: corners at the fixed top height, the side stretched to the middle
                    // column width. The middle and bottom rows follow the same column layout.
                    drawingContext.DrawImage(CornerTopLeft, new Rect(nmbrXSectionPoint1, nmbrYSectionPoint1, dCornerTopLeftWidth, dCornerTopLeftHeight));
                    drawingContext.DrawImage(SideTop, new Rect(nmbrXSectionPoint2, nmbrYSectionPoint1, dSideTopWidth, dCornerTopLeftHeight));
                    drawingContext.DrawImage(CornerTopRight, new Rect(nmbrXSectionPoint3, nmbrYSectionPoint1, dCornerTopRightWidth, dCornerTopLeftHeight));

                    drawingContext.DrawImage(SideLeft, new Rect(nmbrXSectionPoint1, nmbrYSectionPoint2, dCornerTopLeftWidth, dSideRightHeight));
                    drawingContext.DrawImage(Center, new Rect(nmbrXSectionPoint2, nmbrYSectionPoint2, dSideTopWidth, dSideRightHeight));
                    drawingContext.DrawImage(SideRight, new Rect(nmbrXSectionPoint3, nmbrYSectionPoint2, dCornerTopRightWidth, dSideRightHeight));

                    drawingContext.DrawImage(CornerBottomLeft, new Rect(nmbrXSectionPoint1, nmbrYSectionPoint3, dCornerTopLeftWidth, dCornerBottomLeftHeight));
                    drawingContext.DrawImage(SideBottom, new Rect(nmbrXSectionPoint2, nmbrYSectionPoint3, dSideTopWidth, dCornerBottomLeftHeight));
                    drawingContext.DrawImage(CornerBottomRight, new Rect(nmbrXSectionPoint3, nmbrYSectionPoint3, dCornerTopRightWidth, dCornerBottomLeftHeight));

                    // Removes the guideline set pushed above; pushes and pops on a DrawingContext
                    // must pair up.
                    drawingContext.Pop();
                }
            }
        }

        /// <summary>
        /// Must run on the UI thread because it sets dependency properties; both callers and the
        /// retry path call it there.
        /// </summary>
        protected virtual void DoImageSlicing()
        {
            // Cancels any retry still pending for this instance, so a new slicing request replaces
            // an earlier failed one.
            IFWNamedTask.CancelNamedTask("DoImageSlicing_" + GetHashCode());
            m_bImagesReady = false;

            // With no URI the flag stays false and the redraw removes the old frame.
            if (ImageURI == null)
            {
                InvalidateVisual();
                return;
            }

            // Nulling the pieces first means OnRender draws nothing if slicing throws or stops
            // partway.
            CornerTopLeft = null;
            CornerTopRight = null;
            CornerBottomLeft = null;
            CornerBottomRight = null;
            SideLeft = null;
            SideTop = null;
            SideRight = null;
            SideBottom = null;
            Center = null;

            System.Windows.Resources.StreamResourceInfo streamResource = null;
            Bitmap bitmapOriginal = null;

            // A file is opened by its original path string; a resource is read through the
            // application resource stream, and a missing resource leaves the bitmap null.
            if (IFWFileHelper.IsFile(ImageURI))
            {
                bitmapOriginal = new Bitmap(ImageURI.OriginalString);
            }
            else if (IFWFileHelper.IsResource(ImageURI))
            {
                streamResource = Application.GetResourceStream(ImageURI);
                if (streamResource != null)
                {
                    bitmapOriginal = new Bitmap(streamResource.Stream);
                }
            }

            // When no bitmap could be loaded the pieces stay null; the flag is still set below,
            // but OnRender's null check draws nothing.
            if (bitmapOriginal != null)
            {
                // Cache key: the absolute path without extension plus the file's last write time
                // in ticks, or 0 for a resource. Editing a file therefore produces new slice
                // names, while a resource always maps to the same names.
                var filePath = IFWFileHelper.GetAbsolutePath(ImageURI);
                var imgNmeNoExtension = Path.ChangeExtension(filePath, null) + "|" + (IFWFileHelper.IsFile(ImageURI) ? File.GetLastWriteTimeUtc(filePath).Ticks : 0);
                var iLeftWdth = 0;
                var iRightWdth = 0;
                int iTopHght, iBottomHght, iCornerBottomLeftHght, iCornerBottomRightHght;

                var iB = ImageBorder;
                if (iB.HasValue)
                {
                    // Each side is clamped on its own to between 0 and the bitmap size, so two
                    // sides together can still exceed the picture.
                    iLeftWdth = (int)Math.Min(Math.Max(ImageBorder.Value.Left, 0), bitmapOriginal.Width);
                    iRightWdth = (int)Math.Min(Math.Max(ImageBorder.Value.Right, 0), bitmapOriginal.Width);
                    iTopHght = (int)Math.Min(Math.Max(ImageBorder.Value.Top, 0), bitmapOriginal.Height);
                    iBottomHght = (int)Math.Min(Math.Max(ImageBorder.Value.Bottom, 0), bitmapOriginal.Height);
                }
                else
                {
                    // Integer thirds: a 90 by 60 bitmap gives left and right cuts of 30 and top
                    // and bottom cuts of 20.
                    iLeftWdth = (bitmapOriginal.Width) / 3;
                    iRightWdth = (bitmapOriginal.Width) / 3;
                    iTopHght = (bitmapOriginal.Height) / 3;
                    iBottomHght = (bitmapOriginal.Height) / 3;
                }

                // Stored even if the check below then stops, so the property always reflects the
                // last computed cuts.
                SetComputedImageBorder(new Thickness(iLeftWdth, iTopHght, iRightWdth, iBottomHght));

                // Any zero cut or an empty bitmap ends slicing here with the flag still false, so
                // nothing is drawn.
                if (iLeftWdth == 0 || iRightWdth == 0 || iTopHght == 0 || iBottomHght == 0 || bitmapOriginal.Width == 0 || bitmapOriginal.Height == 0)
                {
                    return;
                }

                //First Image: TopLeft
                var filePath1 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iTopHght + "x" + iLeftWdth, "_CornerTopLeft.png");
                // Corner size strings put the height first. An existing slice file is loaded
                // without cropping; otherwise the piece is cropped and saved, and a failed save
                // leaves the property null.
                if (!File.Exists(filePath1))
                {
                    if (CropImage(0, 0, iLeftWdth, iTopHght, bitmapOriginal, filePath1) != null)
                        CornerTopLeft = new BitmapImage(new Uri(filePath1, UriKind.Absolute));
                }
                else
                    CornerTopLeft = new BitmapImage(new Uri(filePath1, UriKind.Absolute));

                //Second Image: TopRight
                var filePath2 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iTopHght + "x" + iRightWdth, "_CornerTopRight.png");
                if (!File.Exists(filePath2))
                {
                    // Right-hand pieces start at the bitmap width minus the right cut; for a
                    // 90-wide bitmap with a right cut of 30 that is x = 30 + 30 = 60.
                    if (CropImage(bitmapOriginal.Width - iRightWdth, 0, iRightWdth, iTopHght, bitmapOriginal, filePath2) != null)
                        CornerTopRight = new BitmapImage(new Uri(filePath2, UriKind.Absolute));
                }
                else
                    CornerTopRight = new BitmapImage(new Uri(filePath2, UriKind.Absolute));

                //Third Image: BottomLeft
                var filePath3 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iBottomHght + "x" + iLeftWdth, "_CornerBottomLeft.png");
                if (!File.Exists(filePath3))
                {
                    // Bottom pieces start at the bitmap height minus the bottom cut.
                    if (CropImage(0, bitmapOriginal.Height - iBottomHght, iLeftWdth, iBottomHght, bitmapOriginal, filePath3) != null)
                        CornerBottomLeft = new BitmapImage(new Uri(filePath3, UriKind.Absolute));
                }
                else
                    CornerBottomLeft = new BitmapImage(new Uri(filePath3, UriKind.Absolute));

                //Fourth Image: BottomRight
                var filePath4 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iBottomHght + "x" + iRightWdth, "_CornerBottomRight.png");
                if (!File.Exists(filePath4))
                {
                    if (CropImage(bitmapOriginal.Width - iRightWdth, bitmapOriginal.Height - iBottomHght, iRightWdth, iBottomHght, bitmapOriginal, filePath4) != null)
                        CornerBottomRight = new BitmapImage(new Uri(filePath4, UriKind.Absolute));
                }
                else
                    CornerBottomRight = new BitmapImage(new Uri(filePath4, UriKind.Absolute));

                //Fifth Image: SideLeft
                var iSideLeftWdth = iLeftWdth;
                // Middle height is at least 1 pixel so the crop rectangle is never empty: a
                // 60-high bitmap with top and bottom cuts of 30 gives max(0, 1) = 1.
                var iSideLeftHght = Math.Max(bitmapOriginal.Height - iTopHght - iBottomHght, 1);

                var filePath5 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iSideLeftWdth + "x" + iSideLeftHght, "_SideLeft.png");
                if (!File.Exists(filePath5))
                {
                    if (CropImage(0, iTopHght, iSideLeftWdth, iSideLeftHght, bitmapOriginal, filePath5) != null)
                        SideLeft = new BitmapImage(new Uri(filePath5, UriKind.Absolute));
                }
                else
                    SideLeft = new BitmapImage(new Uri(filePath5, UriKind.Absolute));

                //Sixth Image: SideTop
                var iSideTopWdth = Math.Max(bitmapOriginal.Width - iRightWdth - iLeftWdth, 1);
                var iSideTopHght = iTopHght;

                var filePath6 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iSideTopWdth + "x" + iSideTopHght, "_SideTop.png");
                // Middle width is at least 1 for the same reason: a 90-wide bitmap with cuts of 50
                // and 50 gives max(-10, 1) = 1, cropped from x = 50.
                if (!File.Exists(filePath6))
                {
                    if (CropImage(iLeftWdth, 0, iSideTopWdth, iSideTopHght, bitmapOriginal, filePath6) != null)
                        SideTop = new BitmapImage(new Uri(filePath6, UriKind.Absolute));
                }
                else
                    SideTop = new BitmapImage(new Uri(filePath6, UriKind.Absolute));

                // Seventh image : SideRigth
                var iSideRightWdth = iRightWdth;
                var iSideRightHght = Math.Max(bitmapOriginal.Height - iTopHght - iBottomHght, 1);

                var filePath7 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iSideRightWdth + "x" + iSideRightHght, "_SideRight.png");
                // Same width and height as the left side, taken from the right edge.
                if (!File.Exists(filePath7))
                {
                    if (CropImage(bitmapOriginal.Width - iRightWdth, iTopHght, iSideRightWdth, iSideRightHght, bitmapOriginal, filePath7) != null)
                        SideRight = new BitmapImage(new Uri(filePath7, UriKind.Absolute));
                }
                else
                    SideRight = new BitmapImage(new Uri(filePath7, UriKind.Absolute));

                // Eight image : SideBottom
                var iSideBottomWdth = Math.Max(bitmapOriginal.Width - iRightWdth - iLeftWdth, 1);
                var iSideBottomHght = iBottomHght;

                var filePath8 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iSideBottomWdth + "x" + iSideBottomHght, "_SideBottom.png");
                // Same width as the top side, taken from the bottom edge.
                if (!File.Exists(filePath8))
                {
                    if (CropImage(iLeftWdth, bitmapOriginal.Height - iBottomHght, iSideBottomWdth, iSideBottomHght, bitmapOriginal, filePath8) != null)
                        SideBottom = new BitmapImage(new Uri(filePath8, UriKind.Absolute));
                }
                else
                    SideBottom = new BitmapImage(new Uri(filePath8, UriKind.Absolute));

                //Ninth Image: Center
                var iCenterWdth = Math.Max(bitmapOriginal.Width - iRightWdth - iLeftWdth, 1);
                // The center uses both clamped middle sizes; thirds of a 90 by 60 bitmap give a 30
                // by 20 center cropped from (30, 20).
                var iCenterHght = Math.Max(bitmapOriginal.Height - iTopHght - iBottomHght, 1);

                var filePath9 = GetSliceFilePath(m_strSliceCreationPath, imgNmeNoExtension, iCenterWdth + "x" + iCenterHght, "_Center.png");
                if (!File.Exists(filePath9))
                {
                    if (CropImage(iLeftWdth, iTopHght, iCenterWdth, iCenterHght, bitmapOriginal, filePath9) != null)
                        Center = new BitmapImage(new Uri(filePath9, UriKind.Absolute));
                }
                else
                    Center = new BitmapImage(new Uri(filePath9, UriKind.Absolute));

                // Each piece is then read from its own PNG file, so the source bitmap and any
                // resource stream can be released.
                bitmapOriginal.Dispose();
                bitmapOriginal = null;
                if (streamResource != null)
                {
                    streamResource.Stream.Close();
                    streamResource.Stream.Dispose();
                }
            }

            // Set only after all nine properties were assigned; the redraw then shows the new
            // frame.
            m_bImagesReady = true;
            InvalidateVisual();
        }

        /// <summary>
        /// Schedules one more slicing attempt after a delay, or logs and gives up once the limit is
        /// passed.
        /// </summary>
        protected void RetrySlicing()
        {
            // The counter is raised inside each attempt, so after a first failure the attempts run
            // with counts 1 to 4, and a failure at count 4 ends the chain here.
            if (m_nRetryTimes > 3)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error slicing image and retry " + m_nRetryTimes + " times", IFWLogPriority.High);
                return;
            }

            // Keyed by this instance's hash code, the same key DoImageSlicing cancels, so a fresh
            // slicing removes a pending retry. BeginInvoke at Background priority moves the
            // attempt onto this control's dispatcher because it changes dependency properties.
            IFWNamedTask.AddNamedTask("DoImageSlicing_" + GetHashCode(), 2000, () => Dispatcher.BeginInvoke(new Action(
                () =>
                    {
                        // A later slicing may already have succeeded, for example after a new
                        // ImageURI, and then this retry does nothing.
                        if (m_bImagesReady) return;
                        m_nRetryTimes++;
                        try
                        {
                            DoImageSlicing();
                        }
                        catch (Exception ex)
                        {
                            m_bImagesReady = false;
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error slicing image", ex, IFWLogPriority.High);

                            // A failing retry schedules the next one, so the chain continues until
                            // the counter check stops it.
                            RetrySlicing();
                        }
                    }),
                System.Windows.Threading.DispatcherPriority.Background));
        }

        /// <summary>
        /// Returns the cropped bitmap only when its PNG was written; on a failed save it returns
        /// null and the caller leaves the piece unset.
        /// </summary>
        protected Bitmap CropImage(int iStartX, int iStartY, int iWidth, int iHeight, Bitmap bmpImage, string slicePath)
        {
            // Copies the given rectangle in the source pixel format. A rectangle outside the
            // bitmap makes Clone throw, and the exception travels up to the catch that logs and
            // retries.
            var bmpCrop = bmpImage.Clone(new System.Drawing.Rectangle(iStartX, iStartY, iWidth, iHeight),
                                         bmpImage.PixelFormat);
            // 100 is passed to SavePng as the quality argument; its boolean result decides whether
            // the crop is returned.
            return IFWFileHelper.SavePng(ServicesLocator, slicePath, bmpCrop, 100) ? bmpCrop : null;
        }

        /// <summary>
        /// Builds the cache path for one piece from the store folder, the image key, the piece size
        /// and a suffix naming the piece.
        /// </summary>
        protected virtual string GetSliceFilePath(string strStoreAbsolutePath, string strNameWithoutExtension, string strSize, string strSuffix)
        {
            // Creating the folder here means a deleted temp folder is recreated before the next
            // piece is written.
            if (!Directory.Exists(strStoreAbsolutePath))
            {
                Directory.CreateDirectory(strStoreAbsolutePath);
            }

            // The cache name hashes the working directory, the image path without extension (with
            // a file's last write time) and the piece size. Two pictures with the same path, write
            // time and sizes map to the same slice file, and an existing file is reused without
            // cropping again.
            var hash = IFWHashHelper.GetHash(Environment.CurrentDirectory + strNameWithoutExtension + strSize);

            // The folder and name are joined with no separator, so strStoreAbsolutePath must
            // already end with a backslash. The suffix keeps pieces of equal size, such as two
            // corners, in separate files.
            return strStoreAbsolutePath + hash + strSuffix;
        }
    }
}
