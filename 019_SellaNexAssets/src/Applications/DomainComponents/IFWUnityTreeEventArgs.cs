/*
 * Extends a tree event argument type with five free-form string values. The constructor passes the
 * tree event and view model to the base class, then copies the five strings in. Because the
 * setters are protected, the values can afterwards be reassigned only from within this class or a
 * derived class.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Applications.DomainComponents
{
    public class IFWUnityTreeEventArgs : IFWTreeEventArgs
    {
        #region Properties

        /// <summary>
        /// All five properties carry the same two attributes and differ only in description and
        /// displayed name. Every one has a category of a single space and is marked browsable.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "First generic parameter.", DisplayedName = "Parameter 1", Category = " ", IsBrowsable = true)]
        public string Parameter1 { get; protected set; }

        [IFWComposer(Description = "Second generic parameter.", DisplayedName = "Parameter 2", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public string Parameter2 { get; protected set; }

        [IFWComposer(Description = "Third generic parameter.", DisplayedName = "Parameter 3", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public string Parameter3 { get; protected set; }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Fourth generic parameter.", DisplayedName = "Parameter 4", Category = " ", IsBrowsable = true)]
        public string Parameter4 { get; protected set; }

        [IFWComposer(Description = "Fifth generic parameter.", DisplayedName = "Parameter 5", Category = " ", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public string Parameter5 { get; protected set; }

        #endregion

        #region  Constructor

        /// <summary>
        /// Generates a new instance of IFWUnityTreeEventArgs.
        /// </summary>
        /// <param name="refTreeEvent">The ref tree event.</param>
        /// <param name="refViewModel">The ref view model.</param>
        public IFWUnityTreeEventArgs(IFWTreeEvent refTreeEvent, IFWTreeViewModel refViewModel, string strParameter1, string strParameter2, string strParameter3, string strParameter4, string strParameter5)
            : base(refTreeEvent, refViewModel)
        {
            // Values are stored exactly as given, with no null or empty check, so a null argument
            // leaves the matching property null.
            Parameter1 = strParameter1;
            Parameter2 = strParameter2;
            Parameter3 = strParameter3;
            Parameter4 = strParameter4;
            Parameter5 = strParameter5;
        }

        #endregion
    }
}
