/*
 * Attaches a Common.IFWCaptureThief to the element unless it already has one, and disposes it on
 * detach.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Markup;

namespace SellaNex.Controls.Behaviors
{
    public class IFWCaptureThiefBehavior : Behavior<FrameworkElement>
    {
        private Common.IFWCaptureThief m_refCaptureThief;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Only a thief created here is stored and later disposed; if one already exists,
            // manipulation is left as it is and detaching disposes nothing.
            if (!Common.IFWCaptureThief.GetHasCaptureThief(AssociatedObject))
            {
                m_refCaptureThief = new Common.IFWCaptureThief(AssociatedObject);
                AssociatedObject.IsManipulationEnabled = true;
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            if (m_refCaptureThief != null)
            {
                m_refCaptureThief.Dispose();
                m_refCaptureThief = null;
            }
        }
    }
}
