/*
 * Exposes a template context as a properties provider whose one property is the design property
 * its external asset is bound to. The constructor asks the resolved IDesignCompositeManager for
 * that asset's property definition and composite model. It then loads the matching
 * DesignLocalCompositeVM and picks the composite property with the definition's binding name.
 * Setters run Handle hooks that take and release tagged references and keep Properties and the
 * CollectionChanged subscription in step. A change to the composite definition's property list
 * triggers a fresh lookup. Dispose unwinds it all by nulling the properties in dependency order.
 */
using System.Collections.Generic;
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Specialized;
using SellaNex.Presentation.Model.Common;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// Holds references on the composite and the context item property under its own tags for as
    /// long as they are assigned, and releases them when they are replaced or on Dispose.
    /// </summary>
    public class TemplateContextPropertiesProviderVM : IFWViewModel, IPropertiesProvider
    {
        #region Properties

        /// <summary>
        /// Set once in the constructor and used for every composite manager lookup, including the
        /// later one in the collection-changed handler.
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }
        protected string m_refName;
        public string Name
        {
            get { return m_refName; }
            set
            {
                string refOldValue = m_refName;
                // Ordinal string comparison, so assigning an equal name raises neither
                // PropertyChanged nor NameChanged.
                if (m_refName != value)
                {
                    m_refName = value;

                    NotifyPropertyChanged("Name");
                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        protected TemplateContext m_refTemplateContext;
        public TemplateContext TemplateContext
        {
            get { return m_refTemplateContext; }
            set
            {
                TemplateContext refOldValue = m_refTemplateContext;

                // The change test is overridable; with the default, reassigning the same instance
                // runs no hook and raises no event.
                if (ValidateTemplateContextChange(refOldValue, value))
                {
                    m_refTemplateContext = value;

                    // The hook runs before PropertyChanged and TemplateContextChanged, so
                    // listeners see whatever state it sets up.
                    HandleTemplateContextChanged(refOldValue, m_refTemplateContext);
                    NotifyPropertyChanged("TemplateContext");
                    RaiseTemplateContextChanged(refOldValue, m_refTemplateContext);
                }
            }
        }

        protected virtual bool ValidateTemplateContextChange(TemplateContext refOldValue, TemplateContext refRequestedValue)
        {
            // Reference identity, not equality: two equal but distinct contexts count as a change,
            // while null over null does not.
            return !ReferenceEquals(refOldValue, refRequestedValue);
        }

        protected DesignLocalCompositeVM m_refDesignComposite;
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;

                if (m_refDesignComposite != value)
                {
                    m_refDesignComposite = value;

                    // Moves the collection subscription and the TCPP_HDCC reference from the old
                    // composite to the new one before anyone is notified.
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);
                }
            }
        }

        protected DesignPropertyVM m_refContextItemProperty;
        public DesignPropertyVM ContextItemProperty
        {
            get { return m_refContextItemProperty; }
            set
            {
                DesignPropertyVM refOldValue = m_refContextItemProperty;

                if (m_refContextItemProperty != value)
                {
                    m_refContextItemProperty = value;

                    // Unlike the DesignComposite setter, notifications go out before the hook, so
                    // ContextItemPropertyChanged listeners still find the old item in Properties.
                    NotifyPropertyChanged("ContextItemProperty");
                    RaiseContextItemPropertyChanged(refOldValue, m_refContextItemProperty);
                    HandleContextItemPropertyChanged(refOldValue, m_refContextItemProperty);
                }
            }
        }

        /// <summary>
        /// Copied from the composite in the constructor and not refreshed when DesignComposite
        /// changes later.
        /// </summary>
        public IconsSetDefinition IconsSet { get; protected set; }

        /// <summary>
        /// In this class's own code, items enter it only through HandleContextItemPropertyChanged,
        /// so it holds the current context item property or nothing.
        /// </summary>
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;
        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get { return m_refProperties; }
            set
            {
                IFWObservableCollection<DesignPropertyVM> refOldValue = m_refProperties;

                if (m_refProperties != value)
                {
                    m_refProperties = value;

                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                    HandlePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            // Each Raise method skips the call when no handler is attached and puts the old and
            // new values in the event arguments.
            if (NameChanged != null)
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        public event IFWPropertyChangedEventHandler<TemplateContext> TemplateContextChanged;
        protected void RaiseTemplateContextChanged(TemplateContext refOldValue, TemplateContext refNewValue)
        {
            if (TemplateContextChanged != null)
                TemplateContextChanged(this, new IFWPropertyChangedEventArgs<TemplateContext>(refOldValue, refNewValue));
        }

        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }

        public event IFWPropertyChangedEventHandler<DesignPropertyVM> ContextItemPropertyChanged;
        protected void RaiseContextItemPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (ContextItemPropertyChanged != null)
                ContextItemPropertyChanged(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
        }

        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (PropertiesChanged != null)
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
        }

        public event System.EventHandler ImpactorsChanged;
        /// <summary>
        /// This and the Raise methods below are public and carry no values; nothing in this class
        /// calls them.
        /// </summary>
        public void RaiseImpactorsChanged()
        {
            if (ImpactorsChanged != null)
                ImpactorsChanged(this, new System.EventArgs());
        }

        public event System.EventHandler ConsolidationInitiated;
        public void RaiseConsolidationInitiated()
        {
            if (ConsolidationInitiated != null)
                ConsolidationInitiated(this, new System.EventArgs());
        }

        public event System.EventHandler ConsolidationPerformed;
        public void RaiseConsolidationPerformed()
        {
            if (ConsolidationPerformed != null)
                ConsolidationPerformed(this, new System.EventArgs());
        }

        public event System.EventHandler PropertiesStructureChanged;
        public void RaisePropertiesStructureChanged()
        {
            if (PropertiesStructureChanged != null)
                PropertiesStructureChanged(this, new System.EventArgs());
        }

        public event System.EventHandler PropertiesSectionDescriptionChanged;
        public void RaisePropertiesSectionDescriptionChanged()
        {
            if (PropertiesSectionDescriptionChanged != null)
                PropertiesSectionDescriptionChanged(this, new System.EventArgs());
        }

        #endregion

        #region Constructor, initializers and destructor

        /// <summary>
        /// Order matters: Properties must exist before the context item is assigned, and
        /// TemplateContext before the lookup that reads it.
        /// </summary>
        public TemplateContextPropertiesProviderVM(IIFWServicesLocator refServicesLocator, TemplateContext refTemplateContext)
        {
            ServicesLocator = refServicesLocator;

            // Created first because the ContextItemProperty setter's hook adds the item to this
            // collection.
            Properties = new IFWObservableCollection<DesignPropertyVM>();

            ExternalAssetModel refCompositeModel = null;

            // Assigned before the lookup, which reads the TemplateContext property rather than the
            // parameter.
            TemplateContext = refTemplateContext;

            // Returns the property definition for the context's external asset and hands back its
            // composite model through the out parameter; objects obtained under TCPP_Ctor are
            // released at the end of the constructor.
            DesignPropertyDefinitionVM refCompositePropertyDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetExternalAssetProperty("TCPP_Ctor", TemplateContext, out refCompositeModel);

            // The setter's hook takes a TCPP_HDCC reference and subscribes to the definition's
            // property collection.
            DesignComposite = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refCompositeModel, "TCPP_Ctor");
            Name = DesignComposite.Name;
            IconsSet = DesignComposite.IconsSet;
            // Matched by the definition's binding name; the setter's hook adds a TCPP_HCIPC
            // reference and puts the item into Properties.
            ContextItemProperty = DesignComposite.GetPropertyForBindingPath(refCompositePropertyDefinition.BindingName, "TCPP_Ctor");

            // The temporary TCPP_Ctor references are dropped now, so only the references tagged by
            // the setters' hooks stay held by this instance.
            ContextItemProperty.RemoveReference("TCPP_Ctor");
            refCompositePropertyDefinition.RemoveReference("TCPP_Ctor");
            DesignComposite.RemoveReference("TCPP_Ctor");
        }

        /// <summary>
        /// Keeps ContextItemProperty in step with the composite definition's property list, which
        /// it subscribes to through HandleDesignCompositeChanged.
        /// </summary>
        protected void OnCompositeDefinitionPropertiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (DesignComposite != null)
            {
                ExternalAssetModel refCompositeModel = null;

                // Looked up again from the template context on every change to the composite
                // definition's property list.
                DesignPropertyDefinitionVM refCompositePropertyDefinition = ServicesLocator.Resolve<IDesignCompositeManager>().GetExternalAssetProperty("TCPP_OCDPCC", TemplateContext, out refCompositeModel);

                // With no definition the context item is cleared, which also empties Properties
                // through the setter's hook.
                if (refCompositePropertyDefinition != null)
                {
                    // If this returns the instance already held, the setter does nothing and the
                    // release below only drops this lookup's TCPP_OCDPCC reference; a new instance
                    // replaces the old one, which leaves Properties and loses its TCPP_HCIPC
                    // reference.
                    ContextItemProperty = DesignComposite.GetPropertyForBindingPath(refCompositePropertyDefinition.BindingName, "TCPP_OCDPCC");
                    if (ContextItemProperty != null)
                        ContextItemProperty.RemoveReference("TCPP_OCDPCC");
                    // Released whether or not a matching design property was found.
                    refCompositePropertyDefinition.RemoveReference("TCPP_OCDPCC");
                }
                else
                    ContextItemProperty = null;
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Empty hook for subclasses, called before the TemplateContext notifications.
        /// </summary>
        protected virtual void HandleTemplateContextChanged(TemplateContext refOldValue, TemplateContext refNewValue)
        {
        }

        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Unsubscribes before releasing, so later collection changes on the old composite no
            // longer reach this instance.
            if (refOldValue != null)
            {
                refOldValue.Definition.Properties.CollectionChanged -= OnCompositeDefinitionPropertiesCollectionChanged;

                refOldValue.RemoveReference("TCPP_HDCC");
            }

            if (refNewValue != null)
            {
                // A null new value leaves the instance with no composite and no subscription.
                refNewValue.AddReference("TCPP_HDCC");

                refNewValue.Definition.Properties.CollectionChanged += OnCompositeDefinitionPropertiesCollectionChanged;
            }
        }

        protected virtual void HandleContextItemPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            // The old item leaves the list before its reference is dropped; a null new value
            // leaves Properties empty.
            if (refOldValue != null)
            {
                Properties.Remove(refOldValue);

                refOldValue.RemoveReference("TCPP_HCIPC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("TCPP_HCIPC");

                Properties.Add(refNewValue);
            }
        }

        /// <summary>
        /// Empty hook for subclasses, called after the Properties notifications.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
        }

        #endregion

        #region Services

        public DesignPropertyVM GetProperty(string strPropertyName)
        {
            // Returns the first item whose definition name equals the argument exactly, or null;
            // with the items this class adds, that is the context item property or nothing.
            return Properties.Where(item => item.Definition.Name == strPropertyName).FirstOrDefault();
        }

        public DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag)
        {
            // The caller's tag goes straight to the composite, the same way the constructor passes
            // TCPP_Ctor before releasing it.
            if (DesignComposite != null)
                return DesignComposite.GetPropertyForBindingPath(strPropertyPath, strReferenceTag);

            return null;
        }

        public List<IPropertiesViewImpactor> GetImpactors()
        {
            return null;
        }

        public PropertiesSectionDescription GetPropertiesSectionDescription()
        {
            return null;
        }

        #endregion

        #region Dispose

        public override void Dispose()
        {
            // Cleared first, while Properties still exists, because the hook removes the item from
            // that collection.
            ContextItemProperty = null;

            // Unsubscribes from the definition's property collection and releases TCPP_HDCC, so no
            // collection-changed callback runs after this point.
            DesignComposite = null;

            // Emptied before the setter nulls the field, which raises PropertiesChanged with the
            // old, now empty, collection.
            Properties.Clear();
            Properties = null;

            // Passes the default validation unless the context is already null, so
            // TemplateContextChanged fires with the old context.
            TemplateContext = null;

            base.Dispose();
        }

        #endregion
    }
}
