/*
 * Sorts the reference contexts of a composite model's referencer models into six observable
 * collections, one for each kind of top context. The constructor watches the composite model's
 * referencer collection, both its item additions and removals and its replacement by another
 * collection. It also watches each referencer's ReferenceContextChanged and each context's
 * TopContextChanged, so any change moves the affected context to the matching collection.
 * RegisterReferenceContext chooses the collection from the type of TopContext and records that
 * choice in a dictionary, and UnregisterReferenceContext uses the dictionary to take the context
 * out again. Dispose detaches the handlers that the constructor and registration attached.
 */
using System;
using System.Collections.Generic;

namespace SellaNex.Presentation.Model.Model.ReferenceContext
{
    using Common;
    using SystemCore;
    using MVVM.ViewModel.TreeViewModel;
    using MVVM.ViewModel;

    /**
     * Class aggregating references that are not related to a specific type (element, context, group,...)
     **/
    public class ReferencesAggregator : IFWTreeViewModel
    {
        /// <summary>
        /// Holds contexts whose TopContext is a CompositePropertyReferenceContext. The other five
        /// collection fields follow the same pattern, each filled only by RegisterReferenceContext.
        /// </summary>
        protected IFWObservableCollectionEx<ReferenceContext> m_lstCompositePropertiesReferencers;
        public IFWObservableCollectionEx<ReferenceContext> CompositePropertiesReferencers
        {
            get { return m_lstCompositePropertiesReferencers; }
            // Assigning the instance already held raises nothing, because of the != test.
            // Otherwise the field changes first, so handlers of both notifications read the new
            // collection. The event also passes the old collection, which lets subscribers detach
            // from it.
            set
            {
                IFWObservableCollectionEx<ReferenceContext> refOldValue = m_lstCompositePropertiesReferencers;
                if (refOldValue != value)
                {
                    m_lstCompositePropertiesReferencers = value;
                    NotifyPropertyChanged("CompositePropertiesReferencers");
                    RaiseCompositePropertiesReferencersChanged(refOldValue, m_lstCompositePropertiesReferencers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ReferenceContext>> CompositePropertiesReferencersChanged;
        /// <summary>
        /// Raises nothing when no handler is attached. The event args carry the old and new
        /// collection, in that order.
        /// </summary>
        protected void RaiseCompositePropertiesReferencersChanged(IFWObservableCollectionEx<ReferenceContext> refOldValue,
                                                                  IFWObservableCollectionEx<ReferenceContext> refNewValue)
        {
            if (CompositePropertiesReferencersChanged != null)
            {
                CompositePropertiesReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ReferenceContext>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Receives contexts whose TopContext is a DataSourceReferenceContext.
        /// </summary>
        protected IFWObservableCollectionEx<ReferenceContext> m_lstDataSourceProvidersReferencers;
        public IFWObservableCollectionEx<ReferenceContext> DataSourceProvidersReferencers
        {
            get { return m_lstDataSourceProvidersReferencers; }
            set
            {
                IFWObservableCollectionEx<ReferenceContext> refOldValue = m_lstDataSourceProvidersReferencers;
                if (refOldValue != value)
                {
                    m_lstDataSourceProvidersReferencers = value;
                    NotifyPropertyChanged("DataSourceProvidersReferencers");
                    RaiseDataSourceProvidersReferencersChanged(refOldValue, m_lstDataSourceProvidersReferencers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ReferenceContext>> DataSourceProvidersReferencersChanged;
        protected void RaiseDataSourceProvidersReferencersChanged(IFWObservableCollectionEx<ReferenceContext> refOldValue,
                                                                  IFWObservableCollectionEx<ReferenceContext> refNewValue)
        {
            if (DataSourceProvidersReferencersChanged != null)
            {
                DataSourceProvidersReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ReferenceContext>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Receives contexts whose TopContext is an ActionArgumentReferenceContext.
        /// </summary>
        protected IFWObservableCollectionEx<ReferenceContext> m_lstActionArgumentsReferencers;
        public IFWObservableCollectionEx<ReferenceContext> ActionArgumentsReferencers
        {
            get { return m_lstActionArgumentsReferencers; }
            set
            {
                IFWObservableCollectionEx<ReferenceContext> refOldValue = m_lstActionArgumentsReferencers;
                if (refOldValue != value)
                {
                    m_lstActionArgumentsReferencers = value;
                    NotifyPropertyChanged("ActionArgumentsReferencers");
                    RaiseActionArgumentsReferencersChanged(refOldValue, m_lstActionArgumentsReferencers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ReferenceContext>> ActionArgumentsReferencersChanged;
        protected void RaiseActionArgumentsReferencersChanged(IFWObservableCollectionEx<ReferenceContext> refOldValue,
                                                              IFWObservableCollectionEx<ReferenceContext> refNewValue)
        {
            if (ActionArgumentsReferencersChanged != null)
            {
                ActionArgumentsReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ReferenceContext>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Receives contexts whose TopContext is an ActionTargetReferenceContext.
        /// </summary>
        protected IFWObservableCollectionEx<ReferenceContext> m_lstActionTargetsReferencers;
        public IFWObservableCollectionEx<ReferenceContext> ActionTargetsReferencers
        {
            get { return m_lstActionTargetsReferencers; }
            set
            {
                IFWObservableCollectionEx<ReferenceContext> refOldValue = m_lstActionTargetsReferencers;
                if (refOldValue != value)
                {
                    m_lstActionTargetsReferencers = value;
                    NotifyPropertyChanged("ActionTargetsReferencers");
                    RaiseActionTargetsReferencersChanged(refOldValue, m_lstActionTargetsReferencers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ReferenceContext>> ActionTargetsReferencersChanged;
        protected void RaiseActionTargetsReferencersChanged(IFWObservableCollectionEx<ReferenceContext> refOldValue,
                                                            IFWObservableCollectionEx<ReferenceContext> refNewValue)
        {
            if (ActionTargetsReferencersChanged != null)
            {
                ActionTargetsReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ReferenceContext>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Receives contexts whose TopContext is a TriggerConditionArgumentReferenceContext or a
        /// TriggerDurationArgumentReferenceContext, so both trigger kinds share this one list.
        /// </summary>
        protected IFWObservableCollectionEx<ReferenceContext> m_lstTriggerConditionArgumentsReferencers;
        public IFWObservableCollectionEx<ReferenceContext> TriggerConditionArgumentsReferencers
        {
            get { return m_lstTriggerConditionArgumentsReferencers; }
            set
            {
                IFWObservableCollectionEx<ReferenceContext> refOldValue = m_lstTriggerConditionArgumentsReferencers;
                if (refOldValue != value)
                {
                    m_lstTriggerConditionArgumentsReferencers = value;
                    NotifyPropertyChanged("TriggerConditionArgumentsReferencers");
                    RaiseTriggerConditionArgumentsReferencersChanged(refOldValue, m_lstTriggerConditionArgumentsReferencers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ReferenceContext>> TriggerConditionArgumentsReferencersChanged;
        protected void RaiseTriggerConditionArgumentsReferencersChanged(IFWObservableCollectionEx<ReferenceContext> refOldValue,
                                                                        IFWObservableCollectionEx<ReferenceContext> refNewValue)
        {
            if (TriggerConditionArgumentsReferencersChanged != null)
            {
                TriggerConditionArgumentsReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ReferenceContext>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Receives contexts whose TopContext is a TemplatePropertyReferenceContext.
        /// </summary>
        protected IFWObservableCollectionEx<ReferenceContext> m_lstTemplatePropertiesReferencers;
        public IFWObservableCollectionEx<ReferenceContext> TemplatePropertiesReferencers
        {
            get { return m_lstTemplatePropertiesReferencers; }
            set
            {
                IFWObservableCollectionEx<ReferenceContext> refOldValue = m_lstTemplatePropertiesReferencers;
                if (refOldValue != value)
                {
                    m_lstTemplatePropertiesReferencers = value;
                    NotifyPropertyChanged("TemplatePropertiesReferencers");
                    RaiseTemplatePropertiesReferencersChanged(refOldValue, m_lstTemplatePropertiesReferencers);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ReferenceContext>> TemplatePropertiesReferencersChanged;
        protected void RaiseTemplatePropertiesReferencersChanged(IFWObservableCollectionEx<ReferenceContext> refOldValue,
                                                                 IFWObservableCollectionEx<ReferenceContext> refNewValue)
        {
            if (TemplatePropertiesReferencersChanged != null)
            {
                TemplatePropertiesReferencersChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ReferenceContext>>(refOldValue, refNewValue));
            }
        }

        protected CompositeModel m_refCompositeModel;
        /// <summary>
        /// Records the collection in which each context was placed. Unregistering cannot find that
        /// collection again from TopContext, because by the time a top-context change is handled,
        /// TopContext already holds the new value.
        /// </summary>
        protected Dictionary<ReferenceContext, IFWObservableCollectionEx<ReferenceContext>> m_mapReferenceContextToCollection = new Dictionary<ReferenceContext, IFWObservableCollectionEx<ReferenceContext>>();

        /// <summary>
        /// The composite model must not be null, since it is dereferenced at once and again in
        /// Dispose.
        /// </summary>
        public ReferencesAggregator(CompositeModel refCompositeModel)
        {
            m_refCompositeModel = refCompositeModel;
            // All six collections have to exist before any referencer is registered, because
            // RegisterReferenceContext adds straight into them. Each assignment goes through its
            // setter, which compares against the null field and so fires the notifications.
            CompositePropertiesReferencers = new IFWObservableCollectionEx<ReferenceContext>();
            DataSourceProvidersReferencers = new IFWObservableCollectionEx<ReferenceContext>();
            ActionArgumentsReferencers = new IFWObservableCollectionEx<ReferenceContext>();
            ActionTargetsReferencers = new IFWObservableCollectionEx<ReferenceContext>();
            TriggerConditionArgumentsReferencers = new IFWObservableCollectionEx<ReferenceContext>();
            TemplatePropertiesReferencers = new IFWObservableCollectionEx<ReferenceContext>();
            // This subscription follows replacement of the whole referencer collection. The item
            // events below follow single additions and removals within the current collection.
            m_refCompositeModel.ReferencerModelsChanged += OnReferencerModelsChanged;
            // A null referencer collection is allowed. In that case nothing is registered until
            // OnReferencerModelsChanged supplies a collection.
            if (m_refCompositeModel.ReferencerModels != null)
            {
                m_refCompositeModel.ReferencerModels.ItemAddedWithExtendedInfos += OnReferencerModelsItemAddedWithExtendedInfos;
                m_refCompositeModel.ReferencerModels.ItemRemovedWithExtendedInfos += OnReferencerModelsItemRemovedWithExtendedInfos;
                foreach (AbstractModel refReferencerItem in m_refCompositeModel.ReferencerModels)
                {
                    RegisterReferencer(refReferencerItem);
                }
            }
        }

        /// <summary>
        /// The added item must be an AbstractModel. Otherwise the cast yields null, and
        /// RegisterReferencer dereferences it.
        /// </summary>
        protected void OnReferencerModelsItemAddedWithExtendedInfos(Object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            AbstractModel refReferencer = e.Item as AbstractModel;
            RegisterReferencer(refReferencer);
        }

        /// <summary>
        /// The removed item must be an AbstractModel. Otherwise the cast yields null, and
        /// UnregisterReferencer dereferences it.
        /// </summary>
        protected void OnReferencerModelsItemRemovedWithExtendedInfos(Object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            AbstractModel refReferencer = e.Item as AbstractModel;
            UnregisterReferencer(refReferencer);
        }

        /// <summary>
        /// When a referencer swaps its context, the old context is taken out of its collection and
        /// its TopContextChanged handler is detached. The new context is then filed. A null old or
        /// new value is skipped by the called methods.
        /// </summary>
        protected void OnReferencerReferenceContextChanged(Object sender, IFWPropertyChangedEventArgs<ReferenceContext> args)
        {
            UnregisterReferenceContext(args.OldValue);
            RegisterReferenceContext(args.NewValue);
        }

        /// <summary>
        /// Removes the context and files it again, so it moves to the collection that matches its
        /// new top context. For example, if TopContext changes from a DataSourceReferenceContext to
        /// an ActionArgumentReferenceContext, the context leaves DataSourceProvidersReferencers
        /// through the dictionary entry and enters ActionArgumentsReferencers. Unregistering first
        /// also detaches the handler before registering attaches it again, which keeps one
        /// subscription.
        /// </summary>
        protected void OnReferenceContextTopContextChanged(Object sender, IFWPropertyChangedEventArgs<ReferenceContext> args)
        {
            // If the sender is not a ReferenceContext, the cast gives null and both calls do
            // nothing.
            ReferenceContext refSender = sender as ReferenceContext;
            UnregisterReferenceContext(refSender);
            RegisterReferenceContext(refSender);
        }

        /// <summary>
        /// Referencers from the old collection are unregistered before its item handlers are
        /// removed. Referencers from the new collection are registered after its handlers are
        /// attached. A null on either side skips that half, so replacing the collection with null
        /// only clears the contexts that came from the old one.
        /// </summary>
        protected void OnReferencerModelsChanged(Object sender, IFWPropertyChangedEventArgs<IFWObservableCollectionEx<AbstractModel>> args)
        {
            if (args.OldValue != null)
            {
                foreach (AbstractModel refSourceModelItem in args.OldValue)
                {
                    UnregisterReferencer(refSourceModelItem);
                }
                args.OldValue.ItemAddedWithExtendedInfos -= OnReferencerModelsItemAddedWithExtendedInfos;
                args.OldValue.ItemRemovedWithExtendedInfos -= OnReferencerModelsItemRemovedWithExtendedInfos;
            }
            if (args.NewValue != null)
            {
                args.NewValue.ItemAddedWithExtendedInfos += OnReferencerModelsItemAddedWithExtendedInfos;
                args.NewValue.ItemRemovedWithExtendedInfos += OnReferencerModelsItemRemovedWithExtendedInfos;
                foreach (AbstractModel refSourceModelItem in args.NewValue)
                {
                    RegisterReferencer(refSourceModelItem);
                }
            }
        }

        /// <summary>
        /// Attaches the handler before filing the current context, so a later swap of the context
        /// is followed. A referencer whose context is null still gets the handler.
        /// </summary>
        protected void RegisterReferencer(AbstractModel refReferencer)
        {
            refReferencer.ReferenceContextChanged += OnReferencerReferenceContextChanged;
            RegisterReferenceContext(refReferencer.ReferenceContext);
        }

        /// <summary>
        /// Mirrors RegisterReferencer. It detaches the referencer's handler and takes its current
        /// context out of the collections.
        /// </summary>
        protected void UnregisterReferencer(AbstractModel refReferencer)
        {
            refReferencer.ReferenceContextChanged -= OnReferencerReferenceContextChanged;
            UnregisterReferenceContext(refReferencer.ReferenceContext);
        }

        /// <summary>
        /// A null context is ignored. The first matching type test wins, so the order of the tests
        /// matters only for a type that derives from more than one of them.
        /// </summary>
        protected void RegisterReferenceContext(ReferenceContext refReferenceContext)
        {
            if (refReferenceContext != null)
            {
                // This handler is attached even when no type matches. The context then sits in no
                // collection and has no dictionary entry, yet it is still filed if a later
                // TopContextChanged gives it a matching top context.
                refReferenceContext.TopContextChanged += OnReferenceContextTopContextChanged;
                IFWObservableCollectionEx<ReferenceContext> refCollection = null;
                if (refReferenceContext.TopContext is CompositePropertyReferenceContext)
                {
                    refCollection = CompositePropertiesReferencers;
                }
                else if (refReferenceContext.TopContext is DataSourceReferenceContext)
                {
                    refCollection = DataSourceProvidersReferencers;
                }
                else if (refReferenceContext.TopContext is ActionArgumentReferenceContext)
                {
                    refCollection = ActionArgumentsReferencers;
                }
                else if (refReferenceContext.TopContext is ActionTargetReferenceContext)
                {
                    refCollection = m_lstActionTargetsReferencers;
                }
                else if (refReferenceContext.TopContext is TriggerConditionArgumentReferenceContext || refReferenceContext.TopContext is TriggerDurationArgumentReferenceContext)
                {
                    refCollection = m_lstTriggerConditionArgumentsReferencers;
                }
                else if (refReferenceContext.TopContext is TemplatePropertyReferenceContext)
                {
                    refCollection = m_lstTemplatePropertiesReferencers;
                }
                if (refCollection != null)
                {
                    refCollection.Add(refReferenceContext);
                    // The dictionary entry is what UnregisterReferenceContext relies on. Without
                    // it the context could not be removed once its TopContext changes.
                    m_mapReferenceContextToCollection[refReferenceContext] = refCollection;
                }
            }
        }

        /// <summary>
        /// Detaching the handler happens for any non-null context. Collection and dictionary
        /// removal happen only when the context was filed. This makes the call a no-op for an
        /// unmatched or unknown context, apart from the handler detach.
        /// </summary>
        protected void UnregisterReferenceContext(ReferenceContext refReferenceContext)
        {
            if (refReferenceContext != null)
            {
                refReferenceContext.TopContextChanged -= OnReferenceContextTopContextChanged;
                if (m_mapReferenceContextToCollection.ContainsKey(refReferenceContext))
                {
                    // This uses the recorded collection rather than testing TopContext again,
                    // because TopContext may already point to a different kind.
                    IFWObservableCollectionEx<ReferenceContext> refCollection = m_mapReferenceContextToCollection[refReferenceContext];
                    refCollection.Remove(refReferenceContext);
                    m_mapReferenceContextToCollection.Remove(refReferenceContext);
                }
            }
        }



        /// <summary>
        /// Reverses the constructor. Each current referencer is unregistered, which detaches the
        /// handlers on the referencers and their contexts and empties the collections of their
        /// contexts. Then the item and replacement handlers are detached.
        /// </summary>
        public void Dispose()
        {
            if (m_refCompositeModel.ReferencerModels != null)
            {
                foreach (AbstractModel refReferencerItem in m_refCompositeModel.ReferencerModels)
                {
                    UnregisterReferencer(refReferencerItem);
                }
                m_refCompositeModel.ReferencerModels.ItemAddedWithExtendedInfos -= OnReferencerModelsItemAddedWithExtendedInfos;
                m_refCompositeModel.ReferencerModels.ItemRemovedWithExtendedInfos -= OnReferencerModelsItemRemovedWithExtendedInfos;
            }
            m_refCompositeModel.ReferencerModelsChanged -= OnReferencerModelsChanged;
            // After this line the field is null, so Dispose can run only once. Any second call
            // dereferences the null field.
            m_refCompositeModel = null;
        }
    }
}
