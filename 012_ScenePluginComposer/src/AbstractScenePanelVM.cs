/*
 * Serves as an abstract view-model base for scene panels: it holds the current player, exposes
 * eight delegate commands for zooming, previewing, changing the player and deleting guides, and
 * declares four zoom events. Setting the player runs a fixed pipeline of validate, store, subclass
 * hook, PropertyChanged and the typed change event. Each command is bound in the constructor to a
 * virtual Execute and CanExecute pair whose base bodies do nothing and return true. Subclasses
 * override these handlers and call the protected Raise methods to give the panel its real
 * behaviour.
 */
using System;
using System.Windows;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.MVVM.ViewModel;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Events;
using System.ComponentModel;

namespace Scene.Plugin.Composer
{
    /// <summary>
    /// A Base class for Design and Simulation Panels.
    /// </summary>
    public abstract class AbstractScenePanelVM : AbstractPanel
    {
        #region Attributes

        #region Non notifiable properties

        /// <summary>
        /// Holds the current player; write it through the TelveFenPlayerVM property so validation,
        /// the change hook and both notifications run.
        /// </summary>
        protected TelveFenPlayerVM m_refTelveFenPlayerVM = null;

        #endregion

        #region Notifiable Properties

        /// <summary>
        /// Raised last in the player setter, carrying both the old and the new reference, and only
        /// when validation accepted the change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<TelveFenPlayerVM> TelveFenPlayerVMChanged;

        #endregion Notifiable Properties

        #region events

        /// <summary>
        /// C# lets only the declaring class invoke these, and here that happens only inside the
        /// Raise methods below, so listeners hear nothing until a subclass calls one of them.
        /// </summary>
        public event EventHandler<IFWGenericEventArgs<object>> ZoomIn;
        public event EventHandler<IFWGenericEventArgs<object>> ZoomOut;
        public event EventHandler<IFWGenericEventArgs<object>> ZoomToFill;
        public event EventHandler<IFWGenericEventArgs<object>> ZoomToOriginal;

        #endregion

        #region Commands

        /// <summary>
        /// Each field is created once in the constructor and wired to its matching virtual
        /// Execute/CanExecute pair; the public getters return these fields directly.
        /// </summary>
        protected IFWDelegateCommand m_cmdZoomToFillCommand;
        protected IFWDelegateCommand m_cmdZoomToOriginalCommand;
        protected IFWDelegateCommand m_cmdZoomInCommand;
        protected IFWDelegateCommand m_cmdZoomOutCommand;
        protected IFWDelegateCommand m_cmdRunPreviewCommand;
        protected IFWDelegateCommand m_cmdChangePlayerCommand;

        /// <summary>
        /// Guide deletion commands follow the same pattern as the view commands above.
        /// </summary>
        protected IFWDelegateCommand m_cmdDeleteGuidelineCommand;
        protected IFWDelegateCommand m_cmdDeleteAllGuidesCommand;

        #endregion


        #endregion

        #region Encapsulation

        #region Non navigable properties

        /// <summary>
        /// Browsable(true) lets a property grid list the player; the IFW attributes are applied as
        /// they stand.
        /// </summary>
        [Browsable(true)]
        [IFWShowHeader(true), IFWEditable(true)]
        [IFWViewModelInterfaceProperty]
        public virtual TelveFenPlayerVM TelveFenPlayerVM
        {
            get
            {
                return m_refTelveFenPlayerVM;
            }
            set
            {
                // Captured before assignment so the hook, the notification and the typed event all
                // receive the previous player.
                TelveFenPlayerVM refOldValue = this.m_refTelveFenPlayerVM;
                // With the default validation, assigning the reference already held is a no-op: no
                // hook and no events. For example, null to null is ignored, while null to a player
                // passes.
                if (ValidateTelveFenPlayerVMChange(refOldValue, value))
                {
                    m_refTelveFenPlayerVM = value;
                    // Order matters: the subclass hook runs first, so handlers of PropertyChanged
                    // and TelveFenPlayerVMChanged already see the subclass state updated for the
                    // new player.
                    HandleTelveFenPlayerVMChanged(refOldValue, this.m_refTelveFenPlayerVM);
                    this.NotifyPropertyChanged("TelveFenPlayerVM");
                    this.RaiseTelveFenPlayerVMChanged(refOldValue, this.m_refTelveFenPlayerVM);
                }
            }
        }

        #endregion Non navigable properties

        #region Navigable properties
        #endregion Navigable properties

        #region Commands

        /// <summary>
        /// Browsable(false) keeps the command objects out of property-grid listings; this holds for
        /// all eight command getters.
        /// </summary>
        [Browsable(false)]
        public virtual IFWDelegateCommand ZoomToFillCommand
        {
            get
            {
                return m_cmdZoomToFillCommand;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand ZoomToOriginalCommand
        {
            get
            {
                return m_cmdZoomToOriginalCommand;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand ZoomInCommand
        {
            get
            {
                return m_cmdZoomInCommand;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand ZoomOutCommand
        {
            get
            {
                return m_cmdZoomOutCommand;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand RunPreviewCommand
        {
            get
            {
                return m_cmdRunPreviewCommand;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand ChangePlayerCommand
        {
            get
            {
                return m_cmdChangePlayerCommand;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand DeleteGuidelineCommand
        {
            get
            {
                return m_cmdDeleteGuidelineCommand;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand DeleteAllGuidesCommand
        {
            get
            {
                return m_cmdDeleteAllGuidesCommand;
            }
        }

        #endregion Commands

        #endregion Encapsulation

        #region Public methods
        #endregion

        /// <summary>
        /// The constructor passes method groups of virtual methods, so each command calls the
        /// most-derived override. Only the delegates are created here, so no override runs before
        /// the subclass constructor has finished.
        /// </summary>
        public AbstractScenePanelVM()
            : base()
        {
            m_cmdZoomToFillCommand = new IFWDelegateCommand(ExecuteZoomToFillCommand, CanExecuteZoomToFillCommand);
            m_cmdZoomToOriginalCommand = new IFWDelegateCommand(ExecuteZoomToOriginalCommand, CanExecuteZoomToOriginalCommand);
            m_cmdZoomInCommand = new IFWDelegateCommand(ExecuteZoomInCommand, CanExecuteZoomInCommand);
            m_cmdZoomOutCommand = new IFWDelegateCommand(ExecuteZoomOutCommand, CanExecuteZoomOutCommand);
            m_cmdRunPreviewCommand = new IFWDelegateCommand(ExecuteRunPreviewCommand, CanExecuteRunPreviewCommand);
            m_cmdChangePlayerCommand = new IFWDelegateCommand(ExecuteChangePlayerCommand, CanExecuteChangePlayerCommand);
            m_cmdDeleteGuidelineCommand = new IFWDelegateCommand(ExecuteDeleteGuidelineCommand, CanExecuteDeleteGuidelineCommand);
            m_cmdDeleteAllGuidesCommand = new IFWDelegateCommand(ExecuteDeleteAllGuidesCommand, CanExecuteDeleteAllGuidesCommand);
        }

        #region Protected methods

        #region Event raisers

        /// <summary>
        /// Does nothing when there are no subscribers; otherwise it passes this panel as sender,
        /// with the old and new values in the arguments.
        /// </summary>
        protected void RaiseTelveFenPlayerVMChanged(TelveFenPlayerVM refOldValue, TelveFenPlayerVM refNewValue)
        {
            if (TelveFenPlayerVMChanged != null)
                TelveFenPlayerVMChanged(this, new IFWPropertyChangedEventArgs<TelveFenPlayerVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// The argument is simply wrapped as the event payload; each zoom raiser behaves the same
        /// way with its own event.
        /// </summary>
        protected void RaiseZoomIn(object objUnused)
        {
            if (this.ZoomIn != null)
                ZoomIn(this, new IFWGenericEventArgs<object>(objUnused));
        }

        protected void RaiseZoomOut(object objUnused)
        {
            if (this.ZoomOut != null)
                ZoomOut(this, new IFWGenericEventArgs<object>(objUnused));
        }

        protected void RaiseZoomToFill(object objUnused)
        {
            if (this.ZoomToFill != null)
                ZoomToFill(this, new IFWGenericEventArgs<object>(objUnused));
        }

        protected void RaiseZoomToOriginal(object objUnused)
        {
            if (this.ZoomToOriginal != null)
                ZoomToOriginal(this, new IFWGenericEventArgs<object>(objUnused));
        }

        #endregion Event raisers

        #region Sensors

        /// <summary>
        /// Allows derived classes specifying additional operations to be performed when TelveFenPlayerVM value changes.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleTelveFenPlayerVMChanged(TelveFenPlayerVM refOldValue, TelveFenPlayerVM refNewValue)
        {
        }

        /// <summary>
        /// Allows derived classes specifying supplemetary validation for TelveFenPlayerVM changes.
        /// </summary>
        /// <remarks>Normally derived classes should override this method instead of set_TelveFenPlayerVM.</remarks>
        /// <param name="refOldValue">The old value of TelveFenPlayer.</param>
        /// <param name="refRequestedValue">Requested new value of TelveFenPlayer.</param>
        protected virtual bool ValidateTelveFenPlayerVMChange(TelveFenPlayerVM refOldValue, TelveFenPlayerVM refRequestedValue)
        {
            // Reference equality is used, so a different instance that Equals would call equal
            // still counts as a change. The same instance, null included, returns false and blocks
            // the setter.
            return !object.ReferenceEquals(refOldValue, refRequestedValue);
        }

        #endregion Sensors


        #endregion Protected methods

        #region Commands Handler

        /// <summary>
        /// The base execute handlers are empty. An override that should notify the view of a zoom
        /// calls the matching Raise method, since nothing here does so.
        /// </summary>
        protected virtual void ExecuteZoomToFillCommand(object objArguments)
        {
        }

        protected virtual void ExecuteZoomToOriginalCommand(object objArguments)
        {
        }

        protected virtual void ExecuteZoomInCommand(object objArguments)
        {
        }

        protected virtual void ExecuteZoomOutCommand(object objArguments)
        {
        }

        /// <summary>
        /// Running the preview does nothing in the base and raises no event.
        /// </summary>
        protected virtual void ExecuteRunPreviewCommand(object objArguments)
        {
        }

        /// <summary>
        /// Changing the player does nothing here either; an override would normally assign the
        /// TelveFenPlayerVM property so that the validate-and-notify pipeline runs.
        /// </summary>
        protected virtual void ExecuteChangePlayerCommand(object objArguments)
        {
        }

        protected virtual void ExecuteDeleteGuidelineCommand(object objArguments)
        {
        }

        protected virtual void ExecuteDeleteAllGuidesCommand(object objArguments)
        {
        }

        /// <summary>
        /// Returning true keeps the command enabled at all times; no code here requests a re-query,
        /// so an override with changing results depends on the command or UI to re-evaluate.
        /// </summary>
        protected virtual bool CanExecuteZoomToFillCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecuteZoomToOriginalCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecuteZoomInCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecuteZoomOutCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecuteRunPreviewCommand(object objArguments)
        {
            return true;
        }

        /// <summary>
        /// The change-player command stays enabled even when no player is set.
        /// </summary>
        protected virtual bool CanExecuteChangePlayerCommand(object objArguments)
        {
            return true;
        }

        /// <summary>
        /// Both guide deletion commands report that they can run even when no guides exist, until a
        /// subclass narrows this.
        /// </summary>
        protected virtual bool CanExecuteDeleteGuidelineCommand(object objArguments)
        {
            return true;
        }

        protected virtual bool CanExecuteDeleteAllGuidesCommand(object objArguments)
        {
            return true;
        }

        #endregion Commands Handler
    }
}
