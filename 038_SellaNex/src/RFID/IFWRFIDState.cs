namespace SellaNex.RFID
{
    /// <summary>
    /// Enumeration of the RFID event triggered by a
    /// RFID device.
    /// </summary>
    public enum IFWRFIDState
    {
        /// <summary>
        /// Default state
        /// </summary>
        None,

        /// <summary>
        /// Triggered by the removing of an RFID card 
        /// on top of a device
        /// </summary>
        Up,

        /// <summary>
        /// Triggered by the setting of an RFID card 
        /// on top of a device
        /// </summary>
        Down
    }

}
