/*
 * Keeps a reference node bound to a design composite and to one property of it, both derived from
 * a CompositePropertyReferenceContext. When the context changes, the node looks up the composite
 * through IDesignCompositeManager and subscribes to PropertyPathChanged. When the composite
 * changes, the node subscribes to the composite's IsInitializedChanged. Each of these signals ends
 * in UpdateProperty, which resolves DesignProperty from the path once the composite is initialized
 * and clears it otherwise. The two setters hold the current composite and property with tagged
 * AddReference calls and release them with matching RemoveReference calls. They then notify
 * bindings and raise typed change events carrying the old and new values.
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
    /// <summary>
    /// DesignComposite is typed as DesignLocalCompositeVM, the type whose IsInitialized,
    /// IsInitializedChanged and GetPropertyForBindingPath this node calls; DesignProperty is what
    /// the node exposes as a property reference node.
    /// </summary>
    public class DesignCompositePropertyReferenceNodeVM : DesignReferenceNodeVM<CompositePropertyReferenceContext>, IPropertyReferenceNode
    {
        #region Constructor

        public DesignCompositePropertyReferenceNodeVM(IIFWServicesLocator refServicesLocator, CompositePropertyReferenceContext refReferenceContext)
            : base(refServicesLocator, refReferenceContext)
        {
        }

        #endregion
        #region DesignComposite
        /// <summary>
        /// Backing field; assign it only through DesignComposite so the DCPRN_HDCC reference and
        /// the IsInitializedChanged subscription always match the current value.
        /// </summary>
        protected DesignLocalCompositeVM m_refDesignComposite;
        public DesignLocalCompositeVM DesignComposite
        {
            get { return this.m_refDesignComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = this.m_refDesignComposite;
                // Reference comparison: assigning the composite already held does nothing, so no
                // second DCPRN_HDCC reference is taken and no events fire.
                if (this.DesignComposite != value)
                {
                    // The field must be assigned before the handler runs, because
                    // HandleDesignCompositeChanged calls UpdateProperty, which reads
                    // this.DesignComposite and has to see the new value.
                    this.m_refDesignComposite = value;

                    // The handler runs before the notifications, so listeners of
                    // DesignCompositeChanged already find DesignProperty cleared or re-resolved
                    // for the new composite.
                    this.HandleDesignCompositeChanged(refOldValue, this.m_refDesignComposite);
                    this.NotifyPropertyChanged("DesignComposite");
                    this.RaiseDesignCompositeChanged(refOldValue, this.m_refDesignComposite);
                }
            }
        }

        /// <summary>
        /// Subscriber chain for DesignCompositeChanged; it is replaced only through the
        /// CompareExchange loops in add and remove.
        /// </summary>
        private IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChangedInternal;
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged
        {
            // Reads the chain, builds a combined copy and publishes it only if CompareExchange
            // finds the chain unchanged; otherwise the loop retries with the value CompareExchange
            // returned, so two threads subscribing at once cannot overwrite each other.
            add
            {
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refOldValue = this.DesignCompositeChangedInternal;
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refNewValue = (IFWPropertyChangedEventHandler<DesignLocalCompositeVM>)Delegate.Combine(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.DesignCompositeChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
            // Same retry loop with Delegate.Remove; removing a handler that was never added leaves
            // the chain as it was.
            remove
            {
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refOldValue = this.DesignCompositeChangedInternal;
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refNewValue = (IFWPropertyChangedEventHandler<DesignLocalCompositeVM>)Delegate.Remove(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.DesignCompositeChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
        }

        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Copying the chain to a local means an unsubscribe on another thread between the null
            // check and the call cannot leave a null delegate to invoke.
            IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refHandler = this.DesignCompositeChangedInternal;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }
        #endregion DesignComposite

        #region DesignProperty
        protected DesignPropertyVM m_refDesignProperty;
        public DesignPropertyVM DesignProperty
        {
            get { return this.m_refDesignProperty; }
            set
            {
                DesignPropertyVM refOldValue = this.m_refDesignProperty;
                // An unchanged property is ignored, so when UpdateProperty resolves the same
                // property again no second DCPRN_HDPC reference is added.
                if (this.DesignProperty != value)
                {
                    this.m_refDesignProperty = value;

                    this.HandleDesignPropertyChanged(refOldValue, this.m_refDesignProperty);
                    this.NotifyPropertyChanged("DesignProperty");
                    this.RaiseDesignPropertyChanged(refOldValue, this.m_refDesignProperty);
                }
            }
        }

        private IFWPropertyChangedEventHandler<DesignPropertyVM> DesignPropertyChangedInternal;
        public event IFWPropertyChangedEventHandler<DesignPropertyVM> DesignPropertyChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<DesignPropertyVM> refOldValue = this.DesignPropertyChangedInternal;
                IFWPropertyChangedEventHandler<DesignPropertyVM> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<DesignPropertyVM> refNewValue = (IFWPropertyChangedEventHandler<DesignPropertyVM>)Delegate.Combine(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.DesignPropertyChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
            remove
            {
                IFWPropertyChangedEventHandler<DesignPropertyVM> refOldValue = this.DesignPropertyChangedInternal;
                IFWPropertyChangedEventHandler<DesignPropertyVM> refAssumedValue;
                do
                {
                    refAssumedValue = refOldValue;
                    IFWPropertyChangedEventHandler<DesignPropertyVM> refNewValue = (IFWPropertyChangedEventHandler<DesignPropertyVM>)Delegate.Remove(refAssumedValue, value);
                    refOldValue = System.Threading.Interlocked.CompareExchange(ref this.DesignPropertyChangedInternal, refNewValue, refAssumedValue);
                } while (refOldValue != refAssumedValue);
            }
        }

        protected void RaiseDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            IFWPropertyChangedEventHandler<DesignPropertyVM> refHandler = this.DesignPropertyChangedInternal;
            if (refHandler != null)
            {
                refHandler(this, new IFWPropertyChangedEventArgs<DesignPropertyVM>(refOldValue, refNewValue));
            }
        }
        #endregion DesignProperty
        /// <summary>
        /// Subscribed only on the composite currently held: when it becomes initialized the path is
        /// resolved, and when it stops being initialized the property is dropped.
        /// </summary>
        protected void OnDesignCompositeIsInitializedChanged(Object sender, IFWPropertyChangedEventArgs<Boolean> args)
        {
            if(args.NewValue)
            {
                this.UpdateProperty();
            }
            else
            {
                this.DesignProperty = null;
            }
        }

        /// <summary>
        /// Every path edit re-resolves against the current composite; UpdateProperty also covers a
        /// path that becomes empty or whitespace.
        /// </summary>
        protected void OnReferenceContextPropertyPathChanged(Object sender, IFWPropertyChangedEventArgs<String> args)
        {
            this.UpdateProperty();
        }

        /// <summary>
        /// On the old side, DesignProperty is cleared and the handler detached, so a later
        /// IsInitializedChanged from the replaced composite cannot overwrite the property resolved
        /// from the new one.
        /// </summary>
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if(refOldValue != null)
            {
                this.DesignProperty = null;
                refOldValue.IsInitializedChanged -= this.OnDesignCompositeIsInitializedChanged;
                refOldValue.RemoveReference("DCPRN_HDCC");
            }

            // The new composite gets the same DCPRN_HDCC tag that the old one just released;
            // UpdateProperty runs at once so an already initialized composite yields its property
            // without waiting for an event.
            if(refNewValue != null)
            {
                refNewValue.AddReference("DCPRN_HDCC");
                refNewValue.IsInitializedChanged += this.OnDesignCompositeIsInitializedChanged;
                this.UpdateProperty();
            }
        }

        /// <summary>
        /// Keeps one DCPRN_HDPC reference on whatever DesignProperty holds; a null side is skipped,
        /// so clearing the property only releases and setting it from null only adds.
        /// </summary>
        protected virtual void HandleDesignPropertyChanged(DesignPropertyVM refOldValue, DesignPropertyVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("DCPRN_HDPC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("DCPRN_HDPC");
            }
        }

        /// <summary>
        /// The base handling runs first; then the old context's composite and path subscription are
        /// dropped before the new context is wired.
        /// </summary>
        protected override void HandleReferenceContextChanged(CompositePropertyReferenceContext refOldValue, CompositePropertyReferenceContext refNewValue)
        {
            base.HandleReferenceContextChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Setting null goes through HandleDesignCompositeChanged, which clears
                // DesignProperty, detaches the handler and releases the composite.
                this.DesignComposite = null;
                refOldValue.PropertyPathChanged -= this.OnReferenceContextPropertyPathChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.PropertyPathChanged += this.OnReferenceContextPropertyPathChanged;

                // The lookup is tagged DCRN_HRCC, and the setter adds its own DCPRN_HDCC
                // reference; the next line releases DCRN_HRCC so only the setter's hold remains.
                // The result is dereferenced without a null check, so the manager must return a
                // composite here.
                this.DesignComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refNewValue.Composite, "DCRN_HRCC");
                this.DesignComposite.RemoveReference("DCRN_HRCC");                
            }
        }

        /// <summary>
        /// DesignProperty stays null unless a composite is held and initialized, a context is
        /// present and its PropertyPath contains non-whitespace text.
        /// </summary>
        protected void UpdateProperty()
        {
            if(this.DesignComposite != null && this.DesignComposite.IsInitialized && this.ReferenceContext != null)
            {
                if(String.IsNullOrWhiteSpace(this.ReferenceContext.PropertyPath) == false)
                {
                    String strPropertyPath = this.ReferenceContext.PropertyPath;
                    // For a DesignLocalExternalAssetVM every path except Name is rooted at
                    // DomainComponent: "Width" becomes "DomainComponent/Width", while "Name",
                    // "DomainComponent/Width" and "DomainComponent\Width" pass through unchanged.
                    if((this.DesignComposite is DesignLocalExternalAssetVM) && 
                       (strPropertyPath != "Name") &&
                       (strPropertyPath.StartsWith("DomainComponent/") == false) && 
                       (strPropertyPath.StartsWith("DomainComponent\\") == false))
                    {
                        strPropertyPath = "DomainComponent/" + strPropertyPath;
                    }

                    // The lookup is tagged DCPRN_UP; once the setter has taken its DCPRN_HDPC
                    // hold, the tag is released. When no property matches the path, DesignProperty
                    // is null and the release is skipped.
                    this.DesignProperty = this.DesignComposite.GetPropertyForBindingPath(strPropertyPath, "DCPRN_UP");
                    if(this.DesignProperty != null)
                    {
                        this.DesignProperty.RemoveReference("DCPRN_UP");
                    }
                }
                else
                {
                    this.DesignProperty = null;
                }
            }
            else
            {
                this.DesignProperty = null;
            }
        }
    }
}
