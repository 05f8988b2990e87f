/*
 * Serves as the common abstract base for target menu entries and adds nothing to the tree view
 * model itself.
 */
#region Using Directives

using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public abstract class TargetMenuEntryVM : IFWTreeViewModel
    {
        #region Constructors

        protected TargetMenuEntryVM()
        {
        }

        #endregion
    }
}
