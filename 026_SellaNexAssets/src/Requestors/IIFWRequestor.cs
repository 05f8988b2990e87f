using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using System;
using System.ComponentModel;

namespace SellaNex.Assets.Requestors
{
    #region States

    /// <summary>
    /// A requestor normally goes from eIdle to eRequesting and ends in eResolved or eError.
    /// </summary>
    public enum IFWRequestorStates
    {
        eIdle,
        eRequesting,
        eResolved,
        eError
    }

    #endregion

    /// <summary>
    /// Defining an interface for requestor taking some time to resolve their request
    /// </summary>
    [IFWViewModelInterface(Description="IIFWRequestor",Version=1.0)]
    public interface IIFWRequestor
    {
        #region Properties

        /// <summary>
        /// Returns the requestor's current state.
        /// Can only be read
        /// </summary>
        [IstarSync(skip = true)]
        [Category("Component|Properties")]
        IFWRequestorStates RequestState
        {
            // Read only, so consumers observe progress while the implementation alone drives the
            // transitions.
            get;
        }

        #endregion
    }
}
