/*
 * A concrete VisualFeedbackVM with no members of its own; all of its behavior is inherited.
 */
namespace SellaNex.Composer.Extensibility.Services
{
    public class AnimationTargetVisualFeedbackVM : VisualFeedbackVM
    {
        public AnimationTargetVisualFeedbackVM()
        {
        }
    }
}
