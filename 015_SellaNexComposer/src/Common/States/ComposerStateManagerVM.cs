/*
 * Builds the Composer's state machine by registering each screen state, and turns any request to
 * switch to CloseState into an exit signal. Every other request goes to the base state machine
 * unchanged. Before exiting, it tags the monitoring service with a stop source that depends on the
 * current state.
 */
using SellaNex.Composer.Common.States.Arguments;
using System;
using System.Windows;

namespace SellaNex.Composer.Common.States
{
    public class ComposerStateManagerVM : AbstractStateMachine
    {
        #region fields
        public event EventHandler ExitEvent;
        protected void RaiseExitEvent()
        {
            if (ExitEvent != null)
            {
                ExitEvent(this, null);
            }
        }
        #endregion

        #region constructor

        /// <summary>
        /// Main constructor
        /// </summary>
        public ComposerStateManagerVM()
        {
        }

        #endregion

        #region protected overrides

        /// <summary>
        /// CloseState is not registered; it only works as a marker type checked in
        /// OnSwitchStateRequested.
        /// </summary>
        protected override void RegisterStates()
        {
            RegisterState(new InitializingState());
            RegisterState(new CrashReportState());
            RegisterState(new LoginState());
            RegisterState(new AutoUpdateState());
            RegisterState(new MessagingWindowState());
            RegisterState(new PainWindowState());
            RegisterState(new XPPanelState());
            RegisterState(new CreateProjectState());
            RegisterState(new OpenProjectState());
            RegisterState(new WorkspaceState());
            RegisterState(new PreviewState());
            RegisterState(new FirstTimeVideoState());
            RegisterState(new AboutState());
            RegisterState(new CreditsState());
        }

        protected override void OnSwitchStateRequested(ComposerState sender, SwitchStateRequestedEventArgs args)
        {
            // Requests to close never reach the base class, so no state exit or entry runs. Only
            // ExitEvent is raised, and whoever handles it ends the Composer.
            if (args.NextState == typeof(CloseState))
            {
                if (ServicesLocator != null)
                {
                    if (ServicesLocator.HasService<Monitoring.IIFWMonitoringService>())
                    {
                        // Only the login, XP panel and workspace states set a stop source; closing
                        // from any other state leaves StopSource as it was.
                        if (CurrentState is LoginState)
                            ServicesLocator.Resolve<Monitoring.IIFWMonitoringService>().StopSource = "Login_screen";
                        else if (CurrentState is XPPanelState)
                            ServicesLocator.Resolve<Monitoring.IIFWMonitoringService>().StopSource = "XP_panel";
                        else if (CurrentState is WorkspaceState)
                            ServicesLocator.Resolve<Monitoring.IIFWMonitoringService>().StopSource = "Editing_mode";
                    }
                }

                // Exit Composer
                RaiseExitEvent();
                return;
            }

            base.OnSwitchStateRequested(sender, args);
        }
        #endregion
    }
}
