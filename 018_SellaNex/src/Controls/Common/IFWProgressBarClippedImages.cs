/*
 * Extends the standard progress bar with two image properties, a background and a foreground, that
 * a control template can bind to. Both properties are registered with AffectsRender, so assigning
 * either one causes a new render pass. The static constructor also overrides the default style
 * key, so WPF looks up a style keyed by this type instead of using the ProgressBar style.
 */
namespace SellaNex.Controls.Common
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// These attributes declare the two named Image parts that a template is expected to supply;
    /// nothing in this class looks them up at runtime.
    /// </summary>
    [TemplatePart( Name = "PART_BackgroundImage", Type = typeof( Image ) )]
    [TemplatePart( Name = "PART_ForegroundImage", Type = typeof( Image ) )]
    public class IFWProgressBarClippedImages : ProgressBar
    {
        public static readonly DependencyProperty BackgroundImageProperty;
        public static readonly DependencyProperty ForegroundImageProperty;


        static IFWProgressBarClippedImages()
        {
            // Both properties default to null, so the getters return null until a style, a binding
            // or code assigns an image.
            BackgroundImageProperty =
                DependencyProperty.Register
                ( 
                    "BackgroundImage", 
                    typeof( ImageSource ), 
                    typeof( IFWProgressBarClippedImages ),
                    new FrameworkPropertyMetadata
                    (
                        null,
                        FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

            ForegroundImageProperty =
                DependencyProperty.Register
                (
                    "ForegroundImage",
                    typeof( ImageSource ),
                    typeof( IFWProgressBarClippedImages ),
                    new FrameworkPropertyMetadata
                    (
                        null,
                        FrameworkPropertyMetadataOptions.AffectsRender
                    )
                );

            // Without this override the control would pick up the inherited ProgressBar style, and
            // the image properties would go unused by any template.
            DefaultStyleKeyProperty.OverrideMetadata( typeof( IFWProgressBarClippedImages ), new FrameworkPropertyMetadata( typeof( IFWProgressBarClippedImages ) ) );
        }

        public IFWProgressBarClippedImages()
        {
        }


        public ImageSource BackgroundImage
        {
            get { return ( ImageSource ) GetValue( BackgroundImageProperty ); }
            set { SetValue( BackgroundImageProperty, value ); }
        }


        public ImageSource ForegroundImage
        {
            get { return ( ImageSource ) GetValue( ForegroundImageProperty ); }
            set { SetValue( ForegroundImageProperty, value ); }
        }
    }
}
