/*
 * Cuts one bitmap into nine pieces (four corners, four sides and a center), saves each piece as a
 * PNG in a temp folder, and exposes the pieces as BitmapImage dependency properties that the
 * control's template can show. Slicing runs in DoImageSlicing whenever ImageURI takes a new value
 * and whenever the control raises Loaded, but never in the designer. DoImageSlicing loads the
 * source from a file or an application resource and works out the border sizes from ImageBorder,
 * or from thirds of the image when it is null. It publishes those sizes through
 * ComputedImageBorder, then for each piece asks GetSliceFilePath for a cache path and either
 * reuses an existing PNG there or makes one with CropImage. Slice files stay on disk between
 * calls, so the same image with the same border sizes resolves to files that already exist.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using SellaNex.Helpers;
using SellaNex.IO;
using SellaNex.ServicesLocator.Interfaces.Logger;
using Image = System.Windows.Controls.Image;

namespace SellaNex.Controls.Common
{
        /// <summary>
        /// A WPF control that allows us to resize an image without stretching its corners
        /// </summary>
    public class IFWNineGrid : Control
    {
        /// <summary>
        /// Folder that holds every slice PNG this instance writes, computed once when the instance
        /// is built. The trailing backslash matters because GetSliceFilePath joins this folder and
        /// the file name with plain concatenation and adds no separator.
        /// </summary>
        protected String m_strSliceCreationPath = IFWFileHelper.GetSessionTempDirectory("Nine grid") + "\\";


        #region Replacable template parts

        /// <summary>
        /// Filled by OnApplyTemplate from the PART_ names; the "as" cast leaves a field null when
        /// the template has no element of that name or the element is not an Image.
        /// </summary>
        protected Image m_refCornerTopLeft;
        protected Image m_refCornerTopRight;
        protected Image m_refCornerBottomLeft;
        protected Image m_refCornerBottomRight;

        protected Image m_refSideTop;
        protected Image m_refSideLeft;
        protected Image m_refSideRight;
        protected Image m_refSideBottom;

        protected Image m_refCenter;

        #endregion


        #region DependencyProperties

        /// <summary>
        /// Determines if the nine-grid should automatically calculate the size of the borders/corners and when they begin and end
        /// </summary>
        public static readonly DependencyProperty
            ImageBorderProperty = DependencyProperty.Register("ImageBorder",
                typeof(Thickness?), typeof(IFWNineGrid),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnImageBorderChanged)));

        /// <summary>
        /// Null means DoImageSlicing uses a third of the image on every side. Each side is clamped
        /// on its own to the range from zero to the image's width or height, then truncated to
        /// whole pixels.
        /// </summary>
        public Thickness? ImageBorder
        {
            get { return (Thickness?)GetValue(ImageBorderProperty); }
            set { SetValue(ImageBorderProperty, value); }
        }

        /// <summary>
        /// Static change callback that forwards to the instance hook. The new value is read back
        /// from the property, so a subclass hook sees the value now in effect.
        /// </summary>
        private static void OnImageBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWNineGrid target = (IFWNineGrid)d;
            Thickness? oldImageBorder = (Thickness?)e.OldValue;
            Thickness? newImageBorder = target.ImageBorder;
            target.OnImageBorderChanged(oldImageBorder, newImageBorder);
        }

        /// <summary>
        /// The base hook does nothing, so a new border only shows in the slices the next time
        /// DoImageSlicing runs (a new ImageURI or a Loaded event) unless a subclass overrides this
        /// hook.
        /// </summary>
        protected virtual void OnImageBorderChanged(Thickness? oldValue, Thickness? newValue)
        {
        }


        /// <summary>
        /// The key is private, so only this class and its subclasses (through
        /// SetComputedImageBorder) can write the value, while anyone can read or bind to it.
        /// </summary>
        private static readonly DependencyPropertyKey
            ComputedImageBorderPropertyKey = DependencyProperty.RegisterReadOnly("ComputedImageBorder",
                typeof(Thickness), typeof(IFWNineGrid),
                new FrameworkPropertyMetadata(new Thickness(), new PropertyChangedCallback(OnComputedImageBorderChanged)));

        public static readonly DependencyProperty
            ComputedImageBorderProperty = ComputedImageBorderPropertyKey.DependencyProperty;


        /// <summary>
        /// Holds the whole-pixel border sizes DoImageSlicing actually used, defaulting to a zero
        /// Thickness. It is set before the zero-size check, so it is updated even when slicing
        /// stops early.
        /// </summary>
        public Thickness ComputedImageBorder
        {
            get { return (Thickness)GetValue(ComputedImageBorderProperty); }
        }

        /// <summary>
        /// Writes through the private key; setting the public property identifier directly would
        /// fail because the property is registered read-only.
        /// </summary>
        protected void SetComputedImageBorder(Thickness value)
        {
            SetValue(ComputedImageBorderPropertyKey, value);
        }

        /// <summary>
        /// Same forwarding pattern as the ImageBorder callback, for subclasses that react to the
        /// applied border.
        /// </summary>
        private static void OnComputedImageBorderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWNineGrid target = (IFWNineGrid)d;
            Thickness oldComputedImageBorder = (Thickness)e.OldValue;
            Thickness newComputedImageBorder = target.ComputedImageBorder;
            target.OnComputedImageBorderChanged(oldComputedImageBorder, newComputedImageBorder);
        }

        protected virtual void OnComputedImageBorderChanged(Thickness oldComputedImageBorder, Thickness newComputedImageBorder)
        {
        }


        /// <summary>
        /// The Uri describing the location of the image to use.
        /// </summary>
        public static readonly DependencyProperty
            ImageURIProperty = DependencyProperty.Register("ImageURI",
                typeof(Uri), typeof(IFWNineGrid),
                new FrameworkPropertyMetadata(null,
                        new PropertyChangedCallback(OnImageURIChanged),
                        new CoerceValueCallback(CoerceImageURI)));

        /// <summary>
        /// Coerced on every set, so reading it back may return the previous URI rather than the one
        /// just assigned.
        /// </summary>
        public Uri ImageURI
        {
            get { return (Uri)GetValue(ImageURIProperty); }
            set { SetValue(ImageURIProperty, value); }
        }

        private static void OnImageURIChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWNineGrid target = (IFWNineGrid)d;
            Uri oldImageURI = (Uri)e.OldValue;
            Uri newImageURI = target.ImageURI;
            target.OnImageURIChanged(oldImageURI, newImageURI);
        }

        /// <summary>
        /// Every accepted change re-slices. A URI set in markup before the control loads is sliced
        /// here and again in OnLoaded; the second pass finds the PNGs already on disk and only
        /// reloads them.
        /// </summary>
        protected virtual void OnImageURIChanged(Uri oldImageURI, Uri newImageURI)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
                DoImageSlicing();
        }

        /// <summary>
        /// Accepts only URIs that IFWFileHelper classifies as a file or a resource; any other URI
        /// is replaced by the current value. Because the coerced value then equals the old one, WPF
        /// raises no change callback, and the existing slices are kept.
        /// </summary>
        private static object CoerceImageURI(DependencyObject d, object value)
        {
            IFWNineGrid target = (IFWNineGrid)d;

            Uri newImageURI = (Uri)value;

            if (IFWFileHelper.IsFile(newImageURI) ||
                    IFWFileHelper.IsResource(newImageURI))
            {
                return newImageURI;
            }
            else
            {
                return target.GetValue(IFWNineGrid.ImageURIProperty);
            }
        }

        /// <summary>
        /// The nine slice properties have no change callbacks; only DoImageSlicing fills them,
        /// first setting all of them to null and then setting each to an image loaded from its PNG.
        /// </summary>
        public static readonly DependencyProperty
            CornerTopLeftProperty = DependencyProperty.Register("CornerTopLeft",
                typeof(BitmapImage), typeof(IFWNineGrid),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CornerTopRightProperty = DependencyProperty.Register("CornerTopRight", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CornerBottomLeftProperty = DependencyProperty.Register("CornerBottomLeft", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CornerBottomRightProperty = DependencyProperty.Register("CornerBottomRight", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SideTopProperty = DependencyProperty.Register("SideTop", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SideLeftProperty = DependencyProperty.Register("SideLeft", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SideRightProperty = DependencyProperty.Register("SideRight", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty SideBottomProperty = DependencyProperty.Register("SideBottom", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CenterProperty = DependencyProperty.Register("Center", typeof(BitmapImage), typeof(IFWNineGrid), new FrameworkPropertyMetadata(null));

        public BitmapImage CornerTopLeft { get { return (BitmapImage)GetValue(CornerTopLeftProperty); } set { SetValue(CornerTopLeftProperty, value); } }
        public BitmapImage CornerTopRight { get { return (BitmapImage)GetValue(CornerTopRightProperty); } set { SetValue(CornerTopRightProperty, value); } }
        public BitmapImage CornerBottomLeft { get { return (BitmapImage)GetValue(CornerBottomLeftProperty); } set { SetValue(CornerBottomLeftProperty, value); } }
        public BitmapImage CornerBottomRight { get { return (BitmapImage)GetValue(CornerBottomRightProperty); } set { SetValue(CornerBottomRightProperty, value); } }
        public BitmapImage SideTop { get { return (BitmapImage)GetValue(SideTopProperty); } set { SetValue(SideTopProperty, value); } }
        public BitmapImage SideLeft { get { return (BitmapImage)GetValue(SideLeftProperty); } set { SetValue(SideLeftProperty, value); } }
        public BitmapImage SideRight { get { return (BitmapImage)GetValue(SideRightProperty); } set { SetValue(SideRightProperty, value); } }
        public BitmapImage SideBottom { get { return (BitmapImage)GetValue(SideBottomProperty); } set { SetValue(SideBottomProperty, value); } }
        public BitmapImage Center { get { return (BitmapImage)GetValue(CenterProperty); } set { SetValue(CenterProperty, value); } }

        #endregion


        #region Constructor

        /// <summary>
        /// Points the default style key at this type so the theme style for IFWNineGrid supplies
        /// the template that contains the PART_ images.
        /// </summary>
        static IFWNineGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWNineGrid), new FrameworkPropertyMetadata(typeof(IFWNineGrid)));
        }

        /// <summary>
        /// Each slice starts as an empty BitmapImage rather than null, and stays that way until the
        /// first slicing pass sets all nine to null and then refills them.
        /// </summary>
        public IFWNineGrid()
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

        #endregion


        #region Event Handler

        /// <summary>
        /// Looks up the nine named template parts each time a template is applied, replacing any
        /// references from an earlier template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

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
        /// WPF can raise Loaded more than once, for example when the control is removed from the
        /// visual tree and added again, and each time the slicing pass runs again against the
        /// cached files.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                DoImageSlicing();
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Slices an image in 9 in order to create a nine-grid
        /// </summary>
        protected virtual void DoImageSlicing()
        {
            // A null URI returns before the reset below, so slices from an earlier image stay
            // visible.
            if (ImageURI == null)
                return;

            // Declared outside the try block so the finally block can release whatever was opened,
            // even after an exception or an early return.
            StreamResourceInfo sourceInfo = null;
            Bitmap imgTile = null;

            try
            {
                // Resetting the slices in case the ImageURI hasn't changed whereas the borders have
                CornerTopLeft = null;
                CornerTopRight = null;
                CornerBottomLeft = null;
                CornerBottomRight = null;
                SideLeft = null;
                SideTop = null;
                SideRight = null;
                SideBottom = null;
                Center = null;

                // A URI that is neither a file nor a resource, or a resource stream that comes
                // back null, leaves imgTile null. The method then ends with all nine slices still
                // null from the reset above.
                if (IFWFileHelper.IsFile(ImageURI))
                    imgTile = new Bitmap(ImageURI.OriginalString);
                else if (IFWFileHelper.IsResource(ImageURI))
                {
                    // The stream is kept open until the finally block because a GDI+ Bitmap built
                    // from a stream needs that stream for the bitmap's whole lifetime, and the
                    // bitmap is cropped nine times below.
                    sourceInfo = Application.GetResourceStream(ImageURI);
                    if (sourceInfo != null)
                        imgTile = new Bitmap(sourceInfo.Stream);
                }

                if (imgTile != null)
                {
                    // The slice key comes from the absolute path of the URI and, for a file, its
                    // last write time, so different or modified images get their own cached slices.
                    String strImageAbsolutePath = IFWFileHelper.GetAbsolutePath(ImageURI);
                    // For a resource the middle part is always 0, so the key depends only on the
                    // resolved path. For a file, saving a new version changes the tick count and
                    // therefore every slice path.
                    String strImageNameWithoutExtension = strImageAbsolutePath + "|" + (IFWFileHelper.IsFile(ImageURI) ? File.GetLastWriteTimeUtc(strImageAbsolutePath).Ticks : 0) + "|";

                    int iLeftBorderWidth = 0;
                    int iRightBorderWidth = 0;
                    int iTopBorderHeight = 0;
                    int iBottomBorderHeight = 0;

                    // Get the ImageBorder DependencyData, limited to the size of the image
                    if (ImageBorder.HasValue)
                    {
                        // Example: with a 200 px wide image, Left = -5 gives 0, Left = 12.9 gives
                        // 12, and Left = 250 gives 200. Each side is clamped separately, so left
                        // plus right can still add up to more than the width.
                        iLeftBorderWidth = (int)Math.Min(Math.Max(ImageBorder.Value.Left, 0), imgTile.Width);
                        iRightBorderWidth = (int)Math.Min(Math.Max(ImageBorder.Value.Right, 0), imgTile.Width);
                        iTopBorderHeight = (int)Math.Min(Math.Max(ImageBorder.Value.Top, 0), imgTile.Height);
                        iBottomBorderHeight = (int)Math.Min(Math.Max(ImageBorder.Value.Bottom, 0), imgTile.Height);
                    }
                    else // If there's no ImageBorder, set the size of the corners to 1/3 of the image size
                    {
                        // Integer division, so a 100x50 image gets 33 px left and right and 16 px
                        // top and bottom, which leaves a 34x18 center. An image narrower or
                        // shorter than 3 px gets a zero border and stops at the check below.
                        iLeftBorderWidth = imgTile.Width / 3;
                        iRightBorderWidth = imgTile.Width / 3;
                        iTopBorderHeight = imgTile.Height / 3;
                        iBottomBorderHeight = imgTile.Height / 3;
                    }

                    // Set the ComputedImageBorder
                    SetComputedImageBorder(new Thickness(iLeftBorderWidth, iTopBorderHeight, iRightBorderWidth, iBottomBorderHeight));

                    // Any zero border, including one side of an explicit ImageBorder set to 0,
                    // stops the pass with all nine pieces still null. ComputedImageBorder has
                    // already been updated to the zero values by this point.
                    if ((iLeftBorderWidth == 0) || (iRightBorderWidth == 0) || (iTopBorderHeight == 0) || (iBottomBorderHeight == 0) || (imgTile.Width == 0) || (imgTile.Height == 0))
                        return;

                    String strTileAbsolutePath = null;

                    // CornerTopLeft
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iTopBorderHeight + "x" + iLeftBorderWidth, "_CornerTopLeft.png");
                    // An existing file at this path is reused without checking it against the
                    // source image. Only a new path, write time or size produces a fresh crop. Corners
                    // key their size as "height x width" (top 20, left 30 gives "20x30"), while
                    // sides and center use "width x height".
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        // The piece is assigned only when CropImage reports a successful save;
                        // otherwise the property stays null from the reset. The new BitmapImage
                        // reads the PNG that was just written to disk.
                        if (CropImage(
                            0, // Start at X
                            0, // And Y
                            iLeftBorderWidth,
                            iTopBorderHeight,
                            imgTile, strTileAbsolutePath) != null)
                            CornerTopLeft = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        CornerTopLeft = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // CornerTopRight
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iTopBorderHeight + "x" + iRightBorderWidth, "_CornerTopRight.png");
                    // The right corner starts at width minus the right border, so a 100 px image
                    // with a 33 px border is cropped from x = 67.
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            imgTile.Width - iRightBorderWidth, // Start at X
                            0, // And Y
                            iRightBorderWidth,
                            iTopBorderHeight,
                            imgTile, strTileAbsolutePath) != null)
                            CornerTopRight = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        CornerTopRight = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // CornerBottomLeft
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iBottomBorderHeight + "x" + iLeftBorderWidth, "_CornerBottomLeft.png");
                    // The bottom corner starts at height minus the bottom border, so a 50 px image
                    // with a 16 px border is cropped from y = 34.
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            0, // Start at X
                            imgTile.Height - iBottomBorderHeight, // And Y
                            iLeftBorderWidth,
                            iBottomBorderHeight,
                            imgTile, strTileAbsolutePath) != null)
                            CornerBottomLeft = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        CornerBottomLeft = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // CornerBottomRight
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iBottomBorderHeight + "x" + iRightBorderWidth, "_CornerBottomRight.png");
                    // Uses both offsets from the two corners above, so with the same numbers the
                    // crop starts at (67, 34) and is 33x16.
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            imgTile.Width - iRightBorderWidth, // Start at X
                            imgTile.Height - iBottomBorderHeight, // And Y
                            iRightBorderWidth,
                            iBottomBorderHeight,
                            imgTile, strTileAbsolutePath) != null)
                            CornerBottomRight = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        CornerBottomRight = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // SideLeft
                    int iSliceWidth = iLeftBorderWidth;
                    // The left side spans the band between the top and bottom borders: 50 - 16 -
                    // 16 = 18 rows. When the borders cover the whole height, the floor of 1 keeps
                    // the crop size and the size part of the key positive.
                    int iSliceHeight = Math.Max(imgTile.Height - iTopBorderHeight - iBottomBorderHeight, 1);
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iSliceWidth + "x" + iSliceHeight, "_SideLeft.png");
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            0,
                            iTopBorderHeight,
                            iSliceWidth,
                            iSliceHeight,
                            imgTile, strTileAbsolutePath) != null)
                            SideLeft = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        SideLeft = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // SideTop
                    iSliceHeight = iTopBorderHeight;
                    // The top side fills the gap between the two corners: 100 - 33 - 33 = 34 px
                    // wide, starting at x = 33, with the same floor of 1 px.
                    iSliceWidth = Math.Max(imgTile.Width - iRightBorderWidth - iLeftBorderWidth, 1);
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iSliceWidth + "x" + iSliceHeight, "_SideTop.png");
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            iLeftBorderWidth,
                            0,
                            iSliceWidth,
                            iSliceHeight,
                            imgTile, strTileAbsolutePath) != null)
                            SideTop = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        SideTop = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // SideRight
                    iSliceWidth = iRightBorderWidth;
                    // Same vertical band as the left side, cropped from the right edge at x =
                    // width minus the right border.
                    iSliceHeight = Math.Max(imgTile.Height - iTopBorderHeight - iBottomBorderHeight, 1);
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iSliceWidth + "x" + iSliceHeight, "_SideRight.png");
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            imgTile.Width - iSliceWidth,
                            iTopBorderHeight,
                            iSliceWidth,
                            iSliceHeight,
                            imgTile, strTileAbsolutePath) != null)
                            SideRight = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        SideRight = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // SideBottom
                    iSliceHeight = iBottomBorderHeight;
                    // Same horizontal span as the top side, cropped from y = height minus the
                    // bottom border.
                    iSliceWidth = Math.Max(imgTile.Width - iLeftBorderWidth - iRightBorderWidth, 1);
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iSliceWidth + "x" + iSliceHeight, "_SideBottom.png");
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            iLeftBorderWidth,
                            imgTile.Height - iSliceHeight,
                            iSliceWidth,
                            iSliceHeight,
                            imgTile, strTileAbsolutePath) != null)
                            SideBottom = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        SideBottom = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));

                    // Center
                    iSliceWidth = Math.Max(imgTile.Width - iLeftBorderWidth - iRightBorderWidth, 1);
                    // The center is whatever the four borders leave, so in the 100x50 example it
                    // is the 34x18 block at (33, 16), with each dimension at least 1 px.
                    iSliceHeight = Math.Max(imgTile.Height - iTopBorderHeight - iBottomBorderHeight, 1);
                    strTileAbsolutePath = GetSliceFilePath(m_strSliceCreationPath, strImageNameWithoutExtension, iSliceWidth + "x" + iSliceHeight, "_Center.png");
                    if (!File.Exists(strTileAbsolutePath))
                    {
                        if (CropImage(
                            iLeftBorderWidth,
                            iTopBorderHeight,
                            iSliceWidth,
                            iSliceHeight,
                            imgTile, strTileAbsolutePath) != null)
                            Center = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                    }
                    else
                        Center = new BitmapImage(new Uri(strTileAbsolutePath, UriKind.Absolute));
                }
            }
            catch (Exception ex)
            {
                // Any failure in loading, cropping or saving is logged and swallowed. Pieces
                // assigned before the failure keep their new images and the rest stay null.
                IFWLoggerHelper.WriteErrorEntry(null, "Error slicing Nine Grid", ex, IFWLogPriority.High);
            }
            finally
            {
                // The stream is closed only after every crop, because the bitmap decoded from it
                // is used up to the end of the try block.
                if (sourceInfo != null)
                {
                    sourceInfo.Stream.Close();
                    sourceInfo.Stream.Dispose();
                }
                if (imgTile != null)
                {
                    // Disposing the source bitmap releases its GDI+ handle. A file source may stay
                    // locked by GDI+ until this point.
                    imgTile.Dispose();
                }
            }
        }

        /// <summary>
        /// Crops the image and saves the slice at the specified path.
        /// X and Y are the coordinates of the top left corner of the zone to keep
        /// Width and Height are the size of this zone
        /// </summary>
        protected Bitmap CropImage(int iStartX, int iStartY, int iWidth, int iHeight, Bitmap bmpImage, String slicePath)
        {
            // Copies the rectangle into a new bitmap with the source's pixel format. A rectangle
            // that reaches outside the source makes Clone throw, which the catch block in
            // DoImageSlicing absorbs.
            Bitmap bmpSlice = bmpImage.Clone(new Rectangle(iStartX, iStartY, iWidth, iHeight), bmpImage.PixelFormat);

            // Returns the slice only when IFWFileHelper reports a successful save; a null return
            // tells DoImageSlicing not to load the path. The returned bitmap is not disposed here.
            if (IFWFileHelper.SavePng(null, slicePath, bmpSlice, 100L))
            {
                return bmpSlice;
            }

            return null;
        }

        /// <summary>
        /// Gets the path of a sliced png from its name without extension, its size and its suffix.
        /// The path of the directory in which the slices are stored can also be specified.
        /// This function returns the path of an SlicedPNG and creates the store directory if it is missing.
        /// </summary>
        protected virtual String GetSliceFilePath(String strStoreAbsolutePath, String strNameWithoutExtension, String strSize, String strSuffix)
        {
            // Checked on every call, so a temp folder deleted between slicing passes is created
            // again before the next PNG is written.
            if (!Directory.Exists(strStoreAbsolutePath))
                Directory.CreateDirectory(strStoreAbsolutePath);

            // The cache key is built from the current directory, the image key and the size
            // string. DoImageSlicing passes the absolute image path and, for a file, its last write
            // time as the key, so different or modified images resolve to different slice files,
            // and the suffix separates the nine pieces.
            String strHash = IFWHashHelper.GetHash(Environment.CurrentDirectory + strNameWithoutExtension + strSize);

            // Plain concatenation: the folder must end with a separator, and the nine pieces of
            // one image share a hash and differ only by suffix, for example the hash followed by
            // "_Center.png".
            return strStoreAbsolutePath + strHash + strSuffix;
        }

        #endregion
    }
}
