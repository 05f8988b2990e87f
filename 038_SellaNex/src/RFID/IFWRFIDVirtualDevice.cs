using System;

namespace SellaNex.RFID
{
    /// <summary>
    /// This RFID virtual device gets you able to simulate a real
    /// device that can detect RFID by the button "down" & "up"
    /// </summary>
    public class IFWRFIDVirtualDevice : SellaNex.RFID.IFWRFIDDevice
    {
        /// <summary>
        /// Simulate a reader attesting the presence of the tag ID
        /// </summary>
        /// <param name="strRFIDTag"></param>
        /// <returns></returns>
        public bool ReportDown(string strRFIDTag)
        {
            bool bResult = false;

            // Null or empty IDs raise no event and return false; nothing checks that Up matches an
            // earlier Down.
            if (!String.IsNullOrEmpty(strRFIDTag))
            {
                // Raised on the calling thread, unlike the hardware reader, which posts its events
                // to the UI dispatcher.
                this.NotifyRFIDEvent(IFWRFIDState.Down, strRFIDTag);
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Simulate a reader attesting the removal of the tag ID
        /// previously detected
        /// </summary>
        /// <param name="strRFIDTag"></param>
        /// <returns></returns>
        public bool ReportUp(string strRFIDTag)
        {
            bool bResult = false;

            if (!String.IsNullOrEmpty(strRFIDTag))
            {
                this.NotifyRFIDEvent(IFWRFIDState.Up, strRFIDTag);
                bResult = true;
            }

            return bResult;
        }

        #region Implementation of IFWRFIDDevice

        /// <summary>
        /// no implementation
        /// </summary>
        public override void Connect()
        {
            //there is no connection hardware or driver,
            //connect to the virtual device has no effect
        }

        /// <summary>
        /// no implementation
        /// </summary>
        public override void Disconnect()
        {
            //there is no connection hardware or driver,
            //disconnect to the virtual device has no effect
        }

        #endregion

    }
}
