/*
 * Links one property of a composite model, identified by name and part type, to both its stored
 * design value and its live runtime value. The constructor resolves the owner's runtime instance
 * id, finds the matching PropertyModel in the owner's Properties collection and turns its stored
 * value into a design value view-model. Changes come in through the owner collection's add and
 * remove events, the bound PropertyModel's ValueChanged event, and a runtime listener that
 * refreshes CurrentValue. SetValue works the other way: it removes the stored entry and rebuilds
 * it from the requested design value, sending explicit values through the runtime first, while
 * m_bIgnoreModelChanges stops model-driven refreshes. Each of the three tracked setters runs its
 * Handle hook first, then NotifyPropertyChanged, then its typed event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Uris;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Defines a design property bound to a property of a composite model
    /// </summary>
    public partial class DesignModelPropertyVM : DesignCompositePropertyVM
    {
        /// <summary>
        /// Gets or sets value owner model runtime instance identifier
        /// </summary>
        protected object m_refOwnerRuntimeId;

        /// <summary>
        /// Property change event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> OwnerRuntimeIdChanged;

        /// <summary>
        /// Gets or sets value owner model runtime instance identifier
        /// </summary>
        public object OwnerRuntimeId
        {
            get { return m_refOwnerRuntimeId; }
            set
            {
                var refOldValue = m_refOwnerRuntimeId;
                // The comparison is by reference on object, so a boxed id equal in value to the
                // current one but held in a different box still counts as a change and
                // re-registers the runtime listener.
                if (m_refOwnerRuntimeId != value)
                {
                    m_refOwnerRuntimeId = value;
                    // The hook runs before any notification, so by the time subscribers hear of
                    // the new id the runtime listener has already moved to it and CurrentValue has
                    // been re-read.
                    HandleOwnerRuntimeIdChanged(refOldValue, m_refOwnerRuntimeId);
                    NotifyPropertyChanged("OwnerRuntimeId");
                    RaiseOwnerRuntimeIdChanged(refOldValue, m_refOwnerRuntimeId);
                }
            }
        }

        /// <summary>
        /// Raises the  [OwnerRuntimeIdChanged] event
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseOwnerRuntimeIdChanged(object refOldValue, object refNewValue)
        {
            // With no subscribers the event is null and nothing is raised.
            if (OwnerRuntimeIdChanged != null)
            {
                OwnerRuntimeIdChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets field PropertyModel.
        /// </summary>
        protected PropertyModel m_refPropertyModel;

        /// <summary>
        /// Property model change event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyModel> PropertyModelChanged;

        /// <summary>
        /// Gets or sets the PropertyModel property.
        /// </summary>
        public PropertyModel PropertyModel
        {
            get { return m_refPropertyModel; }
            set
            {
                var refOldValue = m_refPropertyModel;
                if (m_refPropertyModel != value)
                {
                    m_refPropertyModel = value;
                    // The hook moves the ValueChanged subscription and assigns PropertyValueModel,
                    // so PropertyValueModelChanged is raised before the PropertyModel notification
                    // and PropertyModelChanged.
                    HandlePropertyModelChanged(refOldValue, m_refPropertyModel);
                    NotifyPropertyChanged("PropertyModel");
                    RaisePropertyModelChanged(refOldValue, m_refPropertyModel);
                }
            }
        }

        /// <summary>
        /// Raises the  [PropertyModelChanged] event
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaisePropertyModelChanged(PropertyModel refOldValue, PropertyModel refNewValue)
        {
            if (PropertyModelChanged != null)
            {
                PropertyModelChanged(this, new IFWPropertyChangedEventArgs<PropertyModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Gets or sets the PropertyValueModel.
        /// </summary>
        protected PropertyValueModel m_refPropertyValueModel;

        /// <summary>
        /// Property value model change event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertyValueModel> PropertyValueModelChanged;

        /// <summary>
        /// Gets or sets the PropertyValueModel property.
        /// </summary>
        public PropertyValueModel PropertyValueModel
        {
            get { return m_refPropertyValueModel; }
            set
            {
                var refOldValue = m_refPropertyValueModel;
                if (m_refPropertyValueModel != value)
                {
                    m_refPropertyValueModel = value;
                    // The base hook is empty; subclasses override it to react before the change is
                    // announced.
                    HandlePropertyValueModelChanged(refOldValue, m_refPropertyValueModel);
                    NotifyPropertyChanged("PropertyValueModel");
                    RaisePropertyValueModelChanged(refOldValue, m_refPropertyValueModel);
                }
            }
        }

        /// <summary>
        /// Raises the  [PropertyValueModelChanged] event
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaisePropertyValueModelChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
            if (PropertyValueModelChanged != null)
            {
                PropertyValueModelChanged(this, new IFWPropertyChangedEventArgs<PropertyValueModel>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Set to true for the whole of SetValue so that UpdateValueFromModel returns without doing
        /// anything while SetValue removes and re-adds entries in the owner's Properties
        /// collection; SetValue clears it again at the end.
        /// </summary>
        protected bool m_bIgnoreModelChanges;

        /// <summary>
        /// Holds the id returned by ListenCompositePropertyChanges for the current runtime id, so
        /// that HandleOwnerRuntimeIdChanged can unregister exactly that listener when the id is
        /// replaced.
        /// </summary>
        protected long m_nListenerId;

        /// <summary>
        /// Gets or sets the PropertyName property.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the PropertyType property.
        /// </summary>
        public PartEnumType PropertyType { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DesignModelPropertyVM"/> class.
        /// </summary>
        /// <param name="refServicesLocator">Service Locator</param>
        /// <param name="refOwnerModel">Property owner composite model</param>
        /// <param name="refDefinition">Property definition</param>
        public DesignModelPropertyVM(IIFWServicesLocator refServicesLocator, CompositeModel refOwnerModel, DesignModelPropertyDefinitionVM refDefinition)
            : base(refServicesLocator, refOwnerModel, refDefinition)
        {
            // Name and type are set before OwnerRuntimeId because assigning the id registers the
            // runtime listener and reads the runtime value using these two values.
            PropertyName = refDefinition.PropertyInfos.Name;
            PropertyType = refDefinition.OwnerPartType;

            // Assigning the id goes through the setter, so HandleOwnerRuntimeIdChanged registers
            // the runtime listener and fills CurrentValue as part of construction.
            OwnerRuntimeId = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController.GetRuntimeInstanceId(refOwnerModel);

            // These run explicitly once name and type are known: the first binds PropertyModel to
            // the stored entry, or to null, and the second builds Value from it.
            UpdateModelProperty();
            UpdateValueFromModel();
        }

        /// <summary>
        /// Called when [runtime property changed].
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnRuntimePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The event arguments are ignored; the whole value is read again from the runtime
            // controller.
            UpdateCurrentValue();
        }

        /// <summary>
        /// Called when [properties item added].
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            PropertyModel mdl = e.Param as PropertyModel;
            // Entries are matched on both name and part type, the same key used by every lookup in
            // this class; entries that don't match are ignored.
            if (mdl.Name == PropertyName && mdl.Type == PropertyType)
            {
                // Assigning through the setter moves the ValueChanged subscription to this entry
                // and copies its current value into PropertyValueModel.
                PropertyModel = mdl;
            }
        }

        /// <summary>
        /// Called when [properties item removed].
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnPropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            PropertyModel mdl = e.Param as PropertyModel;
            if (mdl.Name == PropertyName && mdl.Type == PropertyType)
            {
                // Clearing through the setter unsubscribes from the removed entry and sets
                // PropertyValueModel to null.
                PropertyModel = null;
            }
        }

        /// <summary>
        /// Called when [property model value changed].
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="args">Event arguments.</param>
        protected virtual void OnPropertyModelValueChanged(object sender, IFWPropertyChangedEventArgs<PropertyValueModel> args)
        {
            // Follows the bound entry's value, so PropertyValueModel stays equal to
            // PropertyModel.Value without another collection lookup.
            PropertyValueModel = args.NewValue;
        }

        /// <summary>
        /// Called when value data changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The arguments.</param>
        protected void OnPropertyValueDataChanged(object sender, EventArgs args)
        {
            // Goes through UpdateValueFromModel, so nothing happens while SetValue has
            // m_bIgnoreModelChanges set.
            UpdateValueFromModel();
        }

        /// <summary>
        /// Handles the OwnerModel changed event
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleOwnerModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // Unhooking the old owner first means a replaced owner's collection edits can no
            // longer reach this view-model; hooking only non-null owners lets null be assigned
            // freely.
            if (refOldValue != null)
            {
                refOldValue.Properties.ItemAdded -= OnPropertiesItemAdded;
                refOldValue.Properties.ItemRemoved -= OnPropertiesItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.Properties.ItemAdded += OnPropertiesItemAdded;
                refNewValue.Properties.ItemRemoved += OnPropertiesItemRemoved;
            }

            // After the base handling, the property entry and Value are resolved again from
            // OwnerModel; when OwnerModel is null, both UpdateModelProperty and
            // UpdateValueFromModel assign null.
            base.HandleOwnerModelChanged(refOldValue, refNewValue);
            UpdateModelProperty();
            UpdateValueFromModel();
        }

        /// <summary>
        /// Handless the property model changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandlePropertyModelChanged(PropertyModel refOldValue, PropertyModel refNewValue)
        {
            // refValue stays null unless a new entry exists, so clearing PropertyModel also clears
            // PropertyValueModel.
            PropertyValueModel refValue = null;
            if (refOldValue != null)
            {
                refValue = null;
                refOldValue.ValueChanged -= OnPropertyModelValueChanged;
            }

            if (refNewValue != null)
            {
                // Subscribing before reading Value means later value changes on the new entry are
                // followed through OnPropertyModelValueChanged.
                refNewValue.ValueChanged += OnPropertyModelValueChanged;
                refValue = refNewValue.Value;
            }

            PropertyValueModel = refValue;
            UpdateBindingSummaryProvider();
        }

        /// <summary>
        /// Handles the property value model changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandlePropertyValueModelChanged(PropertyValueModel refOldValue, PropertyValueModel refNewValue)
        {
        }

        /// <summary>
        /// Handless the owner runtime id changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleOwnerRuntimeIdChanged(object refOldValue, object refNewValue)
        {
            // For a change from id A to B, the listener stored for A is removed, a new one is
            // registered for B and its id replaces m_nListenerId. From null, nothing is removed.
            // To null, nothing is registered, and UpdateCurrentValue then leaves CurrentValue as
            // it was.
            AbstractRuntimeControllerVM ctrl = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
            if (refOldValue != null)
            {
                ctrl.UnlistenCompositePropertyChanges(m_nListenerId);
            }
            if (refNewValue != null)
            {
                m_nListenerId = ctrl.ListenCompositePropertyChanges(refNewValue, PropertyType, PropertyName, OnRuntimePropertyChanged);
            }
            UpdateCurrentValue();
        }

        /// <summary>
        /// Updates the model property.
        /// </summary>
        protected virtual void UpdateModelProperty()
        {
            // Without an owner or a property name there is nothing to look up, so the binding is
            // cleared.
            if (OwnerModel != null && PropertyName != null)
            {
                // With several entries sharing the same name and type, the first one in collection
                // order is used; FirstOrDefault gives null when there is none.
                var mdlProperty = OwnerModel.Properties.Where(item => item.Name == PropertyName && item.Type == PropertyType).FirstOrDefault();
                PropertyModel = mdlProperty;
            }
            else
            {
                PropertyModel = null;
            }
        }

        /// <summary>
        /// Updates the value from model.
        /// </summary>
        protected virtual void UpdateValueFromModel()
        {
            // Skipped entirely while SetValue is editing the model; SetValue assigns Value itself
            // in each branch instead.
            if (!m_bIgnoreModelChanges)
            {
                if (OwnerModel != null && PropertyName != null)
                {
                    var mdlProperty = OwnerModel.Properties.Where(item => item.Name == PropertyName && item.Type == PropertyType).FirstOrDefault();
                    // No stored entry means the property is not set on this model, which is shown
                    // as DesignDefaultValueVM rather than null.
                    if (mdlProperty != null)
                    {
                        // The type tests run in this order and the first match wins, so if any of
                        // these value model types share a base class, the order decides which
                        // view-model is built.
                        if (mdlProperty.Value is ValuePropertyValueModel)
                        {
                            var mdl = mdlProperty.Value as ValuePropertyValueModel;
                            var vm = new DesignExplicityValueVM(ConvertValue(mdl.ExplicitValue));
                            Value = vm;
                        }
                        else if (mdlProperty.Value is ResourcePropertyValueModel)
                        {
                            var mdl = mdlProperty.Value as ResourcePropertyValueModel;
                            var vm = new DesignResourceValueVM(mdl.Resource);
                            Value = vm;
                        }
                        else if (mdlProperty.Value is SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel)
                        {
                            var mdl = mdlProperty.Value as SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel;
                            var vm = new DesignCmsResourceValueVM(mdl.CMSResource);
                            Value = vm;
                        }
                        else if (mdlProperty.Value is DataUriValueModel)
                        {
                            var mdl = mdlProperty.Value as DataUriValueModel;
                            var vm = new DesignDataUriValueVM(mdl);
                            Value = vm;
                        }
                        else if (mdlProperty.Value is LocalUriValueModel)
                        {
                            var mdl = mdlProperty.Value as LocalUriValueModel;
                            var vm = new DesignLocalUriValueVM(mdl);
                            Value = vm;
                        }
                        else if (mdlProperty.Value is ConvertedPropertyValueModel)
                        {
                            var mdl = mdlProperty.Value as ConvertedPropertyValueModel;
                            var pal = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition;
                            var converterDefinition = pal.GetConverterDefinitionFromConvertedPropertyValueModel(mdl);

                            // When no converter definition is found for the stored model, Value is
                            // left as it was rather than cleared.
                            if (converterDefinition != null)
                            {
                                Value = new DesignConverterBindingValueVM(converterDefinition, mdlProperty.Value as ConvertedPropertyValueModel);
                            }
                        }
                        else if (mdlProperty.Value is VisualPropertyValueModel)
                        {
                            var source = (mdlProperty.Value as VisualPropertyValueModel).Composite;
                            var prop = (mdlProperty.Value as VisualPropertyValueModel).PropertyPath;

                            Value = new DesignCompositeBindingValueVM(source, prop);
                        }
                        else if (mdlProperty.Value is ExternalAssetPropertyValueModel)
                        {
                            var source = (mdlProperty.Value as ExternalAssetPropertyValueModel).Composite;
                            var prop = (mdlProperty.Value as ExternalAssetPropertyValueModel).PropertyPath;

                            // External asset paths are stored without the prefix and shown with
                            // it. For example, a stored path "Price" becomes
                            // "DomainComponent/Price"; SetValue strips the prefix off again.
                            Value = new DesignCompositeBindingValueVM(source, "DomainComponent/" + prop);
                        }
                        else if (mdlProperty.Value is BindingPropertyValueModel)
                        {
                            string prop = (mdlProperty.Value as BindingPropertyValueModel).PropertyPath;
                            Value = new DesignContextPropertyFetchingValueVM(prop);
                        }
                        else
                        {
                            // A stored entry whose value is null or of any other type gives a null
                            // Value.
                            Value = null;
                        }
                    }
                    else
                    {
                        Value = new DesignDefaultValueVM();
                    }
                }
                else
                {
                    Value = null;
                }
            }
        }

        /// <summary>
        /// Updates the current value from runtime.
        /// </summary>
        protected void UpdateCurrentValue()
        {
            // Does nothing without a runtime id, so CurrentValue keeps its previous content in
            // that case.
            if (OwnerRuntimeId != null)
            {
                AbstractRuntimeControllerVM ctrl = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
                object refValue = null;
                // GetCompositeProperty reports success through its return value; on failure
                // CurrentValue is set to null rather than left unchanged.
                if (ctrl.GetCompositeProperty(OwnerRuntimeId, PropertyType, PropertyName, out refValue))
                {
                    CurrentValue = refValue;
                }
                else
                {
                    CurrentValue = null;
                }
            }
        }

        /// <summary>
        /// Checks if the property value is valid.
        /// </summary>
        /// <param name="refValue">The property value</param>
        /// <returns>True if valid, false otherwise</returns>
        public override bool CheckValueValid(DesignValueVM refValue)
        {
            if (refValue is DesignCompositeBindingValueVM)
            {
                var bindingModel = refValue as DesignCompositeBindingValueVM;

                // Rejects only a binding from the owner model to itself on this property's
                // BindingName, compared case-insensitively through ToUpper. For example, with
                // BindingName "Text", a path of "text" on the same owner is rejected, while the
                // same path on another model is accepted. Every other value is valid.
                if (bindingModel.Source == OwnerModel && (Definition as DesignPropertyDefinitionVM).BindingName.ToUpper() == bindingModel.PropertyPath.ToUpper())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the property value.
        /// </summary>
        /// <param name="refRequestedValue">The requested property value</param>
        public override void SetValue(DesignValueVM refRequestedValue)
        {
            // Without a runtime id, or when CheckValueValid refuses the value, the call changes
            // nothing at all.
            if (OwnerRuntimeId != null)
            {
                var ctrl = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;

                if (CheckValueValid(refRequestedValue))
                {            
                    m_bIgnoreModelChanges = true;
                    var mdlProperty = OwnerModel.Properties.Where(item => item.Name == PropertyName && item.Type == PropertyType).FirstOrDefault();
                    // When the property has no stored entry yet, one is created holding the
                    // current runtime value, with synchronisation paused for the runtime id. That
                    // entry is then removed below like any existing one, so the removal step
                    // always has an entry to clear.
                    if (mdlProperty == null)
                    {
                        ctrl.PauseSynchronisation(OwnerRuntimeId);
                        var valOldValue = ConvertValueToPropertyValueModel(CurrentValue);
                        mdlProperty = new PropertyModel();
                        mdlProperty.Name = PropertyName;
                        mdlProperty.Type = PropertyType;
                        OwnerModel.Properties.Add(mdlProperty);
                        mdlProperty.Value = valOldValue;
                        ctrl.RestartSynchronisation(OwnerRuntimeId);
                    }
                    // The value is cleared before removal, and each branch below adds a new
                    // PropertyModel. Any branch that adds nothing leaves the property without a
                    // stored entry.
                    mdlProperty.Value = null;
                    OwnerModel.Properties.Remove(mdlProperty);

                    #region Value transf.

                    // A default request is replaced by GetDefaultValue(). If that returns an
                    // explicit value, it goes through the explicit branch; the default branch
                    // below is reached only if a default view-model comes back.
                    if (refRequestedValue is DesignDefaultValueVM)
                    {
                        refRequestedValue = GetDefaultValue();
                    }

                    if (refRequestedValue is DesignExplicityValueVM)
                    {
                        // Owner model, name and type are copied first because the runtime call may
                        // lead to this view-model being disposed, and Dispose clears OwnerModel.
                        // The copies let the disposed branch still write its entry.
                        object refValue = (refRequestedValue as DesignExplicityValueVM).ExplicitValue;
                        CompositeModel refOwnerModel = OwnerModel;
                        string strPropertyName = PropertyName;
                        PartEnumType refPropertyType = PropertyType;
                                            
                        // The runtime is updated first. If it reports failure, no entry is added
                        // back and the property stays removed.
                        if (ctrl.SetCompositeProperty(OwnerRuntimeId, PropertyType, PropertyName, refValue))
                        {
                            if (!HasBeenDisposed)
                            {
                                // The value is read back from the runtime, and that read-back
                                // value, not the requested one, is what gets stored in the new
                                // entry and shown in Value.
                                if (ctrl.GetCompositeProperty(OwnerRuntimeId, PropertyType, PropertyName, out refValue))
                                {
                                    // Adding the entry is wrapped in PauseSynchronisation and
                                    // RestartSynchronisation for the runtime id, in the same way
                                    // as when the missing entry was created above.
                                    ctrl.PauseSynchronisation(OwnerRuntimeId);
                                    var valNewValue = ConvertValueToPropertyValueModel(refValue);
                                    mdlProperty = new PropertyModel();
                                    mdlProperty.Name = strPropertyName;
                                    mdlProperty.Type = refPropertyType;
                                    refOwnerModel.Properties.Add(mdlProperty);
                                    mdlProperty.Value = valNewValue;
                                    Value = new DesignExplicityValueVM(refValue);
                                    ctrl.RestartSynchronisation(OwnerRuntimeId);
                                }
                            }
                            else
                            {
                                //Case when trigger stop, the part wants to reset its initial state without sending notification.
                                if (refValue != null && refValue is string)
                                {
                                    // Only string values are restored here, as a
                                    // ValuePropertyValueModel. A non-null non-string value leaves
                                    // the property without a stored entry.
                                    ValuePropertyValueModel valModel = new ValuePropertyValueModel() { ExplicitValue = refValue as string };
                                    mdlProperty = new PropertyModel();
                                    mdlProperty.Name = strPropertyName;
                                    mdlProperty.Type = refPropertyType;
                                    refOwnerModel.Properties.Add(mdlProperty);
                                    mdlProperty.Value = valModel;
                                }
                            }
                        }
                    }
                    else if (refRequestedValue is DesignDataUriValueVM)
                    {
                        // The URI view-models already carry their value model, so it is attached
                        // as it is instead of being copied.
                        mdlProperty = new PropertyModel();
                        mdlProperty.Name = PropertyName;
                        mdlProperty.Type = PropertyType;
                        OwnerModel.Properties.Add(mdlProperty);
                        mdlProperty.Value = (refRequestedValue as DesignDataUriValueVM).DataUri;
                        Value = refRequestedValue;
                    }
                    else if (refRequestedValue is DesignLocalUriValueVM)
                    {
                        mdlProperty = new PropertyModel();
                        mdlProperty.Name = PropertyName;
                        mdlProperty.Type = PropertyType;
                        OwnerModel.Properties.Add(mdlProperty);
                        mdlProperty.Value = (refRequestedValue as DesignLocalUriValueVM).LocalUri;
                        Value = refRequestedValue;
                    }
                    else if (refRequestedValue is DesignResourceValueVM)
                    {
                        // The new resource value model is attached to the entry first, and its
                        // Resource is assigned afterwards.
                        var resPropertyValueModel = new ResourcePropertyValueModel();
                        mdlProperty = new PropertyModel();
                        mdlProperty.Name = PropertyName;
                        mdlProperty.Type = PropertyType;
                        OwnerModel.Properties.Add(mdlProperty);
                        mdlProperty.Value = resPropertyValueModel;
                        resPropertyValueModel.Resource = (refRequestedValue as DesignResourceValueVM).Resource;
                        Value = refRequestedValue;
                    }
                    else if (refRequestedValue is DesignCmsResourceValueVM)
                    {
                        var resPropertyValueModel = new SellaNex.Presentation.Model.Model.Properties.CMSResourcePropertyValueModel();
                        mdlProperty = new PropertyModel();
                        mdlProperty.Name = PropertyName;
                        mdlProperty.Type = PropertyType;
                        OwnerModel.Properties.Add(mdlProperty);
                        mdlProperty.Value = resPropertyValueModel;
                        resPropertyValueModel.CMSResource = (refRequestedValue as DesignCmsResourceValueVM).Resource;
                        Value = refRequestedValue;
                    }
                    else if (refRequestedValue is DesignConverterBindingValueVM)
                    {
                        var cpvm = (refRequestedValue as DesignConverterBindingValueVM).Model;
                        mdlProperty = new PropertyModel();
                        mdlProperty.Name = PropertyName;
                        mdlProperty.Type = PropertyType;
                        OwnerModel.Properties.Add(mdlProperty);
                        // ConverterInstance is taken off the model while it is attached to the
                        // entry and Value is assigned, then the same instance is put back.
                        var instance = cpvm.ConverterInstance;
                        cpvm.ConverterInstance = null;
                        mdlProperty.Value = cpvm;
                        Value = refRequestedValue;
                        cpvm.ConverterInstance = instance;
                    }
                    else if (refRequestedValue is DesignCompositeBindingValueVM)
                    {
                        // A binding with a null source adds no entry, so the property ends up
                        // unset.
                        if ((refRequestedValue as DesignCompositeBindingValueVM).Source != null)
                        {
                            if ((refRequestedValue as DesignCompositeBindingValueVM).Source is VisualModel)
                            {
                                var bindingModel = (DesignCompositeBindingValueVM)refRequestedValue;
                                var visualPropertyValue = new VisualPropertyValueModel();
                                mdlProperty = new PropertyModel();

                                mdlProperty.Name = PropertyName;
                                mdlProperty.Type = PropertyType;
                                OwnerModel.Properties.Add(mdlProperty);
                                mdlProperty.Value = visualPropertyValue;
                                visualPropertyValue.PropertyPath = bindingModel.PropertyPath;
                                visualPropertyValue.Composite = bindingModel.Source as VisualModel;
                                Value = refRequestedValue;
                            }
                            else if ((refRequestedValue as DesignCompositeBindingValueVM).Source is ExternalAssetModel)
                            {
                                var bindingModel = (DesignCompositeBindingValueVM)refRequestedValue;
                                var visualPropertyValue = new ExternalAssetPropertyValueModel();
                                mdlProperty = new PropertyModel();

                                mdlProperty.Name = PropertyName;
                                mdlProperty.Type = PropertyType;
                                OwnerModel.Properties.Add(mdlProperty);
                                mdlProperty.Value = visualPropertyValue;

                                // For example, "DomainComponent/Price" is stored as "Price"; a
                                // path without the prefix is stored unchanged.
                                string path = bindingModel.PropertyPath ;
                                if (path.StartsWith("DomainComponent/"))
                                    path = path.Substring("DomainComponent/".Length);
                                visualPropertyValue.PropertyPath = path;
                                visualPropertyValue.Composite = bindingModel.Source as ExternalAssetModel;
                                Value = refRequestedValue;
                            }
                            else
                            {
                                // Sources that are neither visual nor external asset models end in
                                // an exception after the old entry has already been removed.
                                throw new Exception("Invalid binding source");
                            }
                        }
                    }
                    else if (refRequestedValue is DesignContextPropertyFetchingValueVM)
                    {
                        PropertyValueModel valModel = null;
                        var mdlContextProperty = new BindingPropertyValueModel();
                        mdlContextProperty.PropertyPath = (refRequestedValue as DesignContextPropertyFetchingValueVM).PropertyPath;
                        mdlContextProperty.BindingOriginalString = "current://" + mdlContextProperty.PropertyPath; ;
                        valModel = mdlContextProperty;
                        mdlProperty = new PropertyModel();
                        mdlProperty.Name = PropertyName;
                        mdlProperty.Type = PropertyType;
                        OwnerModel.Properties.Add(mdlProperty);
                        mdlProperty.Value = valModel;
                        Value = refRequestedValue;
                    }
                    else if (refRequestedValue is DesignDefaultValueVM)
                    {
                        // No entry is added, so the property stays unset, which
                        // UpdateValueFromModel would also show as DesignDefaultValueVM.
                        Value = refRequestedValue;
                    }

                    #endregion
                    // Model-driven updates resume here; Value was already set in the branch that
                    // ran.
                    m_bIgnoreModelChanges = false;
                }
            }
        }

        /// <summary>
        /// Removes the first entry matching the name and type, clearing its value before removal as
        /// SetValue does. Without such an entry, nothing happens. No runtime value is touched.
        /// </summary>
        override public void PerformPropertyRemoving()
        {
            var mdlProperty = OwnerModel.Properties.Where(item => item.Name == PropertyName && item.Type == PropertyType).FirstOrDefault();
            if (mdlProperty != null)
            {
                mdlProperty.Value = null;
                OwnerModel.Properties.Remove(mdlProperty);
            }
        }

        /// <summary>
        /// Gets the context model.
        /// </summary>
        /// <returns>The design property context model</returns>
        public override AbstractModel GetContextModel()
        {
            // The bound entry, which is null while the property has no stored value on the owner.
            return PropertyModel;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the model and runtime references held by the
        /// <see cref="DesignModelPropertyVM"/>.
        /// </summary>
        public override void Dispose()
        {
            // Clearing the runtime id first goes through HandleOwnerRuntimeIdChanged, which
            // unregisters the runtime listener. Clearing PropertyModel then unsubscribes from the
            // entry's ValueChanged event and sets PropertyValueModel to null.
            OwnerRuntimeId = null;
            OwnerModel = null;
            PropertyModel = null;
            PropertyValueModel = null;
            OwnerRuntimeId = null;
            base.Dispose();
        }

        #endregion
    }
}
