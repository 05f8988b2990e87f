using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Attributes;
using System.ComponentModel;

namespace SpaceContent.Plugin.Composer.ViewModel
{
    /// <summary>
    /// Base view model for tree nodes. Every tracked property follows the same order: the Validate
    /// hook may veto the change, the field is stored, the Handle hook runs, then
    /// NotifyPropertyChanged, and finally the typed changed event carrying the old and new values.
    /// Derived classes override the Validate and Handle hooks rather than the setters.
    /// </summary>
    public abstract class BaseNodeVM : IFWViewModel
    {
        #region ServicesLocator

        protected IIFWServicesLocator m_refServicesLocator;

        /// <summary>
        /// Gets or sets the services locator.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get { return m_refServicesLocator; }
            set
            {
                IIFWServicesLocator refOldValue = m_refServicesLocator;

                if (m_refServicesLocator != value)
                {
                    m_refServicesLocator = value;
                    // The hook runs before NotifyPropertyChanged and the ServicesLocatorChanged
                    // event, so listeners only see the new locator after this node has
                    // re-subscribed to its selection service.
                    HandleServicesLocatorChanged(refOldValue, m_refServicesLocator);
                    NotifyPropertyChanged("ServicesLocator");
                    RaiseServicesLocatorChanged(refOldValue, m_refServicesLocator);
                }
            }
        }

        /// <summary>
        /// Occurs when [services locator changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        /// <summary>
        /// Raises the services locator changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // This checks for null and raises directly on the field, so it assumes the event is
            // raised on a single thread, like the other Raise methods here.
            if (ServicesLocatorChanged != null)
            {
                ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
            }
        }

        #endregion

        public BaseNodeVM(IIFWServicesLocator servicesLocator)
            : base()
        {
            // Assigning through the property rather than the field makes the setter subscribe this
            // node to the selection service. Because the field starts null, any non-null locator
            // passes the change check. The setter calls the virtual HandleServicesLocatorChanged,
            // so an override runs here before the derived constructor body.
            ServicesLocator = servicesLocator;
        }

        #region IsSelected

        /// <summary>
        /// Local state only. Changing it does not itself tell the selection service; a derived
        /// class would do that from HandleIsSelectedChanged.
        /// </summary>
        protected bool m_refIsSelected = false;

        /// <summary>
        /// Gets or sets whether the content is selected.
        /// </summary>
        [IFWShowHeader(true)]
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWEditable(true)]
        public virtual bool IsSelected
        {
            get { return m_refIsSelected; }
            set
            {
                bool refOldValue = m_refIsSelected;

                // The default validator only rejects an unchanged value, so setting the same value
                // raises no notification. An override that returns true for equal values would
                // raise events even though nothing changed.
                if (ValidateIsSelectedChange(refOldValue, value))
                {
                    m_refIsSelected = value;
                    HandleIsSelectedChanged(refOldValue, m_refIsSelected);
                    NotifyPropertyChanged("IsSelected");
                    RaiseIsSelectedChanged(refOldValue, m_refIsSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when [is selected changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsSelectedChanged;

        /// <summary>
        /// Raises the is selected changed.
        /// </summary>
        /// <param name="refOldValue">if set to <c>true</c> [ref old value].</param>
        /// <param name="refNewValue">if set to <c>true</c> [ref new value].</param>
        protected void RaiseIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsSelectedChanged != null)
            {
                IsSelectedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region IsExpanded

        /// <summary>
        /// Nodes start expanded, so a freshly built tree shows its children until something
        /// collapses it.
        /// </summary>
        protected bool m_refIsExpanded = true;

        /// <summary>
        /// Gets or sets whether the content is expanded.
        /// </summary>
        [IFWShowHeader(true)]
        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWEditable(true)]
        public virtual bool IsExpanded
        {
            get { return m_refIsExpanded; }
            set
            {
                bool refOldValue = m_refIsExpanded;

                if (ValidateIsExpandedChange(refOldValue, value))
                {
                    m_refIsExpanded = value;
                    HandleIsExpandedChanged(refOldValue, m_refIsExpanded);
                    NotifyPropertyChanged("IsExpanded");
                    RaiseIsExpandedChanged(refOldValue, m_refIsExpanded);
                }
            }
        }

        /// <summary>
        /// Occurs when [is expanded changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsExpandedChanged;

        /// <summary>
        /// Raises the is expanded changed.
        /// </summary>
        /// <param name="refOldValue">if set to <c>true</c> [ref old value].</param>
        /// <param name="refNewValue">if set to <c>true</c> [ref new value].</param>
        protected void RaiseIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsExpandedChanged != null)
            {
                IsExpandedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Level

        /// <summary>
        /// Zero is the starting depth. The base class never derives it from ParentNode, so whoever
        /// builds the tree must set it.
        /// </summary>
        int m_refLevel = 0;

        /// <summary>
        /// Level
        /// </summary>
        public virtual int Level
        {
            get { return m_refLevel; }
            set
            {
                int refOldValue = m_refLevel;

                if (ValidateLevelChange(refOldValue, value))
                {
                    m_refLevel = value;
                    HandleLevelChanged(refOldValue, m_refLevel);
                    NotifyPropertyChanged("Level");
                    RaiseLevelChanged(refOldValue, m_refLevel);
                }
            }
        }

        /// <summary>
        /// Occurs when [level changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> LevelChanged;

        /// <summary>
        /// Raises the level changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseLevelChanged(int refOldValue, int refNewValue)
        {
            if (LevelChanged != null)
            {
                LevelChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the level change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns></returns>
        protected virtual bool ValidateLevelChange(int refOldValue, int refRequestedValue)
        {
            // Any int is accepted, including negative values; only an unchanged value is refused.
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the level changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleLevelChanged(int refOldValue, int refNewValue)
        {
        }

        #endregion

        /// <summary>
        /// Icon and IconOver hold resource key names, not images. They have no Validate or Handle
        /// hooks and no typed changed events, only NotifyPropertyChanged when the value differs.
        /// </summary>
        protected string m_refIcon = "SmallIFWPluginIcon";
        /// <summary>
        /// The plugin icon
        /// </summary>
        public string Icon
        {
            get { return m_refIcon; }
            set
            {
                if (m_refIcon != value)
                {
                    m_refIcon = value;
                    NotifyPropertyChanged("Icon");
                }
            }
        }

        protected string m_refIconOver = "SmallIFWPluginIconOver";
        /// <summary>
        /// The plugin icon mouse over
        /// </summary>
        public string IconOver
        {
            get { return m_refIconOver; }
            set
            {
                if (m_refIconOver != value)
                {
                    m_refIconOver = value;
                    NotifyPropertyChanged("IconOver");
                }
            }
        }

        protected BaseNodeVM m_refParentNode = null;
        /// <summary>
        ///Gets or sets the parent node of this node.
        /// </summary>
        public BaseNodeVM ParentNode
        {
            get { return m_refParentNode; }
            set
            {
                BaseNodeVM refOldValue = m_refParentNode;

                // Only the reference changes here. The base class does not add this node to the
                // new parent's children, remove it from the old parent, or update Level to match.
                if (ValidateParentNodeChange(refOldValue, value))
                {
                    m_refParentNode = value;
                    HandleParentNodeChanged(refOldValue, m_refParentNode);
                    NotifyPropertyChanged("ParentNode");
                    RaiseParentNodeChanged(refOldValue, m_refParentNode);
                }
            }
        }

        /// <summary>
        /// Occurs when [parent node changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<BaseNodeVM> ParentNodeChanged;

        /// <summary>
        /// Raises the parent node changed.
        /// </summary>
        /// <param name="refOldValue">The reference old value.</param>
        /// <param name="refNewValue">The reference new value.</param>
        protected void RaiseParentNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
            if (ParentNodeChanged != null)
            {
                ParentNodeChanged(this, new IFWPropertyChangedEventArgs<BaseNodeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate if ParentNode can change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refRequestedValue"></param>
        protected virtual bool ValidateParentNodeChange(BaseNodeVM refOldValue, BaseNodeVM refRequestedValue)
        {
            // Compared by reference, so null is an accepted value and detaches the node.
            // Reassigning the same parent raises nothing.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle ParentNode change
        /// </summary>
        /// <param name="refOldValue"></param>
        /// <param name="refNewValue"></param>
        protected virtual void HandleParentNodeChanged(BaseNodeVM refOldValue, BaseNodeVM refNewValue)
        {
        }

        #region handle events

        /// <summary>
        /// Called when [selection service item selected].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWGenericEventArgs{ISelectableObject}" /> instance containing the event data.</param>
        protected virtual void OnSelectionServiceItemSelected(object sender, IFWGenericEventArgs<SellaNex.Composer.Contracts.Services.ISelectableObject> e)
        {
        }

        /// <summary>
        /// Called when [selection service item unselected].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="IFWGenericEventArgs{ISelectableObject}" /> instance containing the event data.</param>
        protected virtual void OnSelectionServiceItemUnselected(object sender, IFWGenericEventArgs<SellaNex.Composer.Contracts.Services.ISelectableObject> e)
        {
        }

        /// <summary>
        /// Handles the services locator changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // Detaches from the selection service of the old locator before attaching to the new
            // one, so a node never receives selection events from a locator it no longer uses.
            // Each Resolve call is made separately for the old and new locator; if either locator
            // cannot resolve the selection service, the call fails before the rest of the swap
            // completes.
            if (refOldValue != null)
            {
                refOldValue.Resolve<SellaNex.Composer.Contracts.Services.ISelectionService>().ItemSelected -= OnSelectionServiceItemSelected;
                refOldValue.Resolve<SellaNex.Composer.Contracts.Services.ISelectionService>().ItemUnselected -= OnSelectionServiceItemUnselected;
            }
            if (refNewValue != null)
            {
                refNewValue.Resolve<SellaNex.Composer.Contracts.Services.ISelectionService>().ItemSelected += OnSelectionServiceItemSelected;
                refNewValue.Resolve<SellaNex.Composer.Contracts.Services.ISelectionService>().ItemUnselected += OnSelectionServiceItemUnselected;
            }
        }

        /// <summary>
        /// Handles the is selected changed.
        /// </summary>
        /// <param name="refOldValue">if set to <c>true</c> [ref old value].</param>
        /// <param name="refNewValue">if set to <c>true</c> [ref new value].</param>
        protected virtual void HandleIsSelectedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Validates the is selected change.
        /// </summary>
        /// <param name="refOldValue">if set to <c>true</c> [ref old value].</param>
        /// <param name="refRequestedValue">if set to <c>true</c> [ref requested value].</param>
        /// <returns>
        ///   <c>true</c> if validate is selected change is valid; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateIsSelectedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the is expanded changed.
        /// </summary>
        /// <param name="refOldValue">if set to <c>true</c> [ref old value].</param>
        /// <param name="refNewValue">if set to <c>true</c> [ref new value].</param>
        protected virtual void HandleIsExpandedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Validates the is expanded change.
        /// </summary>
        /// <param name="refOldValue">if set to <c>true</c> [ref old value].</param>
        /// <param name="refRequestedValue">if set to <c>true</c> [ref requested value].</param>
        /// <returns>
        ///   <c>true</c> if validate is expanded change is valid; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateIsExpandedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        public override void Dispose()
        {
            // Setting the locator to null runs HandleServicesLocatorChanged with a null new value,
            // which unsubscribes from the selection service; without this the service would keep
            // the node alive through its event handlers. This must happen before base.Dispose.
            ServicesLocator = null;
            base.Dispose();
        }

        #endregion
    }
}
