/*
 * Presents the properties of one design trigger as a properties provider view model. Assigning
 * DesignTrigger empties the Properties list and refills it with that trigger's property view
 * models, one per property definition, each looked up by binding name. Properties is watched
 * through its ItemAdded and ItemRemoved events, so each item entering or leaving the list gains or
 * loses the "TAPP_P" reference tag. The constructor must create Properties before assigning the
 * trigger, and Dispose unwinds those steps in reverse.
 */
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Infos;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Extensibility
{
    public class TriggerArgumentsPropertiesProviderVM : IFWViewModel, IPropertiesProvider
    {
        #region Fields

        protected string m_refName;
        protected DesignTriggerVM m_refDesignTrigger;
        /// <summary>
        /// Backing list, changed only through the Properties setter so that the ItemAdded and
        /// ItemRemoved handlers stay attached to whichever collection is current.
        /// </summary>
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;

        #endregion

        #region Properties

        #region Public

        public string Name
        {
            get { return m_refName; }
            set
            {
                string oldValue = m_refName;
                // Strings compare by value here, so assigning an equal name, or null over null,
                // returns early and raises nothing.
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                    // NameChanged runs after the generic property notification and carries both
                    // the previous and the new name.
                    RaiseNameChanged(oldValue, m_refName);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> NameChanged;
        /// <summary>
        /// Implemente un retour a l'appelant que la propriete vient d'etre mise a jour 
        /// </summary>
        /// <param name="refOldValue">Valeur precedente de la propriete</param>
        /// <param name="refNewValue">Valeur actuelle de la propriete</param>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }
        //----------------------
        public DesignTriggerVM DesignTrigger
        {
            get { return m_refDesignTrigger; }
            set
            {
                DesignTriggerVM oldValue = m_refDesignTrigger;
                if (m_refDesignTrigger != value)
                {
                    m_refDesignTrigger = value;
                    // The list is rebuilt before any notification, so listeners of DesignTrigger
                    // and DesignTriggerChanged already see the new trigger's properties.
                    HandleDesignTriggerChanged(oldValue, m_refDesignTrigger);
                    NotifyPropertyChanged("DesignTrigger");
                    RaiseDesignTriggerChanged(oldValue, m_refDesignTrigger);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignTriggerVM> DesignTriggerChanged;
        /// <summary>
        /// Implemente un retour a l'appelant que la propriete vient d'etre mise a jour 
        /// </summary>
        /// <param name="refOldValue">Valeur precedente de la propriete</param>
        /// <param name="refNewValue">Valeur actuelle de la propriete</param>
        protected void RaiseDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (DesignTriggerChanged != null)
                DesignTriggerChanged(this, new IFWPropertyChangedEventArgs<DesignTriggerVM>(refOldValue, refNewValue));
        }
        //----------------------
        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get { return m_refProperties; }
            set
            {
                IFWObservableCollection<DesignPropertyVM> oldValue = m_refProperties;
                if (m_refProperties != value)
                {
                    m_refProperties = value;
                    NotifyPropertyChanged("Properties");
                    RaisePropertiesChanged(oldValue, m_refProperties);
                    // Event handlers move only after both notifications, so the old collection
                    // keeps tagging and releasing items until this line runs.
                    HandlePropertiesChanged(oldValue, m_refProperties);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged;
        /// <summary>
        /// Implemente un retour a l'appelant que la propriete vient d'etre mise a jour 
        /// </summary>
        /// <param name="refOldValue">Valeur precedente de la propriete</param>
        /// <param name="refNewValue">Valeur actuelle de la propriete</param>
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (PropertiesChanged != null)
                PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
        }
        //----------------------

        public event System.EventHandler ImpactorsChanged;
        /// <summary>
        /// The five parameterless events below are never raised by this class itself; only callers
        /// of these public Raise methods fire them, each time with an empty EventArgs.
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

        #endregion

        #region IPropertiesProvider implementation

        public IIFWServicesLocator ServicesLocator { get; protected set; }
        public IconsSetDefinition IconsSet { get; protected set; }

        public TriggerArgumentsPropertiesProviderVM(IIFWServicesLocator refServicesLocator, DesignTriggerVM refTrigger)
        {
            ServicesLocator = refServicesLocator;
            // Created before the trigger is assigned, because HandleDesignTriggerChanged adds into
            // this list, and the handlers hooked here give each added item its "TAPP_P" tag.
            Properties = new IFWObservableCollection<DesignPropertyVM>();
            DesignTrigger = refTrigger;
            // refTrigger must be non-null, since its Definition is read right away; the Name
            // setter raises NameChanged from inside the constructor.
            Name = DesignTrigger.Definition.Name;

            // Every icon slot, normal and hover at all three sizes, uses the same Definition.Icon,
            // and Name copies the value just taken from the definition.
            IconsSet = new IconsSetDefinition()
            {
                Name = this.Name,
                SmallIcon = DesignTrigger.Definition.Icon,
                SmallIconOver = DesignTrigger.Definition.Icon,
                Icon = DesignTrigger.Definition.Icon,
                IconOver = DesignTrigger.Definition.Icon,
                BigIcon = DesignTrigger.Definition.Icon,
                BigIconOver = DesignTrigger.Definition.Icon
            };
        }

        /// <summary>
        /// Each item is expected to be a DesignPropertyVM; the tag added here is released by the
        /// removal handler below.
        /// </summary>
        protected void OnPropertiesItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).AddReference("TAPP_P");
        }
        protected void OnPropertiesItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            (e.Param as DesignPropertyVM).RemoveReference("TAPP_P");
        }

        protected virtual void HandleDesignTriggerChanged(DesignTriggerVM refOldValue, DesignTriggerVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The list is emptied before the old trigger's "TCPP_HDTC" tag is released, so the
                // trigger stays held while its properties leave the list.
                Properties.Clear();

                refOldValue.RemoveReference("TCPP_HDTC");
            }
            if (refNewValue != null)
            {
                // The new trigger is tagged first and stays held while its properties are listed.
                refNewValue.AddReference("TCPP_HDTC");

                foreach (DesignTriggerPropertyDefinitionVM propertyDef in refNewValue.Definition.Properties)
                {
                    // Each property is fetched under the temporary "TAPP_HDTC" tag; a definition
                    // with binding name B yields the property the same trigger returns for B.
                    DesignTriggerPropertyVM property =
                        refNewValue.GetPropertyFromBindingName(propertyDef.BindingName, "TAPP_HDTC");
                    Properties.Add(property);
                    // The temporary tag is dropped only after Add, by which point the added-item
                    // handler has given the property its "TAPP_P" tag, so the list's tag is what
                    // keeps it held.
                    property.RemoveReference("TAPP_HDTC");
                }
            }
        }
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (refOldValue != null)
            {
                // Once unsubscribed, later changes to the old collection no longer add or remove
                // references on behalf of this provider.
                refOldValue.ItemAdded -= this.OnPropertiesItemAdded;
                refOldValue.ItemRemoved -= this.OnPropertiesItemRemoved;
            }
            if (refNewValue != null)
            {
                refNewValue.ItemAdded += this.OnPropertiesItemAdded;
                refNewValue.ItemRemoved += this.OnPropertiesItemRemoved;
            }
        }

        public DesignPropertyVM GetProperty(string strPropertyName)
        {
            // Matches on Definition.Name, not on binding name; with two items named "Width", the
            // one earlier in list order is returned, and null when none match.
            return Properties.Where(item => item.Definition.Name == strPropertyName).FirstOrDefault();
        }

        public DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag)
        {
            throw new System.Exception("To be defined");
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

        /// <summary>
        /// The order matters here. Setting the trigger to null clears the list through the
        /// still-attached handlers, releasing the item references and then the trigger reference.
        /// Only after that is the collection detached by setting it to null, and Properties must
        /// still be non-null when it is cleared.
        /// </summary>
        public override void Dispose()
        {
            DesignTrigger = null;
            Properties.Clear();
            Properties = null;
            // The base class is disposed last, after this provider has released its references.
            base.Dispose();
        }
    }
}
