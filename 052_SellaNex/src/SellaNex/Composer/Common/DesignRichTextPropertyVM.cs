using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using SellaNex.Assets.Composites;
using SellaNex.Assets.DomainComponents;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Visuals;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Events;
using SellaNex.Parsers.Html;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Model.Properties;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;


namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Keeps a rich-text property's stored "Text" input, the live text component's Text and the
    /// element name in step. Each of the three m_bIgnore flags blocks one path from echoing back
    /// into the others while an update is running.
    /// </summary>
    public class DesignRichTextPropertyVM : DesignDotNetPropertyVM
    {
        public const string c_strRichTextDefaultName = "Rich text";


        #region IFWViewModel Base Members

        #region Selector members

        #region TextPropertyModel

        /// <summary>
        /// Property that is the current reference of the Text Property that will reference an aggregate value on the model of the property being edited
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected PropertyModel m_refTextPropertyModel = null;

        /// <summary>
        /// Gets or sets the <see cref="PropertyModel"/> value corresponding to the Text Property property in the managed model
        /// </summary>
        public PropertyModel TextPropertyModel
        {
            get { return m_refTextPropertyModel; }
            set
            {
                var refOldValue = m_refTextPropertyModel;
                // Setting the same instance again is ignored, so the handler subscriptions are not
                // doubled.
                if (ValidateTextPropertyModelChange(refOldValue, value))
                {
                    m_refTextPropertyModel = value;
                    HandleTextPropertyModelChanged(refOldValue, m_refTextPropertyModel);
                    NotifyPropertyChanged("TextPropertyModel");
                    RaiseTextPropertyModelChanged(refOldValue, m_refTextPropertyModel);
                }
            }
        }


        /// <summary>
        /// Occurs when a new value is set to the TextPropertyModel property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyModel> TextPropertyModelChanged;

        /// <summary>
        /// Raises the change notification event for the <see cref="TextPropertyModel"/> property.
        /// </summary>
        /// <param name="refOldValue">The previous value for the property.</param>
        /// <param name="refNewValue">The new value for the property.</param>
        protected void RaiseTextPropertyModelChanged(PropertyModel refOldValue, PropertyModel refNewValue)
        {
            if (TextPropertyModelChanged != null)
            {
                TextPropertyModelChanged(this, new IFWPropertyChangedEventArgs<PropertyModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Determines if the new value proposed for the TextPropertyModel property can be apply.
        /// </summary>
        /// <param name="refOldValue">The old value for the TextPropertyModel property.</param>
        /// <param name="refRequestedValue">New value that is on the process to be apply to TextPropertyModel property.</param>
        /// <returns>true if the new value can be applied, false otherwise.</returns>
        protected virtual bool ValidateTextPropertyModelChange(PropertyModel refOldValue, PropertyModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion TextPropertyModel



        #region ClearTextProperty

        /// <summary>
        /// Local variable that will hold the binding for the the ClearText Property
        /// </summary>
        // ReSharper disable once InconsistentNaming
        protected DesignPropertyVM m_refClearTextProperty = null;

        /// <summary>
        /// Gets or sets the <see cref="DesignPropertyVM"/> value corresponding to the the ClearText Property property in the managed model
        /// </summary>
        public DesignPropertyVM ClearTextProperty
        {
            get { return m_refClearTextProperty; }
            set
            {
                var refOldValue = m_refClearTextProperty;
                if (ValidateClearTextPropertyChange(refOldValue, value))
                {
                    m_refClearTextProperty = value;
                    NotifyPropertyChanged("ClearTextProperty");
                    RaiseClearTextPropertyChanged(refOldValue, m_refClearTextProperty);
                }
            }
        }

        /// <summary>
        /// Occurs when a new value is set to the ClearTextProperty property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignPropertyVM> ClearTextPropertyChanged;

        /// <summary>
        /// Raises the change notification event for the <see cref="ClearTextProperty"/> property.
        /// </summary>
        /// <param name="refOldValue">The previous value for the property.</param>
        /// <param name="refNewValue">The new value for the property.</param>
        protected void RaiseClearTextPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (ClearTextPropertyChanged != null)
            {
                ClearTextPropertyChanged(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Determines if the new value proposed for the ClearTextProperty property can be apply.
        /// </summary>
        /// <param name="refOldValue">The old value for the ClearTextProperty property.</param>
        /// <param name="refRequestedValue">New value that is on the process to be apply to ClearTextProperty property.</param>
        /// <returns>true if the new value can be applied, false otherwise.</returns>
        protected virtual bool ValidateClearTextPropertyChange(DesignPropertyVM refOldValue, DesignPropertyVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion ClearTextProperty



        #region DesignComposite

        /// <summary>
        /// Private variable that will hold the binding for the the DesignComposite property
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite = null;

        /// <summary>
        /// Gets or sets the <see cref="DesignLocalCompositeVM"/> value corresponding to the the DesignComposite property in the managed model
        /// </summary>
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;
                    NotifyPropertyChanged("DesignComposite");
                }
            }
        }
        #endregion DesignComposite


        #endregion Selector members

        #endregion



        #region DesignRichTextPropertyVM

        #region Attributs

        /// <summary>
        /// True if the source update is ignored.
        /// </summary>
        protected bool m_bIgnoreModelChanges = false;

        /// <summary>
        /// True if the text property updates are ignored.
        /// </summary>
        protected bool m_bIgnoreTextPropertyChanges = false;

        /// <summary>
        /// True if the Domain Component updates are ignored.
        /// </summary>
        protected bool m_bIgnoreDomaineComponentchanges = false;

        /// <summary>
        /// The text domain component
        /// </summary>
        protected IFWDomainComponentVM m_refIFWDomainComponentVM = null;

        /// <summary>
        /// The default rich text view
        /// </summary>
        protected IFWDefaultRichTextViewVM m_refIFWDefaultRichTextViewVM = null;

        /// <summary>
        /// True if changes to the property model are ignored.
        /// </summary>
        private bool m_bIgnorePropertyChanges = false;

        /// <summary>
        /// Specifies if the editor is bound to the current value of the context.
        /// </summary>
        protected bool m_bIsBound = false;

        #endregion


        #region Initialisation

        /// <summary>
        /// Constructor of DesignRichTextPropertyVM
        /// </summary>
        /// <param name="refServicesLocator">The reference to the <see cref="IIFWServicesLocator"/> that represents the services.</param>
        /// <param name="refOwner">The owner composite of the property.</param>
        /// <param name="refOwnerModel">The owner composite model of the property.</param>
        /// <param name="refDesignComposite">The composite that contains the property</param>
        /// <param name="refDefinition">The definition of this property.</param>
        public DesignRichTextPropertyVM(IIFWServicesLocator refServicesLocator, IFWCompositeVM refOwner, CompositeModel refOwnerModel, DesignLocalCompositeVM refDesignComposite, DesignRichTextPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refOwnerModel, refDefinition)
        {
            // This needs a non-null composite, because its structure-change event is subscribed to
            // immediately.
            DesignComposite = refDesignComposite;
            DesignComposite.PropertiesStructureChanged += OnPropertiesStructureChanged;
        }

        #endregion



        #region IFWDotNetPropertyVM

        #region OnDomainComponentVM_PropertyChanged
        /// <summary>
        /// Called when the domain component properties changed
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">the property changed event arguements</param>
        private void OnDomainComponentVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Text" && !m_bIgnoreDomaineComponentchanges)
            {
                UpdateValueFromDomainComponent();
            }
        }
        #endregion //OnDomainComponentVM_PropertyChanged
        #endregion



        #region IFWPropertyVM

        #region HandleTextPropertyModelChanged

        /// <summary>
        /// Handles the change of the <see cref="TextPropertyModel"/> property model.
        /// </summary>
        /// <param name="refOldValue">The old value for the <see cref="TextPropertyModel"/> property model.</param>
        /// <param name="refNewValue">The new value for the <see cref="TextPropertyModel"/> property model.</param>
        protected virtual void HandleTextPropertyModelChanged(PropertyModel refOldValue, PropertyModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ValueChanged -= OnPropertyModelValueChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ValueChanged += OnPropertyModelValueChanged;
            }
            // The displayed value and the published font list both follow the new text property.
            UpdateValueFromModel();
            UpdateFontList();
        }

        #endregion


        #region HandleRawTextPropertyModelChanged

        /// <summary>
        /// Handles the change of the <see cref="PropertyModel"/> composite model.
        /// </summary>
        /// <param name="refOldValue">The old value for the <see cref="PropertyModel"/> composite model.</param>
        /// <param name="refNewValue">The new value for the <see cref="PropertyModel"/> composite model.</param>
        protected virtual void HandleRawTextPropertyModelChanged(PropertyModel refOldValue, PropertyModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ValueChanged -= OnPropertyModelValueChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.ValueChanged += OnPropertyModelValueChanged;
            }
        }

        #endregion


        #region OnPropertyModelChanged

        /// <summary>
        /// Called when the Property is changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">Arguments of the event.</param>
        protected void OnPropertyModelValueChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {

            UpdateValueFromModel();
        }

        #endregion
        #endregion //IFWPropertyVM


        #region OnPropertiesStructureChanged
        /// <summary>
        /// Called when the properties structure of the design composite changed.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">Arguments of the event.</param>
        protected void OnPropertiesStructureChanged(object sender, EventArgs e)
        {
            // The ClearText property only exists once the composite's property structure has been
            // built, so the subscription is made here rather than in the constructor.
            ClearTextProperty = DesignComposite.GetProperty("ClearText");
            if (ClearTextProperty != null)
            {
                ClearTextProperty.CurrentValueChanged += OnClearTextCurrentValueChanged;
            }

            var senderComposite = sender as DesignLocalCompositeVM;
            if (senderComposite != null)
            {
                // This unsubscribes after the first structure change, so the ClearText handler is
                // attached only once. Later structure changes are not picked up.
                senderComposite.PropertiesStructureChanged -= OnPropertiesStructureChanged;
            }

            UpdateFontList();
        }
        #endregion


        #region HandleOwnerChanged
        /// <summary>
        /// Called when the owner properties changed.
        /// </summary>
        /// <param name="refOldValue">The old owner instance.</param>
        /// <param name="refNewValue">The new owner instance.</param>
        protected override void HandleOwnerChanged(IFWCompositeVM refOldValue, IFWCompositeVM refNewValue)
        {
            base.HandleOwnerChanged(refOldValue, refNewValue);

            // Detaches from the previous text component so that its changes no longer reach this
            // view model.
            if (refOldValue != null && m_refIFWDomainComponentVM != null)
            {
                m_refIFWDomainComponentVM.PropertyChanged -= OnDomainComponentVM_PropertyChanged;
                m_refIFWDomainComponentVM = null;
                m_refIFWDefaultRichTextViewVM = null;
            }

            if (refNewValue != null)
            {
                // This assumes the new owner is an IFWContainableVisualVM whose View is an
                // IFWDefaultRichTextViewVM. Any other owner throws a NullReferenceException here.
                m_refIFWDefaultRichTextViewVM = ((refNewValue as IFWContainableVisualVM).View as IFWDefaultRichTextViewVM);
                m_refIFWDomainComponentVM = m_refIFWDefaultRichTextViewVM.GetDomainComponent();
                m_refIFWDomainComponentVM.PropertyChanged += OnDomainComponentVM_PropertyChanged;
               
                UpdateValueFromModel();
            }
        }
        #endregion
        

        #region HandleOwnerModelChanged

        /// <summary>
        /// Called when the composite model changed.
        /// </summary>
        /// <param name="refOldValue">The old composite model.</param>
        /// <param name="refNewValue">The new composite model.</param>
        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            base.HandleOwnerModelChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                refOldValue.Properties.ItemAdded -= OnPropertiesItemAdded;
                refOldValue.Properties.ItemRemoved -= OnPropertiesItemRemoved;
            }
            if (refNewValue != null)
            {
                refNewValue.Properties.ItemAdded += OnPropertiesItemAdded;
                refNewValue.Properties.ItemRemoved += OnPropertiesItemRemoved;
                // The "Text" input is looked up again because the new composite model has its own
                // properties.
                UpdateModelProperty();
                UpdateValueFromModel();
            }
        }

        #endregion

        #region OnPropertiesItemAdded
        /// <summary>
        /// Called when a property is added to the model
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e"><see cref="IFWGenericEventArgs{Object}" /></param>
        protected void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            var item = e.Param as PropertyModel;
            // Only the "Text" input replaces TextPropertyModel, and Value is refreshed for any
            // added property. If the added item is not a PropertyModel, this throws.
            if (item.Name == "Text" && item.Type == PartEnumType.Input)
            {
                TextPropertyModel = item;
            }

            UpdateValueFromModel();
        }
        #endregion

        #region OnPropertiesItemRemoved
        /// <summary>
        /// Called on property removed from the model.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The arguement <see cref="IFWGenericEventArgs{Object}" /></param>
        protected void OnPropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            var item = e.Param as PropertyModel;
            // Removing the "Text" input clears TextPropertyModel, which unsubscribes from its
            // changes and sets Value to null.
            if (item.Name == "Text" && item.Type == PartEnumType.Input)
            {
                TextPropertyModel = null;
            }
        }
        #endregion

        #region HandleDefinitionChanged
        /// <summary>
        /// Handle the definition changed by updating the model property.
        /// </summary>
        /// <param name="refOldValue">Old value of definition</param>
        /// <param name="refNewValue">New value of definition</param>
        protected override void HandleDefinitionChanged(DesignNamedValueDefinitionVM refOldValue, DesignNamedValueDefinitionVM refNewValue)

        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);
            UpdateModelProperty();
            UpdateValueFromModel();
        }
        #endregion

        #region UpdateValueFromDomainComponent

        /// <summary>
        /// Update the Value of the design property VM (<see cref="IFWPropertyVM.Value"/>) with the actual text of the domain component.
        /// </summary>
        protected void UpdateValueFromDomainComponent()
        {
            // This is skipped while SetValue is rebuilding the property.
            if (!m_bIgnoreModelChanges)
            {
                // This blocks the text component's own Text notifications while its current text
                // is being written back to the model.
                m_bIgnoreDomaineComponentchanges = true;

                // While Value is a composite binding, edits made in the live text component are
                // not written back. The bound source stays the only provider of the text.
                if (!(Value is DesignBindingValueVM) && !(Value is DesignCompositeBindingValueVM))
                {
                    SetTextValue(IFWReflection.GetValueOfProperty(m_refIFWDomainComponentVM, "Text"));
                }

                m_bIgnoreDomaineComponentchanges = false;
            }
        }
        #endregion


        #region UpdateValueFromModel

        /// <summary>
        /// Update the Value of the design property VM (<see cref="IFWPropertyVM.Value"/>) with the actual value of the composite model and the property definition.
        /// </summary>
        protected void UpdateValueFromModel()
        {
            // This is skipped while SetValue is rebuilding the property, so the value it is
            // setting is not overwritten by a half-updated model.
            if (!m_bIgnoreModelChanges)
            {
                if (Owner != null && Definition != null && TextPropertyModel != null)
                {
                    if (TextPropertyModel.Value is ValuePropertyValueModel)
                    {
                        ValuePropertyValueModel valueModel = TextPropertyModel.Value as ValuePropertyValueModel;
                        DesignExplicityValueVM designValue = new DesignExplicityValueVM(ConvertValue(valueModel.ExplicitValue));
                        Value = designValue;
                    }
                    else if (TextPropertyModel.Value is ResourcePropertyValueModel)
                    {
                        ResourcePropertyValueModel resourceModel = TextPropertyModel.Value as ResourcePropertyValueModel;
                        DesignResourceValueVM designValue = new DesignResourceValueVM(resourceModel.Resource);
                        Value = designValue;
                    }
                    else if (TextPropertyModel.Value is CMSResourcePropertyValueModel)
                    {
                        var resourceModel = TextPropertyModel.Value as CMSResourcePropertyValueModel;
                        DesignCmsResourceValueVM designValue = new DesignCmsResourceValueVM(resourceModel.CMSResource);
                        Value = designValue;
                    }
                    else if (TextPropertyModel.Value is DataUriValueModel)
                    {
                        // Data URI values leave the current value unchanged.
                    }
                    else if (TextPropertyModel.Value is VisualPropertyValueModel)
                    {
                        var composite = (TextPropertyModel.Value as VisualPropertyValueModel).Composite;
                        var propertyPath = (TextPropertyModel.Value as VisualPropertyValueModel).PropertyPath;
                        Value = new DesignCompositeBindingValueVM(composite, propertyPath);
                    }
                    else if (TextPropertyModel.Value is ExternalAssetPropertyValueModel)
                    {
                        var composite = (TextPropertyModel.Value as ExternalAssetPropertyValueModel).Composite;
                        var propertyPath = (TextPropertyModel.Value as ExternalAssetPropertyValueModel).PropertyPath;
                        // External asset paths are stored without the "DomainComponent/" prefix,
                        // and the prefix is added back here for the binding view model. SetValue
                        // strips it again when the value is stored.
                        Value = new DesignCompositeBindingValueVM(composite, "DomainComponent/" + propertyPath);
                    }
                    else if (TextPropertyModel.Value is BindingPropertyValueModel)
                    {
                        var propertyPath = (TextPropertyModel.Value as BindingPropertyValueModel).PropertyPath;
                        Value = new DesignContextPropertyFetchingValueVM(propertyPath);
                    }
                }
                else
                {
                    // With no owner, definition or "Text" input, the editor shows no value.
                    Value = null;
                }

                UpdateBindingSummaryProvider();
            }
        }

        /// <summary>
        /// Update the property model.
        /// </summary>
        protected void UpdateModelProperty()
        {
            if (OwnerModel != null && Definition != null)
            {
                TextPropertyModel = OwnerModel.Properties
                    .Where(item =>
                        item.Name == "Text"
                     && item.Type == PartEnumType.Input)
                    .FirstOrDefault();
            }
            else
            {
                TextPropertyModel = null;
            }
        }
        #endregion

        #region SetTextValue
        protected void SetTextValue(object newValue)
        {
            // Nothing is written when the value is null, a write is already running, or the
            // composite is not selected. Text changes that arrive while the element is unselected
            // are therefore not stored.
            if (!m_bIgnoreTextPropertyChanges && newValue != null && DesignComposite.IsSelected)
            {
                // If the stored text already matches the incoming value, nothing is done. This
                // stops a text-component notification that only echoes the stored value from
                // adding an undo step or rebuilding the property.
                var textProperty = OwnerModel.Properties.Where(x => x.Name == "Text").FirstOrDefault();
                if (textProperty != null &&
                    textProperty.RuntimeData.ToString() == ConvertValueToString(newValue))
                    return;

                // This flag blocks re-entry while the "Text" property is removed and added again,
                // because those collection changes call back into this view model.
                m_bIgnoreTextPropertyChanges = true;

                var record = false;
                // The edit is recorded as its own "Change RichText" undo step only when no
                // recording is already open. Inside a larger action, it joins that action's step.
                if (!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    UndoHelper.TryStartActionRecording(ServicesLocator, "Change RichText", null, false);
                    record = true;
                }

                DesignExplicityValueVM expValue = new DesignExplicityValueVM(newValue);

                // Any existing "Text" input is removed before the new one is added, so at most one
                // "Text" input exists after this runs.
                RemoveTextProperty();

                ValuePropertyValueModel valueProperty = ConvertValueToPropertyValueModel(newValue);

                PropertyModel textModel = new PropertyModel()
                {
                    Name = "Text",
                    Type = PartEnumType.Input,
                    Value = valueProperty
                };
                // Adding the property raises ItemAdded, and OnPropertiesItemAdded then sets
                // TextPropertyModel to the new entry and refreshes Value.
                OwnerModel.Properties.Add(textModel);

              
                // Only the recording started here is stopped, so an outer recording stays open.
                if (record)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }

                m_bIgnoreTextPropertyChanges = false;
            }
        }

        /// <summary>
        /// Sets the name of the rich text model in Composer
        /// </summary>
        /// <param name="newValue"></param>
        protected void SetName(object newValue)
        {
            bool hasAlreadyBeenRenamed = false;
            if (OwnerModel != null)
            {
                // Once the "HasBeenRenamed" extension parses as true, text edits no longer rename
                // the element. Values that are missing or cannot be parsed count as not renamed.
                var rename = OwnerModel.ComposerExtensions.Where(item => item.Name == "HasBeenRenamed").FirstOrDefault();
                if (rename != null && !string.IsNullOrEmpty(rename.Value))
                {
                    Boolean.TryParse(rename.Value, out hasAlreadyBeenRenamed);
                }
                if (!hasAlreadyBeenRenamed)
                {
                    if (newValue != null && !string.IsNullOrEmpty(newValue.ToString()) && !string.IsNullOrEmpty(newValue.ToString().Trim()))
                    {
                        var val = newValue.ToString();
                        // Tabs and line breaks become spaces, so the name stays on one line. For
                        // example, "Hello\nWorld" becomes "Hello World".
                        val = Regex.Replace(val, @"\t|\n|\r", " ");
                        // An empty array passed to TrimStart and TrimEnd trims white space.
                        val = val.TrimStart(new char[0]);
                        val = val.TrimEnd(new char[0]);
                        // Names are cut to 20 characters. For example, a 35-character text is
                        // named by its first 20 characters, and trailing spaces inside that cut
                        // are kept.
                        if (val.Count() > 20)
                        {
                            OwnerModel.Name = val.Substring(0, 20);
                            return;
                        }
                        OwnerModel.Name = val;
                    }
                    else
                    {
                        // Text that is empty or only white space names the element "Rich text".
                        OwnerModel.Name = c_strRichTextDefaultName;
                    }
                }
            }
        }

        protected void RemoveTextProperty()
        {
            PropertyModel textModel = OwnerModel.Properties
                                                .Where(item =>
                                                    item.Name == "Text"
                                                 && item.Type == PartEnumType.Input)
                                                .FirstOrDefault();
            if (textModel != null)
            {
                OwnerModel.Properties.Remove(textModel);
            }
        }
          
        #endregion



        protected void OnClearTextCurrentValueChanged(object sender, IFWPropertyChangedEventArgs<object> args)
        {
            SetName(args.NewValue);
        }

    

        #region GetFontsList
        /// <summary>
        /// Updates the Font The list of fonts
        /// </summary>
        private void UpdateFontList()
        {
            if (OwnerModel != null)
            {
                // The design composite is fetched under the "DRTP_UFL" reference and released by
                // that same key after the font list is written.
                var designComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(OwnerModel,"DRTP_UFL" );
                if (designComposite != null)
                {
                    var fontListProperty = designComposite.GetProperty("FontFamiliesList");
                    if (fontListProperty != null)
                    {
                        // The font names are published as one comma-separated string.
                        fontListProperty.CurrentValue = string.Join(",", GetFontList());
                    }
                    designComposite.RemoveReference("DRTP_UFL");
                }

            }
        }

        private List<FontFamily> GetFontList()
        {
            List<FontFamily> fonts = new List<FontFamily>();
            if (TextPropertyModel != null
                  && TextPropertyModel.Value is ValuePropertyValueModel
                  && (TextPropertyModel.Value as ValuePropertyValueModel).Data != null)
            {
                try
                {
                    var stringData = (TextPropertyModel.Value as ValuePropertyValueModel).Data.ToString();
                    // The stored HTML is converted to XAML and parsed, and any failure gives an
                    // empty font list.
                    var xamlData = HtmlToXamlConverter.ConvertHtmlToXaml(stringData, false);
                    var section = ParseXAML(xamlData);
                    if (section != null)
                    {

                        var position = section.ContentStart;
                        // This walks every context position up to the content end. Each text run
                        // adds its paragraph's font and the fonts of that paragraph's inlines, and
                        // a paragraph is revisited once for each of its text runs.
                        while (position != null && position.CompareTo(section.ContentEnd) < 0)
                        {
                            if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text && position.Paragraph != null)
                            {
                                // The Contains check keeps each FontFamily only once, using
                                // FontFamily equality.
                                if (position.Paragraph.FontFamily != null && !fonts.Contains(position.Paragraph.FontFamily))
                                {
                                    fonts.Add(position.Paragraph.FontFamily);
                                }
                                if (position.Paragraph.Inlines != null)
                                {
                                    foreach (var inline in position.Paragraph.Inlines)
                                    {
                                        if (inline.FontFamily != null && !fonts.Contains(inline.FontFamily))
                                        {
                                            fonts.Add(inline.FontFamily);
                                        }
                                    }
                                }

                            }

                            position = position.GetNextContextPosition(LogicalDirection.Forward);
                        }
                    }

                }
                catch
                {
                }
            }

            return fonts;
        }
        #endregion //GetFontList
        #endregion DesignRichTextPropertyVM

        #region SetValue
        /// <summary>
        /// Sets the reference to the element that will represent the property value.
        /// </summary>
        /// <param name="refProperty"></param>
        public override void SetValue(DesignValueVM refProperty)
        {
            if (CheckValueValid(refProperty))
            {
                if (OwnerModel != null)
                {
                    // While this flag is set, the model and text-component handlers do not rebuild
                    // Value, because the property collection is changed mid-way here. Any
                    // exception thrown before line 851 leaves the flag set.
                    m_bIgnoreModelChanges = true;

                    // The old "Text" input is removed for every value kind. For resource and CMS
                    // resource values, nothing is added back, so the stored text property is left
                    // empty.
                    RemoveTextProperty(); 

                    if (refProperty is DesignExplicityValueVM)
                    {
                        object value = (refProperty as DesignExplicityValueVM).ExplicitValue;
                        // SetTextValue also removes the property and adds it again. It is skipped
                        // when the composite is not selected, so the text input is added back here
                        // in that case.
                        SetTextValue(value);
                        if (value != null && !DesignComposite.IsSelected)
                        {
                            OwnerModel.Properties.Add(new PropertyModel()
                            {
                                Name = "Text",
                                Type = PartEnumType.Input,
                                Value = ConvertValueToPropertyValueModel(value)
                            });
                        }
                        Value = refProperty;
                    }
                    else if (refProperty is DesignResourceValueVM)
                    {
                    }
                    else if (refProperty is DesignCmsResourceValueVM)
                    {
                    }
                    else if (refProperty is DesignCompositeBindingValueVM)
                    {
                        if ((refProperty as DesignCompositeBindingValueVM).Source != null)
                        {
                            if ((refProperty as DesignCompositeBindingValueVM).Source is VisualModel)
                            {
                                VisualPropertyValueModel vpm = new VisualPropertyValueModel();
                                PropertyModel pm = new PropertyModel();
                                pm.Name = "Text";
                                pm.Type = PartEnumType.Input;
                                // The property is added to the collection before its value is
                                // filled in. The ItemAdded handler therefore sees a property whose
                                // value is empty at first.
                                OwnerModel.Properties.Add(pm);
                                pm.Value = vpm;
                                vpm.PropertyPath = (refProperty as DesignCompositeBindingValueVM).PropertyPath;
                                vpm.Composite = (refProperty as DesignCompositeBindingValueVM).Source as VisualModel;
                                Value = refProperty;

                            }
                            else if ((refProperty as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                            {

                                ExternalAssetPropertyValueModel evpm = new ExternalAssetPropertyValueModel();
                                PropertyModel pm = new PropertyModel();
                                pm.Name = "Text";
                                pm.Type = PartEnumType.Input;
                                OwnerModel.Properties.Add(pm);
                                pm.Value = evpm;
                                string path = (refProperty as DesignCompositeBindingValueVM).PropertyPath;
                                // UpdateValueFromModel adds the "DomainComponent/" prefix to
                                // external asset paths, so it is removed here before storing. For
                                // example, "DomainComponent/Title" is stored as "Title".
                                if (path.StartsWith("DomainComponent/"))
                                {
                                    path = path.Substring("DomainComponent/".Length);
                                }
                                evpm.PropertyPath = path;
                                evpm.Composite = (refProperty as DesignCompositeBindingValueVM).Source as ExternalAssetModel;
                                Value = refProperty;
                            }
                            else
                            {
                                // Only VisualModel and ExternalAssetModel sources can be stored. A
                                // null source is skipped silently, with no error.
                                throw new Exception("Invalid binding source");
                            }
                        }
                    }

                    else if (refProperty is DesignContextPropertyFetchingValueVM)
                    {
                        PropertyValueModel bind = null;
                        BindingPropertyValueModel model = new BindingPropertyValueModel();
                        model.PropertyPath = (refProperty as DesignContextPropertyFetchingValueVM).PropertyPath;
                        model.BindingOriginalString = "current://" + model.PropertyPath;
                        bind = model;

                        PropertyModel textModel = new PropertyModel()
                        {
                            Name = "Text",
                            Type = PartEnumType.Input,
                            Value = bind
                        };
                        OwnerModel.Properties.Add(textModel);
                        Value = refProperty;

                    }
                    else if (refProperty is DesignDefaultValueVM)
                    {
                        Value = refProperty;
                    }

                    m_bIgnoreModelChanges = false;
                }
            }

            // This runs even when the value was rejected or OwnerModel is null, so the binding
            // summary always reflects the current Value.
            UpdateBindingSummaryProvider();
        }
        #endregion


        #region PerformPropertyRemoving
        /// <summary>
        /// Performs the removing of the property.
        /// </summary>
        public override void PerformPropertyRemoving()
        {
            // This property is fixed on the element, and removing it always throws.
            throw new Exception("Cannot remove this property.");
        }
        #endregion //PerformPropertyRemoving

        #region ParseText
        protected Section ParseXAML(string source)
        {

            // The XAML text is read as UTF-8 bytes, and the WPF presentation namespace is set as
            // the default so that unprefixed elements resolve.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(source)))
            {
                ParserContext context = new ParserContext();
                context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                try
                {
                    object element = XamlReader.Load(stream, context);
                    // Only a Section root is accepted. Any other root, or a parse error, returns
                    // null.
                    if (element is Section)
                    {
                        return element as Section;
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Can't parse XAML. " + ex.Message);
                }
            }
            return null;
        }
        #endregion //ParseText

        #region GetContextModel
        /// <summary>
        /// Method that gets the context model for the editor
        /// </summary>
        /// <returns></returns>
        public override AbstractModel GetContextModel()
        {
            return TextPropertyModel;
        }
        #endregion

        public override void Dispose()
        {
            base.Dispose();
             // Detaches from the text component so that it stops calling back into this disposed
             // view model.
             if (m_refIFWDomainComponentVM != null)
             {
                 m_refIFWDomainComponentVM.PropertyChanged -= OnDomainComponentVM_PropertyChanged;
             }
        }

     
    }
}
