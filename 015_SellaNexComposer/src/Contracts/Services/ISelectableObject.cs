using System.Windows;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Visuals;

namespace SellaNex.Composer.Contracts.Services
{
    /// <summary>
    /// Interface for selectable objects (view on a presenation asset for example).
    /// </summary>
    public interface ISelectableObject : IIFWReferencable
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        bool IsSelected
        {
            // Setting this changes the selection state shown for the object.
            get;
            // The selection service also sets this while keeping its Selection list up to date.
            set;
        }

        /// <summary>
        /// Gets the select.
        /// </summary>
        /// <value>The select.</value>
        IFWDelegateCommand Select
        {
            // Command that selects this object, for binding from views.
            get;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Gets the model.
        /// </summary>
        /// <returns></returns>
        AbstractModel GetModel();

        /// <summary>
        /// Deletes the asset represented by the ISelectable.
        /// </summary>
        /// <param name="strNewSelectionReferenceTag">the reference to the next object that will be selected</param>
        /// <param name="isPopupAllowed">if the delete might require confirmation popup</param>
        /// <returns>The next object to select</returns>
        ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true);
        #endregion
    }
}
