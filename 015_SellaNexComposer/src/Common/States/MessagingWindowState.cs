using System;
using System.Diagnostics;
using System.Windows;
using CyleRex;
using SellaNex.Composer.Common.Dialogs;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Settings;
using SellaNex.ServicesLocator.Interfaces.Logger;


namespace SellaNex.Composer.Common.States
{
    /// <summary>
    /// Represents a class that allows to show a <see cref="MessagingWindowVM"/> 
    /// which displays specific messages comming from a server.
    /// </summary>
    public class MessagingWindowState : ComposerState
    {
        #region MessagingWindowMenu constants and globals.

        /// <summary>
        /// Represents the header of the messaging window menu.
        /// </summary>
        private const string HIDE_MESSAGING_WINDOW = "Hide messaging window at launch";

        /// <summary>
        /// Represents the header of the messaging window menu.
        /// </summary>
        private const string SHOW_MESSAGING_WINDOW = "Show messaging window at launch";

        /// <summary>
        /// Represents the token which identifies the menu item which toggles the visibility of the Messaging Window.
        /// </summary>
        private const string MESSAGING_WINDOW_VISIBILITY_TOKEN = "MESSAGING_WINDOW_VISIBILITY";

        #endregion //MessagingWindowMenu constants and globals.

        #region MessagingWindowVM

        /// <summary>
        /// Validates whether the new value of MessagingWindowVM is authorized or not. 
        /// Returns true if allowed, otherwise returns false.
        /// </summary>
        /// <param name="refOldValue">The current value.</param>
        /// <param name="refRequestedValue">The new value.</param>
        /// <returns>True: new value is accepted ; False: new value is rejected.</returns>
        protected virtual bool ValidateMessagingWindowVMChange( MessagingWindowVM refOldValue, MessagingWindowVM refRequestedValue )
        {
            // Rejecting an equal reference keeps a repeated assignment from cancelling and
            // re-subscribing the same window model.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle the new value of MessagingWindowVM when it is accepted.
        /// </summary>
        /// <param name="refOldValue">The previous value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleMessagingWindowVMChanged( MessagingWindowVM refOldValue, MessagingWindowVM refNewValue )
        {
            if( null != refOldValue )
            {
                // Unsubscribe before cancelling, so that cancelling the old window does not call
                // OnMessagingWindowExited and switch state a second time.
                refOldValue.CancelEvent -= OnMessagingWindowExited;
                // The old window is cancelled before its reference is released, so a replaced or
                // cleared window model stops its countdown and closes rather than staying open
                // unowned.
                refOldValue.CancelCommand.Execute( null );
                refOldValue.RemoveReference();
            }
            if( null != refNewValue )
            {
                // Each accepted window model gets exactly one AddReference here, matched by the
                // RemoveReference above when it is replaced or set to null.
                refNewValue.AddReference();
                refNewValue.CancelEvent += OnMessagingWindowExited;
            }
        }

        /// <summary>
        /// This protected member stores the value of the property <see cref="MessagingWindowVM" />.
        /// Default value 'default (MessagingWindowVM)'.
        /// </summary>
        protected MessagingWindowVM m_refMessagingWindowVM;

        /// <summary>
        /// Handle the changes on the property <see cref="MessagingWindowVM" />. 
        /// Gets or sets the 'MessagingWindowVM'
        /// </summary>
        /// <remarks>This property should only be used by the UI, for everything else on the GUI, use the specific property.</remarks>
        public MessagingWindowVM MessagingWindowVM
        {
            get
            {
                return m_refMessagingWindowVM;
            }
            set
            {
                // The order below matters: the field is stored before the handler runs, so
                // handlers and listeners that read the property already see the new value.
                MessagingWindowVM refOldValue = m_refMessagingWindowVM;
                // If the new value is correct so it need to be accepted.
                if (ValidateMessagingWindowVMChange(refOldValue, value))
                {
                    // store the last value.
                    m_refMessagingWindowVM = value;
                    // Handling the changes.
                    HandleMessagingWindowVMChanged(refOldValue, m_refMessagingWindowVM);
                    // Notify the UI.
                    NotifyPropertyChanged("MessagingWindowVM");
                    // Raise the event regarding the change.
                    RaiseMessagingWindowVMChanged(refOldValue, m_refMessagingWindowVM);
                }
            }
        }

        /// <summary>
        /// The member that handle the event when the value of <see cref="MessagingWindowVM" /> is changed.
        /// 'MessagingWindowVM'
        /// </summary>
        public event IFWPropertyChangedEventHandler<MessagingWindowVM> MessagingWindowVMChanged;

        /// <summary>
        /// Raises the event <see cref="MessagingWindowVMChanged"/> when the property <see cref="MessagingWindowVM"/> has change.
        /// </summary>
        /// <param name="refOldValue">The previous value submit to the handler.</param> 
        /// <param name="refNewValue">The new value submit the the handler.</param> 
        protected void RaiseMessagingWindowVMChanged( MessagingWindowVM refOldValue, MessagingWindowVM refNewValue )
        {
            if( null != MessagingWindowVMChanged )
            {
                MessagingWindowVMChanged( this, new IFWPropertyChangedEventArgs<MessagingWindowVM>( refOldValue, refNewValue ) );
            }
        }
        #endregion MessagingWindowVMvalue.

        #region SkipMessagingWindow

        #region SkipMessagingWindow

        /// <summary>
        /// Validates whether the new value of SkipMessagingWindow is authorized or not. 
        /// Returns true if allowed, otherwise returns false.
        /// </summary>
        /// <param name="refOldValue">The current value.</param>
        /// <param name="refRequestedValue">The new value.</param>
        /// <returns>True: new value is accepted ; False: new value is rejected.</returns>
        protected virtual bool ValidateSkipMessagingWindowChange( bool refOldValue, bool refRequestedValue )
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle the new value of SkipMessagingWindow when it is accepted.
        /// </summary>
        /// <param name="refOldValue">The previous value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleSkipMessagingWindowChanged( bool refOldValue, bool refNewValue )
        {
            // Every accepted change is copied into the persisted setting, so toggling from the
            // menu is saved as the user's choice for the next launch.
            m_refSkipMessagingWindowSavedState = refNewValue;
            // The header shows the action the menu would perform: when the window is skipped it
            // offers to show it, otherwise to hide it.
            if( null != ServicesLocator && ServicesLocator.HasService<IMainMenuService>() )
            {
                if( refNewValue )
                {
                    ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader( MESSAGING_WINDOW_VISIBILITY_TOKEN, SHOW_MESSAGING_WINDOW );
                }
                else
                {
                    ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader( MESSAGING_WINDOW_VISIBILITY_TOKEN, HIDE_MESSAGING_WINDOW );
                }
            }
        }

        /// <summary>
        /// This protected member stores the value of the property <see cref="SkipMessagingWindow" />.
        /// </summary>
        protected bool m_refSkipMessagingWindow;

        /// <summary>
        /// I will open the messaging window normally or not?
        /// If you set this value to true or 1 then I will not open the messaging window.
        /// If you set this value to false or 0 then I will open the messaging window.
        /// </summary>
        [IFWFieldSetting( Name = "SkipMessagingWindow", DefaultValue = false )]
        private bool m_refSkipMessagingWindowSavedState;

        /// <summary>
        /// Restore the visibility of the MessagingWindow,
        /// The visibility was hidden temporarly with this checkbox
        /// "Messaging Window is visible at Launch" in "Windows" Menu.
        /// Polyvalent Method:
        /// - Used in ComposerState to close the MessagingWindowVM.
        /// - Used in MessagingWindowState to call back at the normal state of the
        ///   MessagingWindowVM when the state MessagingWindowState begin/end.
        /// </summary>
        protected void RestoreVisibility()
        {
            // Re-applies the persisted choice through the property, so the menu header and change
            // event follow it; if the property already holds that value, the validation rejects it
            // and nothing is raised.
            if( m_refSkipMessagingWindowSavedState )
            {
                SkipMessagingWindow = true;
            }
            else
            {
                SkipMessagingWindow = false;
            }
        }

        /// <summary>
        /// Gets or sets the 'SkipMessagingWindow'
        /// </summary>
        /// <remarks>This property should only be used by the UI, for everything else on the GUI, use the specific property.</remarks>
        public virtual bool SkipMessagingWindow
        {
            get
            {
                return m_refSkipMessagingWindow;
            }

            set
            {
                bool refOldValue = m_refSkipMessagingWindow;
                // If the new value is correct so it need to be accepted.
                if( ValidateSkipMessagingWindowChange( refOldValue, value ) )
                {
                    // store the last value.
                    m_refSkipMessagingWindow = value;
                    // Handling the changes.
                    HandleSkipMessagingWindowChanged( refOldValue, m_refSkipMessagingWindow );
                    // Notify the UI.
                    NotifyPropertyChanged( "SkipMessagingWindow" );
                    // Raise the event regarding the change.
                    RaiseSkipMessagingWindowChanged( refOldValue, m_refSkipMessagingWindow );
                }
            }
        }

        /// <summary>
        /// The member that handle the event when the value of <see cref="SkipMessagingWindow" /> is changed.
        /// 'SkipMessagingWindow'
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> SkipMessagingWindowChanged;

        /// <summary>
        /// Raises the event <see cref="SkipMessagingWindowChanged"/> when the property <see cref="SkipMessagingWindow"/> has change.
        /// </summary>
        /// <param name="refOldValue">The previous value submit to the handler.</param> 
        /// <param name="refNewValue">The new value submit the the handler.</param> 
        protected void RaiseSkipMessagingWindowChanged( bool refOldValue, bool refNewValue )
        {
            if( null != SkipMessagingWindowChanged )
            {
                SkipMessagingWindowChanged( this, new IFWPropertyChangedEventArgs<bool>( refOldValue, refNewValue ) );
            }
        }
        #endregion

        #endregion //SkipMessagingWindow.

        #region ToggleSkipMessagingWindowCommand

        /// <summary>
        /// Validates whether the new value of ToggleSkipMessagingWindowCommand is authorized or not. 
        /// Returns true if allowed, otherwise returns false.
        /// </summary>
        /// <param name="refOldValue">The current value.</param>
        /// <param name="refRequestedValue">The new value.</param>
        /// <returns>True: new value is accepted ; False: new value is rejected.</returns>
        protected virtual bool ValidateToggleSkipMessagingWindowCommandChange( IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue )
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle the new value of ToggleSkipMessagingWindowCommand when it is accepted.
        /// </summary>
        /// <param name="refOldValue">The previous value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleToggleSkipMessagingWindowCommandChanged( IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue )
        {
        }

        /// <summary>
        /// This protected member stores the value of the property <see cref="ToggleSkipMessagingWindowCommand" />.
        /// </summary>
        protected IFWDelegateCommand m_refToggleSkipMessagingWindowCommand;

        /// <summary>
        /// Gets or sets the 'ToggleSkipMessagingWindowCommand'
        /// </summary>
        public IFWDelegateCommand ToggleSkipMessagingWindowCommand
        {
            get
            {
                return m_refToggleSkipMessagingWindowCommand;
            }

            set
            {
                IFWDelegateCommand refOldValue = m_refToggleSkipMessagingWindowCommand;
                // If the new value is correct so it need to be accepted.
                if( ValidateToggleSkipMessagingWindowCommandChange( refOldValue, value ) )
                {
                    // store the last value.
                    m_refToggleSkipMessagingWindowCommand = value;
                    // Handling the changes.
                    HandleToggleSkipMessagingWindowCommandChanged( refOldValue, m_refToggleSkipMessagingWindowCommand );
                    // Notify the UI.
                    NotifyPropertyChanged( "ToggleSkipMessagingWindowCommand" );
                    // Raise the event regarding the change.
                    RaiseToggleSkipMessagingWindowCommandChanged( refOldValue, m_refToggleSkipMessagingWindowCommand );
                }
            }
        }

        /// <summary>
        /// Event raised when the value of <see cref="ToggleSkipMessagingWindowCommand" /> is changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ToggleSkipMessagingWindowCommandChanged;

        /// <summary>
        /// Raises the event <see cref="ToggleSkipMessagingWindowCommandChanged"/> when the property <see cref="ToggleSkipMessagingWindowCommand"/> has change.
        /// </summary>
        /// <param name="refOldValue">The previous value submit to the handler.</param> 
        /// <param name="refNewValue">The new value submit the the handler.</param> 
        protected void RaiseToggleSkipMessagingWindowCommandChanged( IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue )
        {
            if( null != ToggleSkipMessagingWindowCommandChanged )
            {
                ToggleSkipMessagingWindowCommandChanged( this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>( refOldValue, refNewValue ) );
            }
        }
        #endregion //ToggleSkipMessagingWindowCommand

        #region Constructor, Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public MessagingWindowState()
        {
            // The command is created once per state; CanExecute keeps it disabled in the free
            // edition, so free users cannot turn the window off.
            ToggleSkipMessagingWindowCommand = new IFWDelegateCommand( ExecuteToggleSkipMessagingWindowCommand, CanExecuteToggleSkipMessagingWindowCommand );
        }

        /// <summary>
        /// Provide the initialization of the state.
        /// To be implemented in every derived state.
        /// </summary>
        protected override void Initialize()
        {
            // Registering the state with the user setting service lets the field marked with
            // IFWFieldSetting be loaded and saved; without the service the skip choice falls back
            // to its default of false.
            if( ServicesLocator.HasService<IIFWUserSettingService>() )
            {
                ServicesLocator.Resolve<IIFWUserSettingService>().AddSettings( this );
            }
        }
        #endregion //Constructor, initialization.

        #region ComposerState Members

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is entering.
        /// </summary>
        protected override void EnterOverride()
        {
        }

        /// <summary>
        /// Checks the server for a message and shows the Messaging Window,
        /// otherwise goes to the XPPanelState.
        /// </summary>
        public override void ExecuteState()
        {
            // On the first run no server message is requested and the state moves straight on.
            if( Context.IsFirstRun )
            {
                GoToXPPanelState();
                return;
            }

            Uri messageUri;
            int displayDuration;
            // A message counts only when the server asked for the window and gave a usable URL; a
            // message without URL ends in the else path like no message at all.
            if( GetMessageInformations( out messageUri, out displayDuration ) && ( null != messageUri ) )
            {
                MessagingWindowVM = new MessagingWindowVM( this )
                {
                    WindowMessageUrl = messageUri
                };
                // for the moment, only the free version use the messaging window reloaded and countdown
                if( IFWLicenseService.Instance.EditionLevel == "FREE" )
                {
                    // The minimum display duration from the server is in seconds and is applied
                    // only in the free edition; other editions show the window without a forced
                    // countdown.
                    MessagingWindowVM.TimerDuration = displayDuration;
                    MessagingWindowVM.StartCountdown();
                }
                // Shows the Messaging Window.
                if( null != ServicesLocator && ServicesLocator.HasService<IDialogService>() )
                {
                    // The state switch happens later through OnMessagingWindowExited when the
                    // window is cancelled, not after ShowDialog returns, which is why this branch
                    // returns without switching.
                    var loService = ServicesLocator.Resolve<IDialogService>();
                    // The messagingWindow present dialog cannot be minimized.
                    loService.ShowDialog( MessagingWindowVM, false, false );
                }
                return;
            }
            GoToXPPanelState();
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is exiting.
        /// </summary>
        protected override bool ExitOverride()
        {
            // Clearing the property cancels and releases any open window and unsubscribes its exit
            // handler, so leaving the state never leaves a window behind.
            MessagingWindowVM = null;
            return true;
        }

        /// <summary>
        /// Provide informations/actions that occurs whenever the state is idle.
        /// </summary>
        protected override void IdleOverride()
        {
        }

        /// <summary>
        /// Initializes the menus and shortcuts specific to this state (associated to the state's commands).
        /// </summary>
        public override void InitializeMenusAndShortcuts()
        {
            // The initial header follows the same rule as HandleSkipMessagingWindowChanged so both
            // show the same wording for the same value.
            MainMenuItemInfos loMenuItem = new MainMenuItemInfos();
            if( SkipMessagingWindow )
            {
                loMenuItem.Header = SHOW_MESSAGING_WINDOW;
            }
            else
            {
                loMenuItem.Header = HIDE_MESSAGING_WINDOW;
            }
            loMenuItem.Token = MESSAGING_WINDOW_VISIBILITY_TOKEN;
            loMenuItem.MenuCategory = MainMenuItemInfos.MenuCategories.WindowMenu;
            loMenuItem.IndexInMenu = 101;
            loMenuItem.Commands.Add( ToggleSkipMessagingWindowCommand );
            // Resolve is called without HasService here, so the main menu service must be
            // registered before the menus are initialized.
            ServicesLocator.Resolve<IMainMenuService>().AddMenuItem( loMenuItem );
        }

        /// <summary>
        /// Releases the Messaging Window and the state's resources.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the window model first releases its reference and handler before the base
            // class releases the state.
            MessagingWindowVM = null;
            base.Dispose();
        }
        #endregion //ComposerState Members.

        #region Private operations.

        /// <summary>
        /// Gets the <see cref="Uri"/> corresponding to the message to display in the Messaging Window.
        /// </summary>
        /// <param name="messageUri">The computed <see cref="Uri"/>.</param>
        /// <param name="displayDuration">The computed display duration of the Messaging Window in seconds.</param>
        /// <returns>True if the information is available, false otherwise.</returns>
        private bool GetMessageInformations( out Uri messageUri, out int displayDuration )
        {
            messageUri = null;
            displayDuration = 0;
            if( null != ServicesLocator && ServicesLocator.HasService<IIFSClientService>() )
            {
                var liveServer = ServicesLocator.Resolve<IIFSClientService>();
                // Loading the persisted choice before the server call makes CheckMessages receive
                // the user's saved preference rather than a stale property value.
                RestoreVisibility();
                // Checks messages on server, Response = NetMessagingWindow or null;
                NetMessagingWindow message = null;
                try
                {
                    message = liveServer.CheckMessages( SkipMessagingWindow );
                }
                catch( Exception e )
                {
                    // A failed server call is reported and logged, then treated as having no
                    // message, so launch continues to XPPanelState instead of failing.
                    ServicesLocator.Resolve<IIFSClientService>().SendReport( "MW_ERROR", 0, e.Message );
                    IFWLoggerHelper.WriteGeneralEntry( ServicesLocator, "INFO : Unable to get the message form the server for the Messaging Window" );
                }
                if( ( null != message ) && message.ShowMessagingWindow )
                {
                    try
                    {
                        // The duration is taken even when the URL is empty; in that case the
                        // method still returns true with a null Uri, which ExecuteState treats as
                        // no message.
                        displayDuration = message.MinDisplayDuration;
                        if( !string.IsNullOrWhiteSpace( message.MessageUrl ) )
                        {
                            // Sets the URL to show in the Messaging Window.
                            messageUri = new Uri( message.MessageUrl );
                        }
                    }
                    catch( Exception exc )
                    {
                        // An invalid URL from the server makes the method return false, so the
                        // launch falls back to XPPanelState.
                        IFWLoggerHelper.WriteErrorEntry( ServicesLocator, "The URL for the Messaging Window is invalid: " + message.MessageUrl + ". " + exc.StackTrace );
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Go to XPPanelState.
        /// </summary>
        private void GoToXPPanelState()
        {
            // Every path out of this state ends here, whether there is no message, a first run, or
            // the window being closed.
            RequestSwitchState( typeof( XPPanelState ), false );
        }

        /// <summary>
        /// CanExecute of ToggleSkipMessagingWindow command.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        private bool CanExecuteToggleSkipMessagingWindowCommand( object o )
        {
            return ( IFWLicenseService.Instance.EditionLevel != "FREE" );
        }

        /// <summary>
        /// Execution of ToggleSkipMessagingWindow command.
        /// </summary>
        /// <param name="o"></param>
        private void ExecuteToggleSkipMessagingWindowCommand( object o )
        {
            SkipMessagingWindow = !SkipMessagingWindow;
        }

        /// <summary>
        /// Workaround of event coming from Timer and complex dialog box
        /// Called when MessagingWindow is closed.
        /// </summary>
        /// <param name="sender">The Messaging box.</param>
        /// <param name="args">Event arg.</param>
        private void OnMessagingWindowExited( object sender, IFWGenericEventArgs<object> args )
        {
            // Raised when the window is cancelled, either by the user or at the end of the
            // countdown, and moves on to the panel state.
            GoToXPPanelState();
        }
        #endregion //Private operations.
    }
}
