/*
 * Backs a properties section for a CMS data store: it shows an icon and a name editor, and offers
 * an AddCmsProperty command that opens a create-or-edit property dialog. Running the command reads
 * the binding picker service's current target. When there is one, it stores a new
 * CreateOrEditCmsPropertyEditorVM, and the setter's handler subscribes to that dialog's close and
 * cancel events. Either event ends by setting CreateCmsPropertyEditor back to null, which
 * unsubscribes it, so only one dialog editor is wired at a time.
 */
using System;
using SellaNex.Composer.Utilities;
using SellaNex.MVVM.ViewModel;
using System.Windows;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Events;

namespace SellaNex.Composer.Common
{
    public class CmsDataStoreSectionEditorVM : PropertiesSectionEditorVM
    {
        #region Icon
        /// <summary>
        /// Starts as an empty string rather than null, so a first UpdateEditors on a provider with
        /// no icon set (null) still counts as a change and notifies once.
        /// </summary>
        protected string m_refIcon = "";

        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                var refOldValue = m_refIcon;

                // The hook, the property notification and the IconChanged event run only when the
                // validator accepts the value, in that order, so the hook sees the new field
                // before bindings or listeners do.
                if (ValidateIconChange(refOldValue, value))
                {
                    m_refIcon = value;

                    HandleIconChanged(refOldValue, m_refIcon);
                    NotifyPropertyChanged("Icon");
                    RaiseIconChanged(refOldValue, m_refIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> IconChanged;

        protected void RaiseIconChanged(string refOldValue, string refNewValue)
        {
            if (IconChanged != null)
                IconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Default rule is string inequality: assigning the same text again is ignored, and
        /// subclasses can override this to reject other values.
        /// </summary>
        protected virtual bool ValidateIconChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion

        #region NamePropertyEditor
        protected NamedValueViewVM m_refNamePropertyEditor;

        public NamedValueViewVM NamePropertyEditor
        {
            get { return m_refNamePropertyEditor; }
            set
            {
                var refOldValue = m_refNamePropertyEditor;

                // Reference comparison on the editor object: assigning the same instance again
                // raises nothing.
                if (m_refNamePropertyEditor != value)
                {
                    m_refNamePropertyEditor = value;

                    HandleNamePropertyEditorChanged(refOldValue, m_refNamePropertyEditor);
                    NotifyPropertyChanged("NamePropertyEditor");
                    RaiseNamePropertyEditorChanged(refOldValue, m_refNamePropertyEditor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<NamedValueViewVM> NamePropertyEditorChanged;

        protected void RaiseNamePropertyEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
            if (NamePropertyEditorChanged != null)
                NamePropertyEditorChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewVM>(refOldValue, refNewValue));
        }
        #endregion

        #region CreateCmsPropertyEditor
        protected CreateOrEditCmsPropertyEditorVM m_refCreateCmsPropertyEditor;

        public CreateOrEditCmsPropertyEditorVM CreateCmsPropertyEditor
        {
            get { return m_refCreateCmsPropertyEditor; }
            set
            {
                var refOldValue = m_refCreateCmsPropertyEditor;

                if (m_refCreateCmsPropertyEditor != value)
                {
                    m_refCreateCmsPropertyEditor = value;

                    HandleCreateCmsPropertyEditorChanged(refOldValue, m_refCreateCmsPropertyEditor);
                    NotifyPropertyChanged("CreateCmsPropertyEditor");
                    RaiseCreateCmsPropertyEditorChanged(refOldValue, m_refCreateCmsPropertyEditor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CreateOrEditCmsPropertyEditorVM> CreateCmsPropertyEditorChanged;

        protected void RaiseCreateCmsPropertyEditorChanged(CreateOrEditCmsPropertyEditorVM refOldValue, CreateOrEditCmsPropertyEditorVM refNewValue)
        {
            if (CreateCmsPropertyEditorChanged != null)
                CreateCmsPropertyEditorChanged(this, new IFWPropertyChangedEventArgs<CreateOrEditCmsPropertyEditorVM>(refOldValue, refNewValue));
        }
        #endregion

        #region AddCmsProperty
        /// <summary>
        /// Created once in the constructor with an always-true CanExecute, so the command is never
        /// disabled; a run that finds no binding target simply does nothing.
        /// </summary>
        public IFWDelegateCommand AddCmsProperty { get; protected set; }
        #endregion
        
        public CmsDataStoreSectionEditorVM()
        {
            AddCmsProperty = new IFWDelegateCommand(ExecuteAddCmsProperty, CanExecuteAddCmsProperty);
        }

        #region Event Handlers
        /// <summary>
        /// A non-null result is stored into the editor's named value, wrapped in a
        /// DesignCmsResourceValueVM; this has to happen before CreateCmsPropertyEditor is set to
        /// null, because that property is the only path to the named value here. Afterwards the
        /// picker's binding target is cleared and the editor is released, which also unsubscribes
        /// these handlers.
        /// </summary>
        protected void OnDialogEditOrCreateAndClosed(object sender, IFWGenericEventArgs<DesignCmsPropertyVM> e)
        {
            DesignCmsPropertyVM resultPropertyDesignVM = e.Param;

            if (resultPropertyDesignVM != null)
            {
                CreateCmsPropertyEditor.ModelNamedValue.SetValue(new DesignCmsResourceValueVM(resultPropertyDesignVM.ResourceModel));
            }

            var designCmsDataStoreVM = PropertiesProvider as DesignCmsDataStoreVM;
            designCmsDataStoreVM.ServicesLocator.Resolve<IBindingPickerService>().SetBindingTarget(null, null);
            CreateCmsPropertyEditor = null;
        }

        /// <summary>
        /// Cancelling only releases the editor, which unsubscribes both handlers; unlike the close
        /// path it writes no value and leaves the binding picker's target as it is.
        /// </summary>
        protected void OnDialogCancelled(object sender, EventArgs e)
        {
            CreateCmsPropertyEditor = null;
        }
        #endregion

        #region Handlers
        protected virtual void HandleIconChanged(string refOldValue, string refNewValue)
        {
        }

        protected virtual void HandleNamePropertyEditorChanged(NamedValueViewVM refOldValue, NamedValueViewVM refNewValue)
        {
        }

        /// <summary>
        /// Moves the two dialog subscriptions from the old editor to the new one, skipping a null
        /// on either side, so setting the property to null just detaches and a replaced editor
        /// never calls back here.
        /// </summary>
        protected virtual void HandleCreateCmsPropertyEditorChanged(CreateOrEditCmsPropertyEditorVM refOldValue, CreateOrEditCmsPropertyEditorVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.EditOrCreateAndClosed -= OnDialogEditOrCreateAndClosed;
                refOldValue.Cancelled -= OnDialogCancelled;
            }

            if (refNewValue != null)
            {
                refNewValue.EditOrCreateAndClosed += OnDialogEditOrCreateAndClosed;
                refNewValue.Cancelled += OnDialogCancelled;
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Does nothing unless the provider is a DesignCmsDataStoreVM and the binding picker has a
        /// current target; otherwise it builds an editor for that store and target and assigns it,
        /// which wires its events.
        /// </summary>
        protected void ExecuteAddCmsProperty(object obj)
        {
            if (PropertiesProvider is DesignCmsDataStoreVM)
            {
                DesignCmsDataStoreVM refDesignCmsDataStoreVM = PropertiesProvider as DesignCmsDataStoreVM;
                var refServiceLocator = refDesignCmsDataStoreVM.ServicesLocator;
                DesignNamedValueVM bindingTarget = refServiceLocator.Resolve<IBindingPickerService>().CurrentBindingTarget;

                if (bindingTarget != null)
                {
                    var createCmsPropertyEditor = new CreateOrEditCmsPropertyEditorVM(refDesignCmsDataStoreVM, bindingTarget);
                    CreateCmsPropertyEditor = createCmsPropertyEditor;
                }
            }
        }

        protected bool CanExecuteAddCmsProperty(object obj)
        {
            return true;
        }
        #endregion

        protected override void UpdateEditors()
        {
            base.UpdateEditors();

            // Null when the provider has no icon set; the setter then notifies only if this
            // differs from the current value.
            Icon = (PropertiesProvider.IconsSet != null ? PropertiesProvider.IconsSet.BigIcon : null);
        }

        public override void Dispose()
        {
            // Clearing through the setter lets listeners see the change before the base cleanup
            // runs.
            NamePropertyEditor = null;

            base.Dispose();
        }
    }
}
