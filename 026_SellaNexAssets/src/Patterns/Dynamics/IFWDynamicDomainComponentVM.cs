/*
 * Concrete parameterless dynamic domain component view model; its behaviour comes from
 * IFWAbstractDynamicDCVM.
 */
using SellaNex.MVVM;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.DomainComponents;

namespace SellaNex.Assets.Patterns.Dynamics
{
    public class IFWDynamicDomainComponentVM : IFWAbstractDynamicDCVM
    {
        public IFWDynamicDomainComponentVM()
        {            
        }
    }
}
