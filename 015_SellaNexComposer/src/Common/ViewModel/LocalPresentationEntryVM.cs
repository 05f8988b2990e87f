/*
 * Presents a fixed caption for the local target entry, while the selection flag and the Select
 * command come unchanged from TargetPresentationEntryVM.
 */
#region Using Directives

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion Using Directives

namespace SellaNex.Composer.Common.ViewModel
{
    public class LocalPresentationEntryVM : TargetPresentationEntryVM
    {
        #region Properties
        
        public override string PresentationCaption
        {
            get { return "In this TelveFen Experience"; }
        }

        #endregion

        #region Constructors

        public LocalPresentationEntryVM()
        {
        }

        #endregion
    }
}
