/*
 * Wraps one design accelerator item as a panel entry in a tree view model, copying its title,
 * summary and image into bindable Name, Description and Icon properties. Most setters follow one
 * pattern: compare old and new, store, run a protected hook, raise NotifyPropertyChanged, and for
 * some also raise a typed changed event carrying both values. The download and cancel commands do
 * no work themselves; they raise bubbling tree events so that an ancestor in the tree can handle
 * them. Progress keeps a formatted percentage string in step, and Match filters items against
 * search words.
 */
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaNex.Composer.ViewModel
{
    public class DesignAcceleratorPanelItem : IFWTreeViewModel, IPanelItemVM
    {
        #region Tree events
        /// <summary>
        /// Shared static key for the download event. Bubbling routing sends it from this item up
        /// through its ancestors, so one handler placed higher in the tree can serve every item.
        /// </summary>
        public static IFWTreeEvent StartDownloadTreeEvent = new IFWTreeEvent("StartDownload", IFWRoutingMode.Bubbling);
        /// <summary>
        /// Handlers are stored by the base tree view model under the static key, not in a delegate
        /// field of this class.
        /// </summary>
        public event IFWTreeEventHandler<IFWTreeEventArgs<DesignAcceleratorPanelItem>> StartDownload
        {
            add { AddTreeEventHandler(StartDownloadTreeEvent, value); }
            remove { RemoveTreeEventHandler(StartDownloadTreeEvent, value); }
        }
        /// <summary>
        /// Raises the download event with the given item as payload; the command path passes this
        /// instance.
        /// </summary>
        protected void RaiseStartDownload(DesignAcceleratorPanelItem refObsoleteSequenceItemModel)
        {
            RaiseEvent(new IFWTreeEventArgs<DesignAcceleratorPanelItem>(StartDownloadTreeEvent, this, refObsoleteSequenceItemModel));
        }

        /// <summary>
        /// Key for the cancel event, also bubbling; its args hold only the event key and this item,
        /// with no separate payload.
        /// </summary>
        public static IFWTreeEvent CancelDownloadTreeEvent = new IFWTreeEvent("CancelDownload", IFWRoutingMode.Bubbling);
        public event IFWTreeEventHandler<IFWTreeEventArgs> CancelDownload
        {
            add { AddTreeEventHandler(CancelDownloadTreeEvent, value); }
            remove { RemoveTreeEventHandler(CancelDownloadTreeEvent, value); }
        }
        protected void RaiseCancelDownload()
        {
            RaiseEvent(new IFWTreeEventArgs(CancelDownloadTreeEvent, this));
        }

        #endregion


        #region fields

        #region Name
        /// <summary>
        /// The model name.
        /// Default value is an empty string  "".
        /// </summary>
        protected string m_refName = "";

        /// <summary>
        /// Get or set the model name.
        /// Default value is an empty string  "".
        /// </summary>
        public string Name
        {
            get { return m_refName; }
            set
            {
                string strOldValue = m_refName;
                // By default this passes only when the value differs, so assigning the same name
                // again raises no notification; the old value captured above lets the hook see
                // what was replaced.
                if (ValidateNameChange(m_refName, value))
                {
                    m_refName = value;
                    HandleNameChanged(strOldValue, m_refName);
                    NotifyPropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// Both hooks are virtual: a validator that returns false blocks the change entirely, and
        /// the handler runs after the field is stored but before the notification.
        /// </summary>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue) { return refOldValue != refRequestedValue; }
        protected virtual void HandleNameChanged(string refOldValue, string refNewValue) { }
        #endregion

        #region VisualState
        /// <summary>
        /// The item state.
        /// </summary>
        protected PanelItemVisualState m_refVisualState;

        /// <summary>
        /// Get or set the item state.
        /// </summary>
        public PanelItemVisualState VisualState
        {
            get { return m_refVisualState; }
            set
            {
                PanelItemVisualState refOldValue = m_refVisualState;
                // The order is store, hook, PropertyChanged, then VisualStateChanged, so
                // typed-event handlers see the hook's effects and the already updated binding.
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
        protected virtual bool ValidateVisualStateChange(PanelItemVisualState refOldValue, PanelItemVisualState refRequestedValue) { return refOldValue != refRequestedValue; }
        protected virtual void HandleVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue) { }
        #endregion

        #region Category
        /// <summary>
        /// The model Category.
        /// Default value is an empty string  "".
        /// </summary>
        protected string m_refCategory = "";

        /// <summary>
        /// Get or set the model Category.
        /// Default value is an empty string  "".
        /// </summary>
        public string Category
        {
            get { return m_refCategory; }
            set
            {
                // Plain equality check with no hook or typed event.
                if (m_refCategory != value)
                {
                    m_refCategory = value;
                    NotifyPropertyChanged("Category");
                }
            }
        }
        #endregion

        #region Icon
        /// <summary>
        /// The model icon.
        /// </summary>
        protected System.Uri m_refIcon;

        /// <summary>
        /// Get or set the model icon.
        /// </summary>
        public System.Uri Icon
        {
            get { return m_refIcon; }
            set
            {
                // Uri overloads the equality operators to compare addresses, so a new Uri for the
                // same address raises no notification.
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }
        #endregion

        #region Description
        /// <summary>
        /// The description of the item. This field is used as tooltip for this item in several possible views.
        /// </summary>
        protected string m_refDescription;

        /// <summary>
        /// Gives the description of the item. This field is used as tooltip for this item in several possible views.
        /// </summary>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string refOldValue = m_refDescription;
                // The field has no initializer and starts as null; if the item's Summary is null
                // this comparison fails, Description stays null, and Match then returns false.
                if (ValidateDescriptionChange(refOldValue, value))
                {
                    m_refDescription = value;
                    HandleDescriptionChanged(refOldValue, m_refDescription);
                    NotifyPropertyChanged("Description");
                    RaiseDescriptionChanged(refOldValue, m_refDescription);
                }
            }
        }
        /// <summary>
        /// Raised after NotifyPropertyChanged with both the old and new description, for listeners
        /// that need the previous text.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DescriptionChanged;
        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            if (DescriptionChanged != null)
            {
                DescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateDescriptionChange(string refOldValue, string refRequestedValue) { return refOldValue != refRequestedValue; }
        protected virtual void HandleDescriptionChanged(string refOldValue, string refNewValue) { }
        #endregion

        #region IsLoading
        /// <summary>
        /// The model IsLoading.
        /// Default value is false.
        /// </summary>
        protected bool m_refIsLoading;

        /// <summary>
        /// Get or set the model IsLoading.
        /// Default value is false.
        /// </summary>
        public bool IsLoading
        {
            get { return m_refIsLoading; }
            set
            {
                if (m_refIsLoading != value)
                {
                    m_refIsLoading = value;
                    NotifyPropertyChanged("IsLoading");
                }
            }
        }
        #endregion

        #region Progress
        /// <summary>
        /// The IsDisabled.
        /// Default value is false.
        /// </summary>
        protected bool m_refIsDisabled;

        /// <summary>
        /// Get or set the IsDisabled.
        /// Default value is false.
        /// </summary>
        public bool IsDisabled
        {
            get { return m_refIsDisabled; }
            set
            {
                // Plain flag guarded by an equality check; nothing in this class reads IsDisabled
                // or IsLoading.
                if (m_refIsDisabled != value)
                {
                    m_refIsDisabled = value;
                    NotifyPropertyChanged("IsDisabled");
                }
            }
        }
        /// <summary>
        /// The Progress.
        /// Default value is 0.
        /// </summary>
        protected int m_refProgress;

        /// <summary>
        /// Get or set the Progress.
        /// Default value is 0.
        /// </summary>
        public int Progress
        {
            get { return m_refProgress; }
            set
            {
                var oldvalue = m_refProgress;
                // No range check: any int is accepted. HandleProgressChanged runs before this
                // property's notification, so ProgressPercentage notifies first. Setting 42 yields
                // 42%, and 150 yields 150%.
                if (oldvalue != value)
                {
                    m_refProgress = value;
                    HandleProgressChanged(oldvalue, m_refProgress);
                    NotifyPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Keeps the display string in step with Progress by appending a percent sign. It is not
        /// virtual, so derived classes cannot change the format.
        /// </summary>
        protected void HandleProgressChanged(int oldValue, int newValue)
        {
            ProgressPercentage = newValue + "%";
        }

        /// <summary>
        /// Starts as 0% to match the initial Progress of 0; writing the field directly skips the
        /// change notification.
        /// </summary>
        public string m_refProgressPercentage = "0%";

        public string ProgressPercentage
        {
            get
            {
                return m_refProgressPercentage;
            }
            set
            {
                var oldvalue = m_refProgressPercentage;
                if (oldvalue != value)
                {
                    m_refProgressPercentage = value;
                    NotifyPropertyChanged("ProgressPercentage");
                }
            }
        }

        #endregion

        #region Item
        /// <summary>
        /// The Item.
        /// </summary>
        protected DesignAcceleratorItem m_refItem;

        /// <summary>
        /// Get or set the Item.
        /// </summary>
        public DesignAcceleratorItem Item
        {
            get { return m_refItem; }
            set
            {
                DesignAcceleratorItem refOldValue = m_refItem;
                // The hook, PropertyChanged and ItemChanged run in that order. Name, Description
                // and Icon are copied from the item only in the constructor and are not resynced
                // when Item changes later.
                if (ValidateItemChange(refOldValue, value))
                {
                    m_refItem = value;
                    HandleItemChanged(refOldValue, m_refItem);
                    NotifyPropertyChanged("Item");
                    RaiseItemChanged(refOldValue, m_refItem);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<DesignAcceleratorItem> ItemChanged;
        protected void RaiseItemChanged(DesignAcceleratorItem refOldValue, DesignAcceleratorItem refNewValue)
        {
            if (ItemChanged != null)
            {
                ItemChanged(this, new IFWPropertyChangedEventArgs<DesignAcceleratorItem>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// By default a change passes only when the operator != reports a difference; override to
        /// veto or restrict replacement of the wrapped item.
        /// </summary>
        protected virtual bool ValidateItemChange(DesignAcceleratorItem refOldValue, DesignAcceleratorItem refRequestedValue) { return refOldValue != refRequestedValue; }
        protected virtual void HandleItemChanged(DesignAcceleratorItem refOldValue, DesignAcceleratorItem refNewValue) { }
        #endregion


        #endregion

        #region commands
        #region observed command

        #region DownloadCommand
        /// <summary>
        /// Assigned in the constructor; the property is virtual, so a derived class can expose a
        /// different command.
        /// </summary>
        protected IFWDelegateCommand m_cmdDownloadCommand;
        public virtual IFWDelegateCommand DownloadCommand { get { return m_cmdDownloadCommand; } }
        /// <summary>
        /// Does no download work itself; it raises StartDownload with this item so that a handler
        /// further up the tree performs it.
        /// </summary>
        protected void ExecuteDownloadCommand(object objArguments)
        {
            RaiseStartDownload(this);
        }
        /// <summary>
        /// Always enabled; a derived class can override this to disable the command.
        /// </summary>
        protected virtual bool CanExecuteDownloadCommand(object objArguments) { return true; }
        #endregion

        #region Cancel

        protected IFWDelegateCommand m_cmdCancelCommand;
        public virtual IFWDelegateCommand CancelCommand { get { return m_cmdCancelCommand; } }
        /// <summary>
        /// Raises the cancel tree event; stopping any transfer is left to whoever handles it.
        /// </summary>
        protected void ExecuteCancelCommand(object objArguments)
        {
            RaiseCancelDownload();
        }
        protected virtual bool CanExecuteCancelCommand(object objArguments) { return true; }
        #endregion

        #endregion
        #endregion

        #region constructor
        /// <summary>
        /// Item is assigned first, then the display fields are copied from it. A null refItem
        /// throws at refItem.Title, and new Uri throws if Image is null or is not a valid absolute
        /// URI. Because the setters call virtual hooks, overrides in a derived class run here
        /// before that class's constructor body.
        /// </summary>
        public DesignAcceleratorPanelItem(DesignAcceleratorItem refItem)
        {
            Item = refItem;
            Name = refItem.Title;
            Description = refItem.Summary;
            Icon = new Uri(refItem.Image);
            // Null differs from the initial empty string, so this assignment stores null and
            // notifies.
            Category = null;

            // Stores the value and notifies only if Normal differs from the field's default enum
            // value.
            VisualState = PanelItemVisualState.Normal;

            // The commands are created last, so DownloadCommand and CancelCommand are still null
            // while the setters above run.
            m_cmdDownloadCommand = new IFWDelegateCommand(ExecuteDownloadCommand, CanExecuteDownloadCommand);
            m_cmdCancelCommand = new IFWDelegateCommand(ExecuteCancelCommand, CanExecuteCancelCommand);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Returns true only when every word occurs case-insensitively as a substring of Name or of
        /// Description, and the words may be spread across both. For example, pump and valve
        /// against Name Pump Station and Description Controls the valve gives true, while pump and
        /// motor gives false. An empty list gives true, an empty word matches anything, a null word
        /// throws at ToLower, and a null Name or Description gives false.
        /// </summary>
        public bool Match(List<string> words)
        {
            if (Name != null && Description != null)
            {
                // ToLower uses the current culture, and both sides are lowered the same way before
                // Contains compares them.
                var name = Name.ToLower();
                var description = Description.ToLower();
                foreach (var word in words)
                {
                    var search = word.ToLower();
                    if (!name.Contains(search) && !description.Contains(search))
                        return false;
                }
                return true;
            }
            return false;
        }

        #endregion
    }

    /// <summary>
    /// Adds nothing to TemplateItem; it gives design accelerator entries their own type for the
    /// collection and the panel item.
    /// </summary>
    public class DesignAcceleratorItem : TemplateItem
    {
    }
}
