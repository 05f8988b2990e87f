/*
 * State with no data of its own; ToString returns a fixed name and Dispose only delegates to the
 * base.
 */
namespace SellaNex.Assets.States
{
    public class IFWNominalStateVM : IFWAbstractStateVM
    {
        #region Constructors

        public IFWNominalStateVM()
        {
        }
        #endregion

        #region Methods

        #region API
        public override string ToString()
        {
            return "NominalState";
        }

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion

        #endregion
    }
}
