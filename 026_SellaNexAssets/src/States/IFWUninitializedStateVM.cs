/*
 * State with no data of its own; ToString returns a fixed name and Dispose only delegates to the
 * base.
 */
namespace SellaNex.Assets.States
{
    public class IFWUninitializedStateVM : IFWAbstractStateVM
    {
        #region Constructors

        public IFWUninitializedStateVM()
        {
        }
        #endregion

        #region Methods

        #region API

        public override string ToString()
        {
            return "UninitializedState";
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
