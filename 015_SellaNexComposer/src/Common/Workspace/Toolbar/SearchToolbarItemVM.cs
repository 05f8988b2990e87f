/*
 * Opens an online documentation search for the text passed to the command, then reports the
 * search. The command's argument is URL-encoded, substituted into a query URL and handed to
 * Process.Start. Both the error dialog and the report get their services from ServicesLocator,
 * which Load sets. A failed launch is shown to the user in a message box. A failed report is only
 * written to the debug log, so neither failure escapes the command.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Diagnostics;
using System.Web;

namespace SellaNex.Composer.Common.Workspace.Toolbar
{
    public class SearchToolbarItemVM : ToolbarItemVM, IIFWServicesClient
    {
        public IIFWServicesLocator ServicesLocator { get; set; }
        /// <summary>
        /// Bound from the view; the command parameter is expected to be the search text as a
        /// string.
        /// </summary>
        public IFWDelegateCommand SearchOnlineDocumentationCommand { get; protected set; }

        public SearchToolbarItemVM()
        {
            SearchOnlineDocumentationCommand = new IFWDelegateCommand(ExecuteSearchOnlineDocumentation);
        }

        /// <summary>
        /// Keeps the locator so the command handler can later resolve the dialog and report
        /// services.
        /// </summary>
        public override void Load(IIFWServicesLocator services)
        {
            base.Load(services);

            this.ServicesLocator = services;
        }

        private void ExecuteSearchOnlineDocumentation(object input)
        {
            string param = input as string;
            // Null, non-string or whitespace-only input returns at once, with no browser launch
            // and no report.
            if (string.IsNullOrWhiteSpace(param))
            {
                return;
            }

            try
            {
                string URL = "http://support.example/search?q={param}&t=f&recommend=1";
                // Encoding before substitution stops spaces or '&' from splitting the query; for
                // example "a b&c" becomes "a+b%26c".
                param = HttpUtility.UrlEncode(param);
                URL = URL.Replace("{param}", param);
                Process.Start(URL);
            }
            catch (Exception e)
            {
                // A launch failure is turned into a message box that carries the exception
                // details, instead of being thrown.
                IDialogService dialogService = ServicesLocator.Resolve<IDialogService>();
                dialogService.ShowMessageBox(
                    "Error",
                    "Can't search online documentation",
                    "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                    new MessageBoxDetails
                    {
                        Exception = e
                    },
                    MessageBoxAction.OK);
            }

            // Runs whether or not the launch succeeded; once the encoding step has run, param
            // holds the encoded text, so that is what gets reported.
            try
            {
                ServicesLocator.Resolve<Network.IIFSClientService>().SendReport("SEARCH_HELP", 0, param);
            }
            catch (Exception e)
            {
                // A reporting failure is logged at debug level and goes no further, so the user
                // never sees it.
                SellaNex.Helpers.IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Can't send report for search action. Error: " + e, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.Medium);
            }
        }
    }
}
