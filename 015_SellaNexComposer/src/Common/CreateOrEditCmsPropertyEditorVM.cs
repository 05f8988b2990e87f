using System;
using System.Windows;
using System.Linq;

using SellaNex.Presentation.Common;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.CMS;
using SellaNex.MVVM.ViewModel.TreeViewModel;

using SellaNex.Composer.Extensibility.Helpers;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// ViewModel for the creation or edition of a DesignCmsPropertyVM
    /// </summary>
    public class CreateOrEditCmsPropertyEditorVM : IFWViewModel
    {
        #region Attributes and Properties

        /// <summary>
        /// Starts empty rather than null, so the edit check fails until a name is supplied.
        /// </summary>
        protected string m_refPropertyName = "";
        /// <summary>
        /// Property name
        /// </summary>
        public string PropertyName
        {
            get
            {
                return m_refPropertyName;
            }
            set
            {
                string refOldValue = m_refPropertyName;
                // Ordinal string comparison; setting the same text does not mark the dialog as
                // modified.
                if (m_refPropertyName != value)
                {
                    // Update the value
                    m_refPropertyName = value;

                    // Handle the change
                    HandlePropertyNameChanged(refOldValue, m_refPropertyName);

                    // Notify the change
                    this.NotifyPropertyChanged("PropertyName");

                    // Raise the change
                    this.RaisePropertyNameChanged(refOldValue, m_refPropertyName);
                }
            }
        }

        /// <summary>
        /// Raised when the PropertyName changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> PropertyNameChanged;

        /// <summary>
        /// Raise the PropertyName property changed event.
        /// </summary>
        /// <param name="refOldValue">The old value of the event.</param>
        /// <param name="refNewValue">The new value of the event.</param>
        protected void RaisePropertyNameChanged(string refOldValue, string refNewValue)
        {
            if (PropertyNameChanged != null)
            {
                PropertyNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// An empty or null category keeps the edit command disabled; the subcategory has no such
        /// rule.
        /// </summary>
        protected string m_refCategory = "";
        /// <summary>
        /// Category
        /// </summary>
        public string Category
        {
            get
            {
                return m_refCategory;
            }
            set
            {
                string refOldValue = m_refCategory;
                if (m_refCategory != value)
                {
                    // Update the value
                    m_refCategory = value;

                    // Handle the change
                    HandleCategoryChanged(refOldValue, m_refCategory);

                    // Notify the change
                    this.NotifyPropertyChanged("Category");

                    // Raise the change
                    this.RaiseCategoryChanged(refOldValue, m_refCategory);
                }
            }
        }

        /// <summary>
        /// Raised when the Category changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CategoryChanged;

        /// <summary>
        /// Raise the Category property changed event.
        /// </summary>
        /// <param name="refOldValue">The old value of the event.</param>
        /// <param name="refNewValue">The new value of the event.</param>
        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            if (CategoryChanged != null)
            {
                CategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected string m_refSubCategory = "";
        /// <summary>
        /// Subcategory
        /// </summary>
        public string SubCategory
        {
            get
            {
                return m_refSubCategory;
            }
            set
            {
                string refOldValue = m_refSubCategory;
                if (m_refSubCategory != value)
                {
                    // Update the value
                    m_refSubCategory = value;

                    // Handle the change
                    HandleSubCategoryChanged(refOldValue, m_refSubCategory);

                    // Notify the change
                    this.NotifyPropertyChanged("SubCategory");

                    // Raise the change
                    this.RaiseSubCategoryChanged(refOldValue, m_refSubCategory);
                }
            }
        }

        /// <summary>
        /// Raised when the SubCategory changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> SubCategoryChanged;

        /// <summary>
        /// Raise the SubCategory property changed event.
        /// </summary>
        /// <param name="refOldValue">The old value of the event.</param>
        /// <param name="refNewValue">The new value of the event.</param>
        protected void RaiseSubCategoryChanged(string refOldValue, string refNewValue)
        {
            if (SubCategoryChanged != null)
            {
                SubCategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// CMS data store model
        /// </summary>
        public DesignCmsDataStoreVM CmsDataStore { get; protected set; }

        /// <summary>
        /// CMS property currently being edited (if we are not in a creation mode)
        /// </summary>
        public DesignCmsPropertyVM EditedProperty { get; protected set; }

        /// <summary>
        /// Name value to base the new property on (if we are not in an edition mode)
        /// </summary>
        public DesignNamedValueVM ModelNamedValue { get; protected set; }

        /// <summary>
        /// Edit command
        /// </summary>
        public IFWDelegateCommand Edit { get; set; }

        /// <summary>
        /// Delete command
        /// </summary>
        public IFWDelegateCommand Delete { get; set; }

        /// <summary>
        /// Cancel command
        /// </summary>
        public IFWDelegateCommand Cancel { get; set; }


        /// <summary>
        /// True once any of name, category or subcategory has been set after construction; the edit
        /// command is enabled only then.
        /// </summary>
        protected bool m_bValuesModified;

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the editor is used for an edition (or creation) a row has to be updated
        /// </summary>
        public event EventHandler<Events.IFWGenericEventArgs<DesignCmsPropertyVM>> EditOrCreateAndClosed;

        /// <summary>
        /// Raise the EditOrCreateAndClosed event
        /// </summary>
        /// <param name="refCmsProperty">Created or edited CMS property</param>
        protected void RaiseEditOrCreateAndClosed(DesignCmsPropertyVM refCmsProperty)
        {
            if (EditOrCreateAndClosed != null)
            {
                EditOrCreateAndClosed(this, new Events.IFWGenericEventArgs<DesignCmsPropertyVM>(refCmsProperty));
            }
        }

        /// <summary>
        /// Raised when delete and close the dialog
        /// </summary>
        public event EventHandler DeleteAndClosed;

        /// <summary>
        /// Raise the DeleteAndClose event
        /// </summary>
        protected void RaiseDeleteAndClosed()
        {
            if (DeleteAndClosed != null)
            {
                DeleteAndClosed(this, new EventArgs());
            }
        }

        /// <summary>
        /// Raised when the dialog is cancelled
        /// </summary>
        public event EventHandler Cancelled;

        /// <summary>
        /// Raise the Cancelled event
        /// </summary>
        protected void RaiseCancelled()
        {
            if (this.Cancelled != null)
            {
                this.Cancelled(this, new EventArgs());
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to initialize from an existing property
        /// </summary>
        /// <param name="refEditedProperty">Property being edited</param>
        public CreateOrEditCmsPropertyEditorVM(DesignCmsPropertyVM refEditedProperty)
        {
            // The data store is found from the CMS model that is an ancestor of the property's
            // resource model, so the property must already belong to a model.
            this.CmsDataStore = refEditedProperty.ServicesLocator.Resolve<IPresentationService>().Presentation.GetCmsDataStore(refEditedProperty.ResourceModel.FindAncestor<CMSModel>(true));
            this.EditedProperty = refEditedProperty;
            this.ModelNamedValue = null;

            // These setters run the change handlers, which set the modified flag; it is reset
            // below, so a freshly opened dialog counts as unchanged.
            this.PropertyName = refEditedProperty.Definition.Name;
            // Without a property structure the category stays empty, and the edit command stays
            // disabled until one is entered.
            if (refEditedProperty.PropertyStructure != null)
            {
                this.Category = refEditedProperty.PropertyStructure.Category != null ? refEditedProperty.PropertyStructure.Category.CategoryName : null;
                this.SubCategory = refEditedProperty.PropertyStructure.SubCategory != null ? refEditedProperty.PropertyStructure.SubCategory.SubCategoryName : null;
            }
            // Must come after the initial property values are assigned, or the dialog would start
            // as already modified.
            m_bValuesModified = false;

            this.Edit = new IFWDelegateCommand(this.ExecuteEditCommand, this.CanExecuteEditCommand);
            this.Delete = new IFWDelegateCommand(this.ExecuteDeleteCommand, this.CanExecuteDeleteCommand);
            this.Cancel = new IFWDelegateCommand(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);
        }

        /// <summary>
        /// Constructor to initialize from an existing name value (that is not an existing property)
        /// </summary>
        /// <param name="refModelNamedValue">Model value to have a base from</param>
        public CreateOrEditCmsPropertyEditorVM(DesignCmsDataStoreVM refCmsDataStore, DesignNamedValueVM refModelNamedValue)
        {
            this.CmsDataStore = refCmsDataStore;
            this.EditedProperty = null;
            this.ModelNamedValue = refModelNamedValue;

            // The name is taken from the value's definition; the category starts empty, so the
            // user must choose one before the property can be created.
            this.PropertyName = ModelNamedValue.Definition.Name;
            // Reset after the name is assigned, for the same reason as in the other constructor.
            m_bValuesModified = false;

            this.Edit = new IFWDelegateCommand(this.ExecuteEditCommand, this.CanExecuteEditCommand);
            this.Delete = new IFWDelegateCommand(this.ExecuteDeleteCommand, this.CanExecuteDeleteCommand);
            this.Cancel = new IFWDelegateCommand(this.ExecuteCancelCommand, this.CanExecuteCancelCommand);
        }

        #endregion
        #region Create or edit command methods

        /// <summary>
        /// Execute the create or edit command;
        /// change only the name of an existing property, or create a new one
        /// </summary>
        /// <param name="refParam">Notused</param>
        public void ExecuteEditCommand(object refParam)
        {
            // Edition wins if both are set; if neither is set the command does nothing and no
            // event is raised, so the dialog stays open.
            if (this.EditedProperty != null)
            {
                // Edition mode
                UndoHelper.TryStartActionRecording(this.CmsDataStore.ServicesLocator, "Editing a CMS property", null, false);
                // The event is raised inside the recording so any model changes made by listeners
                // join the same undoable step as the edit.
                this.CmsDataStore.EditProperty(this.EditedProperty, this.PropertyName, this.Category, this.SubCategory);
                this.RaiseEditOrCreateAndClosed(this.EditedProperty);
                UndoHelper.TryStopActionRecording(this.CmsDataStore.ServicesLocator, null);
            }
            else if(this.ModelNamedValue != null)
            {
                // Creation mode
                Type refValueType = typeof(object);
                object refValue = null;
                // Falls back to object when the definition has no explicit type.
                if (this.ModelNamedValue.Definition.ValueType is DesignExplicitTypeVM)
                {
                    refValueType = (this.ModelNamedValue.Definition.ValueType as DesignExplicitTypeVM).SystemType;
                }
                // A property's current value is preferred over its declared value; otherwise only
                // an explicit value is used, and other value kinds give null.
                if (this.ModelNamedValue is DesignPropertyVM)
                {
                    refValue = (this.ModelNamedValue as DesignPropertyVM).CurrentValue;
                }
                else if (this.ModelNamedValue.Value is DesignExplicityValueVM)
                {
                    refValue = (this.ModelNamedValue.Value as DesignExplicityValueVM).ExplicitValue;
                }
                UndoHelper.TryStartActionRecording(this.CmsDataStore.ServicesLocator, "Adding a CMS property", null, false);
                // Start and stop bracket the whole creation and the closing event, making one
                // undoable "Adding a CMS property" step.
                DesignCmsPropertyVM refProperty = this.CmsDataStore.CreateNewProperty(this.PropertyName, this.Category, this.SubCategory, refValueType, refValue);
                this.RaiseEditOrCreateAndClosed(refProperty);
                UndoHelper.TryStopActionRecording(this.CmsDataStore.ServicesLocator, null);
            }
        }

        /// <summary>
        /// Check if the create or edit command can be executed
        /// </summary>
        /// <param name="refParam">Not used</param>
        /// <returns>True if the command can be executed, false otherwise</returns>
        public bool CanExecuteEditCommand(object refParam)
        {
            // Example: opening an existing property and changing nothing leaves this false, so an
            // unchanged edit cannot be recorded.
            return m_bValuesModified && !string.IsNullOrEmpty(this.PropertyName) && !string.IsNullOrEmpty(this.Category);
        }

        /// <summary>
        /// Execute the delete command; remove the property and close the dialog
        /// </summary>
        /// <param name="refParam">Not used</param>
        public void ExecuteDeleteCommand(object refParam)
        {
            if (this.EditedProperty != null)
            {
                // Edition mode
                UndoHelper.TryStartActionRecording(this.CmsDataStore.ServicesLocator, "Delete a CMS property", null, false);
                // Deletion and the closing event are recorded as one undoable step.
                this.CmsDataStore.DeleteProperty(this.EditedProperty);
                this.RaiseDeleteAndClosed();
                UndoHelper.TryStopActionRecording(this.CmsDataStore.ServicesLocator, null);
            }
            else
            {
                // Unexpected
                this.RaiseCancelled();
            }
        }

        /// <summary>
        /// Check if the delete command can be executed
        /// </summary>
        /// <param name="refParam">Not used</param>
        /// <returns>True if the command can be executed, false otherwise</returns>
        public bool CanExecuteDeleteCommand(object refParam)
        {
            // Only an existing property can be deleted; in creation mode this stays false.
            return this.EditedProperty != null;
        }

        /// <summary>
        /// Execute the cancel command; close the dialog
        /// </summary>
        /// <param name="refParam">Not used</param>
        public void ExecuteCancelCommand(object refParam)
        {
            // Cancel records nothing and leaves the data store untouched.
            this.RaiseCancelled();
        }

        /// <summary>
        /// Check if the cancel command can be executed
        /// </summary>
        /// <param name="refParam">Not used</param>
        /// <returns>True if the command can be executed, false otherwise</returns>
        public bool CanExecuteCancelCommand(object refParam)
        {
            return true;
        }

        #endregion

        #region Property change handlers

        /// <summary>
        /// Handle PropertyName property changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandlePropertyNameChanged(string refOldValue, string refNewValue)
        {
            this.m_bValuesModified = true;
        }

        /// <summary>
        /// Handle Category property changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleCategoryChanged(string refOldValue, string refNewValue)
        {
            this.m_bValuesModified = true;
        }

        /// <summary>
        /// Handle SubCategory property changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleSubCategoryChanged(string refOldValue, string refNewValue)
        {
            this.m_bValuesModified = true;
        }

        #endregion
        /// <summary>
        /// Release
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

    }
}
