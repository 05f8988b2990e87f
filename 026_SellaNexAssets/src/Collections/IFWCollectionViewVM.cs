/*
 * A collection view model that follows a collection view model's child visuals and holds a
 * reference on each child's container while that child belongs to the collection. Assigning
 * Collection first detaches from the old collection, replaying its current children as removals.
 * It then replays the new collection's current children as additions and subscribes to its add and
 * remove events. When a child's container is swapped, the reference moves from the old container
 * to the new one. The resulting show-feedback value is pushed to child views as
 * InheritedShowFeedback, and Dispose clears Collection so the removal path runs for every tracked
 * child.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SellaNex.Base;
using SellaNex.Assets.Infos;
using SellaNex.Attributes;
using SellaNex.Events;
using SellaNex.Assets.Common;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Visuals;
using SellaNex.MVVM.ViewModel;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Collections;
using System.ComponentModel;

namespace SellaNex.Assets.Collections
{
    public class IFWCollectionViewVM : IFWAbstractContainableViewVM
    {
        #region Properties

        [Browsable(false)]
        public override IFWLibraryItemInfos Infos
        {
            // Infos are looked up by the runtime type, so each subclass resolves its own infos
            // rather than this class's.
            get { return IFWCollectionViewInfos.GetInfosForType(GetType()); }
        }

        protected IFWCollectionVM m_refCollection;
        public IFWCollectionVM Collection
        {
            get { return m_refCollection; }
            // There is no Validate hook here, only a reference inequality check, so assigning the
            // same instance does nothing. HandleCollectionChanged runs before the notification and
            // the event, so CollectionChanged listeners already see the children rebound.
            internal set
            {
                IFWCollectionVM refOldValue = m_refCollection;
                if (m_refCollection != value)
                {
                    m_refCollection = value;
                    HandleCollectionChanged(refOldValue, m_refCollection);
                    NotifyPropertyChanged("Collection");
                    RaiseCollectionChanged(refOldValue, m_refCollection);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWCollectionVM> CollectionChanged;
        protected void RaiseCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, new IFWPropertyChangedEventArgs<IFWCollectionVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Defaults to true, so the loading image is shown until this is set to false.
        /// </summary>
        protected bool m_refShowItemLoadingImage = true;
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(Description = "Indicates if we show item loading image", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public bool ShowItemLoadingImage
        {
            get { return m_refShowItemLoadingImage; }
            set
            {
                bool bOldValue = m_refShowItemLoadingImage;
                // The default validation accepts only a different value, so handlers and events
                // fire on a real change only. A subclass can override it to veto values.
                if (ValidateShowItemLoadingImageChange(bOldValue, value))
                {
                    m_refShowItemLoadingImage = value;
                    HandleShowItemLoadingImageChanged(bOldValue, m_refShowItemLoadingImage);
                    NotifyPropertyChanged("ShowItemLoadingImage");
                    RaiseShowItemLoadingImageChanged(bOldValue, m_refShowItemLoadingImage);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ShowItemLoadingImageChanged;
        protected void RaiseShowItemLoadingImageChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowItemLoadingImageChanged != null)
            {
                ShowItemLoadingImageChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateShowItemLoadingImageChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleShowItemLoadingImageChanged(bool refOldValue, bool refNewValue)
        {
        }

        protected string m_refItemLoadingImage;
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(Description = "Indicates the String of image used for item loading transition", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public string ItemLoadingImage
        {
            get { return m_refItemLoadingImage; }
            set
            {
                string refOldValue = m_refItemLoadingImage;
                if (ValidateItemLoadingImageChange(refOldValue, value))
                {
                    m_refItemLoadingImage = value;
                    HandleItemLoadingImageChanged(refOldValue, m_refItemLoadingImage);
                    NotifyPropertyChanged("ItemLoadingImage");
                    RaiseItemLoadingImageChanged(refOldValue, m_refItemLoadingImage);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> ItemLoadingImageChanged;
        protected void RaiseItemLoadingImageChanged(string refOldValue, string refNewValue)
        {
            if (ItemLoadingImageChanged != null)
            {
                ItemLoadingImageChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// String != compares contents, so assigning an equal string is ignored, while null and an
        /// empty string count as different values.
        /// </summary>
        protected virtual bool ValidateItemLoadingImageChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleItemLoadingImageChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// This override only attaches composer metadata (display name, Appearance category,
        /// browsable), and both accessors defer to the base property.
        /// </summary>
        [IFWViewModelInterfacePropertyAttribute]
        [IFWComposerAttribute(Description = "Show usage animation.",
            DisplayedName = "Show usage animation",
            Category = "Appearance",
            IsBrowsable = true)]
        public override bool ShowFeedback
        {
            get
            {
                return base.ShowFeedback;
            }
            set
            {
                base.ShowFeedback = value;
            }
        }
        /// <summary>
        /// After the base handling, the new resulting value is reapplied to the view of every
        /// current child in the collection.
        /// </summary>
        protected override void HandleResultingShowFeedbackChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleResultingShowFeedbackChanged(refOldValue, refNewValue);

            UpdateShowFeedbacks();
        }

        /// <summary>
        /// The setter is protected and nothing in this class assigns it, so only subclasses change
        /// this count; it starts at 0.
        /// </summary>
        protected int m_refRequiredGhostsCount;
        public int RequiredGhostsCount
        {
            get { return m_refRequiredGhostsCount; }
            protected set
            {
                int refOldValue = m_refRequiredGhostsCount;
                if (ValidateRequiredGhostsCountChange(refOldValue, value))
                {
                    m_refRequiredGhostsCount = value;
                    HandleRequiredGhostsCountChanged(refOldValue, m_refRequiredGhostsCount);
                    NotifyPropertyChanged("RequiredGhostsCount");
                    RaiseRequiredGhostsCountChanged(refOldValue, m_refRequiredGhostsCount);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> RequiredGhostsCountChanged;
        protected void RaiseRequiredGhostsCountChanged(int refOldValue, int refNewValue)
        {
            if (RequiredGhostsCountChanged != null)
            {
                RequiredGhostsCountChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateRequiredGhostsCountChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleRequiredGhostsCountChanged(int refOldValue, int refNewValue)
        {
        }

        public override IFWCompositePartTypes PartType
        {
            // A collection view is always reported as a visual part.
            get { return IFWCompositePartTypes.Visual; }
        }

        /// <summary>
        /// Handlers are stored through the tree event registry under the SNAPSHOT_TAKEN key rather
        /// than in a delegate field; the attribute sets bubbling routing.
        /// </summary>
        [IFWViewModelInterfaceTreeEventAttribute(RoutingMode = MVVM.ViewModel.TreeViewModel.IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEventAttribute(Description = "a snapshot is taken")]
        [IFWComposerAttribute(Category = "Snapshot",
            DisplayedName = "Snapshot is taken",
            Description = "Raised when a snapshot is taken",
            IsBrowsable = false)]
        public override event IFWSnapshotTakenTreeEventHandler SnapshotTaken
        {
            add { AddTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
            remove { RemoveTreeEventHandler(IFWSnapshotTakenTreeEventArgs.SNAPSHOT_TAKEN, value); }
        }
        #endregion

        #region Collection management

        public IFWCollectionViewVM()
        { }

        /// <summary>
        /// The old collection is unsubscribed before its children are replayed as removals, so no
        /// new events arrive during teardown. ToList takes a snapshot so that handlers changing the
        /// children cannot break the enumeration. A null ChildrenVisuals is skipped.
        /// </summary>
        protected virtual void HandleCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            // Old value
            if (refOldValue != null)
            {
                refOldValue.ChildVisualAdded -= OnCollectionChildVisualAdded;
                refOldValue.ChildVisualRemoved -= OnCollectionChildVisualRemoved;

                if (refOldValue.ChildrenVisuals != null)
                {
                    List<IFWContainableVisualVM> childVisuals = refOldValue.ChildrenVisuals.ToList();
                    foreach (IFWContainableVisualVM refChild in childVisuals)
                    {
                        OnCollectionChildVisualRemoved(refOldValue, new IFWGenericEventArgs<IFWContainableVisualVM>(refChild));
                    }
                }
            }

            // New value
            if (refNewValue != null)
            {
                // The new collection's existing children are replayed as additions before the
                // subscription, and the subscription then covers any children added later.
                if (refNewValue.ChildrenVisuals != null)
                {
                    List<IFWContainableVisualVM> childVisuals = refNewValue.ChildrenVisuals.ToList();
                    foreach (IFWContainableVisualVM refChild in childVisuals)
                    {
                        OnCollectionChildVisualAdded(refNewValue, new IFWGenericEventArgs<IFWContainableVisualVM>(refChild));
                    }
                }

                refNewValue.ChildVisualAdded += OnCollectionChildVisualAdded;
                refNewValue.ChildVisualRemoved += OnCollectionChildVisualRemoved;
            }
        }

        /// <summary>
        /// Child args with a null Param are ignored.
        /// </summary>
        protected virtual void OnCollectionChildVisualAdded(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            IFWContainableVisualVM refChild = args.Param;
            if (refChild == null)
                return;

            if (refChild.ContainerInterface != null)
            {
                BindToChildVisualContainer(refChild.ContainerInterface);
            }

            // Subscribing here means a later container swap on this child moves the reference
            // through OnChildVisualContainerChanged.
            refChild.ContainerInterfaceChanged += OnChildVisualContainerChanged;

            // Feedback goes to the child's View here, while a container change applies it to the
            // container's NestedView.
            UpdateShowFeedback(refChild.View);
        }

        /// <summary>
        /// This mirrors the add handler: it unsubscribes first and then releases the container
        /// reference, so a child that is added and then removed leaves the container's count as it
        /// was.
        /// </summary>
        protected virtual void OnCollectionChildVisualRemoved(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            IFWContainableVisualVM refChild = args.Param;
            if (refChild == null)
                return;

            refChild.ContainerInterfaceChanged -= OnChildVisualContainerChanged;
            if (refChild.ContainerInterface != null)
            {
                UnbindFromChildVisualContainer(refChild.ContainerInterface);
            }
        }

        protected virtual void OnChildVisualContainerChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            // The old container is unbound before the new one is bound, so each container holds
            // one reference per child at a time. A change to null only unbinds and pushes no
            // feedback.
            if (args.OldValue != null)
            {
                UnbindFromChildVisualContainer(args.OldValue);
            }
            if (args.NewValue != null)
            {
                BindToChildVisualContainer(args.NewValue);
                UpdateShowFeedback(args.NewValue.NestedView);
            }
        }

        /// <summary>
        /// Each bind is one AddReference, balanced by exactly one RemoveReference in
        /// UnbindFromChildVisualContainer. A container shared by two children therefore holds two
        /// references.
        /// </summary>
        protected virtual void BindToChildVisualContainer(IFWContainerVM refContainer)
        {
            refContainer.AddReference();
        }

        protected virtual void UnbindFromChildVisualContainer(IFWContainerVM refContainer)
        {
            refContainer.RemoveReference();
        }

        protected virtual void UpdateShowFeedbacks()
        {
            if (Collection != null && Collection.ChildrenVisuals != null)
            {
                // ToList takes a snapshot, so the loop is not affected if setting
                // InheritedShowFeedback changes the children.
                List<IFWContainableVisualVM> childVisuals = Collection.ChildrenVisuals.ToList();
                foreach (IFWContainableVisualVM refChild in childVisuals)
                {
                    UpdateShowFeedback(refChild.View);
                }
            }
        }

        protected virtual void UpdateShowFeedback(IFWAbstractViewVM refViewVM)
        {
            // Children without a view are skipped.
            if (refViewVM != null)
            {
                refViewVM.InheritedShowFeedback = ResultingShowFeedback;
            }
        }
        #endregion

        // accelerate AbstractedCompositesManager performance
        public override int EvaluateControlCreationPriority()
        {
            // The priorities are compared as integers. A collection at NORMAL_PRIORITY or above
            // gives 0; a null collection or a lower priority gives the deferred constant.
            if (Collection != null && (int)Collection.Priority >= (int)SellaNex.Base.Deferring.IFWDispatcherPriority.NORMAL_PRIORITY)
            {
                return 0;
            }
            return c_nControlCreationPriorityDeferred;
        }

        public override void Dispose()
        {
            // Setting null runs HandleCollectionChanged with the old collection, which
            // unsubscribes and unbinds each child's container and raises CollectionChanged before
            // the base dispose.
            Collection = null;

            base.Dispose();
        }
    }
}
