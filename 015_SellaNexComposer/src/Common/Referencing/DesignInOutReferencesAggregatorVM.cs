/*
 * Builds, for one design composite, two synchronized lists of summary view models: one reference
 * summary for each property of the composite's model that passes a filter, and one summary for
 * each trigger of the composite. Setting Composite drives everything. Its handler releases the
 * previous composite and registers with the new one, then assigns CompositeModel, whose own
 * handler hooks the model's property-modified event and builds the property summaries. Each
 * collection is given three delegates (filter, create, finalize), so entries are created with the
 * shared ServicesLocator and disposed when the collection hands them back. Disposing sets
 * Composite to null, which unwinds all of this.
 */
#region Imports

using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Properties;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.Collections.ObjectModel;
using SellaNex.Composer.Common.Referencing.Summaries;

#endregion

namespace SellaNex.Composer.Common.Referencing
{
    /// <summary>
    /// DesignInOutReferencesAggregatorVM.
    /// </summary>
    public class DesignInOutReferencesAggregatorVM : IFWViewModel
    {
        #region Public Properties

        /// <summary>
        /// Shared by both creation delegates below, which pass it to every summary they build; the
        /// constructor sets it before Composite for that reason.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Gets or Sets ServicesLocator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return (m_refServicesLocator);
            }
            set
            {
                var refOldValue = m_refServicesLocator;
                // Setters in this class run their Handle hook first, then NotifyPropertyChanged,
                // then the typed event, so listeners already see the state the hook produced.
                // Nothing runs when the same instance is assigned again.
                if (ServicesLocator != value)
                {
                    m_refServicesLocator = value;

                    // Operations associated with the modified property.
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);

                    NotifyPropertyChanged("ServicesLocator");

                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        #region Property ServicesLocator Event

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// Changed only through the Composite setter, so that HandleCompositeChanged keeps the
        /// reference registration and the trigger summaries in step with it.
        /// </summary>
        protected DesignLocalCompositeVM m_refComposite;

        /// <summary>
        /// Gets or Sets Composite.
        /// </summary>
        public DesignLocalCompositeVM Composite
        {
            get
            {
                return (m_refComposite);
            }
            set
            {
                var refOldValue = m_refComposite;
                if (m_refComposite != value)
                {
                    m_refComposite = value;

                    // Operations associated with the modified property.
                    HandleCompositeChanged(refOldValue, m_refComposite);

                    NotifyPropertyChanged("Composite");

                    RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }

        #region Property Composite Event

        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> CompositeChanged;

        protected void RaiseCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (CompositeChanged != null)
            {
                CompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// Assigned from Composite.Model by HandleCompositeChanged, or set to null when the
        /// composite is released; this setter's hook owns the event subscription and
        /// PropertiesSummaries.
        /// </summary>
        protected CompositeModel m_refCompositeModel;

        /// <summary>
        /// Gets or Sets CompositeModel.
        /// </summary>
        public CompositeModel CompositeModel
        {
            get
            {
                return (m_refCompositeModel);
            }
            set
            {
                var refOldValue = m_refCompositeModel;
                if (CompositeModel != value)
                {
                    m_refCompositeModel = value;

                    // Operations associated with the modified property.
                    HandleCompositeModelChanged(refOldValue, m_refCompositeModel);

                    NotifyPropertyChanged("CompositeModel");

                    RaiseCompositeModelChanged(refOldValue, m_refCompositeModel);
                }
            }
        }

        #region Property CompositeModel Event

        public event IFWPropertyChangedEventHandler<CompositeModel> CompositeModelChanged;

        protected void RaiseCompositeModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (CompositeModelChanged != null)
            {
                CompositeModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }

        #endregion

        /// <summary>
        /// Rebuilt each time CompositeModel changes and disposed by that property's hook; no hook
        /// runs in this setter, so assigning it directly does not dispose the previous collection.
        /// </summary>
        protected IFWSynchronizedCollection<PropertyModel, DesignReferenceSummaryVM> m_lstPropertiesSummaries;

        public IFWSynchronizedCollection<PropertyModel, DesignReferenceSummaryVM> PropertiesSummaries
        {
            get
            {
                return (m_lstPropertiesSummaries);
            }
            set
            {
                var refOldValue = m_lstPropertiesSummaries;
                if (refOldValue != value)
                {
                    m_lstPropertiesSummaries = value;

                    NotifyPropertyChanged("PropertiesSummaries");

                    RaisePropertiesSummariesChanged(refOldValue, m_lstPropertiesSummaries);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<PropertyModel, DesignReferenceSummaryVM>> PropertiesSummariesChanged;

        protected void RaisePropertiesSummariesChanged(IFWSynchronizedCollection<PropertyModel, DesignReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<PropertyModel, DesignReferenceSummaryVM> refNewValue)
        {
            if (PropertiesSummariesChanged != null)
            {
                PropertiesSummariesChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<PropertyModel, DesignReferenceSummaryVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Triggers of Composite
        /// </summary>
        protected IFWSynchronizedCollection<DesignTriggerVM, DesignTriggerSummaryVM> m_lstTriggersSummaries;

        /// <summary>
        /// Built from the composite's "Triggers" member by HandleCompositeChanged, and disposed
        /// there when that composite is replaced or released.
        /// </summary>
        public IFWSynchronizedCollection<DesignTriggerVM, DesignTriggerSummaryVM> TriggersSummaries
        {
            get
            {
                return (m_lstTriggersSummaries);
            }
            set
            {
                var refOldValue = m_lstTriggersSummaries;
                if (refOldValue != value)
                {
                    m_lstTriggersSummaries = value;

                    NotifyPropertyChanged("TriggersSummaries");

                    RaiseTriggersSummariesChanged(refOldValue, m_lstTriggersSummaries);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignTriggerVM, DesignTriggerSummaryVM>> TriggersSummariesChanged;

        protected void RaiseTriggersSummariesChanged(IFWSynchronizedCollection<DesignTriggerVM, DesignTriggerSummaryVM> refOldValue, IFWSynchronizedCollection<DesignTriggerVM, DesignTriggerSummaryVM> refNewValue)
        {
            if (TriggersSummariesChanged != null)
            {
                TriggersSummariesChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignTriggerVM, DesignTriggerSummaryVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// ServicesLocator is assigned first because setting Composite builds both summary
        /// collections, whose creation delegates hand ServicesLocator to each new summary.
        /// </summary>
        public DesignInOutReferencesAggregatorVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite)
        {
            ServicesLocator = refServicesLocator;

            Composite = refComposite;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// Called for property changes inside the current CompositeModel. Only changes whose source
        /// is a PropertyModel are forwarded, and PropertiesSummaries is asked to update the
        /// synchronisation of that one item rather than being rebuilt.
        /// </summary>
        protected void OnModelPropertyModified(IFWTreeViewModel refSource, ModelPropertyModifiedEventArgs refArgs)
        {
            if (refArgs.Source is PropertyModel)
            {
                PropertiesSummaries.UpdateItemSynchronisation(refArgs.Source as PropertyModel);
            }
        }
        #endregion

        #region Models / Views / VMs Handling

        /// <summary>
        /// Does nothing by default.
        /// Override this method to react to a change of the services locator.
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }

        /// <summary>
        /// Releases the old composite before wiring the new one. For the old composite, the trigger
        /// summaries are disposed and CompositeModel is set to null, whose hook unsubscribes and
        /// disposes the property summaries; the string reference taken earlier is then removed. For
        /// the new composite, the same string is added, CompositeModel takes Composite.Model, and a
        /// fresh trigger collection is built. The add and remove keys must stay identical for the
        /// registration to be released.
        /// </summary>
        protected virtual void HandleCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                TriggersSummaries.Dispose();

                CompositeModel = null;

                refOldValue.RemoveReference("CIORA_C");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("CIORA_C");

                // Composite already holds refNewValue here, because the setter assigns the field
                // before calling this hook. If Composite.Model is null, the setter sees no change
                // and no property summaries are built.
                CompositeModel = Composite.Model;

                // TriggerDetails Collection
                TriggersSummaries = new IFWSynchronizedCollection<DesignTriggerVM, DesignTriggerSummaryVM>(
                                                                refNewValue,
                                                                "Triggers",
                                                                TriggerDetailEvaluationDelegate,
                                                                CreateTriggerDetailForDesignTrigger,
                                                                FinalizeRemoveTriggerDetail);
            }
        }

        /// <summary>
        /// Moves the ModelPropertyModified subscription from the old model to the new one. It
        /// disposes the property summaries built for the old model and builds new ones over the new
        /// model's Properties list, using the three delegates below.
        /// </summary>
        protected virtual void HandleCompositeModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ModelPropertyModified -= OnModelPropertyModified;

                PropertiesSummaries.Dispose();
            }

            if (refNewValue != null)
            {
                refNewValue.ModelPropertyModified += OnModelPropertyModified;

                // PropertyModel Collection
                PropertiesSummaries = new IFWSynchronizedCollection<PropertyModel, DesignReferenceSummaryVM>(
                                                                refNewValue.Properties,
                                                                EvaluateReferenceSummaryForPropertyModelCreation,
                                                                CreateReferenceSummaryForPropertyModel,
                                                                FinalizeReferenceSummaryForPropertyModel);
            }
        }
        
        /// <summary>
        /// Filter delegate: a property gets a summary only when DesignReferenceSummaryVM accepts
        /// its ReferenceContext.
        /// </summary>
        protected bool EvaluateReferenceSummaryForPropertyModelCreation(PropertyModel refPropertyModel)
        {
            if (DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation(refPropertyModel.ReferenceContext))
                return true;

            return false;
        }

        /// <summary>
        /// Create delegate for properties that pass the filter; the false argument is passed
        /// unchanged to BuildReferenceSummary together with the shared ServicesLocator.
        /// </summary>
        protected DesignReferenceSummaryVM CreateReferenceSummaryForPropertyModel(PropertyModel refPropertyModel)
        {
            return DesignReferenceSummaryVM.BuildReferenceSummary(ServicesLocator, refPropertyModel.ReferenceContext, false);
        }

        /// <summary>
        /// Finalize delegate: the collection hands back a summary it no longer holds, and this
        /// disposes it.
        /// </summary>
        protected void FinalizeReferenceSummaryForPropertyModel(DesignReferenceSummaryVM refReferenceSummary)
        {
            refReferenceSummary.Dispose();
        }

        /// <summary>
        /// Accepts every trigger, so each trigger of the composite gets a summary unless a subclass
        /// overrides this filter.
        /// </summary>
        protected virtual bool TriggerDetailEvaluationDelegate(DesignTriggerVM refSource)
        {
            return true;
        }

        /// <summary>
        /// Each trigger summary is built from the shared ServicesLocator and the trigger it
        /// describes.
        /// </summary>
        protected virtual DesignTriggerSummaryVM CreateTriggerDetailForDesignTrigger(DesignTriggerVM refSource)
        {
            return new DesignTriggerSummaryVM(ServicesLocator, refSource);
        }

        /// <summary>
        /// Disposes the trigger summaries handed back by the collection, the same way
        /// FinalizeReferenceSummaryForPropertyModel does for property summaries.
        /// </summary>
        protected virtual void FinalizeRemoveTriggerDetail(DesignTriggerSummaryVM refElement)
        {
            refElement.Dispose();
        }

        #endregion

        #region IFWDisposableObject Implementation

        /// <summary>
        /// Dispose members.
        /// </summary>
        public override void Dispose()
        {
            // Going through the setter runs HandleCompositeChanged with a null new value. That
            // disposes both summary collections, unhooks the model event and removes the composite
            // reference before the base class disposes. If Composite is already null, the setter
            // does nothing.
            Composite = null;

            base.Dispose();
        }

        #endregion
    }
}
