/*
 * Sets the contract for a keyboard system-button view model. It adds five settable flags,
 * recording whether Shift, Ctrl, Alt, AltGr or Maj is pressed. It also inherits the view-model,
 * property-change notification and disposal contracts.
 */
using System.ComponentModel;
using SellaNex.MVVM.Contracts;
using SellaNex.Interfaces;

namespace SellaNex.Controls.Common
{
    public interface IIFWKeyboardSystemButtonViewModel : IIFWViewModel, INotifyPropertyChanged, IIFWDisposable
    {
        #region Properties
        /// <summary>
        /// Every property carries the same two attributes, and only the description differs between
        /// them. The composer attribute sets IsBrowsable to false and gives a single space for
        /// DisplayedName and Category.
        /// </summary>
        [Attributes.IFWComposerAttribute(IsBrowsable = false, Description = "Indicates if shift key has been pressed", DisplayedName = " ", Category = " ")]
        [MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute()]
        bool IsShiftPressed { get; set; }

        [Attributes.IFWComposerAttribute(IsBrowsable = false, Description = "Indicates if ctrl key has been pressed", DisplayedName = " ", Category = " ")]
        [MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute()]
        bool IsCtrlPressed { get; set; }

        [Attributes.IFWComposerAttribute(IsBrowsable = false, Description = "Indicates if alt key has been pressed", DisplayedName = " ", Category = " ")]
        [MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute()]
        bool IsAltPressed { get; set; }

        [Attributes.IFWComposerAttribute(IsBrowsable = false, Description = "Indicates if altGr key has been pressed", DisplayedName = " ", Category = " ")]
        [MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute()]
        bool IsAltGrPressed { get; set; }

        [Attributes.IFWComposerAttribute(IsBrowsable = false, Description = "Indicates if maj key has been pressed", DisplayedName = " ", Category = " ")]
        [MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute()]
        bool IsMajPressed { get; set; }
        #endregion
    }
}
