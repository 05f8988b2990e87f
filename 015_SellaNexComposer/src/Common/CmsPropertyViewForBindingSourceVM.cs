/*
 * A property view model for CMS properties that opens an editor view model on demand and drops it
 * when that editor's dialog ends. The Edit command, built in the constructor, wraps the current
 * NamedValue in a new CreateOrEditCmsPropertyEditorVM and assigns it to CreateCmsPropertyEditor.
 * The setter moves the three dialog-end subscriptions from the old editor to the new one. Whether
 * the dialog ends by edit or create, delete, or cancel, a handler sets the property back to null,
 * which unhooks that editor again.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Events;

namespace SellaNex.Composer.Common
{
    public class CmsPropertyViewForBindingSourceVM : NamedValueViewForBindingSourceVM
    {
        // ---------------------------------------------------------
        #region property CreateCmsPropertyEditor
        protected CreateOrEditCmsPropertyEditorVM m_refCreateCmsPropertyEditor;

        public CreateOrEditCmsPropertyEditorVM CreateCmsPropertyEditor
        {
            get { return m_refCreateCmsPropertyEditor; }
            set
            {
                // The old value is kept before the field is overwritten so the handler and the
                // change event can both receive it.
                CreateOrEditCmsPropertyEditorVM refOldValue = m_refCreateCmsPropertyEditor;
                // Assigning the same instance again does nothing: no rewiring and no
                // notifications.
                if (m_refCreateCmsPropertyEditor != value)
                {
                    m_refCreateCmsPropertyEditor = value;
                    // Wiring runs before the notifications, so listeners of the change already see
                    // an editor whose dialog events reach this view.
                    HandleCreateCmsPropertyEditorChanged(refOldValue, m_refCreateCmsPropertyEditor);
                    this.NotifyPropertyChanged("CreateCmsPropertyEditor");
                    RaiseCreateCmsPropertyEditorChanged(refOldValue, m_refCreateCmsPropertyEditor);
                }
            }
        }

        // ------- Event -------------
        public event IFWPropertyChangedEventHandler<CreateOrEditCmsPropertyEditorVM> CreateCmsPropertyEditorChanged;
        //---------RaiseEvent-----------
        protected void RaiseCreateCmsPropertyEditorChanged(CreateOrEditCmsPropertyEditorVM refOldValue, CreateOrEditCmsPropertyEditorVM refNewValue)
        {
            // With no subscribers the event is null, so raising is skipped.
            if (CreateCmsPropertyEditorChanged != null)
                CreateCmsPropertyEditorChanged(this, new IFWPropertyChangedEventArgs<CreateOrEditCmsPropertyEditorVM>(refOldValue, refNewValue));
        }
        #endregion

        //----------------------------------------------------
        #region constructor
        public CmsPropertyViewForBindingSourceVM(IIFWServicesLocator refServicesLocator, NamedValueEditor refEditor, DesignNamedValueVM refUndimmedNamedValue, BindingServiceClientVM refBindingServiceClient)
            : base(refServicesLocator, refEditor, refUndimmedNamedValue, refBindingServiceClient)
        {
            // CanExecuteEditCommand always returns true, so Edit is enabled at all times.
            this.Edit = new IFWDelegateCommand(this.ExecuteEditCommand, this.CanExecuteEditCommand);
        }
        #endregion

        // -----------------------------------------------
        #region property Edit
        public IFWDelegateCommand Edit
        {
            get;
            set;
        }
        #endregion      // property Edit

        // ---------------------------
        #region Method Methods Command
        public void ExecuteEditCommand(object refParam)
        {
            // The as cast yields null when NamedValue is not a DesignCmsPropertyVM, and that null
            // goes to the editor's constructor. Each run replaces any open editor, which unhooks
            // the old one.
            CreateCmsPropertyEditor = new CreateOrEditCmsPropertyEditorVM(NamedValue as DesignCmsPropertyVM);
        }
        #endregion

        #region Method CanMethodCommand
        public bool CanExecuteEditCommand(object refParam)
        {
            return true;
        }
        #endregion

        #region Handling events of dialog
        protected void OnDialogEditOrCreateAndClosed(object sender, IFWGenericEventArgs<DesignCmsPropertyVM> e)
        {
            // Clearing the property runs HandleCreateCmsPropertyEditorChanged, which removes all
            // three subscriptions from the closing editor.
            CreateCmsPropertyEditor = null;
        }

        protected void OnDialogDeleteAndClosed(object sender, EventArgs e)
        {
            CreateCmsPropertyEditor = null;
        }

        protected void OnDialogCancelled(object sender, EventArgs e)
        {
            CreateCmsPropertyEditor = null;
        }
        #endregion

        // ------------------------------------------
        #region handle events
        protected virtual void HandleCreateCmsPropertyEditorChanged(CreateOrEditCmsPropertyEditorVM refOldValue, CreateOrEditCmsPropertyEditorVM refNewValue)
        {
            // Unhooking the old editor stops a finished dialog from calling back into this view.
            if (refOldValue != null)
            {
                refOldValue.EditOrCreateAndClosed -= this.OnDialogEditOrCreateAndClosed;
                refOldValue.DeleteAndClosed -= this.OnDialogDeleteAndClosed;
                refOldValue.Cancelled -= this.OnDialogCancelled;
            }
            if (refNewValue != null)
            {
                refNewValue.EditOrCreateAndClosed += this.OnDialogEditOrCreateAndClosed;
                refNewValue.DeleteAndClosed += this.OnDialogDeleteAndClosed;
                refNewValue.Cancelled += this.OnDialogCancelled;
            }
        }
        #endregion 
    }
}
