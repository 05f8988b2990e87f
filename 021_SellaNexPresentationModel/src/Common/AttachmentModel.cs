/*
 * Abstract base for named models that also carry a collection of composer extension models. Both
 * properties use the same setter sequence: a virtual validate step, which by default rejects a
 * value equal to the current one, then a virtual handle hook for subclasses, then a
 * property-change notification, and last a typed changed event carrying the old and new values.
 * When the services locator has a naming service, the requested name is passed through it before
 * validation, so the stored name can differ from the value assigned. Copying from another instance
 * rebuilds the extension collection from clones, and cloning registers the source and clone pair
 * with a presentation model service when one is available.
 */
using System;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Services;

namespace SellaNex.Presentation.Model.Common
{
    public abstract class AttachmentModel : AbstractModel, INamedModel
    {
        protected string m_strName;
        public string Name
        {
            get { return m_strName; }
            set
            {
                string refOldValue = m_strName;
                string refRequestedValue = value;
                // The naming service receives this model and the requested text and may return a
                // different name, so validation compares against the adjusted value. If it returns
                // the current name, nothing is stored and no notification or event fires.
                if (ServicesLocator != null && ServicesLocator.HasService<IPlayerNamingService>())
                {
                    refRequestedValue = ServicesLocator.Resolve<IPlayerNamingService>().GetUniqueModelName(this, value);
                }
                // With the default check, assigning the same text again does nothing, because
                // string != compares by value.
                if (ValidateNameChange(refOldValue, refRequestedValue))
                {
                    m_strName = refRequestedValue;
                    HandleNameChanged(refOldValue, m_strName); // Must be called before any notification/event raising
                    NotifyPropertyChanged("Name", refOldValue, refRequestedValue);
                    RaiseNameChanged(refOldValue, m_strName);
                }
            }
        }

        /// <summary>
        /// Private backing delegate. The public accessors below add and remove subscribers on it,
        /// and RaiseNameChanged invokes it only when it is non-null.
        /// </summary>
        event IFWPropertyChangedEventHandler<string> NameChangedEvent;
        public event IFWPropertyChangedEventHandler<string> NameChanged
        {
            add { NameChangedEvent += value; }
            remove { NameChangedEvent -= value; }
        }

        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChangedEvent != null)
            {
                NameChangedEvent(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected IFWObservableCollectionEx<ComposerExtensionModel> m_refComposerExtensions;
        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ComposerExtensionModel> ComposerExtensions
        {
            get { return m_refComposerExtensions; }
            set
            {
                IFWObservableCollectionEx<ComposerExtensionModel> refOldValue = m_refComposerExtensions;
                if (ValidateComposerExtensionsChange(refOldValue, value))
                {
                    m_refComposerExtensions = value;
                    HandleComposerExtensionsChanged(refOldValue, m_refComposerExtensions); // Must be called before any notification/event raising
                    NotifyPropertyChanged("ComposerExtensions");
                    RaiseComposerExtensionsChanged(refOldValue, m_refComposerExtensions);
                }
            }
        }

        event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ComposerExtensionModel>> ComposerExtensionsChangedEvent;
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ComposerExtensionModel>> ComposerExtensionsChanged
        {
            add { ComposerExtensionsChangedEvent += value; }
            remove { ComposerExtensionsChangedEvent -= value; }
        }

        protected void RaiseComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue)
        {
            if (ComposerExtensionsChangedEvent != null)
            {
                ComposerExtensionsChangedEvent(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ComposerExtensionModel>>(refOldValue, refNewValue));
            }
        }

        public AttachmentModel()
            : base()
        {
            // Assigning through the property instead of the field runs the full setter sequence.
            // The field is still null here, so the default inequality check passes for the new
            // collection.
            ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();
        }

        /// <summary>
        /// Override to add naming rules. Returning false leaves the name unchanged and suppresses
        /// both the notification and the NameChanged event.
        /// </summary>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual bool ValidateComposerExtensionsChange(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue) { }

        protected virtual void HandleComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue) { }

        /// <summary>
        /// Forwards an item removal, with the item's position, to the base notification under the
        /// property name ComposerExtensions. It takes effect only once attached to a collection's
        /// ItemRemovedWithExtendedInfos event.
        /// </summary>
        protected void OnComposerExtensionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            base.NotifyItemRemovedFromCollection("ComposerExtensions", e.Item, e.Position);
        }

        protected void OnComposerExtensionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            base.NotifyItemAddedInCollection("ComposerExtensions", e.Item, e.Position);
        }

        protected override void FillPropertiesFrom(Object refObj, SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);
            if (refObj is AttachmentModel)
            {
                AttachmentModel args = refObj as AttachmentModel;
                // The copied name goes through the setter, so the naming service may alter it to
                // keep it unique.
                Name = args.Name;


                // A fresh collection is built instead of sharing the source's, and each extension
                // is cloned with the given locator. A source with a null collection yields an
                // empty collection rather than null.
                ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();
                if (args.ComposerExtensions != null)
                {
                    foreach (ComposerExtensionModel extension in args.ComposerExtensions)
                    {
                        ComposerExtensions.Add(extension.Clone(refServicesLocator) as ComposerExtensionModel);
                    }
                }



            }
        }

        public override object Clone(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator = null)
        {
            AttachmentModel refClonedModel = base.Clone(refServicesLocator) as AttachmentModel;
            // The source and its clone are registered only when the clone's own locator offers the
            // presentation model service; otherwise the clone is returned unregistered.
            if (refClonedModel.ServicesLocator != null && refClonedModel.ServicesLocator.HasService<IPresentationModelService>())
            {
                refClonedModel.ServicesLocator.Resolve<IPresentationModelService>().RegisterClonedModel(this, refClonedModel);
            }
            return refClonedModel;
        }
    }
}
