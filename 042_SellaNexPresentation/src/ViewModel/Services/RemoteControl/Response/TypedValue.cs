using System.Runtime.Serialization;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl.Response
{
    /// <summary>
    ///  Value of a property that contains the value and its type.
    /// </summary>
    [DataContract(Name = "Object")]
    public class TypedValue
    {
        /// <summary>
        /// Get the value of this property.
        /// </summary>
        [DataMember(Name = "Value")]
        public string Value { get; set; }

        /// <summary>
        /// Get the type of this property.
        /// </summary>
        [DataMember(Name = "Type")]
        public string Type { get; set; }
    }
}
