/*
 * A concrete VisualFeedbackVM adding no members; its state and behavior are inherited.
 */
namespace SellaNex.Composer.Extensibility.Services
{
    public class DefaultVisualFeedbackVM : VisualFeedbackVM
    {
        public DefaultVisualFeedbackVM()
        {
        }
    }
}
