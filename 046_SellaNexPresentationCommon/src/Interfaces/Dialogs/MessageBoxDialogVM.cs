/*
 * View model for a message box dialog: title, icon, message, details and a list of actions. The
 * Actions setter subscribes to each action's Executed event, so whichever action completes stores
 * its Name in Result and raises CloseRequested for the view to close the window. CloseCommand,
 * used for closing without a button, runs the default action first. Dispose drops outside handlers
 * and then clears Actions, so the action objects, some of them shared static instances, stop
 * holding this view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using SellaNex.MVVM.ViewModel;
using SellaNex.Network;

namespace SellaNex.Presentation.Common.Interfaces.Dialogs
{
    public class MessageBoxDialogVM : IFWViewModel
    {
        #region Constants

        /// <summary>
        /// Pack URIs of icon images in this assembly, kept as strings, so a caller builds a Uri
        /// from one for Icon.
        /// </summary>
        public const string ErrorIcon = @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/error.png";
        public const string WarningIcon = @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/warning.png";
        public const string InformationIcon = @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/information.png";
        public const string QuestionIcon = @"pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png";

        #endregion

        #region Properties
        public string Title { get; set; }

        public Uri Icon { get; set; }

        public string Message { get; set; }

        protected List<MessageBoxAction> m_refActions;
        /// <summary>
        /// Setter order matters. It validates, stores the list and moves event handlers from the
        /// old list to the new one. Only then does it notify bindings and raise ActionsChanged with
        /// both values.
        /// </summary>
        public List<MessageBoxAction> Actions
        {
            get { return m_refActions; }
            set
            {
                var refOldValue = m_refActions;

                if (ValidateActionsChange(refOldValue, value))
                {
                    m_refActions = value;
                    HandleActionsChanged(refOldValue, m_refActions);

                    NotifyPropertyChanged("Actions");
                    RaiseActionsChanged(refOldValue, m_refActions);
                }
            }
        }

        #region ActionsChanged event
        /// <summary>
        /// Occurs after the Actions property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<List<MessageBoxAction>> ActionsChanged;
        /// <summary>
        /// Raises the Actions changed event.
        /// </summary>
        /// <param name="refOldValue">Actions' old value</param>        
        /// <param name="refNewValue">Actions' new value</param>        
        protected void RaiseActionsChanged(List<MessageBoxAction> refOldValue, List<MessageBoxAction> refNewValue)
        {
            if (ActionsChanged != null)
            {
                ActionsChanged(this, new IFWPropertyChangedEventArgs<List<MessageBoxAction>>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ValidateActionsChange None
        /// <summary>
        /// Validates a requested change to the Actions property.  Derived classes can substitute a different value or even
        /// cancel the change by overriding this method.
        /// </summary>
        /// <param name="refOldValue">Actions' old value</param>
        /// <param name="refRequestedValue">Actions' requested value</param>
        /// <returns>bool - True if the requested value is valid, otherwise False</returns>
        
        protected virtual bool ValidateActionsChange(List<MessageBoxAction> refOldValue, List<MessageBoxAction> refRequestedValue)
        {
            // Assigning the same list instance again is ignored, so items added to the current
            // list in place get no handler. Assign a new list to wire them.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }
        #endregion

        #region HandleActionsChanged None
        /// <summary>
        /// Handles any actual change to the Actions property.  Derived classes may override this method to perform any processing
        /// associated with the changed property.
        /// </summary>
        /// <param name="refOldValue">Actions' old value</param>
        /// <param name="refNewValue">Actions' new value</param>
        protected virtual void HandleActionsChanged(List<MessageBoxAction> refOldValue, List<MessageBoxAction> refNewValue)
        {
            // Register new events
            if (refOldValue != null)
            {
                // Unhooks the old actions so they can no longer set Result or close this dialog.
                foreach (MessageBoxAction messageAction in refOldValue)
                {
                    messageAction.Executed -= OnActionExecuted;
                }
            }
            if (refNewValue != null)
            {
                foreach (MessageBoxAction messageAction in refNewValue)
                {
                    // From here, each action in the new list, including a shared static instance,
                    // holds a reference to this view model until it is unhooked.
                    messageAction.Executed += OnActionExecuted;
                }
            }
        }
        #endregion
        
        /// <summary>
        /// Holds the Name, not the DisplayName, of the last action whose Executed fired; stays null
        /// if none did.
        /// </summary>
        public string Result { get; set; }

        public MessageBoxDetails Details { get; set; }
        
        public string BottomGuidance { get; set; }

        protected bool m_refSkipMessageBox;

        /// <summary>
        /// Raises its change notifications only when the value actually changes.
        /// </summary>
        public virtual bool SkipMessageBox
        {
            get { return m_refSkipMessageBox; }
            set
            {
                var refOldValue = m_refSkipMessageBox;
                if (refOldValue != value)
                {
                    m_refSkipMessageBox = value;

                    NotifyPropertyChanged("SkipMessageBox");
                    RaiseSkipMessageBoxChanged(refOldValue, m_refSkipMessageBox);
                }
            }
        }

        #region SkipMessageBoxChanged event
        /// <summary>
        /// Occurs after the SkipMessageBox property has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> SkipMessageBoxChanged;
        /// <summary>
        /// Raises the SkipMessageBox changed event.
        /// </summary>
        /// <param name="refOldValue">SkipMessageBox' old value</param>        
        /// <param name="refNewValue">SkipMessageBox' new value</param>        
        protected void RaiseSkipMessageBoxChanged(bool refOldValue, bool refNewValue)
        {
            if (SkipMessageBoxChanged != null)
            {
                SkipMessageBoxChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        public string CheckBoxMessage { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// Raised by OnActionExecuted and by CloseCommand. A close through the command whose
        /// default action succeeds raises it twice.
        /// </summary>
        public event EventHandler CloseRequested;

        protected void RaiseCloseRequested()
        {
            if (CloseRequested != null)
            {
                CloseRequested(this, null);
            }
        }
        #endregion

        #region Commands
        #region CloseCommand
        public ICommand CloseCommand { get; protected set; }

        /// <summary>
        /// Chooses the first action marked default, otherwise the first in the list. With [Cancel,
        /// OK marked default], OK runs and Result becomes "OK". With no actions, only
        /// CloseRequested fires and Result is unchanged.
        /// </summary>
        private void ExecuteCloseCommand(object o)
        {
            if (Actions != null && Actions.Count > 0)
            {
                MessageBoxAction defaultAction = Actions.FirstOrDefault(action => action.IsDefaultAction);
                if(defaultAction == null)
                {
                    defaultAction = Actions[0];
                }

                defaultAction.Execute();
            }

            // Raised even when the default action returned false, so closing through the command
            // always requests a close.
            RaiseCloseRequested();
        }

        private bool CanExecuteCloseCommand(object o)
        {
            return true;
        }
        #endregion
        #endregion

        #region Init

        public MessageBoxDialogVM()
        {
            // Built once here; Dispose later sets it to null.
            CloseCommand = new IFWDelegateCommand(ExecuteCloseCommand, CanExecuteCloseCommand);
        }
        #endregion

        #region Methods
        #region Private Methods
        /// <summary>
        /// The sender is the action that raised Executed. A sender of another type still raises
        /// CloseRequested without touching Result.
        /// </summary>
        private void OnActionExecuted(object sender, EventArgs eventArgs)
        {
            MessageBoxAction messageBoxAction = sender as MessageBoxAction;
            if (messageBoxAction != null)
            {
                Result = messageBoxAction.Name;
            }
            RaiseCloseRequested();
        }
        #endregion

        /// <summary>
        /// Events are cleared first, so setting Actions to null, which still unhooks every action,
        /// raises no ActionsChanged to outside listeners.
        /// </summary>
        public override void Dispose()
        {
            CloseRequested = null;

            SkipMessageBoxChanged = null;

            ActionsChanged = null;

            CloseCommand = null;

            Actions = null;
            
            base.Dispose();
        }
        #endregion
    }
}
