/*
 * Backs the login dialog: Email and Password are bound from the view, the IDataErrorInfo indexer
 * validates them and records failing fields in errors, and SubmitInfosCommand is enabled only
 * while that list is empty. Submitting calls the license service's Login synchronously behind an
 * optional waiting dialog, then maps the returned code either to a wait cursor or to an error
 * message box whose actions exit the composer or retry the login. Setting Email also rebuilds
 * ForgottenPasswordLink with the encoded address, and the exit paths raise the cancel event before
 * asking the states context to exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using SellaNex.Composer.Common.States;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Common;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Common.Services;
using SellaNex.Licensing;
using System.Windows.Forms;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Net.Mail;
using System.Windows;
using System.Diagnostics;
using Microsoft.Win32;
using System.Web;

namespace SellaNex.Composer.Common.Dialogs
{
    public class LoginDialogVM : Presentation.Common.Interfaces.Dialogs.WindowContent, IDataErrorInfo
    {
        /// <summary>
        /// Set in the constructor after Context; used to resolve the waiting dialog and message box
        /// services.
        /// </summary>
        private IIFWServicesLocator m_refServicesLocator;
        
        protected String m_refEmail;
        public String Email
        {
            get
            {
                return this.m_refEmail;
            }
            set
            {
                var oldValue = m_refEmail;
                this.m_refEmail = value;

                if (m_refEmail != null)
                {
                    m_refEmail = m_refEmail.Replace(" ", "");
                }

                // The forgotten-password link is rebuilt before the Email notification goes out,
                // so a binding that reacts to Email already sees the new link.
                HandleEmailChanged(oldValue, m_refEmail);
                this.NotifyPropertyChanged("Email");
            }
        }

        protected String m_refPassword;
        public String Password
        {
            get
            {
                return this.m_refPassword;
            }
            set
            {
                this.m_refPassword = value;
                this.NotifyPropertyChanged("Password");
            }
        }

        protected ComposerStatesContext m_refContext;

        public ComposerStatesContext Context
        {
            get
            {
                return this.m_refContext;
            }
            set
            {
                // A change goes through only when ValidateContextChange accepts it, which by
                // default rejects the same reference; the new value is then stored, handled,
                // notified and finally reported through ContextChanged with both the old and the
                // new value.
                ComposerStatesContext refOldValue = m_refContext;
                if (ValidateContextChange(refOldValue, value))
                {
                    m_refContext = value;
                    HandleContextChanged(refOldValue, m_refContext);
                    this.NotifyPropertyChanged("Context");
                    RaiseContextChanged(refOldValue, m_refContext);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<ComposerStatesContext> ContextChanged;
        protected void RaiseContextChanged(ComposerStatesContext refOldValue, ComposerStatesContext refNewValue)
        {
            if (ContextChanged != null)
            {
                ContextChanged(this, new IFWPropertyChangedEventArgs<ComposerStatesContext>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Overridable veto for Context changes; returning false keeps the old value and raises no
        /// notification or event.
        /// </summary>
        protected virtual bool ValidateContextChange(ComposerStatesContext refOldValue, ComposerStatesContext refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleContextChanged(ComposerStatesContext refOldValue, ComposerStatesContext refNewValue)
        {
        }

        /// <summary>
        /// Starting value only; HandleEmailChanged replaces it each time Email is set, taking the
        /// server address from configuration.
        /// </summary>
        protected string m_refForgottenPasswordLink = "https://accounts.example/forgotpassword.aspx?email=";
        public string ForgottenPasswordLink
        {
            get
            {
                return this.m_refForgottenPasswordLink;
            }
            set
            {
                this.m_refForgottenPasswordLink = value;
                this.NotifyPropertyChanged("ForgottenPasswordLink");
            }
        }

        /// <summary>
        /// Holds markup of the form [url=address]label[/url] rather than plain text.
        /// </summary>
        protected String m_refCreateAccountText;
        public String CreateAccountText
        {
            get
            {
                return this.m_refCreateAccountText;
            }
            set
            {
                this.m_refCreateAccountText = value;
                this.NotifyPropertyChanged("CreateAccountText");
            }
        }

        protected IFWDelegateCommand m_cmdSubmitInfosCommand;
        public virtual IFWDelegateCommand SubmitInfosCommand
        {
            get
            {
                return this.m_cmdSubmitInfosCommand;
            }
        }

        /// <summary>
        /// Settable from outside; unlike the submit and exit commands, the constructor does not
        /// create it.
        /// </summary>
        public IFWDelegateCommand EnterLicenseKeyCommand { get; set; }

        protected IFWDelegateCommand m_cmdExitComposerCommand;
        public virtual IFWDelegateCommand ExitComposerCommand
        {
           get
           {
               return this.m_cmdExitComposerCommand;
           }
        }

        public IFWDelegateCommand ForgotPasswordCommand { get; set; }

        public LoginDialogVM(ComposerStatesContext context, IIFWServicesLocator refServicesLocator)
        {
            Context = context;
            m_refServicesLocator = refServicesLocator;

            // The registration address is the configured McUrl with a fixed page and query
            // appended, then wrapped in the [url=...] markup for display.
            String registerUrl = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + "/register.aspx?utm_origin=composer&create=1";                        
            CreateAccountText = "[url=" + registerUrl + @"]Create an account[/url]";

            // Submit's CanExecute reads the errors list that the indexer maintains, so the
            // validation state gates this command.
            this.m_cmdSubmitInfosCommand = new IFWDelegateCommand(this.ExecuteSubmitInfosCommand, this.CanExecuteSubmitInfosCommand);
            this.m_cmdExitComposerCommand = new IFWDelegateCommand(this.ExecuteExitComposerCommand, this.CanExecuteExitComposerCommand);
        }

        protected void ExecuteSubmitInfosCommand(object objArguments)
        {
            // Both actions are built up front for the switch below: Exit raises the cancel event
            // and requests an exit, and Retry repeats the login with the same credentials. Each is
            // flagged as default, and each case below passes at most one of them.
            var exitActionMsb = new MessageBoxAction
            {
                Name = "Exit",
                DisplayName = "Exit",
                IsDefaultAction = true,
                Action = ExitMessageBoxActionDelegate
            };

            var retryActionMsb = new MessageBoxAction
            {
                Name = "Retry",
                DisplayName = "Retry",
                IsDefaultAction = true,
                Action = RetryLoginActionDelegate
            };

            // With no license service instance the command does nothing, not even show a message.
            if (IFWLicenseService.Instance != null)
            {
                IWaitingDialogService watingService = null;
                // The waiting dialog is optional; Login still runs when the service is not
                // registered.
                if (m_refServicesLocator.HasService<IWaitingDialogService>())
                {
                    watingService = m_refServicesLocator.Resolve<IWaitingDialogService>();
                    watingService.Show();
                    watingService.SetState("Connecting server");
                }
                
                // Login runs synchronously, so the waiting dialog stays up until it returns and is
                // closed before any message box is shown.
                IFWLicenseCheckResult result = IFWLicenseService.Instance.Login(Email, Password);

                if (watingService != null)
                {
                    watingService.Close();
                }

                // Return codes without a case here leave the method with no message.
                switch (result.ReturnCode)
                {
                    case LicenseCheckCodes.OK:
                        // Success shows no message; this method only switches to the wait cursor.
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;                       
                        break;
                    // The title and text come from ErrorRessourcesHelper keyed by the return code,
                    // and Exit is the only action offered.
                    case LicenseCheckCodes.Error_305:
                        if (m_refServicesLocator != null && m_refServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogServ = m_refServicesLocator.Resolve<IDialogService>();
                            dialogServ.ShowMessageBox(
                                ErrorRessourcesHelper.GetTitle(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer), 
                                ErrorRessourcesHelper.GetMessage(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                new MessageBoxDetails
                                {
                                    ErrorCode = result.ReturnCode.ToString(),
                                    Exception = result.ErrorException
                                },
                                exitActionMsb);
                        }
                        break;
                    // This code offers Cancel and Retry instead of Exit, so the same credentials
                    // can be tried again from the message box.
                    case LicenseCheckCodes.Error_206:
                        if (m_refServicesLocator != null && m_refServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogServ = m_refServicesLocator.Resolve<IDialogService>();
                            dialogServ.ShowMessageBox(
                                ErrorRessourcesHelper.GetTitle(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                ErrorRessourcesHelper.GetMessage(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                new MessageBoxDetails
                                {
                                    ErrorCode = result.ReturnCode.ToString(),
                                    Exception = result.ErrorException
                                },
                                MessageBoxAction.Cancel,
                                retryActionMsb);
                        }
                        break;
                    // Same Exit-only message box as Error_305, with the text looked up for this
                    // code.
                    case LicenseCheckCodes.LICENSE_IS_BANNED:
                        if (m_refServicesLocator != null && m_refServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogServ = m_refServicesLocator.Resolve<IDialogService>();
                            dialogServ.ShowMessageBox(
                                ErrorRessourcesHelper.GetTitle(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                ErrorRessourcesHelper.GetMessage(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                new MessageBoxDetails
                                {
                                    ErrorCode = result.ReturnCode.ToString(),
                                    Exception = result.ErrorException
                                },
                                exitActionMsb
                                );
                        }
                        break;
                    case LicenseCheckCodes.Error_106:
                        if (m_refServicesLocator != null && m_refServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogServ = m_refServicesLocator.Resolve<IDialogService>();
                            dialogServ.ShowMessageBox(
                                ErrorRessourcesHelper.GetTitle(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                ErrorRessourcesHelper.GetMessage(result.ReturnCode, ErrorRessourcesHelper.ApplicationEnum.Composer),
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                new MessageBoxDetails
                                {
                                    ErrorCode = result.ReturnCode.ToString(),
                                    Exception = result.ErrorException
                                },
                                exitActionMsb
                                );
                        }
                        break;
                    // Unlike the other cases, the title and message come from the result itself
                    // rather than from the resource helper, and Cancel is the only action.
                    case LicenseCheckCodes.Error_Other:
                        if (m_refServicesLocator != null && m_refServicesLocator.HasService<IDialogService>())
                        {
                            IDialogService dialogServ = m_refServicesLocator.Resolve<IDialogService>();
                            dialogServ.ShowMessageBox(
                                result.ErrorTitle,
                                result.ErrorMessage,
                                "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png",
                                new MessageBoxDetails
                                {
                                    ErrorCode = result.ReturnCode.ToString(),
                                    Exception = result.ErrorException
                                },
                                MessageBoxAction.Cancel
                                );
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Raises the cancel event before requesting the exit, the same two steps the Exit message
        /// box action performs.
        /// </summary>
        protected void ExecuteExitComposerCommand(object objArguments)
        {
            this.RaiseCancelEvent(null);
            this.Context.RequestExit();
        }

        /// <summary>
        /// Returns true once the exit is requested; the value goes back to whatever invokes the
        /// action.
        /// </summary>
        bool ExitMessageBoxActionDelegate()
        {
            this.RaiseCancelEvent(null);
            this.Context.RequestExit();
            return true;
        }

        /// <summary>
        /// Repeats Login with the current Email and Password behind a topmost waiting dialog. It
        /// returns true on OK; otherwise it closes the waiting dialog and returns false.
        /// </summary>
        bool RetryLoginActionDelegate()
        {
            LicenseCheckCodes returnCode = IFWLicenseService.Instance.CurrentLicenseCheckStatus.ReturnCode;

            IWaitingDialogService watingService = null;
            if (m_refServicesLocator.HasService<IWaitingDialogService>())
            {
                watingService = m_refServicesLocator.Resolve<IWaitingDialogService>();
                watingService.Show();
                watingService.SetTopMost(true);
                watingService.SetState("Retry connection...");
            }

            IFWLicenseCheckResult result = IFWLicenseService.Instance.Login(Email, Password);

            if (result.ReturnCode == LicenseCheckCodes.OK)
            {
                return true;
            }
            else
            {
                if (watingService != null)
                {
                    watingService.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Names of the properties that currently fail validation; the indexer adds and removes
        /// entries, and CanExecuteSubmitInfosCommand allows submit only while it is empty.
        /// </summary>
        List<string> errors = new List<string>();
        /// <summary>
        /// True until the first validation finishes, so an empty Email checked first shows no
        /// message. Any Password check, an Email with an invalid format and the fall-through at the
        /// end of the indexer all clear it.
        /// </summary>
        bool m_bIsFirstErrorTest = true;
        protected virtual bool CanExecuteSubmitInfosCommand(object objArguments)
        {
            return errors.Count == 0;
        }

        protected virtual bool CanExecuteExitComposerCommand(object objArguments)
        {
            return true;
        }

        protected void HandleEmailChanged(string refOldValue, string refNewValue)
        {
            string value = HttpUtility.UrlEncode(refNewValue);
            ForgottenPasswordLink = IFWApplicationConfiguration.GetConfig().TelveFenServerConfiguration.McUrl + @"/forgotpassword.aspx?email=" + value;
        }

        public void GoToForgottenPasswordLink()
        {
            try
            {
                // Process.Start hands the address to the shell's default handler; any failure is
                // logged at high priority instead of reaching the view.
                System.Diagnostics.Process.Start(ForgottenPasswordLink);
            }
            catch (Exception ex)
            {
                IFWLoggerHelper.WriteErrorEntry(null, ex.Message, IFWLogPriority.High);
            }
        }

        #region Data verification
        /// <summary>
        /// There is no object-level error; validation is reported per property through the indexer.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// WPF binding calls this for each validated property. A non-null, non-empty return marks
        /// the field invalid in the view, while the errors list separately drives the submit
        /// button.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName == "Email")
                {
                    // While m_bIsFirstErrorTest is still true, an empty Email skips this block and
                    // reaches the end, which clears the flag, removes Email from errors and
                    // returns null. The first empty check is therefore silent, and later ones show
                    // the message.
                    if (string.IsNullOrEmpty(this.Email))
                    {
                        if (!m_bIsFirstErrorTest)
                        {
                            if (!errors.Contains(columnName))
                                errors.Add(columnName);
                            return "Please enter an email";
                        }
                    }
                    else if (string.IsNullOrEmpty(Email.Trim()))
                    {
                        // Reached only for whitespace other than spaces, such as a tab, because
                        // the setter already strips spaces.
                        if (!m_bIsFirstErrorTest)
                        {
                            if (!errors.Contains(columnName))
                                errors.Add(columnName);
                            return "Please enter an email";
                        }
                    }
                    else
                    {
                        try
                        {
                            MailAddress m = new MailAddress(Email);
                            if(m != null && !string.IsNullOrEmpty(m.Host))
                            {
                                if (!m.Host.Contains('.') || (m.Host.Count(x => x == '.') == 1 && m.Host.EndsWith(".")))
                                {
                                    m_bIsFirstErrorTest = false;
                                    if (!errors.Contains(columnName))
                                        errors.Add(columnName);
                                    return "Please enter a valid email.";
                                }
                            }                            
                        }
                        catch
                        {
                            m_bIsFirstErrorTest = false;
                            if (!errors.Contains(columnName))
                                errors.Add(columnName);
                            return "Please enter a valid email.";
                        }
                    }
                }
                else if (columnName == "Password")
                {
                    // Checking Password ends Email's silent first check as well.
                    m_bIsFirstErrorTest = false;
                    if (string.IsNullOrEmpty(Password))
                    {
                        m_bIsFirstErrorTest = false;
                        if (!errors.Contains(columnName))
                            errors.Add(columnName);

                        // WPF treats an empty string as no error, so no message is shown, yet
                        // Password stays in errors and submit remains disabled.
                        return "";
                    }
                }

                // Reached when the checked field is valid, when an empty Email is in its silent
                // first check, and for any other property name; removing a name that is not in the
                // list changes nothing.
                m_bIsFirstErrorTest = false;
                errors.Remove(columnName);
                return null;
            }
        }
        #endregion
    }
}
