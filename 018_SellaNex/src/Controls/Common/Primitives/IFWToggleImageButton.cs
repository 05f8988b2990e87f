using System;
using System.ComponentModel;
using System.Windows;

namespace SellaNex.Controls.Common.Primitives
{
    /// <summary>
    /// Represents a toggle-style button that allows for Surface input and use image.
    /// </summary>
    public class IFWToggleImageButton : IFWToggleButton
    {
        #region Dependency properties

        #region NormalUncheckedImage

        /// <summary>
        /// The <see cref="DependencyProperty"/> for property NormalUncheckedImage. 
        /// </summary>
        public static readonly DependencyProperty NormalUncheckedImageProperty =
            DependencyProperty.Register("NormalUncheckedImage", typeof(Uri), typeof(IFWToggleImageButton),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the NormalUncheckedImage property. This dependency property 
        /// indicates the image to be used for the button in its normal state.
        /// </summary>
        [Category("IFWToggleImageButton Properties")]
        [Description("Gets or sets the NormalUncheckedImage property. This dependency property indicates the image to be used for the button in its normal state.")]
        public Uri NormalUncheckedImage
        {
            get { return (Uri)GetValue(NormalUncheckedImageProperty); }
            set { SetValue(NormalUncheckedImageProperty, value); }
        }

        #endregion

        #region PressedUncheckedImage

        /// <summary>
        /// The <see cref="DependencyProperty"/> for property PressedUncheckedImage. 
        /// </summary>
        public static readonly DependencyProperty PressedUncheckedImageProperty =
            DependencyProperty.Register("PressedUncheckedImage", typeof(Uri), typeof(IFWToggleImageButton),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the PressedUncheckedImage property. This dependency property 
        /// indicates the image to be used for the button in its Pressed state.
        /// </summary>
        [Category("IFWToggleImageButton Properties")]
        [Description("Gets or sets the PressedUncheckedImage property. This dependency property indicates the image to be used for the button in its Pressed state.")]
        public Uri PressedUncheckedImage
        {
            get { return (Uri)GetValue(PressedUncheckedImageProperty); }
            set { SetValue(PressedUncheckedImageProperty, value); }
        }

        #endregion

        #region NormalCheckedImage

        /// <summary>
        /// The <see cref="DependencyProperty"/> for property NormalCheckedImage. 
        /// </summary>
        public static readonly DependencyProperty NormalCheckedImageProperty =
            DependencyProperty.Register("NormalCheckedImage", typeof(Uri), typeof(IFWToggleImageButton),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the NormalCheckedImage property. This dependency property 
        /// indicates the image to be used for the button in its normal state.
        /// </summary>
        [Category("IFWToggleImageButton Properties")]
        [Description("Gets or sets the NormalCheckedImage property. This dependency property indicates the image to be used for the button in its normal state.")]
        public Uri NormalCheckedImage
        {
            get { return (Uri)GetValue(NormalCheckedImageProperty); }
            set { SetValue(NormalCheckedImageProperty, value); }
        }

        #endregion

        #region PressedCheckedImage

        /// <summary>
        /// The <see cref="DependencyProperty"/> for property PressedCheckedImage. 
        /// </summary>
        public static readonly DependencyProperty PressedCheckedImageProperty =
            DependencyProperty.Register("PressedCheckedImage", typeof(Uri), typeof(IFWToggleImageButton),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the PressedCheckedImage property. This dependency property 
        /// indicates the image to be used for the button in its Pressed state.
        /// </summary>
        [Category("IFWToggleImageButton Properties")]
        [Description("Gets or sets the PressedCheckedImage property. This dependency property indicates the image to be used for the button in its Pressed state.")]
        public Uri PressedCheckedImage
        {
            get { return (Uri)GetValue(PressedCheckedImageProperty); }
            set { SetValue(PressedCheckedImageProperty, value); }
        }

        #endregion

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Gives the image button its own default style key, separate from IFWToggleButton's style,
        /// so its theme can use the four images.
        /// </summary>
        static IFWToggleImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWToggleImageButton), new FrameworkPropertyMetadata(typeof(IFWToggleImageButton)));
        }

        /// <summary>
        /// IFWToggleImageButton default constructor.
        /// </summary>
        public IFWToggleImageButton()
            : base()
        {
        }

        #endregion
    }
}
