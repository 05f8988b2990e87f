/*
 * Observable collection of abstract keyboard button view models, with no members of its own.
 */
using SellaNex.SystemCore;

namespace SellaNex.Controls.Common
{
    public class IFWKeysCollection : IFWObservableCollection<IFWAbstractKeyboardButtonViewModel>
    {
    }
}
