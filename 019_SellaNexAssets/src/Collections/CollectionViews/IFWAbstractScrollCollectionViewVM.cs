/*
 * Abstract view model for a scrolling collection view. It holds item-behavior settings
 * (interaction, tap, drag and drop, thumbnails, icons and the resize ratio for opened items) and
 * pushes each one down to the container view models of the collection's child visuals. Each setter
 * with a backing field runs the same steps in order: compare with the old value, store, run its
 * Handle hook (which updates the children), notify the property change, then raise a typed changed
 * event. New child visuals, and children whose container is replaced, get the current settings in
 * the add and container-changed overrides, so a setting reaches children whether it was set before
 * or after they arrived. Scroll-on-screen requests from children, and ScrollToAsset calls, both
 * come out as ScrollToVisualRequested events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using SellaNex.Assets.Common;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Containers.Containers;
using SellaNex.Assets.Services.TemporaryVisuals;
using SellaNex.Assets.Visuals;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Maths;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Concrete subclasses supply Icon. Children only receive these settings through the overrides
    /// below, so an override of them must call base.
    /// </summary>
    public abstract class IFWAbstractScrollCollectionViewVM : IFWCollectionViewVM, IIFWIconable
    {
        #region Fields

        /// <summary>
        /// Interaction starts enabled. The other flags start false, and the resize ratio starts at
        /// 1.0.
        /// </summary>
        protected bool m_refIsItemsInteractionEnabled = true;

        protected bool m_refIsTapEnabled;
        protected bool m_refIsDragDropEnabled;
        protected bool m_refDisplayThumbnails;
        protected bool m_refShowIcons;
        /// <summary>
        /// The composer range constraint on ResizeRatioForOpenedItem (0.1 to 10) applies only to
        /// editing in the composer. The setter itself does not clamp, so any double can be stored
        /// here.
        /// </summary>
        protected double m_refResizeRatioForOpenedItem = 1.0;


        /// <summary>
        /// Static, so every instance shares one tree event object. Scrolled handlers are registered
        /// against this key, and it uses direct routing with dispatched delivery.
        /// </summary>
        public static IFWTreeEvent ScrolledTreeEvent = new IFWDispatchableTreeEvent("Scrolled", IFWRoutingMode.Direct, IFWDispatchingModes.eDispatched);

        #endregion

        #region Properties

        public abstract IFWIcon Icon { get; }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "When a collection is active, items in focus can be manipulated",
                     DisplayedName = "Allow interaction with item", Category = "Item behavior", IsBrowsable = true)]
        public bool IsItemsInteractionEnabled
        {
            get { return m_refIsItemsInteractionEnabled; }
            set
            {
                // The old value is captured before assignment so that the Handle hook and the
                // changed event both receive the old/new pair.
                var vOldValue = m_refIsItemsInteractionEnabled;

                // By default only a real change passes: setting true when the value is already
                // true does nothing, with no propagation, notification or event.
                if (ValidateIsItemsInteractionEnabledChange(vOldValue, value))
                {
                    m_refIsItemsInteractionEnabled = value;

                    // Children are updated before NotifyPropertyChanged and the typed event, so
                    // listeners see the children already in the new state.
                    HandleIsItemsInteractionEnabledChanged(vOldValue, m_refIsItemsInteractionEnabled);

                    NotifyPropertyChanged("IsItemsInteractionEnabled");

                    RaiseIsItemsInteractionEnabledChanged(vOldValue, m_refIsItemsInteractionEnabled);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsItemsInteractionEnabledChanged;
        protected void RaiseIsItemsInteractionEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsItemsInteractionEnabledChanged != null)
                IsItemsInteractionEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Overrides can veto a change by returning false. The base rule accepts only a value that
        /// differs from the current one.
        /// </summary>
        protected virtual bool ValidateIsItemsInteractionEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsItemsInteractionEnabledChanged(bool refOldValue, bool refNewValue)
        {
            // Reads the property again rather than using refNewValue, so it works only after the
            // field has been assigned, as the setter does.
            UpdateIsItemsInteractionEnabled();
        }

        [IFWComposer(Description = "Tap an item to open it outside of the collection", DisplayedName = "Tap item to open", Category = "Item behavior", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool IsTapEnabled
        {
            get { return m_refIsTapEnabled; }
            set
            {
                var vOldValue = m_refIsTapEnabled;
                // Unlike the other settings, tap has no overridable Validate hook. This inline
                // comparison is the only gate.
                if (m_refIsTapEnabled != value)
                {
                    m_refIsTapEnabled = value;

                    HandleIsTapEnabledChanged(vOldValue, m_refIsTapEnabled);

                    NotifyPropertyChanged("IsTapEnabled");

                    RaiseIsTapEnabledChanged(vOldValue, m_refIsTapEnabled);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsTapEnabledChanged;

        protected void RaiseIsTapEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsTapEnabledChanged != null)
                IsTapEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Iterates a copy made by ToList, so changes to ChildrenVisuals while child containers
        /// update cannot disturb the loop. Visuals that have no container yet are skipped; they get
        /// the setting when a container arrives, in OnChildVisualContainerChanged.
        /// </summary>
        protected virtual void HandleIsTapEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (Collection != null && Collection.ChildrenVisuals != null)
            {
                List<IFWContainableVisualVM> lstChildrenSnapshot = Collection.ChildrenVisuals.ToList();
                foreach (IFWContainableVisualVM tmpVisual in lstChildrenSnapshot)
                {
                    var tmpCont = tmpVisual.ContainerInterface;
                    if (tmpCont != null)
                        tmpCont.IsTapEnabled = refNewValue;
                }
            }
        }

        #region IsDragDropEnabled
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Drag and drop an item to open it outside of the collection", DisplayedName = "Drag and drop item to open", Category = "Item behavior", IsBrowsable = true)]
        public virtual bool IsDragDropEnabled
        {
            get { return m_refIsDragDropEnabled; }
            set
            {
                var vOldValue = m_refIsDragDropEnabled;
                if (ValidateIsDragDropEnabledChange(vOldValue, value))
                {
                    m_refIsDragDropEnabled = value;

                    HandleIsDragDropEnabledChanged(vOldValue, m_refIsDragDropEnabled);

                    NotifyPropertyChanged("IsDragDropEnabled");

                    RaiseIsDragDropEnabledChanged(vOldValue, m_refIsDragDropEnabled);
                }
            }
        }


        public event IFWPropertyChangedEventHandler<bool> IsDragDropEnabledChanged;

        protected void RaiseIsDragDropEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDragDropEnabledChanged != null)
                IsDragDropEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateIsDragDropEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Same snapshot pattern as tap. Drag and drop is pushed through
        /// SetDraggableFromParentCollection rather than a property.
        /// </summary>
        protected virtual void HandleIsDragDropEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (Collection != null && Collection.ChildrenVisuals != null)
            {
                List<IFWContainableVisualVM> lstChildrenSnapshot = Collection.ChildrenVisuals.ToList();
                foreach (IFWContainableVisualVM tmpVisual in lstChildrenSnapshot)
                {
                    var tmpCont = tmpVisual.ContainerInterface;
                    if (tmpCont != null)
                        tmpCont.SetDraggableFromParentCollection(refNewValue);
                }
            }
        }
        #endregion

        [IFWComposer(Description = "When collection items are displayed as thumbnails, they are inactive", DisplayedName = "Display items as thumbnails", Category = "Item behavior", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public virtual bool DisplayThumbnails
        {
            get { return m_refDisplayThumbnails; }
            set
            {
                var vOldValue = m_refDisplayThumbnails;
                if (ValidateDisplayThumbnailsChange(vOldValue, value))
                {

                    m_refDisplayThumbnails = value;

                    HandleDisplayThumbnailsChanged(vOldValue, m_refDisplayThumbnails);

                    NotifyPropertyChanged("DisplayThumbnails");

                    RaiseDisplayThumbnailsChanged(vOldValue, m_refDisplayThumbnails);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> DisplayThumbnailsChanged;

        protected void RaiseDisplayThumbnailsChanged(bool refOldValue, bool refNewValue)
        {
            if (DisplayThumbnailsChanged != null)
                DisplayThumbnailsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        protected virtual bool ValidateDisplayThumbnailsChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleDisplayThumbnailsChanged(bool refOldValue, bool refNewValue)
        {
            UpdateDisplayThumbnails();
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Show usage animation.", DisplayedName = "Show usage animation", Category = "Appearance", IsBrowsable = true)]
        public override bool ShowFeedback
        {
            get { return base.ShowFeedback; }
            set { base.ShowFeedback = value; }
        }

        [IFWComposer(DisplayedName = "Show icons", IsBrowsable = true, Category = "Appearance")]
        [IFWViewModelInterfaceProperty]
        public bool ShowIcons
        {
            get { return m_refShowIcons; }
            set
            {
                var vOldValue = m_refShowIcons;
                if (ValidateShowIconsChange(vOldValue, value))
                {
                    m_refShowIcons = value;

                    HandleShowIconsChanged(vOldValue, m_refShowIcons);

                    NotifyPropertyChanged("ShowIcons");

                    RaiseShowIconsChanged(vOldValue, m_refShowIcons);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowIconsChanged;

        protected void RaiseShowIconsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowIconsChanged != null)
                ShowIconsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
        }

        protected virtual void HandleShowIconsChanged(bool refOldValue, bool refNewValue)
        {
            UpdateShowIcons();
        }

        protected virtual bool ValidateShowIconsChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Min = 0.1, Max = 10, Precision = 0.1)]
        [IFWComposer(Description = "Resize ratio for opened item.", DisplayedName = "Resize ratio for opened item",
                     Category = "Item behavior", IsBrowsable = true)]
        public double ResizeRatioForOpenedItem
        {
            get { return m_refResizeRatioForOpenedItem; }
            set
            {
                var vOldValue = m_refResizeRatioForOpenedItem;
                if (ValidateResizeRatioForOpenedItemChange(vOldValue, value))
                {
                    m_refResizeRatioForOpenedItem = value;

                    HandleResizeRatioForOpenedItemChanged(vOldValue, m_refResizeRatioForOpenedItem);

                    NotifyPropertyChanged("ResizeRatioForOpenedItem");

                    RaiseResizeRatioForOpenedItemChanged(vOldValue, m_refResizeRatioForOpenedItem);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> ResizeRatioForOpenedItemChanged;

        protected void RaiseResizeRatioForOpenedItemChanged(double refOldValue, double refNewValue)
        {
            if (ResizeRatioForOpenedItemChanged != null)
                ResizeRatioForOpenedItemChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Doubles are compared through IFWMathHelper.Equal instead of !=. A new value that this
        /// helper treats as equal to the old one is ignored, with no propagation or events.
        /// </summary>
        protected virtual bool ValidateResizeRatioForOpenedItemChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleResizeRatioForOpenedItemChanged(double refOldValue, double refNewValue)
        {
            UpdateResizeRatioForOpenedItem();
        }

        #endregion

        #region Events & Callbacks

        [IFWViewModelInterfaceEvent(Description = "Raised when this Collection has been scrolled.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Is scrolled", Description = "Raised when this Collection has been scrolled.", IsBrowsable = true)]
        public virtual event IFWTreeEventHandler Scrolled
        {
            add { AddTreeEventHandler(ScrolledTreeEvent, value); }
            remove { RemoveTreeEventHandler(ScrolledTreeEvent, value); }
        }
        /// <summary>
        /// The event args name this view model as the source. Because routing is Direct, the event
        /// is delivered to this node's handlers.
        /// </summary>
        public void RaiseScrolled()
        {
            RaiseEvent(new IFWTreeEventArgs(ScrolledTreeEvent, this));
        }

        /// <summary>
        /// A plain CLR event. It is raised by ScrollToAsset and by scroll-on-screen requests
        /// forwarded from child containers; the args carry the visual to bring into view.
        /// </summary>
        public event IFWScrollToVisualRequestedEventHandler ScrollToVisualRequested;
        protected void RaiseScrollToVisualRequested(IFWVisualVM refVisual)
        {
            if (ScrollToVisualRequested != null)
                ScrollToVisualRequested(this, new IFWScrollToVisualRequestedEventArgs(refVisual));
        }

        #endregion

        #region Logic

        /// <summary>
        /// Unlike the tap and drag-drop handlers, this loop walks ChildrenVisuals directly rather
        /// than a copy.
        /// </summary>
        protected void UpdateShowIcons()
        {
            if (Collection != null && Collection.ChildrenVisuals != null)
            {
                foreach (var visual in Collection.ChildrenVisuals)
                {
                    UpdateShowIcon(visual.ContainerInterface);
                }
            }
        }

        /// <summary>
        /// The test is for IIFWScrolledContainerFamily, but the cast is to IIFWContainerWithIcon. A
        /// family container must also implement that interface, or the cast throws. A null
        /// container fails the is test and is skipped.
        /// </summary>
        protected void UpdateShowIcon(IFWContainerVM refContainerVM)
        {
            if (refContainerVM is IIFWScrolledContainerFamily)
            {
                ((IIFWContainerWithIcon)refContainerVM).ShowIcon = ShowIcons;
            }
        }

        /// <summary>
        /// Runs from the DisplayThumbnails Handle hook and walks the live children list, like
        /// UpdateShowIcons.
        /// </summary>
        protected void UpdateDisplayThumbnails()
        {
            if (Collection != null && Collection.ChildrenVisuals != null)
            {
                foreach (var visual in Collection.ChildrenVisuals)
                {
                    UpdateDisplayThumbnail(visual.ContainerInterface);
                }
            }
        }

        /// <summary>
        /// Same precondition as UpdateShowIcon: a container in the scrolled family must also
        /// implement IIFWContainerWithThumbnail for the cast to succeed.
        /// </summary>
        protected void UpdateDisplayThumbnail(IFWContainerVM refContainerVM)
        {
            if (refContainerVM is IIFWScrolledContainerFamily)
            {
                ((IIFWContainerWithThumbnail)refContainerVM).DisplayThumbnail = DisplayThumbnails;
            }
        }

        /// <summary>
        /// Runs from the IsItemsInteractionEnabled Handle hook. Each child's container gets the
        /// current collection-wide value.
        /// </summary>
        protected void UpdateIsItemsInteractionEnabled()
        {
            if (Collection != null && Collection.ChildrenVisuals != null)
            {
                foreach (var visual in Collection.ChildrenVisuals)
                {
                    UpdateIsInteractionEnabled(visual.ContainerInterface);
                }
            }
        }

        /// <summary>
        /// Containers outside the scrolled family, and null containers, are left untouched. That is
        /// why callers can pass ContainerInterface without checking it for null.
        /// </summary>
        protected void UpdateIsInteractionEnabled(IFWContainerVM refContainerVM)
        {
            if (refContainerVM is IIFWScrolledContainerFamily)
            {
                ((IIFWScrolledContainerFamily)refContainerVM).IsInteractionEnabled = IsItemsInteractionEnabled;
            }
        }

        /// <summary>
        /// Subscribed in BindToChildVisualContainer. A sender that is not an IFWContainerVM is
        /// ignored; otherwise the sender's Visual is forwarded as the scroll target.
        /// </summary>
        protected virtual void OnChildScrollOnScreenRequested(object sender, EventArgs eventArgs)
        {
            var vContainer = sender as IFWContainerVM;
            if (vContainer == null)
                return;

            RaiseScrollToVisualRequested(vContainer.Visual);
        }

        /// <summary>
        /// Overload that fans the current ratio out to every child. The single-container overload
        /// below does the per-item work.
        /// </summary>
        protected void UpdateResizeRatioForOpenedItem()
        {
            if (Collection != null && Collection.ChildrenVisuals != null)
            {
                foreach (var visual in Collection.ChildrenVisuals)
                {
                    UpdateResizeRatioForOpenedItem(visual.ContainerInterface);
                }
            }
        }

        /// <summary>
        /// The ratio is copied onto family containers only. Other container types never receive it.
        /// </summary>
        protected void UpdateResizeRatioForOpenedItem(IFWContainerVM refContainerVM)
        {
            if (refContainerVM is IIFWScrolledContainerFamily)
            {
                ((IIFWScrolledContainerFamily)refContainerVM).ResizeRatioForOpenedItem = ResizeRatioForOpenedItem;
            }
        }
        #endregion
        /// <summary>
        /// Base runs first, so the base class handles the new child before these settings are
        /// applied to it.
        /// </summary>
        protected override void OnCollectionChildVisualAdded(object sender, IFWGenericEventArgs<IFWContainableVisualVM> args)
        {
            base.OnCollectionChildVisualAdded(sender, args);

            // A null visual or a visual without a container gets nothing here. A container
            // assigned later is configured in OnChildVisualContainerChanged.
            IFWContainableVisualVM tmpVisual = args.Param;
            if (tmpVisual == null)
                return;

            if (tmpVisual.ContainerInterface == null)
                return;

            // Applies every collection-wide setting to the new child. This makes a child added
            // after a setting changed match children that were present at the time.
            tmpVisual.ContainerInterface.SetDraggableFromParentCollection(IsDragDropEnabled);
            tmpVisual.ContainerInterface.IsTapEnabled = IsTapEnabled;

            // Only containers that have a nested view get a tap listener added.
            if (tmpVisual.ContainerInterface.NestedView != null)
                tmpVisual.ContainerInterface.NestedView.AddTapListener();

            UpdateShowIcon(tmpVisual.ContainerInterface);
            UpdateResizeRatioForOpenedItem(tmpVisual.ContainerInterface);
            UpdateDisplayThumbnail(tmpVisual.ContainerInterface);
            UpdateIsInteractionEnabled(tmpVisual.ContainerInterface);
        }

        /// <summary>
        /// Mirrors OnCollectionChildVisualAdded for a visual whose container is swapped. The new
        /// container receives the same settings, while the old value is not handled here beyond
        /// base.
        /// </summary>
        protected override void OnChildVisualContainerChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            base.OnChildVisualContainerChanged(sender, args);
            // A container set to null has nothing to configure.
            if(args.NewValue == null)
                return;

            args.NewValue.SetDraggableFromParentCollection(IsDragDropEnabled);
            args.NewValue.IsTapEnabled = IsTapEnabled;

            if (args.NewValue.NestedView != null)
                args.NewValue.NestedView.AddTapListener();

            UpdateShowIcon(args.NewValue);
            UpdateResizeRatioForOpenedItem(args.NewValue);
            UpdateDisplayThumbnail(args.NewValue);
            UpdateIsInteractionEnabled(args.NewValue);
        }

        /// <summary>
        /// Base binding runs first, then family containers are subscribed for scroll-on-screen
        /// requests.
        /// </summary>
        protected override void BindToChildVisualContainer(IFWContainerVM refContainer)
        {
            base.BindToChildVisualContainer(refContainer);
            if (refContainer is IIFWScrolledContainerFamily)
            {
                ((IIFWScrolledContainerFamily)refContainer).ScrollOnScreenRequested += OnChildScrollOnScreenRequested;
            }
        }

        /// <summary>
        /// Teardown runs in reverse order: the scroll subscription is removed before base
        /// unbinding, so it matches the += in BindToChildVisualContainer.
        /// </summary>
        protected override void UnbindFromChildVisualContainer(IFWContainerVM refContainer)
        {
            if (refContainer is IIFWScrolledContainerFamily)
                ((IIFWScrolledContainerFamily)refContainer).ScrollOnScreenRequested -= OnChildScrollOnScreenRequested;

            base.UnbindFromChildVisualContainer(refContainer);
        }

        #region MVVM
        /// <summary>
        /// Looks up the visual by name in the collection. A missing name is logged at high priority
        /// and nothing is raised, so the caller gets no exception.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Scroll to an asset using its Name property.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Scroll to an asset",
                     Description = "Scroll to an asset using its Name property.", IsBrowsable = true)]
        public virtual void ScrollToAsset([IFWComposer(DisplayedName = "Asset name")][IFWViewModelInterfaceMethodArgument(Description = "Asset name")] string strAssetName)
        {
            if (Collection == null)
                return;

            // For example, ScrollToAsset("Logo") finds the visual named Logo and raises
            // ScrollToVisualRequested with it. The view is left to perform the actual scroll.
            var vVisual = Collection.GetVisualByName(strAssetName);
            if (vVisual == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "ScrollToAsset: Can't perform this action " +
                                         "because there is no visual called '" + strAssetName + "' in the collection '" +
                                         Collection.Name + "' !", IFWLogPriority.High);
                return;
            }

            RaiseScrollToVisualRequested(vVisual);
        }

        /// <summary>
        /// Hidden from the composer (IsBrowsable = false) but exposed as a view-model method. x, y
        /// and orientation are passed to OpenItem unchanged; the 0 to 360 constraint on orientation
        /// applies only in the composer.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.")]
        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Open asset",
                     Description = "Open a copy of the item outside its collection. NOTE: To work, the item must first be visible onscreen inside its collection.", IsBrowsable = false)]
        public virtual void OpenAsset([IFWViewModelInterfaceMethodArgument(Description = "Asset name")][IFWComposer(DisplayedName = "Asset name")] string assetName,
                              [IFWViewModelInterfaceMethodArgument(Description = "X", DefaultValue = 0.0)][IFWComposer(DisplayedName = "X")]double x,
                              [IFWViewModelInterfaceMethodArgument(Description = "Y", DefaultValue = 0.0)][IFWComposer(DisplayedName = "Y")]double y,
                              [IFWViewModelInterfaceMethodArgument(Description = "Orientation", DefaultValue = 0.0)][IFWComposerRangeConstraint(Min = 0, Max = 360, Precision = 1)][IFWComposer(DisplayedName = "Orientation")]double orientation)
        {
            if (Collection == null)
                return;

            var vVisual = Collection.GetVisualByName(assetName);
            if (vVisual == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "OpenAsset: Can't perform this action " +
                                         "because there is no visual called '" + assetName + "' in the collection '" +
                                         Collection.Name + "' !", IFWLogPriority.High);
                return;
            }

            // The as-cast yields null both for a container outside the scrolled family and for a
            // missing container. Both cases take the "not visible" log path.
            var vVisibleContVM = vVisual.ContainerInterface as IIFWScrolledContainerFamily;
            if (vVisibleContVM == null)
            {
                IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "OpenAsset: Can't perform this action " +
                                         "because there is visual called '" + assetName + "' in the collection '" +
                                         Collection.Name + "' is not visible!", IFWLogPriority.High);
                return;
            }

            vVisibleContVM.OpenItem(x, y, orientation);
        }

        [IFWComposer(Category = "Collection", SubCategory = " ", Family = " ", DisplayedName = "Close all opened collection items",
                     Description = "Close all opened collection items.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Close all opened collection items.")]
        public virtual void CloseAllOpenedCollectionItems()
        {
            // The services locator is required because opened items are found through the
            // temporary visuals mapping service, not through the collection's own children.
            if (Collection == null || ServicesLocator == null)
                return;

            // A null result means there is nothing to close. Entries that are not containable
            // visuals, or that have no container, are skipped.
            var temporaryVisuals = IFWTemporaryVisualsMappingServiceHelper.GetTemporaryVisuals(ServicesLocator, Collection);
            if (temporaryVisuals != null)
            {
                foreach (var tmpVisual in temporaryVisuals)
                {
                    if (tmpVisual is IFWContainableVisualVM)
                    {
                        IFWContainableVisualVM contVisualVM = (IFWContainableVisualVM)tmpVisual;
                        if (contVisualVM.ContainerInterface != null)
                        {

                            // Every opened item is hidden with the same manual animation of
                            // duration 0.5. The remaining arguments are passed as written.
                            contVisualVM.ContainerInterface.Hide(
                                    IFWVisibilityAnimationType.Manual,   // Animation type
                                    0.5,                                       // Duration
                                    Animations.Tweening.IFWTweeningTypes.eEaseOut,
                                    1, Animations.IFWAnimationRepeatBehaviors.eAutoReverse, 0, false
                                    );
                        }
                    }
                }
            }
        }

        #endregion
    }
}
