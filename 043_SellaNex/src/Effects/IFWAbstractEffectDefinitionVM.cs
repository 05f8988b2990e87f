/*
 * Empty abstract base that places effect definitions in the tree view-model hierarchy.
 */
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Effects
{
    public abstract class IFWAbstractEffectDefinitionVM : IFWTreeViewModel
    {
        protected IFWAbstractEffectDefinitionVM()
        {
        }
    }
}
