/*
 * Adapts the general copy-paste service for the HTML5 composer. The group command is the one
 * change: it always reports it cannot run.
 */
namespace SellaNex.Composer.Html5
{
    using SellaNex.Composer.Extensibility.Contracts;
    using SellaNex.Composer.Services;
    using SellaNex.ServicesLocator.Interfaces;

    public class Html5CopyPasteService : CopyPasteService, ICopyPasteService
    {
        public Html5CopyPasteService(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }

        protected override void ExecuteGroupCommand(object refParam)
        {
            // Not Implemented
        }

        /// <summary>
        /// Returning false keeps the group command from ever running, so its empty execute method
        /// is never reached through the normal command check.
        /// </summary>
        protected override bool CanExecuteGroupCommand(object refParam)
        {
            return false;
        }
    }
}
