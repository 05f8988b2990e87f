using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Common.Infos;

namespace SellaNex.Composer.Services
{
    /// <summary>
    /// CompositesSelectionAgregateVM
    /// </summary>
    public class CompositesSelectionAgregateVM : SelectionAgregateVM, IPropertiesProvider
    {
        #region Variables membres protégées

        /// <summary>
        /// Valeur de la référence aux composites agrégés
        /// </summary>
        protected IFWObservableCollection<DesignLocalCompositeVM> m_refComposites;

        /// <summary>
        /// Valeur de la référence aux propriétés agrégées
        /// </summary>
        protected IFWObservableCollection<DesignPropertyVM> m_refProperties;

        /// <summary>
        /// Valeur du nom agrégé
        /// </summary>
        protected string m_refName = "";

        /// <summary>
        /// Valeur de l'ensemble d'icones agrégé
        /// </summary>
        protected IconsSetDefinition m_refIconsSet;

        /// <summary>
        /// Agrégateur de propriétés
        /// </summary>
        protected CompositesPropertiesAgregatorVM m_refPropertiesAgregator;

        #endregion // Variables membres protégées

        #region Propriétés publiques

        /// <summary>
        /// Référence à la localisation de services
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion // Propriétés publiques

        #region Observable properties

        /// <summary>
        /// Nom
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                if (m_refName != value)
                {
                    m_refName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Ensemble d'icones
        /// </summary>
        public IconsSetDefinition IconsSet
        {
            get { return m_refIconsSet; }
            set
            {
                if (m_refIconsSet != value)
                {
                    m_refIconsSet = value;
                    NotifyPropertyChanged("IconsSet");
                }
            }
        }

        /// <summary>
        /// Composites référencés
        /// </summary>
        public IFWObservableCollection<DesignLocalCompositeVM> Composites
        {
            get { return m_refComposites; }
            set
            {
                // The old reference is kept before the assignment so that handlers and listeners
                // receive both the old and the new collection.
                IFWObservableCollection<DesignLocalCompositeVM> refOldValue = m_refComposites;
                if (m_refComposites != value)
                {
                    m_refComposites = value;
                    // Collection events are moved to the new collection and the name and icons are
                    // recomputed before the change is announced. This way listeners already see
                    // the updated Name and IconsSet.
                    HandleCompositesChanged(refOldValue, m_refComposites);
                    NotifyPropertyChanged("Composites");
                    RaiseCompositesChanged(refOldValue, m_refComposites);
                }
            }
        }

        private IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>> _CompositesChanged;
        /// <summary>
        /// Evénement lancé lorsque la référence aux composites change
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>> CompositesChanged
        {
            // This is a lock-free subscription. The current delegate is read, combined with the
            // new handler and swapped in only if the field still holds what was read. Otherwise
            // the loop retries, so concurrent add and remove calls do not lose each other's
            // handlers.
            add { IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>> currentHandler; do { currentHandler = _CompositesChanged; IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>> newHandler = (IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>>)Delegate.Combine(currentHandler, value); if (System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>>>(ref _CompositesChanged, newHandler, currentHandler) == currentHandler) break; } while (true); }
            // This is the same compare-and-swap retry loop as add, using Delegate.Remove.
            remove { IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>> currentHandler; do { currentHandler = _CompositesChanged; IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>> newHandler = (IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>>)Delegate.Remove(currentHandler, value); if (System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWObservableCollection<DesignLocalCompositeVM>>>(ref _CompositesChanged, newHandler, currentHandler) == currentHandler) break; } while (true); }
        }

        /// <summary>
        /// Déclenche l'évenement CompositesChanged
        /// </summary>
        protected void RaiseCompositesChanged(IFWObservableCollection<DesignLocalCompositeVM> refOldValue, IFWObservableCollection<DesignLocalCompositeVM> refNewValue)
        {
            if (_CompositesChanged != null)
                _CompositesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignLocalCompositeVM>>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Références des propriétés agrégées
        /// </summary>
        public IFWObservableCollection<DesignPropertyVM> Properties
        {
            get { return m_refProperties; }
            protected set
            {
                // The old reference is captured before the assignment so that it can be passed to
                // the virtual hook and to PropertiesChanged.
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

        private IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> _PropertiesChanged;
        /// <summary>
        /// Evénement lancé lorsque la référence aux propriétés change
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> PropertiesChanged
        {
            // This is a lock-free subscription that retries until the swap succeeds against an
            // unchanged field. See CompositesChanged.
            add { IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> currentHandler; do { currentHandler = _PropertiesChanged; IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> newHandler = (IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>>)Delegate.Combine(currentHandler, value); if (System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>>>(ref _PropertiesChanged, newHandler, currentHandler) == currentHandler) break; } while (true); }
            remove { IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> currentHandler; do { currentHandler = _PropertiesChanged; IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>> newHandler = (IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>>)Delegate.Remove(currentHandler, value); if (System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<IFWObservableCollection<DesignPropertyVM>>>(ref _PropertiesChanged, newHandler, currentHandler) == currentHandler) break; } while (true); }
        }

        /// <summary>
        /// Déclenche l'évenement PropertiesChanged
        /// </summary>
        protected void RaisePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            if (_PropertiesChanged != null)
                _PropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<DesignPropertyVM>>(refOldValue, refNewValue));
        }


        #endregion // Evénements de properties observables

        #region Evénements d'agrégation

        /// <summary>
        /// Evénement lancé lorsque la liste d'impacteurs change
        /// </summary>
        public event EventHandler ImpactorsChanged;

        /// <summary>
        /// Déclenche l'événement ImpactorsChanged
        /// </summary>
        public void RaiseImpactorsChanged()
        {
            if (ImpactorsChanged != null)
                ImpactorsChanged(this, new EventArgs());
        }

        /// <summary>
        /// Evénement lancé lorsqu'une consolidation est lancée
        /// </summary>
        public event EventHandler ConsolidationInitiated;

        /// <summary>
        /// Déclenche l'événement ConsolidationInitiated
        /// </summary>
        public void RaiseConsolidationInitiated()
        {
            if (ConsolidationInitiated != null)
                ConsolidationInitiated(this, new EventArgs());
        }

        /// <summary>
        /// Evénement lancé lorsqu'une consolidation vient de se terminer
        /// </summary>
        public event EventHandler ConsolidationPerformed;

        /// <summary>
        /// Déclenche l'événement ConsolidationPerformed
        /// </summary>
        public void RaiseConsolidationPerformed()
        {
            if (ConsolidationPerformed != null)
                ConsolidationPerformed(this, new EventArgs());
        }

        /// <summary>
        /// Evénement lancé lorsqu'une modification significative de la structure de la 
        /// vue des propriétés a eu lieu
        /// </summary>
        public event EventHandler PropertiesStructureChanged;

        /// <summary>
        /// Déclenche l'événement PropertiesStructureChanged
        /// </summary>
        public void RaisePropertiesStructureChanged()
        {
            if (PropertiesStructureChanged != null)
                PropertiesStructureChanged(this, new EventArgs());
        }

        /// <summary>
        /// Evénement lancé lorsque la description de propriété a changée
        /// </summary>
        public event EventHandler PropertiesSectionDescriptionChanged;

        /// <summary>
        /// Déclenche l'événement PropertiesSectionDescriptionChanged
        /// </summary>
        public void RaisePropertiesSectionDescriptionChanged()
        {
            if (PropertiesSectionDescriptionChanged != null)
                PropertiesSectionDescriptionChanged(this, new EventArgs());
        }

        #endregion // Evénements d'agrégation

        #region Constructeur

        /// <summary>
        /// Initialise une nouvelle instance de CompositesSelectionAgregateVM
        /// </summary>
        /// <param name="refServicesLocator">Localisateur de ressources</param>
        public CompositesSelectionAgregateVM(IIFWServicesLocator refServicesLocator)
        {
            ServicesLocator = refServicesLocator;

            // Passer par un IFWObservableCollection permet de réceptionner les ajouts/retraits 
            Composites = new IFWObservableCollection<DesignLocalCompositeVM>();
            // The aggregator receives this instance. It is created after Composites has been
            // assigned, and the initial assignment registers nothing because the collection is
            // empty.
            m_refPropertiesAgregator = new CompositesPropertiesAgregatorVM(ServicesLocator, this);
            m_refPropertiesAgregator.PropertiesStructureChanged += new EventHandler(OnAgregatorPropertiesStructureChanged);
            m_refPropertiesAgregator.PropertiesSectionDescriptionChanged += new EventHandler(OnAgregatorPropertiesSectionDescriptionChanged);
            // Properties is taken from the aggregator, so the exposed collection is the
            // aggregator's own instance.
            Properties = m_refPropertiesAgregator.Properties;
        }

        #endregion // Constructeur

        #region Event handlers

        /// <summary>
        /// Item ajouté à la liste de composites
        /// </summary>
        protected void OnCompositesItemAdded(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            RegisterComposite(e.Param as DesignLocalCompositeVM);
        }

        /// <summary>
        /// Item retiré de la liste de composites
        /// </summary>
        protected void OnCompositesItemRemoved(object sender, SellaNex.Events.IFWGenericEventArgs<object> e)
        {
            UnregisterComposite(e.Param as DesignLocalCompositeVM);
        }


        /// <summary>
        /// Les propriétés de la sélection ont changées
        /// </summary>
        protected void OnAgregatorPropertiesStructureChanged(object sender, EventArgs e)
        {
            RaisePropertiesStructureChanged();
        }

        /// <summary>
        /// La description des propriétés de la sélection a changé
        /// </summary>
        protected void OnAgregatorPropertiesSectionDescriptionChanged(object sender, EventArgs e)
        {
            RaisePropertiesSectionDescriptionChanged();
        }

        #endregion // Event handlers


        #region Méthodes virtuelles

        /// <summary>
        /// Détecte les changements dans la collection de composites
        /// </summary>
        protected virtual void HandleCompositesChanged(IFWObservableCollection<DesignLocalCompositeVM> refOldValue, IFWObservableCollection<DesignLocalCompositeVM> refNewValue)
        {
            // On se sert des ajouts/retraits ponctuels ce qui permet d'estimer le travail de mise à jour du nom et de l'icon
            if (refOldValue != null)
            {
                // Déconnecter les éléments qui ne sont plus dans la collection
                foreach (DesignLocalCompositeVM refComposite in refOldValue)
                    UnregisterComposite(refComposite);

                // Déconnecter les événements de la collection
                refOldValue.ItemAdded -= OnCompositesItemAdded;
                refOldValue.ItemRemoved -= OnCompositesItemRemoved;
            }
            // When this runs from the Composites setter, m_refComposites already points to the new
            // collection. The unregister calls above therefore recompute the name from the new
            // content and not from the old one.
            if (refNewValue != null)
            {
                // Connecter les éléments qui sont dans la collection
                foreach (DesignLocalCompositeVM refComposite in refNewValue)
                    RegisterComposite(refComposite);

                // Connecter les événements de la collection
                refNewValue.ItemAdded += OnCompositesItemAdded;
                refNewValue.ItemRemoved += OnCompositesItemRemoved;
            }
        }

        /// <summary>
        /// Détecte le changement des propriétés agrégées
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollection<DesignPropertyVM> refOldValue, IFWObservableCollection<DesignPropertyVM> refNewValue)
        {
            // Rien par défaut...
        }

        /// <summary>
        /// Enregistre un des composites de l'agrégat
        /// </summary>
        protected void RegisterComposite(DesignLocalCompositeVM refComposite)
        {
            // The argument is not used. The name and icons are always recomputed from the whole
            // current collection, so a null coming from a failed cast in the item handlers has no
            // effect here.
            UpdateNameAndIconSet();
        }

        /// <summary>
        /// Déenregistre un des composites de l'agrégat
        /// </summary>
        protected void UnregisterComposite(DesignLocalCompositeVM refComposite)
        {
            // This also recomputes from the whole current collection, without reading the
            // argument.
            UpdateNameAndIconSet();
        }


        /// <summary>
        /// Mets à jour le nom ainsi que l'ensemble d'icone des éléments sélectionnés
        /// </summary>
        protected void UpdateNameAndIconSet()
        {
            // Il doit y avoir autant d'acteurs, soit choix du premier
            if (Composites.Count() == 1)
            {
                // With one composite, its name and icons are shown as they are.
                Name = Composites.First().Name;
                IconsSet = Composites.First().IconsSet;
            }
            else if (Composites.Count() >= 2)
            {
                // With several composites, the first one gives the name and icons, and the count
                // of the others is appended after two spaces. For example, three selected
                // composites whose first is named "Panel" give "Panel  (+2)".
                Name = Composites.First().Name + "  (+" + (Composites.Count() - 1) + ")";
                IconsSet = Composites.First().IconsSet;
            }
            else
            {
                // An empty selection resets the name to an empty string and the icons to null.
                Name = "";
                IconsSet = null;
            }
        }


        #endregion  // Méthodes virtuelles


        #region Méthodes publiques

        /// <summary>
        /// Retourne la propriété concernée
        /// </summary>
        /// <param name="strPropertyName">Nom de la propriété</param>
        /// <returns>La propriété concernée</returns>
        public DesignPropertyVM GetProperty(string strPropertyName)
        {
            // This returns null when no property has this definition name, and the first match
            // when several share it.
            return Properties.Where(item => item.Definition.Name == strPropertyName).FirstOrDefault();
        }


        /// <summary>
        /// Liaison impossible sur un agrégat de sélection : lève systématiquement une exception
        /// </summary>
        /// <param name="strPropertyPath">Chemin de référence, pouvant contenir des références JSONPath</param>
        /// <param name="strReferenceTag">Référence d'interface : _COMPOSITEVM_, _COMPOSITEVIEW_ ou _DEFAULT_</param>
        public DesignPropertyVM GetPropertyForBindingPath(string strPropertyPath, string strReferenceTag)
        {
            // This always throws. A selection aggregate exposes no binding path.
            throw new Exception("Cannot bind on selection aggregate !");
        }

        /// <summary>
        /// Retourne la liste des impacteurs de vues de l'agrégat
        /// </summary>
        public List<IPropertiesViewImpactor> GetImpactors()
        {
            // This always returns null, so callers receive no impactor list from an aggregate.
            return null;
        }


        /// <summary>
        /// Retourne la description de section propriétés pour l'agrégat donné
        /// </summary>
        /// <returns>La description de section propriétés pour l'agrégat donné</returns>
        public PropertiesSectionDescription GetPropertiesSectionDescription()
        {
            return m_refPropertiesAgregator.GetPropertiesSectionDescription();
        }

        #endregion // Méthodes publiques


        #region Gestion de la sélection

        /// <summary>
        /// Définit quels sont les composites concernées par l'agrégation
        /// (En gérant la maj des propriétés)
        /// </summary>
        /// <param name="lstComposites"></param>
        public void SetAgregatedComposites(List<DesignLocalCompositeVM> lstComposites)
        {
            // Batch mode on the property aggregator brackets all the additions and removals below,
            // so that they are handled as one selection change. It is turned off at the end of the
            // method.
            m_refPropertiesAgregator.IsBatchModeEnabled = true;

            // The snapshot is a copy, so items can be struck off it while the live collection is
            // edited. After the loop it holds only composites that were selected before and are
            // absent from the new list, that is, the ones to drop.
            List<DesignLocalCompositeVM> previousComposites = Composites.ToList();

            foreach (var composite in lstComposites)
            {
                // A composite already selected is struck from the snapshot and left in place, so
                // it is never removed and re-added. New composites are appended in the order of
                // the list.
                if (previousComposites.Contains(composite))
                {
                    previousComposites.Remove(composite);
                }
                else
                {
                    Composites.Add(composite);
                }
            }

            // The counts can only match when nothing was added and every previous composite is to
            // be dropped. In that case the whole collection is cleared in one call instead of item
            // by item. For example, previous {A,B,C} and new list {B,D} leave the snapshot at
            // {A,C} and the collection at {A,B,C,D}. Since 4 differs from 2, A and C are removed
            // one by one, giving {B,D}. An empty new list leaves both counts equal, so everything
            // is cleared.
            if (Composites.Count() == previousComposites.Count())
            {
                Composites.Clear();
            }
            else
            {
                foreach (var composite in previousComposites)
                {
                    Composites.Remove(composite);
                }
            }

            // Turning batch mode off must stay the last step, after the collection has reached its
            // final content.
            m_refPropertiesAgregator.IsBatchModeEnabled = false;
        }


        /// <summary>
        /// Vide les composites sélectionnés
        /// </summary>
        public override void ClearAgregate()
        {
            SetAgregatedComposites(new List<DesignLocalCompositeVM>());
        }

        #endregion // Gestion de la sélection


        #region Destructeur

        /// <summary>
        /// Cette fonction est appelée lorsque le contrôle qui est relié a l'objet va disparaitre.
        /// (Chargement d'un nouveau projet, arrêt de IFWComposer par exemple.)
        /// Ajouter ici tout le nécessaire a supprimer pour que l'objet devienne objet mort.
        /// </summary>
        public override void Dispose()
        {
            // The aggregator handlers are detached before the aggregator is disposed and released.
            m_refPropertiesAgregator.PropertiesStructureChanged -= new EventHandler(OnAgregatorPropertiesStructureChanged);
            m_refPropertiesAgregator.PropertiesSectionDescriptionChanged -= new EventHandler(OnAgregatorPropertiesSectionDescriptionChanged);
            m_refPropertiesAgregator.Dispose();
            m_refPropertiesAgregator = null;
            // Once Dispose has run, Composites is null. Any later call that reads it, such as
            // SetAgregatedComposites, would fail.
            if (Composites != null)
            {
                // Clearing first leaves the old collection empty. When the setter then switches to
                // null, the unregister loop in HandleCompositesChanged runs over nothing and never
                // recomputes the name against a null collection. The switch to null also detaches
                // the ItemAdded and ItemRemoved handlers.
                Composites.Clear();
                Composites = null;
            }

            // Appel de la méthode de la classe parent en dernier !
            base.Dispose();
        }

        #endregion // Destructeur
    }
}
