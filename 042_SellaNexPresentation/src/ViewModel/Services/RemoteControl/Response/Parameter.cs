using System.Runtime.Serialization;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl.Response
{
    /// <summary>
    /// Stocks the description of a parameter used with an Action.
    /// </summary>
    [DataContract(Name = "Parameter")]
    public class Parameter
    {

        /// <summary>
        /// Get the name of this parameter.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Get the type of this parameter.
        /// </summary>
        [DataMember(Name = "Type")]
        public string Type { get; set; }

        /// <summary>
        /// Get a description of this parameter.
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Get the default value of this parameter.
        /// If there is no default value it will be null.
        /// </summary>
        [DataMember(Name = "DefaultValue")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Get the range constraints to use.
        /// It can be null if you need to use enumeration values.
        /// </summary>
        [DataMember(Name = "RangeConstraints")]
        public RangeConstraints RangeConstraints { get; set; }
    }
}
