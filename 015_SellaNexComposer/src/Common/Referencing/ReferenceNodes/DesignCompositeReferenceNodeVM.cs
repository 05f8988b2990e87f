/*
 * Keeps a reference node pointed at the design composite named by its CompositeReferenceContext.
 * When the context changes, the node drops its current composite and looks up the new one through
 * IDesignCompositeManager. The DesignComposite setter holds each assigned composite with a
 * DCRN_HDCC reference and releases it under the same tag when the composite is replaced or
 * cleared. It then notifies bindings and raises DesignCompositeChanged with the old and new
 * values.
 */
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Utilities;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Common.Referencing.ReferenceNodes
{
    public class DesignCompositeReferenceNodeVM : DesignReferenceNodeVM<CompositeReferenceContext>
    {
        #region DesignComposite
        /// <summary>
        /// Typed as AbstractDesignCompositeVM, so any composite kind can be held; assign it through
        /// the property so the DCRN_HDCC reference stays paired with the current value.
        /// </summary>
        protected AbstractDesignCompositeVM m_refDesignComposite;
        public AbstractDesignCompositeVM DesignComposite
        {
            get { return this.m_refDesignComposite; }
            set
            {
                AbstractDesignCompositeVM refOldValue = this.m_refDesignComposite;
                // Reference comparison: assigning the composite already held takes no extra
                // reference and raises no event.
                if (this.DesignComposite != value)
                {
                    this.m_refDesignComposite = value;

                    // Reference bookkeeping runs before the notifications, so listeners receive a
                    // composite this node already holds.
                    this.HandleDesignCompositeChanged(refOldValue, this.m_refDesignComposite);
                    this.NotifyPropertyChanged("DesignComposite");
                    this.RaiseDesignCompositeChanged(refOldValue, this.m_refDesignComposite);
                }
            }
        }

        private IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> DesignCompositeChangedInternal;
        public event IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> DesignCompositeChanged
        {
            // Retries Delegate.Combine plus CompareExchange until no concurrent add or remove has
            // replaced the chain between the read and the write.
            add
            {
                IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> refOldValue = this.DesignCompositeChangedInternal;
                IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> refNewValue = (IFWPropertyChangedEventHandler<AbstractDesignCompositeVM>)Delegate.Combine(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.DesignCompositeChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
            // Same loop with Delegate.Remove; an unknown handler leaves the chain unchanged.
            remove
            {
                IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> refOldValue = this.DesignCompositeChangedInternal;
                IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> refNewValue = (IFWPropertyChangedEventHandler<AbstractDesignCompositeVM>)Delegate.Remove(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.DesignCompositeChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
        }

        protected void RaiseDesignCompositeChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            // A local copy keeps a concurrent unsubscribe from nulling the delegate between the
            // check and the call.
            IFWPropertyChangedEventHandler<AbstractDesignCompositeVM> refHandler = this.DesignCompositeChangedInternal;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<AbstractDesignCompositeVM>(refOldValue, refNewValue));
            }
        }
        #endregion DesignComposite

        #region Constructor

        public DesignCompositeReferenceNodeVM(IIFWServicesLocator refServicesLocator, CompositeReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        {
        }

        #endregion

        /// <summary>
        /// Releases under the same DCRN_HDCC tag that was added; a null side is skipped, so
        /// clearing only releases.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(AbstractDesignCompositeVM refOldValue, AbstractDesignCompositeVM refNewValue)
        {
            if(refOldValue != null)
            {
                refOldValue.RemoveReference("DCRN_HDCC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DCRN_HDCC");
            }
        }

        /// <summary>
        /// The base runs first; the old composite is released through the setter before the new one
        /// is fetched.
        /// </summary>
        protected override void HandleReferenceContextChanged(CompositeReferenceContext refOldValue, CompositeReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                this.DesignComposite = null;
            }

            if (refNewValue != null)
            {
                // The lookup uses the DCRN_HRCC tag, which is released right after the setter has
                // taken DCRN_HDCC, leaving one hold per node. The manager must return a composite,
                // since the result is dereferenced on the next line.
                this.DesignComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.Composite, "DCRN_HRCC");
                this.DesignComposite.RemoveReference("DCRN_HRCC");                
            }
        }
    }
}
