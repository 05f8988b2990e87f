/*
 * Adorner content for a resize-to action that owns eight resize thumbs, four on the corners and
 * four on the edges, each found by its PART_ResizeThumb name in the template. OnApplyTemplate
 * disposes all eight thumbs of the previous template before looking up the new parts.
 * HandleKeyPressed gives every key to the base and then to each thumb that exists. Dispose
 * releases the thumbs before the base clears the shared properties.
 */
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedResizeToAdornerContent : AnimationAdornerContent
    {   
        // Resize thumbs
        protected ResizeEditionOverlayThumb m_PARTResizeTopLeftThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeTopRightThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeBottomLeftThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeBottomRightThumb;

        /// <summary>
        /// Edge thumbs follow the corner thumbs; a field stays null whenever the template has no
        /// part with that name and type, and every method here allows for that.
        /// </summary>
        protected ResizeEditionOverlayThumb m_PARTResizeLeftThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeRightThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeTopThumb;
        protected ResizeEditionOverlayThumb m_PARTResizeBottomThumb;

        public AnimatedResizeToAdornerContent() : base()
        {
        }

        public override void OnApplyTemplate()
        {
            // The base runs first to refresh the content brush host, then the old thumbs are
            // disposed and nulled, so a template that is applied again never keeps thumbs from the
            // previous one.
            base.OnApplyTemplate();

            // Resize thumb
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopRightThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomRightThumb);

            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeLeftThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeRightThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeTopThumb);
            CleanUpAdornerThumb<ResizeEditionOverlayThumb>(ref m_PARTResizeBottomThumb);

            // Resize thumbs
            m_PARTResizeTopLeftThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbTopLeft");
            // InitializeAdornerThumb copies DesignAction, CollectionControl, EditedControl and
            // SceneViewport into each thumb as they stand at this call; this class does not update
            // them later.
            m_PARTResizeTopRightThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbTopRight");
            m_PARTResizeBottomLeftThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbBottomLeft");
            m_PARTResizeBottomRightThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbBottomRight");

            m_PARTResizeLeftThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbLeft");
            m_PARTResizeRightThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbRight");
            m_PARTResizeTopThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbTop");
            m_PARTResizeBottomThumb = InitializeAdornerThumb<ResizeEditionOverlayThumb>("PART_ResizeThumbBottom");
            
        }

        /// <summary>
        /// Every resize thumb receives each key press after the base handler, in the fixed order
        /// top-left, top-right, bottom-left, bottom-right, left, right, top, bottom.
        /// </summary>
        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);

            // Each null check skips a part the template does not define.
            if (m_PARTResizeTopLeftThumb != null)
            {
                m_PARTResizeTopLeftThumb.HandleKeyPressed(refKey, refModifierKeys);
            }

            if (m_PARTResizeTopRightThumb != null)
            {
                m_PARTResizeTopRightThumb.HandleKeyPressed(refKey, refModifierKeys);
            }

            if (m_PARTResizeBottomLeftThumb != null)
            {
                m_PARTResizeBottomLeftThumb.HandleKeyPressed(refKey, refModifierKeys);
            }

            if (m_PARTResizeBottomRightThumb != null)
            {
                m_PARTResizeBottomRightThumb.HandleKeyPressed(refKey, refModifierKeys);
            }

            if (m_PARTResizeLeftThumb != null)
            {
                m_PARTResizeLeftThumb.HandleKeyPressed(refKey, refModifierKeys);
            }

            if (m_PARTResizeRightThumb != null)
            {
                m_PARTResizeRightThumb.HandleKeyPressed(refKey, refModifierKeys);
            }

            if (m_PARTResizeTopThumb != null)
            {
                m_PARTResizeTopThumb.HandleKeyPressed(refKey, refModifierKeys);
            }

            if (m_PARTResizeBottomThumb != null)
            {
                m_PARTResizeBottomThumb.HandleKeyPressed(refKey, refModifierKeys);
            }
        }

        /// <summary>
        /// Disposes each thumb and nulls its field, skipping null ones, before the base clears
        /// DesignAction, EditedControl and CollectionControl, so the thumbs are released while
        /// those values are still set.
        /// </summary>
        public override void Dispose()
        {
            // Resize thumb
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
