using System;
using System.ComponentModel;
using SellaNex.Assets.Inputs;
using SellaNex.Common;
using SellaNex.Assets.Common;
using SellaNex.Assets.AssetViews;
using SellaNex.Attributes;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using ColorCode = SellaNex.Common.IFWColor;
using SellaNex.Assets.Features.AssetViews;

namespace SellaNex.Presentation.Views
{
    /// <summary>
    /// Screen abstract view model
    /// </summary>
    public partial class ScreenViewVM : IFWAbstractViewVM, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView, IIFWInputHost, IIFWServicesClient
    {
        #region event fields

        // Handlers of the events below, kept by their add and remove accessors.
        private IFWPropertyChangedEventHandler<Uri> m_refDrawingToolsIconActivatedChanged;
        private IFWPropertyChangedEventHandler<ColorCode> m_refStrokeColorChanged;
        private IFWPropertyChangedEventHandler<double> m_refStrokeWidthChanged;
        private IFWPropertyChangedEventHandler<IFWInkEditingMode> m_refEditingModeChanged;
        private IFWPropertyChangedEventHandler<bool> m_refIsToolActivatedChanged;
        private IFWPropertyChangedEventHandler<ColorCode> m_refAnnotationVeilColorChanged;
        private IFWPropertyChangedEventHandler<IFWAssetAnnotationConfiguration> m_refAnnotationConfigurationChanged;
        private IFWPropertyChangedEventHandler<double> m_refDrawingToolLocationXChanged;
        private IFWPropertyChangedEventHandler<double> m_refDrawingToolLocationYChanged;

        #endregion

        #region IIFWToolAssetView Members

        /// <summary>
        /// Occurs when the drawing tools icon has been activated
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconActivatedChanged
        {
            add { m_refDrawingToolsIconActivatedChanged += value; }
            remove { m_refDrawingToolsIconActivatedChanged -= value; }
        }

        /// <summary>
        /// Raise the drawing tools icon has beent activated changed event
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (m_refDrawingToolsIconActivatedChanged != null)
            {
                m_refDrawingToolsIconActivatedChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate drawingtoolsiconactivated change.
        /// </summary>
        /// <param name="refOldValue">The old drawingtoolsiconactivated value.</param>
        /// <param name="refRequestedValue">The requested drawingtoolsiconactivated value.</param>
        protected virtual bool ValidateDrawingToolsIconActivatedChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri overloads == and != to compare by value, so two separate Uri instances for the
            // same address count as equal and do not trigger a change. Null against null also
            // counts as equal.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle drawingtoolsiconactivated change.
        /// </summary>
        /// <param name="refOldValue">The old drawingtoolsiconactivated value.</param>
        /// <param name="refNewValue">The new drawingtoolsiconactivated value.</param>
        protected virtual void HandleDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the tools icon activated
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the icon of drawing tools when activated", DisplayedName = "Selected drawing tools", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = false)]
        public Uri DrawingToolsIconActivated
        {
            get
            {
                return this.m_refDrawingToolsIconActivated;
            }

            set
            {
                // The old value is captured before the field is overwritten, so the handler,
                // bindings and event all receive the real previous value.
                var refOldUri = this.m_refDrawingToolsIconActivated;

                // If validation fails, nothing happens: the field stays unchanged, the handler is
                // not called and no notification is sent.
                if (this.ValidateDrawingToolsIconActivatedChange(refOldUri, value))
                {
                    // The field is assigned before the handler runs, so a handler that reads the
                    // property already sees the new value.
                    this.m_refDrawingToolsIconActivated = value;

                    // The handler runs before bindings and event subscribers are notified, so any
                    // work it does is in place by the time they react. The same order is used by
                    // every setter in this class.
                    this.HandleDrawingToolsIconActivatedChanged(refOldUri, this.m_refDrawingToolsIconActivated);

                    // Bindings are notified first and typed subscribers second, so the typed event
                    // sees the binding-driven state already updated.
                    this.NotifyPropertyChanged("DrawingToolsIconActivated");
                    this.RaiseDrawingToolsIconActivatedChanged(refOldUri, this.m_refDrawingToolsIconActivated);
                }
            }
        }

        #endregion

        #region STROKE

        #region STROKE COLOR
        /// <summary>
        /// Stroke color property changed handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<ColorCode> StrokeColorChanged
        {
            add { m_refStrokeColorChanged += value; }
            remove { m_refStrokeColorChanged -= value; }
        }

        /// <summary>
        /// Stroke color property changed raiser
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseStrokeColorChanged(ColorCode refOldValue, ColorCode refNewValue)
        {
            if (m_refStrokeColorChanged != null)
            {
                m_refStrokeColorChanged(this, new IFWPropertyChangedEventArgs<ColorCode>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle stroke color changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleStrokeColorChanged(ColorCode refOldValue, ColorCode refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets strokes color
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Stroke color", IsBrowsable = false, Category = "Tools", SubCategory = "Drawing tools")]
        public ColorCode StrokeColor
        {
            get { return m_refStrokeColor; }

            set
            {
                var refOldValue = m_refStrokeColor;
                // This setter compares with != directly and does not go through a Validate hook,
                // unlike most properties here. A derived class therefore cannot veto a colour
                // change.
                if (m_refStrokeColor != value)
                {
                    m_refStrokeColor = value;
                    HandleStrokeColorChanged(refOldValue, m_refStrokeColor);
                    NotifyPropertyChanged("StrokeColor");
                    RaiseStrokeColorChanged(refOldValue, m_refStrokeColor);
                }
            }
        }

        #endregion

        #region STROKE WIDTH
        /// <summary>
        /// Stroke width property changed handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> StrokeWidthChanged
        {
            add { m_refStrokeWidthChanged += value; }
            remove { m_refStrokeWidthChanged -= value; }
        }

        /// <summary>
        /// Stroke width property changed raiser
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseStrokeWidthChanged(double refOldValue, double refNewValue)
        {
            if (m_refStrokeWidthChanged != null)
            {
                m_refStrokeWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Handle stroke width changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleStrokeWidthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets stroke width
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Stroke width", IsBrowsable = false, Category = "Tools", SubCategory = "Drawing tools")]
        [IFWComposerRangeConstraint(Min = 1, Max = 40, Precision = 1)]
        public double StrokeWidth
        {
            get { return m_refStrokeWidth; }

            set
            {
                var refOldValue = m_refStrokeWidth;
                // Unlike the location properties, this comparison passes a second argument of 1 to
                // Equal. Note that the composer range constraint for this property only describes
                // the editor. The setter itself never clamps a value outside 1 to 40.
                if (!m_refStrokeWidth.Equal(value, 1d))
                {
                    m_refStrokeWidth = value;
                    HandleStrokeWidthChanged(refOldValue, m_refStrokeWidth);
                    NotifyPropertyChanged("StrokeWidth");
                    RaiseStrokeWidthChanged(refOldValue, m_refStrokeWidth);
                }
            }
        }

        #endregion

        #endregion

        #region ANNOTATION EDITING

        #region ANNOTATION MODE
        /// <summary>
        /// Drawing mode changed property handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWInkEditingMode> EditingModeChanged
        {
            add { m_refEditingModeChanged += value; }
            remove { m_refEditingModeChanged -= value; }
        }

        /// <summary>
        /// Editing mode changed property raiser
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
        {
            if (m_refEditingModeChanged != null)
            {
                m_refEditingModeChanged(this, new IFWPropertyChangedEventArgs<IFWInkEditingMode>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate editing mode changed.
        /// </summary>
        /// <param name="refOldValue">The old mode value.</param>
        /// <param name="refRequestedValue">The requested mode value.</param>
        protected virtual bool ValidateEditingModeChange(IFWInkEditingMode refOldValue, IFWInkEditingMode refRequestedValue)
        {
            // Setting the current mode again is rejected, so no handler call or notification
            // happens.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handle editing mode changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the editing mode
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the editing mode", DisplayedName = " ", Category = " ", IsBrowsable = false)]
        public IFWInkEditingMode EditingMode
        {
            get { return m_refEditingMode; }

            set
            {
                var refOldMode = m_refEditingMode;

                if (ValidateEditingModeChange(refOldMode, value))
                {
                    m_refEditingMode = value;

                    HandleEditingModeChanged(refOldMode, m_refEditingMode);

                    NotifyPropertyChanged("EditingMode");
                    RaiseEditingModeChanged(refOldMode, m_refEditingMode);
                }
            }
        }
        #endregion

        #region DRAWING MODE
        /// <summary>
        /// Event used to notify the drawing mode has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged
        {
            add { m_refIsToolActivatedChanged += value; }
            remove { m_refIsToolActivatedChanged -= value; }
        }

        /// <summary>
        /// Raise the drawing tool is activated property changed event
        /// </summary>
        /// <param name="refOldValue">Old IsToolActivated value</param>
        /// <param name="refNewValue">New IsToolActivated value</param>
        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (m_refIsToolActivatedChanged != null)
            {
                m_refIsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate IsToolActivated changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateIsToolActivatedChange(bool refOldValue, bool refRequestedValue)
        {
            // Re-setting the same flag does nothing. Only a real true/false transition reaches the
            // handler and events.
            return!(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Handle IsToolActivated changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            // An override that does not call this base method also stops the activated and
            // deactivated events from being raised.
            if(refNewValue)
            {
                // This runs before NotifyPropertyChanged and before IsToolActivatedChanged.
                // Subscribers to the activation events therefore fire first, and already see
                // IsToolActivated set to the new value.
                RaiseDrawingModeActivated();
            }
            else
            {
                // The false value always maps here, so every transition from true to false raises
                // exactly one deactivation.
                RaiseDrawingModeDeactivated();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether drawing mode is on.
        /// </summary>
        public bool IsToolActivated
        {
            // This property has no composer attributes, unlike its neighbours, so it is driven
            // from code rather than exposed as a designer setting.
            get
            {
                return this.m_refIsToolActivated;
            }

            set
            {
                var refOldValue = m_refIsToolActivated;

                if (this.ValidateIsToolActivatedChange(refOldValue, value))
                {
                    this.m_refIsToolActivated = value;

                    this.HandleIsToolActivatedChanged(refOldValue, m_refIsToolActivated);

                    this.NotifyPropertyChanged("IsToolActivated");
                    this.RaiseIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                }
            }
        }
        #endregion

        #region ANNOTATION VEIL COLOR

        /// <summary>
        /// Annotation veil color changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<ColorCode> AnnotationVeilColorChanged
        {
            add { m_refAnnotationVeilColorChanged += value; }
            remove { m_refAnnotationVeilColorChanged -= value; }
        }

        /// <summary>
        /// Raise annotation veil color changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseAnnotationVeilColorChanged(ColorCode refOldValue, ColorCode refNewValue)
        {
            if (m_refAnnotationVeilColorChanged != null)
            {
                m_refAnnotationVeilColorChanged(this, new IFWPropertyChangedEventArgs<ColorCode>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate annotation color change
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refRequestedValue">New value</param>
        protected virtual bool ValidateAnnotationVeilColorChange(ColorCode refOldValue, ColorCode refRequestedValue)
        {
            // Uses the == operator of the colour type. Whether two distinct instances with the
            // same colour compare equal depends on that type's operator.
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Handle annotation veil color changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected virtual void HandleAnnotationVeilColorChanged(ColorCode refOldValue, ColorCode refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets annotation veil color
        /// </summary>        
        [IFWComposer(Description = "Indicates mask color when drawing mode is on", DisplayedName = "Drawing mode mask", Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public ColorCode AnnotationVeilColor
        {
            get
            {
                return m_refAnnotationVeilColor;
            }

            set
            {
                var refOldValue = m_refAnnotationVeilColor;

                if (ValidateAnnotationVeilColorChange(refOldValue, value))
                {
                    m_refAnnotationVeilColor = value;

                    HandleAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);

                    NotifyPropertyChanged("AnnotationVeilColor");
                    RaiseAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);
                }
            }
        }

        #endregion

        #region ANNOTATION CONFIGURATION

        /// <summary>
        /// Annotation configuration changed event
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAssetAnnotationConfiguration> AnnotationConfigurationChanged
        {
            add { m_refAnnotationConfigurationChanged += value; }
            remove { m_refAnnotationConfigurationChanged -= value; }
        }

        /// <summary>
        /// Raise annotation configuration changed
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            if (m_refAnnotationConfigurationChanged != null)
            {
                m_refAnnotationConfigurationChanged(this, new IFWPropertyChangedEventArgs<IFWAssetAnnotationConfiguration>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate annotation configuration changed.
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refRequestedValue">The requested value.</param>
        protected virtual bool ValidateAnnotationConfigurationChange(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refRequestedValue)
        {
            // This is a reference comparison on the configuration. Re-assigning the same instance
            // is rejected, which keeps the handler from adding a second reference to an object it
            // already holds.
            return !(refOldValue == refRequestedValue);
        }

        /// <summary>
        /// Handle annotation configuration changed
        /// </summary>
        /// <param name="refOldValue">The old value.</param>
        /// <param name="refNewValue">The new value.</param>
        protected virtual void HandleAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            // The old configuration's reference is released before the new one is taken. Null on
            // either side is skipped, so clearing the configuration or setting the first one only
            // touches one side.
            if (refOldValue != null)
            {
                // This pairs with the AddReference done when the object was assigned. An override
                // that skips the base call leaves the reference count unbalanced.
                refOldValue.RemoveReference(null);
            }

            if (refNewValue != null)
            {
                // The new configuration holds one reference for as long as it stays assigned here.
                // It is released when another value, including null, replaces it.
                refNewValue.AddReference(null);
            }
        }

        /// <summary>
        /// Gets or sets asset annotation configuration
        /// </summary>
        public IFWAssetAnnotationConfiguration AnnotationConfiguration
        {
            get
            {
                return this.m_refAnnotationConfiguration;
            }

            // The setter is protected, so only this class and derived classes can swap
            // configurations. This keeps the add/remove reference pairing under their control.
            protected set
            {
                var refOldValue = m_refAnnotationConfiguration;

                if (this.ValidateAnnotationConfigurationChange(refOldValue, value))
                {
                    // The field is updated before the reference counts change, so the handler
                    // works on the values passed in and not on the field.
                    this.m_refAnnotationConfiguration = value;

                    this.HandleAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);

                    this.NotifyPropertyChanged("AnnotationConfiguration");
                    this.RaiseAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                }
            }
        }

        #endregion

        #endregion

        #region DRAWING TOOLS

        #region DRAWING TOOLS LOCATION & SIZE

        #region DRAWING TOOL LOCATION X

        /// <summary>
        /// Event raised when DrawingTool Location X has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DrawingToolLocationXChanged
        {
            add { m_refDrawingToolLocationXChanged += value; }
            remove { m_refDrawingToolLocationXChanged -= value; }
        }

        /// <summary>
        /// Raiser of DrawingTool Location X changed event
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDrawingToolLocationXChanged(double refOldValue, double refNewValue)
        {
            if (m_refDrawingToolLocationXChanged != null)
            {
                m_refDrawingToolLocationXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate DrawingTool Location X property change
        /// </summary>
        /// <param name="refOldValue">Old DrawingTool Location X</param>
        /// <param name="refRequestedValue">New DrawingTool Location X</param>
        protected virtual bool ValidateDrawingToolLocationXChange(double refOldValue, double refRequestedValue)
        {
            // This calls Equal without a second argument, unlike StrokeWidth. Whatever default
            // comparison it applies decides which small moves count as a change.
            return !refOldValue.Equal(refRequestedValue);
        }

        /// <summary>
        /// Handle DrawingTool Location X property change
        /// </summary>
        /// <param name="refOldValue">Old DrawingTool Location X</param>
        /// <param name="refNewValue">New DrawingTool Location X</param>
        protected virtual void HandleDrawingToolLocationXChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the DrawingTool position
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates drawing tool location, x coordinate.", DisplayedName = "Drawing tool location, x coordinate", Category = "Tools", SubCategory = "Tool buttons position & size", IsBrowsable = true)]
        public double DrawingToolLocationX
        {
            // The setter is declared before the getter here, but behaviour is the same as the
            // other properties: validate, store, handle, notify, raise.
            set
            {
                var refOldValue = m_refDrawingToolLocationX;
                // An override of the Validate method can reject a position. The stored value then
                // stays the old one, and no event is raised.
                if (ValidateDrawingToolLocationXChange(refOldValue, value))
                {
                    m_refDrawingToolLocationX = value;
                    HandleDrawingToolLocationXChanged(refOldValue, m_refDrawingToolLocationX);
                    NotifyPropertyChanged("DrawingToolLocationX");
                    RaiseDrawingToolLocationXChanged(refOldValue, m_refDrawingToolLocationX);
                }
            }
            get
            {
                return m_refDrawingToolLocationX;
            }
        }

        #endregion

        #region DRAWING TOOL LOCATION Y

        /// <summary>
        /// Event raised when DrawingTool Location Y has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DrawingToolLocationYChanged
        {
            add { m_refDrawingToolLocationYChanged += value; }
            remove { m_refDrawingToolLocationYChanged -= value; }
        }

        /// <summary>
        /// Raiser of DrawingTool Location Y changed event
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseDrawingToolLocationYChanged(double refOldValue, double refNewValue)
        {
            if (m_refDrawingToolLocationYChanged != null)
            {
                m_refDrawingToolLocationYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validate DrawingTool Location Y property change
        /// </summary>
        /// <param name="refOldValue">Old DrawingTool Location Y</param>
        /// <param name="refRequestedValue">New DrawingTool Location Y</param>
        protected virtual bool ValidateDrawingToolLocationYChange(double refOldValue, double refRequestedValue)
        {
            return !refOldValue.Equal(refRequestedValue);
        }

        /// <summary>
        /// Handle DrawingTool Location Y property change
        /// </summary>
        /// <param name="refOldValue">Old DrawingTool Location Y</param>
        /// <param name="refNewValue">New DrawingTool Location Y</param>
        protected virtual void HandleDrawingToolLocationYChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Gets or sets the DrawingTool position
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates drawing tool location, y coordinate.", DisplayedName = "Drawing tool location, y coordinate", Category = "Tools", SubCategory = "Tool buttons position & size", IsBrowsable = true)]
        public double DrawingToolLocationY
        {
            set
            {
                var refOldValue = m_refDrawingToolLocationY;
                // This follows the same rule as the X coordinate. The two axes are validated and
                // raised independently, so moving both raises two separate notifications.
                if (ValidateDrawingToolLocationYChange(refOldValue, value))
                {
                    m_refDrawingToolLocationY = value;
                    HandleDrawingToolLocationYChanged(refOldValue, m_refDrawingToolLocationY);
                    NotifyPropertyChanged("DrawingToolLocationY");
                    RaiseDrawingToolLocationYChanged(refOldValue, m_refDrawingToolLocationY);
                }
            }
            get
            {
                return m_refDrawingToolLocationY;
            }
        }

        #endregion

        #region DRAWING TOOL ICON WIDTH

        /// <summary>
        /// Gets or sets Drawing tool icon width.
        /// </summary>
        [IFWComposer(Description = "Indicates drawing tool icon width", DisplayedName = "Drawing tool icon width", Category = "Tools", SubCategory = "Tool buttons position & size", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public double DrawingToolIconWidth
        {
            set
            {
                var refOldValue = m_refDrawingToolIconWidth;
                // The validate, handle and raise members for the width are not declared in this
                // part of the class. The setter still follows the same four-step order as the
                // other properties.
                if (ValidateDrawingToolIconWidthChange(refOldValue, value))
                {
                    // No range check is made here. Any double accepted by the validate method,
                    // including zero or a negative value, is stored as given.
                    m_refDrawingToolIconWidth = value;
                    HandleDrawingToolIconWidthChanged(refOldValue, m_refDrawingToolIconWidth);
                    NotifyPropertyChanged("DrawingToolIconWidth");
                    RaiseDrawingToolIconWidthChanged(refOldValue, m_refDrawingToolIconWidth);
                }
            }
            get
            {
                return m_refDrawingToolIconWidth;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
