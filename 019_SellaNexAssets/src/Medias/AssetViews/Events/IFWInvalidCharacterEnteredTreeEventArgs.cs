#region Using


using SellaNex.Assets.AssetViews;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

#endregion

namespace SellaNex.Assets.Medias.AssetViews.Events
{
    /// <summary>
    /// An event called when an invalid character is entered on the keyboard.
    /// </summary>
    public class IFWInvalidCharacterEnteredTreeEventArgs : IFWTreeEventArgs
    {
        #region Events

        /// <summary>
        /// This static variable defines the tree event.
        /// </summary>
        public static IFWTreeEvent INVALID_CHARACTER_ENTERED =
            new IFWTreeEvent("InvalidCharacterEntered", IFWRoutingMode.Bubbling);

        #endregion

        #region Fields

        /// <summary>
        /// The invalid character entered.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the invalid character.",
                DisplayedName = "Invalid character",
                Category = " ",
                IsBrowsable = true)]
        public char InvalidCharacter { get; protected set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refSource">The object which the event comes from.</param>
        /// <param name="refInvalidCharacter">The invalid character entered.</param>
        public IFWInvalidCharacterEnteredTreeEventArgs(IFWTreeViewModel refSource, char refInvalidCharacter) : base(INVALID_CHARACTER_ENTERED, refSource)
        {
            // The setter is protected, so the character is fixed here and can only be changed by a
            // derived class. The event is routed from origin to root through
            // INVALID_CHARACTER_ENTERED.
            InvalidCharacter = refInvalidCharacter;
        }

        #endregion
    }
}
