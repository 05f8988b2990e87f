using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl.Response
{
    /// <summary>
    /// Stocks the description of an Action.
    /// </summary>
    [DataContract(Name = "Action")]
    public class Action
    {
        /// <summary>
        /// Get the name of this Action.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Get the Parameters to give this Action.
        /// </summary>
        [DataMember(Name = "Parameters")]
        public List<Parameter> Parameters { get; set; }

        /// <summary>
        /// Get the description of this Action.
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }
    }
}
