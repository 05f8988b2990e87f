/*
 * Common base for the state view models; it adds nothing to IFWViewModel, and its Dispose only
 * delegates.
 */
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.States
{
    public abstract class IFWAbstractStateVM : IFWViewModel
    {
        #region Methods

        #region API

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
