/*
 * Path node in the trigger selector tree that passes its name, icon and column title straight to
 * TreePathNodeVM and adds no state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common;
using SellaNex.SystemCore;
using SellaNex.Composer.ViewModel.Selector;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;

using SellaNex.Composer.Common;
using SellaNex.Presentation.Model.Common;

using System.Windows.Controls.Primitives;

using SellaNex.Composer.ViewModel.TreeStructure;

namespace SellaNex.Composer.ViewModel.Selector
{
    public class TriggerPathNodeVM : TreePathNodeVM
    {
        public TriggerPathNodeVM(string strPathItemName, string strPathItemIcon, string strColumnTitle)
            : base(strPathItemName, strPathItemIcon, strColumnTitle)
        {

        }

        /// <summary>Free external references</summary>		
        public override void Dispose()
        {
            // Dispose only defers to the base, since the node holds no extra references to free.
            base.Dispose();
        }
    }
}
