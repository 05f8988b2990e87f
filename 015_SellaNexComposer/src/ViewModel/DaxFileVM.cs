using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Licensing;
using System.Windows;
using System.Windows.Input;
using SellaNex.Maths;

namespace SellaNex.Composer.ViewModel
{
    /// <summary>
    /// View model for one template file in the side panel. Its text fields come from the stored
    /// summary through Refresh, and it hands itself over as drag data. Every property setter
    /// follows the same order: validate, store, call the Handle hook, raise NotifyPropertyChanged,
    /// then raise the typed change event.
    /// </summary>
    public class DaxFileVM : IFWViewModel, IIFWServicesClient, IDraggablePanelItemVM
    {
        /// <summary>
        /// Gets or sets the services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        protected string m_refName = null;

        /// <summary>
        /// Gets or sets the M_refName.
        /// </summary>
        /// <value>
        /// The M_refName.
        /// </value>
        public string Name
        {
            get { return m_refName; }
            set 
            {
                string refOldValue = this.m_refName;
                // A change is accepted only when the value differs. Assigning an equal string does
                // nothing, so it triggers no hook and no notification.
                if (this.ValidateNameChange(refOldValue, value))
                {
                    this.m_refName = value;
                    // The hook runs before any listener is told about the change. Anything it
                    // derives from the new value is therefore already set when bindings and
                    // NameChanged handlers run.
                    this.HandleNameChanged(refOldValue, this.m_refName);
                    base.NotifyPropertyChanged("Name");
                    this.RaiseNameChanged(refOldValue, this.m_refName);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refName has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> NameChanged;

        /// <summary>
        /// Raises the event NameChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (this.NameChanged != null)
            {
                this.NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refName.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refName is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateNameChange(string refOldValue, string refRequestedValue)
        {
            // Strings are compared by value, so two distinct but equal strings count as no change.
            // Null and a non-null value always count as different.
            return refOldValue != refRequestedValue;
        }

        protected string m_refDescription = null;

        /// <summary>
        /// Gets or sets the M_refDescription.
        /// </summary>
        /// <value>
        /// The M_refDescription.
        /// </value>
        public string Description
        {
            get { return m_refDescription; }
            set
            {
                string refOldValue = this.m_refDescription;
                if (this.ValidateDescriptionChange(refOldValue, value))
                {
                    this.m_refDescription = value;
                    this.HandleDescriptionChanged(refOldValue, this.m_refDescription);
                    base.NotifyPropertyChanged("Description");
                    this.RaiseDescriptionChanged(refOldValue, this.m_refDescription);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refDescription has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> DescriptionChanged;

        /// <summary>
        /// Raises the event DescriptionChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseDescriptionChanged(string refOldValue, string refNewValue)
        {
            if (this.DescriptionChanged != null)
            {
                this.DescriptionChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refDescription.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refDescription is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateDescriptionChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected string m_refStencilFilePath = null;

        /// <summary>
        /// Gets or sets the M_refStencilFilePath.
        /// </summary>
        /// <value>
        /// The M_refStencilFilePath.
        /// </value>
        public string StencilFilePath
        {
            get { return m_refStencilFilePath; }

            set
            {
                string refOldValue = this.m_refStencilFilePath;
                // StencilFilePath is the key Refresh, GetMashUp and GetMashUpSummary pass to the
                // stencils service. Changing it does not reload the summary; Refresh has to be
                // called for that.
                if (this.ValidateStencilFilePathChange(refOldValue, value))
                {
                    this.m_refStencilFilePath = value;
                    this.HandleStencilFilePathChanged(refOldValue, this.m_refStencilFilePath);
                    base.NotifyPropertyChanged("StencilFilePath");
                    this.RaiseStencilFilePathChanged(refOldValue, this.m_refStencilFilePath);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refStencilFilePath has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> StencilFilePathChanged;

        /// <summary>
        /// Raises the event StencilFilePathChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseStencilFilePathChanged(string refOldValue, string refNewValue)
        {
            if (this.StencilFilePathChanged != null)
            {
                this.StencilFilePathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refStencilFilePath.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refStencilFilePath is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateStencilFilePathChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected string m_refStencilFileName = null;

        /// <summary>
        /// Gets or sets the M_refStencilFileName.
        /// </summary>
        /// <value>
        /// The M_refStencilFileName.
        /// </value>
        public string StencilFileName
        {
            get { return m_refStencilFileName; }
            set 
            {
                string refOldValue = this.m_refStencilFileName;
                if (this.ValidateStencilFileNameChange(refOldValue, value))
                {
                    this.m_refStencilFileName = value;
                    this.HandleStencilFileNameChanged(refOldValue, this.m_refStencilFileName);
                    base.NotifyPropertyChanged("StencilFileName");
                    this.RaiseStencilFileNameChanged(refOldValue, this.m_refStencilFileName);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refStencilFileName has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> StencilFileNameChanged;

        /// <summary>
        /// Raises the event StencilFileNameChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseStencilFileNameChanged(string refOldValue, string refNewValue)
        {
            if (this.StencilFileNameChanged != null)
            {
                this.StencilFileNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refStencilFileName.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refStencilFileName is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateStencilFileNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles M_refStencilFileName's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleStencilFileNameChanged(string refOldValue, string refNewValue)
        {
        }

        protected Uri m_refIcon = null;

        /// <summary>
        /// Gets or sets the M_refIcon.
        /// </summary>
        /// <value>
        /// The M_refIcon.
        /// </value>
        public Uri Icon
        {
            get { return m_refIcon; }
            set 
            {
                Uri refOldValue = this.m_refIcon;
                if (this.ValidateIconChange(refOldValue, value))
                {
                    this.m_refIcon = value;
                    // HandleIconChanged may set MaxIconWidth and MaxIconHeight here. Their own
                    // change notifications are raised before the Icon notification below.
                    this.HandleIconChanged(refOldValue, this.m_refIcon);
                    base.NotifyPropertyChanged("Icon");
                    this.RaiseIconChanged(refOldValue, this.m_refIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refIcon has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> IconChanged;

        /// <summary>
        /// Raises the event IconChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.IconChanged != null)
            {
                this.IconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refIcon.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refIcon is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri overloads the equality operators, so an equal address assigned as a new instance
            // is treated as no change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The default of 200 matches the cap used in HandleIconChanged. An item with no icon, or
        /// whose image size cannot be read, keeps a 200 by 200 box.
        /// </summary>
        protected double m_refMaxIconWidth = 200d;

        /// <summary>
        /// Gets or sets the M_refMaxIconWidth.
        /// </summary>
        /// <value>
        /// The M_refMaxIconWidth.
        /// </value>
        public double MaxIconWidth
        {
            get { return m_refMaxIconWidth; }

            // Only this class and derived classes set the limit. It is derived from the icon
            // image, not set by bindings.
            protected set
            {
                double refOldValue = this.m_refMaxIconWidth;
                if (this.ValidateMaxIconWidthChange(refOldValue, value))
                {
                    this.m_refMaxIconWidth = value;
                    this.HandleMaxIconWidthChanged(refOldValue, this.m_refMaxIconWidth);
                    base.NotifyPropertyChanged("MaxIconWidth");
                    this.RaiseMaxIconWidthChanged(refOldValue, this.m_refMaxIconWidth);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refMaxIconWidth has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MaxIconWidthChanged;

        /// <summary>
        /// Raises the event MaxIconWidthChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseMaxIconWidthChanged(double refOldValue, double refNewValue)
        {
            if (this.MaxIconWidthChanged != null)
            {
                this.MaxIconWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refMaxIconWidth.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refMaxIconWidth is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateMaxIconWidthChange(double refOldValue, double refRequestedValue)
        {
            // Compared through IFWMathHelper.Equal rather than with the == operator on doubles.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles M_refMaxIconWidth's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleMaxIconWidthChanged(double refOldValue, double refNewValue)
        {
        }

        protected double m_refMaxIconHeight = 200d;

        /// <summary>
        /// Gets or sets the M_refMaxIconHeight.
        /// </summary>
        /// <value>
        /// The M_refMaxIconHeight.
        /// </value>
        public double MaxIconHeight
        {
            get { return m_refMaxIconHeight; }

            protected set
            {
                double refOldValue = this.m_refMaxIconHeight;
                if (this.ValidateMaxIconHeightChange(refOldValue, value))
                {
                    this.m_refMaxIconHeight = value;
                    this.HandleMaxIconHeightChanged(refOldValue, this.m_refMaxIconHeight);
                    base.NotifyPropertyChanged("MaxIconHeight");
                    this.RaiseMaxIconHeightChanged(refOldValue, this.m_refMaxIconHeight);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refMaxIconHeight has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MaxIconHeightChanged;

        /// <summary>
        /// Raises the event MaxIconHeightChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseMaxIconHeightChanged(double refOldValue, double refNewValue)
        {
            if (this.MaxIconHeightChanged != null)
            {
                this.MaxIconHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refMaxIconHeight.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refMaxIconHeight is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateMaxIconHeightChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Handles M_refMaxIconHeight's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleMaxIconHeightChanged(double refOldValue, double refNewValue)
        {
        }

        protected string m_refCategory = null;

        /// <summary>
        /// Gets or sets the M_refCategory.
        /// </summary>
        /// <value>
        /// The M_refCategory.
        /// </value>
        public string Category
        {
            get { return m_refCategory; }

            set
            {
                string refOldValue = this.m_refCategory;
                if (this.ValidateCategoryChange(refOldValue, value))
                {
                    this.m_refCategory = value;
                    this.HandleCategoryChanged(refOldValue, this.m_refCategory);
                    base.NotifyPropertyChanged("Category");
                    this.RaiseCategoryChanged(refOldValue, this.m_refCategory);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refCategory has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> CategoryChanged;

        /// <summary>
        /// Raises the event CategoryChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseCategoryChanged(string refOldValue, string refNewValue)
        {
            if (this.CategoryChanged != null)
            {
                this.CategoryChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refCategory.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refCategory is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateCategoryChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles M_refCategory's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleCategoryChanged(string refOldValue, string refNewValue)
        {
        }

        /// <summary>
        /// Defaults to true until Refresh evaluates the author rule. It also stays true when no
        /// summary can be loaded.
        /// </summary>
        protected bool m_refCanBeDeleted = true;

        /// <summary>
        /// Gets or sets a value indicating whether [can be deleted].
        /// </summary>
        /// <value>
        /// <c>true</c> if [can be deleted]; otherwise, <c>false</c>.
        /// </value>
        public bool CanBeDeleted
        {
            get { return m_refCanBeDeleted; }
            set 
            {
                bool refOldValue = this.m_refCanBeDeleted;
                if (this.ValidateCanBeDeletedChange(refOldValue, value))
                {
                    this.m_refCanBeDeleted = value;
                    this.HandleCanBeDeletedChanged(refOldValue, this.m_refCanBeDeleted);
                    base.NotifyPropertyChanged("CanBeDeleted");
                    this.RaiseCanBeDeletedChanged(refOldValue, this.m_refCanBeDeleted);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refCanBeDeleted has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanBeDeletedChanged;

        /// <summary>
        /// Raises the event CanBeDeletedChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseCanBeDeletedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.CanBeDeletedChanged != null)
            {
                this.CanBeDeletedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refCanBeDeleted.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refCanBeDeleted is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateCanBeDeletedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles M_refCanBeDeleted's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleCanBeDeletedChanged(bool refOldValue, bool refNewValue)
        {
        }

        /// <summary>
        /// Starts as Normal. Only assignments to a different state raise notifications.
        /// </summary>
        protected PanelItemVisualState m_refVisualState = PanelItemVisualState.Normal;
        /// <summary>
        /// Gets or sets the visual state of the user interface.
        /// </summary>
        /// <value>
        /// The visual state of the user interface.
        /// </value>
        public PanelItemVisualState VisualState
        {
            get { return m_refVisualState; }
            set
            {
                PanelItemVisualState refOldValue = this.m_refVisualState;
                if (this.ValidateVisualStateChange(refOldValue, value))
                {
                    this.m_refVisualState = value;
                    this.HandleVisualStateChanged(refOldValue, this.m_refVisualState);
                    base.NotifyPropertyChanged("VisualState");
                    this.RaiseVisualStateChanged(refOldValue, this.m_refVisualState);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refVisualState has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<PanelItemVisualState> VisualStateChanged;

        /// <summary>
        /// Raises the event VisualStateChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
            if (this.VisualStateChanged != null)
            {
                this.VisualStateChanged(this, new IFWPropertyChangedEventArgs<PanelItemVisualState>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refVisualState.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refVisualState is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateVisualStateChange(PanelItemVisualState refOldValue, PanelItemVisualState refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles M_refVisualState's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleVisualStateChanged(PanelItemVisualState refOldValue, PanelItemVisualState refNewValue)
        {
        }

        protected object m_refDraggedData = null;

        /// <summary>
        /// Gets or sets the dragged data.
        /// </summary>
        /// <value>
        /// The dragged data.
        /// </value>
        public object DraggedData
        {
            get { return m_refDraggedData; }
            set
            {
                object refOldValue = this.m_refDraggedData;
                // Unlike the other properties, this setter has no Validate or Handle hook. The
                // check is a plain reference comparison, so overriding the hooks has no effect
                // here. The same applies to CanBeDragged and ShowPopupMenu.
                if (m_refDraggedData != value)
                {
                    this.m_refDraggedData = value;
                    base.NotifyPropertyChanged("DraggedData");
                    this.RaiseDraggedDataChanged(refOldValue, this.m_refDraggedData);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refDraggedData has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<object> DraggedDataChanged;

        /// <summary>
        /// Raises the event DraggedDataChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseDraggedDataChanged(object refOldValue, object refNewValue)
        {
            if (this.DraggedDataChanged != null)
            {
                this.DraggedDataChanged(this, new IFWPropertyChangedEventArgs<object>(refOldValue, refNewValue));
            }
        }

        protected bool m_refCanBeDragged = true;

        /// <summary>
        /// Gets or sets a value indicating whether this instance can be dragged.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can be dragged; otherwise, <c>false</c>.
        /// </value>
        public bool CanBeDragged
        {
            get { return m_refCanBeDragged; }
            set
            {
                bool refOldValue = this.m_refCanBeDragged;
                if (m_refCanBeDragged != value)
                {
                    this.m_refCanBeDragged = value;
                    base.NotifyPropertyChanged("CanBeDragged");
                    this.RaiseCanBeDraggedChanged(refOldValue, this.m_refCanBeDragged);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refCanBeDragged has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> CanBeDraggedChanged;

        /// <summary>
        /// Raises the event CanBeDraggedChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseCanBeDraggedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.CanBeDraggedChanged != null)
            {
                this.CanBeDraggedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Always null for this item type.
        /// </summary>
        public string DragGhostKey
        {
            get
            {
                return null;
            }
        }


        protected IFWDelegateCommand m_refDeleteCommand = null;

        /// <summary>
        /// Gets or sets the M_refDeleteCommand.
        /// </summary>
        /// <value>
        /// The M_refDeleteCommand.
        /// </value>
        public IFWDelegateCommand DeleteCommand
        {
            get { return m_refDeleteCommand; }

            // Supplied once through the constructor and only replaceable from this class or
            // derived classes. It is the command the popup menu's Delete entry runs.
            protected set
            {
                IFWDelegateCommand refOldValue = this.m_refDeleteCommand;
                if (this.ValidateDeleteCommandChange(refOldValue, value))
                {
                    this.m_refDeleteCommand = value;
                    this.HandleDeleteCommandChanged(refOldValue, this.m_refDeleteCommand);
                    base.NotifyPropertyChanged("DeleteCommand");
                    this.RaiseDeleteCommandChanged(refOldValue, this.m_refDeleteCommand);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refDeleteCommand has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> DeleteCommandChanged;

        /// <summary>
        /// Raises the event DeleteCommandChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseDeleteCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.DeleteCommandChanged != null)
            {
                this.DeleteCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refDeleteCommand.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refDeleteCommand is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateDeleteCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles M_refDeleteCommand's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleDeleteCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        protected IFWDelegateCommand m_refInsertStencilCommand = null;

        /// <summary>
        /// Gets or sets the M_refInsertStencilCommand.
        /// </summary>
        /// <value>
        /// The M_refInsertStencilCommand.
        /// </value>
        public IFWDelegateCommand InsertStencilCommand
        {
            get { return m_refInsertStencilCommand; }

            // Supplied through the constructor. This class only exposes it for binding and never
            // runs it itself.
            protected set
            {
                IFWDelegateCommand refOldValue = this.m_refInsertStencilCommand;
                if (this.ValidateInsertStencilCommandChange(refOldValue, value))
                {
                    this.m_refInsertStencilCommand = value;
                    this.HandleInsertStencilCommandChanged(refOldValue, this.m_refInsertStencilCommand);
                    base.NotifyPropertyChanged("InsertStencilCommand");
                    this.RaiseInsertStencilCommandChanged(refOldValue, this.m_refInsertStencilCommand);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refInsertStencilCommand has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> InsertStencilCommandChanged;

        /// <summary>
        /// Raises the event InsertStencilCommandChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseInsertStencilCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.InsertStencilCommandChanged != null)
            {
                this.InsertStencilCommandChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a request of change of M_refInsertStencilCommand.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        /// <returns>
        /// <c>true</c> if the change of M_refInsertStencilCommand is accepted; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateInsertStencilCommandChange(IFWDelegateCommand refOldValue, IFWDelegateCommand refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles M_refInsertStencilCommand's change.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleInsertStencilCommandChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
        }

        protected IFWDelegateCommand m_refShowPopupMenu = null;

        /// <summary>
        /// Gets or sets the M_refShowPopupMenu.
        /// </summary>
        /// <value>
        /// The M_refShowPopupMenu.
        /// </value>
        public IFWDelegateCommand ShowPopupMenu
        {
            get { return m_refShowPopupMenu; }

            // Set in the constructor to a command bound to ExecuteShowPopupMenu. Replacing it from
            // outside bypasses the menu built there.
            set
            {
                IFWDelegateCommand refOldValue = this.m_refShowPopupMenu;
                if (this.m_refShowPopupMenu != value)
                {
                    this.m_refShowPopupMenu = value;
                    base.NotifyPropertyChanged("ShowPopupMenu");
                    this.RaiseShowPopupMenuChanged(refOldValue, this.m_refShowPopupMenu);
                }
            }
        }

        /// <summary>
        /// Occurs when M_refShowPopupMenu has changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWDelegateCommand> ShowPopupMenuChanged;

        /// <summary>
        /// Raises the event ShowPopupMenuChanged
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected void RaiseShowPopupMenuChanged(IFWDelegateCommand refOldValue, IFWDelegateCommand refNewValue)
        {
            if (this.ShowPopupMenuChanged != null)
            {
                this.ShowPopupMenuChanged(this, new IFWPropertyChangedEventArgs<IFWDelegateCommand>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The path is expected to be a full file path. StencilFileName is only its last segment,
        /// and the stencils service loads from the full path.
        /// </summary>
        public DaxFileVM(IIFWServicesLocator servicesLocator, string strPath, IFWDelegateCommand insertStencilCommand, IFWDelegateCommand deleteCommand)
        {
            // Must be assigned first, because Refresh below resolves IStencilsService through it.
            ServicesLocator = servicesLocator;

            // Example: for a path ending in "\Templates\Intro.dax" the file name becomes
            // "Intro.dax".
            StencilFileName = System.IO.Path.GetFileName(strPath);
            // Must be set before Refresh, since Refresh reads the summary for this path.
            StencilFilePath = strPath;
            DeleteCommand = deleteCommand;
            InsertStencilCommand = insertStencilCommand;
            // CanExecuteShowPopupMenu always returns true, so the command is always enabled.
            // Whether a menu appears depends only on the popup service being registered.
            ShowPopupMenu = new IFWDelegateCommand(ExecuteShowPopupMenu, CanExecuteShowPopupMenu);
            // Fills Name, Description, Category, CanBeDeleted and Icon from the stored summary. If
            // no summary is returned, those keep their defaults.
            Refresh();
            // Set last so the drag payload is this fully initialised view model itself, not a copy
            // of its data.
            DraggedData = this;
        }

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
       
        }

        protected virtual void HandleNameChanged(string refOldValue, string refNewValue)
        {
 
        }

        protected virtual void HandleDescriptionChanged(string refOldValue, string refNewValue)
        {
  
        }

        protected virtual void HandleStencilFilePathChanged(string refOldValue, string refNewValue)
        {
           
        }

        /// <summary>
        /// Limits the icon box to the image's own size, capped at 200 on each side. Example: a 640
        /// by 480 image gives 200 by 200. A 120 by 80 image gives 120 by 80. A 150 by 400 image
        /// gives 150 by 200.
        /// </summary>
        protected virtual void HandleIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // A null icon leaves the previous limits unchanged rather than resetting them to 200.
            if (refNewValue != null)
            {
                var imageSize = SellaNex.Helpers.IFWMediaHelper.GetImageSizeFromUri(refNewValue);
                // An empty size means the size could not be read. The previous limits are kept.
                if (imageSize != Size.Empty)
                {
                    // We need to recompute the right dimensions
                    if (IFWMathHelper.IsPositiveNumeric(imageSize.Width))
                    {
                        // Each side is applied only when it is a positive number, so a zero or
                        // non-numeric width leaves MaxIconWidth as it was. The two sides are
                        // checked independently.
                        MaxIconWidth = Math.Min(imageSize.Width, 200);
                    }
                    if (IFWMathHelper.IsPositiveNumeric(imageSize.Height))
                    {
                        MaxIconHeight = Math.Min(imageSize.Height, 200);
                    }
                }
            }
        }

        #region Methods

        /// <summary>
        /// Loads only the summary, which is enough for the panel display. GetMashUp loads the whole
        /// mashup. The service is resolved again on every call rather than cached.
        /// </summary>
        protected ModelsMashupModel GetMashUpSummary()
        {
            var stencilDictionary = ServicesLocator.Resolve<IStencilsService>();
            return stencilDictionary.LoadMashupSummary(StencilFilePath);
        }

        /// <summary>
        /// Executes the ShowPopUpMenu command.
        /// </summary>
        /// <param name="refParameters">The parameters.</param>
        public void ExecuteShowPopupMenu(object refParameters)
        {
            // Without a registered popup service this does nothing. Resolve is only called after
            // HasService confirms the service exists.
            if (ServicesLocator.HasService<IPopUpMenuService>())
            {
                IPopUpMenuService popupMenuService = ServicesLocator.Resolve<IPopUpMenuService>();

                // Removes whatever items the shared service still holds, so the menu shows only
                // this item's Delete entry.
                popupMenuService.ClearMenuItems();

                PopUpMenuItemInfos menuItemInsertInfos = new PopUpMenuItemInfos();
                menuItemInsertInfos.Header = "Delete";
                // Lists the Delete key with no modifiers as the shortcut for this entry.
                menuItemInsertInfos.InputKey = Key.Delete;
                menuItemInsertInfos.InputModifierKeys = ModifierKeys.None;
                // Index 0 places the entry first in the menu.
                menuItemInsertInfos.IndexInMenu = 0;
                menuItemInsertInfos.Commands.Add(DeleteCommand);
                // This view model is passed as the parameter, so the shared DeleteCommand knows
                // which template file to act on.
                menuItemInsertInfos.CommandParameter = this;


                popupMenuService.AddMenuItem(menuItemInsertInfos);

                popupMenuService.ShowPopUpMenu();
            }
        }

        /// <summary>
        /// Determines whether this instance [can execute show popup menu] the specified reference parameters.
        /// </summary>
        /// <param name="refParameters">The reference parameters.</param>
        /// <returns>
        ///   <c>true</c> if this instance [can execute show popup menu] the specified reference parameters; otherwise, <c>false</c>.
        /// </returns>
        public bool CanExecuteShowPopupMenu(object refParameters)
        {
            return true;
        }

        public ModelsMashupModel GetMashUp()
        {
            var stencilDictionary = ServicesLocator.Resolve<IStencilsService>();
            // Full load of the template file through the stencils service, as opposed to the
            // summary used by Refresh.
            return stencilDictionary.LoadMashup(StencilFilePath);
        }

        /// <summary>
        /// Refreshes the summary.
        /// </summary>
        public void Refresh()
        {
            // Safe to call again after the file changes. Each property setter raises notifications
            // only for values that actually differ.
            var m = GetMashUpSummary();
            if (m != null)
            {
                // We can set the mashup
                Name = m.Name;
                Description = m.Description;
                Category = m.Category;
                // Deletion is allowed when the author id is not the reserved vendor id. It is also
                // allowed when the licensed customer email ends in the reserved domain checked
                // here. Both comparisons ignore case through ToLower.
                CanBeDeleted = m.AuthorId.ToLower() != "sellanex" || IFWLicenseService.Instance.CustomerEmail.ToLower().EndsWith("@sellanex.com");

                try
                {
                    // File.Exists returns false, without throwing, for a null, empty or malformed
                    // path. A missing icon file then leaves any previously set Icon unchanged.
                    if (System.IO.File.Exists(m.Icon))
                    {
                        // UriKind.Absolute throws for a relative path. The catch below then turns
                        // the icon into null.
                        Icon = new Uri(m.Icon, UriKind.Absolute);
                    }
                }
                catch (Exception)
                {
                    // Any failure while building the icon clears it. HandleIconChanged does
                    // nothing for null, so the size limits keep their previous values.
                    Icon = null;
                }
            }
        }

        /// <summary>
        ///     Determines whether the view model match the list of keywords for filtering
        /// </summary>
        /// <param name="words">The list of keywords.</param>
        /// <returns>
        ///     <c>true</c> if the view model match the list of keywords for filtering; otherwise, <c>false</c>.
        /// </returns>
        public bool Match(List<string> words)
        {
            // A null or empty keyword list matches every item, so clearing the search shows the
            // whole panel.
            if (words == null || words.Count == 0)
            {
                // Empty keywords list
                return true;
            }
            // Counts the keywords that are found in none of the fields. The item matches only when
            // that count is zero. In other words, every keyword must appear in at least one of
            // Name, Category or Description.
            var count = words.Count(w =>
            {
                // A keyword starts as not found. A blank field cannot clear that, so an item whose
                // three fields are all blank matches no non-empty keyword list.
                var locked = true;
                if (!string.IsNullOrWhiteSpace(Name))
                {
                    // Substring search ignoring case with invariant culture. Example: "intro" is
                    // found in "Sales Intro".
                    locked = Name.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                }
                if (!string.IsNullOrWhiteSpace(Category))
                {
                    // Once a keyword is found in an earlier field, the && keeps it as found and
                    // the later fields are not searched.
                    locked = locked && Category.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                }
                if (!string.IsNullOrWhiteSpace(Description))
                {
                    locked = locked && Description.IndexOf(w, StringComparison.InvariantCultureIgnoreCase) == -1;
                }
                return locked;
            });
            // Example: with Name "Sales Intro" and Category "Charts", the words "sales" and
            // "chart" match. The words "sales" and "map" do not, because "map" is found in no
            // field.
            return count == 0;
        } 
        #endregion
    }
}
