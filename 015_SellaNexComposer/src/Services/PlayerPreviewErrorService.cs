/*
 * Reports preview-player errors as message boxes through the IDialogService resolved from the
 * locator on each call. In both the two-argument and the exception-only overloads, a
 * ClosedXMLException gets the Code_10005 title and message built with the Player key. Every other
 * case shows a "Preview error" box through a longer ShowMessageBox overload that passes two extra
 * true flags. The overloads do not call each other, so each branch builds its own dialog, and a
 * change to one must be copied to the others by hand.
 */
using System;
using ServiceLocator = SellaNex.ServicesLocator;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Implementation of the IIFWErrorService for the player.
    /// </summary>
    public class PlayerPreviewErrorService : ServiceLocator.Interfaces.Error.IIFWErrorService, ServiceLocator.Interfaces.IIFWService
    {
        /// <summary>
        /// Assigned by the constructor and read on every notification to resolve the dialog
        /// service.
        /// </summary>
        public ServiceLocator.Interfaces.IIFWServicesLocator ServicesLocator { get; protected set; }

        public PlayerPreviewErrorService(ServiceLocator.Interfaces.IIFWServicesLocator servicesLocator)
        {
            ServicesLocator = servicesLocator;
        }

        /// <summary>
        /// The caller's message is used only in the fallback branch; for a ClosedXMLException it is
        /// replaced by the resource text.
        /// </summary>
        public void NotifyError(string message, Exception ex)
        {
            if (ex is SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException)
            {
                IDialogService serv = ServicesLocator.Resolve<IDialogService>();
                // The Player application key selects the preview's variant of the Excel
                // column error title and message.
                string title = ErrorRessourcesHelper.GetTitle(TelveFenErrorCode.Code_10005,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Player);
                string content = ErrorRessourcesHelper.GetMessage(TelveFenErrorCode.Code_10005,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Player,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).ExcelFileName,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).ColumnNumber,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).HasUnsupportedFormula ? " This column header should not contain a formula." : "");
                // Uses the shorter ShowMessageBox overload without the two true flags that the
                // fallback branches pass.
                serv.ShowMessageBox(title, content, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK);
            }

            else
            {
                // The exception text is appended on a new line only for IFWUserException; for
                // example, "Load failed" plus "File locked" gives "Load failed\r\nFile locked".
                string msg = message;
                if (ex is SellaNex.Exceptions.IFWUserException)
                {
                    msg = msg + "\r\n" + ex.Message;
                }
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Preview error",
                    msg,
                    "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", true, true,
                    null,
                    SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK);
            }
        }

        /// <summary>
        /// Shows the text exactly as given, with the same title and flags as the fallback branches.
        /// </summary>
        public void NotifyError(string message)
        {
            ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Preview error",
                message,
                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", true, true,
                null,
                SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK);
        }

        /// <summary>
        /// Repeats the ClosedXMLException branch rather than calling the two-argument overload, so
        /// the two branches must be kept in step.
        /// </summary>
        public void NotifyError(Exception ex)
        {
            if (ex is SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException)
            {
                IDialogService serv = ServicesLocator.Resolve<IDialogService>();
                string title = ErrorRessourcesHelper.GetTitle(TelveFenErrorCode.Code_10005,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Player);
                string content = ErrorRessourcesHelper.GetMessage(TelveFenErrorCode.Code_10005,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Player,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).ExcelFileName,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).ColumnNumber,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).HasUnsupportedFormula ? " This column header should not contain a formula." : "");
                serv.ShowMessageBox(title, content, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK);
            }

            else
            {
                // Default text for any other exception. For an IFWUserException, the exception
                // message replaces this text instead of being appended to it, unlike the
                // two-argument overload.
                string msg = "Unexpected error !";
                if (ex is SellaNex.Exceptions.IFWUserException)
                {
                    msg = ex.Message;
                }
                ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Preview error",
                    msg,
                    "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", true, true,
                    null,
                    SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK);
            }
        }
    }
}
