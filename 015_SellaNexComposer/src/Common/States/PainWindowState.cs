/*
 * Puts a timed message dialog in front of a save, save-as or preview before the composer moves on.
 * When a license instance exists and reports an edition other than "FREE", ExecuteState goes
 * straight to GoToTheNextState. Otherwise it asks the server restrictions service for the "PLAY"
 * or "SAVE" entry, builds a PainWindowVM, starts its countdown and shows it through the dialog
 * service. When that view model raises CancelEvent, GoToTheNextState picks the follow-up state
 * from the type of Arguments. Assigning PainWindowVM unhooks and cancels the old one and hooks the
 * new one, and ExitOverride and Dispose both set it to null to run that cleanup.
 */
using System;
using SellaNex.Events;
using SellaNex.Licensing;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Presentation.Model.Helpers;
using SellaNex.Composer.Common.States.Arguments;
using SellaNex.Presentation.Model.Services;
using CyleRex;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Composer.Contracts.Services;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common.States
{
    public class PainWindowState : ComposerState
    {
        #region Class members

        /// <summary>
        /// Backing field; assign through PainWindowVM so the hook and cancel logic runs.
        /// </summary>
        protected PainWindowVM m_refPainWindowVM;

        #endregion

        #region Properties

        /// <remarks>
        /// Notified: yes (per design)
        /// </remarks>
        public PainWindowVM PainWindowVM
        { 
            get
            {
                return m_refPainWindowVM;
            }

            set
            {
                PainWindowVM refOldValue = m_refPainWindowVM;

                // Assigning the same instance again does nothing.
                if (ValidatePainWindowVMChange(refOldValue, value))
                {
                    m_refPainWindowVM = value;

                    // Old and new are wired before listeners are notified.
                    HandlePainWindowVMChanged(refOldValue, m_refPainWindowVM);

                    NotifyPropertyChanged("PainWindowVM");

                    RaisePainWindowVMChanged(refOldValue, m_refPainWindowVM);
                }
            } 
        }

        #endregion

        #region Events

        #region : PainWindowVMChanged

        /// <summary>
        /// Occurs when <see cref="PainWindowState.PainWindowVM"/> has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PainWindowVM> PainWindowVMChanged;

        /// <summary>
        /// Raise the <see cref="PainWindowState.PainWindowVMChanged"/> events.
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaisePainWindowVMChanged(PainWindowVM refOldValue, PainWindowVM refNewValue)
        {
            if (PainWindowVMChanged != null)
            {
                PainWindowVMChanged(this, new IFWPropertyChangedEventArgs<PainWindowVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Updates the validation status from <see cref="PainWindowVM"/>.  
        /// </summary>
        /// <remarks>
        /// Does test reference comparison only. 
        /// Override to add additional validation on property value change.
        /// </remarks>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New value</param>
        /// <returns>True if the value is valid and synchronized to the View.</returns>
        protected virtual bool ValidatePainWindowVMChange(PainWindowVM refOldValue, PainWindowVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Finalizes change in <see cref="PainWindowVM"/>.  
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandlePainWindowVMChanged(PainWindowVM refOldValue, PainWindowVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Unhooking first means anything the old window raises through CancelEvent during
                // the cancel below no longer reaches OnPainWindowExited.
                refOldValue.CancelEvent -= OnPainWindowExited;
                refOldValue.CancelCommand.Execute(null);
                // Pairs with the AddReference(null) made when this window was assigned.
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference(null);
                refNewValue.CancelEvent += OnPainWindowExited;
            }

        }
        #endregion

        #endregion

        /// <summary>
        /// Closing or cancelling the dialog is the only path that moves this state on once a dialog
        /// is shown.
        /// </summary>
        private void OnPainWindowExited(Object sender, IFWGenericEventArgs<object> args)
        {
            GoToTheNextState();
        }

        #region Constructors

        public PainWindowState()
        {
        }

        #endregion

        #region Methods and event handlers
        void GoToTheNextState()
        {
            // Save arguments are checked first, then save-as, then preview; any other type, or
            // null, falls to RequestGoToPrevious.
            if (Arguments is PainWindowSaveArguments)
            {
                var arg = Arguments as PainWindowSaveArguments;
                // The publish, close and close-composer flags are copied into the workspace save
                // arguments.
                RequestSwitchState(typeof(WorkspaceState), false, new WorkspaceSaveArguments(arg.IsPublishNeeded, arg.IsCloseXPNeeded, arg.IsCloseComposerNeeded));
            }
            else if (Arguments is PainWindowSaveAsArguments)
            {
                RequestSwitchState(typeof(WorkspaceState), false, new WorkspaceSaveAsArguments());
            }
            else if (Arguments is PainWindowRunPreviewArguments)
            {
                // Preview goes on only when the extension command service exists and has a
                // "RunPreview" command; otherwise the composer returns to the previous state.
                if (ServicesLocator != null && ServicesLocator.HasService<IExtensionCommandService>()
                    && ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("RunPreview") != null)
                {
                    // The switch to the workspace is requested before the preview command runs.
                    RequestSwitchState(typeof(WorkspaceState), false, null);

                    // Execute the RunPreview extension command
                    ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("RunPreview").Execute(true);
                }
                else
                {
                    RequestGoToPrevious(false);
                }

            }
            else
            {
                RequestGoToPrevious(false);
            }
        }

        /// <summary>
        /// Returns true only when the service exists, the named entry exists with Display set, and
        /// its fields read without error. displayDuration stays 5 and messageUri stays null on
        /// every false path unless set first; buyURL is read whenever the service exists.
        /// </summary>
        private bool GetMessageInformations(string strPainWindowName, out Uri messageUri, out int displayDuration, out string buyURL)
        {
            messageUri = null;
            displayDuration = 5;
            buyURL = null;

            if (ServicesLocator != null && ServicesLocator.HasService<IServerRestrictionsService>())
            {
                IServerRestrictionsService serverRestrictionsService = ServicesLocator.Resolve<IServerRestrictionsService>();

                var netPainWindow = serverRestrictionsService.GetPainWindow(strPainWindowName);

                buyURL = serverRestrictionsService.GetBuyURL();

                if (netPainWindow != null && netPainWindow.Display)
                {
                    try
                    {
                        displayDuration = netPainWindow.DisplayDuration;

                        // A blank Url leaves messageUri null yet still returns true, so the
                        // caller's null check decides.
                        if (!string.IsNullOrWhiteSpace(netPainWindow.Url))
                            messageUri = new Uri(netPainWindow.Url);
                    }
                    catch (Exception error)
                    {
                        // A bad Url is logged and reported as false, so ExecuteState skips the
                        // dialog and moves on.
                        IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "The URL for the Pain Window is invalid: " + netPainWindow.Url + ". " + error.StackTrace, IFWLogPriority.High);
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Overrides of ComposerState
        protected override void Initialize()
        {
        }

        protected override void EnterOverride()
        {
        }

        /// <summary>
        /// Runs the state operations
        /// </summary>
        public override void ExecuteState()
        {
           
            // A null license instance does not bypass; it falls through to the message lookup.
            if (IFWLicenseService.Instance != null && IFWLicenseService.Instance.EditionLevel != "FREE")
            {
                GoToTheNextState();
                return;
            }

            Uri messageUri;
            int displayDuration = 5;
            // Preview arguments look up the "PLAY" entry; all other arguments look up "SAVE".
            string strMethodUsed = (Arguments is PainWindowRunPreviewArguments) ? "PLAY" : "SAVE";
            string buyURL;

            // The dialog appears only when the lookup succeeds and a message URI was built.
            if (GetMessageInformations(strMethodUsed, out messageUri, out displayDuration, out buyURL) && messageUri != null)
            {
                // The setter hooks CancelEvent on this new view model before the countdown starts.
                PainWindowVM = new PainWindowVM(this)
                {
                    PainWindowMessageUrl = messageUri,
                    BuyUrl = buyURL
                };

                PainWindowVM.TimerDuration = displayDuration;

                PainWindowVM.StartCountdown();

                // Without a dialog service nothing is shown, and the state still waits for
                // CancelEvent to move on.
                if (ServicesLocator != null && ServicesLocator.HasService<IDialogService>())
                {
                    var dialogService = ServicesLocator.Resolve<IDialogService>();
                    dialogService.ShowDialog(PainWindowVM, false, false);
                }
            }
            else
            {
                // No message to show, so the pending action continues at once.
                GoToTheNextState();
            }
        }

        protected override bool ExitOverride()
        {
            // Nulling cancels and releases any open window; returning true means exit is never
            // refused.
            PainWindowVM = null;
            return true;
        }

        protected override void IdleOverride()
        {
        }

        public override void Dispose()
        {
            // Runs the same window cleanup as exit before the base class disposes.
            PainWindowVM = null;
            base.Dispose();
        }
        #endregion
    }
}
