/*
 * Viewmodel for a stack container that sets its content relation to GrowAndStack when constructed
 * and never stays in a transitional opening or closing state.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Containers.Variations;
using SellaNex.Attributes;
using SellaNex.Common;

namespace SellaNex.Assets.Containers
{
    [IFWContainerDefinition(Name = "Stack container", Family = typeof(IIFWStackContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    [IFWComposer(IsBrowsable = true, DisplayedName = "Default")]
    public class IFWStackContainerVM : IFWSizedContainerVM, IIFWStackContainerFamily    
    {
        public IFWStackContainerVM()
        {
            ContainerContentRelation = ContainerContentRelations.GrowAndStack;
        }
    
        /// <summary>
        /// After the base handles the change, Opening is replaced at once by Opened and Closing by
        /// Closed. Opened and Closed match neither branch, so if the reassignment passes back
        /// through this handler it stops there.
        /// </summary>
        protected override void HandleResultingOpeningStateChanged(IFWClosableState refOldValue, IFWClosableState refNewValue) 
        {
            base.HandleResultingOpeningStateChanged(refOldValue, refNewValue);
                if (refNewValue == IFWClosableState.Opening)
                {
                    ResultingOpeningState = IFWClosableState.Opened;
                }
                else if (refNewValue == IFWClosableState.Closing)
                {
                    ResultingOpeningState = IFWClosableState.Closed;
                }
        }
    }
}
