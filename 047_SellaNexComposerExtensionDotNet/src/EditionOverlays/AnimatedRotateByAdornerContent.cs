/*
 * Adorner content for a rotate-by action that owns one rotate thumb, the
 * RotateByEditionOverlayThumb found as PART_RotateThumb. Each template application disposes the
 * thumb of the previous template before fetching and wiring the new one. Key presses go to the
 * base and then to the thumb if the template had it. Dispose releases the thumb before the base
 * clears the shared properties.
 */
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedRotateByAdornerContent : AnimationAdornerContent
    {
        // Rotate thumb
        protected RotateByEditionOverlayThumb m_PARTRotateThumb;

        public AnimatedRotateByAdornerContent() : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Rotate thumb
            CleanUpAdornerThumb<RotateByEditionOverlayThumb>(ref m_PARTRotateThumb);
            m_PARTRotateThumb = InitializeAdornerThumb<RotateByEditionOverlayThumb>("PART_RotateThumb");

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
            CleanUpAdornerThumb<RotateByEditionOverlayThumb>(ref m_PARTRotateThumb);

            base.Dispose();
        }
    }
}
