using System.Windows.Input;

namespace SellaNex.MGRE.Gestures
{
    /// <summary>
    /// Binds a command to a <see cref="MultitouchGesture"/>. <br></br>
    /// 
    /// </summary>
    public class MultitouchGestureBinding : InputBinding
    {
        public MultitouchGestureBinding()
        {

        }

        public override InputGesture Gesture
        {
            get
            {
                return m_refAssociatedGesture;
            }

            set
            {
                // Only a MultitouchGesture is accepted. The gesture gets a back-reference so that
                // a match can set this binding's CommandParameter.
                m_refAssociatedGesture = (MultitouchGesture)value;
                m_refAssociatedGesture.OwnerGestureBinding = this;
            }
        }

        /// <summary>
        /// Associated multitouch gesture.
        /// </summary>
        protected MultitouchGesture m_refAssociatedGesture;
    }
}
