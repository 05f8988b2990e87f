/*
 * Adorner content for a rotate-to action that keeps one RotateToEditionOverlayThumb taken from
 * PART_RotateThumb. On every template application the old thumb is disposed and nulled before the
 * new part is fetched and given the shared properties. Keys are passed to the base handler first
 * and then to the thumb when present. Dispose releases the thumb ahead of the base clearing the
 * shared properties.
 */
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedRotateToAdornerContent : AnimationAdornerContent
    {
        // Rotate thumb
        protected RotateToEditionOverlayThumb m_PARTRotateThumb;
        
        public AnimatedRotateToAdornerContent() : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Rotate thumb
            CleanUpAdornerThumb<RotateToEditionOverlayThumb>(ref m_PARTRotateThumb);
            m_PARTRotateThumb = InitializeAdornerThumb<RotateToEditionOverlayThumb>("PART_RotateThumb");
        }

        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);

            // Rotate thumb
            if (m_PARTRotateThumb != null)
            {
                m_PARTRotateThumb.HandleKeyPressed(refKey, refModifierKeys);
            }
        }

        public override void Dispose()
        {
            // Rotate thumb
            CleanUpAdornerThumb<RotateToEditionOverlayThumb>(ref m_PARTRotateThumb);

            base.Dispose();
        }
    }
}
