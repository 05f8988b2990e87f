/*
 * Merges the properties of every composite in a shared selection into one list of aggregate
 * properties that can be edited together. Assigning Composites subscribes to each composite, to
 * its property collection and to each property's structure changes. Each property is indexed under
 * a "[category][subcategory][name]" key in two dictionaries. UpdateAgregateProperties clears
 * Properties and refills it from keys whose property count equals the number of composites and
 * whose definition allows multiselection editing, then raises two events.
 * GetPropertiesSectionDescription separately chooses the section editor types that all composites
 * share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

using SellaNex.Events;

using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Services
{
	public class CompositesPropertiesAgregatorVM : IFWViewModel
	{
        #region Properties
        /// <summary>
        /// Backing field. The setter removes every subscription from the old collection and adds
        /// them to the new one before any listener is notified.
        /// </summary>
        protected IFWObservableCollection<DesignLocalCompositeVM> m_refComposites;
        /// <summary>
        /// Get/Set Composites[CompositesPropertiesAgregatorVM]
        /// </summary>
        public IFWObservableCollection<DesignLocalCompositeVM> Composites
        {
            get { return m_refComposites; }
            // HandleCompositesChanged runs before both notifications, so handlers of
            // PropertyChanged and CompositesChanged already see the dictionaries and Properties
            // built for the new collection.
            set
            {
                IFWObservableCollection<DesignLocalCompositeVM> refOldValue = m_refComposites;

                if (m_refComposites != value)
                {
                    m_refComposites = value;

                    HandleCompositesChanged(refOldValue, m_refComposites);
                    this.NotifyPropertyChanged("Composites");
                    this.RaiseCompositesChanged(refOldValue, m_refComposites);
                }
            }
        }
        /// <summary>
        /// Carries the old and the new collection and is raised after the PropertyChanged
        /// notification.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>> CompositesChanged;
        protected void RaiseCompositesChanged(IFWObservableCollection<DesignLocalCompositeVM> refOldValue, IFWObservableCollection<DesignLocalCompositeVM> refNewValue)
        {
            if (this.CompositesChanged != null)
                this.CompositesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignLocalCompositeVM>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Holds only the aggregate items built by UpdateAgregateProperties. Each rebuild clears it
        /// and fills it again rather than adjusting single items.
        /// </summary>
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;
        /// <summary>
        /// Get/Set Properties[CompositesPropertiesAgregatorVM]
        /// </summary>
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
                    this.NotifyPropertyChanged("Properties");
                    this.RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (this.PropertiesChanged != null)
                this.PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
        }

        /// <summary>
        /// While true, RegisterComposite and UnregisterComposite skip their rebuild. Setting it
        /// back to false rebuilds once. Property-level add, remove and collection-swap handlers
        /// still rebuild at once.
        /// </summary>
        protected bool m_refIsBatchModeEnabled;
        /// <summary>
        /// Get/Set IsBatchModeEnabled[CompositesPropertiesAgregatorVM]
        /// </summary>
        public bool IsBatchModeEnabled
        {
            get { return m_refIsBatchModeEnabled; }
            set
            {
                bool refOldValue = m_refIsBatchModeEnabled;

                if (m_refIsBatchModeEnabled != value)
                {
                    m_refIsBatchModeEnabled = value;

                    HandleIsBatchModeEnabledChanged(refOldValue, m_refIsBatchModeEnabled);
                    this.NotifyPropertyChanged("IsBatchModeEnabled");
                    this.RaiseIsBatchModeEnabledChanged(refOldValue, m_refIsBatchModeEnabled);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsBatchModeEnabledChanged;
        protected void RaiseIsBatchModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsBatchModeEnabledChanged != null)
                this.IsBatchModeEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Passed to every DesignAgregatePropertyVM created by UpdateAgregateProperties.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        /// <summary>
        /// Raised at the end of every UpdateAgregateProperties, even when Properties ends up empty.
        /// </summary>
        public event EventHandler PropertiesStructureChanged;
        public void RaisePropertiesStructureChanged()
        {
            if (this.PropertiesStructureChanged != null)
                this.PropertiesStructureChanged(this, new EventArgs());
        }
        /// <summary>
        /// Also raised after every rebuild, which lets listeners call
        /// GetPropertiesSectionDescription again for the new selection.
        /// </summary>
        public event EventHandler PropertiesSectionDescriptionChanged;
        public void RaisePropertiesSectionDescriptionChanged()
        {
            if (this.PropertiesSectionDescriptionChanged != null)
                this.PropertiesSectionDescriptionChanged(this, new EventArgs());
        }

        /// <summary>
        /// Key to every tracked property, across all composites, that has that key. A key is
        /// removed as soon as its list empties, so every list kept here has at least one item,
        /// which UpdateAgregateProperties needs for First().
        /// </summary>
        protected Dictionary<string, List<DesignPropertyVM>> m_mapPropertyDescriptionsToProperties = new Dictionary<string, List<DesignPropertyVM>>();
        /// <summary>
        /// Reverse map holding the key each property was filed under. Removal uses it because the
        /// property's current structure may no longer produce the old key.
        /// </summary>
        protected Dictionary<DesignPropertyVM, string> m_mapPropertiesToDescriptions = new Dictionary<DesignPropertyVM, string>();

        /// <summary>
        /// Source of the Composites collection adopted in the constructor. It is also handed to
        /// AllowMultiselectionEdition on each rebuild.
        /// </summary>
        protected CompositesSelectionAgregateVM m_refCompositesSelectionAgregate;
        #endregion
        #region Member functions
        /// <summary>
        /// Properties is assigned before Composites because assigning Composites registers
        /// composites and can call UpdateAgregateProperties, which calls Properties.Clear().
        /// </summary>
        public CompositesPropertiesAgregatorVM(IIFWServicesLocator refServicesLocator, CompositesSelectionAgregateVM refCompositesSelectionAgregate)
        {
            this.ServicesLocator = refServicesLocator;

            m_refCompositesSelectionAgregate = refCompositesSelectionAgregate;

            this.Properties = new IFWObservableCollection<DesignPropertyVM>();
            this.Composites = m_refCompositesSelectionAgregate.Composites;
        }
        #endregion 
        #region Events Management
        /// <summary>
        /// e.Param is cast with as. Anything that is not a DesignLocalCompositeVM becomes null,
        /// which RegisterComposite ignores.
        /// </summary>
        protected void OnCompositesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            this.RegisterComposite(e.Param as DesignLocalCompositeVM);
        }
        protected void OnCompositesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            this.UnregisterComposite(e.Param as DesignLocalCompositeVM);
        }

        /// <summary>
        /// Runs when a registered composite replaces its whole Properties collection. Old
        /// properties are unregistered and unhooked, new ones registered and hooked, and then the
        /// aggregate is rebuilt without checking IsBatchModeEnabled.
        /// </summary>
        protected void OnCompositePropertiesChanged(object sender, IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>> args)
        {
            if (args.OldValue != null)
            {
                foreach (DesignPropertyVM refElem in args.OldValue)
                    this.UnregisterCompositeProperty(refElem);

                args.OldValue.ItemAdded -= this.OnCompositePropertiesItemAdded;
                args.OldValue.ItemRemoved -= this.OnCompositePropertiesItemRemoved;
            }

            if (args.NewValue != null)
            {
                foreach (DesignPropertyVM refElem in args.NewValue)
                    this.RegisterCompositeProperty(refElem);

                args.NewValue.ItemAdded += this.OnCompositePropertiesItemAdded;
                args.NewValue.ItemRemoved += this.OnCompositePropertiesItemRemoved;
            }

            this.UpdateAgregateProperties();
        }
        /// <summary>
        /// Rebuilds on every single added property, regardless of IsBatchModeEnabled.
        /// </summary>
        protected void OnCompositePropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            this.RegisterCompositeProperty(e.Param as DesignPropertyVM);

            this.UpdateAgregateProperties();
        }
        /// <summary>
        /// Rebuilds on every single removed property, regardless of IsBatchModeEnabled.
        /// </summary>
        protected void OnCompositePropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            this.UnregisterCompositeProperty(e.Param as DesignPropertyVM);

            this.UpdateAgregateProperties();
        }

        /// <summary>
        /// Adds a reference tagged "CPA_PrI" to each item added to the aggregate Properties.
        /// OnPropertiesItemRemoved releases it under the same tag, so the two strings must stay
        /// identical.
        /// </summary>
        protected void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).AddReference("CPA_PrI");
        }
        protected void OnPropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).RemoveReference("CPA_PrI");
        }

        /// <summary>
        /// A composite reporting a structure change leads to a full rebuild.
        /// </summary>
        protected void OnCompositePropertiesStructureChanged(object sender, EventArgs args)
        {
            this.UpdateAgregateProperties();
        }
        /// <summary>
        /// Moves one property from its old key to the key of its new structure, using the stored
        /// key rather than args.OldValue to find the old list. A null new structure leaves the
        /// property out of both maps, but it stays subscribed, so a later non-null structure files
        /// it again. No rebuild happens here.
        /// </summary>
        protected void OnPropertyStructureChanged(object sender, IFWPropertyChangedEventArgs<PropertiesManagement.PropertyStructure> args)
        {
            DesignPropertyVM       refProperty = sender as DesignPropertyVM;

            if (args.OldValue != null)
            {
                if (m_mapPropertiesToDescriptions.ContainsKey(refProperty))
                {
                    string       strPropertyDescription = m_mapPropertiesToDescriptions[refProperty];

                    m_mapPropertiesToDescriptions.Remove(refProperty);
                    m_mapPropertyDescriptionsToProperties[strPropertyDescription].Remove(refProperty);
                    
                    // Dropping empty lists keeps the rule that every list in the map is non-empty.
                    if (m_mapPropertyDescriptionsToProperties[strPropertyDescription].Count == 0)
                        m_mapPropertyDescriptionsToProperties.Remove(strPropertyDescription);
                }
            }
            if (args.NewValue != null)
            {
                string       strPropertyDescription = this.GetPropertyDescription(refProperty, args.NewValue);

                if (strPropertyDescription != null)
                {
                    m_mapPropertiesToDescriptions[refProperty] = strPropertyDescription;

                    if (!m_mapPropertyDescriptionsToProperties.ContainsKey(strPropertyDescription))
                        m_mapPropertyDescriptionsToProperties[strPropertyDescription] = new List<DesignPropertyVM>();

                    m_mapPropertyDescriptionsToProperties[strPropertyDescription].Add(refProperty);
                }
            }
        }
        #endregion
        #region PropertyChanged management
        /// <summary>
        /// Unregisters each old composite and unhooks the old collection, then registers each new
        /// one and hooks the new collection. Every register or unregister may rebuild unless batch
        /// mode is on, so swapping a 3-item collection for a 4-item one can rebuild up to 7 times.
        /// Assigning null, as Dispose does, unregisters everything.
        /// </summary>
        protected virtual void HandleCompositesChanged(IFWObservableCollection<DesignLocalCompositeVM> refOldValue, IFWObservableCollection<DesignLocalCompositeVM> refNewValue)
        {
            if (refOldValue != null)
            {
                foreach (DesignLocalCompositeVM refElem in refOldValue)
                    this.UnregisterComposite(refElem);

                refOldValue.ItemAdded -= this.OnCompositesItemAdded;
                refOldValue.ItemRemoved -= this.OnCompositesItemRemoved;
            }

            if (refNewValue != null)
            {
                foreach (DesignLocalCompositeVM refElem in refNewValue)
                    this.RegisterComposite(refElem);

                refNewValue.ItemAdded += this.OnCompositesItemAdded;
                refNewValue.ItemRemoved += this.OnCompositesItemRemoved;
            }
        }
        /// <summary>
        /// Only moves the reference-counting handlers. Items already in either collection neither
        /// gain nor lose a reference here.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= this.OnPropertiesItemAdded;
                refOldValue.ItemRemoved -= this.OnPropertiesItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnPropertiesItemAdded;
                refNewValue.ItemRemoved += this.OnPropertiesItemRemoved;
            }
        }
        /// <summary>
        /// Turning batch mode off rebuilds once to catch up with skipped registrations. Turning it
        /// on does nothing.
        /// </summary>
        protected virtual void HandleIsBatchModeEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue == false)
                this.UpdateAgregateProperties();
        }
        #endregion
        #region Members
        /// <summary>
        /// Tracks the composite's current properties and hooks its collection and composite-level
        /// events. PropertiesChanged is hooked even when Properties is null, so a collection
        /// assigned later is still picked up.
        /// </summary>
        protected void RegisterComposite(DesignLocalCompositeVM refComposite)
        {
            if (refComposite != null)
            {
                if (refComposite.Properties != null)
                {
                    foreach (DesignPropertyVM refElem in refComposite.Properties)
                        this.RegisterCompositeProperty(refElem);

                    refComposite.Properties.ItemAdded += this.OnCompositePropertiesItemAdded;
                    refComposite.Properties.ItemRemoved += this.OnCompositePropertiesItemRemoved;
                }

                refComposite.PropertiesChanged += this.OnCompositePropertiesChanged;
                refComposite.PropertiesStructureChanged += OnCompositePropertiesStructureChanged;

                if (this.IsBatchModeEnabled == false)
                    this.UpdateAgregateProperties();
            }
        }
        /// <summary>
        /// Mirror of RegisterComposite. It must remove exactly the handlers added there, or a
        /// removed composite would keep triggering rebuilds.
        /// </summary>
        protected void UnregisterComposite(DesignLocalCompositeVM refComposite)
        {
            if (refComposite != null)
            {
                if (refComposite.Properties != null)
                {
                    foreach (DesignPropertyVM refElem in refComposite.Properties)
                        this.UnregisterCompositeProperty(refElem);

                    refComposite.Properties.ItemAdded -= this.OnCompositePropertiesItemAdded;
                    refComposite.Properties.ItemRemoved -= this.OnCompositePropertiesItemRemoved;
                }

                refComposite.PropertiesChanged -= this.OnCompositePropertiesChanged;
                refComposite.PropertiesStructureChanged -= OnCompositePropertiesStructureChanged;

                if (this.IsBatchModeEnabled == false)
                    this.UpdateAgregateProperties();
            }
        }

        /// <summary>
        /// Hooks structure changes before computing the key, so a property whose structure is
        /// currently null is still watched and gets filed once it has a structure.
        /// </summary>
        protected void RegisterCompositeProperty(DesignPropertyVM refProperty)
        {
            refProperty.PropertyStructureChanged += this.OnPropertyStructureChanged;

            string           strPropertyDescription = this.GetPropertyDescription(refProperty, refProperty.PropertyStructure);

            if (strPropertyDescription != null)
            {
                m_mapPropertiesToDescriptions[refProperty] = strPropertyDescription;

                if (!m_mapPropertyDescriptionsToProperties.ContainsKey(strPropertyDescription))
                    m_mapPropertyDescriptionsToProperties[strPropertyDescription] = new List<DesignPropertyVM>();

                m_mapPropertyDescriptionsToProperties[strPropertyDescription].Add(refProperty);
            }
        }
        /// <summary>
        /// Removes the property from both maps using the stored key. The structure handler is
        /// unhooked even when the property was never filed.
        /// </summary>
        protected void UnregisterCompositeProperty(DesignPropertyVM refProperty)
        {
            if (m_mapPropertiesToDescriptions.ContainsKey(refProperty))
            {
                string          strPropertyDescription = m_mapPropertiesToDescriptions[refProperty];

                m_mapPropertiesToDescriptions.Remove(refProperty);
                m_mapPropertyDescriptionsToProperties[strPropertyDescription].Remove(refProperty);

                if (m_mapPropertyDescriptionsToProperties[strPropertyDescription].Count == 0)
                    m_mapPropertyDescriptionsToProperties.Remove(strPropertyDescription);
            }

            refProperty.PropertyStructureChanged -= this.OnPropertyStructureChanged;
        }
        /// <summary>
        /// With 3 composites selected, a key whose list holds 3 properties becomes one aggregate
        /// property, while a key with 2 is skipped. The definition is taken from the first property
        /// in the list. With Composites null or empty, Properties stays empty, but both events are
        /// still raised.
        /// </summary>
        protected void UpdateAgregateProperties()
        {
            this.Properties.Clear();

            if (this.Composites != null)
            {
                // LINQ Count() on the observable collection gives the number of selected
                // composites to compare against each list length.
                int       nCompositeCount = this.Composites.Count();

                if (nCompositeCount != 0)
                    foreach (KeyValuePair<string, List<DesignPropertyVM>> refPropertySet in m_mapPropertyDescriptionsToProperties)
                        if (refPropertySet.Value.Count == nCompositeCount)
                        {
                            DesignPropertyDefinitionVM             refPropertyDefinition = refPropertySet.Value.First().Definition as DesignPropertyDefinitionVM;

                            if (refPropertyDefinition.AllowMultiselectionEdition(m_refCompositesSelectionAgregate))
                            {
                                DesignAgregatePropertyVM               refAgregateProperty = new DesignAgregatePropertyVM(this.ServicesLocator, refPropertyDefinition, refPropertySet.Value);

                                this.Properties.Add(refAgregateProperty);
                            }
                        }
            }

            this.RaisePropertiesStructureChanged();
            this.RaisePropertiesSectionDescriptionChanged();
        }
        /// <summary>
        /// Category "Layout", subcategory "Size" and definition name "Width" give
        /// "[Layout][Size][Width]". Properties of different composites share a list exactly when
        /// these three parts match. A null structure returns null, which callers treat as "do not
        /// file".
        /// </summary>
        protected string GetPropertyDescription(DesignPropertyVM refProperty, PropertiesManagement.PropertyStructure refStructure)
        {
            if (refStructure != null)
            {
                string      strCategory = refStructure.Category.CategoryName;
                string      strSubCategory = refStructure.SubCategory.SubCategoryName;
                string      strProperty = refProperty.Definition.Name;

                return "[" + strCategory + "][" + strSubCategory + "][" + strProperty + "]";
            }
            return null;
        }

        /// <summary>
        /// For each of the three editor slots, a type is kept only if every composite that returns
        /// a description has a non-null editor of that same runtime type. The first null or
        /// mismatch marks the slot undefined for good. For example, main editors of types X and X
        /// give a new X, while X and Y give null. Composites returning no description are skipped,
        /// and with no composites all three slots are null.
        /// </summary>
        public PropertiesSectionDescription GetPropertiesSectionDescription()
        {
            bool                                                    bForceUndefinedGeneralEditorType = false;
            bool                                                    bForceUndefinedMainEditorType = false;
            bool                                                    bForceUndefinedSecondaryEditorType = false;

            Type                                                    typeGeneralSelectionEditor = null;
            Type                                                    typeMainSelectionEditor = null;
            Type                                                    typeSecondarySelectionEditor = null;

            foreach (DesignLocalCompositeVM refComposite in this.Composites)
            {
                PropertiesSectionDescription      refCompositeSectionDescription = refComposite.GetPropertiesSectionDescription();

                if (refCompositeSectionDescription != null)
                {
                    Type                                refGeneralEditorType = refCompositeSectionDescription.GeneralProperties != null ? refCompositeSectionDescription.GeneralProperties.GetType() : null;
                    Type                                refMainEditorType = refCompositeSectionDescription.MainProperties != null ? refCompositeSectionDescription.MainProperties.GetType() : null;
                    Type                                refSecondaryEditorType = refCompositeSectionDescription.SecondaryProperties != null ? refCompositeSectionDescription.SecondaryProperties.GetType() : null;

                    // Only the editor types are kept, so each composite's description is disposed
                    // as soon as its types have been read.
                    refCompositeSectionDescription.Dispose();

                    if (bForceUndefinedGeneralEditorType == false)
                    {
                        if (typeGeneralSelectionEditor == null)
                        {
                            if (refGeneralEditorType != null)
                                typeGeneralSelectionEditor = refGeneralEditorType;
                            else
                                bForceUndefinedGeneralEditorType = true;
                        }
                        else if (typeGeneralSelectionEditor != refGeneralEditorType)
                            bForceUndefinedGeneralEditorType = true;
                    }
                    if (bForceUndefinedMainEditorType == false)
                    {
                        if (typeMainSelectionEditor == null)
                        {
                            if (refMainEditorType != null)
                                typeMainSelectionEditor = refMainEditorType;
                            else
                                bForceUndefinedMainEditorType = true;
                        }
                        else if (typeMainSelectionEditor != refMainEditorType)
                            bForceUndefinedMainEditorType = true;
                    }
                    if (bForceUndefinedSecondaryEditorType == false)
                    {
                        if (typeSecondarySelectionEditor == null)
                        {
                            if (refSecondaryEditorType != null)
                                typeSecondarySelectionEditor = refSecondaryEditorType;
                            else
                                bForceUndefinedSecondaryEditorType = true;
                        }
                        else if (typeSecondarySelectionEditor != refSecondaryEditorType)
                            bForceUndefinedSecondaryEditorType = true;
                    }
                }
            }

            {
                // Kept types are instantiated through their parameterless constructor and cast
                // with as. A type that does not implement IPropertiesSectionEditor gives null.
                Common.Interfaces.Editors.IPropertiesSectionEditor    refGeneralPropertiesSection = bForceUndefinedGeneralEditorType == false && typeGeneralSelectionEditor != null ? Activator.CreateInstance(typeGeneralSelectionEditor) as Common.Interfaces.Editors.IPropertiesSectionEditor : null;
                Common.Interfaces.Editors.IPropertiesSectionEditor    refMainPropertiesSection = bForceUndefinedMainEditorType == false && typeMainSelectionEditor != null ? Activator.CreateInstance(typeMainSelectionEditor) as Common.Interfaces.Editors.IPropertiesSectionEditor : null;
                Common.Interfaces.Editors.IPropertiesSectionEditor    refSecondaryPropertiesSection = bForceUndefinedSecondaryEditorType == false && typeSecondarySelectionEditor != null ? Activator.CreateInstance(typeSecondarySelectionEditor) as Common.Interfaces.Editors.IPropertiesSectionEditor : null;
                // The fourth constructor argument is always passed as null here.
                return new PropertiesSectionDescription(refGeneralPropertiesSection, refMainPropertiesSection, refSecondaryPropertiesSection, null);
            }
        }

        /// <summary>
        /// Setting Composites to null runs the setter, which unregisters every composite and
        /// unhooks all collection and property events before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            this.Composites = null;

            base.Dispose();
        }
        #endregion
    }
}
