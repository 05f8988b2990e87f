using System.Runtime.Serialization;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl.Response
{
    /// <summary>
    /// Describes a property that relates to an asset.
    /// </summary>
    [DataContract(Name = "Property")]
    public class Property
    {
        /// <summary>
        /// Set or get the name of this property.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Set or get the type of this property.
        /// </summary>
        [DataMember(Name = "Type")]
        public string Type { get; set; }
    }
}
