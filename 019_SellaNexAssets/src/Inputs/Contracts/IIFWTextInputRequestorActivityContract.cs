/*
 * Declares the contract for an activity that collects text. It holds the entered Text with a
 * read-only IsTextValidated flag and the rules on accepted input: CharacterType,
 * MaxCharacterNumber, a UseCustomRegex flag and a settable Regex. It also offers four
 * Direct-routed tree events for text changes and validation outcomes, plus SetText and two
 * validity checks. IsTextValidated, UseCustomRegex, CharacterTypeRegEx, IsCharacterValid and
 * IsTextValid carry no attributes, unlike the other members.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Medias.AssetViews.Events;
using SellaNex.Attributes;
using SellaNex.MVVM.Contracts;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.Text.RegularExpressions;

namespace SellaNex.Assets.Inputs.Contracts
{
    /// <summary>
    /// Text input requestor activity contract
    /// </summary>
    [IFWComposer(DisplayedName = "Text input requestor activity", IsBrowsable = true, Description = "Text input requestor activity contract")]
    [IFWContractDefinition(Name = "Text input requestor activity")]
    [IFWViewModelInterface(Version = 1.0, Description = "IIFWTextInputRequestorActivityContract")]
    public interface IIFWTextInputRequestorActivityContract  : IIFWActivityContract
    {
        #region Properties

        /// <summary>
        /// Text can be written both through this setter and through SetText, which is also exposed
        /// as a browsable action; the contract does not say how either relates to validation.
        /// </summary>
        [IFWComposer(DisplayedName = "Text", Description = "Indicates the entered text", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        string Text
        {
            get;
            set;
        }

        /// <summary>
        /// No setter is declared, so callers can read this flag but cannot reset it through the
        /// contract.
        /// </summary>
        bool IsTextValidated
        {
            get;
        }

        [IFWComposer(DisplayedName = "CharacterType", Description = "Indicates the expected character type in this field", Category = "Text", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        IFWTextInputCharacterType CharacterType { get; set; }

        /// <summary>
        /// The type places no range on this int, so zero and negative values are not excluded by
        /// the contract itself.
        /// </summary>
        [IFWComposer(DisplayedName = "MaxCharacterNumber", Description = "Indicates the maximum number of characters allowed in this field", Category = "Text", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        int MaxCharacterNumber { get; set; }

        /// <summary>
        /// UseCustomRegex and CharacterTypeRegEx are settable but have none of the IFWComposer or
        /// view-model attributes that CharacterType and MaxCharacterNumber carry.
        /// </summary>
        bool UseCustomRegex { get; set; }

        Regex CharacterTypeRegEx { get; set; }

        #endregion //Properties

        #region Events

        /// <summary>
        /// Occurs when [text changed].
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Text Changed")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler<string, string> TextChanged;

        /// <summary>
        /// Occurs when [invalid character entered].
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Invalid character entered")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWInvalidCharacterEnteredTreeEventHandler InvalidCharacterEntered;

        /// <summary>
        /// Occurs when [invalid text entered].
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Invalid text entered")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler InvalidTextEntered;

        /// <summary>
        /// Occurs when [text validated].
        /// </summary>
        [IFWViewModelInterfaceEvent(Description = "Text validated")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        event IFWTreeEventHandler TextValidated;

        #endregion //Events

        #region Methods

        [IFWComposer(DisplayedName = "Set text", Description = "Set the text in the field", Category = "Actions", SubCategory = " ", Family = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Set the text in the field")]
        void SetText([IFWComposer(DisplayedName = "New text")][IFWViewModelInterfaceMethodArgument(Description = "New text")] string bParameter);

        /// <summary>
        /// IsCharacterValid judges a single char, while IsTextValid takes no argument and so can
        /// only judge text the implementation already holds.
        /// </summary>
        bool IsCharacterValid(char refCharacter);

        bool IsTextValid();
        #endregion //Methods

    }
}
