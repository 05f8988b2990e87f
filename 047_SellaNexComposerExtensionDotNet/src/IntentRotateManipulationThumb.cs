/*
 * Turns mouse drags on a rotate thumb into rotation intents for a manipulation client. Unlike the
 * move and resize thumbs, this intent carries absolute points rather than offsets. The start
 * position is fixed at drag start, and the current position is updated on each mouse move; both
 * are in the client's reference element. StartThumbDragging, ExecuteThumbDragging and
 * StopThumbDragging share that one intent and report it as started, intended and completed, in
 * that order.
 */
using System.Windows;
using System.Windows.Input;
using SellaNex.Composer.Contracts.Services;
using Scene.Plugin.Composer.Manipulation;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Extension.DotNet
{
    /// <summary>
    /// This class inherit from manipulation thumb.
    /// It implements a move thumb using intent system.
    /// The thumb is used to drag the adorned elemnt to rotate it.
    /// </summary>
    public class IntentRotateManipulationThumb : IntentManipulationThumb
    {
        protected Point m_ptInitialMousePosition;
        protected Point m_ptLastMousePosition;
        protected RotateManipulationIntent m_refIntent;

        public IntentRotateManipulationThumb( IIFWServicesLocator refServicesLocator, IManipulationIntentClient refManipulationClient) : base(refServicesLocator, refManipulationClient)
        {
        }

        protected override void StartThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                FrameworkElement refManipulationElement = ManipulationClient.GetManipulationReference();

                if (refManipulationElement != null)
                {
                    // Retrieves current starting mouse position
                    m_ptInitialMousePosition = e.GetPosition(refManipulationElement);

                    m_refIntent = new RotateManipulationIntent();
                    m_refIntent.StartRotationPosition = m_ptInitialMousePosition;
                    // Start and current begin equal, so the first intended notification describes
                    // no rotation yet.
                    m_refIntent.CurrentRotationPosition = m_ptInitialMousePosition;

                    ManipulationClient.HandleManipulationStarted(m_refIntent);
                    ManipulationClient.HandleManipulationIntended(m_refIntent);
                }
            }
        }

        /// <summary>
        /// Each move replaces only the current position and keeps the start one, so the client
        /// always receives the whole sweep since drag start rather than a per-step delta.
        /// </summary>
        protected override void ExecuteThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                FrameworkElement refManipulationElement = ManipulationClient.GetManipulationReference();

                if (refManipulationElement != null)
                {
                    // Retrieves current mouse position
                    Point ptMousePosition = e.GetPosition(refManipulationElement);

                    // Updates the current rotation position
                    m_refIntent.CurrentRotationPosition = ptMousePosition;
                    m_ptLastMousePosition = ptMousePosition;

                    // Notifies the manipulation processor with modified data
                    ManipulationClient.HandleManipulationIntended(m_refIntent);
                }
            }
        }

        protected override void StopThumbDragging(MouseEventArgs e)
        {
            if (ManipulationClient != null)
            {
                // Completion carries the last current position, and the intent is then cleared so
                // the next drag builds its own.
                ManipulationClient.HandleManipulationCompleted(m_refIntent);
            }

            // Resets the intent
            m_refIntent = null;
        }
    }
}
