/*
 * Tree event arguments that carry, besides the routed event and the source view model, a
 * name-to-value dictionary of extra parameters for dynamic handlers.
 */
#region

using System;
using System.Collections.Generic;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Dynamic
{
    public class IFWDynamicTreeEventArgs : IFWTreeEventArgs
    {
        #region Public properties

        public Dictionary<String, object> DynamicParameters { get; protected set; }

        #endregion

        #region Constructors

        public IFWDynamicTreeEventArgs(IFWTreeEvent refRoutedEvent, IFWTreeViewModel refViewModel, 
            Dictionary<String, object> mapDynamicParams)
                : base(refRoutedEvent, refViewModel)
        {
            // The caller's dictionary is stored by reference, so later changes to it show through
            // DynamicParameters.
            DynamicParameters = mapDynamicParams;
        }

        #endregion
    }
}
