/*
 * Adds five dependency properties to a radio button: three image URIs, text decorations and text
 * wrapping. Each image URI follows one pattern: a static change callback casts the sender and
 * forwards the old and new values to a protected virtual hook. Those hooks are empty here, so a
 * change only updates the stored value until a subclass overrides the hook. TextDecorations and
 * TextWrapping have no callback at all. The static constructor points the control at its own
 * default style.
 */
using System;
using System.Windows;
using SellaNex.Controls.Common;

namespace SellaNex.Styles.Strato.Controls
{
    /// <summary>
    /// Represents a control that combines the view and behavior of a button control and a checkbox control.
    /// </summary>
    public class IFWStratoRadioButton : IFWRadioButton
    {
        #region NormalBulletImage

        /// <summary>
        /// Defaults to null. WPF calls the change callback only when the effective value actually
        /// changes, so setting the same URI twice raises nothing.
        /// </summary>
        public static readonly DependencyProperty NormalBulletImageProperty =
            DependencyProperty.Register("NormalBulletImage", typeof(Uri), typeof(IFWStratoRadioButton),
            new FrameworkPropertyMetadata(
                null,
                new PropertyChangedCallback(OnNormalBulletImageChanged)));

        /// <description>Gets or sets a value.</description>
        public Uri NormalBulletImage
        {
            get { return (Uri)GetValue(NormalBulletImageProperty); }
            set { SetValue(NormalBulletImageProperty, value); }
        }

        /// <summary>
        /// The cast holds because the property is registered with this class as owner. Reading the
        /// getter returns the current effective value, which is the same as e.NewValue.
        /// </summary>
        private static void OnNormalBulletImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoRadioButton source = (IFWStratoRadioButton)d;
            Uri oldNormalBulletImage = (Uri)e.OldValue;
            Uri newNormalBulletImage = source.NormalBulletImage;
            source.OnNormalBulletImageChanged(oldNormalBulletImage, newNormalBulletImage);
        }

        /// <summary>
        /// Empty hook for subclasses. An override should not assume either argument is non-null,
        /// since the default is null and a caller may clear the value.
        /// </summary>
        protected virtual void OnNormalBulletImageChanged(Uri oldNormalBulletImage, Uri newNormalBulletImage)
        {
        }
        #endregion

        #region PressedBulletImage

        /// <summary>
        /// Same pattern as NormalBulletImage: a null default, with changes forwarded to
        /// OnPressedBulletImageChanged.
        /// </summary>
        public static readonly DependencyProperty PressedBulletImageProperty =
            DependencyProperty.Register("PressedBulletImage", typeof(Uri), typeof(IFWStratoRadioButton),
            new FrameworkPropertyMetadata(
                null,
                new PropertyChangedCallback(OnPressedBulletImageChanged)));

        /// <description>Gets or sets a value.</description>
        public Uri PressedBulletImage
        {
            get { return (Uri)GetValue(PressedBulletImageProperty); }
            set { SetValue(PressedBulletImageProperty, value); }
        }

        private static void OnPressedBulletImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoRadioButton source = (IFWStratoRadioButton)d;
            Uri oldPressedBulletImage = (Uri)e.OldValue;
            Uri newPressedBulletImage = source.PressedBulletImage;
            source.OnPressedBulletImageChanged(oldPressedBulletImage, newPressedBulletImage);
        }

        /// <summary>
        /// Empty hook, like OnNormalBulletImageChanged; changing PressedBulletImage triggers
        /// nothing else in this class.
        /// </summary>
        protected virtual void OnPressedBulletImageChanged(Uri oldPressedBulletImage, Uri newPressedBulletImage)
        {
        }
        #endregion

        #region CheckedBulletImage

        /// <summary>
        /// Same pattern again, with changes forwarded to OnCheckedBulletImageChanged.
        /// </summary>
        public static readonly DependencyProperty CheckedBulletImageProperty =
            DependencyProperty.Register("CheckedBulletImage", typeof(Uri), typeof(IFWStratoRadioButton),
            new FrameworkPropertyMetadata(
                null,
                new PropertyChangedCallback(OnCheckedBulletImageChanged)));

        /// <description>Gets or sets a value.</description>
        public Uri CheckedBulletImage
        {
            get { return (Uri)GetValue(CheckedBulletImageProperty); }
            set { SetValue(CheckedBulletImageProperty, value); }
        }

        private static void OnCheckedBulletImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWStratoRadioButton source = (IFWStratoRadioButton)d;
            Uri oldCheckedBulletImage = (Uri)e.OldValue;
            Uri newCheckedBulletImage = source.CheckedBulletImage;
            source.OnCheckedBulletImageChanged(oldCheckedBulletImage, newCheckedBulletImage);
        }

        protected virtual void OnCheckedBulletImageChanged(Uri oldCheckedBulletImage, Uri newCheckedBulletImage)
        {
        }
        #endregion

        #region TextDecorations

        /// <summary>
        /// Metadata built with no arguments, so the default is null and no change callback runs.
        /// </summary>
        public static readonly DependencyProperty TextDecorationsProperty =
            DependencyProperty.Register("TextDecorations", typeof(TextDecorationCollection), typeof(IFWStratoRadioButton),
            new FrameworkPropertyMetadata(
                ));

        /// <description>Gets or sets a value.</description>
        public TextDecorationCollection TextDecorations
        {
            get { return (TextDecorationCollection)GetValue(TextDecorationsProperty); }
            set { SetValue(TextDecorationsProperty, value); }
        }

        #endregion

        #region TextWrapping
        /// <summary>
        /// Defaults to NoWrap. With no callback, any effect comes only from what reads this value,
        /// such as a template.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(IFWStratoRadioButton),
            new FrameworkPropertyMetadata(TextWrapping.NoWrap));

        /// <summary>
        /// Gets or sets TextWrapping.
        /// </summary>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }
        #endregion

        /// <summary>
        /// Overriding the default style key makes WPF look up the theme style keyed by this type,
        /// not the base type's style. Without it the control would render with its base class
        /// template.
        /// </summary>
        static IFWStratoRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IFWStratoRadioButton),
                new FrameworkPropertyMetadata(typeof(IFWStratoRadioButton)));
        }
    }
}
