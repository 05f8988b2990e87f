/*
 * Builds a detail view model for a property whose binding fetches its value from a visual's
 * template data context, resolving the external asset behind that value and the name of the
 * property it supplies. The constructor proceeds only for a binding chain rooted in a
 * context-fetch value on a VisualModel whose VisualContext is a TemplateContext, with a path
 * beginning "DomainComponent". In every other case all values and both commands remain null. The
 * asset is turned into a design composite through IDesignCompositeManager, and assigning
 * SourceExternalAsset moves a tagged reference onto it until Dispose clears it. Each observable
 * value raises the generic notification and a typed old/new event.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Contracts;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
    public class CrossReferenceBoundToDataContextDetailVM : CrossReferencePropertyBindingDetailVM
    {
        #region Events

        #region SourceExternalAssetChanged Event

        /// <summary>
        /// Backing field for SourceExternalAsset. Assign it only through the property so that the
        /// "CRBDCDt_SEA" reference follows the value.
        /// </summary>
        protected DesignLocalCompositeVM m_refSourceExternalAsset = null;
        /// <summary>
        /// Private delegate list behind SourceExternalAssetChanged, swapped atomically by the
        /// accessors and invoked by RaiseCompositeChanged.
        /// </summary>
        private event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> SourceExternalAssetChangedEvent;

        public DesignLocalCompositeVM SourceExternalAsset
        {
            get
            {
                return this.m_refSourceExternalAsset;
            }
            set
            {
                // The old value is kept so that the hook and the typed event can report both sides
                // of the change.
                DesignLocalCompositeVM refOldValue = this.m_refSourceExternalAsset;

                // An unchanged value is a no-op, so no second reference is taken and no events are
                // raised.
                if (this.m_refSourceExternalAsset != value)
                {
                    this.m_refSourceExternalAsset = value;
                    // References move before notifications go out, so handlers already see the new
                    // asset held and the old one released.
                    this.HandleSourceExternalAssetChanged(refOldValue, this.m_refSourceExternalAsset);

                    this.NotifyPropertyChanged("SourceExternalAsset");
                    this.RaiseCompositeChanged(refOldValue, this.m_refSourceExternalAsset);
                }
            }
        }

        /// <summary>
        /// Subscriptions are lock-free: each accessor combines or removes against a snapshot and
        /// commits with Interlocked.CompareExchange, retrying if the field changed meanwhile.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> SourceExternalAssetChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceExternalAssetChangedEventHandler;
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceExternalAssetChangedEventHandlerOld;

                refSourceExternalAssetChangedEventHandler = this.SourceExternalAssetChangedEvent;
                do
                {
                    refSourceExternalAssetChangedEventHandlerOld = refSourceExternalAssetChangedEventHandler;
                    IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandler2 = (IFWPropertyChangedEventHandler<DesignLocalCompositeVM>)System.Delegate.Combine(refSourceExternalAssetChangedEventHandlerOld, value);
                    // A mismatch between the returned value and the snapshot means a concurrent
                    // subscriber got in first. Example: the snapshot is A, another thread stores
                    // A+B, this exchange returns A+B, and the retry stores A+B+C.
                    refSourceExternalAssetChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<DesignLocalCompositeVM>>(ref this.SourceExternalAssetChangedEvent, refSourceCompositeChangedEventHandler2, refSourceExternalAssetChangedEventHandlerOld);
                }
                while (refSourceExternalAssetChangedEventHandler != refSourceExternalAssetChangedEventHandlerOld);
            }

            remove
            {
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceExternalAssetChangedEventHandler;
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceExternalAssetChangedEventHandlerOld;

                // Same retry loop using Delegate.Remove; a handler not in the list leaves it
                // unchanged.
                refSourceExternalAssetChangedEventHandler = this.SourceExternalAssetChangedEvent;
                do
                {
                    refSourceExternalAssetChangedEventHandlerOld = refSourceExternalAssetChangedEventHandler;
                    IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandler2 = (IFWPropertyChangedEventHandler<DesignLocalCompositeVM>)System.Delegate.Remove(refSourceExternalAssetChangedEventHandlerOld, value);
                    refSourceExternalAssetChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<DesignLocalCompositeVM>>(ref this.SourceExternalAssetChangedEvent, refSourceCompositeChangedEventHandler2, refSourceExternalAssetChangedEventHandlerOld);
                }
                while (refSourceExternalAssetChangedEventHandler != refSourceExternalAssetChangedEventHandlerOld);
            }
        }

        /// <summary>
        /// Called by the SourceExternalAsset setter. It passes this instance with the old and new
        /// assets and does nothing when no handler is subscribed.
        /// </summary>
        protected void RaiseCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (this.SourceExternalAssetChangedEvent != null)
            {
                this.SourceExternalAssetChangedEvent(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region SourceExternalAssetNameChanged Event

        /// <summary>
        /// Backing field for SourceExternalAssetName; write it through the property so that the
        /// hook and the events fire.
        /// </summary>
        protected string m_refSourceExternalAssetName;
        private event IFWPropertyChangedEventHandler<string> SourceExternalAssetNameChangedEvent;

        public string SourceExternalAssetName
        {
            get
            {
                return this.m_refSourceExternalAssetName;
            }
            set
            {
                string refOldValue = this.m_refSourceExternalAssetName;

                // Strings compare by value: an equal name raises nothing, while null and "" are
                // treated as different.
                if (this.m_refSourceExternalAssetName != value)
                {
                    this.m_refSourceExternalAssetName = value;
                    // The hook runs before the generic and typed notifications, the same order as
                    // the asset setter.
                    this.HandleSourceExternalAssetNameChanged(refOldValue, this.m_refSourceExternalAssetName);

                    this.NotifyPropertyChanged("SourceExternalAssetName");
                    this.RaiseSourceExternalAssetNameChanged(refOldValue, this.m_refSourceExternalAssetName);
                }
            }
        }

        /// <summary>
        /// Same compare-and-swap subscription loop as SourceExternalAssetChanged, over string
        /// values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> SourceExternalAssetNameChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<string> refSourceExternalAssetNameChangedEventHandler;
                IFWPropertyChangedEventHandler<string> refSourceExternalAssetNameChangedEventHandlerOld;

                refSourceExternalAssetNameChangedEventHandler = this.SourceExternalAssetNameChangedEvent;
                do
                {
                    refSourceExternalAssetNameChangedEventHandlerOld = refSourceExternalAssetNameChangedEventHandler;
                    IFWPropertyChangedEventHandler<string> refSourceExternalAssetNameChangedEventHandler2 = (IFWPropertyChangedEventHandler<string>)System.Delegate.Combine(refSourceExternalAssetNameChangedEventHandlerOld, value);
                    refSourceExternalAssetNameChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref this.SourceExternalAssetNameChangedEvent, refSourceExternalAssetNameChangedEventHandler2, refSourceExternalAssetNameChangedEventHandlerOld);
                }
                while (refSourceExternalAssetNameChangedEventHandler != refSourceExternalAssetNameChangedEventHandlerOld);
            }

            remove
            {
                IFWPropertyChangedEventHandler<string> refSourceExternalAssetNameChangedEventHandler;
                IFWPropertyChangedEventHandler<string> refSourceExternalAssetNameChangedEventHandlerOld;

                refSourceExternalAssetNameChangedEventHandler = this.SourceExternalAssetNameChangedEvent;
                do
                {
                    refSourceExternalAssetNameChangedEventHandlerOld = refSourceExternalAssetNameChangedEventHandler;
                    IFWPropertyChangedEventHandler<string> refSourceExternalAssetNameChangedEventHandler2 = (IFWPropertyChangedEventHandler<string>)System.Delegate.Remove(refSourceExternalAssetNameChangedEventHandlerOld, value);
                    refSourceExternalAssetNameChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref this.SourceExternalAssetNameChangedEvent, refSourceExternalAssetNameChangedEventHandler2, refSourceExternalAssetNameChangedEventHandlerOld);
                }
                while (refSourceExternalAssetNameChangedEventHandler != refSourceExternalAssetNameChangedEventHandlerOld);
            }
        }

        /// <summary>
        /// Raises only when at least one handler is attached.
        /// </summary>
        protected void RaiseSourceExternalAssetNameChanged(string refOldValue, string refNewValue)
        {
            if (this.SourceExternalAssetNameChangedEvent != null)
            {
                this.SourceExternalAssetNameChangedEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region SourcePropertyNameChanged Event

        /// <summary>
        /// Backing field for SourcePropertyName; write it through the property so that the hook and
        /// the events fire.
        /// </summary>
        protected string m_refSourcePropertyName;
        private event IFWPropertyChangedEventHandler<string> SourcePropertyNameChangedEvent;

        public string SourcePropertyName
        {
            get
            {
                return this.m_refSourcePropertyName;
            }
            set
            {
                string refOldValue = this.m_refSourcePropertyName;

                // An equal string is a no-op; a real change runs the hook, then the generic
                // notification, then the typed event.
                if (this.m_refSourcePropertyName != value)
                {
                    this.m_refSourcePropertyName = value;
                    this.HandleSourcePropertyNameChanged(refOldValue, this.m_refSourcePropertyName);

                    this.NotifyPropertyChanged("SourcePropertyName");
                    this.RaiseSourcePropertyNameChanged(refOldValue, this.m_refSourcePropertyName);
                }
            }
        }

        /// <summary>
        /// Lock-free add/remove over SourcePropertyNameChangedEvent with the same CompareExchange
        /// retry.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> SourcePropertyNameChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<string> refSourcePropertyNameChangedEventHandler;
                IFWPropertyChangedEventHandler<string> refSourcePropertyNameChangedEventHandlerOld;

                refSourcePropertyNameChangedEventHandler = this.SourcePropertyNameChangedEvent;
                do
                {
                    refSourcePropertyNameChangedEventHandlerOld = refSourcePropertyNameChangedEventHandler;
                    IFWPropertyChangedEventHandler<string> refSourcePropertyNameChangedEventHandler2 = (IFWPropertyChangedEventHandler<string>)System.Delegate.Combine(refSourcePropertyNameChangedEventHandlerOld, value);
                    refSourcePropertyNameChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref this.SourcePropertyNameChangedEvent, refSourcePropertyNameChangedEventHandler2, refSourcePropertyNameChangedEventHandlerOld);
                }
                while (refSourcePropertyNameChangedEventHandler != refSourcePropertyNameChangedEventHandlerOld);
            }

            remove
            {
                IFWPropertyChangedEventHandler<string> refSourcePropertyNameChangedEventHandler;
                IFWPropertyChangedEventHandler<string> refSourcePropertyNameChangedEventHandlerOld;

                refSourcePropertyNameChangedEventHandler = this.SourcePropertyNameChangedEvent;
                do
                {
                    refSourcePropertyNameChangedEventHandlerOld = refSourcePropertyNameChangedEventHandler;
                    IFWPropertyChangedEventHandler<string> refSourcePropertyNameChangedEventHandler2 = (IFWPropertyChangedEventHandler<string>)System.Delegate.Remove(refSourcePropertyNameChangedEventHandlerOld, value);
                    refSourcePropertyNameChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref this.SourcePropertyNameChangedEvent, refSourcePropertyNameChangedEventHandler2, refSourcePropertyNameChangedEventHandlerOld);
                }
                while (refSourcePropertyNameChangedEventHandler != refSourcePropertyNameChangedEventHandlerOld);
            }
        }

        /// <summary>
        /// Raises only when at least one handler is attached.
        /// </summary>
        protected void RaiseSourcePropertyNameChanged(string refOldValue, string refNewValue)
        {
            if (this.SourcePropertyNameChangedEvent != null)
            {
                this.SourcePropertyNameChangedEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Null unless every constructor check passes, so views bound to it get no command for
        /// unsupported bindings.
        /// </summary>
        public IFWDelegateCommand ShowSourceDetails { get; protected set; }

        public IFWDelegateCommand ShowBindingDetails { get; protected set; }

        #endregion

        #region Initialization

        /// <summary>
        /// refProperty.Value must be a DesignBindingValueVM, because its as-cast is dereferenced
        /// directly. The chain root itself may be of any type, since a failed cast just yields null
        /// and the guard below skips everything.
        /// </summary>
        public CrossReferenceBoundToDataContextDetailVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite, DesignPropertyVM refProperty)
            : base(refServicesLocator, refComposite, refProperty)
        {
            // Root of the original bindings chain, expected to be a context-fetch value that
            // carries the property path.
            var aObject = ((refProperty.Value as DesignBindingValueVM).GetOriginalBindingsChainsRoot() as DesignContextPropertyFetchingValueVM);
            // The conditions short-circuit left to right, so Model is cast to VisualModel only
            // after the type test, and VisualContext only after its null and TemplateContext
            // checks.
            if (aObject != null && refComposite.Model is VisualModel && (refComposite.Model as VisualModel).VisualContext != null && (refComposite.Model as VisualModel).VisualContext is TemplateContext)
            {
                var refContext = (refComposite.Model as VisualModel).VisualContext as TemplateContext;
                string strProperty = aObject.PropertyPath;

                // Only paths under DomainComponent are resolved. Example:
                // "DomainComponent.Customer.Name" proceeds, while "Title" leaves all values and
                // commands unset.
                if (strProperty.StartsWith("DomainComponent"))
                {
                    ExternalAssetModel refExternalAsset = null;

                    // Returns the property definition and, through the out parameter, the external
                    // asset owning it. Both must be non-null to continue.
                    DesignPropertyDefinitionVM refPropertyDefinition = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetExternalAssetProperty("CRBTDCD_Ctor", refContext, out refExternalAsset, strProperty);

                    if (refExternalAsset != null && refPropertyDefinition != null)
                    {
                        // Goes through the setter, which adds the "CRBDCDt_SEA" reference. The
                        // result is dereferenced on the next lines without a null check, so the
                        // lookup must yield a composite here.
                        this.SourceExternalAsset = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refExternalAsset, "CRBTDCD_Ctor");
                        // Releases the lookup's "CRBTDCD_Ctor" tag, leaving the setter's reference
                        // as the one this object holds.
                        SourceExternalAsset.RemoveReference("CRBTDCD_Ctor");

                        // The name is copied once here; no later change to the asset's Name is
                        // picked up by this class.
                        this.SourceExternalAssetName = this.SourceExternalAsset.Name;

                        // A converter binding shows a formatted input name from the converter
                        // binding and both property definitions. A plain binding shows the
                        // definition's own Name.
                        if (refProperty.Value is DesignConverterBindingValueVM)
                        {
                            var aBindingValue = refProperty.Value as DesignConverterBindingValueVM;
                            this.SourcePropertyName = aBindingValue.Definition.GetFormatedInputPropertyName(aBindingValue, refPropertyDefinition, refProperty.Definition);
                        }
                        else
                        {
                            this.SourcePropertyName = refPropertyDefinition.Name;
                        }

                        // Commands exist only on this fully resolved path.
                        this.ShowSourceDetails = new IFWDelegateCommand(this.ExecuteShowSourceDetails, this.CanExecuteShowSourceDetails);
                        this.ShowBindingDetails = new IFWDelegateCommand(this.ExecuteShowBindingDetails, this.CanExecuteShowBindingDetails);

                        // The definition is released under the tag its lookup used, after its name
                        // has been read.
                        refPropertyDefinition.RemoveReference("CRBTDCD_Ctor");
                    }
                }
            }
        }

        #endregion

        #region Commands Methods

        /// <summary>
        /// Re-checks CanExecute so that a direct call without an asset model does nothing;
        /// otherwise it selects the asset's model through ISelectionService.
        /// </summary>
        public void ExecuteShowSourceDetails(object objParam)
        {
            if (this.SourceExternalAsset != null && this.CanExecuteShowSourceDetails(objParam))
            {
                this.ServicesLocator.Resolve<ISelectionService>().Select(this.SourceExternalAsset.Model, true);
            }
        }

        public bool CanExecuteShowSourceDetails(object objParam)
        {
            return (this.SourceExternalAsset != null && this.SourceExternalAsset.Model != null);
        }

        /// <summary>
        /// Requires the owning composite's model and both services; if any is missing the command
        /// silently does nothing.
        /// </summary>
        public void ExecuteShowBindingDetails(object objParam)
        {
            if (this.Composite.Model != null && this.ServicesLocator.HasService<ISelectionService>() && this.ServicesLocator.HasService<IEventAggregator>())
            {
                var aSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
                var aItem = aSelectionService.Selection.FirstOrDefault();
                // The selection is reset unless it is exactly this composite's model alone.
                // Example: [asset] or [model, asset] becomes [model], while [model] is left
                // untouched.
                if (aSelectionService.Selection.Count() > 1 || aItem == null || aItem.GetModel() != this.Composite.Model)
                {
                    this.ServicesLocator.Resolve<ISelectionService>().UnselectAll(false);
                    this.ServicesLocator.Resolve<ISelectionService>().Select(this.Composite.Model, false);
                }

                // Sent once the selection is settled, carrying Property so that receivers know
                // which binding target to show.
                this.ServicesLocator.Resolve<IEventAggregator>().Publish<ShowBindingTargetMessage>(new ShowBindingTargetMessage(this.Property));
            }
        }

        /// <summary>
        /// Depends only on Property being non-null; the service and model checks happen at
        /// execution time.
        /// </summary>
        public bool CanExecuteShowBindingDetails(object objParam)
        {
            if (this.Property != null)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Events Notifications Methods

        /// <summary>
        /// Balances references under "CRBDCDt_SEA": the outgoing asset is released, the incoming
        /// one gained. Null on either side is skipped.
        /// </summary>
        protected virtual void HandleSourceExternalAssetChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CRBDCDt_SEA");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("CRBDCDt_SEA");
            }
        }

        /// <summary>
        /// Empty virtual hook for subclasses, run by the setter before its notifications.
        /// </summary>
        protected virtual void HandleSourceExternalAssetNameChanged(string refOldValue, string refNewValue)
        {

        }

        /// <summary>
        /// Empty virtual hook for subclasses, run by the SourcePropertyName setter before its
        /// notifications.
        /// </summary>
        protected virtual void HandleSourcePropertyNameChanged(string refOldValue, string refNewValue)
        {

        }

        #endregion

        #region Functions Methods

        /// <summary>
        /// Clearing SourceExternalAsset through the setter releases its reference and raises the
        /// change events with a null new value. This happens before base disposal.
        /// </summary>
        public override void Dispose()
        {
            this.SourceExternalAsset = null;
            base.Dispose();
        }

        #endregion

    }
}
