/*
 * Defines the abstract base for a named presentation model node that owns three observable
 * collections (properties, attachments, composer extensions) and a references aggregator. Each
 * collection setter validates the new value, stores it, calls a Handle hook, notifies the property
 * change and then raises a typed changed event. For properties and attachments, the Handle hooks
 * move the item added and removed handlers from the old collection to the new one. Those item
 * handlers report to the model listener and, for properties, keep referencer bookkeeping. Cloning
 * copies the name and clones each property and attachment, then registers the clone with the model
 * service and the mashup context. The node methods walk ParentNode links and count only
 * VisualModel children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Interfaces;
using SellaNex.Presentation.Model.ModelListeners;
using SellaNex.Presentation.Model.Model.ReferenceContext;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.XmlModel.Interfaces;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Resources;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Presentation.Model.Common
{

    public abstract class CompositeModel :
                                AbstractModel,
                                IPresentationModelNode,
                                INamedModel
    {
        #region "Events"

        /// <summary>
        /// Shared static key for the obsolete-property notification, routed in bubbling mode, so it
        /// travels upward from the model that raises it.
        /// </summary>
        public static IFWTreeEvent ObsoletePropertyRemovedTreeEvent = new IFWTreeEvent("ObsoletePropertyRemoved", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Subscriptions are stored through the tree event mechanism under
        /// ObsoletePropertyRemovedTreeEvent rather than in a delegate field, so add and remove must
        /// use the same key.
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<PropertyModel>> ObsoletePropertyRemoved
        {
            add
            {
                AddTreeEventHandler(CompositeModel.ObsoletePropertyRemovedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(CompositeModel.ObsoletePropertyRemovedTreeEvent, value);
            }
        }

        /// <summary>
        /// Called by OnObsoletePropertyValueNotified only after the property has been taken out of
        /// Properties; this model is the event source and the removed property is the payload.
        /// </summary>
        protected void RaiseObsoletePropertyRemoved(PropertyModel refObsoletePropertyRemoved)
        {
            RaiseEvent(new IFWTreeEventArgs<PropertyModel>(
                CompositeModel.ObsoletePropertyRemovedTreeEvent,
                this,
                refObsoletePropertyRemoved));
        }


        #endregion


        #region Properties

        /// <summary>
        /// Starts as an empty string, but the Name setter can store null, because null skips the
        /// slash cleanup and still differs from the old value.
        /// </summary>
        protected string m_strName = "";

        public string Name
        {
            get
            {
                return m_strName;
            }
            // Pipeline: strip slashes, let the naming service make the name unique, then validate
            // against the old name. Only an accepted name is stored, passed to HandleNameChanged,
            // notified and raised as NameChanged, in that order.
            set
            {
                string strOldValue = m_strName;

                // Clean-up requested name if needed
                string strRequestedFormattedValue = value;

                // Removing "/" and "\" keeps a name from containing the separator that GetFullPath
                // inserts; for example, a requested a/b\c becomes abc.
                if (strRequestedFormattedValue != null)
                {
                    strRequestedFormattedValue = strRequestedFormattedValue.Replace("/", "");
                    strRequestedFormattedValue = strRequestedFormattedValue.Replace("\\", "");
                }

                // Adapt coming value to apply business constaint : unique player name
                if (ServicesLocator != null && ServicesLocator.HasService<IPlayerNamingService>())
                {
                    // The service may change the cleaned name to keep it unique, and its result is
                    // what gets validated and stored. Without a registered service, the cleaned
                    // name is used unchanged.
                    strRequestedFormattedValue = ServicesLocator.Resolve<IPlayerNamingService>().GetUniqueModelName(this, strRequestedFormattedValue);
                }

                // If the change is validated
                if (ValidateNameChange(strOldValue, strRequestedFormattedValue))
                {
                    // Reached only when ValidateNameChange accepts. The base rule is plain
                    // inequality, so assigning the current name again stores nothing and raises
                    // nothing.
                    m_strName = strRequestedFormattedValue;

                    // Do additional stuff if needed
                    HandleNameChanged(strOldValue, m_strName);

                    // Ensure property change is notified
                    NotifyPropertyChanged("Name", strOldValue, strRequestedFormattedValue);

                    // Raise change event
                    RaiseNameChanged(strOldValue, m_strName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;

        protected virtual void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
        }

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<PropertyModel> Properties
        {
            get
            {
                return m_refProperties;
            }
            // Same sequence as Name, without cleanup. Items already inside the new collection
            // never pass through OnPropertiesItemAdded, so this setter adds no referencer for
            // them; only later additions get one.
            set
            {
                IFWObservableCollectionEx<PropertyModel> refOldValue = m_refProperties;

                if (ValidatePropertiesChange(refOldValue, value))
                {
                    m_refProperties = value;

                    // Do additional stuff if needed
                    HandlePropertiesChanged(refOldValue, m_refProperties);

                    // Ensure property change is notified
                    NotifyPropertyChanged("Properties", refOldValue, value);

                    // Raise change event
                    RaisePropertiesChanged(refOldValue, m_refProperties);
                }
            }
        }
        /// <summary>
        /// Assign through Properties rather than this field, otherwise the item handlers stay
        /// attached to the previous collection.
        /// </summary>
        protected IFWObservableCollectionEx<PropertyModel> m_refProperties;



        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<PropertyModel>> PropertiesChanged;

        protected void RaisePropertiesChanged(IFWObservableCollectionEx<PropertyModel> refOldValue, IFWObservableCollectionEx<PropertyModel> refNewValue)
        {
            if (PropertiesChanged != null)
                PropertiesChanged(this,
                                  new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<PropertyModel>>(refOldValue, refNewValue));
        }


        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<AttachmentModel> Attachments
        {
            get
            {
                return m_refAttachments;
            }
            // Same validate, store, rewire, notify and raise sequence as Properties, applied to
            // attachments.
            set
            {
                IFWObservableCollectionEx<AttachmentModel> refOldValue = m_refAttachments;

                if (ValidateAttachmentsChange(refOldValue, value))
                {
                    m_refAttachments = value;

                    // Do additional stuff if needed
                    HandleAttachmentsChanged(refOldValue, m_refAttachments);

                    // Ensure property change is notified
                    NotifyPropertyChanged("Attachments", refOldValue, value);

                    // Raise change event
                    RaiseAttachmentsChanged(refOldValue, m_refAttachments);
                }
            }
        }

        protected IFWObservableCollectionEx<AttachmentModel> m_refAttachments;

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<AttachmentModel>> AttachmentsChanged;

        protected void RaiseAttachmentsChanged(IFWObservableCollectionEx<AttachmentModel> refOldValue, IFWObservableCollectionEx<AttachmentModel> refNewValue)
        {
            if (AttachmentsChanged != null)
                AttachmentsChanged(this,
                                  new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<AttachmentModel>>(refOldValue, refNewValue));
        }

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ComposerExtensionModel> ComposerExtensions
        {
            get
            {
                return m_refComposerExtensions;
            }
            // The base HandleComposerExtensionsChanged is empty, so this class itself attaches no
            // item handlers to the new collection. The notification carries only the property
            // name, not the old and new values.
            set
            {
                IFWObservableCollectionEx<ComposerExtensionModel> refOldValue = m_refComposerExtensions;

                if (ValidateComposerExtensionsChange(refOldValue, value))
                {
                    m_refComposerExtensions = value;

                    // Do additional stuff if needed
                    HandleComposerExtensionsChanged(refOldValue, m_refComposerExtensions);

                    // Ensure property change is notified
                    NotifyPropertyChanged("ComposerExtensions");

                    // Raise change event
                    RaiseComposerExtensionsChanged(refOldValue, m_refComposerExtensions);
                }
            }
        }

        protected IFWObservableCollectionEx<ComposerExtensionModel> m_refComposerExtensions;

        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ComposerExtensionModel>> ComposerExtensionsChanged;

        protected void RaiseComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue)
        {
            if (ComposerExtensionsChanged != null)
                ComposerExtensionsChanged(this,
                                          new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ComposerExtensionModel>>(refOldValue, refNewValue));
        }


        // Calcul des référence d'un model
        public ReferencesAggregator ReferencesAggregator
        {
            get
            {
                return m_refReferencesAggregator;
            }
            // This setter has no Validate or Handle hooks: reference inequality is checked inline,
            // and the notification carries only the name.
            set
            {
                ReferencesAggregator refOldValue = m_refReferencesAggregator;
                if (refOldValue != value)
                {
                    m_refReferencesAggregator = value;

                    // Ensure property change is notified
                    NotifyPropertyChanged("ReferencesAggregator");

                    // Raise change event
                    RaiseReferencesAggregatorChanged(refOldValue, m_refReferencesAggregator);
                }
            }
        }
        protected ReferencesAggregator m_refReferencesAggregator;

        public event IFWPropertyChangedEventHandler<ReferencesAggregator> ReferencesAggregatorChanged;

        protected void RaiseReferencesAggregatorChanged(ReferencesAggregator refOldValue, ReferencesAggregator refNewValue)
        {
            if (ReferencesAggregatorChanged != null)
                ReferencesAggregatorChanged(this, new IFWPropertyChangedEventArgs<ReferencesAggregator>(refOldValue, refNewValue));
        }


        /// <summary>
        /// Kept in sync by the parent's OnChildAdded and OnChildRemoved; GetFullPath and
        /// GetRootNode walk this link upward.
        /// </summary>
        public IPresentationModelNode ParentNode { get; set; }


        #endregion


        #region Construction

        /// <summary>
        /// The collections are assigned through their setters so that each null-to-new change
        /// passes validation and runs the Handle hooks that attach the item handlers. A tree
        /// handler is also registered here to react to obsolete property values reported from
        /// below.
        /// </summary>
        public CompositeModel()
            : base()
        {
            // Init properties
            Properties = new IFWObservableCollectionEx<PropertyModel>();
            Attachments = new IFWObservableCollectionEx<AttachmentModel>();
            ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();
            ReferencesAggregator = new ReferencesAggregator(this);

            // For Model Service update
            AddTreeEventHandler(PropertyValueModel.ObsoleteValueNotifiedTreeEvent, new IFWTreeEventHandler<IFWTreeEventArgs<PropertyValueModel>>(OnObsoletePropertyValueNotified));
        }

        /// <summary>
        /// When the event source is a PropertyModel, this clears its value and removes it from
        /// Properties. That removal runs OnPropertiesItemRemoved, which notifies the listener,
        /// drops the referencer and requests unloading. It then raises ObsoletePropertyRemoved. In
        /// every case propagation of the original event stops at this model.
        /// </summary>
        public void OnObsoletePropertyValueNotified(IFWTreeViewModel source, IFWTreeEventArgs<PropertyValueModel> e)
        {
            if (e.Source is PropertyModel)
            {
                PropertyModel pproperty = e.Source as PropertyModel;
                pproperty.Value = null;
                Properties.Remove(pproperty);

                RaiseObsoletePropertyRemoved(pproperty);
            }
            e.IsPropagating = false;
        }

        #endregion


        #region Events Handlers

        /// <summary>
        /// Order: collection-change notification first, then the listener, then this model is
        /// dropped as a referencer and unloading is requested through ServicesLocator. Items that
        /// are not PropertyModel get only the collection notification.
        /// </summary>
        protected void OnPropertiesItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Notify collection change
            NotifyItemRemovedFromCollection("Properties", e.Item, e.Position);

            // Retrieve property
            PropertyModel refProperty = e.Item as PropertyModel;

            if (refProperty != null)
            {
                // Notify
                if (ModelListener != null)
                {
                    (ModelListener as ICompositeModelListener).NotifyPropertyRemoved(refProperty);
                }

                // Desauthorize unloading of property model
                refProperty.RemoveReferencer(this);

                // Request unloading of property model
                refProperty.RequestUnreferenceModel(ServicesLocator);
            }
        }

        /// <summary>
        /// Mirror of removal, except that AddReferencer runs before the listener is told, so the
        /// property is already held while the listener handles it; e.Position is forwarded as the
        /// insertion index.
        /// </summary>
        protected void OnPropertiesItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Notify collection change
            NotifyItemAddedInCollection("Properties", e.Item, e.Position);

            // Retrieve property
            PropertyModel refProperty = e.Item as PropertyModel;

            if (refProperty != null)
            {
                // Ensure property will not be unloaded now
                refProperty.AddReferencer(this);

                // Notify
                if (ModelListener != null)
                {
                    (ModelListener as ICompositeModelListener).NotifyPropertyAdded(e.Position, refProperty);
                }
            }
        }


        /// <summary>
        /// Unlike the added case, the listener hears about the removal before the collection
        /// notification. Attachments get no referencer bookkeeping, and an item that is not an
        /// AttachmentModel reaches the listener as null.
        /// </summary>
        protected void OnAttachmentsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Notify
            if (ModelListener != null)
            {
                (ModelListener as ICompositeModelListener).NotifyAttachmentRemoved(e.Item as AttachmentModel);
            }

            // Notify collection change
            NotifyItemRemovedFromCollection("Attachments", e.Item, e.Position);
        }

        protected void OnAttachmentsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Notify collection change
            NotifyItemAddedInCollection("Attachments", e.Item, e.Position);

            // Notify
            if (ModelListener != null)
            {
                (ModelListener as ICompositeModelListener).NotifyAttachmentAdded(e.Position, e.Item as AttachmentModel);
            }
        }

        /// <summary>
        /// Composer extension changes only produce collection notifications; no listener call is
        /// made.
        /// </summary>
        protected void OnComposerExtensionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Notify collection change
            NotifyItemRemovedFromCollection("ComposerExtensions", e.Item, e.Position);
        }

        protected void OnComposerExtensionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            // Notify collection change
            NotifyItemAddedInCollection("ComposerExtensions", e.Item, e.Position);
        }

        #endregion


        #region Interactions

        /// <summary>
        /// Base rule: accept any name that differs by string equality from the current one, so null
        /// and "" count as different. Subclasses may override to reject changes.
        /// </summary>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Reference inequality: setting the same collection instance again is rejected, so the
        /// Handle hook never subscribes the handlers twice.
        /// </summary>
        protected virtual bool ValidatePropertiesChange(IFWObservableCollectionEx<PropertyModel> refOldValue, IFWObservableCollectionEx<PropertyModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Runs after the field is stored but before NotifyPropertyChanged and NameChanged, so the
        /// model listener hears of the rename first.
        /// </summary>
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
            if (ModelListener != null)
            {
                (ModelListener as ICompositeModelListener).NotifyNameChanged(refOldValue, refNewValue);
            }
        }

        protected virtual bool ValidateAttachmentsChange(IFWObservableCollectionEx<AttachmentModel> refOldValue, IFWObservableCollectionEx<AttachmentModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual bool ValidateComposerExtensionsChange(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Detaching from the old collection means edits made to it after the swap no longer reach
        /// this model. A null value on either side is skipped, as happens in the constructor, where
        /// the old value is null.
        /// </summary>
        protected virtual void HandlePropertiesChanged(IFWObservableCollectionEx<PropertyModel> refOldValue, IFWObservableCollectionEx<PropertyModel> refNewValue)
        {
            // Release old value
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnPropertiesItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnPropertiesItemAdded;
            }

            // Init new value
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnPropertiesItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnPropertiesItemAdded;
            }
        }

        /// <summary>
        /// Same detach-then-attach rewiring as HandlePropertiesChanged, for the attachment
        /// handlers.
        /// </summary>
        protected virtual void HandleAttachmentsChanged(IFWObservableCollectionEx<AttachmentModel> refOldValue, IFWObservableCollectionEx<AttachmentModel> refNewValue)
        {
            // Release old value
            if (refOldValue != null)
            {
                refOldValue.ItemRemovedWithExtendedInfos -= OnAttachmentsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnAttachmentsItemAdded;
            }

            // Init new value
            if (refNewValue != null)
            {
                refNewValue.ItemRemovedWithExtendedInfos += OnAttachmentsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnAttachmentsItemAdded;
            }
        }

        /// <summary>
        /// Empty hook that subclasses can override, for example to attach the composer extension
        /// item handlers.
        /// </summary>
        protected virtual void HandleComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue)
        {
        }

        /// <summary>
        /// The name goes through the Name setter, so cleanup and unique naming run and the copy may
        /// end up named differently from the source. Properties and attachments are replaced by new
        /// collections, and clones are added one at a time, so OnPropertiesItemAdded registers this
        /// model as referencer of each cloned property. A null source collection yields an empty
        /// one. Composer extensions and the references aggregator are not copied here.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator = null)
        {
            // Call base method
            base.FillPropertiesFrom(refObj, refServicesLocator);

            // Special case fill-in
            if (refObj is CompositeModel)
            {
                CompositeModel refCast = refObj as CompositeModel;

                Name = refCast.Name;

                Properties = new IFWObservableCollectionEx<PropertyModel>();

                if (refCast.Properties != null)
                {
                    foreach (PropertyModel refProperty in refCast.Properties)
                    {
                        Properties.Add(refProperty.Clone(refServicesLocator) as PropertyModel);
                    }
                }

                Attachments = new IFWObservableCollectionEx<AttachmentModel>();

                if (refCast.Attachments != null)
                {
                    foreach (AttachmentModel demoAttachment in refCast.Attachments)
                    {
                        Attachments.Add(demoAttachment.Clone(refServicesLocator) as AttachmentModel);
                    }
                }
            }
        }

        // Register the clone with the model service and the mashup context
        public override object Clone(IIFWServicesLocator refServicesLocator = null)
        {
            // The base result is cast to CompositeModel and registered as a clone of this model,
            // using the clone's own services locator when it offers IPresentationModelService.
            CompositeModel refRes = base.Clone(refServicesLocator) as CompositeModel;

            if (refRes.ServicesLocator != null && refRes.ServicesLocator.HasService<IPresentationModelService>() == true)
            {
                refRes.ServicesLocator.Resolve<IPresentationModelService>().RegisterClonedModel(this, refRes);
            }

            // The clone is also recorded in the active mashup context, if one exists.
            if (MashupBuilder.Context != null)
            {
                MashupBuilder.Context.RegisterMashupCloneForModel(this, refRes);
            }

            return refRes;
        }
        #endregion


        #region Tree Management

        /// <summary>
        /// Children implementing IPresentationModelNode get this model as ParentNode; other
        /// children are left untouched.
        /// </summary>
        protected override void OnChildAdded(object sender, IFWTreeViewModel e)
        {
            base.OnChildAdded(sender, e);
            IPresentationModelNode refAbsraction = e as IPresentationModelNode;
            if (refAbsraction != null)
                refAbsraction.ParentNode = this;
        }

        /// <summary>
        /// Clears ParentNode on removal, so GetFullPath and GetRootNode of a detached child stop at
        /// that child.
        /// </summary>
        protected override void OnChildRemoved(object sender, IFWTreeViewModel e)
        {
            base.OnChildRemoved(sender, e);
            IPresentationModelNode refAbsraction = e as IPresentationModelNode;
            if (refAbsraction != null)
                refAbsraction.ParentNode = null;
        }

        #endregion


        #region Mashup

        /// <summary>
        /// Properties are snapshotted into a list because the loop removes items; removing from the
        /// live collection while enumerating it would break the enumeration. The loop drops
        /// properties whose value is a ResourcePropertyValueModel with a resource of type
        /// "generated", compared case-insensitively via ToLower. Each removal runs
        /// OnPropertiesItemRemoved before the base processing continues.
        /// </summary>
        internal override void FinalizeMashupBuilderProcessing(MashupBuilderProcessingContext refContext)
        {
            // Deleting generated resources in Mashup to avoid extra conflict management
            List<PropertyModel> lstProperties = Properties.ToList();

            foreach (PropertyModel refProperty in lstProperties)
            {
                if (refProperty.Value != null && refProperty.Value is ResourcePropertyValueModel)
                {
                    ResourceModel refResource = ((ResourcePropertyValueModel)refProperty.Value).Resource;
                    if (refResource != null && refResource.Type.ToLower() == "generated")
                    {
                        Properties.Remove(refProperty);
                    }
                }
            }

            base.FinalizeMashupBuilderProcessing(refContext);
        }
        #endregion


        #region Model Reference

        /// <summary>
        /// When the unreferenced model is a PropertyModel still listed in Properties, it is also
        /// removed, and that removal runs the usual OnPropertiesItemRemoved bookkeeping.
        /// </summary>
        protected override void UnreferenceModel(AbstractModel refModel)
        {
            // Call base method
            base.UnreferenceModel(refModel);

            // Handle composite properties
            if (refModel is PropertyModel)
            {
                PropertyModel refProperty = refModel as PropertyModel;

                // Remove entry in the properties collection
                if (Properties != null && Properties.Contains(refProperty))
                {
                    Properties.Remove(refProperty);
                }
            }
        }
        #endregion


        #region IPresentationModerNode Implements

        /// <summary>
        /// Only VisualModel children are counted, so this count matches the index range of
        /// GetChild(int). A null Children gives 0.
        /// </summary>
        public virtual int GetChildrenCount()
        {
            if (Children == null)
                return 0;
            return Children.Where(child => child is VisualModel).Count();
        }

        /// <summary>
        /// The index counts only VisualModel children. For example, with children [visual A,
        /// non-visual X, visual B], index 1 returns B. An out-of-range or negative index returns
        /// null.
        /// </summary>
        public virtual IPresentationModelNode GetChild(int nIndex)
        {
            if (Children == null)
                return null;
            return Children.Where(child => child is VisualModel).ElementAtOrDefault(nIndex) as IPresentationModelNode;
        }

        /// <summary>
        /// Returns the first VisualModel child whose Name matches exactly (case-sensitive), or null
        /// if none matches.
        /// </summary>
        public virtual IPresentationModelNode GetChild(string strName)
        {
            if (Children == null)
                return null;

            return Children.Where(child => child is VisualModel && ((VisualModel)child).Name == strName).FirstOrDefault() as IPresentationModelNode;
        }

        /// <summary>
        /// Prepends each ancestor name with "/". For example, C under B under root A gives A/B/C.
        /// Names set through this class's Name setter contain no slash, so every "/" comes from
        /// this join.
        /// </summary>
        public virtual string GetFullPath()
        {
            string sRes = Name;
            for (IPresentationModelNode parent = ParentNode; parent != null; parent = parent.ParentNode)
                sRes = parent.Name + "/" + sRes;

            return sRes;
        }

        /// <summary>
        /// Follows ParentNode until it is null and returns the last node reached; a model without a
        /// parent returns itself.
        /// </summary>
        public virtual IPresentationModelNode GetRootNode()
        {
            IPresentationModelNode nodeParent = ParentNode;
            IPresentationModelNode nodeCurrent = this;
            while (nodeParent != null)
            {
                nodeCurrent = nodeParent;
                nodeParent = nodeParent.ParentNode;
            }
            return nodeCurrent;
        }
        #endregion
    }
}
