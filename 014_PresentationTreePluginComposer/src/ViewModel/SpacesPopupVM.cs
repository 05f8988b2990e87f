/*
 * Holds the content of a popup window created with the normal window type, kept hidden until
 * something sets IsVisible.
 */
namespace PresentationTree.Plugin.Composer.ViewModel
{
    using SellaNex.Composer.Common;
    using SellaNex.Composer.Common.Interfaces.Services;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.Presentation.Common.Interfaces.Dialogs;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Sequences;
    using SellaNex.ServicesLocator.Interfaces;

    public class SpacesPopupVM : WindowContent
    {
        #region Constructors

        public SpacesPopupVM() : base(WindowType.Normal)
        {
            // The popup starts hidden and only appears once it is shown.
            this.IsVisible = false;
        }

        #endregion
    }
}
