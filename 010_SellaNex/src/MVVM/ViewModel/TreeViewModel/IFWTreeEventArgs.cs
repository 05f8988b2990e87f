/*
 * Base payload for events routed through a view-model tree. The constructor sets Source and
 * OriginalSource to the same view model and starts with IsPropagating true; all four properties
 * stay publicly settable afterwards.
 */
using System;


namespace SellaNex.MVVM.ViewModel.TreeViewModel
{
    public class IFWTreeEventArgs : EventArgs
    {
        #region Properties

        public IFWTreeEvent TreeEvent { get; set; }

        public IFWTreeViewModel OriginalSource { get; set; }

        public IFWTreeViewModel Source { get; set; }

        public bool IsPropagating { get; set; }

        #endregion


        #region Constructors

        public IFWTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel)
        {
            TreeEvent = refRoutedEvent;
            Source = refViewModel;
            OriginalSource = refViewModel;
            IsPropagating = true;
        }

        #endregion
    }
}
