using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;

namespace SellaNex.Composer.View.Controls
{
    /// <summary>
    /// Filters display toggle buttons
    /// </summary>
    public class FilterToggleButton : ToggleButton
    {
        /// <summary>
        /// Identifies the <seealso cref="IdleImage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IdleImageProperty = DependencyProperty.Register(
            "IdleImage",
            typeof(BitmapImage),
            typeof(FilterToggleButton),
            new FrameworkPropertyMetadata(null, OnIdleImageChanged));

        /// <summary>
        /// Identifies the <seealso cref="PressedImage"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register(
            "PressedImage",
            typeof(BitmapImage),
            typeof(FilterToggleButton),
            new FrameworkPropertyMetadata(null, OnPressedImageChanged));

        /// <summary> 
        /// Identifies the <seealso cref="HasImages"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HasImagesProperty = DependencyProperty.Register(
            "HasImages",
            typeof(bool),
            typeof(FilterToggleButton),
            new FrameworkPropertyMetadata(true, OnHasImagesChanged));

        
        /// <summary>
        /// Gets or sets the IdleImage property. This dependency property indicates the displayed image when the toogle button is not checked.
        /// </summary>
        public BitmapImage IdleImage
        {
            // Null by default, so a template reading it must handle a missing image.
            get { return (BitmapImage)GetValue(IdleImageProperty); }
            set { SetValue(IdleImageProperty, value); }
        }

        /// <summary>
        /// Handles changes to the IdleImage property.
        /// </summary>
        /// <param name="d">The <seealso cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnIdleImageChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast is valid because the callback is registered only for FilterToggleButton.
            var filterToggleButton = (FilterToggleButton)d;
            var oldIdleImage = (BitmapImage)e.OldValue;
            // Read back from the button so the handler receives the effective value after the
            // change.
            var newIdleImage = filterToggleButton.IdleImage;
            // Forwards to a virtual hook that does nothing here, so derived classes can react
            // without registering their own callback.
            filterToggleButton.OnIdleImageChanged(oldIdleImage, newIdleImage);
        }

        /// <summary>
        /// Called when the IdleImage property changes.
        /// </summary>
        /// <param name="oldIdleImage">Old value of the IdleImage property.</param>
        /// <param name="newIdleImage">New value of the IdleImage property.</param>
        protected virtual void OnIdleImageChanged(
            BitmapImage oldIdleImage, BitmapImage newIdleImage)
        {
        }


        /// <summary>
        /// Gets or sets the PressedImage property. This dependency property indicates the displayed image when the toogle button is checked.
        /// </summary>
        public BitmapImage PressedImage
        {
            // Null by default, like IdleImage; both can be set separately.
            get { return (BitmapImage)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        /// <summary>
        /// Handles changes to the PressedImage property.
        /// </summary>
        /// <param name="d">The <seealso cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnPressedImageChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast is valid because the callback is registered only for FilterToggleButton.
            var filterToggleButton = (FilterToggleButton)d;
            var oldPressedImage = (BitmapImage)e.OldValue;
            var newPressedImage = filterToggleButton.PressedImage;
            // Forwards to an empty virtual hook that derived classes can override.
            filterToggleButton.OnPressedImageChanged(oldPressedImage, newPressedImage);
        }

        /// <summary>
        /// Called when the PressedImage property changes.
        /// </summary>
        /// <param name="oldPressedImage">Old value of the PressedImage property.</param>
        /// <param name="newPressedImage">New value of the PressedImage property.</param>
        protected virtual void OnPressedImageChanged(
            BitmapImage oldPressedImage, BitmapImage newPressedImage)
        {
        }


        /// <summary>
        /// Gets or sets the HasImages property. This dependency property indicates if the toogle button has images. Default value is true.
        /// </summary>
        public bool HasImages
        {
            // Defaults to true even when no images are set, so a template keyed on this flag
            // expects images unless it is cleared.
            get { return (bool)GetValue(HasImagesProperty); }
            set { SetValue(HasImagesProperty, value); }
        }

        /// <summary>
        /// Handles changes to the HasImages property.
        /// </summary>
        /// <param name="d">The <seealso cref="DependencyObject"/> on which
        /// the property has changed value.</param>
        /// <param name="e">Event data that is issued by any event that
        /// tracks changes to the effective value of this property.</param>
        private static void OnHasImagesChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            // The cast is valid because the callback is registered only for FilterToggleButton.
            var filterToggleButton = (FilterToggleButton)d;
            var oldHasImages = (bool)e.OldValue;
            var newHasImages = filterToggleButton.HasImages;
            // The callback fires only when the effective value changes, so setting the same bool
            // again does not reach this hook.
            filterToggleButton.OnHasImagesChanged(oldHasImages, newHasImages);
        }

        /// <summary>
        /// Called when the HasImages property changes.
        /// </summary>
        /// <param name="oldHasImages">Old value of the HasImages property.</param>
        /// <param name="newHasImages">New value of the HasImages property.</param>
        protected virtual void OnHasImagesChanged(
            bool oldHasImages, bool newHasImages)
        {
        }
    }
}
