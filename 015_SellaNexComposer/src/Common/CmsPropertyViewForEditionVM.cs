using System;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// ViewModel for the a CMS property view in a view of all values of an architecture
    /// </summary>
    public class CmsPropertyViewForEditionVM : NamedValueViewForEditionVM
    {
        #region Attributes and Properties

        /// <summary>
        /// Holds the dialog currently open for this row; null means no dialog is shown. Setting it
        /// is what opens and closes the dialog.
        /// </summary>
        protected CreateOrEditCmsPropertyEditorVM m_refCreateCmsPropertyEditor;
        /// <summary>
        /// Currently altering CMS property
        /// </summary>
        public CreateOrEditCmsPropertyEditorVM CreateCmsPropertyEditor
        {
            get
            {
                return m_refCreateCmsPropertyEditor;
            }
            set
            {
                // The old value is captured before assignment so the handler can detach from the
                // previous editor after the field already points to the new one.
                CreateOrEditCmsPropertyEditorVM refOldValue = m_refCreateCmsPropertyEditor;
                // Reference comparison: assigning the same editor again does nothing, so handlers
                // are never attached twice.
                if (m_refCreateCmsPropertyEditor != value)
                {
                    // Update the editor
                    m_refCreateCmsPropertyEditor = value;

                    // Handle the change
                    HandleCreateCmsPropertyEditorChanged(refOldValue, m_refCreateCmsPropertyEditor);

                    // Notify the change
                    this.NotifyPropertyChanged("CreateCmsPropertyEditor");

                    // Raise the change
                    this.RaiseCreateCmsPropertyEditorChanged(refOldValue, m_refCreateCmsPropertyEditor);
                }
            }
        }

        /// <summary>
        /// Raised when the CmsPropertyEditor changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<CreateOrEditCmsPropertyEditorVM> CreateCmsPropertyEditorChanged;

        /// <summary>
        /// Raise the CreateCmsPropertyEditor property changed event.
        /// </summary>
        /// <param name="refOldValue">The old value of the event.</param>
        /// <param name="refNewValue">The new value of the event.</param>
        protected void RaiseCreateCmsPropertyEditorChanged(CreateOrEditCmsPropertyEditorVM refOldValue, CreateOrEditCmsPropertyEditorVM refNewValue)
        {
            // A null check is needed because the event has no subscribers until something attaches
            // to it.
            if (CreateCmsPropertyEditorChanged != null)
            {
                CreateCmsPropertyEditorChanged(this, new IFWPropertyChangedEventArgs<CreateOrEditCmsPropertyEditorVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Edit command
        /// </summary>
        public IFWDelegateCommand Edit { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the CmsPropertyViewForEditionVM class.
        /// </summary>
        /// <param name="refServicesLocator"> The services locator. </param>
        /// <param name="refEditor"> Component editor view model </param>
        public CmsPropertyViewForEditionVM(IIFWServicesLocator refServicesLocator, NamedValueEditor refEditor
            , BindingServiceClientVM refBindingServiceClient)
            :
            base(refServicesLocator, refEditor, refBindingServiceClient)
        {
            // The edit command is always enabled; the dialog itself decides whether a change can
            // be applied.
            this.Edit = new IFWDelegateCommand(this.ExecuteEditCommand, this.CanExecuteEditCommand);
        }

        #endregion

        #region Edit command methods

        /// <summary>
        /// Execute the edit command
        /// </summary>
        /// <param name="refParam">Not used</param>
        public void ExecuteEditCommand(object refParam)
        {
            // Uses "as", so when NamedValue is not a DesignCmsPropertyVM a null is passed and the
            // editor constructor fails reading its data store. This command only suits rows that
            // already hold a CMS property.
            this.CreateCmsPropertyEditor = new CreateOrEditCmsPropertyEditorVM(this.NamedValue as DesignCmsPropertyVM);
        }

        /// <summary>
        /// Check if the edit command can be executed
        /// </summary>
        /// <param name="refParam">Not used</param>
        /// <returns>True if the command can be executed, false otherwise</returns>
        public bool CanExecuteEditCommand(object refParam)
        {
            return true;
        }

        #endregion

        #region Event handling

        /// <summary>
        /// Handle the event raised by the CreateOrEditCmsPropertyEditorVM object to indicate that
        /// the dialog edit or create and close
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Event arguments</param>
        protected void OnDialogEditOrCreateAndClosed(object sender, Events.IFWGenericEventArgs<DesignCmsPropertyVM> e)
        {
            // Clearing the editor closes the dialog and, through the setter, detaches all three
            // handlers from it, so the editor is not kept alive by this row.
            this.CreateCmsPropertyEditor = null;
        }

        /// <summary>
        /// Handle the event raised by the CreateOrEditCmsPropertyEditorVM object to indicate that
        /// the dialog delete and close
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Event arguments</param>
        protected void OnDialogDeleteAndClosed(object sender, EventArgs e)
        {
            // Same release as after an edit; the deleted property's row is not updated here.
            this.CreateCmsPropertyEditor = null;
        }

        /// <summary>
        /// Handle the event raised by the CreateOrEditCmsPropertyEditorVM object to indicate that
        /// the dialog cancel
        /// </summary>
        /// <param name="sender">Object that sent the event</param>
        /// <param name="e">Event arguments</param>
        protected void OnDialogCancelled(object sender, EventArgs e)
        {
            // Cancel only drops the editor; nothing in the data store has changed.
            this.CreateCmsPropertyEditor = null;
        }

        #endregion

        #region Property change handlers

        /// <summary>
        /// Handle CreateCmsPropertyEditor property changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleCreateCmsPropertyEditorChanged(CreateOrEditCmsPropertyEditorVM refOldValue, CreateOrEditCmsPropertyEditorVM refNewValue)
        {
            // Detach before attaching: without it, an editor replaced by another would still close
            // this row's dialog when it fires.
            if (refOldValue != null)
            {
                refOldValue.EditOrCreateAndClosed -= this.OnDialogEditOrCreateAndClosed;
                refOldValue.DeleteAndClosed -= this.OnDialogDeleteAndClosed;
                refOldValue.Cancelled -= this.OnDialogCancelled;
            }
            // All three outcome events lead to the same release, so whichever way the dialog ends,
            // CreateCmsPropertyEditor goes back to null.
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
