namespace SellaNex.Interfaces
{
    /// <summary>
    /// This interface is used in touch focus level indicators, to control whether the forced contact gesture is allowed or not.
    /// </summary>
    public interface IIFWForceCaptureContact
    {
        /// <summary>
        /// Gets or sets a value whihc allows or not the forced mouvement command (touch).
        /// </summary>
        bool AllowRaiseForceCaptureContactCommand { get; set; }
    }
}
