/*
 * Adorner content for a move-to action that owns one move thumb, the MoveToEditionOverlayThumb
 * found as PART_MoveThumb. Re-applying the template disposes the previous thumb before the new one
 * is fetched and wired. Key presses reach the base and then the thumb when one exists. Dispose
 * releases the thumb before the base clears the shared properties.
 */
using System.Windows.Input;

namespace SellaNex.Composer.Extension.DotNet.EditionOverlays
{
    public class AnimatedMoveToAdornerContent : AnimationAdornerContent
    {
        // Move thumb
        protected MoveToEditionOverlayThumb m_PARTMoveThumb;

        public AnimatedMoveToAdornerContent() : base()
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Move thumb
            CleanUpAdornerThumb<MoveToEditionOverlayThumb>(ref m_PARTMoveThumb);
            m_PARTMoveThumb = InitializeAdornerThumb<MoveToEditionOverlayThumb>("PART_MoveThumb");            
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
            CleanUpAdornerThumb<MoveToEditionOverlayThumb>(ref m_PARTMoveThumb);

            base.Dispose();
        }
    }
}
