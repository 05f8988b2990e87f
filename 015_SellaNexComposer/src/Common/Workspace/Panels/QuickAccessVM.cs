using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using SellaNex.Common;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Common.Referencing.CrossReferences;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Extensibility.Contracts;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using Rectangle = System.Drawing.Rectangle;

namespace SellaNex.Composer.Common.Workspace.Panels
{

    [Export(typeof(IPanel))]
    [AssociatedPerspective(Perspective = ".NET")]
    [AssociatedPerspective(Perspective = "HTML")]
    public class QuickAccessVM : AbstractPanel, IQuickAccessService, IIFWService
    {

        #region Fields

        protected bool m_refIsQuickAccessVisible;

        protected PropertiesSectionDescription m_refPropertiesSection;

        protected CrossReferenceTriggersDetailsVM m_refTriggersDetails;

        protected ICopyPainterService m_refCopyPainterService;

        protected ICopyPasteService m_refCopyPasteService;

        protected DesignLocalCompositeVM m_refDesignComposite;

        protected CrossReferenceIndicatorsVM m_refCrossReferenceIndicators;

        protected ISelectionService m_refSelectionService;

        protected IFWObservableCollection<DesignLocalCompositeVM> m_lstSelectedComposites;

        #endregion

        #region Properties

        public override string Name => "Quick properties";

        /// <summary>
        /// Gets the visibility state of the view

        /// </summary> 
        public bool IsQuickAccessVisible 
        { 
            get { return m_refIsQuickAccessVisible; }
            protected set
            {
                bool refOldValue = m_refIsQuickAccessVisible;

                // Validate the new value
                if (ValidateIsQuickAccessVisibleChange(refOldValue, value))
                {
                    // Update the value
                    m_refIsQuickAccessVisible = value;

                    // Notify updates
                    HandleIsQuickAccessVisibleChanged(refOldValue, m_refIsQuickAccessVisible);
                    NotifyPropertyChanged("IsQuickAccessVisible");

                    // Raise events
                    RaiseIsQuickAccessVisibleChanged(refOldValue, m_refIsQuickAccessVisible);

                }
            }
        }
        /// <summary>
        /// Raises the <see cref="IsQuickAccessVisibleChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseIsQuickAccessVisibleChanged(bool refOldValue, bool refNewValue)
        {
            if (IsQuickAccessVisibleChanged != null)
            {
                IsQuickAccessVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to validate whether the value is acceptable or not
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The requested new value</param>
        /// <returns><c>True</c> if the requested value must be set; <c>false</c> otherwise</returns>
        protected virtual bool ValidateIsQuickAccessVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            // Assigning the current value again does nothing: no notification and no event. The
            // same rule applies to every property in this class.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the <see cref="IsQuickAccessVisible" /> has been updated
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param> 
        protected virtual void HandleIsQuickAccessVisibleChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Raised when <see cref="IsQuickAccessVisible" /> has been updated
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsQuickAccessVisibleChanged;


        /// <summary>
        /// Gets the PropertiesSection
        /// </summary> 
        /// <remarks>
        /// The <see cref="PropertiesSection" /> property's value is the <see cref="PropertiesSectionDescription" /> relative to the <see cref="ISelectableObject" /> selected
        /// </remarks>
        public PropertiesSectionDescription PropertiesSection
        {
            get { return m_refPropertiesSection; }
            set
            {
                PropertiesSectionDescription refOldValue = m_refPropertiesSection;

                // Validate the new value
                if (ValidatePropertiesSectionChange(refOldValue, value))
                {
                    // Update the value
                    m_refPropertiesSection = value;

                    // Notify updates
                    HandlePropertiesSectionChanged(refOldValue, m_refPropertiesSection);
                    NotifyPropertyChanged("PropertiesSection");

                    // Raise events
                    RaisePropertiesSectionChanged(refOldValue, m_refPropertiesSection);

                }
            }
        }
        /// <summary>
        /// Raises the <see cref="PropertiesSectionChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaisePropertiesSectionChanged(PropertiesSectionDescription refOldValue, PropertiesSectionDescription refNewValue)
        {
            if (PropertiesSectionChanged != null)
            {
                PropertiesSectionChanged(this, new IFWPropertyChangedEventArgs<PropertiesSectionDescription>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to validate whether the value is acceptable or not
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The requested new value</param>
        /// <returns><c>True</c> if the requested value must be set; <c>false</c> otherwise</returns>
        protected virtual bool ValidatePropertiesSectionChange(PropertiesSectionDescription refOldValue, PropertiesSectionDescription refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the <see cref="PropertiesSection" /> has been updated
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param> 
        protected virtual void HandlePropertiesSectionChanged(PropertiesSectionDescription refOldValue, PropertiesSectionDescription refNewValue)
        {

        }

        /// <summary>
        /// Raised when <see cref="PropertiesSection" /> has been updated
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertiesSectionDescription> PropertiesSectionChanged;


        /// <summary>
        /// Gets the TriggersDetails
        /// </summary> 
        /// <remarks>
        /// The <see cref="TriggersDetails" /> property's value is the <see cref="CrossReferenceTriggersDetailsVM" /> relative to the <see cref="DesignLocalCompositeVM" /> selected
        /// </remarks>
        public CrossReferenceTriggersDetailsVM TriggersDetails
        {
            get { return m_refTriggersDetails; }
            set
            {
                CrossReferenceTriggersDetailsVM refOldValue = m_refTriggersDetails;

                // Validate the new value
                if (ValidateTriggersDetailsChange(refOldValue, value))
                {
                    // Update the value
                    m_refTriggersDetails = value;

                    // Notify updates
                    HandleTriggersDetailsChanged(refOldValue, m_refTriggersDetails);
                    NotifyPropertyChanged("TriggersDetails");

                    // Raise events
                    RaiseTriggersDetailsChanged(refOldValue, m_refTriggersDetails);

                }
            }
        }
        /// <summary>
        /// Raises the <see cref="TriggersDetailsChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseTriggersDetailsChanged(CrossReferenceTriggersDetailsVM refOldValue, CrossReferenceTriggersDetailsVM refNewValue)
        {
            if (TriggersDetailsChanged != null)
            {
                TriggersDetailsChanged(this, new IFWPropertyChangedEventArgs<CrossReferenceTriggersDetailsVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to validate whether the value is acceptable or not
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The requested new value</param>
        /// <returns><c>True</c> if the requested value must be set; <c>false</c> otherwise</returns>
        protected virtual bool ValidateTriggersDetailsChange(CrossReferenceTriggersDetailsVM refOldValue, CrossReferenceTriggersDetailsVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the <see cref="TriggersDetails" /> has been updated
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param> 
        protected virtual void HandleTriggersDetailsChanged(CrossReferenceTriggersDetailsVM refOldValue, CrossReferenceTriggersDetailsVM refNewValue)
        {
            // Release the previous triggers details to prevent memory links
            if (refOldValue != null)
                refOldValue.Dispose();
        }

        /// <summary>
        /// Raised when <see cref="TriggersDetails" /> has been updated
        /// </summary>
        public event IFWPropertyChangedEventHandler<CrossReferenceTriggersDetailsVM> TriggersDetailsChanged;


        /// <summary>
        /// Gets the CopyPainterService
        /// </summary> 
        public ICopyPainterService CopyPainterService
        {
            get { return m_refCopyPainterService; }
            set
            {
                ICopyPainterService refOldValue = m_refCopyPainterService;

                // Validate the new value
                if (ValidateCopyPainterServiceChange(refOldValue, value))
                {
                    // Update the value
                    m_refCopyPainterService = value;

                    // Notify updates
                    HandleCopyPainterServiceChanged(refOldValue, m_refCopyPainterService);
                    NotifyPropertyChanged("CopyPainterService");

                    // Raise events
                    RaiseCopyPainterServiceChanged(refOldValue, m_refCopyPainterService);

                }
            }
        }
        /// <summary>
        /// Raises the <see cref="CopyPainterServiceChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseCopyPainterServiceChanged(ICopyPainterService refOldValue, ICopyPainterService refNewValue)
        {
            if (CopyPainterServiceChanged != null)
            {
                CopyPainterServiceChanged(this, new IFWPropertyChangedEventArgs<ICopyPainterService>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to validate whether the value is acceptable or not
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The requested new value</param>
        /// <returns><c>True</c> if the requested value must be set; <c>false</c> otherwise</returns>
        protected virtual bool ValidateCopyPainterServiceChange(ICopyPainterService refOldValue, ICopyPainterService refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the <see cref="CopyPainterService" /> has been updated
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param> 
        protected virtual void HandleCopyPainterServiceChanged(ICopyPainterService refOldValue, ICopyPainterService refNewValue)
        {

        }

        /// <summary>
        /// Raised when <see cref="CopyPainterService" /> has been updated
        /// </summary>
        public event IFWPropertyChangedEventHandler<ICopyPainterService> CopyPainterServiceChanged;


        /// <summary>
        /// Gets the CopyPasteService
        /// </summary> 
        public ICopyPasteService CopyPasteService
        {
            get { return m_refCopyPasteService; }
            set
            {
                ICopyPasteService refOldValue = m_refCopyPasteService;

                // Validate the new value
                if (ValidateCopyPasteServiceChange(refOldValue, value))
                {
                    // Update the value
                    m_refCopyPasteService = value;

                    // Notify updates
                    HandleCopyPasteServiceChanged(refOldValue, m_refCopyPasteService);
                    NotifyPropertyChanged("CopyPasteService");

                    // Raise events
                    RaiseCopyPasteServiceChanged(refOldValue, m_refCopyPasteService);

                }
            }
        }
        /// <summary>
        /// Raises the <see cref="CopyPasteServiceChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseCopyPasteServiceChanged(ICopyPasteService refOldValue, ICopyPasteService refNewValue)
        {
            if (CopyPasteServiceChanged != null)
            {
                CopyPasteServiceChanged(this, new IFWPropertyChangedEventArgs<ICopyPasteService>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to validate whether the value is acceptable or not
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The requested new value</param>
        /// <returns><c>True</c> if the requested value must be set; <c>false</c> otherwise</returns>
        protected virtual bool ValidateCopyPasteServiceChange(ICopyPasteService refOldValue, ICopyPasteService refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the <see cref="CopyPasteService" /> has been updated
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param> 
        protected virtual void HandleCopyPasteServiceChanged(ICopyPasteService refOldValue, ICopyPasteService refNewValue)
        {

        }

        /// <summary>
        /// Raised when <see cref="CopyPasteService" /> has been updated
        /// </summary>
        public event IFWPropertyChangedEventHandler<ICopyPasteService> CopyPasteServiceChanged;


        /// <summary>
        /// Gets the DesignComposite
        /// </summary> 
        public DesignLocalCompositeVM DesignComposite
        {
            get { return m_refDesignComposite; }
            set
            {
                DesignLocalCompositeVM refOldValue = m_refDesignComposite;

                // Validate the new value
                if (ValidateDesignCompositeChange(refOldValue, value))
                {
                    // Update the value
                    m_refDesignComposite = value;

                    // Notify updates
                    HandleDesignCompositeChanged(refOldValue, m_refDesignComposite);
                    NotifyPropertyChanged("DesignComposite");

                    // Raise events
                    RaiseDesignCompositeChanged(refOldValue, m_refDesignComposite);

                }
            }
        }
        /// <summary>
        /// Raises the <see cref="DesignCompositeChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            if (DesignCompositeChanged != null)
            {
                DesignCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to validate whether the value is acceptable or not
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The requested new value</param>
        /// <returns><c>True</c> if the requested value must be set; <c>false</c> otherwise</returns>
        protected virtual bool ValidateDesignCompositeChange(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the <see cref="DesignComposite" /> has been updated
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param> 
        protected virtual void HandleDesignCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
        {
            // Update the cross-references
            if (refOldValue != null)
            {
                CrossReferenceIndicators = null;
                refOldValue.RemoveReference("QA_DC");
            }
            if (refNewValue != null)
            {
                // The reference is taken before the indicators VM is built on the new composite.
                // The "QA_DC" key must match the one removed above for the add and remove calls to
                // pair up.
                refNewValue.AddReference("QA_DC");
                CrossReferenceIndicators = new CrossReferenceIndicatorsVM(ServicesLocator, refNewValue);
            }
        }

        /// <summary>
        /// Raised when <see cref="DesignComposite" /> has been updated
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> DesignCompositeChanged;


        /// <summary>
        /// Gets the CrossReferenceIndicators
        /// </summary> 
        public CrossReferenceIndicatorsVM CrossReferenceIndicators
        {
            get { return m_refCrossReferenceIndicators; }
            protected set
            {
                CrossReferenceIndicatorsVM refOldValue = m_refCrossReferenceIndicators;

                // Validate the new value
                if (ValidateCrossReferenceIndicatorsChange(refOldValue, value))
                {
                    // Update the value
                    m_refCrossReferenceIndicators = value;

                    // Notify updates
                    HandleCrossReferenceIndicatorsChanged(refOldValue, m_refCrossReferenceIndicators);
                    NotifyPropertyChanged("CrossReferenceIndicators");

                    // Raise events
                    RaiseCrossReferenceIndicatorsChanged(refOldValue, m_refCrossReferenceIndicators);

                }
            }
        }
        /// <summary>
        /// Raises the <see cref="CrossReferenceIndicatorsChanged" /> event
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param>
        protected void RaiseCrossReferenceIndicatorsChanged(CrossReferenceIndicatorsVM refOldValue, CrossReferenceIndicatorsVM refNewValue)
        {
            if (CrossReferenceIndicatorsChanged != null)
            {
                CrossReferenceIndicatorsChanged(this, new IFWPropertyChangedEventArgs<CrossReferenceIndicatorsVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Called to validate whether the value is acceptable or not
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refRequestedValue">The requested new value</param>
        /// <returns><c>True</c> if the requested value must be set; <c>false</c> otherwise</returns>
        protected virtual bool ValidateCrossReferenceIndicatorsChange(CrossReferenceIndicatorsVM refOldValue, CrossReferenceIndicatorsVM refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called after the <see cref="CrossReferenceIndicators" /> has been updated
        /// </summary>
        /// <param name="refOldValue">The previous value</param>
        /// <param name="refNewValue">The new value</param> 
        protected virtual void HandleCrossReferenceIndicatorsChanged(CrossReferenceIndicatorsVM refOldValue, CrossReferenceIndicatorsVM refNewValue)
        {
            // Release the previous cross-reference indicators to prevent memory links
            if (refOldValue != null)
                refOldValue.Dispose();
        }

        /// <summary>
        /// Raised when <see cref="CrossReferenceIndicators" /> has been updated
        /// </summary>
        public event IFWPropertyChangedEventHandler<CrossReferenceIndicatorsVM> CrossReferenceIndicatorsChanged;

        public IFWDelegateCommand AddTriggerCommand { get; protected set; }

        public IFWDelegateCommand ShowMorePropertiesCommand { get; protected set; }

        public IFWDelegateCommand ShowExistingTriggersCommand { get; protected set; }

        public IFWDelegateCommand CutCommand { get; protected set; }
        
        public IFWDelegateCommand QuickAccessShorcutCommand { get; protected set; }

        #endregion

        #region Events

        public event EventHandler ShortcutQuickAccessDetected;

        protected void RaiseShortcutQuickAccessDetected()
        {
            if (ShortcutQuickAccessDetected != null)
            {
                ShortcutQuickAccessDetected(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Publics methods

        public QuickAccessVM()
        {
            AddTriggerCommand = new IFWDelegateCommand(ExecuteAddTrigger, CanExecuteAddTrigger);
            ShowMorePropertiesCommand = new IFWDelegateCommand(ExecuteShowMoreProperties, CanExecuteShowMoreProperties);
            ShowExistingTriggersCommand = new IFWDelegateCommand(ExecuteShowExistingTriggers, CanExecuteShowExistingTriggers);
            CutCommand = new IFWDelegateCommand(ExecuteCutCommand, CanExecuteCutCommand);
            QuickAccessShorcutCommand = new IFWDelegateCommand(ExecuteShortcutCommand, CanExecuteShortcutCommand);
            AllowResize = false;
        }

        /// <summary>
        /// Opens the popup next to requestorBounds. It first refreshes the trigger details for the
        /// last selected composite, then positions the popup, and only then makes it visible.
        /// Nothing happens before Load has supplied a ServicesLocator.
        /// </summary>
        public void RequireQuickAccess(Rect requestorBounds, IFWOrientation placement, double offsetX, double offsetY)
        {
            if (ServicesLocator == null)
            {
                return;
            }

            ISelectionService selectionService = ServicesLocator.Resolve<ISelectionService>();
            DesignLocalCompositeVM lastSelectedComposite = selectionService.GetLastSelectedItem<DesignLocalCompositeVM>();

            if (lastSelectedComposite != null)
            {
                // A new details object is created on every request. The TriggersDetails setter
                // disposes the previous one.
                TriggersDetails = new CrossReferenceTriggersDetailsVM(ServicesLocator, lastSelectedComposite);
            }
            else
            {
                TriggersDetails = null;
            }
            
            // The first position is written to Settings before checking, because
            // IsVisibleOnOneScreen measures what is currently stored in Settings.
            Point location = GetLocationForPlacement(requestorBounds, placement, offsetX, offsetY);
            Settings.Top = location.Y;
            Settings.Left = location.X;

            // Ensures that popup is not outside the screen.
            int infiniteLoopProtector = 0;
            // Retry at most three times. Each pass flips to the opposite side of the requestor and
            // then hands the next pass a side-on placement (Right or Bottom), so one corner choice
            // is not retried forever. If no candidate fits, the last position tried is kept and
            // the popup is still shown.
            while (!IsVisibleOnOneScreen() && infiniteLoopProtector < 3)
            {
                IFWOrientation nextPlacement = IFWOrientation.None;
                switch (placement)
                {
                    // With None the location is left as it is and nextPlacement stays None.
                    // Further passes only burn the remaining retries without moving the popup.
                    case IFWOrientation.None:
                        break;
                    case IFWOrientation.Top:
                    case IFWOrientation.TopLeft:
                    case IFWOrientation.TopRight:
                        // The flip negates offsetY so the gap from the requestor is mirrored onto
                        // the other side. The top-corner variants all fall back to a plain Bottom
                        // placement.
                        location = GetLocationForPlacement(requestorBounds, IFWOrientation.Bottom, offsetX, -offsetY);
                        nextPlacement = IFWOrientation.Right;
                        break;
                    case IFWOrientation.Left:
                        // The flip negates offsetX so the horizontal gap is mirrored when
                        // switching from left to right. The next pass tries Bottom if this also
                        // goes off screen.
                        location = GetLocationForPlacement(requestorBounds, IFWOrientation.Right, -offsetX, offsetY);
                        nextPlacement = IFWOrientation.Bottom;
                        break;
                    case IFWOrientation.Bottom:
                    case IFWOrientation.BottomLeft:
                    case IFWOrientation.BottomRight:
                        location = GetLocationForPlacement(requestorBounds, IFWOrientation.Top, offsetX, -offsetY);
                        nextPlacement = IFWOrientation.Right;
                        break;
                    case IFWOrientation.Right:
                        location = GetLocationForPlacement(requestorBounds, IFWOrientation.Left, -offsetX, offsetY);
                        nextPlacement = IFWOrientation.Bottom;
                        break;
                    default:
                        // Any placement not listed, including TopLeftBoundToBottomLeft, aborts the
                        // whole request before IsVisible is set.
                        throw new ArgumentOutOfRangeException("placement", placement, null);

                }

                Settings.Top = location.Y;
                Settings.Left = location.X;

                // The switch is driven by the updated placement, so the second pass reacts to the
                // side-on fallback and not to the caller's original choice.
                placement = nextPlacement;
                infiniteLoopProtector++;
            }

            // Shown last, so the view opens at its final position.
            IsVisible = true;
        }

        /// <summary>
        /// Check if Quick Access is visible on at least a screen
        /// </summary>
        /// <returns>a boolean</returns>
        private bool IsVisibleOnOneScreen()
        {
            try
            {
                foreach (Screen screen in Screen.AllScreens)
                {
                    Rectangle popupRectangle = new Rectangle((int)Settings.Left, (int)Settings.Top, (int)Settings.Width, (int)Settings.Height);
                    // Screen bounds are in device pixels while Settings are in DPI-independent
                    // units, so both corners are converted before the comparison.
                    Point topLeft = IFWVisualHelper.GetDpiSafeLocation(new Point(screen.Bounds.Left, screen.Bounds.Top));
                    Point bottomRight = IFWVisualHelper.GetDpiSafeLocation(new Point(screen.Bounds.Right, screen.Bounds.Bottom));
                    Rectangle screenInDpi = new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)(bottomRight.X - topLeft.X), (int)(bottomRight.Y - topLeft.Y));
                    
                    popupRectangle.Intersect(screenInDpi);
                    // The popup counts as visible only when its whole rectangle fits inside one
                    // screen, not when it is split across several. For example, with a width of
                    // 400 and only 399 pixels overlapping a screen, that screen is rejected.
                    if (popupRectangle.Width >= (int)Settings.Width && popupRectangle.Height >= (int)Settings.Height)
                        return true;
                }
            }
            catch (Exception) { return false; }
            return false;
        }

        /// <summary>
        /// Get the location for a particular orientation
        /// </summary>
        /// <param name="requestorBounds">Bounds of widget</param>
        /// <param name="placement">Concerned Placement</param>
        /// <param name="offsetX">an offset X</param>
        /// <param name="offsetY">an offset Y</param>
        /// <returns></returns>
        private Point GetLocationForPlacement(Rect requestorBounds, IFWOrientation placement, double offsetX, double offsetY)
        {
            switch (placement)
            {
                case IFWOrientation.None:
                    break;
                case IFWOrientation.Top:
                    // Top and the Top* variants subtract Settings.Height so the popup's bottom
                    // edge sits on the requestor's top edge. For example, with Top = 100 and
                    // Height = 50 the popup's Y becomes 50 + offsetY.
                    return new Point(requestorBounds.Left + offsetX, requestorBounds.Top - Settings.Height + offsetY);
                case IFWOrientation.Right:
                    return new Point(requestorBounds.Right + offsetX, requestorBounds.Top + offsetY);
                case IFWOrientation.Bottom:
                    return new Point(requestorBounds.Left + offsetX, requestorBounds.Bottom + offsetY);
                case IFWOrientation.Left:
                    // Left and the *Left variants subtract Settings.Width so the popup ends at the
                    // requestor's left edge. For example, with Left = 500 and Width = 400 the
                    // popup's X becomes 100 + offsetX.
                    return new Point(requestorBounds.Left - Settings.Width + offsetX, requestorBounds.Top + offsetY);
                case IFWOrientation.TopLeft:
                    return new Point(requestorBounds.Left - Settings.Width + offsetX, requestorBounds.Top - Settings.Height + offsetY);
                case IFWOrientation.TopRight:
                    return new Point(requestorBounds.Right + offsetX, requestorBounds.Top - Settings.Height + offsetY);
                case IFWOrientation.BottomLeft:
                    return new Point(requestorBounds.Left - Settings.Width + offsetX, requestorBounds.Bottom + offsetY);
                case IFWOrientation.BottomRight:
                    return new Point(requestorBounds.Right + offsetX, requestorBounds.Bottom + offsetY);
                default:
                    throw new ArgumentOutOfRangeException("placement", placement, null);
            }

            throw new ArgumentOutOfRangeException("placement", placement, null);
        }

        #endregion

        #region Overridden methods

        protected override void HandleSettingsChanged(PanelSettings refOldValue, PanelSettings refNewValue)
        {
            base.HandleSettingsChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                // A new settings object is reset to defaults and then overwritten with this
                // panel's own defaults. This means persisted position and size are not restored
                // for this popup.
                refNewValue.ResetDefault();
                SetDefaultSettingsValues();
            }
        }

        public override void SetDefaultSettingsValues()
        {
            Settings.Top = 0;
            Settings.Left = 0;
            // The width is fixed at 400 and the height is left to the content, with a minimum of
            // 50. AllowResize is turned off in the constructor.
            Settings.Width = 400;
            Settings.MinHeight = 50;
            Settings.Zone = PanelZone.Floating;
        }

        public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
        {
            // Only settings saved at version 0 get the width and minimum height applied. Later
            // versions are left untouched.
            if (fromVersion == 0)
            {
                panelSettings.Width = 400;
                panelSettings.MinHeight = 50;
            }
        }

        public override void Load(IIFWServicesLocator services)
        {
            base.Load(services);
            // Any previously registered quick-access service is replaced, so this instance becomes
            // the one that callers resolve.
            if (ServicesLocator.HasService<IQuickAccessService>())
                ServicesLocator.Remove<IQuickAccessService>();

            ServicesLocator.Add<IQuickAccessService>(this);

            CopyPainterService = ServicesLocator.Resolve<ICopyPainterService>();
            CopyPasteService = ServicesLocator.Resolve<ICopyPasteService>();
            m_refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            m_refSelectionService.SelectionChanged += OnSelectionChanged;
            // The selection view is created after subscribing to SelectionChanged.
            // OnSelectionChanged reads this view, so a selection change arriving in between would
            // find it null.
            m_lstSelectedComposites = m_refSelectionService.CreateSelectionView<DesignLocalCompositeVM>();

            // Specific behavior to initialize the menu and the associated shortcut
            var menuItem = new MainMenuItemInfos
            {
                Header = GetAwaitedVisibilityMenuItemHeader(),
                Token = GetType() + "_MenuVisibilityToken",
                MenuCategory = MainMenuItemInfos.MenuCategories.WindowMenu,
                IndexInMenu = GetVisibilityMenuIndex(),
                InputKey = Key.Q,
                InputModifierKeys = ModifierKeys.Alt,
                AutoRegisterShortcut = true,
            };
            menuItem.Commands.Add(QuickAccessShorcutCommand);

            ServicesLocator.Resolve<IMainMenuService>().AddMenuItem(menuItem);
        }

        protected override int GetVisibilityMenuIndex()
        {
            return 10;
        }

        protected override void HandleIsVisibleChanged(bool refOldValue, bool refNewValue)
        {
            base.HandleIsVisibleChanged(refOldValue, refNewValue);

            // Hiding the popup drops and disposes the trigger details. They are rebuilt by the
            // next RequireQuickAccess call.
            if (refNewValue == false)
            {
                TriggersDetails = null;
            }
            IsQuickAccessVisible = refNewValue;
            if (ServicesLocator != null)
            {
                ServicesLocator.Resolve<IMainMenuService>().ChangeMenuItemHeader(GetType() + "_MenuVisibilityToken",
                    GetAwaitedVisibilityMenuItemHeader());
            }
        }

        #endregion

        #region Protected methods

        protected void OnSelectionChanged(object sender, EventArgs args)
        {
            // Only a single selected composite is tracked. Zero or several selected composites
            // clear DesignComposite, which also releases its cross-reference indicators.
            if (m_lstSelectedComposites.Count() == 1)
            {
                DesignComposite = m_lstSelectedComposites.FirstOrDefault();
            }
            else
            {
                DesignComposite = null;
            }
        }

        protected virtual void ExecuteAddTrigger(object objParameter)
        {
            if (DesignComposite != null)
            {
                // Assumes Definition is a DesignLocalCompositeDefinitionVM. Any other definition
                // type makes the cast yield null and throws here.
                var trigger = (DesignComposite.Definition as DesignLocalCompositeDefinitionVM).GetDefaultTrigger();
                if (trigger != null)
                {
                    // The whole add-and-select sequence is recorded as one undoable action named
                    // "A new trigger".
                    UndoHelper.TryStartActionRecording(ServicesLocator, "A new trigger");
                    var triggerVM = DesignComposite.AddTrigger(trigger);
                    ServicesLocator.Resolve<ISelectionService>().Select(triggerVM);
                    UndoHelper.TryStopActionRecording(ServicesLocator);

                }
            }
        }

        protected virtual bool CanExecuteAddTrigger(object objParameter)
        {
            // Enabled only when the definition already exposes at least one trigger, not merely
            // when a composite is selected.
            return ((DesignComposite != null && DesignComposite.Definition != null && DesignComposite.Definition.Triggers.FirstOrDefault() != null));
        }

        protected virtual void ExecuteShowMoreProperties(object objParameter)
        {
            if (ServicesLocator != null)
            {
                if (ServicesLocator.HasService<IExtensionCommandService>())
                {
                    IFWDelegateCommand command = ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("ShowPropertiesPanel");
                    if (command != null)
                    {
                        // Each of these panel-opening actions hides the popup once the command has
                        // run. The hide is skipped when the command is missing.
                        command.Execute(objParameter);
                        IsVisible = false;
                    }
                }
            }
        }

        protected virtual bool CanExecuteShowMoreProperties(object objParameter)
        {
            if (ServicesLocator != null)
            {
                if (ServicesLocator.HasService<IExtensionCommandService>())
                {
                    IFWDelegateCommand command = ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("ShowPropertiesPanel");
                    if (command != null)
                    {
                        return command.CanExecute(objParameter);
                    }
                }
            }
            return false;
        }

        private bool CanExecuteShowExistingTriggers(object o)
        {
            // Disabled when the current details list no triggers, because there would be nothing
            // to show in the triggers panel.
            if (TriggersDetails == null || TriggersDetails.Triggers == null || TriggersDetails.Triggers.Count == 0)
            {
                return false;
            }
            if (ServicesLocator != null)
            {
                if (ServicesLocator.HasService<IExtensionCommandService>())
                {
                    IFWDelegateCommand command = ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("ShowTriggersPanel");
                    if (command != null)
                    {
                        return command.CanExecute(o);
                    }
                }
            }
            return false;
        }

        private void ExecuteShowExistingTriggers(object o)
        {
            if (ServicesLocator != null)
            {
                if (ServicesLocator.HasService<IExtensionCommandService>())
                {
                    IFWDelegateCommand command = ServicesLocator.Resolve<IExtensionCommandService>().GetCommand("ShowTriggersPanel");
                    if (command != null)
                    {
                        command.Execute(o);
                        IsVisible = false;
                    }
                }
            }
        }

        private bool CanExecuteCutCommand(object o)
        {
            return (CopyPasteService != null && CopyPasteService.Cut.CanExecute(o));
        }

        private void ExecuteCutCommand(object o)
        {
            if (CopyPasteService != null)
            {
                CopyPasteService.Cut.Execute(o);
                IsVisible = false;
            }
        }
        
        private bool CanExecuteShortcutCommand(object o)
        {
            // Available whenever at least one composite is selected, even though the popup's
            // details need exactly one.
            return (m_lstSelectedComposites != null && m_lstSelectedComposites.Count() > 0);
        }

        private void ExecuteShortcutCommand(object o)
        {
            // The shortcut toggles the popup: pressing it while the popup is visible only closes
            // it.
            if (IsVisible)
            {
                IsVisible = false;
				return;
            }

            // Listeners get a chance to open the popup themselves, through RequireQuickAccess,
            // with their own placement. The pointer-based opening below runs only if none of them
            // did.
            RaiseShortcutQuickAccessDetected();
            if (!IsVisible)
            {
                FrameworkElement trueTarget = Mouse.PrimaryDevice.DirectlyOver as FrameworkElement;
                if (trueTarget == null)
                    trueTarget = Mouse.PrimaryDevice.Target as FrameworkElement;

                // The pointer position is taken relative to the element under it and converted to
                // screen coordinates. If there is no such element, GetPosition uses a null
                // reference and the point is kept as returned.
                var mousePosition = Mouse.PrimaryDevice.GetPosition(trueTarget);
                if (trueTarget != null)
                {
                    mousePosition = trueTarget.PointToScreen(mousePosition);
                }

                mousePosition = mousePosition.GetDpiSafeLocation();

                // A small 10x15 box at the pointer acts as the requestor, so Right places the
                // popup just beside the cursor with no extra offset.
                RequireQuickAccess(
                    new Rect(mousePosition.X, mousePosition.Y, 10, 15),
                    IFWOrientation.Right,
                    0, 0);
            }
        }
        #endregion
    }
}
