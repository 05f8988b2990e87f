/*
 * Observable collection whose items are IFWKeysCollection lists of keyboard button view models.
 */
using SellaNex.SystemCore;

namespace SellaNex.Controls.Common
{
    public class IFWKeyboardRowsCollection : IFWObservableCollection<IFWKeysCollection>
    {
    }
}
