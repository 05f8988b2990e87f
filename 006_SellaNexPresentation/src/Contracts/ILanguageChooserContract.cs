using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore;

namespace SellaNex.Presentation.Contracts
{
    /// <summary>
    /// Language chooser contract: the languages of the presentation, the default and current ones,
    /// and the change of language.
    /// </summary>
    [IFWContractDefinition(Name = "LanguageChooser")]
    [IFWViewModelInterface(Description = "ILanguageChooserContract", Version = 1.0)]
    public interface ILanguageChooserContract : IIFWActivityContract
    {
        /// <summary>
        /// Language of the presentation.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        string DefaultLanguage { get; }

        /// <summary>
        /// Languages available in the presentation.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        IFWObservableCollection<LanguageVM> Languages { get; }

        /// <summary>
        /// Raised when the Languages collection is replaced.
        /// </summary>
        event IFWPropertyChangedEventHandler<IFWObservableCollection<LanguageVM>> LanguagesChanged;

        /// <summary>
        /// Raised when the current language changes.
        /// </summary>
        event IFWPropertyChangedEventHandler<string> CurrentLanguageChanged;

        /// <summary>
        /// Changes the current language.
        /// </summary>
        /// <param name="language">Resource containing new language</param>
        [IFWViewModelInterfaceMethod(Description = "Changes the current language.")]
        void ChangeLanguage(LanguageVM language);
    }
}
