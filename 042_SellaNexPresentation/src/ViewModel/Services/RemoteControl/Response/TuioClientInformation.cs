using System.Runtime.Serialization;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl.Response
{
    /// <summary>
    /// Informations needed to create a valid TuioClientTouch
    /// </summary>
    [DataContract(Name = "Tuio")]
    public class TuioClientInformation
    {
        /// <summary>
        /// Get the Port for the IP we want to have
        /// </summary>
        [DataMember(Name = "Port")]
        public int Port { get; set; }

        /// <summary>
        /// Get the X coordinate of the click
        /// </summary>
        [DataMember(Name = "X")]
        public int X { get; set; }

        /// <summary>
        /// Get the normalized X coordinate of the click
        /// </summary>
        [DataMember(Name = "NormalizedX")]
        public double NormalizedX { get; set; }

        /// <summary>
        /// Get the Y coordinate of the click
        /// </summary>
        [DataMember(Name = "Y")]
        public int Y { get; set; }

        /// <summary>
        /// Get the normalized Y coordinate of the click
        /// </summary>
        [DataMember(Name = "NormalizedY")]
        public double NormalizedY { get; set; }

        /// <summary>
        /// Get the width to apply for the click
        /// </summary>
        [DataMember(Name = "Width")]
        public int Width { get; set; }

        /// <summary>
        /// Get the normalized width to apply for the click
        /// </summary>
        [DataMember(Name = "NormalizedWidth")]
        public double NormalizedWidth { get; set; }

        /// <summary>
        /// Get the height to apply for the click
        /// </summary>
        [DataMember(Name = "Height")]
        public int Height { get; set; }

        /// <summary>
        /// Get the normalized height to apply for the click
        /// </summary>
        [DataMember(Name = "NormalizedHeight")]
        public double NormalizedHeight { get; set; }
    }
}
