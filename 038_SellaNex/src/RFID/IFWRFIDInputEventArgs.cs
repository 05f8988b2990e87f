using System;
using System.Windows;
using System.Windows.Input;

namespace SellaNex.RFID
{
	/// <summary>
	/// Class that represents a RFID state change event.
	/// </summary>
	public class IFWRFIDInputEventArgs : InputEventArgs
    {
		/// <summary>
		/// Constructs an instance of a RFIDInputEventArgs
		/// </summary>
		/// <param name="device">The RFID device associated with the RFID state change event.</param>
		/// <param name="timestamp">The time when RFID event occured. </param>
		/// <param name="state">The RFIDState of the detected pose.</param>
		/// <param name="tag">The RFIDTag of the detected pose.</param>
		public IFWRFIDInputEventArgs(IFWRFIDDevice device, int timestamp, IFWRFIDState state, string tag)
            : base(device, timestamp)
        {
            m_eState = state;
            m_strTag = tag;
        }

		/// <summary>
		/// State of the pose detected.
		/// </summary>
        public IFWRFIDState State
        {
            get
            {
                return m_eState;
            }
        } 

		/// <summary>
		/// Tag of the pose detected.
		/// </summary>
        public string Tag
        {
            get
            {
                return m_strTag;
            }
        }

		/// <summary>
		/// Invokes a specific event handler on the target object.
		/// </summary>
		/// <param name="genericHandler">The event handler</param>
		/// <param name="genericTarget">The target to invoke the handler on. Normally this will be an IInputElement.</param>
		protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
		{
			EventHandler<IFWRFIDInputEventArgs> handler = (EventHandler<IFWRFIDInputEventArgs>)genericHandler;
			handler(genericTarget, this);
		}

		#region Private members
		IFWRFIDState m_eState;
		string m_strTag;
		#endregion
	}
}
