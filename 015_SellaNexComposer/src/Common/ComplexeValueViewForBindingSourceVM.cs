using System;
using System.Linq;
using System.ComponentModel;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Representation of contextual representation view of DesignComplexType for 
    /// binding source
    /// </summary>
    public class ComplexeValueViewForBindingSourceVM : NamedValueViewForBindingSourceVM
    {
        #region Properties Members

        /// <summary>
        /// Referenced value from the properties provider of this object.
        /// </summary>
        protected IPropertiesProvider m_refPropertiesProvider;

        /// <summary>
        /// Gets or sets the properties provider of this object.
        /// </summary>
        public IPropertiesProvider PropertiesProvider
        {
            get
            {
                return m_refPropertiesProvider;
            }
            set
            {
                IPropertiesProvider refOldValue = m_refPropertiesProvider;
                if (m_refPropertiesProvider != value)
                {
                    m_refPropertiesProvider = value;
                    // The handler runs before the notifications, so the old provider is released
                    // and the editors are resynchronised before listeners see the change.
                    HandlePropertiesProviderChanged(refOldValue, this.m_refPropertiesProvider);
                    NotifyPropertyChanged("PropertiesProvider");
                    RaisePropertiesProviderChanged(refOldValue, this.m_refPropertiesProvider);
                }
            }
        }

        /// <summary>
        /// Occurs when the PropertiesProvider has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPropertiesProvider> PropertiesProviderChanged;

        /// <summary>
        /// This function is called when the PropertiesProvider has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the PropertiesProvider.</param>
        /// <param name="refNewValue">New value of the PropertiesProvider.</param>
        protected void RaisePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            if (PropertiesProviderChanged != null)
                PropertiesProviderChanged(this, new IFWPropertyChangedEventArgs<IPropertiesProvider>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Referenced value from declared class for complex type of DesignNamedValueVM.
        /// </summary>
        protected DesignClassDefinitionVM m_refTypeClassDefinition;

        /// <summary>
        /// Gets or sets declared class for complex type of DesignNamedValueVM.
        /// </summary>
        public DesignClassDefinitionVM TypeClassDefinition
        {
            get
            {
                return this.m_refTypeClassDefinition;
            }
            set
            {
                DesignClassDefinitionVM refOldValue = this.m_refTypeClassDefinition;
                if (this.m_refTypeClassDefinition != value)
                {
                    this.m_refTypeClassDefinition = value;
                    // The editors are rebuilt before listeners are notified, so they already match
                    // the new class when TypeClassDefinitionChanged is raised.
                    HandleTypeClassDefinitionChanged(refOldValue, this.m_refTypeClassDefinition);
                    NotifyPropertyChanged("TypeClassDefinition");
                    RaiseTypeClassDefinitionChanged(refOldValue, this.m_refTypeClassDefinition);
                }
            }
        }

        /// <summary>
        /// Occurs when the TypeClassDefinition has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignClassDefinitionVM> TypeClassDefinitionChanged;

        /// <summary>
        /// This function is called when the TypeClassDefinition has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the TypeClassDefinition.</param>
        /// <param name="refNewValue">New value of the TypeClassDefinition.</param>
        protected void RaiseTypeClassDefinitionChanged(DesignClassDefinitionVM refOldValue, DesignClassDefinitionVM refNewValue)
        {
            if (TypeClassDefinitionChanged != null)
                TypeClassDefinitionChanged(this, new IFWPropertyChangedEventArgs<DesignClassDefinitionVM>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Referenced value from editors for associated NamedValue of source.
        /// </summary>
        protected IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM> m_refEditors;

        /// <summary>
        /// Gets or sets editors for associated NamedValue of source.
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM> Editors
        {
            get
            {
                return this.m_refEditors;
            }
            set
            {
                IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM> refOldValue = this.m_refEditors;
                if (this.m_refEditors != value)
                {
                    this.m_refEditors = value;
                    // UpdateEditors sets this property, so replacing the collection always raises
                    // this notification, including when it is set to null.
                    HandleEditorsChanged(refOldValue, this.m_refEditors);
                    NotifyPropertyChanged("Editors");
                    RaiseEditorsChanged(refOldValue, this.m_refEditors);
                }
            }
        }

        /// <summary>
        /// Occurs when the Editors has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM>> EditorsChanged;

        /// <summary>
        /// This function is called when the Editors has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the Editors.</param>
        /// <param name="refNewValue">New value of the Editors.</param>
        protected void RaiseEditorsChanged(IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM> refOldValue, IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM> refNewValue)
        {
            if (EditorsChanged != null)
                EditorsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Referenced value of flag to indicate if the properties are expanded.
        /// </summary>
        protected bool m_refIsExpanded;

        /// <summary>
        /// Gets or sets flag to indicate if the properties are expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                return this.m_refIsExpanded;
            }
            set
            {
                bool refOldValue = this.m_refIsExpanded;
                if (this.m_refIsExpanded != value)
                {
                    this.m_refIsExpanded = value;
                    // The editors are rebuilt or dropped before IsExpandedChanged is raised.
                    HandleIsExpandedChanged(refOldValue, this.m_refIsExpanded);
                    NotifyPropertyChanged("IsExpanded");
                    RaiseIsExpandedChanged(refOldValue, this.m_refIsExpanded);
                }
            }
        }

        /// <summary>
        /// Occurs when the IsExpanded has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsExpandedChanged;

        /// <summary>
        /// This function is called when the IsExpanded has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the IsExpanded.</param>
        /// <param name="refNewValue">New value of the IsExpanded.</param>
        protected void RaiseIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsExpandedChanged != null)
                IsExpandedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="refServicesLocator">Services locator.</param>
        /// <param name="refPropertiesProvider">Properties provider.</param>
        /// <param name="refEditor">Property editor.</param>
        /// <param name="refUndimmedNamedValue">Undimmed named value.</param>
        /// <param name="refBindingServiceClient">Binding service client.</param>
        public ComplexeValueViewForBindingSourceVM(IIFWServicesLocator refServicesLocator, IPropertiesProvider refPropertiesProvider, NamedValueEditor refEditor, DesignNamedValueVM refUndimmedNamedValue, BindingServiceClientVM refBindingServiceClient)
            : base(refServicesLocator, refEditor, refUndimmedNamedValue, refBindingServiceClient)
        {
            // Assigning through the property, not the field, takes the provider reference and runs
            // the change handling during construction.
            this.PropertiesProvider = refPropertiesProvider;
        }

        #endregion

        #region NamedValue Members

        /// <summary>
        /// This function is called when the NamedValue has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the NamedValue.</param>
        /// <param name="refNewValue">New value of the NamedValue.</param>
        protected override void HandleNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            base.HandleNamedValueChanged(refOldValue, refNewValue);
            // Clearing first makes the old type's editors get disposed even when the new value is
            // null.
            if (refOldValue != null)
            {
                this.TypeClassDefinition = null;
            }
            if (refNewValue != null)
            {
                // The new value's type is assumed to be a DesignComplexTypeVM; any other type
                // makes the cast yield null and the member access throw.
                this.TypeClassDefinition = (refNewValue.Definition.ValueType as DesignComplexTypeVM).ComplexType;
            }
        }

        #endregion

        #region Services provides Membres

        /// <summary>
        /// This function is called when the PropertiesProvider has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the PropertiesProvider.</param>
        /// <param name="refNewValue">New value of the PropertiesProvider.</param>
        protected virtual void HandlePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            if (refOldValue != null)
            {
                // The provider is reference-counted under the "CVVFBS_HDCC" key; the old one is
                // released before the new one is taken, so each provider held by this view carries
                // exactly one such reference.
                refOldValue.RemoveReference("CVVFBS_HDCC");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CVVFBS_HDCC");
            }

            if (this.Editors != null)
            {
                // Existing editors resolve their properties through the provider, so they are
                // resynchronised against the new provider instead of being rebuilt.
                this.Editors.UpdateItemsSynchronisation();
            }
        }

        #endregion

        #region TypeClassDefinition Member

        /// <summary>
        /// This function is called when the TypeClassDefinition has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the TypeClassDefinition.</param>
        /// <param name="refNewValue">New value of the TypeClassDefinition.</param>
        protected virtual void HandleTypeClassDefinitionChanged(DesignClassDefinitionVM refOldValue, DesignClassDefinitionVM refNewValue)
        {
            // Editors depend on the class's property list, so any change of class rebuilds them,
            // and a null class leaves none.
            UpdateEditors();
        }

        #endregion

        #region Editors Member

        /// <summary>
        /// This function is called when the Editors has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the Editors.</param>
        /// <param name="refNewValue">New value of the Editors.</param>
        protected virtual void HandleEditorsChanged(IFWObservableCollection<NamedValueViewVM> refOldValue, IFWObservableCollection<NamedValueViewVM> refNewValue)
        {
        }

        #endregion

        #region IsExpanded Members

        /// <summary>
        /// This function is called when the IsExpanded has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the IsExpanded.</param>
        /// <param name="refNewValue">New value of the IsExpanded.</param>
        protected virtual void HandleIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            // Collapsing disposes the editors unless the item is a collection item or a template
            // root; expanding rebuilds them.
            UpdateEditors();
        }

        #endregion

        #region IsCollectionItem Member

        /// <summary>
        /// This function is called when the IsCollectionItem has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the IsCollectionItem.</param>
        /// <param name="value">New value of the IsCollectionItem.</param>
        protected override void HandleIsCollectionItemChanged(bool refOldValue, bool value)
        {
            // The base handler runs first, so IsCollectionItem already holds the new value when
            // UpdateEditors checks it.
            base.HandleIsCollectionItemChanged(refOldValue, value);
            UpdateEditors();
        }

        #endregion

        #region IsTemplateRoot Members

        /// <summary>
        /// This function is called when the IsTemplateRoot has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the IsTemplateRoot.</param>
        /// <param name="value">New value of the IsTemplateRoot.</param>
        protected override void HandleIsTemplateRootChanged(bool refOldValue, bool value)
        {
            // The base handler runs first, so IsTemplateRoot already holds the new value when
            // UpdateEditors checks it.
            base.HandleIsTemplateRootChanged(refOldValue, value);
            UpdateEditors();
        }


        /// <summary>
        /// This function is called when the BindingServiceClient has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the BindingServiceClient.</param>
        /// <param name="refNewValue">New value of the BindingServiceClient.</param>
        protected override void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            base.HandleBindingServiceClientChanged(refOldValue, refNewValue);
            if (this.Editors != null)
            {
                foreach (NamedValueViewVM refEditor in this.Editors)
                {
                    // Sub-editors share the binding context of this view, so a new client is
                    // pushed down to each existing editor; editors created later receive it in
                    // CreateEditor.
                    refEditor.BindingServiceClient = refNewValue;
                }
            }
        }

        #endregion

        #region NamedValue Members

        /// <summary>
        /// This function is called when the UndimmedNamedValue has changed.
        /// </summary>
        /// <param name="refOldValue">Previous value of the UndimmedNamedValue.</param>
        /// <param name="refNewValue">New value of the UndimmedNamedValue.</param>
        protected override void HandleUndimmedNamedValueChanged(DesignNamedValueVM refOldValue, DesignNamedValueVM refNewValue)
        {
            base.HandleUndimmedNamedValueChanged(refOldValue, refNewValue);
            if (this.Editors != null)
            {
                // The loop casts each item to NamedValueViewForBindingSourceVM, so every editor in
                // the collection must be of that type or a subclass.
                foreach (NamedValueViewForBindingSourceVM refEditor in this.Editors)
                {
                    // Sub-editors take the same undimmed value as their parent, matching what
                    // CreateEditor passes to new editors.
                    refEditor.UndimmedNamedValue = refNewValue;
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Updates the list of editors.
        /// </summary>
        protected void UpdateEditors()
        {
            if (this.Editors != null)
            {
                // Disposing the collection runs FinalizeEditor on each editor it holds, so every
                // editor is disposed before a new set is built; clearing the field afterwards
                // keeps later handlers from reaching a disposed collection.
                this.Editors.Dispose();
                this.Editors = null;
            }
            // Editors exist only while at least one of these flags is set; if all three are false,
            // the collection stays null and every loop over Editors is skipped.
            if (IsExpanded || IsCollectionItem || IsTemplateRoot)
            {
                // Both inputs are needed to build editors: the class definition supplies the
                // "Properties" list, and the provider resolves each binding path. If either is
                // null, no collection is created.
                if (PropertiesProvider != null && TypeClassDefinition != null)
                {
                    // The collection tracks the "Properties" list of the class definition:
                    // EvaluateEditorCreation filters each entry, CreateEditor builds the view for
                    // it, and FinalizeEditor releases it when removed.
                    this.Editors = new IFWSynchronizedCollection<DesignPropertyDefinitionVM, NamedValueViewVM>(TypeClassDefinition, "Properties",
                                                                                                               EvaluateEditorCreation, CreateEditor, FinalizeEditor);
                }
            }
        }

        /// <summary>
        /// Determines if an editor is created based on the descriptor of the property to create the editor for.
        /// </summary>
        /// <param name="refCandidate">Descriptor of the property</param>
        /// <returns>True, if the editor should be created, false otherwise.</returns>
        protected virtual bool EvaluateEditorCreation(DesignPropertyDefinitionVM refCandidate)
        {
            // Only browsable properties get editors, and none are created once the provider has
            // been cleared.
            return PropertiesProvider != null && refCandidate.IsBrowsable;
        }

        /// <summary>
        /// Creates an editor for the specified property.
        /// </summary>
        /// <param name="refSource">Source to create the editor for.</param>
        /// <returns>The created editor.</returns>
        protected virtual NamedValueViewVM CreateEditor(DesignPropertyDefinitionVM refSource)
        {
            try
            {
                // This value is never read; the cast still throws if NamedValue is not a
                // DesignPropertyVM, and the catch below then turns that into a placeholder editor.
                DesignComplexTypeVM tmpType = (NamedValue as DesignPropertyVM).CurrentValue as DesignComplexTypeVM;
                // The path joins the parent binding name and the sub-property binding name, for
                // example "Address" and "City" give "Address/City".
                string strPath = (NamedValue.Definition as DesignPropertyDefinitionVM).BindingName + "/" + refSource.BindingName;
                // The property is obtained under the "CVVFBS_CE" reference key, which is released
                // below once the editor view has been built.
                DesignPropertyVM refProperty = PropertiesProvider.GetPropertyForBindingPath(strPath, "CVVFBS_CE");
                if (refProperty != null)
                {
                    PropertyEditor refEditor = refSource.CreatePropertyEditor(refProperty);
                    NamedValueViewVM refEditorVM = NamedValueViewForBindingSourceVM.CreatePropertyView(PropertiesProvider, BindingServiceClient, refEditor, this.UndimmedNamedValue);
                    // The reference taken by GetPropertyForBindingPath is released here only on
                    // the success path; if an exception is raised between the lookup and this
                    // line, it is not released.
                    refProperty.RemoveReference("CVVFBS_CE");
                    return refEditorVM;
                }
                else
                {
                    // An unresolved path still yields an entry, an empty view, so the collection
                    // keeps one item per accepted property definition.
                    return new NamedValueViewForBindingSourceVM();
                }
            }
            catch (Exception)
            {
                // Any failure while building one sub-editor yields an empty placeholder instead of
                // letting the exception escape into the collection synchronisation.
                return new NamedValueViewForBindingSourceVM();
            }
        }

        /// <summary>
        /// Terminates the specified property editor (deletion).
        /// </summary>
        /// <param name="refItem">Editor to terminate.</param>
        protected void FinalizeEditor(NamedValueViewVM refItem)
        {
            refItem.Dispose();
        }

        #endregion

        #region IDisposableObject Members

        /// <summary>
        /// Disposes this view.
        /// </summary>
        public override void Dispose()
        {
            if (this.m_refEditors != null)
            {
                this.m_refEditors.Dispose();
                this.m_refEditors = null;
            }
            if (this.m_refPropertiesProvider != null)
            {
                this.m_refPropertiesProvider.RemoveReference("CVVFBS_HDCC");
                this.m_refPropertiesProvider = null;
            }
            base.Dispose();
        }

        #endregion
    }
}
