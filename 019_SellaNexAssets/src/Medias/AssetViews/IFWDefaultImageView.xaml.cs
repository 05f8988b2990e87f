/*
 * Holds the state a default image view binds to: export button icons, drawing and annotation tool
 * settings, title styling, tool button styling and a shape color. It also forwards drawing
 * commands to an annotation configuration object. Most property setters run the same sequence:
 * keep the old value, ask a Validate method (usually plain inequality), store the new value, call
 * a Handle hook, call NotifyPropertyChanged, then raise a typed changed event carrying the old and
 * new values. A few boolean setters skip validation and notify on every assignment. The
 * constructor creates the annotation configuration; its setter moves a reference count and Dispose
 * releases it, and the drawing methods do nothing while it is null. Toggling IsToolActivated
 * raises the DrawingModeActivated or DrawingModeDeactivated tree event, the file-status
 * subscription follows both the domain component and IsOnScreen, and PrepareGenerationInfos works
 * out a reduced decode width for wide images only in design mode.
 */
#pragma warning disable 1591

namespace SellaNex.Assets.Medias.AssetViews
{
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using SellaNex.Assets.AssetViews;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers;
    using SellaNex.Assets.Contracts;
    using SellaNex.Assets.Features.AssetViews;
    using SellaNex.Assets.Medias.Contracts;
    using SellaNex.Attributes;
    using SellaNex.Common;
    using SellaNex.Helpers;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.MVVM.ViewModel.TreeViewModel;
    using SellaNex.Maths;
    using SellaNex.ServicesLocator.Interfaces;
    using SellaNex.ServicesLocator.Interfaces.Logger;
    using SellaNex.SystemCore;
    using SellaNex.SystemCore.Reflection;

    using SellaNex.Assets.Assets;
    using SellaNex.Assets.Visuals;

    /// <summary>
    /// Class representing the default visual of an image.
    /// </summary>
    [IFWComposer(DisplayedName = "Default", IsBrowsable = true)]
    [IFWAssetViewDefinition(Name = "DefaultImage", ContractType = typeof(IIFWImageContract))]
    public class IFWDefaultImageViewVM : IFWAssetViewVM<IIFWImageContract>, IIFWTitleConfigurableAssetView,
        IIFWColorConfigurableAssetView, IIFWAnnotateConfigurableAssetView, IIFWExportConfigurableAssetView, IIFWToolAssetView
    {
        /// <summary>
        /// Indicates if we show sharing button or not.
        /// </summary>
        protected bool m_refShowExportButton = false;

        /// <summary>
        /// Indicates if we show sharing button or not.
        /// </summary>
        [IFWComposer(DisplayedName = "Show sharing button", IsBrowsable = true,
            Category = "Tools", SubCategory = "Sharing tool")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowExportButton
        {
            get
            {
                return m_refShowExportButton;
            }
            set
            {
                // There is no Validate step here, so assigning the current value still stores it,
                // notifies and raises ShowExportButtonChanged with equal old and new values. There
                // is also no Handle hook, so a derived class can react only through the event or
                // by overriding the virtual property itself.
                bool refOldValue = m_refShowExportButton;

                m_refShowExportButton = value;

                // NotifyPropertyChanged is called before the typed event is raised; every setter
                // in this class keeps that order, so general property listeners are reached before
                // typed event subscribers.
                this.NotifyPropertyChanged("ShowExportButton");
                this.RaiseShowExportButtonChanged(refOldValue, m_refShowExportButton);
            }
        }
        /// <summary>
        /// Typed counterpart of the general notification: handlers receive
        /// IFWPropertyChangedEventArgs holding the previous value and the value just stored.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowExportButtonChanged;
        /// <summary>
        /// The null check skips the call when no handler is attached. The arguments are passed old
        /// first, then new, and every Raise method in this class has this same shape.
        /// </summary>
        protected void RaiseShowExportButtonChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowExportButtonChanged != null)
            {
                this.ShowExportButtonChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Indicates the icon for sharing assets to restitute images on another device.
        /// </summary>
        protected System.Uri m_refExportButtonIcon = null;
        /// <summary>
        /// Gets or sets the Icon for sharing assets to restitute images on another device.
        /// </summary>
        [IFWComposer(Description = "Sharing icon", DisplayedName = "Sharing",
            Category = "Tools", SubCategory = "Sharing tool",
            Role = IFWComposerResourceRole.Icon, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri ExportButtonIcon
        {
            get
            {
                return m_refExportButtonIcon;
            }
            set
            {
                // The old value is captured before the field is overwritten so that both the
                // Handle hook and the changed event can report what was replaced.
                System.Uri refOldValue = m_refExportButtonIcon;

                // ValidateExportButtonIconChange is the gate: when it returns false, nothing is
                // stored and no notification or event goes out. Derived classes can override it to
                // reject values.
                if (this.ValidateExportButtonIconChange(refOldValue, value))
                {
                    m_refExportButtonIcon = value;

                    // The Handle hook runs after the field is set but before any notification, so
                    // an override sees the new value both in its argument and through the
                    // property.
                    this.HandleExportButtonIconChanged(refOldValue, m_refExportButtonIcon);

                    this.NotifyPropertyChanged("ExportButtonIcon");
                    this.RaiseExportButtonIconChanged(refOldValue, m_refExportButtonIcon);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<System.Uri> ExportButtonIconChanged;
        /// <summary>
        /// Called only from the ExportButtonIcon setter, and only after the Validate gate has
        /// accepted the change.
        /// </summary>
        protected void RaiseExportButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (this.ExportButtonIconChanged != null)
            {
                this.ExportButtonIconChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The default rule accepts only a different Uri. System.Uri overloads ==, so a new Uri
        /// object for the same address compares equal and the assignment is ignored. Null to null
        /// is rejected, and null to non-null or back is accepted.
        /// </summary>
        protected virtual bool ValidateExportButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Extension point called between the store and the notification; overrides receive the
        /// previous and stored icon.
        /// </summary>
        protected virtual void HandleExportButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue) { }
        /// <summary>
        /// Indicates the icon that appears when clicking on the export button.
        /// </summary>
        protected System.Uri m_refExportButtonIconSelected = null;
        /// <summary>
        /// Gets or sets the icon that appears when clicking on the export button.
        /// </summary>
        [IFWComposer(Description = "Selected for sharing icon", DisplayedName = "Selected sharing",
            Category = "Tools", SubCategory = "Sharing tool",
            Role = IFWComposerResourceRole.Icon, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri ExportButtonIconSelected
        {
            get
            {
                return m_refExportButtonIconSelected;
            }
            set
            {
                // Same gate, hook, notify and raise sequence as ExportButtonIcon, applied to its
                // own field, hook and event.
                System.Uri refOldValue = m_refExportButtonIconSelected;

                // Overriding ValidateExportButtonIconChange has no effect here; this property has
                // its own virtual gate.
                if (this.ValidateExportButtonIconSelectedChange(refOldValue, value))
                {
                    m_refExportButtonIconSelected = value;

                    this.HandleExportButtonIconSelectedChanged(refOldValue, m_refExportButtonIconSelected);

                    this.NotifyPropertyChanged("ExportButtonIconSelected");
                    this.RaiseExportButtonIconSelectedChanged(refOldValue, m_refExportButtonIconSelected);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<System.Uri> ExportButtonIconSelectedChanged;
        protected void RaiseExportButtonIconSelectedChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (this.ExportButtonIconSelectedChanged != null)
            {
                this.ExportButtonIconSelectedChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same Uri inequality rule as the plain export icon: an equal address is ignored, and null
        /// is accepted only when the current value is not null.
        /// </summary>
        protected virtual bool ValidateExportButtonIconSelectedChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Extension point for the selected export icon; runs before NotifyPropertyChanged with the
        /// new value already stored.
        /// </summary>
        protected virtual void HandleExportButtonIconSelectedChanged(System.Uri refOldValue, System.Uri refNewValue) { }
        /// <summary>
        /// Indicates if we show annotate button or not.
        /// </summary>
        protected bool m_refShowDrawingTools = false;
        /// <summary>
        /// Gets or sets a value indicating if we show annotate button or not.
        /// </summary>
        [IFWComposer(DisplayedName = "Show drawing tools", IsBrowsable = true,
            Category = "Tools", SubCategory = "Drawing tools")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowDrawingTools 
        {
            get
            {
                return m_refShowDrawingTools;
            }
            set
            {
                // Like ShowExportButton, this setter has no Validate step. Unlike it,
                // HandleShowDrawingToolsChanged runs on every assignment, including one that
                // repeats the current value, so an override must handle old equal to new.
                bool refOldValue = m_refShowDrawingTools;

                m_refShowDrawingTools = value;

                // The hook runs before notification, so an override that reads ShowDrawingTools
                // already sees the new value.
                this.HandleShowDrawingToolsChanged(refOldValue, m_refShowDrawingTools);

                this.NotifyPropertyChanged("ShowDrawingTools");
                this.RaiseShowDrawingToolsChanged(refOldValue, m_refShowDrawingTools);
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ShowDrawingToolsChanged;
        protected void RaiseShowDrawingToolsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowDrawingToolsChanged != null)
            {
                this.ShowDrawingToolsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Called on every assignment of ShowDrawingTools, changed or not.
        /// </summary>
        protected virtual void HandleShowDrawingToolsChanged(bool refOldValue, bool refNewValue) { }
        /// <summary>
        /// Indicates the colors that are available.
        /// </summary>
        protected IFWColorCollection m_refAvailableColors = null;
        /// <summary>
        /// Gets or sets the available colors.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ",
            DisplayedName = "Available colors", Description = "Available colors.", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColorCollection AvailableColors
        {
            get
            {
                return m_refAvailableColors;
            }
            set
            {
                // The previous collection reference is kept so the hook and event can compare old
                // and new lists.
                IFWColorCollection refOldValue = m_refAvailableColors;

                // Reassigning the same collection object after editing its items is rejected by
                // the default rule, so item-level changes inside the collection raise nothing from
                // this setter.
                if (this.ValidateAvailableColorsChange(refOldValue, value))
                {
                    m_refAvailableColors = value;

                    // The hook gets both collections, so an override can detach from the old one
                    // and attach to the new one before listeners are notified.
                    this.HandleAvailableColorsChanged(refOldValue, m_refAvailableColors);

                    this.NotifyPropertyChanged("AvailableColors");
                    this.RaiseAvailableColorsChanged(refOldValue, m_refAvailableColors);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColorCollection> AvailableColorsChanged;
        protected void RaiseAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            if (this.AvailableColorsChanged != null)
            {
                this.AvailableColorsChanged(this, new IFWPropertyChangedEventArgs<IFWColorCollection>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// A null request is accepted whenever the current value is not null, which lets the list
        /// be cleared. Assigning null while already null raises nothing.
        /// </summary>
        protected virtual bool ValidateAvailableColorsChange(IFWColorCollection refOldValue, IFWColorCollection refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Extension point for a new color list; empty by default.
        /// </summary>
        protected virtual void HandleAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue) { }
        /// <summary>
        /// Indicates the available widths.
        /// </summary>
        protected IFWStrokeInfoCollection m_refAvailableStrokes = null;
        /// <summary>
        /// Gets or sets the available widths.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ",
            DisplayedName = "Available widths", Description = "Available widths.", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWStrokeInfoCollection AvailableStrokes
        {
            get
            {
                return m_refAvailableStrokes;
            }
            set
            {
                // Same sequence as AvailableColors, applied to the stroke width list.
                IFWStrokeInfoCollection refOldValue = m_refAvailableStrokes;

                // Reassigning the same collection instance is refused by the default rule, as for
                // the colors.
                if (this.ValidateAvailableStrokesChange(refOldValue, value))
                {
                    m_refAvailableStrokes = value;

                    this.HandleAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);

                    this.NotifyPropertyChanged("AvailableStrokes");
                    this.RaiseAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWStrokeInfoCollection> AvailableStrokesChanged;
        protected void RaiseAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
        {
            if (this.AvailableStrokesChanged != null)
            {
                this.AvailableStrokesChanged(this, new IFWPropertyChangedEventArgs<IFWStrokeInfoCollection>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same rule as ValidateAvailableColorsChange: only a request that compares unequal to the
        /// current collection passes.
        /// </summary>
        protected virtual bool ValidateAvailableStrokesChange(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Extension point for a new stroke list; runs before NotifyPropertyChanged.
        /// </summary>
        protected virtual void HandleAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue) { }
        /// <summary>
        /// Indicates if we show grid or not during drawing mode.
        /// </summary>
        protected bool m_refShowDrawingGrid = false;
        /// <summary>
        /// Gets or sets a value indicating if we show grid during the drawing mode mode or not.
        /// </summary>
        [IFWComposer(DisplayedName = "Show drawing grid", IsBrowsable = true,
            Category = "Tools", SubCategory = "Drawing tools")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowDrawingGrid
        {
            get
            {
                return m_refShowDrawingGrid;
            }
            set
            {
                // No Validate step: HandleShowDrawingGridChanged, the notification and the event
                // all run even when the value is unchanged.
                bool refOldValue = m_refShowDrawingGrid;

                m_refShowDrawingGrid = value;

                // Overrides receive equal old and new values when the same flag is assigned twice.
                this.HandleShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);

                this.NotifyPropertyChanged("ShowDrawingGrid");
                this.RaiseShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ShowDrawingGridChanged;
        protected void RaiseShowDrawingGridChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowDrawingGridChanged != null)
            {
                this.ShowDrawingGridChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Called on every assignment of ShowDrawingGrid.
        /// </summary>
        protected virtual void HandleShowDrawingGridChanged(bool refOldValue, bool refNewValue) { }
        /// <summary>
        /// Indicates if we show drawing mode label or not.
        /// </summary>
        protected bool m_refShowDrawingLabel = true;
        /// <summary>
        /// Gets or sets a value indicating if we show drawing mode label or not.
        /// </summary>
        [IFWComposer(Description = "Indicates if we show drawing mode label or not",
            DisplayedName = "Show drawing mode label",
            Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public bool ShowDrawingLabel
        {
            get
            {
                return m_refShowDrawingLabel;
            }
            set
            {
                // Unlike the ShowDrawingTools and ShowDrawingGrid setters, this one is gated.
                // Setting true while already true, which is the initial value, raises nothing.
                bool refOldValue = m_refShowDrawingLabel;

                // Only a real change passes the default gate, so the hook, notification and event
                // fire once per transition.
                if (this.ValidateShowDrawingLabelChange(refOldValue, value))
                {
                    m_refShowDrawingLabel = value;

                    this.HandleShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);

                    this.NotifyPropertyChanged("ShowDrawingLabel");
                    this.RaiseShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ShowDrawingLabelChanged;
        protected void RaiseShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowDrawingLabelChanged != null)
            {
                this.ShowDrawingLabelChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Plain value comparison of two booleans; overriding it could let repeated assignments
        /// through.
        /// </summary>
        protected virtual bool ValidateShowDrawingLabelChange(bool refOldValue, bool refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Extension point for toggling the drawing mode label; empty by default.
        /// </summary>
        protected virtual void HandleShowDrawingLabelChanged(bool refOldValue, bool refNewValue) { }
        /// <summary>
        /// Indicates the drawing mode label text.
        /// </summary>
        protected string m_refDrawingLabel = IFWAnnotationConfiguration.DRAWING_LABEL;
        /// <summary>
        /// Gets or sets the drawing mode label text.
        /// </summary>
        [IFWComposer(Description = "Indicates the drawing mode label text",
            DisplayedName = "Drawing mode label text",
            Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public string DrawingLabel
        {
            get
            {
                return m_refDrawingLabel;
            }
            set
            {
                // The default text comes from the IFWAnnotationConfiguration.DRAWING_LABEL
                // constant, so the first accepted change reports that constant as the old value.
                string refOldValue = m_refDrawingLabel;

                // Gated by ValidateDrawingLabelChange; a rejected value leaves the constant or the
                // previous text in place.
                if (this.ValidateDrawingLabelChange(refOldValue, value))
                {
                    m_refDrawingLabel = value;

                    this.HandleDrawingLabelChanged(refOldValue, m_refDrawingLabel);

                    this.NotifyPropertyChanged("DrawingLabel");
                    this.RaiseDrawingLabelChanged(refOldValue, m_refDrawingLabel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> DrawingLabelChanged;
        protected void RaiseDrawingLabelChanged(string refOldValue, string refNewValue)
        {
            if (this.DrawingLabelChanged != null)
            {
                this.DrawingLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// String != compares contents, so an equal string built elsewhere is ignored. Null and an
        /// empty string count as different values.
        /// </summary>
        protected virtual bool ValidateDrawingLabelChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Extension point for a new drawing label text.
        /// </summary>
        protected virtual void HandleDrawingLabelChanged(string refOldValue, string refNewValue) { }
        /// <summary>
        /// Indicates the Erase All label text.
        /// </summary>
        protected string m_refEraseAllLabel = IFWAnnotationConfiguration.ERASE_ALL_LABEL;
        /// <summary>
        /// Gets or sets the Erase All label text.
        /// </summary>
        [IFWComposer(Description = "Indicates the Erase All label text",
            DisplayedName = "Erase All label text",
            Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public string EraseAllLabel
        {
            get
            {
                return m_refEraseAllLabel;
            }
            set
            {
                // The default text comes from IFWAnnotationConfiguration.ERASE_ALL_LABEL and is
                // reported as the old value on the first change.
                string refOldValue = m_refEraseAllLabel;

                // Same content-based string gate as DrawingLabel.
                if (this.ValidateEraseAllLabelChange(refOldValue, value))
                {
                    m_refEraseAllLabel = value;

                    this.HandleEraseAllLabelChanged(refOldValue, m_refEraseAllLabel);

                    this.NotifyPropertyChanged("EraseAllLabel");
                    this.RaiseEraseAllLabelChanged(refOldValue, m_refEraseAllLabel);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<string> EraseAllLabelChanged;
        protected void RaiseEraseAllLabelChanged(string refOldValue, string refNewValue)
        {
            if (this.EraseAllLabelChanged != null)
            {
                this.EraseAllLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Content comparison of strings; null to empty, or empty to null, is accepted as a change.
        /// </summary>
        protected virtual bool ValidateEraseAllLabelChange(string refOldValue, string refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Extension point for a new Erase All label text.
        /// </summary>
        protected virtual void HandleEraseAllLabelChanged(string refOldValue, string refNewValue) { }
        /// <summary>
        /// Indicates the icon of drawing tools.
        /// </summary>
        protected System.Uri m_refDrawingToolsIcon = null;
        /// <summary>
        /// Gets or sets the icon of drawing tools.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of drawing tools", DisplayedName = "Drawing tools",
            Category = "Tools", SubCategory = "Drawing tools",
            Role = IFWComposerResourceRole.Icon, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri DrawingToolsIcon
        {
            get
            {
                return m_refDrawingToolsIcon;
            }
            set
            {
                // Same sequence as the export icons, for the icon shown when drawing tools are not
                // active.
                System.Uri refOldValue = m_refDrawingToolsIcon;

                // Uri equality compares addresses, so re-setting an equal Uri is ignored.
                if (this.ValidateDrawingToolsIconChange(refOldValue, value))
                {
                    m_refDrawingToolsIcon = value;

                    this.HandleDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);

                    this.NotifyPropertyChanged("DrawingToolsIcon");
                    this.RaiseDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<System.Uri> DrawingToolsIconChanged;
        protected void RaiseDrawingToolsIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (this.DrawingToolsIconChanged != null)
            {
                this.DrawingToolsIconChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Default Uri inequality rule; override to refuse specific icons.
        /// </summary>
        protected virtual bool ValidateDrawingToolsIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Extension point for the inactive drawing tools icon.
        /// </summary>
        protected virtual void HandleDrawingToolsIconChanged(System.Uri refOldValue, System.Uri refNewValue) { }
        /// <summary>
        /// Indicates the icon of drawing tools when they are activated.
        /// </summary>
        protected System.Uri m_refDrawingToolsIconActivated = null;
        /// <summary>
        /// Gets or sets the icon of drawing tools when they are activated.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of drawing tools when activated",
            DisplayedName = "Selected drawing tools",
            Category = "Tools", SubCategory = "Drawing tools",
            Role = IFWComposerResourceRole.Icon, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri DrawingToolsIconActivated
        {
            get
            {
                return m_refDrawingToolsIconActivated;
            }
            set
            {
                // Same sequence for the icon shown while drawing tools are active; it has its own
                // gate and hook.
                System.Uri refOldValue = m_refDrawingToolsIconActivated;

                // Independent of DrawingToolsIcon; setting one never touches the other.
                if (this.ValidateDrawingToolsIconActivatedChange(refOldValue, value))
                {
                    m_refDrawingToolsIconActivated = value;

                    this.HandleDrawingToolsIconActivatedChanged(refOldValue, m_refDrawingToolsIconActivated);

                    this.NotifyPropertyChanged("DrawingToolsIconActivated");
                    this.RaiseDrawingToolsIconActivatedChanged(refOldValue, m_refDrawingToolsIconActivated);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<System.Uri> DrawingToolsIconActivatedChanged;
        protected void RaiseDrawingToolsIconActivatedChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (this.DrawingToolsIconActivatedChanged != null)
            {
                this.DrawingToolsIconActivatedChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Same Uri inequality rule as the other icon properties.
        /// </summary>
        protected virtual bool ValidateDrawingToolsIconActivatedChange(System.Uri refOldValue, System.Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Extension point for the active drawing tools icon.
        /// </summary>
        protected virtual void HandleDrawingToolsIconActivatedChanged(System.Uri refOldValue, System.Uri refNewValue) { }
        /// <summary>
        /// Indicates the stroke color.
        /// </summary>
        protected IFWColor m_refStrokeColor = new IFWColor("#FF000000");
        /// <summary>
        /// Gets or sets the stroke color.
        /// </summary>
        [IFWComposer(DisplayedName = "Stroke color", IsBrowsable = false,
            Category = "Tools", SubCategory = "Drawing tools")]
        [IFWViewModelInterfaceProperty]
        public IFWColor StrokeColor
        {
            get
            {
                return m_refStrokeColor;
            }
            set
            {
                // The gate is written inline with != instead of a virtual Validate method, so
                // derived classes cannot change it. Whether two IFWColor objects for the same
                // color count as equal depends on IFWColor's != operator.
                IFWColor refOldValue = m_refStrokeColor;

                if (m_refStrokeColor != value)
                {
                    m_refStrokeColor = value;

                    // HandleStrokeColorChanged is the same virtual hook pattern, called before
                    // notification even though the gate is inline.
                    HandleStrokeColorChanged(refOldValue, m_refStrokeColor);

                    this.NotifyPropertyChanged("StrokeColor");
                    this.RaiseStrokeColorChanged(refOldValue, m_refStrokeColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> StrokeColorChanged;
        protected void RaiseStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.StrokeColorChanged != null)
            {
                this.StrokeColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Extension point for the active pen color.
        /// </summary>
        protected virtual void HandleStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue) { }
        /// <summary>
        /// Indicates the stroke width.
        /// </summary>
        protected double m_refStrokeWidth = 1;
        /// <summary>
        /// Gets or sets the stroke width.
        /// </summary>
        [IFWComposer(DisplayedName = "Stroke width", IsBrowsable = false, Category = "Tools", SubCategory = "Drawing tools")]
        [IFWViewModelInterfaceProperty]
        [IFWComposerRangeConstraint(Max = 40, Min = 1, Precision = 1)]
        public double StrokeWidth
        {
            get
            {
                return m_refStrokeWidth;
            }
            set
            {
                // The old width is kept for the hook and the event.
                double refOldValue = m_refStrokeWidth;

                // Equality goes through IFWMathHelper.Equal with a third argument of 1, while
                // TitleRadius and ToolButtonsRadius use the two-argument form. The 1 to 40 range
                // comes only from the attribute; this setter stores any value that passes the
                // equality check.
                if (!IFWMathHelper.Equal(m_refStrokeWidth, value, 1))
                {
                    m_refStrokeWidth = value;

                    // The hook sees the new width before any listener is notified.
                    this.HandleStrokeWidthChanged(refOldValue, m_refStrokeWidth);

                    this.NotifyPropertyChanged("StrokeWidth");
                    this.RaiseStrokeWidthChanged(refOldValue, m_refStrokeWidth);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> StrokeWidthChanged;
        protected void RaiseStrokeWidthChanged(double refOldValue, double refNewValue)
        {
            if (this.StrokeWidthChanged != null)
            {
                this.StrokeWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Extension point for the pen width.
        /// </summary>
        protected virtual void HandleStrokeWidthChanged(double refOldValue, double refNewValue) { }
        /// <summary>
        /// Indicates the editing mode.
        /// </summary>
        protected IFWInkEditingMode m_refEditingMode = IFWInkEditingMode.Ink;
        /// <summary>
        /// Gets or sets the edit mode.
        /// </summary>
        [IFWComposer(Description = "Indicates the editing mode", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public IFWInkEditingMode EditingMode
        {
            get
            {
                return m_refEditingMode;
            }
            set
            {
                // Editing mode starts as Ink, so the first change to another mode reports Ink as
                // the old value.
                IFWInkEditingMode refOldValue = m_refEditingMode;

                // Enum values are compared by value; re-setting the current mode is ignored.
                if (this.ValidateEditingModeChange(refOldValue, value))
                {
                    m_refEditingMode = value;

                    this.HandleEditingModeChanged(refOldValue, m_refEditingMode);

                    this.NotifyPropertyChanged("EditingMode");
                    this.RaiseEditingModeChanged(refOldValue, m_refEditingMode);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWInkEditingMode> EditingModeChanged;
        protected void RaiseEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
        {
            if (this.EditingModeChanged != null)
            {
                this.EditingModeChanged(this, new IFWPropertyChangedEventArgs<IFWInkEditingMode>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Only a different mode passes by default.
        /// </summary>
        protected virtual bool ValidateEditingModeChange(IFWInkEditingMode refOldValue, IFWInkEditingMode refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Extension point for switching the editing mode.
        /// </summary>
        protected virtual void HandleEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue) { }
        /// <summary>
        /// Indicates if tool are displayed or not.
        /// </summary>
        protected bool m_refIsToolActivated = false;
        /// <summary>
        /// Gets or sets a value indicating if tools are displayed or not.
        /// </summary>
        public bool IsToolActivated
        {
            get
            {
                return m_refIsToolActivated;
            }
            set
            {
                // This property carries no composer or view-model-interface attributes, unlike
                // most properties here.
                bool refOldValue = m_refIsToolActivated;

                if (this.ValidateIsToolActivatedChange(refOldValue, value))
                {
                    m_refIsToolActivated = value;

                    // HandleIsToolActivatedChanged raises the drawing mode tree events before
                    // NotifyPropertyChanged, so tree event handlers run before property listeners
                    // are told of the change.
                    this.HandleIsToolActivatedChanged(refOldValue, m_refIsToolActivated);

                    this.NotifyPropertyChanged("IsToolActivated");
                    this.RaiseIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;
        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (this.IsToolActivatedChanged != null)
            {
                this.IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Only a real change passes, which keeps the activated and deactivated tree events paired.
        /// </summary>
        protected virtual bool ValidateIsToolActivatedChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Maps the new value to a tree event: true raises DrawingModeActivated and false raises
        /// DrawingModeDeactivated. With the default gate the two events alternate, one per
        /// transition. An override that does not call this base loses both events.
        /// </summary>
        protected virtual void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (refNewValue)
            {
                this.RaiseDrawingModeActivated();
            }
            else
            {
                this.RaiseDrawingModeDeactivated();
            }
        }
        /// <summary>
        /// The veil color displayed when the annotation state is turned on.
        /// </summary>
        protected IFWColor m_refAnnotationVeilColor = new IFWColor("#40FFFFFF");
        /// <summary>
        /// Gets or sets the veil color of the veil displayed when the annotation state is turned on.
        /// </summary>
        [IFWComposer(Description = "Indicates mask color when drawing mode is on", DisplayedName = "Drawing mode mask",
            Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public IFWColor AnnotationVeilColor
        {
            get
            {
                return m_refAnnotationVeilColor;
            }
            set
            {
                // The veil color starts as the #40FFFFFF value set on the field and is reported as
                // the old value on the first change.
                IFWColor refOldValue = m_refAnnotationVeilColor;

                // Gated by a virtual check, unlike the title and tool button colors, which use
                // inline comparisons.
                if (this.ValidateAnnotationVeilColorChange(refOldValue, value))
                {
                    m_refAnnotationVeilColor = value;

                    this.HandleAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);

                    this.NotifyPropertyChanged("AnnotationVeilColor");
                    this.RaiseAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> AnnotationVeilColorChanged;
        protected void RaiseAnnotationVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.AnnotationVeilColorChanged != null)
            {
                this.AnnotationVeilColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Accepts any request that compares unequal to the current color, including null.
        /// </summary>
        protected virtual bool ValidateAnnotationVeilColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Extension point for the veil color.
        /// </summary>
        protected virtual void HandleAnnotationVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue) { }
        /// <summary>
        /// Gets the annotate configuration.
        /// </summary>
        protected IFWAssetAnnotationConfiguration m_refAnnotationConfiguration = null;
        /// <summary>
        /// Gets the annotate configuration.
        /// </summary>
        public IFWAssetAnnotationConfiguration AnnotationConfiguration
        {
            get
            {
                return m_refAnnotationConfiguration;
            }
            protected set
            {
                // The setter is protected; in this class only the constructor, which supplies a
                // new configuration, and Dispose, which assigns null, use it.
                IFWAssetAnnotationConfiguration refOldValue = m_refAnnotationConfiguration;

                // Re-setting the same configuration object is rejected here, which keeps its
                // reference count from being raised twice.
                if (this.ValidateAnnotationConfigurationChange(refOldValue, value))
                {
                    m_refAnnotationConfiguration = value;

                    // Reference counting happens in the hook before notification, so listeners see
                    // a configuration that already holds its added reference.
                    this.HandleAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                    
                    this.NotifyPropertyChanged("AnnotationConfiguration");
                    this.RaiseAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWAssetAnnotationConfiguration> AnnotationConfigurationChanged;
        protected void RaiseAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            if (this.AnnotationConfigurationChanged != null)
            {
                this.AnnotationConfigurationChanged(this, new IFWPropertyChangedEventArgs<IFWAssetAnnotationConfiguration>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationConfigurationChange(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refRequestedValue)
        {
            return !(refOldValue == refRequestedValue);
        }
        /// <summary>
        /// Releases one reference on the old configuration and takes one on the new one, skipping
        /// null on either side. For example, the constructor's null-to-new change calls only
        /// AddReference, and Dispose's change to null calls only RemoveReference on the current
        /// one.
        /// </summary>
        protected virtual void HandleAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }
        }
        /// <summary>
        /// Show title.
        /// </summary>
        protected bool m_refShowTitle = false;
        /// <summary>
        /// Gets or sets a value indicating whether the title is shown.
        /// </summary>
        [IFWComposer(DisplayedName = "Show title", IsBrowsable = false, Category = "Title")]
        [IFWViewModelInterfaceProperty]
        public virtual bool ShowTitle
        {
            get
            {
                return m_refShowTitle;
            }
            set
            {
                // No gate and no Handle hook, as with ShowExportButton: every assignment notifies
                // and raises ShowTitleChanged, even when the value is unchanged.
                bool refOldValue = m_refShowTitle;

                m_refShowTitle = value;

                this.NotifyPropertyChanged("ShowTitle");
                this.RaiseShowTitleChanged(refOldValue, m_refShowTitle);
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;
        protected void RaiseShowTitleChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowTitleChanged != null)
            {
                this.ShowTitleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// TitleFlat.
        /// </summary>
        protected bool m_refTitleFlat = false;
        /// <summary>
        /// Gets or sets a value indicating whether the title shape shall be flat.
        /// </summary>
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        [IFWViewModelInterfaceProperty]
        public bool TitleFlat
        {
            get
            {
                return m_refTitleFlat;
            }
            set
            {
                // The old flag is captured before the inline comparison.
                bool refOldValue = m_refTitleFlat;

                // Inline != gate with no Handle hook; derived classes can react only through
                // TitleFlatChanged.
                if (m_refTitleFlat != value)
                {
                    m_refTitleFlat = value;

                    this.NotifyPropertyChanged("TitleFlat");
                    this.RaiseTitleFlatChanged(refOldValue, m_refTitleFlat);
                }

            }
        }
        public event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;
        protected void RaiseTitleFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (this.TitleFlatChanged != null)
            {
                this.TitleFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Radius.
        /// </summary>
        protected double m_refTitleRadius = 10;
        /// <summary>
        /// Gets or sets the radius of the title in pixels.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public double TitleRadius
        {
            get
            {
                return m_refTitleRadius;
            }
            set
            {
                // The old radius is kept for the event arguments.
                double refOldValue = m_refTitleRadius;

                // Two-argument IFWMathHelper.Equal decides whether the radius changed; the 0 to 50
                // range is declared by the attribute and not enforced here.
                if (!IFWMathHelper.Equal(m_refTitleRadius, value))
                {
                    m_refTitleRadius = value;

                    this.NotifyPropertyChanged("TitleRadius");
                    this.RaiseTitleRadiusChanged(refOldValue, m_refTitleRadius);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;
        protected void RaiseTitleRadiusChanged(double refOldValue, double refNewValue)
        {
            if (this.TitleRadiusChanged != null)
            {
                this.TitleRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The text.
        /// </summary>
        protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF");
        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        [IFWComposer(DisplayedName = "Text color", IsBrowsable = false, Category = "Title")]
        [IFWViewModelInterfaceProperty]
        public virtual IFWColor TextColor
        {
            get
            {
                return m_refTextColor;
            }
            set
            {
                // The text color starts as the #FFFFFFFF value set on the field.
                IFWColor refOldValue = m_refTextColor;
                // Calls a private, non-virtual check, so unlike ValidateColorChange this rule
                // cannot be overridden.
                if (ValidateTextColorChange(refOldValue, value))
                {
                    m_refTextColor = value;

                    this.NotifyPropertyChanged("TextColor");
                    this.RaiseTextColorChanged(refOldValue, m_refTextColor);
                }
            }
        }
        /// <summary>
        /// Two-step check. The requested color's ToString must match IFWColor.ColorRegex, otherwise
        /// a debug entry is written and the set is refused; after that, only a value unequal to the
        /// current one passes. The request must not be null, since ToString is called on it before
        /// any other test.
        /// </summary>
        private bool ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                // The entry goes through this view model's ServicesLocator at medium priority, and
                // the set is refused right after.
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Medium);
                return false;
            }
            return !(refOldValue == refRequestedValue);
        }
        public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;
        protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TextColorChanged != null)
            {
                this.TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The title fill color.
        /// </summary>
        protected IFWColor m_refTitleFillColor = new IFWColor("#CC000000");
        /// <summary>
        /// Gets or sets the title fill color.
        /// </summary>
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor TitleFillColor
        {
            get
            {
                return m_refTitleFillColor;
            }
            set
            {
                // Inline gate with no hook; the title fill starts as #CC000000.
                IFWColor refOldValue = m_refTitleFillColor;

                if (m_refTitleFillColor != value)
                {
                    m_refTitleFillColor = value;

                    this.NotifyPropertyChanged("TitleFillColor");
                    this.RaiseTitleFillColorChanged(refOldValue, m_refTitleFillColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;
        protected void RaiseTitleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TitleFillColorChanged != null)
            {
                this.TitleFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The title outline color.
        /// </summary>
        protected IFWColor m_refTitleOutlineColor = new IFWColor("#C0AAAAAA");
        /// <summary>
        /// Gets or sets the title outline color.
        /// </summary>
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor TitleOutlineColor
        {
            get
            {
                return m_refTitleOutlineColor;
            }
            set
            {
                // Inline gate with no hook, like the fill color; the outline starts as #C0AAAAAA.
                IFWColor refOldValue = m_refTitleOutlineColor;

                if (m_refTitleOutlineColor != value)
                {
                    m_refTitleOutlineColor = value;

                    this.NotifyPropertyChanged("TitleOutlineColor");
                    this.RaiseTitleOutlineColorChanged(refOldValue, m_refTitleOutlineColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;
        protected void RaiseTitleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TitleOutlineColorChanged != null)
            {
                this.TitleOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Flat.
        /// </summary>
        protected bool m_refToolButtonsFlat = false;
        /// <summary>
        /// Gets or sets a value indicating whether the tool buttons shape shall be flat.
        /// </summary>
        [IFWComposer(DisplayedName = "Flat", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public bool ToolButtonsFlat
        {
            get
            {
                return m_refToolButtonsFlat;
            }
            set
            {
                // Inline gate, no hook. Unlike the title styling, the tool button style properties
                // are marked browsable in their composer attribute.
                bool refOldValue = m_refToolButtonsFlat;

                if (m_refToolButtonsFlat != value)
                {
                    m_refToolButtonsFlat = value;

                    this.NotifyPropertyChanged("ToolButtonsFlat");
                    this.RaiseToolButtonsFlatChanged(refOldValue, m_refToolButtonsFlat);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;
        protected void RaiseToolButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ToolButtonsFlatChanged != null)
            {
                this.ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether a drop shadow shall be shown under the tool buttons.
        /// </summary>
        protected bool m_refToolButtonsShadow = false;
        /// <summary>
        /// Gets or sets a value indicating whether a drop shadow shall be shown under the tool buttons.
        /// </summary>
        [IFWComposer(DisplayedName = "Shadow", IsBrowsable = true,
            Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public bool ToolButtonsShadow
        {
            get
            {
                return m_refToolButtonsShadow;
            }
            set
            {
                // Inline gate, no hook; only a different flag is stored and announced.
                bool refOldValue = m_refToolButtonsShadow;

                if (m_refToolButtonsShadow != value)
                {
                    m_refToolButtonsShadow = value;

                    this.NotifyPropertyChanged("ToolButtonsShadow");
                    this.RaiseToolButtonsShadowChanged(refOldValue, m_refToolButtonsShadow);
                }

            }
        }
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;
        protected void RaiseToolButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ToolButtonsShadowChanged != null)
            {
                this.ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Gets or sets the radius in pixels of the shape that constitutes the tool buttons.
        /// </summary>
        protected double m_refToolButtonsRadius = 5;
        /// <summary>
        /// Gets or sets the radius in pixels of the shape that constitutes the tool buttons.
        /// </summary>
        [IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Radius", IsBrowsable = true,
            Category = "Tools", SubCategory = "Tool buttons style")]
        public double ToolButtonsRadius
        {
            get
            {
                return m_refToolButtonsRadius;
            }
            set
            {
                // The old radius is kept for the event.
                double refOldValue = m_refToolButtonsRadius;

                // Two-argument IFWMathHelper.Equal, as for TitleRadius; the 0 to 20 range is
                // declared only by the attribute.
                if (!IFWMathHelper.Equal(m_refToolButtonsRadius, value))
                {
                    m_refToolButtonsRadius = value;

                    this.NotifyPropertyChanged("ToolButtonsRadius");
                    this.RaiseToolButtonsRadiusChanged(refOldValue, m_refToolButtonsRadius);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;
        protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (this.ToolButtonsRadiusChanged != null)
            {
                this.ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The tool buttons fill color.
        /// </summary>
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");
        /// <summary>
        /// Gets or sets the tool buttons fill color.
        /// </summary>
        [IFWComposer(DisplayedName = "Fill color", IsBrowsable = true,
            Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsFillColor
        {
            get
            {
                return m_refToolButtonsFillColor;
            }
            set
            {
                // The fill color starts as #7F000000, the same value used for the outline and
                // pressed colors.
                IFWColor refOldValue = m_refToolButtonsFillColor;

                // Inline gate with no hook, so derived classes cannot refuse a value.
                if (m_refToolButtonsFillColor != value)
                {
                    m_refToolButtonsFillColor = value;

                    this.NotifyPropertyChanged("ToolButtonsFillColor");
                    this.RaiseToolButtonsFillColorChanged(refOldValue, m_refToolButtonsFillColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;
        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsFillColorChanged != null)
            {
                this.ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The tool buttons outline color.
        /// </summary>
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");
        /// <summary>
        /// Gets or sets the tool buttons outline color.
        /// </summary>
        [IFWComposer(DisplayedName = "Outline color", IsBrowsable = true,
            Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsOutlineColor
        {
            get
            {
                return m_refToolButtonsOutlineColor;
            }
            set
            {
                // Inline gate; the outline is independent of the fill even though both start with
                // the same value.
                IFWColor refOldValue = m_refToolButtonsOutlineColor;

                if (m_refToolButtonsOutlineColor != value)
                {
                    m_refToolButtonsOutlineColor = value;

                    this.NotifyPropertyChanged("ToolButtonsOutlineColor");
                    this.RaiseToolButtonsOutlineColorChanged(refOldValue, m_refToolButtonsOutlineColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;
        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsOutlineColorChanged != null)
            {
                this.ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The tool buttons of tool activated color.
        /// </summary>
        protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");
        /// <summary>
        /// Gets or sets the tool buttons fill color when tools are activated.
        /// </summary>
        [IFWComposer(DisplayedName = "Checked color", IsBrowsable = true,
            Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsActivatedColor
        {
            get
            {
                return m_refToolButtonsActivatedColor;
            }
            set
            {
                // The checked-state color starts as #B2DEDEDE.
                IFWColor refOldValue = m_refToolButtonsActivatedColor;

                // Inline gate with no hook.
                if (m_refToolButtonsActivatedColor != value)
                {
                    m_refToolButtonsActivatedColor = value;

                    this.NotifyPropertyChanged("ToolButtonsActivatedColor");
                    this.RaiseToolButtonsActivatedColorChanged(refOldValue, m_refToolButtonsActivatedColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;
        protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsActivatedColorChanged != null)
            {
                this.ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The tool buttons of pressed color.
        /// </summary>
        protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");
        /// <summary>
        /// Gets or sets the tool buttons fill color when it is pressed.
        /// </summary>
        [IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true,
            Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsPressedColor
        {
            get
            {
                return m_refToolButtonsPressedColor;
            }
            set
            {
                // Inline gate; the pressed color shares its starting value with the fill and
                // outline colors.
                IFWColor refOldValue = m_refToolButtonsPressedColor;

                if (m_refToolButtonsPressedColor != value)
                {
                    m_refToolButtonsPressedColor = value;

                    this.NotifyPropertyChanged("ToolButtonsPressedColor");
                    this.RaiseToolButtonsPressedColorChanged(refOldValue, m_refToolButtonsPressedColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged;
        protected void RaiseToolButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ToolButtonsPressedColorChanged != null)
            {
                this.ToolButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// The color.
        /// </summary>
        protected IFWColor m_refColor = null;
        /// <summary>
        /// Gets or sets the shapes fill color.
        /// </summary>
        [IFWComposer(DisplayedName = "Color", IsBrowsable = false, Category = "Appearance")]
        [IFWViewModelInterfaceProperty]
        public virtual IFWColor Color
        {
            get
            {
                return m_refColor;
            }
            set
            {
                // The field starts null, so the first accepted color reports null as the old
                // value.
                IFWColor refOldValue = m_refColor;

                // ValidateColorChange is virtual, unlike the private check used by TextColor.
                if (ValidateColorChange(refOldValue, value))
                {
                    m_refColor = value;

                    this.NotifyPropertyChanged("Color");
                    this.RaiseColorChanged(refOldValue, m_refColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;
        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ColorChanged != null)
            {
                this.ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Only the regex test applies and there is no equality test, so assigning the current
        /// color again still notifies and raises ColorChanged. A null request cannot be accepted,
        /// because ToString is called on it.
        /// </summary>
        protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                // Same log text and priority as the TextColor check.
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.Medium);
                return false;
            }
            return true;
        }
        #region Drawing

        /// <summary>
        /// Initializes a new instance of the <see cref="IFWDefaultImageViewVM"/> class.
        /// </summary>
        public IFWDefaultImageViewVM()
            : base()
        {
            // Passes this view model to the configuration and assigns it through the property
            // setter, so HandleAnnotationConfigurationChanged takes the first reference. The
            // drawing methods below depend on this non-null value until Dispose clears it.
            this.AnnotationConfiguration = new IFWAssetAnnotationConfiguration(this);
        }

        /// <summary>
        /// Drawing mode activated.
        /// </summary>
        public static IFWTreeEvent DrawingModeActivatedTreeEvent = new IFWTreeEvent("DrawingModeActivated", IFWRoutingMode.Direct);
        /// <summary>
        /// Occurs when AnnotationState is activated.
        /// </summary>
        public event IFWTreeEventHandler DrawingModeActivated
        {
            // Handlers are kept by the tree event system under the static
            // DrawingModeActivatedTreeEvent key rather than in a delegate field, so they must be
            // detached through the remove accessor.
            add
            {
                this.AddTreeEventHandler(DrawingModeActivatedTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(DrawingModeActivatedTreeEvent, value);
            }
        }
        protected void RaiseDrawingModeActivated()
        {
            // Raised only from HandleIsToolActivatedChanged in the shown code, with this view
            // model as the event source.
            this.RaiseEvent(new IFWTreeEventArgs(DrawingModeActivatedTreeEvent, (this)));
        }
        /// <summary>
        /// Drawing mode Deactivated.
        /// </summary>
        public static IFWTreeEvent DrawingModeDeactivatedTreeEvent = new IFWTreeEvent("DrawingModeDeactivated", IFWRoutingMode.Direct);
        /// <summary>
        /// Occurs when AnnotationState is Deactivated.
        /// </summary>
        public event IFWTreeEventHandler DrawingModeDeactivated
        {
            // Same storage scheme as DrawingModeActivated, keyed by
            // DrawingModeDeactivatedTreeEvent.
            add
            {
                this.AddTreeEventHandler(DrawingModeDeactivatedTreeEvent, value);
            }
            remove
            {
                this.RemoveTreeEventHandler(DrawingModeDeactivatedTreeEvent, value);
            }
        }                
        protected void RaiseDrawingModeDeactivated()
        {
            // Raised when IsToolActivated changes to false, with this view model as the source.
            this.RaiseEvent(new IFWTreeEventArgs(DrawingModeDeactivatedTreeEvent, (this)));
        }
        #endregion
        #region Write attribute methods
        /// <summary>
        /// Called when the file existing status of the domain component changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        private void OnDomainFileExistingStatusChanged(object sender, IFWPropertyChangedEventArgs<IFWFileExistingStatus> args)
        {
        }
        /// <summary>
        /// Called when the parent container visual changes.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        protected void OnParentAssetContainerInterfaceChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
        }
        /// <summary>
        /// Setup the drawing mode on.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing Mode on.")]
        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ",
            DisplayedName = "Turn Drawing Mode on", Description = "Turn Drawing Mode on.", IsBrowsable = true)]
        public void TurnDrawingModeOn()
        {
            // Forwards to the annotation configuration. When it is null, as after Dispose, the
            // call is dropped without error, and every drawing and erase method below uses the
            // same guard.
            if (this.AnnotationConfiguration != null)
            {
                this.AnnotationConfiguration.TurnDrawingModeOn();
            }
        }
        /// <summary>
        /// Setup the drawing mode off.
        /// </summary>
        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ",
            DisplayedName = "Turn Drawing Mode off", Description = "Turn Drawing Mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing Mode off.")]        
        public void TurnDrawingModeOff()
        {
            if (this.AnnotationConfiguration != null)
            {
                // Forwards the request to turn drawing mode off; nothing happens without a
                // configuration.
                this.AnnotationConfiguration.TurnDrawingModeOff();
            }
        }
        /// <summary>
        /// Erase all conition.
        /// </summary>
        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ",
            DisplayedName = "Erase all drawings", Description = "Erase all drawings.", IsBrowsable = true)]        
        [IFWViewModelInterfaceMethod(Description = "Erase all drawings.")]
        public void EraseAll()
        {
            if (this.AnnotationConfiguration != null)
            {
                // Erasing is delegated entirely to the configuration.
                this.AnnotationConfiguration.EraseAll();
            }
        }
        /// <summary>
        /// Setup the erase mode on.
        /// </summary>
        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ",
            DisplayedName = "Turn Erase Mode on", Description = "Turn Erase Mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode on.")]
        public void TurnEraseModeOn()
        {
            if (this.AnnotationConfiguration != null)
            {
                // Forwards the request to turn erase mode on to the configuration.
                this.AnnotationConfiguration.TurnEraseModeOn();
            }
        }
        /// <summary>
        /// Setup the erase mode off.
        /// </summary>
        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ",
            DisplayedName = "Turn Erase Mode off", Description = "Turn Erase Mode off.", IsBrowsable = true)]        
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode off.")]
        public void TurnEraseModeOff()
        {
            if (this.AnnotationConfiguration != null)
            {
                // Forwards the request to turn erase mode off to the configuration.
                this.AnnotationConfiguration.TurnEraseModeOff();
            }
        }
        /// <summary>
        /// Change the current stroke.
        /// </summary>
        /// <param name="nStrokeIndex">Index of my stroke.</param>
        /// <param name="nStrokeColorIndex">Index of my color.</param>
        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ",
            DisplayedName = "Change stroke", Description = "Change the width and color of the active pen", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Change stroke.")]
        public void ChangeStroke([IFWViewModelInterfaceMethodArgument(Description = "Stroke index", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Stroke index")] int nStrokeIndex,
            [IFWViewModelInterfaceMethodArgument(Description = "Stroke color index", DefaultValue = 0)]
            [IFWComposer(DisplayedName = "Stroke color index")] int nStrokeColorIndex)
        {
            // Both indexes are passed unchanged to the configuration; the defaults offered to
            // callers through the argument attributes are 0 and 0.
            if (this.AnnotationConfiguration != null)
            {
                this.AnnotationConfiguration.ChangeStroke(nStrokeIndex, nStrokeColorIndex);
            }
        }
        /// <summary>
        /// Wants to take a snapshot for export purpose.
        /// </summary>
        [IFWComposer(Category = "Snapshot", SubCategory = " ", Family = " ",
            DisplayedName = "Take Snapshot", Description = "Save a snapshot of the image for export.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        public override void TakeSnapshot()
        {
            // Only defers to the base implementation; the override adds the composer and
            // interface-method attributes that list the method for callers.
            base.TakeSnapshot();
        }

        #endregion
        /// <summary>
        /// Called when the domain component changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleDomainComponentChanged(IIFWImageContract refOldValue, IIFWImageContract refNewValue)
        {
            // The handler is detached from the old image only while on screen, matching the rule
            // that it is attached only while on screen; when off screen there is no subscription
            // to remove.
            if ((refOldValue != null) && (this.IsOnScreen))
            {
                refOldValue.FileExistingStatusChanged -= new IFWPropertyChangedEventHandler<IFWFileExistingStatus>(OnDomainFileExistingStatusChanged);
            }

            // Attaching only while on screen leaves off-screen views without a file-status
            // subscription; HandleIsOnScreenChanged attaches it later.
            if ((refNewValue != null) && (this.IsOnScreen))
            {
                refNewValue.FileExistingStatusChanged += new IFWPropertyChangedEventHandler<IFWFileExistingStatus>(OnDomainFileExistingStatusChanged);
            }

            // The base runs after the subscription has moved to the new domain component.
            base.HandleDomainComponentChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// Called when the IsOnScreen value changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleIsOnScreenChanged(bool refOldValue, bool refNewValue)
        {
            // Base handling runs first, then the subscription follows the flag: leaving the screen
            // (true to false) detaches and arriving (false to true) attaches. Together with
            // HandleDomainComponentChanged, this keeps a single subscription, on the current
            // domain component, only while on screen.
            base.HandleIsOnScreenChanged(refOldValue, refNewValue);

            if (refOldValue && (this.DomainComponent != null))
            {
                // Removing with a freshly built delegate works because delegates to the same
                // method on the same target compare equal.
                this.DomainComponent.FileExistingStatusChanged -= new IFWPropertyChangedEventHandler<IFWFileExistingStatus>(OnDomainFileExistingStatusChanged);
            }

            if (refNewValue && (this.DomainComponent != null))
            {
                this.DomainComponent.FileExistingStatusChanged += new IFWPropertyChangedEventHandler<IFWFileExistingStatus>(OnDomainFileExistingStatusChanged);
            }

            // UpdateState runs after every on-screen change, once the subscription is settled.
            base.UpdateState();
        }
        #region Image creation

        /// <summary>
        /// Prepare the image source creation.
        /// </summary>
        protected IFWBitmapGenerationInfos PrepareGenerationInfos()
        {
            // The result stays null when any guard fails, the file is missing, the image is no
            // wider than the target width, or an exception is caught.
            IFWBitmapGenerationInfos refBitmapGenerationInfos = null;
            // Work is done only in design mode as reported by IIFWRuntimeService, with a source
            // set and a parent that is an IFWAssetVM. The conditions short-circuit, so Resolve is
            // called only after HasService succeeds. DomainComponent itself is read here and must
            // be non-null once design mode is confirmed.
            if ((ServicesLocator != null)
                && ServicesLocator.HasService<IIFWRuntimeService>()
                && (ServicesLocator.Resolve<IIFWRuntimeService>().IsInDesignMode)
                && (DomainComponent.Source != null)
                && (ParentVisual is IFWAssetVM))
            {
                // Any exception from file access or image decoding is caught, and the method then
                // returns null.
                try
                {
                    // Source.LocalPath is used, so only sources that map to an existing local file
                    // are inspected.
                    if (System.IO.File.Exists(DomainComponent.Source.LocalPath))
                    {
                        // The frame is created with DelayCreation and no caching; its PixelWidth
                        // is the width compared below with the target width.
                        BitmapFrame lFrame = BitmapFrame.Create(DomainComponent.Source, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
                        double lImageWidth = lFrame.PixelWidth;

                        IFWAssetVM parent = ParentVisual as IFWAssetVM;
                        // The primary screen width is the base from which the target width is
                        // derived.
                        double lContainerMinWidth = System.Windows.SystemParameters.PrimaryScreenWidth;
                        double lContainerWidth = 0;

                        // List-like containers (flow, carousel, grid, circular panel, timeline,
                        // wheel list) get a quarter of the screen width; a 1920-pixel screen gives
                        // 480.
                        if ((parent.ContainerInterface is IFWAssetFlowContainerVM)
                        || (parent.ContainerInterface is IFWCarouselContainerVM)
                        || (parent.ContainerInterface is Containers.Containers.AssetGrid.IFWAssetGridContainerVM)
                        || (parent.ContainerInterface is IFWGenericCircularPanelContainerVM)
                        || (parent.ContainerInterface is Containers.Containers.Timeline.IFWTimeLineContainerVM)
                        || (parent.ContainerInterface is IFWWheelListContainerVM))
                        {
                            lContainerWidth = lContainerMinWidth / 4;
                        }
                        else if ((parent.ContainerInterface is IFWAbstractGroupContainerVM)
                        || (parent.ContainerInterface is IFWAbstractManipulableScatterViewContainerVM)
                        || (parent.ContainerInterface is Containers.Containers.IFWFlipChartContainerVM)
                        || (parent.ContainerInterface is Containers.Containers.IFWKenBurnsContainerVM))
                        {
                            // Group, scatter, flip-chart and Ken Burns containers get half the
                            // screen width, 960 on a 1920-pixel screen.
                            lContainerWidth = lContainerMinWidth / 2;
                        }
                        else
                        {
                            // Any other container, or none, gets the full screen width.
                            lContainerWidth = lContainerMinWidth;
                        }

                        // Resize information is produced only when the image is wider than the
                        // target. For example, a 3000-pixel-wide image in a flow container on a
                        // 1920-pixel screen gives DesiredSize 480 by 0, while a 400-pixel-wide
                        // image there gives null.
                        if (lContainerWidth < lImageWidth)
                        {
                            refBitmapGenerationInfos = new IFWBitmapGenerationInfos();
                            refBitmapGenerationInfos.DesiredSize = new System.Windows.Size(lContainerWidth, 0);
                        }
                    }
                }
                catch (Exception) { }
            }
            return refBitmapGenerationInfos;
        }
        /// <summary>
        /// Called when the image source has been created.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="nRequestId"></param>
        /// <param name="refBitmapGenerationInfos"></param>
        protected virtual void OnImageSourceCreated(object sender, long nRequestId, IFWBitmapGenerationInfos refBitmapGenerationInfos)
        {
        }
        #endregion
        /// <summary>
        /// Evaluates the control creation priority (0 : high priority).
        /// </summary>
        /// <returns></returns>
        public override int EvaluateControlCreationPriority()
        {
            // Always returns 0, the high-priority value named in the summary, whatever the state
            // of the view.
            return 0;
        }
        /// <summary>
        /// Called when the parent visual changed.
        /// </summary>
        /// <param name="refOldValue">The ol value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected override void HandleParentVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            // Base handling runs first, then the ContainerInterfaceChanged subscription moves from
            // the old parent to the new one. Only parents that are IFWAssetVM take part, and the
            // is test already excludes null.
            base.HandleParentVisualChanged(refOldValue, refNewValue);

            if ((refOldValue != null) && (refOldValue is IFWAssetVM))
            {
                (refOldValue as IFWAssetVM).ContainerInterfaceChanged -= OnParentAssetContainerInterfaceChanged;
            }

            if ((refNewValue != null) && (refNewValue is IFWAssetVM))
            {
                (refNewValue as IFWAssetVM).ContainerInterfaceChanged += OnParentAssetContainerInterfaceChanged;
            }
        }
        protected virtual void HandleImageSourceChanged(ImageSource refOldValue, ImageSource refNewValue)
        {
            // Recomputes state through base.UpdateState on every image source change; the old and
            // new sources are not inspected.
            base.UpdateState();
        }
        /// <summary>
        /// Called when disposed.
        /// </summary>
        public override void Dispose()
        {
            // Assigning null through the property runs HandleAnnotationConfigurationChanged, which
            // calls RemoveReference on the current configuration before base disposal. After this,
            // the drawing and erase methods do nothing.
            this.AnnotationConfiguration = null;

            base.Dispose();
        }
    }
}
#pragma warning restore 1591
