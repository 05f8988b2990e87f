/*
 * Adorner content for an action that combines move-to, rotate-to and resize, owning ten thumbs:
 * one move thumb, one rotate thumb, four corner resize thumbs and four edge resize thumbs, each
 * found by its PART_ name in the template. OnApplyTemplate disposes every thumb of the previous
 * template before wiring the new ones. HandleKeyPressed feeds keys to the base and the move thumb.
 * Dispose releases all ten thumbs before the base clears the shared properties.
 */
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedMoveRotateResizeAdornerContent : AnimationAdornerContent
    {   
        // Move thumb
        protected MoveToEditionOverlayThumb m_PARTMoveThumb;

        // Rotate thumb
        protected RotateToEditionOverlayThumb m_PARTRotateThumb;

        // Resize thumbs
        protected ResizeEditionOverlayThumb m_PARTResizeTopLeftThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeTopRightThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeBottomLeftThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeBottomRightThumb;

        /// <summary>
        /// Edge thumbs, one per side, next to the four corner thumbs above; any of the ten fields
        /// stays null when the template has no part of that name and type.
        /// </summary>
        protected ResizeEditionOverlayThumb m_PARTResizeLeftThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeRightThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeTopThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeBottomThumb;
        
        public AnimatedMoveRotateResizeAdornerContent() : base()
        {
        }

        public override void OnApplyTemplate()
        {
            // The base call runs first and refreshes the content brush host; then every thumb of
            // the previous template is disposed and nulled before any part is looked up, so no old
            // thumb stays wired to the design action after a template is applied again.
            base.OnApplyTemplate();

            // Move thumb
            CleanUpAdornerThumb<MoveToEditionOverlayThumb>(ref m_PARTMoveThumb);

            // Rotate thumb
            CleanUpAdornerThumb<RotateToEditionOverlayThumb>(ref m_PARTRotateThumb);

            // Resize thumb
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopRightThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomRightThumb);

            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeRightThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomThumb);
            
            // Move thumb
            m_PARTMoveThumb = InitializeAdornerThumb<MoveToEditionOverlayThumb>("PART_MoveThumb");

            // Rotate thumb
            m_PARTRotateThumb = InitializeAdornerThumb<RotateToEditionOverlayThumb>("PART_RotateThumb");

            // Resize thumbs
            m_PARTResizeTopLeftThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbTopLeft");
            // Each lookup copies DesignAction, CollectionControl, EditedControl and SceneViewport
            // into the thumb as they are at this call; this class does not push later changes of
            // those properties to the thumbs.
            m_PARTResizeTopRightThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbTopRight");
            m_PARTResizeBottomLeftThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbBottomLeft");
            m_PARTResizeBottomRightThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbBottomRight");

            m_PARTResizeLeftThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbLeft");
            m_PARTResizeRightThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbRight");
            m_PARTResizeTopThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbTop");
            m_PARTResizeBottomThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbBottom");
            
        }

        /// <summary>
        /// Only the move thumb gets the key; the rotate thumb and the eight resize thumbs are not
        /// given any key press here, and the base handler always runs first.
        /// </summary>
        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
                   
            // Move thumb
            if (m_PARTMoveThumb != null)
            {
                m_PARTMoveThumb.HandleKeyPressed(refKey, refModifierKeys);
            }
        }

        /// <summary>
        /// Releases all ten thumbs through CleanUpAdornerThumb, which skips null fields, and only
        /// then calls the base, so the thumbs are disposed while DesignAction, EditedControl and
        /// CollectionControl are still set.
        /// </summary>
        public override void Dispose()
        {
            // Move thumb
            CleanUpAdornerThumb<MoveToEditionOverlayThumb>(ref m_PARTMoveThumb);

            // Rotate thumb
            CleanUpAdornerThumb<RotateToEditionOverlayThumb>(ref m_PARTRotateThumb);

            // Resize thumbs
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopRightThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomRightThumb);

            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeRightThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomThumb);

            base.Dispose();
        }
    }
}
