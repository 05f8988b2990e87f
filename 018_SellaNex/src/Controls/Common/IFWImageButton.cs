using System;
using System.Windows;

namespace SellaNex.Controls.Common
{
    /// <summary>
    /// Represents the IFWImageButton control, it is an IFWButton that allow displaying a picture through
    /// a NormalImage and a PressedImage (corresponding respectively to the Normal and Pressed IFWButton states).
    /// </summary>
    public class IFWImageButton : IFWButton
    {
        #region NormalImage

        /// <summary>
        /// NormalImage DependencyProperty
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register(
                                                                            "NormalImage", typeof(Uri), typeof(IFWImageButton),
                                                                            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the NormalImage property. This dependency property 
        /// indicates the image to be used for the button in its normal state.
        /// </summary>
        [System.ComponentModel.Category("IFWImageButton Properties"),
         System.ComponentModel.Description("Gets or sets the NormalImage property. This dependency property indicates the image to be used for the button in its normal state.")]
        public Uri NormalImage
        {
            get { return (Uri)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        #endregion NormalImage

        #region PressedImage

        /// <summary>
        /// The PressedImage DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register(
                                                                            "PressedImage", typeof(Uri), typeof(IFWImageButton),
                                                                            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the PressedImage property. This dependency property 
        /// indicates the image to be used for the button in its Pressed state.
        /// </summary>
        [System.ComponentModel.Description("Gets or sets the PressedImage property. This dependency property indicates the image to be used for the button in its Pressed state."),
        System.ComponentModel.Category("IFWImageButton Properties")]
        public Uri PressedImage
        {
            get { return (Uri)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        #endregion PressedImage

        #region ImageRotationAngle

        /// <summary>
        /// ImageRotationAngle DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ImageRotationAngleProperty = DependencyProperty.Register(
                                                                                "ImageRotationAngle", typeof(double), typeof(IFWImageButton),
                                                                                new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// ImageRotationAngle property
        /// </summary>
        public double ImageRotationAngle
        {
            get { return (double)GetValue(ImageRotationAngleProperty); }
            set { SetValue(ImageRotationAngleProperty, value); }
        }
        #endregion ImageRotationAngle

        #region VerticalMirrorImage

        /// <summary>
        /// VerticalMirrorImage DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty VerticalMirrorImageProperty = DependencyProperty.Register(
                                                                                "VerticalMirrorImage", typeof(bool), typeof(IFWImageButton),
                                                                                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// VerticalMirrorImage property
        /// </summary>
        public bool VerticalMirrorImage
        {
            get { return (bool)GetValue(VerticalMirrorImageProperty); }
            set { SetValue(VerticalMirrorImageProperty, value); }
        }
        #endregion VerticalMirrorImage

        #region HorizontalMirrorImage

        /// <summary>
        /// HorizontalMirrorImage DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty HorizontalMirrorImageProperty = DependencyProperty.Register(
                                                                                "HorizontalMirrorImage", typeof(bool), typeof(IFWImageButton),
                                                                                new FrameworkPropertyMetadata(false));

        /// <summary>
        /// HorizontalMirrorImage property
        /// </summary>
        public bool HorizontalMirrorImage
        {
            get { return (bool)GetValue(HorizontalMirrorImageProperty); }
            set { SetValue(HorizontalMirrorImageProperty, value); }
        }
        #endregion HorizontalMirrorImage

        #region constructors

        /// <summary>
        /// Static Constructor
        /// </summary>
        static IFWImageButton()
        {
            Type owner = typeof(IFWImageButton);
            // This lets themes define a separate style for the image button rather than reusing
            // the IFWButton style.
            DefaultStyleKeyProperty.OverrideMetadata(owner, new FrameworkPropertyMetadata(owner));
        }

        #endregion constructors
    }
}
