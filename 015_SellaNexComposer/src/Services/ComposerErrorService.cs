/*
 * Turns errors into message boxes through the IDialogService resolved from ServicesLocator on each
 * call. The two-argument NotifyError picks the dialog by exception type. ClosedXMLException and
 * TemporaryDirectoryException get a title and message from ErrorRessourcesHelper with the Composer
 * key. Any other exception falls back to the plain-message overload, and the exception-only
 * overload routes through this same path with a generic message.
 */
using System;
using ServiceLocator = SellaNex.ServicesLocator;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// Implementation of the IIFWErrorService for the composer.
    /// </summary>
    public class ComposerErrorService : ServiceLocator.Interfaces.Error.IIFWErrorService, ServiceLocator.Interfaces.IIFWService
    {
        /// <summary>
        /// Read on every notification, so it must be non-null before any error is reported.
        /// </summary>
        public ServiceLocator.Interfaces.IIFWServicesLocator ServicesLocator { get; protected set; }

        public ComposerErrorService(ServiceLocator.Interfaces.IIFWServicesLocator servicesLocator)
        {
            ServicesLocator = servicesLocator;
        }

        public void NotifyError(string message)
        {
            // Shows a fixed "Composer error" title with the caller's text and an OK action, so any
            // exception details must already be in the message.
            ServicesLocator.Resolve<IDialogService>().ShowMessageBox("Composer error",
                message,
                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                null,
                SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK);
        }

        public void NotifyError(string message, Exception ex)
        {
            // Checks run in order, and the first matching type decides the dialog.
            if (ex is SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException)
            {
                IDialogService serv = this.ServicesLocator.Resolve<IDialogService>();
                string title = ErrorRessourcesHelper.GetTitle(TelveFenErrorCode.Code_10005,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Composer);
                // The file name, column number and a formula hint fill the Code_10005 message; the
                // hint is empty unless HasUnsupportedFormula is set.
                string content = ErrorRessourcesHelper.GetMessage(TelveFenErrorCode.Code_10005,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Composer,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).ExcelFileName,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).ColumnNumber,
                    (ex as SellaNex.Assets.ExternalAssets.Protocols.Excel.ClosedXMLException).HasUnsupportedFormula ? " This column header should not contain a formula." : "");
                serv.ShowMessageBox(title, content, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null, SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction.OK);
            }
            else if (ex is SellaNex.IO.TemporaryDirectoryException)
            {
                IDialogService serv = ServicesLocator.Resolve<IDialogService>();
                string title = ErrorRessourcesHelper.GetTitle(TelveFenErrorCode.Code_10006,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Composer);
                string content = ErrorRessourcesHelper.GetMessage(TelveFenErrorCode.Code_10006,
                    SellaNex.Presentation.Common.Helpers.ErrorRessourcesHelper.ApplicationEnum.Composer,
                    (ex as SellaNex.IO.TemporaryDirectoryException).TemporaryDirectory);
                // The only button is a custom default Exit action, so answering this dialog runs
                // ExitMessageBoxActionDelegate.
                serv.ShowMessageBox(title, content, "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png", null,
                    new SellaNex.Presentation.Common.Interfaces.Dialogs.MessageBoxAction()
                    {
                        Name = "Exit",
                        DisplayName = "Exit",
                        IsDefaultAction = true,
                        Action = ExitMessageBoxActionDelegate
                    });
            }
            else
            {
                string msg = message;
                // Only IFWUserException text reaches the user. For example, "Save failed" with a
                // user exception "Disk full" shows "Save failed\r\nDisk full".
                if (ex is SellaNex.Exceptions.IFWUserException)
                {
                    msg = msg + "\r\n" + ex.Message;
                }

                NotifyError(msg);
            }
        }

        public void NotifyError(Exception ex)
        {
            NotifyError("Unexpected error !", ex);
        }


        /// <summary>
        /// Requests shutdown when a WPF application exists; it returns true either way.
        /// </summary>
        private bool ExitMessageBoxActionDelegate()
        {
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Shutdown();
            }
            return true;
        }

    }
}
