using SellaNex.Composer.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Composer.Services;
using SellaNex.Composer.Contracts.Services;
using System.Linq;
using SellaNex.Events;

namespace SellaNex.Composer.Extensibility
{
    /// <summary>
    /// Classe de gestion de propriétés des composites d'une présentation
    /// </summary>
    public class PropertiesManagerForEditionVM : PropertiesManagerVM
    {
        #region Fields
		
        protected BindingServiceClientVM m_refBindingServiceClient;
        protected NamedValueViewTypes m_refViewType;

        #endregion

        #region Properties
        /// <summary>
        /// Service de Binding associé à la cible du binding courant
        /// </summary>
        public BindingServiceClientVM BindingServiceClient
        {
            get { return m_refBindingServiceClient; }
            set
            {
                // The old value is captured before assignment so the change hook and the event can
                // receive both ends.
                BindingServiceClientVM refOldValue = m_refBindingServiceClient;
                // Reassigning the same instance is a no-op: no hook, no notification, and the
                // current client is not disposed.
                if (m_refBindingServiceClient != value)
                {
                    // The field is set before the hook runs, so UpdateViewType inside the hook
                    // already reads the new client.
                    m_refBindingServiceClient = value;
                    // Hook custom changes behavior
                    HandleBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                    // event
                    NotifyPropertyChanged("BindingServiceClient");
                    // Property change notification
                    RaiseBindingServiceClientChanged(refOldValue, m_refBindingServiceClient);
                }
            }
        }

        //special event ////////////////////////////////////////////////////////////////////////

        //
        // Fire on BindingServiceClient property changed
        //
        public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;
        //
        // Raise BindingServiceClient property changed
        //
        protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            if (BindingServiceClientChanged != null)
            {
                BindingServiceClientChanged(this, new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Définit le mode du view des NamedValues
        /// </summary>
        public NamedValueViewTypes ViewType
        {
            get { return m_refViewType; }
            set
            {
                // Same pattern as BindingServiceClient: an unchanged value raises nothing, so
                // editors are only re-synced on a real switch.
                NamedValueViewTypes refOldValue = m_refViewType;
                if (m_refViewType != value)
                {
                    // Assigned first so HandleViewTypeChanged and the editors it updates read the
                    // new mode through ViewType.
                    m_refViewType = value;
                    // Hook custom changes behavior
                    HandleViewTypeChanged(refOldValue, m_refViewType);
                    // Bindable event
                    NotifyPropertyChanged("ViewType");
                    // Property change notification
                    RaiseViewTypeChanged(refOldValue, m_refViewType);
                }
            }
        }

        //special event ////////////////////////////////////////////////////////////////////////

        //
        // Fire on ViewType property changed
        //
        public event IFWPropertyChangedEventHandler<NamedValueViewTypes> ViewTypeChanged;
        //
        // Raise ViewType property changed
        //
        protected void RaiseViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            if (ViewTypeChanged != null)
            {
                ViewTypeChanged(this, new IFWPropertyChangedEventArgs<NamedValueViewTypes>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Donne le type du PropertiesManager
        /// </summary>
        public override PropertiesManagerTypes PropertiesManagerType
        {
            get { return PropertiesManagerTypes.ePropertiesEditionView; }
        }
        #endregion

        #region Constructeurs

        /// <summary>
        /// Constructeur de recopie et principal.
        /// </summary>
        /// <param name="refServicesLocator">Fournisseurs de service</param>
        /// <param name="refPropertiesProvider">NamedValues cibles de la modification</param>
        public PropertiesManagerForEditionVM( IIFWServicesLocator refServicesLocator, IPropertiesProvider refPropertiesProvider )
            : base( refServicesLocator, refPropertiesProvider )
        {
            // Stays null when no common context can be found; the binding client is still created,
            // with a null context.
            CompositeBindingPanelContext refEditorContext = null;
            
            if(refPropertiesProvider is DesignLocalCompositeVM)
            {
                refEditorContext = new CompositeBindingPanelContext(refPropertiesProvider as DesignLocalCompositeVM);
            }
            else if (refPropertiesProvider is CompositesSelectionAgregateVM)
            {
                CompositesSelectionAgregateVM refCSA = refPropertiesProvider as CompositesSelectionAgregateVM;
                // Différents cas peuvent se produire :
                // -- si la sélection contient per sec un seul composite CVM, on l'utilise comme contexte
                // -- si la sélection contient des CVM provenant de containers différents, il ne peut y avoir de contexte commun (N)

                bool bCommonSharedContext = true, bSelectionContainsOnlyNCVM = false;
                // Holds the first non-null VisualContext seen; any differing context later in the
                // selection clears bCommonSharedContext.
                VisualContext refCommonSharedContext = null;
                foreach (DesignLocalCompositeVM refComposite in refCSA.Composites)
                {
                    // Only containable visuals carry a VisualContext; any other composite marks
                    // the selection as holding non-containable items.
                    if (refComposite is DesignLocalContainableVisualVM)
                    {
                        if(refComposite.Model != null)
                        {
                            // Assumes the model of a DesignLocalContainableVisualVM is a
                            // ContainableVisualModel; any other model type would throw here.
                            VisualContext refVisualContext = (refComposite.Model as ContainableVisualModel).VisualContext;
                            if (refCommonSharedContext != null && refVisualContext != refCommonSharedContext)
                            {
                                bCommonSharedContext = false;
                                // One mismatch is enough to rule out a shared context, so the scan
                                // stops early.
                                break;
                            }
                            else
                            {
                                refCommonSharedContext = refVisualContext;
                            }
                        }
                    }
                    else
                    {
                        bSelectionContainsOnlyNCVM = true;
                    }
                }

                if (refCommonSharedContext != null)
                {
                    // A mix of containable and non-containable composites only shares a context
                    // when that context is the PresentationContext.
                    if (bSelectionContainsOnlyNCVM && !(refCommonSharedContext is PresentationContext))
                    {
                        bCommonSharedContext = false;
                    }
                }

                if (bCommonSharedContext)
                {
                    // When the context is shared, the first composite represents the whole
                    // selection; an empty selection passes null.
                    refEditorContext = new CompositeBindingPanelContext(refCSA.Composites.FirstOrDefault());
                }
            }
            else if (refPropertiesProvider is DesignCollectionDataSourceVM)
            {
                // On veut afficher la collection dans le contexte de la sélection de la PM
                CollectionModel refOwnerModel = (refPropertiesProvider as DesignCollectionDataSourceVM).OwnerModel;
                // The lookup takes a reference tagged "PMFE_Ctor" that is released right after the
                // context is built, so the tags must match.
                DesignLocalCompositeVM refOwnerDesignComposite = 
                    ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refOwnerModel, "PMFE_Ctor");
                refEditorContext = new CompositeBindingPanelContext(refOwnerDesignComposite);
                refOwnerDesignComposite.RemoveReference("PMFE_Ctor");
            }

            // Assigning through the property subscribes to picker state changes and pushes the
            // client to the existing editors.
            BindingServiceClient = new BindingServiceClientVM(this.ServicesLocator, refEditorContext);

            // Called again explicitly, because the setter hook is skipped when the new client
            // equals the current field.
            UpdateViewType();
        }
        #endregion

        #region Méthodes

        // Gère les event de changement de mode du BindingServiceClient
        protected void OnIsPickerInOpeningStateChanged( object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // Opening or closing the picker switches all editors between binding and editing
            // modes.
            UpdateViewType();
        }

        /// <summary>
        /// Add NamedValue modification handler for each NamedValue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnEditorItemAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Every added item is cast to NamedValueViewForEditionVM.
            base.OnEditorItemAdded(sender, e);
            (e.Param as NamedValueViewForEditionVM).ViewType = ViewType;
        }

        /// <summary>
        /// Remove NamedValue modification handler for each NamedValue
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnEditorItemRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            base.OnEditorItemRemoved(sender, e);
        }

        /// <summary>
        /// Gère le changement de valeur d'une propriété
        /// </summary>
        /// <param name="refOldValue">Ancienne BindingServiceClientVM</param>
        /// <param name="refNewValue">Nouvelle BindingServiceClientVM</param>
        protected virtual void HandleBindingServiceClientChanged( BindingServiceClientVM refOldValue, BindingServiceClientVM refNewValue)
        {
            // The old client is unsubscribed before it is disposed; this manager owns every client
            // it is given.
            if (refOldValue != null)
            {
                refOldValue.IsPickerInOpeningStateChanged -= OnIsPickerInOpeningStateChanged;
                refOldValue.Dispose();
            }
            if (refNewValue != null)
            {
                refNewValue.IsPickerInOpeningStateChanged += OnIsPickerInOpeningStateChanged;
            }

            // On adapte le BindingServiceClient des différents NamedValueViews
            foreach (NamedValueViewVM refView in Editors)
            {
                // Every editor shares the manager's client, so a replaced client must be pushed to
                // each one.
                refView.BindingServiceClient = this.BindingServiceClient;
            }

            // The new client, or its absence, decides the mode; a null client falls back to
            // editing values.
            UpdateViewType();
        }

        /// <summary>
        /// Gère le changement de valeur d'une propriété
        /// </summary>
        /// <param name="refOldValue">Ancien NamedValueViewTypes</param>
        /// <param name="refNewValue">Nouveau NamedValueViewTypes</param>
        protected virtual void HandleViewTypeChanged(NamedValueViewTypes refOldValue, NamedValueViewTypes refNewValue)
        {
            // On adapte la ViewType des différents NamedValueViews
            foreach (NamedValueViewVM refView in Editors)
            {
                (refView as NamedValueViewForEditionVM).ViewType = ViewType;
            }

            // On met à jour la PropertiesSection
            if (PropertiesSection != null)
            {
                // Keeps the section in step with the editors when the mode changes.
                PropertiesSection.ViewType = refNewValue;
            }
        }

        /// <summary>
        /// Propriété modifiée
        /// </summary>
        /// <param name="refOldValue">Ancienne PropertiesSectionDescription</param>
        /// <param name="refNewValue">Nouvelle PropertiesSectionDescription</param>
        protected override void HandlePropertiesSectionChanged(PropertiesSectionDescription refOldValue, PropertiesSectionDescription refNewValue)
        {
            // A newly set section receives the current mode, since HandleViewTypeChanged only
            // updates the section that is present when the mode changes.
            base.HandlePropertiesSectionChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                // On passe au PropertiesSectionDescription la ViewType courante pour assurer la cohérence
                refNewValue.ViewType = ViewType;
            }
            // The quick access panel is optional; it is only told about the section when the
            // service is registered.
            if (this.ServicesLocator != null
                && this.ServicesLocator.HasService<IQuickAccessService>())
            {
                this.ServicesLocator.Resolve<IQuickAccessService>().PropertiesSection = refNewValue;
            }
        }

        /// <summary>
        /// Gère la liste des visualisation des NamedValues
        /// </summary>
        /// <param name="refOldValue">Ancienne collection des NamedValues</param>
        /// <param name="refNewValue">Nouvelle collection des NamedValues</param>
        protected override void HandleEditorsChanged(IFWObservableCollection<NamedValueViewVM> refOldValue, IFWObservableCollection<NamedValueViewVM> refNewValue)
        {
            // Editors replaced as a whole collection get the current mode here, because
            // OnEditorItemAdded only covers items added one at a time.
            base.HandleEditorsChanged(refOldValue, refNewValue);
            if (refNewValue != null)
            {
                foreach(NamedValueViewVM refView in refNewValue)
                {
                    (refView as NamedValueViewForEditionVM).ViewType = ViewType;
                }
            }
        }

        /// <summary>
        /// MàJ de la ViewType
        /// </summary>
        protected void UpdateViewType()
        {
            // Binding mode applies only while a client exists and its picker is opening; every
            // other case means editing.
            if (BindingServiceClient != null 
                && BindingServiceClient.IsPickerInOpeningState)
            {
                ViewType = NamedValueViewTypes.eBindingValues;
            }
            else
            {
                ViewType = NamedValueViewTypes.eEditingValues;
            }
        }

        /// <summary>
        /// Crée une nouvelle vue pour une NamedValue
        /// </summary>
        /// <param name="refEditor"></param>
        /// <returns></returns>
        protected override NamedValueViewVM CreatePropertyView(PropertyEditor refEditor)
        {
            // CMS properties get a dedicated view; every other editor is cast to NamedValueEditor
            // and fails if it is not one.
            if (refEditor.DesignNamedValue is DesignCmsPropertyVM)
            {
                return new CmsPropertyViewForEditionVM(refEditor.ServicesLocator, refEditor, BindingServiceClient);
            }
            else
            {
                return new NamedValueViewForEditionVM(refEditor.ServicesLocator, refEditor, BindingServiceClient);
            }
        }

        public override void Dispose()
        {
            // Clearing through the setter unsubscribes and disposes the client before the base
            // teardown.
            BindingServiceClient = null;

            base.Dispose();
        }
        #endregion
    }
}
