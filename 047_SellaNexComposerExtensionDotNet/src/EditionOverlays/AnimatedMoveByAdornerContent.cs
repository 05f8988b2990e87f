/*
 * Adorner content for a move-by action that owns a single move thumb, the
 * MoveByEditionOverlayThumb found as PART_MoveThumb in the template. Each time the template is
 * applied, the thumb from the previous template is disposed before the new one is fetched and
 * wired. Key presses go to the base handler and then to the thumb when the template had one.
 * Dispose releases the thumb before the base clears the shared properties.
 */
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedMoveByAdornerContent : AnimationAdornerContent
    {
        // Move thumb
        protected MoveByEditionOverlayThumb m_PARTMoveThumb;

        public AnimatedMoveByAdornerContent() : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
                     
            // Move thumb
            CleanUpAdornerThumb<MoveByEditionOverlayThumb>(ref m_PARTMoveThumb);
            m_PARTMoveThumb = InitializeAdornerThumb<MoveByEditionOverlayThumb>("PART_MoveThumb");
        }

        public override void HandleKeyPressed(Key refKey, ModifierKeys refModifierKeys)
        {
            base.HandleKeyPressed(refKey, refModifierKeys);
                        
            // Move thumb
            if (m_PARTMoveThumb != null)
            {
                m_PARTMoveThumb.HandleKeyPressed(refKey, refModifierKeys);
            }
        }

        public override void Dispose()
        {
            // Move thumb
            CleanUpAdornerThumb<MoveByEditionOverlayThumb>(ref m_PARTMoveThumb);

            base.Dispose();
        }
    }
}
