/*
 * Builds a detail view model for a property whose binding draws its value from another composite,
 * and exposes that source composite with its name, icon and the display name of the bound
 * property. The constructor walks the property's binding chain to its root and looks up the source
 * composite through IDesignCompositeManager. It fills the display values and creates the two
 * commands only when the bound property definition is found. Assigning SourceComposite moves a
 * tagged reference from the old composite to the new one, and Dispose clears it again. Each
 * observable value raises the generic property-changed notification and its own typed event
 * carrying the old and new values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.SystemCore;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.Composer.Common.Services.Events;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
    public class CrossReferenceBoundToCompositeDetailVM : CrossReferencePropertyBindingDetailVM
    {
        #region Events

        #region SourceCompositeChanged Event

        /// <summary>
        /// Backing field for SourceComposite. Assign it only through the property, because a direct
        /// write skips the AddReference/RemoveReference bookkeeping in HandleSourceCompositeChanged
        /// and leaves the reference counts out of balance.
        /// </summary>
        protected DesignLocalCompositeVM m_refSourceComposite = null;
        /// <summary>
        /// Private delegate list behind the public SourceCompositeChanged event. The custom
        /// accessors swap it atomically and RaiseCompositeChanged invokes it.
        /// </summary>
        private event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> SourceCompositeChangedEvent;

        public DesignLocalCompositeVM SourceComposite
        {
            get
            {
                return this.m_refSourceComposite;
            }
            set
            {
                // The previous value is captured before assignment so that the hook and the typed
                // event can report both ends of the change.
                DesignLocalCompositeVM refOldValue = this.m_refSourceComposite;

                // When the value is unchanged nothing runs, so assigning the same composite twice
                // adds no second reference and raises no events.
                if (this.m_refSourceComposite != value)
                {
                    this.m_refSourceComposite = value;
                    // References are moved before any listener is told. A handler reacting to the
                    // change therefore sees the new composite already holding this object's
                    // reference and the old one already released.
                    this.HandleSourceCompositeChanged(refOldValue, this.m_refSourceComposite);

                    this.NotifyPropertyChanged("SourceComposite");
                    this.RaiseCompositeChanged(refOldValue, this.m_refSourceComposite);
                }
            }
        }

        /// <summary>
        /// Handlers are added and removed without a lock. Each accessor builds a new delegate from
        /// a snapshot and publishes it with Interlocked.CompareExchange, retrying when another
        /// thread replaced the field in between.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> SourceCompositeChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandler;
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandlerOld;

                // Snapshot of the current invocation list. Delegates are immutable, so Combine
                // yields a new list rather than altering this one.
                refSourceCompositeChangedEventHandler = this.SourceCompositeChangedEvent;
                do
                {
                    refSourceCompositeChangedEventHandlerOld = refSourceCompositeChangedEventHandler;
                    IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandler2 = (IFWPropertyChangedEventHandler<DesignLocalCompositeVM>)System.Delegate.Combine(refSourceCompositeChangedEventHandlerOld, value);
                    // CompareExchange returns the value it actually found. If that differs from
                    // the snapshot, another thread won the race and the loop recombines against
                    // the newer list. Example: the snapshot is A, another thread stores A+B, this
                    // exchange fails and returns A+B, and the next pass stores A+B+C.
                    refSourceCompositeChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<DesignLocalCompositeVM>>(ref this.SourceCompositeChangedEvent, refSourceCompositeChangedEventHandler2, refSourceCompositeChangedEventHandlerOld);
                }
                while (refSourceCompositeChangedEventHandler != refSourceCompositeChangedEventHandlerOld);
            }

            remove
            {
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandler;
                IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandlerOld;

                // Same retry loop as add, using Delegate.Remove. Removing a handler that was never
                // added leaves the list as it was.
                refSourceCompositeChangedEventHandler = this.SourceCompositeChangedEvent;
                do
                {
                    refSourceCompositeChangedEventHandlerOld = refSourceCompositeChangedEventHandler;
                    IFWPropertyChangedEventHandler<DesignLocalCompositeVM> refSourceCompositeChangedEventHandler2 = (IFWPropertyChangedEventHandler<DesignLocalCompositeVM>)System.Delegate.Remove(refSourceCompositeChangedEventHandlerOld, value);
                    refSourceCompositeChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<DesignLocalCompositeVM>>(ref this.SourceCompositeChangedEvent, refSourceCompositeChangedEventHandler2, refSourceCompositeChangedEventHandlerOld);
                }
                while (refSourceCompositeChangedEventHandler != refSourceCompositeChangedEventHandlerOld);
            }
        }

        /// <summary>
        /// Invokes subscribers with this instance as sender and the old and new composites. With no
        /// subscribers the field is null and nothing is raised.
        /// </summary>
        protected void RaiseCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (this.SourceCompositeChangedEvent != null)
            {
                this.SourceCompositeChangedEvent(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region SourceCompositeNameChanged Event

        /// <summary>
        /// Backing field for SourceCompositeName. Write it through the property so that the hook
        /// and both notifications fire.
        /// </summary>
        protected string m_refSourceCompositeName;
        private event IFWPropertyChangedEventHandler<string> SourceCompositeNameChangedEvent;

        public string SourceCompositeName
        {
            get
            {
                return this.m_refSourceCompositeName;
            }
            set
            {
                string refOldValue = this.m_refSourceCompositeName;

                // Strings compare by value, so assigning "Header" over "Header" raises nothing,
                // while null and "" count as different values.
                if (this.m_refSourceCompositeName != value)
                {
                    this.m_refSourceCompositeName = value;
                    // The overridable hook runs before the notifications, the same order the
                    // SourceComposite setter uses.
                    this.HandleSourceCompositeNameChanged(refOldValue, this.m_refSourceCompositeName);

                    this.NotifyPropertyChanged("SourceCompositeName");
                    this.RaiseSourceCompositeNameChanged(refOldValue, this.m_refSourceCompositeName);
                }
            }
        }

        /// <summary>
        /// Same lock-free compare-and-swap subscription pattern as SourceCompositeChanged, here for
        /// string values.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> SourceCompositeNameChanged
        {
            add
            {
                IFWPropertyChangedEventHandler<string> refSourceCompositeNameChangedEventHandler;
                IFWPropertyChangedEventHandler<string> refSourceCompositeNameChangedEventHandlerOld;

                refSourceCompositeNameChangedEventHandler = this.SourceCompositeNameChangedEvent;
                do
                {
                    refSourceCompositeNameChangedEventHandlerOld = refSourceCompositeNameChangedEventHandler;
                    IFWPropertyChangedEventHandler<string> refSourceCompositeNameChangedEventHandler2 = (IFWPropertyChangedEventHandler<string>)System.Delegate.Combine(refSourceCompositeNameChangedEventHandlerOld, value);
                    refSourceCompositeNameChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref this.SourceCompositeNameChangedEvent, refSourceCompositeNameChangedEventHandler2, refSourceCompositeNameChangedEventHandlerOld);
                }
                while (refSourceCompositeNameChangedEventHandler != refSourceCompositeNameChangedEventHandlerOld);
            }

            remove
            {
                IFWPropertyChangedEventHandler<string> refSourceCompositeNameChangedEventHandler;
                IFWPropertyChangedEventHandler<string> refSourceCompositeNameChangedEventHandlerOld;

                refSourceCompositeNameChangedEventHandler = this.SourceCompositeNameChangedEvent;
                do
                {
                    refSourceCompositeNameChangedEventHandlerOld = refSourceCompositeNameChangedEventHandler;
                    IFWPropertyChangedEventHandler<string> refSourceCompositeNameChangedEventHandler2 = (IFWPropertyChangedEventHandler<string>)System.Delegate.Remove(refSourceCompositeNameChangedEventHandlerOld, value);
                    refSourceCompositeNameChangedEventHandler = System.Threading.Interlocked.CompareExchange<IFWPropertyChangedEventHandler<string>>(ref this.SourceCompositeNameChangedEvent, refSourceCompositeNameChangedEventHandler2, refSourceCompositeNameChangedEventHandlerOld);
                }
                while (refSourceCompositeNameChangedEventHandler != refSourceCompositeNameChangedEventHandlerOld);
            }
        }

        /// <summary>
        /// The null check skips raising when nobody has subscribed.
        /// </summary>
        protected void RaiseSourceCompositeNameChanged(string refOldValue, string refNewValue)
        {
            if (this.SourceCompositeNameChangedEvent != null)
            {
                this.SourceCompositeNameChangedEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region SourcePropertyNameChanged Event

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

                // An equal string is a no-op; any real change runs the hook, then the generic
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
        /// Lock-free add/remove over SourcePropertyNameChangedEvent, retrying the CompareExchange
        /// until no concurrent change intervenes.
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

        protected void RaiseSourcePropertyNameChanged(string refOldValue, string refNewValue)
        {
            if (this.SourcePropertyNameChangedEvent != null)
            {
                this.SourcePropertyNameChangedEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        #endregion

        #endregion

        #region Fields

        /// <summary>
        /// Icon shown beside the source composite's name. It stays null when the source composite
        /// has no IconsSet.
        /// </summary>
        protected string m_refSourceCompositeIcon;

        #endregion

        #region Properties

        /// <summary>
        /// Unlike the other values, the icon has no hook and no typed event and raises only the
        /// generic property-changed notification.
        /// </summary>
        public string SourceCompositeIcon
        {
            get
            {
                return this.m_refSourceCompositeIcon;
            }
            set
            {
                if (this.m_refSourceCompositeIcon != value)
                {
                    this.m_refSourceCompositeIcon = value;

                    this.NotifyPropertyChanged("SourceCompositeIcon");
                }
            }
        }

        /// <summary>
        /// Created in the constructor only when the bound property definition resolves. Otherwise
        /// it stays null, so a view bound to it gets no command.
        /// </summary>
        public IFWDelegateCommand ShowSourceDetails { get; protected set; }

        public IFWDelegateCommand ShowBindingDetails { get; protected set; }

        #endregion

        #region Initialization

        /// <summary>
        /// refProperty.Value must be a DesignBindingValueVM whose original chain root is a
        /// DesignCompositeBindingValueVM, because both as-casts are dereferenced without a null
        /// check. The base constructor runs first and supplies ServicesLocator, Composite and
        /// Property.
        /// </summary>
        public CrossReferenceBoundToCompositeDetailVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite, DesignPropertyVM refProperty)
            : base(refServicesLocator, refComposite, refProperty)
        {
            // Walks from the property's value to the root of its original bindings chain, which
            // carries the source object and the property path.
            var aObject = ((refProperty.Value as DesignBindingValueVM).GetOriginalBindingsChainsRoot() as DesignCompositeBindingValueVM);
            // Goes through the setter, so HandleSourceCompositeChanged adds this object's own
            // "CRBCDt_SC" reference to the composite that was found.
            this.SourceComposite = this.ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(aObject.Source, "CRBTCD_Ctor");

            if (this.SourceComposite != null)
            {
                // Releases under the "CRBTCD_Ctor" tag that was passed to the lookup, leaving the
                // setter's "CRBCDt_SC" reference as the one this object keeps.
                SourceComposite.RemoveReference("CRBTCD_Ctor");

                this.SourceCompositeName = this.SourceComposite.Name;

                if (this.SourceComposite.IconsSet != null)
                {
                    this.SourceCompositeIcon = this.SourceComposite.IconsSet.SmallIcon;
                }

                // Resolves the binding's property path against the source composite's definition,
                // which is cast to DesignLocalCompositeDefinitionVM. A null result leaves
                // SourcePropertyName and both commands unset.
                var aPropertyDefinition = (this.SourceComposite.Definition as DesignLocalCompositeDefinitionVM).GetPropertyDefinitionForBindingPath(aObject.PropertyPath, "CRBTCD_Ctor");
                if (aPropertyDefinition != null)
                {
                    // A converter binding shows a formatted input name built from the converter
                    // binding, the source property definition and the target property definition.
                    // A plain binding shows the source definition's Name.
                    if (refProperty.Value is DesignConverterBindingValueVM)
                    {
                        var aBindingValue = refProperty.Value as DesignConverterBindingValueVM;
                        this.SourcePropertyName = aBindingValue.Definition.GetFormatedInputPropertyName(aBindingValue, aPropertyDefinition, refProperty.Definition);
                    }
                    else
                    {
                        this.SourcePropertyName = aPropertyDefinition.Name;
                    }                   

                    // Each command pairs an execute method from the Commands region with its
                    // matching can-execute check.
                    this.ShowSourceDetails = new IFWDelegateCommand(this.ExecuteShowSourceDetails, this.CanExecuteShowSourceDetails);
                    this.ShowBindingDetails = new IFWDelegateCommand(this.ExecuteShowBindingDetails, this.CanExecuteShowBindingDetails);

                    // The definition is released under the same tag its lookup was given, once its
                    // name has been read.
                    aPropertyDefinition.RemoveReference("CRBTCD_Ctor");
                }
            }
        }

        #endregion

        #region Commands Methods

        /// <summary>
        /// Re-checks CanExecute so that a direct call without a source model does nothing.
        /// Otherwise it selects the source composite's model through ISelectionService.
        /// </summary>
        public void ExecuteShowSourceDetails(object objParam)
        {
            if (this.SourceComposite != null && this.CanExecuteShowSourceDetails(objParam))
            {
                this.ServicesLocator.Resolve<ISelectionService>().Select(this.SourceComposite.Model, true);
            }
        }

        public bool CanExecuteShowSourceDetails(object objParam)
        {
            return (this.SourceComposite != null && this.SourceComposite.Model != null);
        }

        /// <summary>
        /// Acts only when the owning composite has a model and both services are registered;
        /// otherwise the call silently does nothing.
        /// </summary>
        public void ExecuteShowBindingDetails(object objParam)
        {
            if (this.Composite.Model != null && this.ServicesLocator.HasService<ISelectionService>() && this.ServicesLocator.HasService<IEventAggregator>())
            {
                var aSelectionService = this.ServicesLocator.Resolve<ISelectionService>();
                var aItem = aSelectionService.Selection.FirstOrDefault();
                // The selection is reset unless it holds exactly this composite's model alone.
                // Example: an empty selection, [other], or [model, other] (count 2) is replaced by
                // [model], while [model] is kept as is.
                if (aSelectionService.Selection.Count() > 1 || aItem == null || aItem.GetModel() != this.Composite.Model)
                {
                    this.ServicesLocator.Resolve<ISelectionService>().UnselectAll(false);
                    this.ServicesLocator.Resolve<ISelectionService>().Select(this.Composite.Model, false);
                }

                // Published after the selection is settled, so the owning composite's model is
                // already selected when the message carrying Property goes out.
                this.ServicesLocator.Resolve<IEventAggregator>().Publish<ShowBindingTargetMessage>(new ShowBindingTargetMessage(this.Property));
            }
        }

        /// <summary>
        /// Enabled whenever Property is non-null. It does not check the services or
        /// Composite.Model, so executing can still do nothing.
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
        /// Keeps references balanced: one RemoveReference on the outgoing composite and one
        /// AddReference on the incoming one, both under "CRBCDt_SC". A null side is skipped, so
        /// clearing to null only releases.
        /// </summary>
        protected virtual void HandleSourceCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference("CRBCDt_SC");
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference("CRBCDt_SC");
            }
        }

        /// <summary>
        /// Empty virtual hook for subclasses, called by the setter before the notifications.
        /// </summary>
        protected virtual void HandleSourceCompositeNameChanged(string refOldValue, string refNewValue)
        {

        }

        /// <summary>
        /// Empty virtual hook for subclasses, called by the SourcePropertyName setter before its
        /// notifications.
        /// </summary>
        protected virtual void HandleSourcePropertyNameChanged(string refOldValue, string refNewValue)
        {

        }

        #endregion

        #region Functions Methods

        /// <summary>
        /// Clearing SourceComposite through the setter releases the "CRBCDt_SC" reference and
        /// raises both change events with a null new value. This happens before base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            this.SourceComposite = null;
            base.Dispose();
        }

        #endregion

    }
}
