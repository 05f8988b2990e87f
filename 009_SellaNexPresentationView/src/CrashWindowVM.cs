/*
 * Backs the crash dialog. It holds the crash information, the user's comment and email, and the
 * title and two message lines shown to the user. Assigning CrashInformations rebuilds those texts,
 * so it must be set before the dialog is shown or any command runs. YesCommand hands the report to
 * the application's SendCrashReport and archives it locally if that throws. NoCommand archives it
 * without sending. Both then delete the crash log file and raise Close, which tells the hosting
 * view to close, while FaqCommand opens a fixed web address through the shell.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.View
{
    /// <summary>
    /// This view model displays an error occuring in the software
    /// </summary>
    public class CrashWindowVM : IFWViewModel
    {
        /// <summary>
        /// Archive location given at construction. It is passed to IFWCrashLogHelper.ArchiveLog by
        /// No and by the failure path of Yes.
        /// </summary>
        private readonly string m_refArchivedCrashPath = null;
        private string m_strComment = null;
        private string m_strEmail = null;

        /// <summary>
        /// Written only by UpdateMessages and exposed through read-only properties, so these texts
        /// change only when CrashInformations is reassigned.
        /// </summary>
        private string m_strWindowTitle = null;
        private string m_strWindowMessage = null;
        private string m_strWindowMessage2 = null;

        private IFWCrashInformations m_refCrashInfos = null;
        private readonly IFWApplication m_refApplication = null;

        #region Properties

        /// <summary>
        /// Gets or sets the crash information 
        /// </summary>
        public IFWCrashInformations CrashInformations
        {
            get { return m_refCrashInfos; }
            // Raises the notification, then recomputes the title and messages. The value must not
            // be null, because UpdateMessages reads its Exception at once.
            set
            {
                m_refCrashInfos = value;
                NotifyPropertyChanged("CrashInformations");
                UpdateMessages();
            }
        }

        /// <summary>
        /// Comment of the user on the crash
        /// </summary>
        public string Comment
        {
            get { return m_strComment; }
            set
            {
                m_strComment = value;
                NotifyPropertyChanged("Comment");
            }
        }

        /// <summary>
        /// Gets or sets user email
        /// </summary>
        public string Email
        {
            get { return m_strEmail; }
            set
            {
                m_strEmail = value;
                NotifyPropertyChanged("Email");
            }
        }

        /// <summary>
        /// Gets the window title
        /// </summary>
        public string WindowTitle
        {
            get { return m_strWindowTitle; }
        }

        /// <summary>
        /// Gets the window message
        /// </summary>
        public string WindowMessage
        {
            get { return m_strWindowMessage; }
        }

        /// <summary>
        /// Gets he second window message
        /// </summary>
        public string WindowMessage2
        {
            get { return m_strWindowMessage2; }
        }

        /// <summary>
        /// Gets the services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; private set; }

        bool m_allowContact;
        public bool AllowContact
        {
            get { return m_allowContact; }
            set
            {
                m_allowContact = value;
                NotifyPropertyChanged("AllowContact");
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised at the end of both Yes and No, after the log file is removed; subscribers receive
        /// null as the EventArgs.
        /// </summary>
        public event EventHandler Close;

        private void RaiseCloseEvent()
        {
            // Copies the delegate first, so an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            var handler = Close;
            if (handler != null)
            {
                handler(this, null);
            }
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="application">The application</param>
        /// <param name="archivedCrashPath">The path for crash archive</param>
        public CrashWindowVM(IFWApplication application, string archivedCrashPath)
        {
            // application must not be null: its ServicesLocator is read here once and kept for
            // logging, and SendCrashReport is called on it later.
            m_refApplication = application;
            ServicesLocator = application.ServicesLocator;

            m_refArchivedCrashPath = archivedCrashPath;
        }

        #endregion

        #region Commands

        private ICommand m_faqCommand;
        /// <summary>
        /// Faq command
        /// </summary>
        public ICommand FaqCommand
        {
            get
            {
                // Built on first read and then reused, so every binding gets the same command
                // instance; YesCommand and NoCommand follow the same pattern.
                if (m_faqCommand == null)
                {
                    m_faqCommand = new IFWDelegateCommand(ExecuteFaqCommand);
                }
                return m_faqCommand;
            }
        }

        private ICommand m_yesCommand;
        /// <summary>
        /// Yes command
        /// </summary>
        public ICommand YesCommand
        {
            get
            {
                if (m_yesCommand == null)
                {
                    m_yesCommand = new IFWDelegateCommand((Yes));
                }
                return m_yesCommand;
            }
        }

        private ICommand m_noCommand;
        /// <summary>
        /// No command
        /// </summary>
        public ICommand NoCommand
        {
            get
            {
                if (m_noCommand == null)
                {
                    m_noCommand = new IFWDelegateCommand((No));
                }
                return m_noCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the NoCommand : does not send the report
        /// </summary>
        /// <param name="o">Object</param>
        private void No(object o)
        {
            //Archive logs
            IFWCrashLogHelper.ArchiveLog(m_refArchivedCrashPath, CrashInformations);
            //Remove logs
            IFWCrashLogHelper.RemoveLog(CrashInformations.LogFile);

            //Raise close
            RaiseCloseEvent();
        }

        /// <summary>
        /// Executes the YesCommand : sends the report
        /// </summary>
        /// <param name="o">Object</param>
        private void Yes(object o)
        {
            //Send crash report
            try
            {
                // With a null ServicesLocator nothing is sent and no exception occurs. The flow
                // then goes straight to log removal and Close, without archiving.
                if (ServicesLocator != null)
                    m_refApplication.SendCrashReport(CrashInformations, false, Comment);
            }
            catch (Exception)
            {
                //Archive crash
                IFWCrashLogHelper.ArchiveLog(m_refArchivedCrashPath, CrashInformations);

                // Reached for any exception from SendCrashReport, after the crash has already been
                // archived. This modal box blocks until the user dismisses it, and only then is
                // the failure logged.
                MessageBox.Show("An error happened when sending the crash report. The crash report has been archived.",
                    "Unable to send the crash report");

                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "INFO : Unable to send crash report.",
                            IFWLogPriority.Medium);
            }
            //Remove logs
            IFWCrashLogHelper.RemoveLog(CrashInformations.LogFile);

            //Raise close
            RaiseCloseEvent();
        }

        /// <summary>
        /// Executes the FaqCommand
        /// </summary>
        /// <param name="o">Object</param>
        private void ExecuteFaqCommand(object o)
        {
            try
            {
                const string url = "http://www.vendor.example/privacy-policy/";

                // Process.Start hands the address to the shell's default handler. Any failure
                // here, such as no handler being registered, is logged instead of reaching the UI.
                Process.Start(url);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Error calling FAQ", ex,
                    IFWLogPriority.Medium);
            }
        }

        /// <summary>
        /// Creates window message and title
        /// </summary>
        private void UpdateMessages()
        {
            // Exception is matched as text. Any exception string containing
            // "OutOfMemoryException", for example one naming System.OutOfMemoryException, selects
            // the out-of-memory wording. Every other case, including a null Exception, gets the
            // generic critical-error wording, and both prefix ProductName to the title.
            if (CrashInformations.Exception != null &&
                CrashInformations.Exception.Contains("OutOfMemoryException"))
            {
                m_strWindowTitle = m_refCrashInfos.ProductName + " ran out of memory";
                m_strWindowMessage = m_refCrashInfos.ProductName + " ran OUT OF MEMORY";
                m_strWindowMessage2 = "If the problem persists, please contact the support : http://support.vendor.example";
            }
            else
            {
                m_strWindowTitle = m_refCrashInfos.ProductName + " encountered a critical error";
                m_strWindowMessage = "We are very sorry for this inconvenience.";
                m_strWindowMessage2 = "Please help us to improve our product by sending us this error report.";
            }
        }
        #endregion
    }
}
