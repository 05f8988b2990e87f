using System.Runtime.Serialization;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl.Response
{
    /// <summary>
    /// Stocks the range constraints to use for a parameter when we need to use a double value.
    /// </summary>
    [DataContract(Name = "RangeConstraints")]
    public class RangeConstraints
    {
        /// <summary>
        /// Get the minimum value.
        /// </summary>
        [DataMember(Name = "Minimum")]
        public string Minimum { get; set; }

        /// <summary>
        /// Get the maximum value.
        /// </summary>
        [DataMember(Name = "Maximum")]
        public string Maximum { get; set; }

        /// <summary>
        /// Get the step value.
        /// </summary>
        [DataMember(Name = "Precision")]
        public string Precision { get; set; }
    }
}
