/*
 * Wraps a reference chain whose second context node is a navigate target, and exposes that node as
 * a property that raises change notifications. The constructor reads the chain once and assigns
 * the node through the property setter. The setter stores the node, raises the standard property
 * notification and then the typed change event carrying the old and new values. The static
 * IsReferenceChainValid applies the same two-node test, so a chain can be checked before the
 * summary is constructed.
 */
using SellaNex.Composer.Common.Referencing.ReferenceNodes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Linq;

namespace SellaNex.Composer.Common.Referencing.Summaries
{
    public class DesignNavigateTargetReferenceSummaryVM : DesignReferenceSummaryVM
    {
        #region Fields

        protected DesignNavigateTargetReferenceNodeVM m_refNavigateTargetReference;
        #endregion Fields

        #region Properties
        public DesignNavigateTargetReferenceNodeVM NavigateTargetReference
        {
            get { return m_refNavigateTargetReference; }
            set
            {
                // The old value is captured before the field is overwritten so the event can
                // receive both values; assigning the current value again raises nothing.
                DesignNavigateTargetReferenceNodeVM refOldValue = m_refNavigateTargetReference;
                if (NavigateTargetReference != value)
                {
                    m_refNavigateTargetReference = value;
                    NotifyPropertyChanged("NavigateTargetReference");
                    RaiseNavigateTargetReferenceChanged(refOldValue, m_refNavigateTargetReference);
                }
            }
        }

        #endregion Properties

        #region Events

        public event IFWPropertyChangedEventHandler<DesignNavigateTargetReferenceNodeVM> NavigateTargetReferenceChanged;

        protected void RaiseNavigateTargetReferenceChanged(DesignNavigateTargetReferenceNodeVM refOldValue, DesignNavigateTargetReferenceNodeVM refNewValue)
        {
            if (NavigateTargetReferenceChanged != null)
            {
                NavigateTargetReferenceChanged(this, new IFWPropertyChangedEventArgs<DesignNavigateTargetReferenceNodeVM>(refOldValue, refNewValue));
            }
        }

        #endregion Events

        public DesignNavigateTargetReferenceSummaryVM(IIFWServicesLocator refServicesLocator, DesignReferencesChainVM refReferencesChain)
            : base(refServicesLocator, refReferencesChain)
        {
            // Any other node count leaves NavigateTargetReference null. A second node of another
            // type also yields null through the as cast, which equals the initial field value, so
            // no notification is raised.
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                NavigateTargetReference = refReferencesChain.ContextNodes.ElementAt(1) as 
                                            DesignNavigateTargetReferenceNodeVM;
            }
        }

        public static bool IsReferenceChainValid(DesignReferencesChainVM refReferencesChain)
        {
            if (refReferencesChain.ContextNodes.Count() == 2)
            {
                // For example, a two-node chain whose second node is a navigate target returns
                // true; a chain of one or three nodes returns false without any cast.
                return (refReferencesChain.ContextNodes.ElementAt(1) as DesignNavigateTargetReferenceNodeVM) != null;
            }

            return false;
        }
    }
}
