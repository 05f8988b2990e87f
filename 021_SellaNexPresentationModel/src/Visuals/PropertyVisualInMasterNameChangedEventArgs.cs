using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Presentation.Model.Visuals
{
    /// <summary>
    /// Event arguments that should be raised when a property value model's visual in the master part changed its name.
    /// </summary>
    public class PropertyVisualInMasterNameChangedEventArgs : IFWTreeEventArgs
    {
        /// <summary>
        /// Gets or sets the visual on which was changed.
        /// </summary>
        public VisualModel Visual { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyVisualInMasterNameChangedEventArgs"/> class.
        /// </summary>
		/// <param name="refRootVisualSender">Visual holding this property.</param>
        /// <param name="refVisualModel">Visual that have changed its name.</param>
        public PropertyVisualInMasterNameChangedEventArgs(AbstractModel refRootVisualSender, VisualModel refVisualModel)
			: base(VisualInMasterNameChangedTreeEvent, refRootVisualSender)
		{
        
			// The base call registers the sender as the event source; Visual carries the renamed
			// visual itself.
			Visual = refVisualModel;
		}

        /// <summary>
        /// One shared event definition for all instances; routed bottom-up so ancestors of the
        /// sender receive it.
        /// </summary>
        public static IFWTreeEvent VisualInMasterNameChangedTreeEvent  = new IFWTreeEvent("VisualInMasterNameChanged", IFWRoutingMode.Bubbling);
    }
}
