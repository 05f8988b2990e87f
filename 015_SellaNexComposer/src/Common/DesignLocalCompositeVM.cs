/*
 * View model base for a locally designed composite. It wraps a CompositeModel, resolves a design
 * definition for it, and keeps two derived collections in step with that pair: trigger view models
 * built from the model's trigger attachments, and property view models built from the definition's
 * property definitions. Assigning Model, usually through Initialise, drives everything: it swaps
 * the definition, rebuilds the trigger collection and refreshes Name and IsLocked. Assigning a
 * definition rebuilds the property collection and subscribes to the definition's structure and
 * consolidation events, which are re-raised to this object's listeners. Trigger-editing methods
 * change the model's Attachments list and then look up the matching view model, while binding-path
 * lookups may create temporary child properties that stay cached until they are disposed.
 */
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Perspective;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Services;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SellaNex.Composer.Common
{
    public abstract class DesignLocalCompositeVM : AbstractDesignCompositeVM, ISelectableObject, IPropertiesProvider
    {
        /// <summary>
        /// Name of the composer extension entry on the model that stores the lock flag as bool
        /// text. The same string is also passed as the change-notification name for IsLocked, which
        /// matches the property's own name.
        /// </summary>
        private const string IS_LOCKED_COMPOSER_EX = "IsLocked";
        
        #region Internal Variables

        /// <summary>
        /// Cache of temporary child properties created by GetPropertyForBindingPath, keyed by the
        /// binding path they were requested for. An entry is dropped by OnSubPropertyDisposed when
        /// its property raises Disposed, so a later request for the same path builds a fresh one.
        /// </summary>
        protected Dictionary<string, DesignChildPropertyVM> m_mapTemporariesProperties = new Dictionary<string, DesignChildPropertyVM>();

        #endregion

        #region Management

        /// <summary>
        /// Only wires the Select command; model, definition and both collections stay null until a
        /// model is assigned.
        /// </summary>
        public DesignLocalCompositeVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        { Select = new IFWDelegateCommand(new Action<object>(ExecuteSelect), new Predicate<object>(CanExecuteSelect)); }

        /// <summary>
        /// Implemented by derived composites; returns the object that should be selected once this
        /// one is gone.
        /// </summary>
        public abstract ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true);

        /// <summary>
        /// Keeps Name in step with the model; HandleModelChanged subscribes this handler on the
        /// current model only.
        /// </summary>
        protected void OnNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        { UpdateName(); }

        /// <summary>
        /// Each trigger entering the collection takes a "DLC_Tr" reference. It is released in
        /// OnTriggersItemRemoved, or in HandleTriggersChanged when the whole collection is
        /// replaced.
        /// </summary>
        protected void OnTriggersItemAdded(object sender, IFWGenericEventArgs<object> e)
        { (e.Param as DesignTriggerVM).AddReference("DLC_Tr"); }

        protected void OnTriggersItemRemoved(object sender, IFWGenericEventArgs<object> e)
        { (e.Param as DesignTriggerVM).RemoveReference("DLC_Tr"); }

        /// <summary>
        /// A property added later gets UpdateExtendedInfos from the current IsSelected, the same
        /// value HandleIsSelectedChanged pushes to existing properties, so all properties agree
        /// with the selection state.
        /// </summary>
        protected void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        { (e.Param as DesignPropertyVM).AddReference("DLC_Pr"); (e.Param as DesignPropertyVM).UpdateExtendedInfos = IsSelected; }

        protected void OnPropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        { (e.Param as DesignPropertyVM).RemoveReference("DLC_Pr"); }

        /// <summary>
        /// Reassigns each property's structure from the definition's new PropertiesStructure, or
        /// clears it on every property when the definition or its structure is gone.
        /// PropertiesStructureChanged is raised in every case, even when there is no Properties
        /// collection.
        /// </summary>
        protected void OnDefinitionPropertiesStructureChanged(object sender, IFWPropertyChangedEventArgs<PropertiesStructure> args)
        {
            if (Properties != null)
            {
                if (Definition != null && Definition.PropertiesStructure != null)
                {
                    foreach (DesignPropertyVM property in Properties)
                    { property.PropertyStructure = Definition.PropertiesStructure.GetPropertyStructureForProperty(property.Definition as DesignPropertyDefinitionVM); }
                }
                else
                {
                    foreach (DesignPropertyVM property in Properties)
                    { property.PropertyStructure = null; }
                }
            }
            RaisePropertiesStructureChanged();
        }

        /// <summary>
        /// Forwards the definition's event with this object as sender.
        /// </summary>
        protected void OnDefinitionConsolidationInitiated(object sender, EventArgs e)
        { RaiseConsolidationInitiated(); }

        /// <summary>
        /// The derived state is refreshed and the triggers resynchronised first, so listeners of
        /// ConsolidationPerformed, raised last, see the updated impactors, icons, description and
        /// trigger list.
        /// </summary>
        protected void OnDefinitionConsolidationPerformed(object sender, EventArgs e)
        {
            RaiseImpactorsChanged();
            RaiseIconsSetChanged();
            RaisePropertiesSectionDescriptionChanged();
            UpdateTriggers();
            RaiseConsolidationPerformed();
        }

        /// <summary>
        /// The sender is the only handle on the disposed property, so its key is found by scanning
        /// the cache for that value. If it is not there, for example after an earlier removal,
        /// nothing is changed.
        /// </summary>
        protected void OnSubPropertyDisposed(object sender, EventArgs e)
        {
            DesignChildPropertyVM refSubProperty = sender as DesignChildPropertyVM;

            string strPropertyPath = m_mapTemporariesProperties
                .Where((KeyValuePair<string, DesignChildPropertyVM> item) => { return item.Value == refSubProperty; })
                .Select((KeyValuePair<string, DesignChildPropertyVM> item) => { return item.Key; })
                .FirstOrDefault();

            if (strPropertyPath != null)
            {
                refSubProperty.Disposed -= new EventHandler(OnSubPropertyDisposed);
                m_mapTemporariesProperties.Remove(strPropertyPath);
            }
        }

        /// <summary>
        /// The Model setter calls this after storing the new value, so Model already equals
        /// refNewValue here. The old side is torn down first (definition cleared, trigger
        /// collection disposed, name handler removed) before the new definition and trigger
        /// collection are built.
        /// </summary>
        protected virtual void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (refOldValue != null)
            {
                Definition = null;
                if (Triggers != null)
                {
                    Triggers.Dispose();
                    Triggers = null;
                }
                refOldValue.NameChanged -= new IFWPropertyChangedEventHandler<string>(OnNameChanged);
            }
            if (refNewValue != null)
            {
                // The definition must be assigned before the trigger collection is created,
                // because EvaluateDesignTriggerCreation rejects every attachment while Definition
                // is null.
                Definition = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignCompositeDefinition(refNewValue, "DLC_HaMoCh");
                // The lookup's tag is released as soon as the definition is assigned, so this
                // method leaves no "DLC_HaMoCh" reference behind.
                Definition.RemoveReference("DLC_HaMoCh");
                refNewValue.NameChanged += new IFWPropertyChangedEventHandler<string>(OnNameChanged);
                // Built over the model's "Attachments" with this class's callbacks for deciding,
                // creating and finalising each trigger view model. Assigning it runs
                // HandleTriggersChanged, which takes the "DLC_Tr" references.
                Triggers = new IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM>(
                        Model, "Attachments",
                        EvaluateDesignTriggerCreation, CreateDesignTrigger, FinalizeDesignTrigger);
            }
            // Runs for a null model too: Name becomes null, the trigger step is skipped, and
            // IsLocked keeps its last value.
            UpdateTriggers();
            UpdateName();
            UpdateIsLocked();
        }

        /// <summary>
        /// Base handling runs first. Then the old definition's property collection is disposed and
        /// its events detached, before the new definition's events are attached and a fresh
        /// property collection is built from its "Properties".
        /// </summary>
        protected override void HandleDefinitionChanged(DesignCompositeDefinitionVM refOldValue, DesignCompositeDefinitionVM refNewValue)
        {
            base.HandleDefinitionChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                if (Properties != null)
                {
                    Properties.Dispose();
                    // Setting null releases the "DLC_Pr" references through
                    // HandlePropertiesChanged.
                    Properties = null;
                }
                refOldValue.PropertiesStructureChanged -= new IFWPropertyChangedEventHandler<PropertiesStructure>(OnDefinitionPropertiesStructureChanged);
                refOldValue.ConsolidationInitiated -= new EventHandler(OnDefinitionConsolidationInitiated);
                refOldValue.ConsolidationPerformed -= new EventHandler(OnDefinitionConsolidationPerformed);
            }
            if (refNewValue != null)
            {
                refNewValue.PropertiesStructureChanged += new IFWPropertyChangedEventHandler<PropertiesStructure>(OnDefinitionPropertiesStructureChanged);
                refNewValue.ConsolidationInitiated += new EventHandler(OnDefinitionConsolidationInitiated);
                refNewValue.ConsolidationPerformed += new EventHandler(OnDefinitionConsolidationPerformed);

                Properties = new IFWSynchronizedCollection<DesignPropertyDefinitionVM, DesignPropertyVM>(
                        refNewValue, "Properties",
                        EvaluateDesignPropertyCreation, CreateDesignProperty, FinalizeDesignProperty);
            }
            // Trigger creation depends on Definition, so the existing trigger collection is
            // resynchronised against the new one.
            if (Triggers != null)
            { Triggers.UpdateItemsSynchronisation(); }
            RaiseImpactorsChanged();
            RaiseIconsSetChanged();
        }

        /// <summary>
        /// Pushes the selection state to every property. The value is read back from IsSelected,
        /// which the setter has already updated.
        /// </summary>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (Properties != null)
            foreach(DesignPropertyVM property in Properties)
            {
                property.UpdateExtendedInfos = IsSelected;
            }
        }

        /// <summary>
        /// Moves both the item handlers and the "DLC_Tr" references from the old collection to the
        /// new one, so each trigger holds the tag only while it belongs to the current collection.
        /// The old collection is not disposed here.
        /// </summary>
        protected virtual void HandleTriggersChanged(IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM> refOldValue, IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnTriggersItemAdded);
                refOldValue.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnTriggersItemRemoved);
                foreach (DesignTriggerVM trigger in refOldValue)
                { trigger.RemoveReference("DLC_Tr"); }
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnTriggersItemAdded);
                refNewValue.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnTriggersItemRemoved);
                foreach (DesignTriggerVM trigger in refNewValue)
                { trigger.AddReference("DLC_Tr"); }
            }
        }

        /// <summary>
        /// Same pattern as HandleTriggersChanged, for properties and the "DLC_Pr" tag.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= new EventHandler<IFWGenericEventArgs<object>>(OnPropertiesItemAdded);
                refOldValue.ItemRemoved -= new EventHandler<IFWGenericEventArgs<object>>(OnPropertiesItemRemoved);
                foreach (DesignPropertyVM property in refOldValue)
                { property.RemoveReference("DLC_Pr"); }
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += new EventHandler<IFWGenericEventArgs<object>>(OnPropertiesItemAdded);
                refNewValue.ItemRemoved += new EventHandler<IFWGenericEventArgs<object>>(OnPropertiesItemRemoved);
                foreach (DesignPropertyVM property in refNewValue)
                { property.AddReference("DLC_Pr"); }
            }
        }

        private void UpdateTriggers()
        {
            // Ensure that none displayed trigger is selected (it is because it can not
            // manage the modification of its underlying model type until the next
            // reload (it is because we reuse the instances).
            if (Triggers != null && ServicesLocator != null)
            {
                // Copied into a list before unselecting, so the loop does not enumerate Triggers
                // while the selection changes.
                List<DesignTriggerVM> refSelectedTriggers = Triggers.Where((DesignTriggerVM item) => { return item.IsSelected; }).ToList<DesignTriggerVM>();

                ISelectionService srvSelection = ServicesLocator.Resolve<ISelectionService>();
                if (srvSelection != null)
                {
                    foreach (DesignTriggerVM trigger in refSelectedTriggers)
                    { srvSelection.Unselect(trigger); }
                }

                // Resynchronises only after unselecting, so no trigger is selected when the
                // collection rebuilds its items.
                Triggers.UpdateItemsSynchronisation();
            }
        }

        /// <summary>
        /// Reads the lock flag from the model's extension entry named by IS_LOCKED_COMPOSER_EX;
        /// with no model or no entry, IsLocked is left unchanged. Boolean.Parse accepts "True" or
        /// "False", ignoring case and surrounding white space.
        /// </summary>
        private void UpdateIsLocked()
        {
            if (Model != null)
            {
                ComposerExtensionModel isLocked = Model.ComposerExtensions.Where(x => x.Name == IS_LOCKED_COMPOSER_EX).FirstOrDefault();
                if (isLocked != null)
                {
                    // A changed value runs HandleIsLockedChanged, which writes bool.ToString back
                    // to the same entry, so a stored "true" becomes "True".
                    IsLocked = Boolean.Parse(isLocked.Value);
                }
            }
        }

        /// <summary>
        /// Every condition must hold. The &amp;&amp; order ensures
        /// GetDesignTriggerDefinitionForModel runs only once Definition is non-null and the
        /// candidate is a TriggerModel. Attachments of other types, and triggers that no definition
        /// matches, get no view model.
        /// </summary>
        protected bool EvaluateDesignTriggerCreation(AttachmentModel refCandidate)
        { return Model != null && IsInitialized && refCandidate is TriggerModel && Definition != null && GetDesignTriggerDefinitionForModel(refCandidate as TriggerModel) != null; }

        protected void FinalizeDesignTrigger(DesignTriggerVM refItem)
        { } // Nothing to do.

        /// <summary>
        /// Every property definition of the composite definition gets a property view model.
        /// </summary>
        protected bool EvaluateDesignPropertyCreation(DesignPropertyDefinitionVM refCandidate)
        { return true; }

        /// <summary>
        /// The structure is assigned at creation, so new properties match what
        /// OnDefinitionPropertiesStructureChanged gives existing ones.
        /// </summary>
        protected DesignPropertyVM CreateDesignProperty(DesignPropertyDefinitionVM refSource)
        {
            DesignPropertyVM value = refSource.CreateDesignProperty(this);

            if (Definition != null && Definition.PropertiesStructure != null)
            { value.PropertyStructure = Definition.PropertiesStructure.GetPropertyStructureForProperty(refSource); }
            return value;
        }

        protected void FinalizeDesignProperty(DesignPropertyVM refItem)
        { } // Nothing to do.

        /// <summary>
        /// Returns the first trigger definition, in Definition.Triggers order, that matches the
        /// model, or null. Callers must ensure Definition is not null.
        /// </summary>
        protected DesignTriggerDefinitionVM GetDesignTriggerDefinitionForModel(TriggerModel refTriggerModel)
        {
            foreach (DesignTriggerDefinitionVM triggerDefinition in Definition.Triggers)
                if (triggerDefinition.IsMatchingTrigger(refTriggerModel))
                    return triggerDefinition;
            return null;
        }

        protected void UpdateName()
        {
            if (Model != null)
            { Name = Model.Name; }
            else
            { Name = null; }
        }
        
        /// <summary>
        /// Refreshes the base first, then each trigger view model in collection order.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();

            if (Triggers != null)
            {
                foreach (DesignTriggerVM trigger in Triggers)
                    trigger.Refresh();
            }
        }

        /// <summary>
        /// Setter pattern shared by Triggers, Properties, IsSelected and IsLocked. Assigning an
        /// equal value does nothing; otherwise the field is stored, the Handle method runs, then
        /// the property-changed notification and the typed changed event follow, in that order.
        /// </summary>
        public CompositeModel Model
        {
            get { return m_refModel; }
            protected set
            {
                CompositeModel refOldValue = m_refModel;
                if (m_refModel != value)
                {
                    m_refModel = value;
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }
        protected CompositeModel m_refModel;
        public event IFWPropertyChangedEventHandler<CompositeModel> ModelChanged;
        protected void RaiseModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        { if (ModelChanged != null) ModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue)); }

        /// <summary>
        /// The setter is public. Callers in this class dispose the old collection before assigning
        /// null.
        /// </summary>
        public IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM> Triggers
        {
            get { return m_refTriggers; }
            set
            {
                IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM> refOldValue = m_refTriggers;
                if (m_refTriggers != value)
                {
                    m_refTriggers = value;
                    HandleTriggersChanged(refOldValue, m_refTriggers);
                    NotifyPropertyChanged("Triggers");
                    RaiseTriggersChanged(refOldValue, m_refTriggers);
                }
            }
        }
        protected IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM> m_refTriggers;
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM>> TriggersChanged;
        protected void RaiseTriggersChanged(IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM> refOldValue, IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM> refNewValue)
        { if (TriggersChanged != null) TriggersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<AttachmentModel, DesignTriggerVM>>(refOldValue, refNewValue)); }

        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get { return m_refProperties; }
            set
            {
                IFWObservableCollection<DesignPropertyVM> refOldValue = m_refProperties;
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    HandlePropertiesChanged(refOldValue, m_refProperties);
                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        { if (PropertiesChanged != null) PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue)); }
        
        /// <summary>
        /// CanExecuteSelect reads this flag, and HandleIsSelectedChanged copies it to every
        /// property.
        /// </summary>
        public bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                bool refOldValue = m_refIsSelected;
                if (m_refIsSelected != value)
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }
        protected bool m_refIsSelected;
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        { if (IsSelectedChanged != null) IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)); }

        /// <summary>
        /// A change is persisted through HandleIsLockedChanged into the model's extensions;
        /// UpdateIsLocked sets it from the model.
        /// </summary>
        public bool IsLocked
        {
            get { return m_refIsLocked; }
            set
            {
                bool refOldValue = m_refIsLocked;
                if (m_refIsLocked != value)
                {
                    m_refIsLocked = value;
                    HandleIsLockedChanged(refOldValue, m_refIsLocked);
                    NotifyPropertyChanged(IS_LOCKED_COMPOSER_EX);
                    RaiseIsLockedChanged(refOldValue, m_refIsLocked);
                }
            }
        }
        protected bool m_refIsLocked;
        public event IFWPropertyChangedEventHandler<bool> IsLockedChanged;
        protected void RaiseIsLockedChanged(bool refOldValue, bool refNewValue)
        { if (IsLockedChanged != null) IsLockedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue)); }

        // Add or update the composer extension holding the lock state
        protected virtual void HandleIsLockedChanged(bool refOldValue, bool refNewValue)
        {
            // Requires a Model. When several entries share the name, the first one is used.
            ComposerExtensionModel isLocked = Model.ComposerExtensions.Where(x => x.Name == IS_LOCKED_COMPOSER_EX).FirstOrDefault();

            if (isLocked == null)
            {
                // A missing entry is created with the current value, so the first change adds
                // exactly one entry and later changes update it in place.
                isLocked = new ComposerExtensionModel()
                {
                    Name = IS_LOCKED_COMPOSER_EX,
                    Value = IsLocked.ToString()
                };
                
                Model.ComposerExtensions.Add(isLocked);
            }
            else
            {
                isLocked.Value = IsLocked.ToString();
            }
        }

        /// <summary>
        /// With no definition, a new empty IconsSetDefinition is returned on each read, never null.
        /// </summary>
        public virtual IconsSetDefinition IconsSet
        {
            get
            {
                if (Definition != null)
                    return Definition.IconsSet;
                else
                    return new IconsSetDefinition();
            }
        }

        /// <summary>
        /// Bound to ExecuteSelect and CanExecuteSelect by the constructor.
        /// </summary>
        public IFWDelegateCommand Select { get; protected set; }

        #endregion

        #region Design Impactors : IPropertiesImpactableProvider

        /// <summary>
        /// Raised by HandleDefinitionChanged and after consolidation; GetImpactors returns the
        /// current list.
        /// </summary>
        public event EventHandler ImpactorsChanged;
        public void RaiseImpactorsChanged()
        { if (ImpactorsChanged != null) ImpactorsChanged(this, new EventArgs()); }

        #endregion

        #region Design Icons Set

        /// <summary>
        /// Raised on the same occasions as ImpactorsChanged; IconsSet reads from the current
        /// Definition.
        /// </summary>
        public event EventHandler IconsSetChanged;
        public void RaiseIconsSetChanged()
        { if (IconsSetChanged != null) IconsSetChanged(this, new EventArgs()); }
        
        #endregion

        #region Design Consolidation

        /// <summary>
        /// Forwarded from the current definition. ConsolidationPerformed is raised only after
        /// OnDefinitionConsolidationPerformed has refreshed the dependent state.
        /// </summary>
        public event EventHandler ConsolidationInitiated;
        public void RaiseConsolidationInitiated()
        { if (ConsolidationInitiated != null) ConsolidationInitiated(this, new EventArgs()); }

        public event EventHandler ConsolidationPerformed;
        public void RaiseConsolidationPerformed()
        { if (ConsolidationPerformed != null) ConsolidationPerformed(this, new EventArgs()); }

        #endregion

        #region Design Info

        /// <summary>
        /// Raised after property structures have been reassigned from the definition.
        /// </summary>
        public event EventHandler PropertiesStructureChanged;
        public void RaisePropertiesStructureChanged()
        { if (PropertiesStructureChanged != null) PropertiesStructureChanged(this, new EventArgs()); }

        public event EventHandler PropertiesSectionDescriptionChanged;
        public void RaisePropertiesSectionDescriptionChanged()
        { if (PropertiesSectionDescriptionChanged != null) PropertiesSectionDescriptionChanged(this, new EventArgs()); }

        #endregion

        #region Aggregation

        /// <summary>
        /// Assigning the model runs HandleModelChanged and everything it sets up. Passing the model
        /// already held does nothing, because the Model setter ignores an equal value.
        /// </summary>
        public virtual void Initialise(CompositeModel refCompositeModel)
        { Model = refCompositeModel; }

        /// <summary>
        /// Applies a set of values to this composite. Container settings come first, only when the
        /// model is containable and the set gives a non-null value; then each listed property
        /// follows.
        /// </summary>
        public virtual void ApplyPropertiesSet(DesignPropertiesSet refPropertiesSet)
        {
            // Apply the containment properties
            if (Model is ContainableVisualModel)
            {
                if (refPropertiesSet.Container != null)
                { (Model as ContainableVisualModel).Container = refPropertiesSet.Container; }

                if (refPropertiesSet.ContainerStyle != null)
                { (Model as ContainableVisualModel).ContainerStyle = refPropertiesSet.ContainerStyle; }
            }

            // Then the properties
            DesignPropertyVM refPropertyVM;
            foreach (DesignPropertyInSet designPropertyInSet in refPropertiesSet.Properties)
            {
                refPropertyVM = null;
                // Entries with a family are matched on family and name. Otherwise the first
                // property with that definition name is used, and names that match nothing are
                // skipped.
                if (designPropertyInSet.Family != null)
                { refPropertyVM = GetProperty(designPropertyInSet.Family, designPropertyInSet.Name); }
                else
                { refPropertyVM = GetProperty(designPropertyInSet.Name); }

                if (refPropertyVM != null)
                {
                    // A property currently holding a binding value keeps it; a null or any other
                    // value is overwritten with the set's value.
                    if ((refPropertyVM.Value == null) || (!(refPropertyVM.Value is DesignBindingValueVM)))
                    { refPropertyVM.SetValue(designPropertyInSet.Value); }
                }
            }
        }

        /// <summary>
        /// Callback for the trigger collection. Non-trigger attachments give null; for triggers,
        /// the definition is looked up again and passed in with the model and the trigger.
        /// </summary>
        public DesignTriggerVM CreateDesignTrigger(AttachmentModel refSource)
        {
            if (refSource is TriggerModel)
            {
                DesignTriggerDefinitionVM triggerDefinition = GetDesignTriggerDefinitionForModel(refSource as TriggerModel);
                return new DesignTriggerVM(ServicesLocator, Model, refSource as TriggerModel, triggerDefinition);
            }
            return null;
        }

        /// <summary>
        /// Only the model's Attachments list is changed here; Triggers is not edited directly.
        /// </summary>
        public void RemoveTrigger(DesignTriggerVM refTrigger)
        { Model.Attachments.Remove(refTrigger.Model); }

        /// <summary>
        /// Appends at the end of Attachments, whose count includes attachments that are not
        /// triggers; e.g. with 3 attachments the new trigger is inserted at index 3.
        /// </summary>
        public DesignTriggerVM AddTrigger(DesignTriggerDefinitionVM refTriggerDefinition)
        {
            int nIndex = Model.Attachments.Count();
            return InsertTrigger(nIndex, refTriggerDefinition);
        }

        /// <summary>
        /// nIndex is a position in Model.Attachments, not in Triggers. The result is the view model
        /// Triggers holds for the new model, or null if it holds none or the definition created no
        /// trigger.
        /// </summary>
        public DesignTriggerVM InsertTrigger(int nIndex, DesignTriggerDefinitionVM refTriggerDefinition)
        {
            TriggerModel refNewTriggerModel = refTriggerDefinition.CreateTrigger();
            if (refNewTriggerModel != null)
            {
                Model.Attachments.Insert(nIndex, refNewTriggerModel);
                return Triggers.Where((DesignTriggerVM item) => { return item.Model == refNewTriggerModel; }).FirstOrDefault();
            }
            return null;
        }

        /// <summary>
        /// Replaces a trigger with one of another definition at the same position and moves its
        /// actions across. Nothing changes and null is returned if the trigger's model is not in
        /// Attachments or the new definition creates no trigger.
        /// </summary>
        public DesignTriggerVM ChangeTrigger(DesignTriggerVM refTrigger, DesignTriggerDefinitionVM refNewTriggerDefinition)
        {
            if (Model.Attachments.Contains(refTrigger.Model))
            {
                TriggerModel refTriggerModelToChange = refTrigger.Model;
                TriggerModel refNewTriggerModel = refNewTriggerDefinition.CreateTrigger();
                if (refNewTriggerModel == null)
                    return null;
                // Actions are copied out and cleared from the old trigger before it is removed, so
                // each ActionModel belongs to one trigger at a time; e.g. a trigger at index 2
                // with actions A, B becomes a new trigger at index 2 with A, B in the same order.
                List<ActionModel> refMemorizedActionModel = refTriggerModelToChange.Actions.ToList<ActionModel>();
                refTriggerModelToChange.Actions.Clear();
                int nIndex = Model.Attachments.IndexOf(refTriggerModelToChange);
                Model.Attachments.Remove(refTriggerModelToChange);
                if (refNewTriggerModel != null)
                {
                    Model.Attachments.Insert(nIndex, refNewTriggerModel);
                    foreach (ActionModel actionModel in refMemorizedActionModel)
                    { refNewTriggerModel.Actions.Add(actionModel); }
                    return Triggers.Where((DesignTriggerVM item) => { return item.Model == refNewTriggerModel; }).FirstOrDefault();
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the trigger and reinserts it one slot earlier in Attachments; e.g. in [a,b,c,d],
        /// moving d gives [a,b,d,c]. The neighbour it passes may be an attachment that is not a
        /// trigger.
        /// </summary>
        public void MoveTriggerUp(DesignTriggerVM refDesignTrigger)
        {
            TriggerModel refTriggerModel = refDesignTrigger.Model;
            int nIndexOfTrigger = Model.Attachments.IndexOf(refTriggerModel);
            Model.Attachments.Remove(refTriggerModel);
            Model.Attachments.Insert(nIndexOfTrigger - 1, refTriggerModel);
        }

        /// <summary>
        /// Mirror of MoveTriggerUp; e.g. in [a,b,c,d], removing b gives [a,c,d], and reinserting at
        /// index 2 gives [a,c,b,d].
        /// </summary>
        public void MoveTriggerDown(DesignTriggerVM refDesignTrigger)
        {
            TriggerModel refTriggerModel = refDesignTrigger.Model;
            int nIndexOfTrigger = Model.Attachments.IndexOf(refTriggerModel);
            Model.Attachments.Remove(refTriggerModel);
            Model.Attachments.Insert(nIndexOfTrigger + 1, refTriggerModel);
        }

        /// <summary>
        /// Looks up by model reference; returns null when no view model wraps that model.
        /// </summary>
        public DesignTriggerVM GetTriggerFromModel(TriggerModel refTriggerModel)
        { return Triggers.Where(item => item.Model == refTriggerModel).FirstOrDefault(); }

        /// <summary>
        /// Matches on both the definition's Family and Name, returning the first match or null.
        /// Properties must not be null here.
        /// </summary>
        public DesignPropertyVM GetProperty(string strPropertyFamily, string strPropertyName)
        {
            return Properties.Where(item 
                => (item.Definition != null) &&
                    ((item.Definition as DesignPropertyDefinitionVM).Family == strPropertyFamily) && 
                    (item.Definition.Name == strPropertyName)).FirstOrDefault();
        }

        /// <summary>
        /// Matches by definition name only, so if two families share a name the first in collection
        /// order wins. Returns null when there are no properties.
        /// </summary>
        public DesignPropertyVM GetProperty(string strPropertyName)
        {
            if (Properties != null)
            {
                foreach (DesignPropertyVM property in Properties)
                    if ((property.Definition != null) && (property.Definition.Name == strPropertyName))
                        return property;
            }
            return null;
        }

        /// <summary>
        /// Matches on PropertyName of model-backed properties, rather than on the definition name.
        /// </summary>
        public DesignPropertyVM GetModelProperty(string strPropertyName)
        {
            if (Properties != null)
            {
                foreach (DesignPropertyVM property in Properties)
                    if ((property is DesignModelPropertyVM) && ((property as DesignModelPropertyVM).PropertyName == strPropertyName))
                        return property;
            }
            return null;
        }

        /// <summary>
        /// Resolves a binding path to a property and takes a reference on it under the caller's
        /// tag. Returns null without a definition or properties, or when the path has no property
        /// definition.
        /// </summary>
        public DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag)
        {
            // Initialise the composite definition (if it is done, a path is always applied).
            if ((Definition != null) && (Properties != null))
            {
                // Check if property is a temporary one (that means a item related one).
                if (m_mapTemporariesProperties.ContainsKey(strPropertyPath))
                {
                    // A cached temporary property is reused and gains one more reference on each
                    // call.
                    DesignChildPropertyVM refChildProperty = m_mapTemporariesProperties[strPropertyPath];
                    refChildProperty.AddReference(strReferenceTag);
                    return refChildProperty;
                }

                // The lookup takes a reference under "DLC_GPFBP", which is released before
                // returning below.
                DesignPropertyDefinitionVM refPropertyDefinitionVM = (Definition as DesignLocalCompositeDefinitionVM).GetPropertyDefinitionForBindingPath(strPropertyPath, "DLC_GPFBP");
                if (refPropertyDefinitionVM != null)
                {
                    // We have retrieved the property definition.
                    DesignPropertyVM refProperty = null;
                    if (refPropertyDefinitionVM is DesignChildPropertyDefinitionVM)
                    {
                        // This case it the item one (model provider)
                        // In this case we need to create a temporary property.
                        object objValue = null;
                        // The value is evaluated at a concrete index; e.g. a binding name
                        // "Items[CURRENT].Text" is evaluated as "Items[1].Text" on this
                        // composite's runtime instance.
                        string strValueResolvingPath = refPropertyDefinitionVM.BindingName.Replace("[CURRENT]", "[1]");
                        AbstractRuntimeControllerVM refRuntimeController = ServicesLocator.Resolve<IPlayerPerspectiveProviderService>().PlayerPerspectiveProvider.RuntimeController;
                        refRuntimeController.EvaluateCompositeBinding((Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId, strValueResolvingPath, out objValue);
                        // The evaluated value seeds the new child property. It is cached by path
                        // and watched for disposal, so its cache entry goes away with it.
                        refProperty = new DesignChildPropertyVM(ServicesLocator, refPropertyDefinitionVM, objValue);
                        refProperty.Disposed += new EventHandler(OnSubPropertyDisposed);
                        m_mapTemporariesProperties[strPropertyPath] = refProperty as DesignChildPropertyVM;
                    }
                    else
                    { refProperty = Properties.Where(item => (item.Definition == refPropertyDefinitionVM)).FirstOrDefault(); }
                    // Both branches take the caller's reference before the definition lookup's
                    // reference is dropped.
                    refProperty.AddReference(strReferenceTag);
                    refPropertyDefinitionVM.RemoveReference("DLC_GPFBP");
                    return refProperty;
                }
            }
            return null;
        }
        
        /// <summary>
        /// Null until the definition exists and IsInitialized is true.
        /// </summary>
        public List<IPropertiesViewImpactor> GetImpactors()
        {
            if (Definition != null)
            {
                if (IsInitialized)
                    return Definition.GetEditionImpactors();
            }
            return null;
        }

        /// <summary>
        /// Only a DesignLocalCompositeDefinitionVM supplies a description, and only once
        /// IsInitialized is true; otherwise the result is null.
        /// </summary>
        public virtual PropertiesSectionDescription GetPropertiesSectionDescription()
        {
            if ((Definition != null) && (Definition is DesignLocalCompositeDefinitionVM))
            {
                if (IsInitialized)
                    return (Definition as DesignLocalCompositeDefinitionVM).GetPropertiesSectionDescription();
            }
            return null;
        }

        /// <summary>
        /// Exposes Model through its AbstractModel type.
        /// </summary>
        public AbstractModel GetModel()
        { return Model; }

        /// <summary>
        /// Triggers and properties are disposed and cleared first, releasing their tags through the
        /// setters. Clearing Model then clears Definition, detaches the name handler and sets Name
        /// to null, and the base disposes last.
        /// </summary>
        public override void Dispose()
        {
            if (Triggers != null)
            {
                Triggers.Dispose();
                Triggers = null;
            }
            if (Properties != null)
            {
                Properties.Dispose();
                Properties = null;
            }
            Model = null;
            base.Dispose();
        }
       
        #endregion

        #region Commands

        /// <summary>
        /// Asks the selection service to select this object; CanExecuteSelect allows this only
        /// while IsSelected is false.
        /// </summary>
        public void ExecuteSelect(object objParam)
        {
            ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            refSelectionService.Select(this, true);
        }
        public bool CanExecuteSelect(object objParam)
        {
            return !IsSelected;
        }

        #endregion
    }
}
