#region USINGS

using System;

using System.Collections.Generic;

using SellaNex.MVVM.ViewModel;

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;

using SellaNex.SystemCore;

using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Visuals;

using SellaNex.Presentation.XmlModel.Interfaces;



#endregion

namespace SellaNex.Presentation.Model.Sequences
{
    //! Sequence model, containing spaces and sequences
    /*! 
     * Sequence model, containing spaces and sequences
     */
    public class SequenceModel : SequenceItemModel, INamedModel
    {
        #region ATTRIBUTES

        /// <summary>
        /// The naming service, when present, may replace this requested name, so the stored name
        /// can differ from what was assigned.
        /// </summary>
        protected string m_refName;

        protected IFWObservableCollectionEx<SequenceItemModel> m_lstItems = new IFWObservableCollectionEx<SequenceItemModel>();

        protected IFWObservableCollectionEx<ComposerExtensionModel> m_lstComposerExtensions;

        #endregion

        #region ACCESSORS

        public String Name
        {
            get
            {
                return m_refName;
            }

            set
            {
                String refOldValue = m_refName;

                String refNewValue = value;

                // The naming service is only used when a services locator is set and provides it;
                // otherwise the requested name is used as given.
                if (ServicesLocator != null && ServicesLocator.HasService<Presentation.Model.Services.IPlayerNamingService>())
                {
                    refNewValue = ServicesLocator.Resolve<Presentation.Model.Services.IPlayerNamingService>().GetUniqueModelName(this, value);
                }

                // The check uses the adjusted name, so an assignment whose adjusted name equals
                // the current one changes nothing and raises no events.
                if (ValidateNameChange(refOldValue, refNewValue))
                {
                    m_refName = refNewValue;

                    // Order matters: the subclass hook runs first, then property-change listeners,
                    // then NameChanged subscribers, all seeing the stored value.
                    HandleNameChanged(refOldValue, m_refName);

                    NotifyPropertyChanged("Name", refOldValue, refNewValue);

                    RaiseNameChanged(refOldValue, m_refName);
                }
            }
        }

        //! Notifies the name changed (Only call this method if the name has really changed)
        /*! 
            \param refOldValue old value BEFORE being changed
            \param refNewValue new value AFTER being changed
        */
        public event IFWPropertyChangedEventHandler<String> NameChanged;
        protected void RaiseNameChanged(String refOldValue, String refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<SequenceItemModel> Items
        {
            get
            {
                return m_lstItems;
            }

            set
            {
                IFWObservableCollectionEx<SequenceItemModel> refOldValue = m_lstItems;

                // The comparison is by reference, so assigning the list already held does nothing
                // and leaves its handlers in place.
                if (ValidateItemsChange(refOldValue, value))
                {
                    m_lstItems = value;

                    // The handlers move from the old list to the new one before listeners are
                    // told, so any later add or remove on the new list reaches the tree.
                    HandleItemsChanged(refOldValue, m_lstItems);

                    NotifyPropertyChanged("Items", refOldValue, value);

                    RaiseItemsChanged(refOldValue, m_lstItems);
                }
            }
        }

        //! Notifies the items changed (Only call this method if the items has really changed)
        /*! 
            \param refOldValue old value BEFORE being changed
            \param refNewValue new value AFTER being changed
        */
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<SequenceItemModel>> ItemsChanged;
        protected void RaiseItemsChanged(IFWObservableCollectionEx<SequenceItemModel> refOldValue, IFWObservableCollectionEx<SequenceItemModel> refNewValue)
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<SequenceItemModel>>(refOldValue, refNewValue));
            }
        }

        [IFWRegisterChildrenCollection]
        public IFWObservableCollectionEx<ComposerExtensionModel> ComposerExtensions
        {
            get
            {
                return m_lstComposerExtensions;
            }

            set
            {
                IFWObservableCollectionEx<ComposerExtensionModel> refOldValue = m_lstComposerExtensions;

                if (ValidateComposerExtensionsChange(refOldValue, value))
                {
                    m_lstComposerExtensions = value;

                    HandleComposerExtensionsChanged(refOldValue, m_lstComposerExtensions);

                    NotifyPropertyChanged("ComposerExtensions", refOldValue, value);

                    RaiseComposerExtensionsChanged(refOldValue, m_lstComposerExtensions);
                }
            }
        }

        //! Notifies the composer extensions changed (Only call this method if the composer extensions has really changed)
        /*! 
            \param refOldValue old value BEFORE being changed
            \param refNewValue new value AFTER being changed
        */
        public event IFWPropertyChangedEventHandler<IFWObservableCollectionEx<ComposerExtensionModel>> ComposerExtensionsChanged;
        protected void RaiseComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue)
        {
            if (ComposerExtensionsChanged != null)
            {
                ComposerExtensionsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollectionEx<ComposerExtensionModel>>(refOldValue, refNewValue));
            }
        }
        #endregion


        #region CONSTRUCTORS

        public SequenceModel()
        {
            // Going through the setter rather than the field initializer is what subscribes the
            // add/remove handlers; the list made by the initializer has none and is replaced here.
            this.Items = new IFWObservableCollectionEx<SequenceItemModel>();
            // The extension field starts out null, so the setter sees a null old value and only
            // subscribes to the new list.
            this.ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();

            // Nested items raise this tree event to ask their containing sequence to drop them.
            this.AddTreeEventHandler(SequenceItemModel.ObsoleteSequenceItemNotifiedTreeEvent,
                new IFWTreeEventHandler<IFWTreeEventArgs<SequenceItemModel>>(this.OnObsoleteSequenceItemNotified));
        }

        #endregion

        #region HANDLERS

        //! Called when an obsolete SequenceItemModel is notified
        /*! 
         * Called when an obsolete SequenceItemModel is notified
           \param source the source tree view model
           \param e the IFWTreeEventArgs
        */
        public void OnObsoleteSequenceItemNotified(IFWTreeViewModel source, IFWTreeEventArgs<SequenceItemModel> e)
        {
            (this.Items as ICollection<SequenceItemModel>).Remove(e.Param);
            // The containing sequence has handled the removal, so the event is not passed further
            // up to outer sequences.
            e.IsPropagating = false;
        }

        #endregion

        #region HANDLE SPECIFIC EVENTS

        //! Called when an item has been removed from the sequence
        /*! 
            \param sender sender of the event
            \param e Event args
        */
        protected void OnItemsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            // Forwards the position so the view tree can remove the matching child node at the
            // same place.
            NotifyItemRemovedFromCollection("Items", e.Item, e.Position);
        }

        //! Called when an item has been added to the sequence
        /*! 
            \param sender sender of the event
            \param e Event args
        */
        protected void OnItemsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("Items", e.Item, e.Position);
        }

        //! Called when an item has been removed from the list of composer extensions
        /*! 
            \param sender sender of the event
            \param e Event args
        */
        protected void OnComposerExtensionsItemRemoved(object sender, IFWItemRemovedWithExtendedInfosEventArgs e)
        {
            NotifyItemRemovedFromCollection("ComposerExtensions", e.Item, e.Position);
        }

        //! Called when an item has been added to the list of composer extensions
        /*! 
            \param sender sender of the event
            \param e Event args
        */
        protected void OnComposerExtensionsItemAdded(object sender, IFWItemAddedWithExtendedInfosEventArgs e)
        {
            NotifyItemAddedInCollection("ComposerExtensions", e.Item, e.Position);
        }
        #endregion


        #region METHODS

        /// <summary>
        /// Index counts spaces depth first across nested sequences, ignoring other item kinds.
        /// Example: items [space A, sequence (B, C), space D]; index 2 gives C, because the nested
        /// sequence covers positions 1 to 2 and is called with 2 - 1 = 1. An index past the last
        /// space, or a negative one, gives null.
        /// </summary>
        public SpaceModel GetSpaceAtIndex(int index)
        {
            int iSpaceCount = 0;

            // A null item list counts as holding no spaces.
            if (Items != null)
            {
                foreach (SequenceItemModel sequenceItemModel in Items)
                {
                    if (sequenceItemModel is SequenceModel)
                    {
                        SequenceModel sequence = sequenceItemModel as SequenceModel;

                        // Get all spaces count in the sequence
                        int iLocalSpaceCount = sequence.GetSpacesCount();

                        // Check if our index is in the sequence
                        if (iSpaceCount + iLocalSpaceCount > index)
                        {
                            // Get the space in this sequence
                            return sequence.GetSpaceAtIndex(index - iSpaceCount);
                        }

                        // Else, add local space count to global count
                        iSpaceCount += iLocalSpaceCount;
                    }

                    else if (sequenceItemModel is SpaceSequenceItemModel)
                    {
                        if (iSpaceCount == index)
                        {
                            return (sequenceItemModel as SpaceSequenceItemModel).GetSpace();
                        }

                        iSpaceCount++;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Counts spaces at every nesting depth; nested sequences holding no spaces add 0.
        /// </summary>
        public int GetSpacesCount()
        {
            int iSpacesCount = 0;

            if (Items != null)
            {
                foreach (SequenceItemModel seqItem in Items)
                {
                    if (seqItem is SequenceModel)
                    {
                        iSpacesCount += (seqItem as SequenceModel).GetSpacesCount();
                    }
                    else if (seqItem is SpaceSequenceItemModel)
                    {
                        iSpacesCount++;
                    }
                }
            }

            return iSpacesCount;
        }

        /// <summary>
        /// Returns true when the space is found anywhere in this tree. The previous name is null
        /// when the space is the first one, so the caller must check it as well as the result.
        /// </summary>
        public virtual bool GetPreviousSpaceName(String strSpaceName, out string strPreviousSpaceName)
        {
            strPreviousSpaceName = null;

            if (string.IsNullOrEmpty(strSpaceName))
            {
                return false;
            }

            // Initialize last space name with null
            String refLastSpaceName = null;

            // Items must not be null here, unlike in the counting methods above.
            foreach (SequenceItemModel seqItem in Items)
            {
                if (seqItem is SequenceModel)
                {
                    SequenceModel sequence = seqItem as SequenceModel;

                    // Find space
                    if (sequence.GetPreviousSpaceName(strSpaceName, out strPreviousSpaceName))
                    {
                        // The space was first inside the nested sequence, so its predecessor is
                        // the last space seen before that sequence at this level, which may still
                        // be null.
                        if (string.IsNullOrEmpty(strPreviousSpaceName))
                        {
                            strPreviousSpaceName = refLastSpaceName;
                        }

                        return true;
                    }

                    // Update last space name with last visible space in sequence
                    SpaceModel refSpaceModel = sequence.GetSpaceAtIndex(sequence.GetSpacesCount() - 1);
                    // A nested sequence holding no spaces leaves the last seen name unchanged.
                    if (refSpaceModel != null)
                    {
                        refLastSpaceName = refSpaceModel.Name;
                    }
                }
                else if (seqItem is SpaceSequenceItemModel)
                {
                    SpaceSequenceItemModel spaceSequenceItemModel = seqItem as SpaceSequenceItemModel;

                    // Names are compared exactly, and the first space with a matching name wins.
                    if (spaceSequenceItemModel.GetSpace().Name == strSpaceName)
                    {
                        strPreviousSpaceName = refLastSpaceName;
                        return true;
                    }

                    // Update last space name with current space name
                    refLastSpaceName = spaceSequenceItemModel.GetSpace().Name;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when the space is found. The next name is null when the space is the last
        /// one in this tree, which tells the calling sequence to keep looking in the items after
        /// this one.
        /// </summary>
        public virtual bool GetNextSpaceName(String strSpaceName, out string strNextSpaceName)
        {
            strNextSpaceName = null;

            if (string.IsNullOrEmpty(strSpaceName))
            {
                return false;
            }

            // Initialize last space name with null
            String refLastSpaceName = null;

            foreach (SequenceItemModel seqItem in Items)
            {
                if (seqItem is SequenceModel)
                {
                    SequenceModel sequence = seqItem as SequenceModel;

                    // We have to find next space in a next sequence
                    if (refLastSpaceName == strSpaceName)
                    {
                        SpaceModel refSpaceModel = sequence.GetSpaceAtIndex(0);

                        if (refSpaceModel == null)
                        {
                            // An empty nested sequence cannot supply the next space, so the search
                            // moves on to the following item.
                            continue;
                        }

                        strNextSpaceName = refSpaceModel.Name;
                        return true;
                    }

                    if (sequence.GetNextSpaceName(strSpaceName, out strNextSpaceName))
                    {
                        // Bug in GetNextSpaceName methods,
                        // It may find a space with the space name
                        // If we have to return this found space (in this case, it's the last visible space in the sequence analyzed)
                        if (string.IsNullOrEmpty(strNextSpaceName))
                        {
                            // Marking the searched name as last seen makes the following item at
                            // this level supply the next space.
                            refLastSpaceName = strSpaceName;
                            continue;
                        }

                        return true;
                    }
                }

                else if (seqItem is SpaceSequenceItemModel)
                {
                    SpaceSequenceItemModel spaceSequenceItemModel = seqItem as SpaceSequenceItemModel;

                    // We have found the next space, immediately return it!
                    if (refLastSpaceName == strSpaceName)
                    {
                        strNextSpaceName = spaceSequenceItemModel.GetSpace().Name;
                        return true;
                    }

                    // Update last space name with the space name
                    refLastSpaceName = spaceSequenceItemModel.GetSpace().Name;
                }
            }

            // Found only if the last space is the space name (no next space name is given then)
            return refLastSpaceName == strSpaceName;
        }

        /// <summary>
        /// Matches by reference, depth first, and returns the first item that holds this exact
        /// space instance, or null when there is none.
        /// </summary>
        public SpaceSequenceItemModel GetSpaceSequenceItemFromSpaceModel(SpaceModel refSpaceModel)
        {
            foreach (SequenceItemModel seqItem in Items)
            {
                if (seqItem is SequenceModel)
                {
                    SpaceSequenceItemModel refSSQ = (seqItem as SequenceModel).GetSpaceSequenceItemFromSpaceModel(refSpaceModel);

                    if (refSSQ == null)
                        continue;

                    return refSSQ;
                }

                else if (seqItem is SpaceSequenceItemModel)
                {
                    if ((seqItem as SpaceSequenceItemModel).GetSpace() == refSpaceModel)
                        return (seqItem as SpaceSequenceItemModel);
                }
            }

            return null;
        }


        #endregion


        #region VALIDATION METHODS

        protected virtual bool ValidateNameChange(String refOldValue, String refRequestedValue)
        {
            // Plain string equality: setting the same name again raises no events.
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateItemsChange(IFWObservableCollectionEx<SequenceItemModel> refOldValue, IFWObservableCollectionEx<SequenceItemModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual bool ValidateComposerExtensionsChange(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }


        #endregion


        #region HANDLING METHODS

        protected virtual void HandleNameChanged(String refOldValue, String refNewValue)
        {
        }

        protected virtual void HandleItemsChanged(IFWObservableCollectionEx<SequenceItemModel> refOldValue, IFWObservableCollectionEx<SequenceItemModel> refNewValue)
        {
            // Unsubscribing the old list first means changes made to it later no longer reach the
            // tree.
            if (refOldValue != null)
            {
                // unregister add/remove events
                refOldValue.ItemRemovedWithExtendedInfos -= OnItemsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnItemsItemAdded;
            }

            if (refNewValue != null)
            {
                // register add/remove events
                refNewValue.ItemRemovedWithExtendedInfos += OnItemsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnItemsItemAdded;
            }
        }

        protected virtual void HandleComposerExtensionsChanged(IFWObservableCollectionEx<ComposerExtensionModel> refOldValue, IFWObservableCollectionEx<ComposerExtensionModel> refNewValue)
        {
            if (refOldValue != null)
            {
                // unregister add/remove events
                refOldValue.ItemRemovedWithExtendedInfos -= OnComposerExtensionsItemRemoved;
                refOldValue.ItemAddedWithExtendedInfos -= OnComposerExtensionsItemAdded;
            }

            if (refNewValue != null)
            {
                // register add/remove events
                refNewValue.ItemRemovedWithExtendedInfos += OnComposerExtensionsItemRemoved;
                refNewValue.ItemAddedWithExtendedInfos += OnComposerExtensionsItemAdded;
            }
        }

        #endregion


        #region Fill from other instance

        //! Fill properties from an object of the same type
        /*! 
            \param refObj object from which we want to fill in properties
            \param refServicesLocator services locator that provides the services for the later instance
        */
        protected override void FillPropertiesFrom(object refObj, ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator)
        {
            // Base properties are copied first so that anything the base sets up is in place
            // before the name is copied.
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is SequenceModel)
            {
                SequenceModel refModel = refObj as SequenceModel;

                // The name goes through the setter, so the naming service may give the copy a
                // different, unique name.
                this.Name = refModel.Name;

                // A fresh list is assigned before filling so each add is reported through the
                // newly subscribed handlers. If the source list is null the copy still gets an
                // empty one.
                this.Items = new IFWObservableCollectionEx<SequenceItemModel>();
                if (refModel.Items != null)
                {
                    foreach (SequenceItemModel item in refModel.Items)
                    {
                        // Each item is cloned with the given locator, so the copy never shares
                        // children with the source.
                        this.Items.Add(item.Clone(refServicesLocator) as SequenceItemModel);
                    }
                }

                // The same rule as for items: a fresh subscribed list, filled with clones.
                this.ComposerExtensions = new IFWObservableCollectionEx<ComposerExtensionModel>();
                if (refModel.ComposerExtensions != null)
                {
                    foreach (ComposerExtensionModel item in refModel.ComposerExtensions)
                    {
                        this.ComposerExtensions.Add(item.Clone(refServicesLocator) as ComposerExtensionModel);
                    }
                }
            }
        }
        #endregion
    }
}
