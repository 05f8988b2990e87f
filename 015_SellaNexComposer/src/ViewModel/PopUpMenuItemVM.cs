/*
 * Holds the data for one pop-up menu entry as a view-model node: header text, icon, check,
 * separator, submenu and visibility flags, tooltip, gesture text, a tag, a command, an info
 * object, and child entries of the same type, so entries nest into a tree. Each typed property's
 * setter writes its backing field, calls NotifyPropertyChanged with the property name, then raises
 * its own typed event carrying the old and new values. Items, IsSubmenuOpen, IsVisible and
 * InputGestureText also call a protected virtual hook before notifying. Subclasses change
 * behaviour by overriding those hooks, and the constructor already runs the Items path once.
 */
using SellaNex.Attributes;
using System.ComponentModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Composer.Contracts.Services;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// The string and bool setters do not compare the old and new values, so assigning the same
    /// value still sends both notifications. Only Items, MenuItemCommand and MenuItemInfos skip an
    /// unchanged assignment.
    /// </summary>
    public class PopUpMenuItemVM : IFWViewModel
    {
        #region Properties

        #region Header

        /// <summary>
        /// Starts as an empty string rather than null, and Icon and Tag do the same, while ToolTip
        /// and InputGestureText start as null.
        /// </summary>
        protected string m_refHeader = "";

        /// <summary>
        /// Gets or sets the PopUpMenuItem Header.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual string Header
        {
            get
            {
                return m_refHeader;
            }
            set
            {
                // The old value is captured before the write so HeaderChanged can report both
                // sides. For example, changing "Open" to "Save" raises it with old "Open" and new
                // "Save".
                var refOldValue = m_refHeader;
                m_refHeader = value;
                // The name-based notification is sent first and the typed event second, so
                // HeaderChanged handlers run after it, and both fire even when the value is
                // unchanged.
                NotifyPropertyChanged("Header");
                RaiseHeaderChanged(refOldValue, m_refHeader);
            }
        }

        public event IFWPropertyChangedEventHandler<string> HeaderChanged;

        /// <summary>
        /// This is the pattern every Raise method follows: it does nothing when there are no
        /// subscribers, otherwise it calls them with this item as sender and an args object holding
        /// the old and new values.
        /// </summary>
        protected void RaiseHeaderChanged(string refOldValue, string refNewValue)
        {
            if (HeaderChanged != null)
            {
                HeaderChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Items

        /// <summary>
        /// The constructor installs an empty collection, so this is null only during construction
        /// or if a caller later assigns null.
        /// </summary>
        protected IFWObservableCollection<PopUpMenuItemVM> m_refItems;

        /// <summary>
        /// Gets or sets the PopUpMenuItem Items.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true), IFWRegisterChildrenCollection]
        public virtual IFWObservableCollection<PopUpMenuItemVM> Items
        {
            get
            {
                return m_refItems;
            }
            set
            {
                var refOldValue = m_refItems;
                // ValidateItemsChange gates the whole setter: when it returns false, nothing is
                // stored and no hook or event fires. The base rule rejects the same collection
                // reference, so reassigning the current list is a no-op.
                if (ValidateItemsChange(refOldValue, value))
                {
                    m_refItems = value;
                    // The hook runs after the field holds the new collection but before any
                    // notification, so an override sees the final state before listeners react.
                    HandleItemsChanged(refOldValue, m_refItems);
                    NotifyPropertyChanged("Items");
                    // Setting Items to null passes the base validation when a collection was
                    // present, so subscribers may receive a null new value.
                    RaiseItemsChanged(refOldValue, m_refItems);
                }
            }
        }

        /// <summary>
        /// This is the typed counterpart of the Items notification and fires only when
        /// ValidateItemsChange accepted the new collection.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<PopUpMenuItemVM>> ItemsChanged;

        protected void RaiseItemsChanged(IFWObservableCollection<PopUpMenuItemVM> refOldValue, IFWObservableCollection<PopUpMenuItemVM> refNewValue)
        {
            if (ItemsChanged != null)
            {
                ItemsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<PopUpMenuItemVM>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Icon

        protected string m_refIcon = "";

        /// <summary>
        /// Gets or sets the PopUpMenuItem Icon.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual string Icon
        {
            get
            {
                return m_refIcon;
            }
            set
            {
                var refOldValue = m_refIcon;
                m_refIcon = value;
                NotifyPropertyChanged("Icon");
                RaiseIconChanged(refOldValue, m_refIcon);
            }
        }

        public event IFWPropertyChangedEventHandler<string> IconChanged;

        protected void RaiseIconChanged(string refOldValue, string refNewValue)
        {
            if (IconChanged != null)
            {
                IconChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsCheckable

        /// <summary>
        /// IsCheckable, IsChecked, IsSeparator and IsSubmenuOpen have no initializer and so all
        /// default to false.
        /// </summary>
        protected bool m_refIsCheckable;

        /// <summary>
        /// Gets or sets the PopUpMenuItem IsCheckable.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual bool IsCheckable
        {
            get
            {
                return m_refIsCheckable;
            }
            set
            {
                var refOldValue = m_refIsCheckable;
                m_refIsCheckable = value;
                NotifyPropertyChanged("IsCheckable");
                RaiseIsCheckableChanged(refOldValue, m_refIsCheckable);
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsCheckableChanged;

        protected void RaiseIsCheckableChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCheckableChanged != null)
            {
                IsCheckableChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsChecked

        protected bool m_refIsChecked;

        /// <summary>
        /// Gets or sets the PopUpMenuItem IsChecked.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual bool IsChecked
        {
            get
            {
                return m_refIsChecked;
            }
            set
            {
                var refOldValue = m_refIsChecked;
                // No link to IsCheckable is enforced here, so IsChecked can be true while
                // IsCheckable is false.
                m_refIsChecked = value;
                NotifyPropertyChanged("IsChecked");
                RaiseIsCheckedChanged(refOldValue, m_refIsChecked);
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsCheckedChanged;

        protected void RaiseIsCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsCheckedChanged != null)
            {
                IsCheckedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsSeparator

        protected bool m_refIsSeparator;

        /// <summary>
        /// Gets or sets the PopUpMenuItem IsSeparator.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual bool IsSeparator
        {
            get
            {
                return m_refIsSeparator;
            }
            set
            {
                var refOldValue = m_refIsSeparator;
                // Setting the flag leaves Header, Items and the command untouched; the value is
                // only stored and announced.
                m_refIsSeparator = value;
                NotifyPropertyChanged("IsSeparator");
                RaiseIsSeparatorChanged(refOldValue, m_refIsSeparator);
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSeparatorChanged;

        protected void RaiseIsSeparatorChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSeparatorChanged != null)
            {
                IsSeparatorChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsSubmenuOpen

        protected bool m_refIsSubmenuOpen;

        /// <summary>
        /// Gets or sets the PopUpMenuItem IsSubmenuOpen.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual bool IsSubmenuOpen
        {
            get
            {
                return m_refIsSubmenuOpen;
            }
            set
            {
                var refOldValue = m_refIsSubmenuOpen;
                m_refIsSubmenuOpen = value;
                // HandleIsSubmenuOpenChanged runs before both notifications, so an override acts
                // on the new state before NotifyPropertyChanged and IsSubmenuOpenChanged reach
                // listeners. It is called even when the value did not change.
                HandleIsSubmenuOpenChanged(refOldValue, m_refIsSubmenuOpen);
                NotifyPropertyChanged("IsSubmenuOpen");
                RaiseIsSubmenuOpenChanged(refOldValue, m_refIsSubmenuOpen);
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsSubmenuOpenChanged;

        protected void RaiseIsSubmenuOpenChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSubmenuOpenChanged != null)
            {
                IsSubmenuOpenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsVisible

        /// <summary>
        /// Unlike the other flags this defaults to true, so a new item is visible without any
        /// setup.
        /// </summary>
        protected bool m_refIsVisible = true;

        /// <summary>
        /// Gets or sets the PopUpMenuItem IsVisible.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual bool IsVisible
        {
            get
            {
                return m_refIsVisible;
            }
            set
            {
                var refOldValue = m_refIsVisible;
                m_refIsVisible = value;
                // The order is the same as for IsSubmenuOpen: field written, hook called, then the
                // name-based and the typed notifications.
                HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                NotifyPropertyChanged("IsVisible");
                RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

        protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsVisibleChanged != null)
            {
                IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ToolTip

        /// <summary>
        /// With no initializer, the tooltip is null until it is assigned.
        /// </summary>
        protected string m_refToolTip;

        /// <summary>
        /// Gets or sets the PopUpMenuItem ToolTip.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual string ToolTip
        {
            get
            {
                return m_refToolTip;
            }
            set
            {
                var refOldValue = m_refToolTip;
                m_refToolTip = value;
                NotifyPropertyChanged("ToolTip");
                RaiseToolTipChanged(refOldValue, m_refToolTip);
            }
        }

        public event IFWPropertyChangedEventHandler<string> ToolTipChanged;

        protected void RaiseToolTipChanged(string refOldValue, string refNewValue)
        {
            if (ToolTipChanged != null)
            {
                ToolTipChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region InputGestureText

        protected string m_refInputGestureText;

        /// <summary>
        /// Gets or sets the PopUpMenuItem InputGestureText.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual string InputGestureText
        {
            get
            {
                return m_refInputGestureText;
            }
            set
            {
                var refOldValue = m_refInputGestureText;
                m_refInputGestureText = value;
                // This is the only string property with a hook; it receives the old and new text,
                // which may both be null on a fresh item.
                HandleInputGestureTextChanged(refOldValue, m_refInputGestureText);
                NotifyPropertyChanged("InputGestureText");
                RaiseInputGestureTextChanged(refOldValue, m_refInputGestureText);
            }
        }

        public event IFWPropertyChangedEventHandler<string> InputGestureTextChanged;

        protected void RaiseInputGestureTextChanged(string refOldValue, string refNewValue)
        {
            if (InputGestureTextChanged != null)
            {
                InputGestureTextChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Tag

        /// <summary>
        /// A free-form string stored with the item; this class only returns it from the getter and
        /// never interprets it.
        /// </summary>
        protected string m_refTag = "";

        /// <summary>
        /// Gets or sets the PopUpMenuItem Tag.
        /// </summary>
        [IFWViewModelInterfaceProperty, IFWShowHeader(true), IFWEditable(true), Browsable(true)]
        public virtual string Tag
        {
            get
            {
                return m_refTag;
            }
            set
            {
                var refOldValue = m_refTag;
                m_refTag = value;
                NotifyPropertyChanged("Tag");
                RaiseTagChanged(refOldValue, m_refTag);
            }
        }

        public event IFWPropertyChangedEventHandler<string> TagChanged;

        protected void RaiseTagChanged(string refOldValue, string refNewValue)
        {
            if (TagChanged != null)
            {
                TagChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }


        #endregion
        /// <summary>
        /// Unlike the typed properties, this one ignores an assignment of the instance it already
        /// holds and raises no typed event, only NotifyPropertyChanged.
        /// </summary>
        public IFWDelegateCommand MenuItemCommand
        {
            get
            {
                return (m_refMenuItemCommand);
            }
            set
            {
                // Assigning the instance already held sends no notification.
                if (m_refMenuItemCommand != value)
                {
                    m_refMenuItemCommand = value;
                    NotifyPropertyChanged("MenuItemCommand");
                }
            }
        }

        /// <summary>
        /// Starts as null, so the item carries no command until one is assigned.
        /// </summary>
        protected IFWDelegateCommand m_refMenuItemCommand;

        /// <summary>
        /// Follows the same change-guarded pattern as MenuItemCommand and holds a
        /// PopUpMenuItemInfos object whose contents this class does not inspect.
        /// </summary>
        public PopUpMenuItemInfos MenuItemInfos
        {
            get
            {
                return (m_refMenuItemInfos);
            }
            set
            {
                if (m_refMenuItemInfos != value)
                {
                    m_refMenuItemInfos = value;
                    NotifyPropertyChanged("MenuItemInfos");
                }
            }
        }

        protected PopUpMenuItemInfos m_refMenuItemInfos;
       

        #endregion

        #region Constructor

        /// <summary>
        /// Allows to create an instance.
        /// </summary>
        public PopUpMenuItemVM()
        {
            // Goes through the Items setter rather than the field, so ValidateItemsChange and
            // HandleItemsChanged run here with a null old value. An override in a subclass
            // executes during base construction, before that subclass's constructor body.
            Items = new IFWObservableCollection<PopUpMenuItemVM>();
        }

        #endregion

        #region Methods

        #region On[PropertyName]AttributeChanged

        /// <summary>
        /// Empty in the base class. Only the Items setter calls it, after a successful validation,
        /// passing the previous collection (null on the constructor call) and the new one.
        /// </summary>
        protected virtual void HandleItemsChanged(IFWObservableCollection<PopUpMenuItemVM> refOldValue, IFWObservableCollection<PopUpMenuItemVM> refNewValue)
        {
        }

        protected virtual bool ValidateItemsChange(IFWObservableCollection<PopUpMenuItemVM> refOldValue, IFWObservableCollection<PopUpMenuItemVM> refRequestedValue)
        {
            // This is a reference comparison, so a different collection with identical contents
            // still counts as a change. For example, old A with requested A gives false, and old
            // null with a requested new list gives true.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Empty extension point, called by the IsSubmenuOpen setter after the field is updated and
        /// before NotifyPropertyChanged, with unchanged values too.
        /// </summary>
        protected virtual void HandleIsSubmenuOpenChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Empty extension point called by the IsVisible setter in the same position: after the
        /// write, before both notifications.
        /// </summary>
        protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Empty extension point called by the InputGestureText setter after the write and before
        /// both notifications; either argument may be null.
        /// </summary>
        protected virtual void HandleInputGestureTextChanged(string refOldValue, string refNewValue)
        {
        }

        #endregion

        #endregion
    }
}
