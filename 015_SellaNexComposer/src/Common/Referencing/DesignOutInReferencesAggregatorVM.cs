/*
 * Mirrors the reference lists of a composite's model into six synchronized collections of
 * reference summary view models, for display in a tree. Setting Composite drives everything:
 * HandleCompositeChanged registers on the new composite and copies its Model into CompositeModel,
 * and HandleCompositeModelChanged disposes the previous collections and builds six new ones over
 * the model's ReferencesAggregator lists. Each collection shares the same three delegates, which
 * filter reference contexts, build summaries with the current ServicesLocator and dispose
 * summaries that are dropped. Dispose runs the same chain backwards by setting Composite to null
 * before clearing the locator.
 */
using SellaNex.Composer.Common.Referencing.Summaries;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing
{
    /// <summary>
    /// Every settable property follows one pattern: capture the old value, compare, assign, run a
    /// Handle hook where one exists, send NotifyPropertyChanged, then raise a typed event carrying
    /// the old and new values. Because the hook runs before the notifications, listeners of an
    /// outer property see the state that depends on it already rebuilt.
    /// </summary>
    public class DesignOutInReferencesAggregatorVM : IFWTreeViewModel
    {
        #region ServicesLocator
        /// <summary>
        /// Used by CreateReferenceSummaryForReferenceContext, so summaries built while this is null
        /// receive a null locator.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator = null;
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;
                // Reading the property here returns the same field, so a re-assignment of the
                // current instance does nothing: no hook, no notification and no event.
                if (this.ServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    // HandleServicesLocatorChanged is an empty virtual hook, so in this class a
                    // new locator affects only summaries created afterwards; summaries that
                    // already exist are left as they are.
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // The null check skips the event when no handler is attached; the arguments carry both
            // the previous and the new locator.
            if (ServicesLocatorChanged != null)
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
        }
        #endregion
        #region Composite
        /// <summary>
        /// Setting this is the entry point for all state below. For example, changing it from
        /// composite A to B sets CompositeModel to null, which disposes the six collections, then
        /// unregisters from A, registers on B, sets CompositeModel to B.Model, which builds six new
        /// collections, and only then notifies "Composite" and raises CompositeChanged.
        /// </summary>
        protected DesignLocalCompositeVM m_refComposite = null;
        public DesignLocalCompositeVM Composite
        {
            get { return m_refComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refComposite;
                if (m_refComposite != value)
                {
                    m_refComposite = value;
                        // The field already holds the new value at this point, which
                        // HandleCompositeChanged relies on when it reads this.Composite.Model.
                        HandleCompositeChanged(refOldValue, m_refComposite);
                    NotifyPropertyChanged("Composite");
                    RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> CompositeChanged;

        protected void RaiseCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (CompositeChanged != null)
                CompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
        }
        #endregion
        #region CompositeModel
        /// <summary>
        /// Normally assigned by HandleCompositeChanged from Composite.Model, but the public setter
        /// also accepts a model directly, and the collection rebuild runs the same way in that
        /// case.
        /// </summary>
        protected CompositeModel m_refCompositeModel = null;
        public CompositeModel CompositeModel
        {
            get { return m_refCompositeModel; }
            set
            {
                CompositeModel refOldValue = m_refCompositeModel;
                if (CompositeModel != value)
                {
                    m_refCompositeModel = value;
                        // Runs the dispose-and-rebuild of the six collections before
                        // "CompositeModel" is notified, so handlers of CompositeModelChanged
                        // already find the new collections in place.
                        HandleCompositeModelChanged(refOldValue, m_refCompositeModel);
                    NotifyPropertyChanged("CompositeModel");
                    RaiseCompositeModelChanged(refOldValue, m_refCompositeModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<CompositeModel> CompositeModelChanged;

        protected void RaiseCompositeModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (CompositeModelChanged != null)
                CompositeModelChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
        }
        #endregion
        #region CompositePropertiesReferencers
        /// <summary>
        /// Null until a non-null CompositeModel is assigned; afterwards it mirrors
        /// ReferencesAggregator.CompositePropertiesReferencers of that model through the shared
        /// delegates.
        /// </summary>
        protected IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> m_lstCompositePropertiesReferencers = null;
        public IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> CompositePropertiesReferencers
        {
            get { return m_lstCompositePropertiesReferencers; }
            set
            {
                IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue = m_lstCompositePropertiesReferencers;
                // This setter has no Handle hook and does not dispose the collection it replaces;
                // disposal of the old collection happens in HandleCompositeModelChanged before the
                // new one is assigned.
                if (refOldValue != value)
                {
                    m_lstCompositePropertiesReferencers = value;
                    NotifyPropertyChanged("CompositePropertiesReferencers");
                    RaiseCompositePropertiesReferencersChanged(refOldValue, m_lstCompositePropertiesReferencers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>> CompositePropertiesReferencersChanged;

        protected void RaiseCompositePropertiesReferencersChanged(IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refNewValue)
        {
            if (CompositePropertiesReferencersChanged != null)
                CompositePropertiesReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>>(refOldValue, refNewValue));
        }
        #endregion
        #region DataSourceProvidersReferencers
        /// <summary>
        /// Mirrors ReferencesAggregator.DataSourceProvidersReferencers of the current model; built
        /// and disposed together with the other five collections.
        /// </summary>
        protected IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> m_lstDataSourceProvidersReferencers = null;
        public IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> DataSourceProvidersReferencers
        {
            get { return m_lstDataSourceProvidersReferencers; }
            set
            {
                IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue = m_lstDataSourceProvidersReferencers;
                if (refOldValue != value)
                {
                    m_lstDataSourceProvidersReferencers = value;
                    NotifyPropertyChanged("DataSourceProvidersReferencers");
                    RaiseDataSourceProvidersReferencersChanged(refOldValue, m_lstDataSourceProvidersReferencers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>> DataSourceProvidersReferencersChanged;

        protected void RaiseDataSourceProvidersReferencersChanged(IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refNewValue)
        {
            if (DataSourceProvidersReferencersChanged != null)
                DataSourceProvidersReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>>(refOldValue, refNewValue));
        }
        #endregion
        #region ActionArgumentsReferencers
        /// <summary>
        /// Mirrors ReferencesAggregator.ActionArgumentsReferencers of the current model, with the
        /// same filter, creation and finalization delegates as the other collections.
        /// </summary>
        protected IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> m_lstActionArgumentsReferencers = null;
        public IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> ActionArgumentsReferencers
        {
            get { return m_lstActionArgumentsReferencers; }
            set
            {
                IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue = m_lstActionArgumentsReferencers;
                if (refOldValue != value)
                {
                    m_lstActionArgumentsReferencers = value;
                    NotifyPropertyChanged("ActionArgumentsReferencers");
                    RaiseActionArgumentsReferencersChanged(refOldValue, m_lstActionArgumentsReferencers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>> ActionArgumentsReferencersChanged;

        protected void RaiseActionArgumentsReferencersChanged(IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refNewValue)
        {
            if (ActionArgumentsReferencersChanged != null)
                ActionArgumentsReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>>(refOldValue, refNewValue));
        }
        #endregion
        #region ActionTargetsReferencers
        /// <summary>
        /// Mirrors ReferencesAggregator.ActionTargetsReferencers of the current model; contexts
        /// whose top context is a CreateAssetTargetReferenceContext get no summary in any
        /// collection.
        /// </summary>
        protected IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> m_lstActionTargetsReferencers = null;
        public IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> ActionTargetsReferencers
        {
            get { return m_lstActionTargetsReferencers; }
            set
            {
                IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue = m_lstActionTargetsReferencers;
                if (refOldValue != value)
                {
                    m_lstActionTargetsReferencers = value;
                    NotifyPropertyChanged("ActionTargetsReferencers");
                    RaiseActionTargetsReferencersChanged(refOldValue, m_lstActionTargetsReferencers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>> ActionTargetsReferencersChanged;

        protected void RaiseActionTargetsReferencersChanged(IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refNewValue)
        {
            if (ActionTargetsReferencersChanged != null)
                ActionTargetsReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>>(refOldValue, refNewValue));
        }
        #endregion
        #region TriggerConditionArgumentsReferencers
        /// <summary>
        /// Mirrors ReferencesAggregator.TriggerConditionArgumentsReferencers of the current model.
        /// </summary>
        protected IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> m_lstTriggerConditionArgumentsReferencers = null;
        public IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> TriggerConditionArgumentsReferencers
        {
            get { return m_lstTriggerConditionArgumentsReferencers; }
            set
            {
                IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue = m_lstTriggerConditionArgumentsReferencers;
                if (refOldValue != value)
                {
                    m_lstTriggerConditionArgumentsReferencers = value;
                    NotifyPropertyChanged("TriggerConditionArgumentsReferencers");
                    RaiseTriggerConditionArgumentsReferencersChanged(refOldValue, m_lstTriggerConditionArgumentsReferencers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>> TriggerConditionArgumentsReferencersChanged;

        protected void RaiseTriggerConditionArgumentsReferencersChanged(IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refNewValue)
        {
            if (TriggerConditionArgumentsReferencersChanged != null)
                TriggerConditionArgumentsReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>>(refOldValue, refNewValue));
        }
        #endregion
        #region TemplatePropertiesReferencers
        /// <summary>
        /// Mirrors ReferencesAggregator.TemplatePropertiesReferencers of the current model,
        /// filtered by the same evaluation delegate, which rejects contexts whose top context is a
        /// TemplatePropertyReferenceContext.
        /// </summary>
        protected IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> m_lstTemplatePropertiesReferencers = null;
        public IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> TemplatePropertiesReferencers
        {
            get { return m_lstTemplatePropertiesReferencers; }
            set
            {
                IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue = m_lstTemplatePropertiesReferencers;
                if (refOldValue != value)
                {
                    m_lstTemplatePropertiesReferencers = value;
                    NotifyPropertyChanged("TemplatePropertiesReferencers");
                    RaiseTemplatePropertiesReferencersChanged(refOldValue, m_lstTemplatePropertiesReferencers);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>> TemplatePropertiesReferencersChanged;

        protected void RaiseTemplatePropertiesReferencersChanged(IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refOldValue, IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM> refNewValue)
        {
            if (TemplatePropertiesReferencersChanged != null)
                TemplatePropertiesReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>>(refOldValue, refNewValue));
        }
        #endregion
        #region Constructor
        /// <summary>
        /// Assigns the locator before the composite, so that when setting Composite builds the
        /// collections, the summaries they create through CreateReferenceSummaryForReferenceContext
        /// already receive this locator.
        /// </summary>
        public DesignOutInReferencesAggregatorVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite)
            : base()
        {
            this.ServicesLocator = refServicesLocator;
            this.Composite = refComposite;
        }
        #endregion
        #region Event handlers
        /// <summary>
        /// Empty virtual hook that subclasses can override to react to a new locator.
        /// </summary>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
        }

        /// <summary>
        /// Keeps CompositeModel in step with the composite and keeps a registration on the
        /// composite balanced: each AddReference on a new value is matched by a RemoveReference
        /// when that value is replaced or cleared.
        /// </summary>
        protected virtual void HandleCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The old model is cleared first, so the collections and their summaries are
                // disposed while the old composite is still registered.
                this.CompositeModel = null;
                // The key must be the same string passed to AddReference below, or the
                // registration on the old composite would not be released.
                refOldValue.RemoveReference("COIRA_C");
            }
            if (refNewValue != null)
            {
                refNewValue.AddReference("COIRA_C");
                // Equivalent to refNewValue.Model because the field is assigned before this hook
                // runs; if that Model is null, no collections are built.
                this.CompositeModel = this.Composite.Model;
            }
        }

        /// <summary>
        /// Each rebuild replaces all six collections as one set; when the new model is null the old
        /// collections are disposed but the properties keep pointing at them, as nothing here sets
        /// them to null.
        /// </summary>
        protected virtual void HandleCompositeModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (refOldValue != null)
            {
                // The collections are non-null here whenever the old model was assigned through
                // this setter, since a non-null model always causes all six to be created below.
                this.CompositePropertiesReferencers.Dispose();
                this.DataSourceProvidersReferencers.Dispose();
                this.ActionArgumentsReferencers.Dispose();
                this.ActionTargetsReferencers.Dispose();
                this.TriggerConditionArgumentsReferencers.Dispose();
                this.TemplatePropertiesReferencers.Dispose();
            }
            if (refNewValue != null)
            {
                // Each collection gets the model's matching source list plus three delegates: the
                // evaluation one decides which contexts get a summary, the creation one builds it
                // and the finalization one disposes it when the collection drops it. Each
                // assignment raises its own notification and changed event.
                this.CompositePropertiesReferencers = new IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>(refNewValue.ReferencesAggregator.CompositePropertiesReferencers, EvaluateReferenceSummaryForReferenceContextCreation, CreateReferenceSummaryForReferenceContext, FinalizeReferenceSummaryForReferenceContext);
                this.DataSourceProvidersReferencers = new IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>(refNewValue.ReferencesAggregator.DataSourceProvidersReferencers, EvaluateReferenceSummaryForReferenceContextCreation, CreateReferenceSummaryForReferenceContext, FinalizeReferenceSummaryForReferenceContext);
                this.ActionArgumentsReferencers = new IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>(refNewValue.ReferencesAggregator.ActionArgumentsReferencers, EvaluateReferenceSummaryForReferenceContextCreation, CreateReferenceSummaryForReferenceContext, FinalizeReferenceSummaryForReferenceContext);
                this.ActionTargetsReferencers = new IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>(refNewValue.ReferencesAggregator.ActionTargetsReferencers, EvaluateReferenceSummaryForReferenceContextCreation, CreateReferenceSummaryForReferenceContext, FinalizeReferenceSummaryForReferenceContext);
                this.TriggerConditionArgumentsReferencers = new IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>(refNewValue.ReferencesAggregator.TriggerConditionArgumentsReferencers, EvaluateReferenceSummaryForReferenceContextCreation, CreateReferenceSummaryForReferenceContext, FinalizeReferenceSummaryForReferenceContext);
                this.TemplatePropertiesReferencers = new IFWSynchronizedCollection<ReferenceContext, DesignReferenceSummaryVM>(refNewValue.ReferencesAggregator.TemplatePropertiesReferencers, EvaluateReferenceSummaryForReferenceContextCreation, CreateReferenceSummaryForReferenceContext, FinalizeReferenceSummaryForReferenceContext);
            }
        }
        #endregion
        #region Processing methods
        /// <summary>
        /// A delegate to evaluate reference contexts for which references
        /// summaries are to be created.
        /// </summary>
        /// <param name="refReferenceContext">Reference context</param>
        /// <returns>True if reference context can be transformed to a summary</returns>
        protected bool EvaluateReferenceSummaryForReferenceContextCreation(ReferenceContext refReferenceContext)
        {
            // All checks use TopContext, not the context passed in. A context whose top context is
            // a TemplatePropertyReferenceContext or a CreateAssetTargetReferenceContext is
            // rejected without calling IsValidForReferenceSummaryCreation; any other top context
            // is accepted only if that method returns true.
            return !(refReferenceContext.TopContext is TemplatePropertyReferenceContext)
                && !(refReferenceContext.TopContext is CreateAssetTargetReferenceContext)
                && DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation(refReferenceContext.TopContext);
        }

        /// <summary>
        /// The creation delegate of reference summaries.
        /// </summary>
        /// <param name="refReferenceContext">The reference context for
        /// which a summary is to be created</param>
        /// <returns>The created design reference summary</returns>
        protected DesignReferenceSummaryVM CreateReferenceSummaryForReferenceContext(ReferenceContext refReferenceContext)
        {
            // The summary is built from TopContext with the locator current at creation time,
            // matching the context that the evaluation delegate checked.
            return DesignReferenceSummaryVM.BuildReferenceSummary(this.ServicesLocator, refReferenceContext.TopContext, false);
        }

        /// <summary>
        /// A delegate to dispose reference summaries.
        /// </summary>
        /// <param name="refReferenceSummary">The reference summary to dispose</param>
        protected void FinalizeReferenceSummaryForReferenceContext(DesignReferenceSummaryVM refReferenceSummary)
        {
            // Each summary the collection creates is disposed through this delegate when it leaves
            // the collection, so the summaries are owned by the collection that built them.
            refReferenceSummary.Dispose();
        }

        /// <summary>
        /// Do the general dispose processing.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Composite first unregisters from the composite and, through CompositeModel
            // becoming null, disposes all six collections and their summaries; the locator is
            // cleared only after that chain has finished, and base disposal runs last. Listeners
            // receive the usual change notifications and events during this sequence.
            this.Composite = null;
            this.ServicesLocator = null;
            base.Dispose();
        }
        #endregion
    }
}
