using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SellaNex.Presentation.ViewModel.Services.RemoteControl.Response
{
    /// <summary>
    /// Contains a list of actions that can be executed on a particular asset.
    /// </summary>
    [DataContract(Name = "AssetActions")]
    public class AssetActions
    {
        /// <summary>
        /// Get the name of the asset on which the actions must be executed.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }


        /// <summary>
        /// Get the list of the possible actions for this asset.
        /// </summary>
        [DataMember(Name = "Actions")]
        public List<Action> Actions { get; set; }
    }
}
