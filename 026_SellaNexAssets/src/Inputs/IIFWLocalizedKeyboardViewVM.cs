/*
 * Declares a keyboard view model whose current language can be read and set.
 */
using SellaNex.Common;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Inputs
{
  /// <summary>
  /// KeyboardLanguage is exposed to view models but is not browsable in the composer.
  /// </summary>
  public interface IIFWLocalizedKeyboardViewVM
  {
    /// <summary>
    /// Indique la langue actuelle du clavier
    /// </summary>
    [IFWViewModelInterfaceProperty]
    [IFWComposer(Description = "Indicates the language for the keyboard", DisplayedName = " ", Category = " ", IsBrowsable = false)]
    IFWKeyboardLanguage KeyboardLanguage { get; set; }
  }
}
