/*
 * Connects a command to a custom event named by a string. The binding owns one
 * IFWCustomEventInputGesture and keeps that gesture's back-reference to itself up to date. It also
 * exposes the gesture's event name so the name can be set directly on the binding.
 */
using System.Windows;
using System.Windows.Input;

namespace SellaNex.Input.CustomEvent
{
    /// <summary>
    /// Binds a command to an <see cref="IFWCustomEventInputGesture"/>. <br></br>
    /// </summary>
    /// 
    public class IFWCustomEventInputBinding : InputBinding
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public IFWCustomEventInputBinding()
        {
            // Created at construction so EventName can be set on a new binding; with no gesture
            // the EventName setter does nothing.
            this.Gesture = new IFWCustomEventInputGesture();
        }

        /// <summary>
        /// Returns the event name of the associated gesture.
        /// </summary>
        public string EventName
        {
            get { return m_refAssociatedGesture == null ? null : m_refAssociatedGesture.EventName; }
            set { if (m_refAssociatedGesture != null) m_refAssociatedGesture.EventName = value; }
        }

        public override InputGesture Gesture
        {
            get => m_refAssociatedGesture;
            set
            {
                // Clears the old gesture's back-reference so it stops writing CommandParameter
                // into this binding.
                if (this.m_refAssociatedGesture != null)
                {
                    this.m_refAssociatedGesture.InputBinding = null;
                }

                if (value is IFWCustomEventInputGesture)
                {
                    this.m_refAssociatedGesture = value as IFWCustomEventInputGesture;
                    if (this.m_refAssociatedGesture != null)
                    {
                        this.m_refAssociatedGesture.InputBinding = this;
                    }
                }
                else
                {
                    // Any other gesture type is dropped, which leaves the binding with no gesture
                    // and EventName reading null.
                    this.m_refAssociatedGesture = null;
                }
            }
        }

        /// <summary>
        /// Associated custom input gesture.
        /// </summary>
        protected IFWCustomEventInputGesture m_refAssociatedGesture;
    }
}
