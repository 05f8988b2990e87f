using System.Windows;
using System.Windows.Input;

namespace SellaNex.RFID
{
	/// <summary>
	/// Represents a binding gesture and a command.
	/// </summary>
    public class IFWRFIDBinding : InputBinding
    {
		/// <summary>
		/// Constructs an instance of a RFIDBinding.
		/// </summary>
        public IFWRFIDBinding()
        {
            // Every binding starts with its own gesture, so State and Tag can be set directly from
            // XAML.
            IFWRFIDGesture rfidGesture = new IFWRFIDGesture();
            this.Gesture = rfidGesture;
        }

		/// <summary>
		/// Represents the input target-neutral gesture that this input binding wraps.
		/// </summary>
        public override InputGesture Gesture
        {
            get
            {
                return m_refAssociatedGesture;
            }
            set
            {
				// Detaches the old gesture from this binding so it no longer writes
				// CommandParameter here.
				if (m_refAssociatedGesture != null)
				{
					m_refAssociatedGesture.RFIDBinding = null;
				}
                // The cast throws for any gesture that is not an IFWRFIDGesture; a null value
                // would fail on the next line.
                m_refAssociatedGesture = (IFWRFIDGesture)value;
				m_refAssociatedGesture.RFIDBinding = this;
            }
        }

		/// <summary>
		/// Represents the requested RFID state by the gesture.
		/// </summary>
        public IFWRFIDState State
        {
            get
            {
                if (Gesture != null)
                {
					IFWRFIDGesture refRFIDGesture = Gesture as IFWRFIDGesture;
					if (refRFIDGesture != null)
					{
						return refRFIDGesture.State;
					}
                }

                // None is returned when no RFID gesture is attached.
                return IFWRFIDState.None;
            }
            set
            {
				if (Gesture != null)
				{
					IFWRFIDGesture refRFIDGesture = Gesture as IFWRFIDGesture;
					if (refRFIDGesture != null)
					{
						refRFIDGesture.State = value;
					}
				}
            }
        }

		/// <summary>
		/// Represents the requested RFID tag by the gesture.
		/// </summary>
        public string Tag
        {
            get
            {
                if (Gesture != null)
                {
					IFWRFIDGesture refRFIDGesture = Gesture as IFWRFIDGesture;
					if (refRFIDGesture != null)
					{
						return refRFIDGesture.Tag;
					}
                }

                return null;
            }
            set
            {
				if (Gesture != null)
				{
					IFWRFIDGesture refRFIDGesture = Gesture as IFWRFIDGesture;
					if (refRFIDGesture != null)
					{
						refRFIDGesture.Tag = value;
					}
				}
            }
        }

		#region Private memebers
        protected IFWRFIDGesture m_refAssociatedGesture;
		#endregion
	}
}
