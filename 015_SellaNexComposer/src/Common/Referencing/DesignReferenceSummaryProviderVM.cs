/*
 * Keeps a binding summary view model in step with the reference context of a wrapped model.
 * Setting Model moves a subscription to the model's ReferenceContextChanged event and copies its
 * context into ReferenceContext. Setting ReferenceContext moves a subscription to that context's
 * ReferencesChainModified event and rebuilds the summary. Each rebuild assigns BindingSummary, and
 * the summary it replaces is disposed, so at most one summary stays live. Clearing Model in
 * Dispose runs the same chain in reverse and leaves BindingSummary null.
 */
using SellaNex.Composer.Common.Referencing.Summaries;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;
using System;

namespace SellaNex.Composer.Common.Referencing
{
    /// <summary>
    /// The <see cref="DesignReferenceSummaryProviderVM"/> is the view model of a <see cref="AbstractModel"/> implementation.
    /// This view model is mainly used by binding widget to manage the binding display.
    /// </summary>
    public class DesignReferenceSummaryProviderVM : IFWViewModel
    {
        #region ModelChanged
        protected AbstractModel m_refModel;

        public AbstractModel Model
        {
            get
            {
                return m_refModel;
            }

            set
            {
                // The old value is captured before assignment so the change hook and the event can
                // both report the previous model.
                AbstractModel refOldValue = m_refModel;

                if (m_refModel != value)
                {
                    m_refModel = value;
                    // The hook runs before the property notification and the event, so by the time
                    // listeners hear of the new model, ReferenceContext and BindingSummary already
                    // follow it.
                    HandleModelChanged(refOldValue, m_refModel);
                    NotifyPropertyChanged("Model");
                    RaiseModelChanged(refOldValue, m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<AbstractModel> ModelChanged;

        protected void RaiseModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            if (ModelChanged != null)
            {
                ModelChanged(this, new IFWPropertyChangedEventArgs<AbstractModel>(refOldValue, refNewValue));
            }
        }
        #endregion ModelChanged

        #region ReferenceContext
        protected ReferenceContext m_refReferenceContext;

        public ReferenceContext ReferenceContext
        {
            get
            {
                return m_refReferenceContext;
            }

            set
            {
                ReferenceContext refOldValue = m_refReferenceContext;

                if (m_refReferenceContext != value)
                {
                    m_refReferenceContext = value;
                    HandleReferenceContextChanged(refOldValue, m_refReferenceContext);
                    NotifyPropertyChanged("ReferenceContext");
                    RaiseReferenceContextChanged(refOldValue, m_refReferenceContext);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ReferenceContext> ReferenceContextChanged;

        protected void RaiseReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (ReferenceContextChanged != null)
            {
                ReferenceContextChanged(this, new IFWPropertyChangedEventArgs<ReferenceContext>(refOldValue, refNewValue));
            }
        }
        #endregion ReferenceContext

        #region BindingSummary
        protected DesignSummaryVM m_refBindingSummary;

        public DesignSummaryVM BindingSummary
        {
            get
            {
                return m_refBindingSummary;
            }

            set
            {
                // The old summary is captured here because the change hook disposes it after the
                // assignment.
                DesignSummaryVM refOldValue = m_refBindingSummary;

                if (m_refBindingSummary != value)
                {
                    m_refBindingSummary = value;
                    // Listeners are notified and the event is raised while the old summary is
                    // still undisposed; it is disposed only afterwards in
                    // HandleBindingSummaryChanged.
                    NotifyPropertyChanged("BindingSummary");
                    RaiseBindingSummaryChanged(refOldValue, m_refBindingSummary);
                    HandleBindingSummaryChanged(refOldValue, m_refBindingSummary);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignSummaryVM> BindingSummaryChanged;

        protected void RaiseBindingSummaryChanged(DesignSummaryVM refOldValue, DesignSummaryVM refNewValue)
        {
            if (BindingSummaryChanged != null)
            {
                BindingSummaryChanged(this, new IFWPropertyChangedEventArgs<DesignSummaryVM>(refOldValue, refNewValue));
            }
        }
        #endregion BindingSummary

        #region ServicesLocator
        public IIFWServicesLocator ServicesLocator
        {
            get;
            protected set;
        }
        #endregion ServicesLocator

        /// <summary>
        /// new DesignReferenceSummaryProviderVM.
        /// </summary>
        /// <param name="refServicesLocator">Shared services locator between assemblies.</param>
        /// <param name="refModel">A <see cref="AbstractModel"/> implementation.</param>
        public DesignReferenceSummaryProviderVM(IIFWServicesLocator refServicesLocator, AbstractModel refModel)
        {
            // The locator is set before Model because assigning Model can reach
            // UpdateDesignSummary, which passes ServicesLocator to BuildReferenceSummary.
            ServicesLocator = refServicesLocator;
            Model = refModel;
        }

        #region Handlers
        protected void OnReferenceContextChanged(object sender, IFWPropertyChangedEventArgs<ReferenceContext> args)
        {
            // Follows the model's own context changes, so the cascade through
            // HandleReferenceContextChanged rebuilds the summary.
            ReferenceContext = args.NewValue;
        }

        protected void OnReferencesChainModified(object sender, EventArgs e)
        {
            // Any change to the context's references chain replaces the summary with a newly built
            // one, and the replaced one is disposed.
            UpdateDesignSummary();
        }
        #endregion Handlers

        #region HandleChanged
        protected virtual void HandleModelChanged(AbstractModel refOldValue, AbstractModel refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ReferenceContextChanged -= OnReferenceContextChanged;
                // ReferenceContext is cleared before the new model's context is applied. Example:
                // switching from model A with context C1 to model B with context C2 moves
                // ReferenceContext from C1 to null to C2. The summary is rebuilt twice: first to
                // null, which disposes C1's summary, then for C2.
                ReferenceContext = null;
            }

            if (refNewValue != null)
            {
                refNewValue.ReferenceContextChanged += OnReferenceContextChanged;
                ReferenceContext = refNewValue.ReferenceContext;
            }
        }

        protected virtual void HandleReferenceContextChanged(ReferenceContext refOldValue, ReferenceContext refNewValue)
        {
            if (refOldValue != null)
            {
                // Unsubscribing from the old context stops a context that is no longer shown from
                // rebuilding this summary.
                refOldValue.ReferencesChainModified -= OnReferencesChainModified;
            }

            if (refNewValue != null)
            {
                refNewValue.ReferencesChainModified += OnReferencesChainModified;
            }

            // This runs even when the new context is null, and then BindingSummary becomes null.
            UpdateDesignSummary();
        }

        protected virtual void HandleBindingSummaryChanged(DesignSummaryVM refOldValue, DesignSummaryVM refNewValue)
        {
            if (refOldValue != null)
            {
                // The provider owns each summary it builds, so a replaced summary is disposed
                // here; a null old value, such as on the first build, is skipped.
                refOldValue.Dispose();
            }
        }
        #endregion HandleChanged

        protected void UpdateDesignSummary()
        {
            // The summary stays null when there is no context or when
            // IsValidForReferenceSummaryCreation rejects it, so an unusable context clears the
            // display.
            DesignSummaryVM refSummary = null;
            if (ReferenceContext != null && DesignReferenceSummaryVM.IsValidForReferenceSummaryCreation(ReferenceContext))
            {
                refSummary = DesignReferenceSummaryVM.BuildReferenceSummary(ServicesLocator, ReferenceContext, false);
            }

            BindingSummary = refSummary;
        }

        /// <summary>
        /// Release managed resources held by this instance.
        /// </summary>
        public override void Dispose()
        {
            // Clearing Model unsubscribes from the model, clears ReferenceContext and its chain
            // subscription, and disposes the current summary through the same cascade.
            Model = null;
            ServicesLocator = null;

            base.Dispose();
        }
    }
}
