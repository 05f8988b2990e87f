/*
 * Wraps one design resource as an item of the content library panel, exposing its name, thumbnail,
 * family name and a missing-link status icon to the view. The constructor assigns Resource, which
 * subscribes to the resource's status, name and thumbnail events and derives FamilyIcon and the
 * status icons; those handlers later re-raise notifications for the computed properties. Most
 * settable properties share one pipeline: validate the change, store it, run an overridable Handle
 * hook, raise the general notification, then raise a typed event carrying the old and new values.
 * CanBeDragged is recomputed from the rename state and the resource name. Setting InsertCommand or
 * ShowPopupCommand also sets the double-click or right-click command.
 */
using System;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// View model for a resource item in content library panel
    /// </summary>
    public class ContentLibraryItemVM : SellaNex.MVVM.ViewModel.IFWViewModel, ISelectablePanelItemVM, IMouseListenerPanelItemVM, IDraggablePanelItemVM
    {
        #region properties

        #region Name (string)

        /// <summary>
        /// Read through Resource on every get, so it is null while no resource is set. Bindings
        /// hear of changes only through the "Name" notifications raised in HandleResourceChanged,
        /// OnResourceNameChanged and OnResourceStatusChanged.
        /// </summary>
        public string Name
        {
            get
            {
                return (Resource != null) ? Resource.Name : null;
            }
        }

        #endregion // Name

        #region Description (string)

        /// <summary>
        /// Always null, whatever the resource holds.
        /// </summary>
        public string Description
        {
            get
            {
                return null;
            }
        }

        #endregion // Description

        #region Icon (Uri)

        /// <summary>
        /// The resource thumbnail, read on each get; OnResourceThumbnailChanged and
        /// OnResourceStatusChanged notify "Icon" so bindings re-read it.
        /// </summary>
        public Uri Icon
        {
            get
            {
                return (Resource != null) ? Resource.Thumbnail : null;
            }
        }

        #endregion // Icon

        #region Category (string)

        public string Category
        {
            get
            {
                // Null when either the resource or its family is missing, so a resource without a
                // family shows no category rather than throwing.
                return (Resource != null && Resource.Family != null) ? Resource.Family.Name : null;
            }
        }

        #endregion // Category

        #region ServicesLocator (IIFWServicesLocator)

        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion // ServicesLocator

        #region DraggedData (Object)

        /// <summary>
        /// The constructor fills this with a one-element list holding the resource, so a drag
        /// always carries a list even for a single item.
        /// </summary>
        protected Object m_refDraggedData;

        public Object DraggedData
        {
            get
            {
                return m_refDraggedData;
            }
            set
            {
                var refOldValue = m_refDraggedData;

                // For an object this is reference inequality: assigning a new list with the same
                // contents still counts as a change and raises both notifications.
                if (m_refDraggedData != value)
                {
                    m_refDraggedData = value;
                    NotifyPropertyChanged("DraggedData");
                    // The typed event runs after the general notification, and both see the value
                    // already stored.
                    RaiseDraggedDataChanged(refOldValue, m_refDraggedData);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Object> DraggedDataChanged;

        protected void RaiseDraggedDataChanged(Object refOldValue, Object refNewValue)
        {
            if (DraggedDataChanged != null)
            {
                DraggedDataChanged(this, new IFWPropertyChangedEventArgs<Object>(refOldValue, refNewValue));
            }
        }

        #endregion // DraggedData

        #region CanBeDragged (bool)

        /// <summary>
        /// Starts true so a new item can be dragged before any rename or name event;
        /// HandleIsRenamingChanged and OnResourceNameChanged recompute it afterwards.
        /// </summary>
        protected bool m_refCanBeDragged = true;

        public bool CanBeDragged
        {
            get
            {
                return m_refCanBeDragged;
            }
            set
            {
                var refOldValue = m_refCanBeDragged;

                if (m_refCanBeDragged != value)
                {
                    m_refCanBeDragged = value;
                    NotifyPropertyChanged("CanBeDragged");
                    RaiseCanBeDraggedChanged(refOldValue, m_refCanBeDragged);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;

        protected void RaiseCanBeDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (CanBeDraggedChanged != null)
            {
                CanBeDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion // CanBeDragged

        #region DragGhostKey (string)

        public string DragGhostKey
        {
            get
            {
                // The same fixed key is returned for every item, regardless of its resource.
                return "DragAndDropTemplate_ContentLibrary";
            }
        }

        #endregion // DragGhostKey

        #region Resource (DesignResourceDefinition)

        protected DesignResourceDefinition m_refResource;

        /// <summary>
        /// Get the DesignResourceDefinition for this item
        /// </summary>
        public DesignResourceDefinition Resource
        {
            get { return m_refResource; }
            // Private, so only this class assigns it; the constructor is the only assignment
            // shown, which fixes the resource for the item's lifetime.
            private set
            {
                var refOldValue = m_refResource;

                // In the constructor the old value is null, so a null resource is rejected here:
                // no subscriptions, no notifications, and FamilyIcon, StatusIcon and
                // StatusIconOver keep their null defaults.
                if (ValidateResourceChange(refOldValue, value))
                {
                    m_refResource = value;

                    // The hook runs before the "Resource" notification and event, so listeners see
                    // subscriptions, FamilyIcon and status icons that already match the new
                    // resource.
                    HandleResourceChanged(refOldValue, m_refResource);
                    NotifyPropertyChanged("Resource");
                    RaiseResourceChanged(refOldValue, m_refResource);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<DesignResourceDefinition> ResourceChanged;
        protected void RaiseResourceChanged(DesignResourceDefinition refOldValue, DesignResourceDefinition refNewValue)
        {
            if (ResourceChanged != null)
            {
                ResourceChanged(this, new IFWPropertyChangedEventArgs<DesignResourceDefinition>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Overridable veto; the default accepts any change of reference and ignores reassignment
        /// of the same instance.
        /// </summary>
        protected virtual bool ValidateResourceChange(DesignResourceDefinition refOldValue, DesignResourceDefinition refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Unsubscribes the old resource before subscribing the new one, so a replaced resource can
        /// no longer push name, thumbnail or status changes into this item.
        /// </summary>
        protected virtual void HandleResourceChanged(DesignResourceDefinition refOldValue, DesignResourceDefinition refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.StatusChanged -= OnResourceStatusChanged;
                refOldValue.NameChanged -= OnResourceNameChanged;
                refOldValue.ThumbnailChanged -= OnResourceThumbnailChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.StatusChanged += OnResourceStatusChanged;
                refNewValue.NameChanged += OnResourceNameChanged;
                refNewValue.ThumbnailChanged += OnResourceThumbnailChanged;

                // Name and Icon are computed from Resource and have no setters, so their
                // notifications must be raised here by hand.
                NotifyPropertyChanged("Name");
                NotifyPropertyChanged("Icon");

                // Copied once. No family event is subscribed, so FamilyIcon is refreshed only when
                // Resource itself changes.
                FamilyIcon = (refNewValue.Family != null) ? refNewValue.Family.Icon : null;
                UpdateStatusIcon();
            }
        }

        #endregion // Resource

        #region FamilyIcon (string)

        /// <summary>
        /// Holds the icon key taken from the resource's family; null when the resource has no
        /// family.
        /// </summary>
        protected string m_refFamilyIcon;

        public string FamilyIcon
        {
            get { return m_refFamilyIcon; }
            set
            {
                var refOldValue = m_refFamilyIcon;

                if (ValidateFamilyIconChange(refOldValue, value))
                {
                    m_refFamilyIcon = value;
                    HandleFamilyIconChanged(refOldValue, m_refFamilyIcon);
                    NotifyPropertyChanged("FamilyIcon");
                    RaiseFamilyIconChanged(refOldValue, m_refFamilyIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> FamilyIconChanged;

        protected void RaiseFamilyIconChanged(string refOldValue, string refNewValue)
        {
            if (FamilyIconChanged != null)
            {
                FamilyIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateFamilyIconChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleFamilyIconChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion // FamilyIcon

        #region StatusIcon (string)

        /// <summary>
        /// Null until UpdateStatusIcon first runs; after that it holds either the missing-link key
        /// or "", never null.
        /// </summary>
        protected string m_refStatusIcon;

        public string StatusIcon
        {
            get { return m_refStatusIcon; }
            set
            {
                var refOldValue = m_refStatusIcon;

                if (ValidateStatusIconChange(refOldValue, value))
                {
                    m_refStatusIcon = value;
                    HandleStatusIconChanged(refOldValue, m_refStatusIcon);
                    NotifyPropertyChanged("StatusIcon");
                    RaiseStatusIconChanged(refOldValue, m_refStatusIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> StatusIconChanged;

        protected void RaiseStatusIconChanged(string refOldValue, string refNewValue)
        {
            if (StatusIconChanged != null)
            {
                StatusIconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStatusIconChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleStatusIconChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion // StatusIcon

        #region StatusIconOver (string)

        /// <summary>
        /// The hover counterpart of StatusIcon, always set together with it by UpdateStatusIcon.
        /// </summary>
        protected string m_refStatusIconOver;

        public string StatusIconOver
        {
            get { return m_refStatusIconOver; }
            set
            {
                var refOldValue = m_refStatusIconOver;

                if (ValidateStatusIconOverChange(refOldValue, value))
                {
                    m_refStatusIconOver = value;
                    HandleStatusIconOverChanged(refOldValue, m_refStatusIconOver);
                    NotifyPropertyChanged("StatusIconOver");
                    RaiseStatusIconOverChanged(refOldValue, m_refStatusIconOver);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> StatusIconOverChanged;

        protected void RaiseStatusIconOverChanged(string refOldValue, string refNewValue)
        {
            if (StatusIconOverChanged != null)
            {
                StatusIconOverChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStatusIconOverChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleStatusIconOverChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion // StatusIconOver

        #region IsSelected (bool)

        /// <summary>
        /// Starts false. The change hook is empty, so selection affects nothing else in this class
        /// beyond its own notifications.
        /// </summary>
        protected bool m_refIsSelected;

        public bool IsSelected
        {
            get
            {
                return m_refIsSelected;
            }
            set
            {
                var refOldValue = m_refIsSelected;

                if (ValidateIsSelectedChange(refOldValue, value))
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsSelectedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion // IsSelected

        #region IsRenaming (bool)

        /// <summary>
        /// While true, HandleIsRenamingChanged and OnResourceNameChanged keep CanBeDragged false.
        /// </summary>
        protected bool m_refIsRenaming;

        public bool IsRenaming
        {
            get
            {
                return m_refIsRenaming;
            }
            set
            {
                var refOldValue = m_refIsRenaming;

                if (ValidateIsRenamingChange(refOldValue, value))
                {
                    m_refIsRenaming = value;
                    HandleIsRenamingChanged(refOldValue, m_refIsRenaming);
                    NotifyPropertyChanged("IsRenaming");
                    RaiseIsRenamingChanged(refOldValue, m_refIsRenaming);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsRenamingChanged;

        protected void RaiseIsRenamingChanged(bool refOldValue, bool refNewValue)
        {
            if (IsRenamingChanged != null)
            {
                IsRenamingChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsRenamingChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsRenamingChanged(bool refOldValue, bool refNewValue)
        {
            // Example: starting a rename (true) forces false; ending it with Name "Chair" gives
            // true; ending it while Name is null or "" gives false. The check reads Name, which
            // comes from the resource.
            CanBeDragged = (refNewValue == false) && (!String.IsNullOrEmpty(Name));
        }

        #endregion // IsRenaming

        #region VisualState (PanelItemVisualState)

        /// <summary>
        /// Starts at the enum's default value, because the field has no initializer.
        /// </summary>
        protected PanelItemVisualState m_refVisualState;

        public PanelItemVisualState VisualState
        {
            get
            {
                return m_refVisualState;
            }
            set
            {
                var refOldValue = m_refVisualState;

                if (ValidateVisualStateChange(refOldValue, value))
                {
                    m_refVisualState = value;
                    HandleVisualStateChanged(refOldValue, m_refVisualState);
                    NotifyPropertyChanged("VisualState");
                    RaiseVisualStateChanged(refOldValue, m_refVisualState);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PanelItemVisualState> VisualStateChanged;

        protected void RaiseVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
            if (VisualStateChanged != null)
            {
                VisualStateChanged(this, new IFWPropertyChangedEventArgs<PanelItemVisualState>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateVisualStateChange(PanelItemVisualState refOldValue, PanelItemVisualState refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
        }

        #endregion // VisualState

        #region DateAdded (DateTime?)

        /// <summary>
        /// The MinValue initializer is overwritten by the constructor with the creation time, so it
        /// is seen only before construction finishes. Unlike most properties here, the setter
        /// raises only the general notification and no typed event.
        /// </summary>
        private DateTime? m_refDateAdded = DateTime.MinValue;

        /// <summary>
        /// Date when the content has been added
        /// </summary>
        public DateTime? DateAdded
        {
            get { return m_refDateAdded; }
            set
            {
                if (m_refDateAdded != value)
                {
                    m_refDateAdded = value;
                    NotifyPropertyChanged("DateAdded");
                }
            }
        }

        #endregion // DateAdded

        #region DoubleClickedCommand (IFWDelegateCommand)

        /// <summary>
        /// A plain property with no notification; HandleInsertCommandChanged assigns it.
        /// </summary>
        public IFWDelegateCommand DoubleClickedCommand { get; set; }

        #endregion // DoubleClickedCommand

        #region ClickedCommand (IFWDelegateCommand)

        public IFWDelegateCommand ClickedCommand { get; set; }

        #endregion // ClickedCommand

        #region RightClickedCommand (IFWDelegateCommand)

        /// <summary>
        /// A plain property with no notification; HandleShowPopupCommandChanged assigns it.
        /// </summary>
        public IFWDelegateCommand RightClickedCommand { get; set; }

        #endregion // RightClickedCommand

        #region InsertCommand (IFWDelegateCommand)

        /// <summary>
        /// Storing this also replaces DoubleClickedCommand through HandleInsertCommandChanged.
        /// </summary>
        protected IFWDelegateCommand m_refInsertCommand;

        public IFWDelegateCommand InsertCommand
        {
            get
            {
                return m_refInsertCommand;
            }
            set
            {
                var refOldValue = m_refInsertCommand;

                if (ValidateInsertCommandChange(refOldValue, value))
                {
                    m_refInsertCommand = value;
                    HandleInsertCommandChanged(refOldValue, m_refInsertCommand);
                    NotifyPropertyChanged("InsertCommand");
                    RaiseInsertCommandChanged(refOldValue, m_refInsertCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> InsertCommandChanged;

        protected void RaiseInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (InsertCommandChanged != null)
            {
                InsertCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateInsertCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleInsertCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Mirrors the insert command onto double-click. Assigning DoubleClickedCommand
            // directly later overrides this without changing InsertCommand.
            DoubleClickedCommand = refNewValue;
        }

        #endregion // InsertCommand

        #region ShowPopupCommand (IFWDelegateCommand)

        /// <summary>
        /// Storing this also replaces RightClickedCommand through HandleShowPopupCommandChanged.
        /// </summary>
        protected IFWDelegateCommand m_refShowPopupCommand;

        public IFWDelegateCommand ShowPopupCommand
        {
            get
            {
                return m_refShowPopupCommand;
            }
            set
            {
                var refOldValue = m_refShowPopupCommand;

                if (ValidateShowPopupCommandChange(refOldValue, value))
                {
                    m_refShowPopupCommand = value;
                    HandleShowPopupCommandChanged(refOldValue, m_refShowPopupCommand);
                    NotifyPropertyChanged("ShowPopupCommand");
                    RaiseShowPopupCommandChanged(refOldValue, m_refShowPopupCommand);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowPopupCommandChanged;

        protected void RaiseShowPopupCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (ShowPopupCommandChanged != null)
            {
                ShowPopupCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateShowPopupCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleShowPopupCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            // Mirrors the popup command onto right-click. As with insert, a later direct
            // assignment of RightClickedCommand replaces it without touching ShowPopupCommand.
            RightClickedCommand = refNewValue;
        }

        #endregion // ShowPopupCommand

        #endregion // properties

        #region cst

        /// <summary>
        /// Order matters: Resource is assigned before DraggedData, so subscriptions and icons are
        /// set up first. A null resource still yields a DraggedData list holding one null element.
        /// </summary>
        public ContentLibraryItemVM(IIFWServicesLocator refServicesLocator, DesignResourceDefinition resource)
        {
            ServicesLocator = refServicesLocator;
            Resource = resource;

            DraggedData = new List<DesignResourceDefinition>() { resource };

            // Stored in UTC, replacing the MinValue initializer.
            DateAdded = DateTime.UtcNow;
        }

        #endregion // cst

        #region methods

        #region Matching

        /// <summary>
        /// Checks if the name contains every word of a list. If all words are matching the result is true
        /// </summary>
        public bool Match(List<String> words)
        {
            // A null, empty or blank name never matches, even for an empty word list. With a real
            // name and an empty list, All returns true, so every named item matches.
            if (string.IsNullOrWhiteSpace(Name))
                return false;

            // Each word is a case-insensitive substring test and order is ignored. Example: Name
            // "Oak Dining Table" with words ["table", "OAK"] gives true, ["din"] gives true, and
            // ["table", "chair"] gives false. An empty word matches because IndexOf returns 0; a
            // null word makes IndexOf throw.
            return words.All(w => Name.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) != -1);
        }

        #endregion

        /// <summary>
        /// Called from HandleResourceChanged and OnResourceStatusChanged. Only NotFound gets the
        /// missing-link keys; any other status, or no resource, sets both icons to "". Repeated
        /// calls with an unchanged status raise nothing, because the validators reject equal
        /// strings.
        /// </summary>
        protected void UpdateStatusIcon()
        {
            if (Resource != null && Resource.Status == ResourceDefinitionStatus.NotFound)
            {
                StatusIcon = "MissingLinkStatusIcon";
                StatusIconOver = "MissingLinkStatusIconOver";
            }
            else
            {
                StatusIcon = "";
                StatusIconOver = "";
            }
        }

        #endregion // methods

        #region events

        /// <summary>
        /// The resource reports that its name changed; Name is re-read by bindings through the
        /// notification.
        /// </summary>
        private void OnResourceNameChanged(object sender, IFWPropertyChangedEventArgs<string> args)
        {
            NotifyPropertyChanged("Name");

            // Uses the event's new value rather than re-reading Name; a rename to "" while not
            // renaming makes the item undraggable.
            CanBeDragged = !IsRenaming && !String.IsNullOrEmpty(args.NewValue);
        }

        private void OnResourceThumbnailChanged(object sender, IFWPropertyChangedEventArgs<Uri> args)
        {
            NotifyPropertyChanged("Icon");
        }

        /// <summary>
        /// Besides refreshing the status icons, this re-notifies Icon and Name so bindings re-read
        /// both after any status change.
        /// </summary>
        private void OnResourceStatusChanged(object sender, IFWPropertyChangedEventArgs<ResourceDefinitionStatus> args)
        {
            UpdateStatusIcon();

            NotifyPropertyChanged("Icon");
            NotifyPropertyChanged("Name");
        }

        #endregion // events
    }
}
